/*
 * Declares an empty abstract component base and an empty concrete subclass of it, neither with any
 * members.
 */
using UnityEngine;

public abstract class CoinGenerator : MonoBehaviour
{

}

public class CoinFactory : CoinGenerator
{

}

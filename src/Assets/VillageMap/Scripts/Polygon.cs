/*
 * Stores an editable list of 2D points on a scene object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Polygon : MonoBehaviour
{
    public List<Vector2> m_Points = new List<Vector2>();
}

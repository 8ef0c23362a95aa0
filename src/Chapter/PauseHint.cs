/*
 * Fills the attached Text with GameEngine's pause hint each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseHint : MonoBehaviour
{
    void OnEnable()
    {
        GetComponent<Text>().text = GameEngine.instance.getpausehint();
    }
}

/*
 * Destroys its GameObject on any touch or left mouse press.
 */
using UnityEngine;

public class DestroyOnFirstTouch : MonoBehaviour
{
    void OnGUI()
    {
        if (Input.touchCount != 0 || Input.GetMouseButtonDown(0))
        {
            Destroy(this.gameObject);
        }
    }
}

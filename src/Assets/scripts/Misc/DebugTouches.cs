/*
 * Logs this object's name as an error whenever a mouse press on it is released.
 */
using UnityEngine;

public class DebugTouches : MonoBehaviour
{
    void OnMouseDown()
    {
    }

    void OnMouseUp()
    {
        Debug.LogErrorFormat("MouseUp {0}!", name);
    }
    
}

/*
 * Holds a finger id and its screen position for the input callbacks.
 */
using UnityEngine;

public class FingerInput
{
	public int m_fingerID;
	public Vector2 m_screenPosition;

	public FingerInput(int fingerID, Vector2 screenPosition)
	{
		m_fingerID = fingerID;
		m_screenPosition = screenPosition;
	}
}

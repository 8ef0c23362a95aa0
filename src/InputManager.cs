/*
 * Turns touch and left-mouse input into down, drag and up callbacks carrying a FingerInput,
 * through three static delegates that any script can subscribe to. Only the first live instance
 * polls; a later one destroys its own component. Touch fingers are tracked by id with their last
 * position, so each gets one down, drags only on real movement, and one up even if it vanishes;
 * the mouse acts as finger 0 when no touches exist.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputManager : MonoBehaviour
{
	public delegate void FingerDelegate(FingerInput finger);

	public static FingerDelegate m_onFingerDownCB;
	public static FingerDelegate m_onFingerDragCB;
	public static FingerDelegate m_onFingerUpCB;

	private const int mouseFingerID = 0;

	private static InputManager instance = null;

	// Fingers down, by id, with their last screen position.
	private Dictionary<int, Vector2> m_touches = new Dictionary<int, Vector2>();
	private bool m_mouseDown;
	private Vector2 m_mousePosition;

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else if (instance != this)
		{
			// One manager raises the callbacks, even with several scenes loaded.
			Destroy(this);
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	void Update()
	{
		if (instance != this)
			return;

		// The mouse follows the first touch on a touch screen: poll it only when there are no touches.
		if (Input.touchCount > 0 || m_touches.Count > 0)
			updateTouches();
		else
			updateMouse();
	}

	private void updateTouches()
	{
		var present = new HashSet<int>();
		for (int i = 0; i < Input.touchCount; ++i)
		{
			Touch touch = Input.GetTouch(i);
			present.Add(touch.fingerId);
			switch (touch.phase)
			{
				case TouchPhase.Began:
					if (!m_touches.ContainsKey(touch.fingerId))
					{
						m_touches[touch.fingerId] = touch.position;
						raise(m_onFingerDownCB, touch.fingerId, touch.position);
					}
					break;
				case TouchPhase.Moved:
				case TouchPhase.Stationary:
					// Stationary is included but raises a drag only when the position differs from
					// the stored one; a finger never seen as Began is ignored.
					if (m_touches.ContainsKey(touch.fingerId) && m_touches[touch.fingerId] != touch.position)
					{
						m_touches[touch.fingerId] = touch.position;
						raise(m_onFingerDragCB, touch.fingerId, touch.position);
					}
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					if (m_touches.Remove(touch.fingerId))
					{
						raise(m_onFingerUpCB, touch.fingerId, touch.position);
					}
					break;
			}
		}

		// A finger that is gone without an Ended phase is up as well.
		var lost = new List<int>();
		// Ids are collected first because removing from m_touches while enumerating its keys would
		// throw.
		foreach (int id in m_touches.Keys)
		{
			if (!present.Contains(id))
				lost.Add(id);
		}
		foreach (int id in lost)
		{
			Vector2 pos = m_touches[id];
			m_touches.Remove(id);
			raise(m_onFingerUpCB, id, pos);
		}
	}

	private void updateMouse()
	{
		Vector2 pos = Input.mousePosition;
		if (!m_mouseDown)
		{
			if (Input.GetMouseButtonDown(0))
			{
				m_mouseDown = true;
				m_mousePosition = pos;
				raise(m_onFingerDownCB, mouseFingerID, pos);
			}
		}
		else if (Input.GetMouseButton(0))
		{
			if (pos != m_mousePosition)
			{
				m_mousePosition = pos;
				raise(m_onFingerDragCB, mouseFingerID, pos);
			}
		}
		else
		{
			// The release is reported at the current mouse position, which can differ from the
			// last drag.
			m_mouseDown = false;
			raise(m_onFingerUpCB, mouseFingerID, pos);
		}
	}

	private static void raise(FingerDelegate cb, int fingerID, Vector2 screenPosition)
	{
		if (cb != null)
			cb(new FingerInput(fingerID, screenPosition));
	}
}

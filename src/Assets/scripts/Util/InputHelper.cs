/*
 * Reports whether input is on the UI: a selected object, a touch that began or ended over UI, or,
 * when continuous is set, the default pointer over UI.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InputHelper {

	static public bool isOverGui(bool continuous = false)
	{
		// No event system means nothing counts as over the UI.
		if (EventSystem.current == null)
		{
			return false;
		}

		GameObject clickedGo = EventSystem.current.currentSelectedGameObject;
		if (clickedGo != null)
		{
			return true;
		}

		foreach (Touch touch in Input.touches)
		{
			// Moving or stationary touches are skipped.
			if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Ended)
			{
				if (EventSystem.current.IsPointerOverGameObject(touch.fingerId))
				{
					return true;
				}
			}
		}

		PointerEventData ped = new PointerEventData(EventSystem.current);
		if (ped.pointerPress)
		{
			return true;
		}

		if (continuous)
		{
			foreach (Touch touch in Input.touches)
			{
				if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Ended)
				{
					if (EventSystem.current.IsPointerOverGameObject(touch.fingerId))
					{
						return true;
					}
				}
			}

			// The parameterless overload tests the mouse pointer.
			if (EventSystem.current.IsPointerOverGameObject())
			{
				return true;
			}
		}

		return false;
	}
}

/*
 * Shows its direct children and a list of extra objects while enabled, but only when the running
 * minigame's situation id equals situationID; disabling hides them again. With deactivateOnTouch,
 * any finger down during that situation hides them too.
 */
using UnityEngine;
using System.Collections.Generic;

public class SituationDependentActivator : MonoBehaviour 
{
    public string situationID;
    public bool deactivateOnTouch = false;


	public List<GameObject> objects_to_activate = new List<GameObject>();


	void OnEnable ()
	{
		if(Minigame.instance && Minigame.instance.situationID == situationID)
		{
			foreach(Transform t in transform)
			{
				t.gameObject.SetActive(true);
			}

			foreach(GameObject obj in objects_to_activate)
			{
				obj.SetActive(true);
			}
		}

		if(deactivateOnTouch)
		{
			// Subscribed only while enabled and removed again in OnDisable.
			InputManager.m_onFingerDownCB += on_finger_down;
		}
	}

	public void on_finger_down(FingerInput finger)
	{
		if(Minigame.instance && Minigame.instance.situationID == situationID)
		{
			foreach(Transform t in transform)
			{
				t.gameObject.SetActive(false);
			}
			
			foreach(GameObject obj in objects_to_activate)
			{
				obj.SetActive(false);
			}
		}
	}

	void OnDisable ()
	{
		if(deactivateOnTouch)
		{
			InputManager.m_onFingerDownCB -= on_finger_down;
		}
		
		if(Minigame.instance && Minigame.instance.situationID == situationID)
		{
			foreach(Transform t in transform)
			{
				t.gameObject.SetActive(false);
			}

			foreach(GameObject obj in objects_to_activate)
			{
				obj.SetActive(false);
			}
		}
	}
}

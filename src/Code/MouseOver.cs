/*
 * Tracks whether the pointer is over this UI object through the event system's enter and exit
 * callbacks, and exposes the flag through isMouseOver.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseOver : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler {

	private bool isOver = false;
	
	public void OnPointerEnter(PointerEventData eventData){
		isOver = true;
	}

	public void OnPointerExit(PointerEventData eventData){
		isOver = false;
	}

	public bool isMouseOver(){
		return isOver;
	}
}

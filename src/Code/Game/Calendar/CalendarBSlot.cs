using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;

//## <summary> Class for handling Calendar slots, where Calendar tasks can be dragged and dropped </summary>
//## <para> Basically, a single slot's behaviour </para>
public class CalendarBSlot : MonoBehaviour, IDropHandler {
	public Image _backgroundImage;
	public Text  _timeRangeText;
	public CalendarBElement _elementOnMe;

	//## <summary> Sets the corresponding time range text as informed. Should be only the first slot of a day </summary>
	//## <param name="text"> Time text range to display </param>
	public void create( string text )
	{
		if( _timeRangeText != null )
		{
			_timeRangeText.text = text;
		}
	}

	//## <summary> Setter method for slot element (whether it is a task animation or not) </summary>
	//## <param name="newElement"> CalendarBelement instance, typically a task </param> 
	//## <param name="destroyOld"> True to destroy the element currently on this slot,
	//## <para> If there is one, false to just unregister its parent, and don't destroy
	//## <para> it. Use it for example if you're just changing the element's position to a more re-organized location </para></param>
	public void setElement( CalendarBElement newElement, bool destroyOld )
	{
		// An element set again on its own slot is not destroyed. Without the identity check,
		// re-dropping in place would delete it.
		if( destroyOld && _elementOnMe != null && _elementOnMe.gameObject != null && _elementOnMe != newElement )
		{
			DestroyImmediate( _elementOnMe.gameObject );
		}
		
		_elementOnMe = newElement;
		
		if( _elementOnMe != null )
		{
			_elementOnMe.transform.SetParent( transform, false );
			
			// Called on every assignment, including moves between slots.
			_elementOnMe.randomize( true, true );
		}
	}

	//## <summary> Tells whether this slot is the first slot of a new day </summary>
	public bool isFirstDayOfWeek()
	{
		// Only the first slot of a day gets time text through create, so non-empty text marks it.
		return( _timeRangeText != null  && !string.IsNullOrEmpty( _timeRangeText.text )) ;
	}

	public void OnDrop( PointerEventData pointerEventData )
	{
		if( CalendarBElement._grabbedElement == null )
			return;
		
		// A locked occupant rejects the drop, and the grabbed element goes back to the slot it
		// came from.
		if( _elementOnMe == null || !_elementOnMe._locked )
		{
			CalendarBElement._grabbedElement.dropToSlot( this, true );
			MasterAudio.PlaySoundAndForget("Calendar/Drop to slot");
		}
		else
		{
			CalendarBElement._grabbedElement.dropToSlot( CalendarBElement._grabbedElement._originalParentSlot, true );
			MasterAudio.PlaySoundAndForget("Calendar/Drop to invalid");
		}
	}
}

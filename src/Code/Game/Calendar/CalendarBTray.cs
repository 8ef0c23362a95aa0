using UnityEngine;
using UnityEngine.EventSystems;

//## <summary> Tray for temporarily putting Task elements there </summary>
//## <remarks> Use this to omit elements on this season's scheduling </remarks>
public class CalendarBTray : MonoBehaviour, IDropHandler, IPointerExitHandler, IPointerEnterHandler {

	public void OnPointerExit( PointerEventData pointerEventData )
	{
	}
	
	public void OnPointerEnter( PointerEventData pointerEventData )
	{
	}
	
	public void OnDrop( PointerEventData pointerEventData )
	{
		if( CalendarBElement._grabbedElement == null )
			return;
		
		// The tray passes a null slot; drops with nothing grabbed were already ignored above.
		CalendarBElement._grabbedElement.dropToSlot( null, true );
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Calendar/Drop to tray");
	}
}

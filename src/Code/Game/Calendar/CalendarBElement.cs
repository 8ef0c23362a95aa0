using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

//## <summary> A Calendar task card: it lies in the filofax tray or on a Calendar slot, and it is dragged from one to the other </summary>
//## <para> A drag from the tray takes a copy of the card, a drag from a slot moves the card itself </para>
public class CalendarBElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
	public Text _description;
	public Text _remainingText;
	public GameObject _lockedIndicator;
	public CanvasGroup _canvasGroup;	// made see-through for raycasts while dragged, so the slot or tray below gets the drop

	public CalendarBTask _task;
	public bool _locked;
	public bool _inTray;
	public CalendarBSlot _originalParentSlot;

	public float randomRotationRange = 5f;
	public Vector2 randomPositionRange = new Vector2( 15, 15 );

	public static CalendarBElement _grabbedElement = null;

	//## <summary> The filofax pages that hold tray cards, one entry per card </summary>
	public static List<int> pages = new List<int>();

	private int _page = -1;
	private bool _dragStarted;

	//## <summary> Sets up the card for the given task </summary>
	//## <param name="task"> The task shown by this card </param>
	//## <param name="inTray"> True for the card in the filofax tray, false for a card placed on a slot </param>
	//## <param name="locked"> A locked card can't be dragged </param>
	public void create( CalendarBTask task, bool inTray, bool locked = false )
	{
		_task = task;
		_inTray = inTray;
		_locked = locked;

		if( _description != null )
			_description.text = _task._name;
		if( _lockedIndicator != null )
			_lockedIndicator.SetActive( _locked );

		if( _locked )
		{
			float saturation = CalendarBGame.instance._lockedSaturation;
			foreach( Graphic graphic in GetComponentsInChildren<Graphic>() )
			{
				Color color = graphic.color;
				// Uses luma weights 0.299/0.587/0.114. For example, pure red gives grey 0.299. A
				// saturation of 0 gives full grey and 1 keeps the color.
				float grey = 0.299f * color.r + 0.587f * color.g + 0.114f * color.b;
				graphic.color = Color.Lerp( new Color( grey, grey, grey, color.a ), color, saturation );
			}
		}

		if( _inTray )
		{
			Transform[] holderPages = CalendarBGame.instance._cardHolderPages;
			// The first holder page that contains the card is recorded. pages gets one entry per
			// tray card, so the same page number can appear several times.
			for( int p = 0; p < holderPages.Length; p++ )
			{
				if( holderPages[p] != null && transform.IsChildOf( holderPages[p] ) )
				{
					_page = p;
					pages.Add( p );
					break;
				}
			}
		}
	}

	void OnDestroy()
	{
		// Removes one entry for this page, keeping the per-page count right. _page is reset so the
		// entry cannot be removed twice.
		if( _page != -1 )
		{
			pages.Remove( _page );
			_page = -1;
		}
		// Clears the static reference so the drag handlers never touch a destroyed card.
		if( _grabbedElement == this )
			_grabbedElement = null;
	}

	//## <summary> Shows how many of this task can still be placed, -1 shows no number </summary>
	public void setRemainingText( int amount )
	{
		if( _remainingText == null )
			return;

		if( _lockedIndicator == null && _locked )
		{
			_remainingText.gameObject.SetActive( true );
			_remainingText.text = "locked";
		}
		else
		{
			// A negative amount hides the number.
			_remainingText.gameObject.SetActive( amount >= 0 );
			_remainingText.text = amount.ToString();
		}
	}

	//## <summary> Makes the given slot the parent of this card, null sends the card back to the tray at the end of the drag </summary>
	//## <param name="destroyOld"> True to destroy the card that is on the slot already </param>
	public void dropToSlot( CalendarBSlot newSlot, bool destroyOld )
	{
		_originalParentSlot = newSlot;

		if( _originalParentSlot != null )
		{
			// The addendum gets the card that is on the slot now, before setElement replaces it.
			CalendarBGame.instance.showTaskAddendum( this, _originalParentSlot._elementOnMe );
			_originalParentSlot.setElement( this, destroyOld );
		}
	}

	//## <summary> Makes the card look as if it were placed by hand, within the ranges set above </summary>
	public void randomize( bool position, bool rotation )
	{
		if( position )
			transform.localPosition = new Vector3( Random.Range( -randomPositionRange.x, randomPositionRange.x ),
				Random.Range( -randomPositionRange.y, randomPositionRange.y ), 0f );

		if( rotation )
			transform.localEulerAngles = new Vector3( 0, 0, Random.Range( -randomRotationRange, randomRotationRange ) );
	}

	public void OnBeginDrag( PointerEventData eventData )
	{
		CalendarBGame game = CalendarBGame.instance;
		if( game.start_cutscene_running || game.finished )
			return;

		// Set before the locked check so OnEndDrag still hides the task info for a locked card.
		_dragStarted = true;

		game.showTaskInfo( this );

		if( _locked )
			return;

		GameObject el = gameObject;
		if( _inTray )
		{
			// a card taken from the tray is a copy, while this kind of task is left
			if( !game.canDeployTask( _task ) )
			{
				// Cleared so OnDrag and OnEndDrag do nothing after a refused drag.
				_dragStarted = false;
				game.hideTaskInfo();
				return;
			}
			el = Object.Instantiate( el, el.transform.position, el.transform.rotation );
		}
		else if( _originalParentSlot != null && _originalParentSlot._elementOnMe == this )
		{
			// The slot is emptied while its card is lifted. At the end the card returns to this
			// slot unless a drop changed or cleared _originalParentSlot.
			_originalParentSlot.setElement( null, false );
		}

		el.transform.SetParent( game._dragParent, true );
		el.transform.SetAsLastSibling();
		float s = game._elementSizeInTray;
		el.transform.localScale = new Vector3( s, s, s );

		_grabbedElement = el.GetComponent<CalendarBElement>();
		// The copy is neither a tray card nor on a page, so its destruction leaves pages alone.
		// With no slot, it is destroyed at the end unless dropped onto one.
		if( el != gameObject )
		{
			_grabbedElement._task = _task;
			_grabbedElement._inTray = false;
			_grabbedElement._page = -1;
			_grabbedElement._originalParentSlot = null;
		}
		if( _grabbedElement._canvasGroup != null )
			_grabbedElement._canvasGroup.blocksRaycasts = false;
		_grabbedElement.randomize( false, true );
		_grabbedElement.setRemainingText( -1 );
		// The card moves under the pointer at once, so it does not start from where it was picked
		// up.
		_grabbedElement.moveTo( eventData.position );

		game.updateElementNumbers();
		game.updateSliders( true );
	}

	public void OnDrag( PointerEventData eventData )
	{
		if( !_dragStarted )
			return;

		if( _grabbedElement == null || _locked )
			return;

		_grabbedElement.moveTo( eventData.position );
	}

	public void OnEndDrag( PointerEventData eventData )
	{
		if( !_dragStarted )
			return;
		_dragStarted = false;

		CalendarBGame game = CalendarBGame.instance;
		game.hideTaskInfo();

		if( _grabbedElement == null || _locked )
			return;

		if( _grabbedElement._canvasGroup != null )
			_grabbedElement._canvasGroup.blocksRaycasts = true;

		if( _grabbedElement._originalParentSlot == null )
		{
			DestroyImmediate( _grabbedElement.gameObject );
		}
		else if( _grabbedElement._originalParentSlot._elementOnMe != _grabbedElement )
		{
			_grabbedElement._originalParentSlot.setElement( _grabbedElement, false );
		}

		_grabbedElement = null;

		game.updateElementNumbers();
		game.updateSliders( true );
	}

	//## <summary> Puts the card under the given screen point, on the plane of the drag parent </summary>
	private void moveTo( Vector2 screenPosition )
	{
		Canvas canvas = GetComponentInParent<Canvas>();
		if( canvas != null )
			canvas = canvas.rootCanvas;

		// On an overlay canvas, or with no canvas, screen coordinates are used as the world
		// position and z is kept.
		if( canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay )
		{
			transform.position = new Vector3( screenPosition.x, screenPosition.y, transform.position.z );
			return;
		}

		Camera cam = canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
		Ray ray = cam.ScreenPointToRay( screenPosition );
		Transform dragPlane = transform.parent != null ? transform.parent : transform;
		// The drag plane passes through the parent and faces its forward. If the ray misses the
		// plane, the card stays where it is.
		Plane plane = new Plane( dragPlane.forward, dragPlane.position );
		float distance;
		if( plane.Raycast( ray, out distance ) )
			transform.position = ray.GetPoint( distance );
	}
}

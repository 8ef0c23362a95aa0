/*
 * A draggable product icon for a shopping-cart minigame: create fills its label, sprite and lock
 * state from a CartProduct, and slots then set its model, price and remaining count. Touch
 * transform gesture events drive the drag. On start, an icon in the product tray is cloned if
 * ShoppingCartGame allows it, and the icon is moved under the drag parent and stored in the static
 * _grabbedElement; moves shift it on x and z at a fixed height. On completion, a ray from the main
 * camera through the icon is tested against the cart and shelves colliders to hand the drop to a
 * slot or tray. A dropped icon gets a Rigidbody, and Update removes it once it leaves fixed
 * bounds.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;
using DarkTonic.MasterAudio;

/// <summary>
/// Expects a TouchScript TransformGesture on the same object for dragging; without one the element
/// only displays data.
/// </summary>
public class ShoppingCartElement : MonoBehaviour
{
    /// <summary>
    /// create appends the product id to this prefix, so sprites must sit under a Resources folder
    /// at this path, named by id.
    /// </summary>
    private const string _spritesPath = "Minigames/ShoppingCart/textures/";

    public Image _image;
    public Text _description;
    public Text _remainingText;
    public Text _priceText;
    public GameObject _lockedIndicator;
    public GameObject _priceTable;
    public CanvasGroup _canvasGroup; //used to make the element see through or not blocked raycasts
    /// <summary>
    /// Set only through setModel; setRemainingText shows or hides it by count.
    /// </summary>
    GameObject _model;
    public CartProduct _product;

    public bool _locked;
    public ShoppingCartSlot _originalParentSlot;

    /// <summary>
    /// Used by randomize as a symmetric range in degrees about z, so the default gives -5 to 5.
    /// </summary>
    public float randomRotationRange = 5f;
    /// <summary>
    /// Half-widths for randomize in local units, so the default places the icon within -15 to 15 on
    /// x and y.
    /// </summary>
    public Vector2 randomPositionRange = new Vector2(15, 15);
    /// <summary>
    /// Static, so one icon at a time counts as grabbed across all instances; the handlers on the
    /// source element act on this object, which may be a clone rather than this one.
    /// </summary>
    public static ShoppingCartElement _grabbedElement = null;

    private bool transformStarted; // if set to "true", means that TransformStarted event was fired in this class
                        // and we may invoke onTransformed and onTransformCompleted methods from this class
    private Vector2 _grabDeltaPos = Vector2.zero;

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps the handlers from running on a
        // disabled element and from being added twice on re-enable.
        var transformGesture = GetComponent<TouchScript.Gestures.TransformGesture>();
        if (transformGesture)
        {
            transformGesture.TransformStarted += onTransformStarted;
            transformGesture.Transformed += onTransformed;
            transformGesture.TransformCompleted += onTransformCompleted;
        }
    }

    private void OnDisable()
    {
        var transformGesture = GetComponent<TouchScript.Gestures.TransformGesture>();
        if (transformGesture)
        {
            transformGesture.TransformStarted -= onTransformStarted;
            transformGesture.Transformed -= onTransformed;
            transformGesture.TransformCompleted -= onTransformCompleted;
        }

    }

    //creates an element of cart for a given product prefab.
    public void create(CartProduct task, bool locked = false)
    {
        _product = task;
        _locked = locked;

        if (_description)
            _description.text = _product.getName();
        if (_image)
            _image.sprite = Resources.Load<Sprite>(_spritesPath + _product._id);
        if (_lockedIndicator)
            _lockedIndicator.SetActive(_locked);
    }

    //called by the slot containing this element to set a model of the produce placed inside.
    //The model allows to check if the prefab is not null and to disable it if remaining product count is zero
    public void setModel(GameObject model)
    {
        _model = model;
    }

    //sets the number to display as a price
    public void setPriceText(float amount)
    {
        if (_priceText)
        {
            _priceText.gameObject.SetActive(true);
            _priceText.text = ShoppingCartGame._currencyPrefix + amount.ToString() + ShoppingCartGame._currencyPostfix;
        }
    }

    //sets the remaining elements count, or "locked" if the element is locked and has no locked indicator
    public void setRemainingText(int amount)
    {
        if (_remainingText)
        {
			// The text "locked" appears only when there is no separate indicator object; otherwise
			// the count is shown even for locked elements.
			if (_lockedIndicator == null && _locked)
			{
				_remainingText.gameObject.SetActive(true);
				_remainingText.text = "locked";
			}
			else
			{
				// For example, 0 hides the model and 3 shows it.
				if (_model != null)
					_model.SetActive(amount > 0);					
				_remainingText.text = amount.ToString();
			}
        }
    }

    //sets the slot to be a new parent of this element
    public void dropToSlot(ShoppingCartSlot newSlot)
    {
        if (_originalParentSlot != newSlot)
            _originalParentSlot = newSlot;
        // setElement runs even when the slot is unchanged, so dropping on the same slot places the
        // element again.
        if (_originalParentSlot)
            _originalParentSlot.setElement(this);
    }


    void ensureElementIsInBounds(bool rectInRect)
    {
        if (transform.parent == null)
            return;
    }

    //Makes this element look "as if it fell out of the tray/slot",
//randomly changing angle and position withing ranges defined by public variables of this class
    public void randomize(bool position, bool rotation)
    {
        if (position)
            transform.localPosition = new Vector3(Random.Range(-randomPositionRange.x, randomPositionRange.x),
                Random.Range(-randomPositionRange.y, randomPositionRange.y), 0f);

        if (rotation)
            transform.localEulerAngles = new Vector3(0, 0, Random.Range(-randomRotationRange, randomRotationRange));
    }

    private void onTransformStarted(object sender, System.EventArgs e)
    {
        // Gestures during the opening cutscene or after the game ends are ignored;
        // transformStarted stays false, so the move and complete handlers also return early.
        if (ShoppingCartGame.instance.start_cutscene_running || ShoppingCartGame.instance.finished)
            return;

        // Set before the lock check so that completion still runs for a locked element and hides
        // the diet warning shown on the next line.
        transformStarted = true;

        ShoppingCartGame.instance.showDietIncompatible(_product);

        if (_locked)
        {
            MasterAudio.PlaySoundAndForget("Shopping Cart/Drag start fail");
            return;
        }

        var gesture = (TouchScript.Gestures.TransformGesture)sender;
        _grabDeltaPos.x = transform.position.x - gesture.DeltaPosition.x;
        _grabDeltaPos.y = transform.position.y - gesture.DeltaPosition.y;
        _grabDeltaPos = Vector2.zero;

        var rect = this.gameObject.GetComponent<RectTransform>();
        var size = rect.sizeDelta;

        var el = this.gameObject;
        // A drag from the tray (or from an unparented icon) leaves the original in place and drags
        // a clone; a drag from anywhere else moves this element itself.
        if (el.transform.parent == null || el.transform.parent == ShoppingCartGame.instance._productTray)
        { //duplicate this element if the drag had begun in the tray, move it otherwise
            if(!ShoppingCartGame.instance.canDeployProduct(_product))
            {
                if (ShoppingCartGame.instance.speechBubble) //Destroy old bubble if present.
                    Destroy((ShoppingCartGame.instance.speechBubble).gameObject);

                MasterAudio.PlaySoundAndForget("Shopping Cart/Drag start fail");
                SpeechBubble_v2.Descriptor speechDescriptor = new SpeechBubble_v2.Descriptor {
                    followWorldSpaceOffset = ShoppingCartGame.instance.rightCharacterSpeechPoint.transform.position,
                    timeout = 2};
                Story.instance.start_dialog("Shopping Cart/Not Enough Money", new List<SpeechBubble_v2.Descriptor> {speechDescriptor} );

                // Clearing the flag makes the rest of this gesture's callbacks return early, so
                // nothing is dragged.
                transformStarted = false;
                return;
            }
            // The clone starts at the original's position and rotation, so it appears to lift out
            // of the tray.
            el = Object.Instantiate(el, el.transform.position, el.transform.rotation);
        }
        else
            ShoppingCartGame.instance.showNotEnoughMoneyPanel(false);

        // Passing true keeps the world position while reparenting; last sibling draws it above the
        // other children of the drag parent.
        el.transform.SetParent(ShoppingCartGame.instance._dragParent, true);
        el.transform.SetAsLastSibling();

        // Reapplies the source's sizeDelta to the dragged object, then scales it uniformly by the
        // game's tray element size.
        rect = el.GetComponent<RectTransform>();
        rect.sizeDelta = size;
        float s = ShoppingCartGame.instance._elementSizeInTray;
        el.transform.localScale = new Vector3(s, s, s);
        _grabbedElement = el.GetComponent<ShoppingCartElement>();
        if (_grabbedElement && _grabbedElement._canvasGroup)
        {
            // Its Rigidbody is removed so physics does not move the icon while dragged, and Update
            // ignores it until a drop adds a new one.
            _grabbedElement._canvasGroup.blocksRaycasts = false;
            Destroy(_grabbedElement.gameObject.GetComponent<Rigidbody>());
            _grabbedElement.randomize(false, true);
            // Passing -1 writes -1 into the remaining text and hides the model when one is set.
            _grabbedElement.setRemainingText(-1);
            // Only a clone has its product set and the cash display refreshed, since only a clone
            // adds a new item.
            if (el != this.gameObject)
            {
                _grabbedElement._product = _product;
                ShoppingCartGame.instance.updateCashDisplay();
            }
            MasterAudio.PlaySoundAndForget("Shopping Cart/Drag start");
        }
        ShoppingCartGame.instance.updateSliders(true);
        _grabbedElement._priceTable.SetActive(false);
    }

    private void onTransformed(object sender, System.EventArgs e)
    {
        if (!transformStarted)
            return;

        if (_grabbedElement == null || _locked)
            return;

        TouchScript.Gestures.TransformGesture gesture = (TouchScript.Gestures.TransformGesture)sender;
		// Only x and z follow the gesture and y is pinned at 25, so the icon slides on a flat
		// plane; from (10, 25, 5) a delta of (2, 0, -1) gives (12, 25, 4).
		Vector3 position = _grabbedElement.transform.position;
        position.x += gesture.DeltaPosition.x;
		position.y = 25;
        position.z += gesture.DeltaPosition.z;
		_grabbedElement.transform.position = position;
    }

    private void onTransformCompleted(object sender, System.EventArgs e)
    {
        if (!transformStarted)
            return;
        // Cleared at once so a second completion event for the same gesture does nothing.
        transformStarted = false;

        // The ray runs from the camera toward the dragged icon, and each collider test below
        // reaches at most 100 units.
        var ray = new Ray(Camera.main.transform.position, Vector3.zero);
        if(_grabbedElement)
        {
            ray.direction = _grabbedElement.transform.position - ray.origin;
        }
        // Check products can be dropped onto the cart slot
        if (ShoppingCartGame.instance._cart) {
            Collider col =  ShoppingCartGame.instance._cart.GetComponent<Collider>();
            RaycastHit hit;
			if(col != null)
			{
				// Collider.Raycast tests only this collider and ignores every other object in the
				// scene.
				if (col.Raycast (ray, out hit, 100.0F)) 
				{    
					ShoppingCartGame.instance._cart.GetComponent<ShoppingCartSlot>().onReleased(null, null);
				}
			}
        }
        if (ShoppingCartGame.instance._shelvesHolder) {
            Collider col =  ShoppingCartGame.instance._shelvesHolder.GetComponent<Collider>();
            RaycastHit hit;
            if(col != null)
            {
				if (col.Raycast (ray, out hit, 100.0F)) 
				{    
					ShoppingCartGame.instance._shelvesHolder.GetComponent<ShoppingCartTray>().onReleased(null, null);
				}
            }

        }
            // These run for locked elements too, because their start handler set transformStarted.
            ShoppingCartGame.instance.hideDietIncompatible();
            ShoppingCartGame.instance.showNotEnoughMoneyPanel(false);

            if (_grabbedElement == null || _locked)
            return;

        if (_grabbedElement._canvasGroup)
            _grabbedElement._canvasGroup.blocksRaycasts = true;

        // An icon with no slot is destroyed at once; otherwise it is placed in its slot, given a
        // Rigidbody so it falls, and passed to throwIcon.
        if (_grabbedElement._originalParentSlot == null)
            DestroyImmediate(_grabbedElement.gameObject);
        else
        {
            _grabbedElement._originalParentSlot.setElement(_grabbedElement);
            _grabbedElement.ensureElementIsInBounds(false);
            _grabbedElement.gameObject.AddComponent<Rigidbody>();
            ShoppingCartGame.instance.throwIcon(_grabbedElement);
        }

        _grabbedElement = null;

        ShoppingCartGame.instance.updateCashDisplay();
        ShoppingCartGame.instance.updateSliders(true);
    }

    private void placeBack()
    {
        // DestroyImmediate removes the object before the cash display and sliders refresh in the
        // same call.
        DestroyImmediate(gameObject);
        ShoppingCartGame.instance.updateCashDisplay();
        ShoppingCartGame.instance.updateSliders(true);
    }

    void Update() {
        // Only dropped icons (not being dragged, with a Rigidbody) are checked; one that falls
        // below y 4 or leaves x from -20 to 22, such as x = 23, is removed by placeBack.
        if (!transformStarted && GetComponent<Rigidbody>() != null)
        {
            if (
                 (gameObject.transform.position.y < 4
                  || gameObject.transform.position.x < -20
                  || gameObject.transform.position.x > 22)
                 )
            {
                placeBack();
            }
        }
    }

    public void OnClick() {
    }
}

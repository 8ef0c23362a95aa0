/*
 * Holds at most one cart element and takes drops of the element being dragged, refusing them while
 * its current element is locked.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ShoppingCartSlot : MonoBehaviour 
{
	public Image _backgroundImage;
	public Text _timeRangeText;
    public ShoppingCartElement _elementOnMe;

    public void create(string text)
    {
        if (_timeRangeText)
        {
            _timeRangeText.text = text;
        }
    }
    public void setElement(ShoppingCartElement newElement, bool destroyOld = false)
    {
        // Replacing can destroy the old element, but never when the same element is set again.
        if (destroyOld && _elementOnMe != null && _elementOnMe.gameObject != null && _elementOnMe != newElement)
        {
            DestroyImmediate(_elementOnMe.gameObject);
        }
        _elementOnMe = newElement;
        if (_elementOnMe != null)
        {
            // worldPositionStays true keeps the element where it is while it changes parent.
            _elementOnMe.transform.SetParent(transform, true);
            _elementOnMe.randomize(false, true);
        }
    }
    public void onReleased(object sender, System.EventArgs e)
    {
        if (ShoppingCartElement._grabbedElement == null) 
            return;
        // A locked occupant refuses the drop, and the dragged element returns to the slot it came
        // from.
        if (_elementOnMe == null || !_elementOnMe._locked)
        {
            ShoppingCartElement._grabbedElement.dropToSlot(this);
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Shopping Cart/Drop to cart");
        }
        else
        {
            ShoppingCartElement._grabbedElement.dropToSlot(ShoppingCartElement._grabbedElement._originalParentSlot);
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Shopping Cart/Drop to invalid");
        }
    }
}

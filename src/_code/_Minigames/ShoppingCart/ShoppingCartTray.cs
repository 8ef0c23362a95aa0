/*
 * On release over the tray, drops the dragged cart element into no slot and plays the tray sound.
 */
using UnityEngine;
using System;

public class ShoppingCartTray : MonoBehaviour 
{
    public void onReleased(object sender, System.EventArgs e)
    {
        if (ShoppingCartElement._grabbedElement == null) 
            return;
        ShoppingCartElement._grabbedElement.dropToSlot(null);
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Shopping Cart/Drop to tray");
    }
}

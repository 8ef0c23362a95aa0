/*
 * Waiting slot with its own texture, accepting any hero not yet satisfied and playing the drop
 * sound on placement.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class AidWaitingSpot : AidSpot {
	public AidWaitingSpot() { type = eType.waiting; }

	public override void OnEnable() {
		base.OnEnable ();
		SetSlotTexture ("Slot_waiting");
	}

	public override bool accept(AidDistributionHero h) {
		return !h.Satisfied;
	}

	public override void onOccupationEnter() {
		MasterAudio.PlaySoundAndForget ("AidGame/DropSlot");
		base.onOccupationEnter ();
	}
}

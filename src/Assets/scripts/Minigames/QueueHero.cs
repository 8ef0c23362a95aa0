/*
 * A queue minigame hero that registers with QueueGame in Start, tracks the one slot it occupies,
 * and shows its shadow only while grabbed; onGrab refuses unless overridden.
 */
using UnityEngine;

public class QueueHero : MinigameHero {
	public MinigameQueue queue;
	protected MinigameSlot act_slot;
	public void occupyslot(MinigameSlot spot) {
		if (spot == act_slot) return;
		if (act_slot != null) {
			act_slot.Occupier = null;
		}
		act_slot = spot;
		if (act_slot != null) {
			act_slot.Occupier = this;
		}
	}

	public virtual bool onGrab() {
		return false;
	}

	public virtual void onRelease() {

	}

	public virtual void Start() {
		QueueGame.instance.AddHero(this);
	}

	public virtual void LateUpdate() {
		if (shadow) {
			shadow.SetActive(this == QueueGame.instance.GrabbedHero);
		}
	}
}

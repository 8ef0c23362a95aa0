/*
 * Single security spot, reachable through inst, taking distributed heroes whose first three needed
 * amounts sum to zero. A nasty hero placed here calls nasty_leave. If it is removed before its
 * waiting time runs out, nasty_come is called. The timer runs only while the hero stands on the
 * spot. When it ends, the hero is released and walks out along the spot's forward direction.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class AidSuspiciousPersonSpot : AidSpot {
	public float waitingTime = 10;
	float timer;

	public AidSuspiciousPersonSpot() { type = eType.dangerous; }

	public static AidSuspiciousPersonSpot inst = null;

	public override void OnEnable() {
		base.OnEnable ();
		SetSlotTexture ("Slot_security");
	}

	public void Awake() {
		if (inst != null) {
			Debug.LogError ("More than one aidsuspiciouspersonspots!");
		}
		inst = this;
	}

	public void OnDestroy() {
		inst = null;
	}

	public override bool accept(AidDistributionHero h) {
		return h.Distributed && (h.neededAmounts [0] + h.neededAmounts [1] + h.neededAmounts [2] == 0);
	}

	public override void onOccupationEnter() {
		MasterAudio.PlaySoundAndForget ("AidGame/DropSlot");
		base.onOccupationEnter ();
		timer = waitingTime;
		if (occupier.Nasty) {
			AidDistributionGame.instance.nasty_leave();
		}
	}

	public override void onOccupationExit() {
		base.onOccupationExit ();
		// occupier is still set here because the base setter calls this hook before clearing it.
		if (occupier.Nasty && timer > 0.0f) {
			AidDistributionGame.instance.nasty_come();
		}
	}

	public override void OccupationUpdate() {
		base.OccupationUpdate ();
		if (occupier.State == AidDistributionHero.eState.onspot) {
			timer -= GameEngine.DT;
			if (timer <= 0) {
				AidDistributionHero h = occupier;
				occupier.occupyslot(null);
				h.State = AidDistributionHero.eState.exitwalkout;
				h.ExitDir = transform.forward.normalized;
			}
		} else {
			// A hero still walking in restarts with the full waiting time.
			timer = waitingTime;
		}
	}
}

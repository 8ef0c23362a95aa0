/*
 * Slot for an aid-distribution hero who gives up. Once the hero stands on it, the hero plays the
 * angry animation, the game is told the hero exited, and the garbage is shown. After that
 * animation's length, the slot frees itself, sends the hero walking back and plays a give-up
 * sound. When the hero leaves, the slot destroys itself.
 */
using UnityEngine;

public class RecycleGarbageSlot : AidSpot
{
	public RecycleGarbageSlot()
	{
		type = eType.garbage;
		displayPosition = eDisplayPosition.none;
	}
	public override bool accept(AidDistributionHero h)
	{
		return false;
	}
	private int state = 0;
	private float timer = 0.0f;
	public override void onOccupationEnter()
	{
		base.onOccupationEnter();
		state = 0;
	}
	public override void OccupationUpdate()
	{
		base.OccupationUpdate();
		switch (state)
		{
			case 0:
			if (occupier.State == AidDistributionHero.eState.onspot)
			{
				occupier.mc.start_anim(character_anim.angry,AidDistributionHero.ft,character_anim.idle1,true);
				timer = occupier.mc.get_anim_length(character_anim.angry);
				AidDistributionGame.instance.heroExited(occupier);
				
				AidDistributionGame.instance.show_garbage();

				state = 1;
			}
			break;
			case 1:
			timer -= GameEngine.DT;
			if (timer <= 0.0f)
			{
				var h = occupier;
				occupier.occupyslot(null);
				h.State = AidDistributionHero.eState.walkingback;
				DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AidGame/GaveUp");
				h.destroy_batyu();
			}
			break;
		}
	}
	public override void onOccupationExit()
	{
		base.onOccupationExit();
		Destroy(gameObject);
	}
}

/*
 * Queue spot that refuses dropped heroes and gives its occupier a random patience time. While the
 * hero stands here and no start cutscene runs, the timer counts down each frame. At one fifth of
 * the start value the hero turns angry once. At zero the hero gives up and walks back, going to a
 * generated garbage slot in the recycle variant or to no slot otherwise.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System;
using System.IO.Compression;
using UnityEngine.Assertions;

public class AidQueueSpot : AidSpot {
	float timer;
	private float starttime = 1.0f;
	public float delayMin = 2;
	public float delayMax = 4;

	public AidQueueSpot() { type = eType.queue; }

	public override bool accept(AidDistributionHero h)
	{
		return false;
	}

	public bool Hurry
	{
		get
		{
			// True in the last fifth of the patience; with starttime 3 it turns true once timer
			// drops below 0.6.
			return occupier != null && timer < starttime * 0.2f;
		}
	}

	public void Start () {
	}

	public override void onOccupationEnter()
	{
		base.onOccupationEnter ();
		// Keeping the drawn value in starttime lets the threshold and the slider be measured
		// against it.
		timer = UnityEngine.Random.Range (delayMin, delayMax);
		starttime = timer;
	}

	public override void onOccupationExit()
	{
		base.onOccupationExit ();
	}

	public override void OccupationUpdate()
	{
		base.OccupationUpdate ();
		if (occupier.State == AidDistributionHero.eState.onspot) {
			if (Minigame.instance.start_cutscene_running) {
				// The timer is paused during the cutscene, and the first occupied queue spot seen
				// supplies the dialog hero if none is set.
				if (!Minigame.instance.dialog_hero) {
					Minigame.instance.dialog_hero = occupier.mc;
				}
			}
			else {
				float timerfloat = timer;
				float starttimersmall = starttime * 0.2f;
				timer -= GameEngine.DT;
				// Comparing before and after the decrement fires the reaction only on the crossing
				// frame, e.g. 0.61 to 0.59 with starttime 3.
				if (timerfloat > starttimersmall && timer <= starttimersmall) {
					MasterAudio.PlaySoundAndForget ("AidGame/Impatient");
					occupier.mc.start_anim (character_anim.angry, 0.2f, character_anim.idle1, true);
				}
				if (timer <= 0.0f) {
					// Keeps the hero before occupyslot, because the occupier field may no longer
					// hold it afterwards.
					AidDistributionHero h = occupier;
					if (AidDistributionGame.instance.RecycleGame)
					{
						var rgs = AidDistributionGame.instance.generate_garbage_slot();
						occupier.occupyslot(rgs);
					}
					else
					{
						occupier.occupyslot(null);
					}
					h.State = AidDistributionHero.eState.walkingback;
					MasterAudio.PlaySoundAndForget ("AidGame/GaveUp");
					timer = 0.0f;
				}
				if (occupier != null) {
					// With timer 1.5 of starttime 3 the slider shows half full.
					occupier.DisplayObject.slider.fillAmount = timer / starttime;
					occupier.DisplayObject.slider.color = occupier.DisplayObject.GreenColor;
				}
			}
		}
	}
}

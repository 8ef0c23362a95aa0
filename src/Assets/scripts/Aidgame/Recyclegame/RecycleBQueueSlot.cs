/*
 * Front-of-queue slot that never accepts dropped heroes. While it is occupied, it waits for its
 * hero to stand on the spot, then makes that hero the playing hero. It shows the hero's entry text
 * and the registrator's reaction, and schedules a question-mark icon over the hero. incoming_text
 * limits this to once per occupation, and hicon stops the icon from being scheduled twice until
 * the hero leaves onspot.
 */
using UnityEngine;

public class RecycleBQueueSlot : MinigameSlot
{
	public RecycleBQueueSlot()
	{
		type = "queue";
	}
	public override bool accept(MinigameHero h)
	{
		return false;
	}
	private bool incoming_text = false;
	private bool hicon = false;
	private void create_icon()
	{
		// The occupier may have left during the 1.5 s Invoke delay, in which case no icon is made.
		if (!occupier)
		{return;}
		RecycleBHeroIcon.create("Minigames/Aidgame/Items/questionmark",occupier as RecycleBHero);
	}
	public override void onOccupationEnter()
	{
		base.onOccupationEnter();
		incoming_text = false;
		hicon = false;
	}
	public RecycleBGame Game
	{
		get {return RecycleBGame.instance;}
	}
	public override void OccupationUpdate()
	{
		base.OccupationUpdate();
		var h = occupier as RecycleBHero;
		var hstate = h.State;
		if (!incoming_text && hstate == RecycleBHero.eState.onspot)
		{
			if (!Minigame.instance.dialog_hero)
			{
				Minigame.instance.dialog_hero = h.mc;
			}

			// These early returns come before incoming_text is set, so the greeting is tried again
			// on later updates.
			if (Game.start_cutscene && Game.start_cutscene.activeInHierarchy){return;}
			if (!Game.mehet) {return;}
			Game.playing_hero = h;
			float timeout = 10.0f;
			float delay = 0.4f;
			if (!string.IsNullOrEmpty(h.CD.entry_text))
			{
				var d = new SpeechBubble_v2.Descriptor()
				{
					followObject = h.mc.head,
					timeout = timeout,
					fade_out_time = 0.5f,
					Angle = RecycleBGame.instance.speechBubbleAngleOnQueueSlot
					,autoAngle = false
					,angleConstrait = true
				};
					
				Game.createBubble(h.CD.entry_text,d,0);
			}
			if (!string.IsNullOrEmpty(h.CD.entry_reaction))
			{
				var d = new SpeechBubble_v2.Descriptor()
				{
					followObject = Game.registrator.mc.head,
					followWorldSpaceOffset = Game.registrator.speech_bubble_offset,
					timeout = timeout,
					fade_out_time = 0.5f,
					Angle = RecycleBGame.instance.speechBubbleAngleOnRegistratorSlot
					,autoAngle = false
					,angleConstrait = true
				};
					
				// The reaction appears 0.4 s after the entry text.
				Game.createBubble(h.CD.entry_reaction,d,delay);
			}
			if (!hicon)
			{
				base.Invoke("create_icon",1.5f);
				hicon = true;
			}
			incoming_text = true;
		}
		else if (hstate != RecycleBHero.eState.onspot)
		{
			hicon = false;
		}
	}
}

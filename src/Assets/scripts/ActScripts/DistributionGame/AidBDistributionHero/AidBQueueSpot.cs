/*
 * A queue spot that never accepts a hero through accept. Once its occupier reaches the onspot
 * state, it plays the arrival: during the start cutscene it only records the occupier as the
 * dialog hero; otherwise it makes the occupier the playing hero, shows its entry text and each
 * koofa's reaction in speech bubbles, and schedules a question-mark icon. Both flags are cleared
 * on enter, so this runs once per occupation.
 */
using UnityEngine;

public class AidBQueueSpot : AidBSpot {

	bool incoming_text = false;
	bool hicon = false;

	public AidBQueueSpot()
	{
		this.type = eType.queue;
	}

	public override bool accept(AidBDistributionHero h)
	{
		return false;
	}

	private void create_icon()
	{
		// The occupier may have left during the 1.5 s delay before this runs.
		if (!occupier)
			return;
		AidBHeroIcon.create("Minigames/Aidgame/Items/questionmark", occupier);
	}

	public override void onOccupationEnter()
	{
		base.onOccupationEnter();
		incoming_text = false;
		hicon = false;
	}

	public override void OccupationUpdate()
	{
		base.OccupationUpdate();
		AidBDistributionGame game = AidBDistributionGame.instance;

		if (!incoming_text && occupier.State == AidBDistributionHero.eState.onspot)
		{
			if (Minigame.instance.start_cutscene_running)
			{
				if (!Minigame.instance.dialog_hero)
				{
					Minigame.instance.dialog_hero = occupier.mc;
				}
				// Returns before incoming_text is set, so the check repeats every frame until the
				// cutscene ends.
				return;
			}

			game.playing_hero = occupier;
			occupier.CameIn = true;

			float timeout = 10.0f;

			if (!string.IsNullOrEmpty(occupier.CD.entry_text))
			{
				SpeechBubble_v2.Descriptor desc = new SpeechBubble_v2.Descriptor();
				desc.followObject = occupier.mc.head;
				desc.followWorldSpaceOffset = Vector3.zero;
				desc.timeout = timeout;
				desc.fade_out_time = 0.5f;
				desc.autoAngle = false;
				desc.Angle = 0.0f;

				game.createBubble(desc, occupier.CD.entry_text, 0.0f);
			}

			// -- koofák.
			for (int i = 0; i < 4; i++)
			{
				AidBKoofa koofa = game.koofa[i];
				if (koofa == null)
					continue;

				string text = occupier.CD.offer_data[i].entry_reaction;
				if (string.IsNullOrEmpty(text))
					continue;

				// Staggers the reactions: index 0 starts at 0.4 s and index 3 at 1.3 s. Each
				// timeout is shortened by its delay, so every bubble ends at 10 s.
				float delay = 0.4f + 0.3f * (float)(i);

				SpeechBubble_v2.Descriptor desc_2 = new SpeechBubble_v2.Descriptor();
				desc_2.followObject = koofa.mc.head;
				desc_2.followWorldSpaceOffset = koofa.speech_bubble_offset;
				desc_2.timeout = timeout - delay;
				desc_2.fade_out_time = 0.5f;
				desc_2.autoAngle = false;
				desc_2.Angle = -80.0f;

				game.createBubble(desc_2, text, delay);
			}

			if (!hicon)
			{
				Invoke("create_icon", 1.5f);
				hicon = true;
			}
			incoming_text = true;
		}
		else if (occupier.State != AidBDistributionHero.eState.onspot)
		{
			hicon = false;
		}
	}
}

/*
 * Exit slot for RecycleB that accepts only satisfied heroes. When the occupier stands on the spot,
 * it switches the hero to exithappy and shows the hero's exit text and the registrator's reaction
 * as 5 second speech bubbles, when either text is set.
 */
using UnityEngine;

public class RecycleBExitSlot : MinigameSlot {
	public RecycleBExitSlot() {
		type = "exit";
	}

	public override void OnEnable() {
		base.OnEnable();
		SetSlotTexture("Slot_exit");
	}

	public override bool accept(MinigameHero h) {
		return (h as RecycleBHero).satisfied;
	}

	public override void OccupationUpdate() {
		base.OccupationUpdate();
		var hero = occupier as RecycleBHero;
        var game = RecycleBGame.instance;
		if (hero.State == RecycleBHero.eState.onspot &&
		    hero.State != RecycleBHero.eState.exitwalkout && 
		    hero.State != RecycleBHero.eState.exithappy) {
			// The state change makes the onspot check fail on later frames, so the bubbles appear
			// once.
			hero.State = RecycleBHero.eState.exithappy;
	        if (!string.IsNullOrEmpty(hero.CD.exit_text)) {
	            SpeechBubble_v2.Descriptor sd = new SpeechBubble_v2.Descriptor();
				sd.followObject = hero.mc.head;
	            sd.timeout = 5;
	            sd.fade_out_time = 0.5f;
                sd.Angle = game.speechBubbleAngleOnExitSlot;
                sd.autoAngle = false;
                sd.angleConstrait = true;
                game.createBubble(hero.CD.exit_text, sd, 0);
			}

			if (!string.IsNullOrEmpty(hero.CD.exit_reaction)) {
				SpeechBubble_v2.Descriptor sd = new SpeechBubble_v2.Descriptor();
				sd.followObject = game.registrator.mc.head;
				sd.timeout = 5;
				sd.fade_out_time = 0.5f;
                sd.Angle = game.speechBubbleAngleOnRegistratorSlot;
                sd.autoAngle = false;
                sd.angleConstrait = true;
                game.createBubble(hero.CD.exit_reaction, sd, 0);
			}
		}
	}
}

/*
 * Drop slot for the RecycleB minigame, one for each garbage type picked by the 1-based
 * garbage_index. It accepts registered, unsatisfied heroes while the game's rp for its type is
 * above zero. One second after a hero stands on the spot, it either takes that garbage and flies a
 * reward icon to the bar GUI, or, if the hero has none, clears the hero's garbage with red texts
 * and a registrator speech bubble. voltmar limits this to once per occupation.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecycleBDropSlot : MinigameSlot {
	GameObject particle;
	bool voltmar = false;
	public GameObject flyingIconPrefab;
	float timer;

	public int garbage_index = 1;
    RecycleBGame Game { get { return RecycleBGame.instance; } }

	public RecycleBDropSlot() {
		type = "drop";
	}

	public override void OnEnable() {
		base.OnEnable();

		RecycleBGame game = RecycleBGame.instance;

		string particle_prefab_path = "Minigames/AidBgame/Prefabs/FILLUP_Package1";
		GameObject prefab = Resources.Load<GameObject>(particle_prefab_path);
		// The particle is created once, placed beside this type's container and hidden until a
		// hero is processed.
		if (prefab!=null && !particle) {
			particle = GameObject.Instantiate(prefab);
			particle.transform.SetParent(game.container_position[garbage_index-1].transform.parent, true);
			particle.transform.position = transform.position+transform.up;
			particle.transform.eulerAngles = transform.eulerAngles;
			particle.SetActive(false);
		}

		// A slot whose index exceeds the situation's resource types disables itself, for example
		// index 3 with two types; otherwise its texture comes from the lower-cased type name.
		if (game.sd.resource_types.Count < garbage_index) {
			gameObject.SetActive(false);
			return;
		}
		string tex = "Slot_"+game.sd.resource_types[garbage_index-1].ToLower();
		SetSlotTexture(tex);
	}

	public override bool accept(MinigameHero h) {
		RecycleBHero hero = h as RecycleBHero;
		return hero.registered && !hero.satisfied && RecycleBGame.instance.rp[garbage_index-1] > 0;
	}

	void create_icon() {
		if (!occupier) return;
		var hero = occupier as RecycleBHero;
		RecycleBHeroIcon.create("Minigames/Aidgame/Items/done", hero);
	}

	void create_icon2() {
		if (!occupier) return;
		var hero = occupier as RecycleBHero;
		RecycleBHeroIcon.create("Minigames/Aidgame/Items/reregistration", hero);
	}

	public override void OccupationUpdate() {
		base.OccupationUpdate();
		var hero = occupier as RecycleBHero;
        var game = RecycleBGame.instance;
        if (hero.State == RecycleBHero.eState.onspot && !voltmar) {

			// The timer is set on arrival; satisfied heroes get 0, so nothing is processed for
			// them.
			if (timer > 0) {
				if(particle)
					particle.SetActive(true);
				
				timer -= GameEngine.DT;
				if (timer <= 0) {
					voltmar = true;
					if (hero.get_garbage_amount(garbage_index) > 0) {
						hero.clear_garbage(garbage_index);
						RecycleBGame.CharacterData.Component comp = hero.get_component(garbage_index);
						FlyingText.start(comp.name, hero.GrabPos, Color.green, game.flyingtextfolder, 3.0f);
						ThrowReward(comp);
						if (hero.satisfied) {
							// The done or re-registration icon appears 1 second after processing.
							Invoke("create_icon", 1);
						}
						else {
							Invoke("create_icon2", 1);
						}
					}
					else {
						// Red texts are staggered 0.35 seconds apart from 0.1 seconds, so three
						// carried components show at 0.1, 0.45 and 0.8 seconds.
						float delay = 0.1f;
						foreach (var comp in hero.CD.comp) {
							if (comp.amount > 0) {
								StartCoroutine(FlyingText.start(comp.name, hero.GrabPos, Color.red, game.flyingtextfolder, 3.0f, delay));
								delay += 0.35f;
							}
						}
						hero.clear_all_garbage(garbage_index);
						if (!string.IsNullOrEmpty(hero.CD.bad_choice)) {
							SpeechBubble_v2.Descriptor sd = new SpeechBubble_v2.Descriptor();
							sd.followObject = game.registrator.mc.head;
							sd.followWorldSpaceOffset = game.registrator.speech_bubble_offset;
							sd.timeout = 3;
							sd.fade_out_time = 0.5f;
							sd.Angle = game.speechBubbleAngleOnDropSlot;
							sd.autoAngle = false;
							sd.angleConstrait = true;
							game.createBubble(hero.CD.bad_choice, sd);
						}
						Invoke("create_icon", 1);
					}
					// The pool GUI is refreshed after either outcome.
					game.set_pool_gui();
				}
			}
		} else {
			if (particle)
				particle.SetActive(false);
		}
	}

    public void ThrowReward(RecycleBGame.CharacterData.Component c)
    {
        // rew_type indexes the bar icons. The icon flies from the hero's head on screen to the
        // matching bar icon, and the bar value changes only when the flight finishes.
        int index = (int)c.rew_type;
        GameObject flying = GameObject.Instantiate(this.flyingIconPrefab, transform.position, transform.rotation);
        flying.transform.SetParent(RecycleBGame.instance.InGameGUI.transform);
        flying.transform.localScale = new Vector3(1, 1, 1);
        flying.transform.FindChild("Icon").GetComponent<Image>().sprite = Game.bar_GUI.barIcons[index].sprite;
        flying.transform.FindChild("Text").GetComponent<Text>().text = c.rew_amount.ToString();
        flying.GetComponent<FlyingIcon>().Fly(
            0.5f, 
            50, 
            Camera.main.WorldToScreenPoint(occupier.mc.head.transform.position),
            Game.bar_GUI.barIcons[(int)c.rew_type].gameObject.transform.position
            );
        flying.GetComponent<FlyingIcon>().onFinishDelegates += () =>
        {
            
            Game.bar_GUI.change_bar_value(c.rew_type, c.rew_amount);
        };
    }


	public override void onOccupationEnter () {
		base.onOccupationEnter ();
		var hero = occupier as RecycleBHero;

		// Resets per arrival so each new occupier is processed once.
		voltmar = false;
		if (!hero.satisfied) {
			timer = 1;
		} else {
			timer = 0;
		}
	}

	/// <summary>
	/// True once the timer has run out, or when it was set to 0 for a satisfied hero.
	/// </summary>
	public bool done { get { return timer <= 0; } }
}

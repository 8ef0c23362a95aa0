/*
 * Owns a generated character shown as a story actor and registers itself with its parent minigame.
 * The character starts hidden at tiny scale. Grow and Shrink only set a target scale, and Update
 * moves the scale toward it at a fixed speed. The character is deactivated when a shrink reaches
 * its target.
 */
using UnityEngine;

public class StoryActor : MonoBehaviour {
	public string actor_name = "professor";
	MinigameCharacter mc;

	public MinigameCharacter MC { get { return mc; } }
	GameObject mco {  get { return mc.gameObject; } }

	float mini_scale = 0.01f;
	float maxi_scale = 0.3f;
	float act_scale = 0.01f;
	float target_scale = 0.01f;
	float scale_speed = 2.0f;

	/// <summary>
	/// 0.01/0.3, about 0.033, at rest and 1 when fully grown.
	/// </summary>
	public float scale_rate { get { return act_scale /  maxi_scale; } }

	// Use this for initialization
	void Start () {
		var mg = transform.parent.GetComponent <MinigameTest> ();
		if (mg) {
			mg.story_actor = this;
		}

		mc = CharacterGenerator.instance.generate_character (actor_name).GetComponent<MinigameCharacter> ();
		mc.start_anim (character_anim.idle1, 0.0f, character_anim.num, true);
		mc.head_collider.gameObject.SetActive (false);
		mco.SetActive (false);
		mco.transform.SetParent (transform, false);

		// Matches act_scale's starting value so Update starts without a jump.
		transform.localScale = new Vector3 (0.01f, 0.01f, 0.01f);
	}

	// Update is called once per frame
	void Update () {
		if (act_scale < target_scale) {
			// Growing from 0.01 to 0.3 at 2 per unit of DT takes about 0.145 units.
			act_scale += GameEngine.DT * scale_speed;
			if (act_scale > target_scale) {
				act_scale = target_scale;
			}
		} else if (act_scale > target_scale) {
			act_scale -= GameEngine.DT * scale_speed;
			if (act_scale < target_scale) {
				act_scale = target_scale;
				// Deactivated only when the shrink completes, so the character stays visible while
				// it shrinks.
				mco.SetActive (false);
			}
		}
		transform.localScale = Vector3.one * act_scale;
	}

	public void Grow() {
		target_scale = maxi_scale;
		// Activated before growing so the character is visible during the scale-up.
		mco.SetActive (true);
		if (mc) {
			mc.start_anim (character_anim.idle1, 0.0f, character_anim.num, true);
		}
	}

	public void Shrink() {
		target_scale = mini_scale;
	}
}

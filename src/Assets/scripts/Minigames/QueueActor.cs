/*
 * Drives one queue character: it builds a model, walks it along a spline if one is set and then
 * idles, glancing at the camera at random intervals. On Leave it walks the character backward out
 * of the scene. Actors with no actor_name join QueueGame's actor_list on enable, while named ones
 * generate their own model in Start. Start calls mc, so an unnamed actor needs generate_model
 * called before Start runs.
 */
using UnityEngine;

public class QueueActor : MonoBehaviour {
	public enum State {
		enter,
		idle,
		leave,
	}

	MinigameCharacter _mc;
	public MinigameCharacter mc {
		get { return _mc; }
	}

	public string actor_name;
	public float characterSizeMultiplier = 1;
	public Vector3 speech_bubble_offset = Vector3.zero;

	public void generate_model(string mid) {
		GameObject go = CharacterGenerator.instance.generate_character(mid);
		if (go) {
			go.SetActive(true);
			go.transform.SetParent(transform, false);
			_mc = go.GetComponent<MinigameCharacter>();
			_mc.ScaleModifier = characterSizeMultiplier;
		}
	}

	float splineTime = 0;
	public Spline spline;
	State state;

	const float turnSpeed = 360;

	void OnEnable() {
		// Only unnamed actors register, and the Contains check stops a duplicate entry when the
		// object is enabled again.
		if (string.IsNullOrEmpty(actor_name) && !QueueGame.instance.actor_list.Contains(this)) {
			QueueGame.instance.actor_list.Add(this);
		}
	}

	void Start() {
		if (!string.IsNullOrEmpty(actor_name)) {
			generate_model(actor_name);
		}
		
		if (spline) {
			state = State.enter;
			mc.start_anim(character_anim.walk, 0, character_anim.num, true);
		} else {
			state = State.idle;
			mc.start_anim(character_anim.idle1, 0, character_anim.num, true);
		}

		// The first glance comes 2 to 3 seconds after start.
		head_pitch_timer = Random.Range(2f, 3f);
	}

	void LateUpdate() {
		if (state == State.idle) {
			update_head_pitch();
		}
	}

	float head_pitch_timer = 0;
	void update_head_pitch() {
		head_pitch_timer -= GameEngine.DT;
		if (head_pitch_timer <= 0) {
			head_pitch_timer = Random.Range(2f, 3f);
			// Alternates every 2 to 3 seconds: a level head aims at the camera, and an aimed head
			// returns to straight ahead.
			if (mc.target_pitch == 0) {
				Vector3 d = Camera.main.transform.position-mc.head.transform.position;
				d = transform.InverseTransformDirection(d).normalized;
				MathUtil.Vector3ToEuler(d, ref mc.target_pitch, ref mc.target_yaw);
				mc.target_yaw *= Mathf.Rad2Deg;
				mc.target_pitch *= -Mathf.Rad2Deg;

				// The glance is dropped when the camera is more than 80 degrees to either side,
				// such as behind the actor.
				if (Mathf.Abs(mc.target_yaw)>80) {
					mc.target_yaw = 0;
					mc.target_pitch = 0;
				}
			}
			else {
				mc.target_pitch = 0;
				mc.target_yaw = 0;
			}
		}
	}

	public void turnto(Vector3 dir, float ts = turnSpeed) {
		float target_rot = 0;
		float tmp = 0;
		MathUtil.Vector3ToEuler(dir, ref tmp, ref target_rot);
		target_rot *= Mathf.Rad2Deg;

		float current_rot = transform.eulerAngles.y;
		float diff = target_rot-current_rot;
		// Wraps diff into the shorter turn: for target 10 and current 350, diff is -340, plus 360
		// gives 20, so it turns 20 degrees instead of 340.
		if (diff >  180) diff -= turnSpeed;
		if (diff < -180) diff += turnSpeed;
		
		float change = ts*GameEngine.DT;
		// Snaps onto the target when the remaining angle is smaller than one frame's step, so the
		// rotation does not overshoot and swing back.
		if (Mathf.Abs(diff) < change) current_rot = target_rot;
		else current_rot += change*Mathf.Sign(diff);
		
		transform.eulerAngles = new Vector3(0, current_rot, 0);
	}

	Vector3 target_pos;
	void Update() {
		float dt = GameEngine.DT;
		switch (state) {
		case State.enter:
			// Spline time advances at the shared walk speed. At max_time it is clamped and the
			// idle animation starts, but the position is still set this frame.
			splineTime += dt * CharacterGenerator.instance.walk_speed;
			float spline_end = spline.m_Spline.max_time;
			if (splineTime >= spline_end) {
				splineTime = spline_end;
				state = State.idle;
				mc.start_anim(character_anim.idle1, 0, character_anim.num, true);
			}
			transform.position = spline.get_pos(splineTime);
			// The spline velocity is taken into world space and only its yaw is used, so the actor
			// faces along the path.
			Vector3 d = spline.transform.TransformDirection(spline.m_Spline.get_vel(splineTime)).normalized;
			float tmp = 0;
			float targ = 0;
			MathUtil.Vector3ToEuler(d, ref tmp, ref targ);
			transform.eulerAngles = new Vector3(0, targ*Mathf.Rad2Deg);
			break;
		case State.idle: break;
		case State.leave:
			mc.target_yaw = 0;
			mc.target_pitch = 0;
			var delta = target_pos - transform.position;
			// The actor is destroyed once it is within 1 unit of its exit point.
			if (delta.magnitude < 1f) {
				Destroy( gameObject);
				break;
			}

			delta.Normalize();
			turnto(delta, turnSpeed);
			// Moves only while facing within 90 degrees of the target, at up to 6 units per second
			// scaled by the cosine of the angle, so it turns mostly in place first.
			var coef = Vector3.Dot(delta, transform.forward);
			if (coef > 0) {
				transform.position += coef * 6f * GameEngine.DT * delta;
			}
			break;
		}
	}

	public void Leave() {
		// Only spline-less actors leave, and only if a minigame exists. A copy stays in the
		// original parent while this one is moved under the minigame and walks toward a point 5
		// units behind its facing.
		if (!spline && Minigame.instance) {
			Instantiate(gameObject, gameObject.transform.parent, true);
			gameObject.transform.SetParent(Minigame.instance.gameObject.transform, true);
			state = State.leave;
			target_pos = transform.position - 5f * transform.forward;
			mc.start_anim(character_anim.walk, 0, character_anim.num, true);
		}
	}
}

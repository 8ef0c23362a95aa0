/*
 * Drives the character standing at a chapter's active minigame and walking the spline to the next
 * one. Start resolves the chapter, places the walker, and generates the character named by the
 * chapter's actor_name. Changing state picks the looping animation, and Update acts on it each
 * frame: idle turns body and head toward the camera, speak faces the minigame's dd object, and
 * walk advances along the spline, moving camera and track and returning to idle at the end. Idle
 * speech bubbles appear at random intervals.
 */
using UnityEngine;

public class ChapterWalker : MonoBehaviour
{
	/// <summary>
	/// Degrees per second for turnto; the same value, 360, also wraps angle differences.
	/// </summary>
	private const float turnSpeed = 360f;

	private Chapter chapter;
	private MinigameCharacter mc;

	// Spline.
	private SplineWalkerCutsceneComponent swcsc;

	public enum State : int
	{
		uninited,
		idle,
		speak,
		walk,
	}

	private State _state;

	private SpeechBubble_v2 idle_bubble;
	private float idle_bubble_timer;
	/// <summary>
	/// Time along the active minigame's first spline, clamped to its max_time.
	/// </summary>
	private float spline_timer;
	private float walk_speed = 1.25f;
	/// <summary>
	/// Progress of the post-teleport grow-in; 1 means full size and no scaling is applied.
	/// </summary>
	private float scale_rate = 1.0f;

	public void SetChapter(Chapter ch)
	{
		this.chapter = ch;
		
		SetPosInChapter();
	}

	// Accessors.
	public Chapter CH { get { return chapter; } }
	public MinigameCharacter MC { get { return mc; } }
	private GameObject mco { get { return mc.gameObject; } }
	private State state { get { return _state; } set { this._set_state(value); } }
	public State CurrentState { get { return state; } }

	private void _set_state(State new_state)
	{
		// Reassigning the current state does nothing, so a looping animation is not restarted;
		// speak reuses the idle animation.
		if (_state == new_state) return;
		_state = new_state;
		switch (_state)
		{
			case State.idle: mc.start_anim(character_anim.idle1, 0f, character_anim.num, true); break;
			case State.walk: mc.start_anim(character_anim.walk, 0f, character_anim.num, true); break;
			case State.speak: mc.start_anim(character_anim.idle1, 0f, character_anim.num, true); break;
		}
	}

	/// <summary>
	/// Moves to minigame m, possibly in another chapter, makes it active and snaps to its spline
	/// start or its own position.
	/// </summary>
	public void teleport(MinigameTest m)
	{
		var prev_mg = chapter.active_minigame;
		// Teleport to the this minigame.
		chapter = m.chapter;
		chapter.active_minigame = m;
		{
			var d = m;
			if (d.spline_to_next != null && d.spline_to_next.Count > 0)
			{
				var spl = d.spline_to_next[0];
				// Set minigame position.
				transform.position = spl.get_pos(0.0f);
			}
			else
			{
				transform.position = d.transform.position;
			}
		}
		// Smooth the transition if we went to a different minigame or the chapterwalker is currently moving.
		if (state != State.idle || prev_mg != m) { scale_rate = 0.2f; }

		// The walker ends idle, which also halts any walk in progress.
		idle();
	}

	// Methods.
	public void walk(SplineWalkerCutsceneComponent _swcsc)
	{
		// Walking restarts at time zero of the active minigame's first spline, and the track is
		// rebuilt for that time at once.
		this.swcsc = _swcsc;
		state = State.walk;

        spline_timer = 0f;

        set_track(false);
	}

	public void speak() { state = State.speak; }
	public void idle() { state = State.idle; }

	private void start_idle_bubble()
	{
		// Each bubble resets the countdown to a random value between the engine's min and max, and
		// any earlier bubble is killed so only one shows.
		idle_bubble_timer = UnityEngine.Random.Range(GameEngine.instance.idle_bubble_time_min, GameEngine.instance.idle_bubble_time_max);

		if (idle_bubble) { idle_bubble.Kill(); }

		var canvas = Story.instance.GetComponent<Canvas>();

		var d = new SpeechBubble_v2.Descriptor();
		d.followObject = mc.head;
		d.followWorldSpaceOffset = Vector3.zero;
		d.timeout = 3.0f;
		d.fade_out_time = 0.5f;
		d.Angle = 0.0f;
		d.autoAngle = false;
		d.stayInCanvas = false;

		idle_bubble = SpeechBubble_v2.create(d, chapter.active_minigame.idle_text, canvas.gameObject, true);
	}

	// Updates.
	private void update_idle_bubble()
	{
		// While paused, in a dialog, not idle or in a cutscene, the countdown is held at no less
		// than 1 s and any bubble is removed, so a bubble appears at least a second after those
		// conditions clear.
		idle_bubble_timer -= GameEngine.DT;

		if (GameEngine.paused || GameEngine.instance._isDialogActive || state != State.idle || Cutscene.cutscene_running) { if (idle_bubble_timer < 1.0f) { idle_bubble_timer = 1.0f; } if (idle_bubble) { idle_bubble.Kill(); idle_bubble = null; } return; }

		if (idle_bubble_timer < 0.0f) { start_idle_bubble(); }
	}

	/// <summary>
	/// Shows a bubble at once and restarts the countdown.
	/// </summary>
	public void greet() { start_idle_bubble(); }

    public void SetPosInChapter()
    {
        MinigameTest minigame = chapter.active_minigame;

        if (minigame.spline_to_next != null && minigame.spline_to_next.Count > 0)
        {
            var spl = minigame.spline_to_next[0];
            // Set minigame position.
            transform.position = spl.get_pos(0f);
        }
        else
        {
            transform.position = minigame.transform.position;
        }                
    }

	private void Start()
	{
		idle_bubble_timer = UnityEngine.Random.Range(GameEngine.instance.idle_bubble_time_min, GameEngine.instance.idle_bubble_time_max);

		// The chapter can be set beforehand through SetChapter; otherwise it comes from the parent
		// object.
		if (!chapter)
			chapter = transform.parent.GetComponent<Chapter>();
        
        SetPosInChapter();
        
		{
			var cg = CharacterGenerator.instance;
			var cid = chapter.actor_name;
			mc = cg.generate_character(cid).GetComponent<MinigameCharacter>();
		}
		// The head collider is turned off and the character is parented without keeping world
		// position, so it sits at the walker's origin.
		mc.head_collider.gameObject.SetActive(false);
		mco.SetActive(true);
		mco.transform.SetParent(this.transform, false);

		state = State.idle;
	}

	public void turnto(float target, float ts = turnSpeed)
	{
		var y = transform.eulerAngles.y;

		// Target angle in -180, +180.
		var ad = (target - y);
		// Because turnSpeed is 360 these lines wrap the difference into -180..180: turning from
		// 350 to a target of 10, ad = -340 becomes 20, so the turn takes the short way.
		if (ad > 180f) { ad -= turnSpeed; }
		if (ad < -180f) { ad += turnSpeed; }

		float speed = ts * GameEngine.DT;
		// The step is ts * DT degrees; when less than one step remains the yaw snaps to the
		// target, so it never overshoots.
		if (Mathf.Abs(ad) < speed) { y = target; }
		else { y += speed * Mathf.Sign(ad); }

		transform.eulerAngles = new Vector3(0f, y, 0f);
	}
    
    public void set_track(bool whole = false)
    {
        // Maps walk progress onto the visual path's time range: spline_timer 2 of max_time 4 with
        // a visual max_time of 10 builds the track up to 5, while whole passes -1 instead.
        var spline = chapter.active_minigame.spline_to_next[0];
        var go = chapter.active_minigame.visual_path_to_next[0];
        var vis_spline = go.GetComponent<Spline>();
        var tr = vis_spline.GetComponent<TrackRenderer>();
        var t = spline_timer / spline.m_Spline.max_time * vis_spline.m_Spline.max_time;
        if (tr) { tr.buildFromSpline(whole ? -1f : t); }
    }

	private void Update()
	{            
        update_idle_bubble();

		// Smoothly scale up the chapter walker after teleport.
		if (scale_rate < 1f)
		{
			// After teleport sets scale_rate to 0.2, it reaches 1 in 0.4 s at 2 per second, with
			// SmoothStep easing the scale.
			scale_rate += 2f * GameEngine.DT;
			if (scale_rate > 1f) { scale_rate = 1f; }
			var scale = Mathf.SmoothStep(0f, 1f, scale_rate);
			mc.transform.localScale = new Vector3(scale, scale, scale);
		}

		switch (state)
		{
			case State.speak:
				// Face Fast.
				mc.target_yaw = 0f;
				mc.target_pitch = 0f;
				{
					// Speaking turns the body to the yaw of the minigame's dd transform with the
					// head looking straight.
					float tg = chapter.active_minigame.dd.eulerAngles.y;
					turnto(tg);
				}
				break;
			case State.idle:
				// Ahead.
				{
					// Direction towards the camera.
					var dr = (UnityEngine.Camera.main.transform.position - mc.head.transform.position).normalized;
					// Rotate into local space.
					var ldr = transform.InverseTransformDirection(dr).normalized;
					// Convert into euler angles. Swap axes.
					MathUtil.Vector3ToEuler(ldr, ref mc.target_pitch, ref mc.target_yaw);
					// Head angles are in the walker's local space with pitch negated, while the
					// body turns to the world-space yaw toward the camera.
					mc.target_yaw *= Mathf.Rad2Deg;
					mc.target_pitch *= -Mathf.Rad2Deg;

					{
						// For turning the torso.
						float yw = 0f, ptc = 0f;
						// Convert into euler angles.
						MathUtil.Vector3ToEuler(dr, ref ptc, ref yw);
						turnto(yw * Mathf.Rad2Deg);
					}

					// If the camera is more than 80 degrees to the side, the head looks straight
					// ahead instead.
					if (Mathf.Abs(mc.target_yaw) > 80f) { mc.target_yaw = 0f; mc.target_pitch = 0f; }
				}
				break;
			case State.walk:
				// Look ahead.
				mc.target_yaw = 0f;
				mc.target_pitch = 0f;
				{
					// Map panner and camera follow the walker on every walking frame.
					MapPanner.instance.SetTargetPosition(transform.position, 0);
					WorldMapCamera.instance.set_target_position(transform.position, 0f);

					// At walk_speed 1.25 the timer advances 1.25 spline time units per second;
					// expired marks the frame it reaches max_time.
					spline_timer += walk_speed * GameEngine.DT;
					var spl = chapter.active_minigame.spline_to_next[0];

                    bool expired = false;
					if (spline_timer >= spl.m_Spline.max_time)
					{
						spline_timer = spl.m_Spline.max_time;
                        expired = true;
					}
                    
                    set_track(false);

					// Update pos.
					transform.position = spl.get_pos(spline_timer);

					// Update walk animation.
					var tng = spl.get_vel(spline_timer);
					// The walk cycle rate follows the spline velocity at the current time, so it
					// speeds up where the spline is faster.
					var speed = tng.magnitude *
                        CharacterGenerator.instance.chapterwalker_anim_speed_multiplier *
                        walk_speed;

					// Child.
					if (mc.age == character_age.child)
					{
						// Children divide by child_body_scale: with walk_anim_speed 1,
						// child_body_scale 0.625 and speed 2 the rate is 3.2 instead of 2.
						mc.set_anim_speed(character_anim.walk,
                            CharacterGenerator.instance.walk_anim_speed / 
                            CharacterGenerator.instance.child_body_scale *
                            speed);
					}
					else
					{
						mc.set_anim_speed(character_anim.walk, CharacterGenerator.instance.walk_anim_speed * speed);
					}

					// Update rotation.
					tng.Normalize();
					float yw = 0.0f, ptc = 0.0f;
					MathUtil.Vector3ToEuler(tng, ref ptc, ref yw);
					turnto(yw * Mathf.Rad2Deg);

					// Stop and revert to idle.
					if (expired)
					{
						// At the end the walker goes idle and notifies the cutscene component that
						// started the walk, if any.
						state = State.idle;

						if (swcsc) { swcsc.walk_finished(); }
					}
				}
				break;
		}
	}
}

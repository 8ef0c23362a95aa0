/*
 * Drives one customer in the recycling minigame from spawn to removal. The customer walks up a
 * spline queue one index at a time and claims the queue's front slot once it is free. It then
 * path-finds to its slot, can be grabbed and dragged by the player between slots, and finally
 * exits. Update moves it according to its state, and LateUpdate follows the finger during a drag
 * and pushes the hero back out of blocked areas. Its garbage components are generated with the
 * model in OnEnable; the registrator slot reads them, and clear_garbage removes them from the
 * game's shared rp counters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class RecycleBHero : QueueHero
{
	/// <summary>
	/// Set to true by on_arrive at a registrator slot; nothing in this class sets it back to false.
	/// </summary>
	private bool _registered = false;
	public bool registered
	{
		get {return _registered;}
		set {_registered = value;}
	}
	/// <summary>
	/// Linear search by component index; returns the first match, or null when no component has
	/// that index.
	/// </summary>
	public RecycleBGame.CharacterData.Component get_component(int index)
	{
		foreach (var comp in character_data.comp)
		{
			if (comp.index == index)
			{
				return comp;
			}
		}
		return null;
	}
	/// <summary>
	/// Same lookup as get_component, but returns the amount; -1 marks a missing index, so it
	/// differs from an amount of zero.
	/// </summary>
	public int get_garbage_amount(int index)
	{
		foreach (var comp in character_data.comp)
		{
			if (comp.index == index)
			{
				return comp.amount;
			}
		}
		return -1;
	}
	/// <summary>
	/// Takes the first matching component's amount off the shared counter rp[index-1], so index is
	/// 1-based (index 3 updates rp[2]), then zeroes it so satisfied can become true.
	/// </summary>
	public void clear_garbage(int index)
	{
		foreach (var comp in character_data.comp)
		{
			if (comp.index == index)
			{
				Game.rp[index-1] -= comp.amount;
				comp.amount = 0;
				break;
			}
		}
	}
	/// <summary>
	/// Zeroes every component, taking each amount off the single counter rp[i-1] picked by i.
	/// </summary>
	public void clear_all_garbage(int i)
	{
		foreach (var comp in character_data.comp)
		{
				Game.rp[i-1] -= comp.amount;
				comp.amount = 0;
		}
	}
	/// <summary>
	/// True when no component has a positive amount, including an empty list;
	/// RecycleBRegistratorSlot only accepts heroes for which this is false.
	/// </summary>
	public bool satisfied
	{
		get
		{
			foreach (var comp in CD.comp)
			{
				if (comp.amount > 0)
				{
					return false;
				}
			}
			return true;
		}
	}
	public override bool Arrived
	{
		get { return _state == eState.onspot;}
	}
	/// <summary>
	/// Only arrival at a registrator slot has an effect: a speech bubble, then the registered flag.
	/// </summary>
	public override void on_arrive(MinigameSlot s)
	{
		if (s.GetType() == typeof(RecycleBQueueSlot))
		{
		}
		else
		if (s.GetType() == typeof(RecycleBRegistratorSlot))
		{
			float fadeTime = 0.5f;
			float timeout = 66663f;
			//talk
			{
				// Collects the names of components already at zero, each on a new line; components
				// A(0), B(2), C(0) give "\nA\nC", appended to re_registration_text.
				string re_reg = string.Empty;
				for (int i = 0; i < character_data.comp.Count; i++)
				{
					if (character_data.comp[i].amount == 0)
					{
						re_reg += "\n" + character_data.comp[i].name;
					}
				}
				if (!string.IsNullOrEmpty(re_reg))
				{
					var d = new SpeechBubble_v2.Descriptor()
						{
						followObject = Game.registrator.mc.head,
						followWorldSpaceOffset = Game.registrator.speech_bubble_offset,
						timeout = timeout,
						fade_out_time = fadeTime,
						Angle = RecycleBGame.instance.speechBubbleAngleOnRegistratorSlot
						,autoAngle = false
						,angleConstrait = true
						};

					Game.createBubble(CD.re_registration_text + re_reg,d,0);
				}
				else if (!string.IsNullOrEmpty(CD.registration_text))
				{
					var d = new SpeechBubble_v2.Descriptor()
					{
						followObject = Game.registrator.mc.head,
						followWorldSpaceOffset = Game.registrator.speech_bubble_offset,
						timeout = timeout,
						fade_out_time = fadeTime,
						Angle = RecycleBGame.instance.speechBubbleAngleOnRegistratorSlot
						,autoAngle = false
						,angleConstrait = true
					};

					Game.createBubble(CD.registration_text,d,0);
				}

				_registered = true;
			}
		}
	}
	public RecycleBGame Game
	{
		get {return RecycleBGame.instance;}
	}
	public Vector3 GrabPos
	{
		get {return mc.grab_node.transform.position;}
	}
	/// <summary>
	/// This hero's index in queue.HeroesInqueue; it rises toward queue.MaxQueueIndex, the spot next
	/// to queue.queuespot.
	/// </summary>
	private int queueindex = 0;
	/// <summary>
	/// Parameter along the queue spline, advanced by walk speed and clamped to
	/// m_Spline.t_at(queueindex).
	/// </summary>
	private float splineTime = 0.0f;
	private List<Vector3> path = null;
	/// <summary>
	/// Starts at 1, so waypoint 0 is skipped; -1 with a null path means walk straight to the slot
	/// or exit spot.
	/// </summary>
	private int pathIndex = -1;
	/// <summary>
	/// Seconds left in exithappy (3.5) or exitwalkout (1.0).
	/// </summary>
	private float exittimer = 0.0f;
	private RecycleBGame.CharacterData character_data;
	public enum eState
	{
		standinginqueue,walkinginqueue,grabbed,onspot,walkingback,exithappy,exitwalkout
	}
	/// <summary>
	/// Drag offset computed in LateUpdate, passed to moveHip once and then cleared.
	/// </summary>
	private Vector3 moveVec = Vector3.zero;
	private eState _state;
	/// <summary>
	/// The setter goes through setState, so every assignment, even to the current state, restarts
	/// that state's animation and side effects.
	/// </summary>
	public eState State
	{
		get {return _state;}
		set
		{
			setState(_state,value);
		}
	}
	void get_path(Vector3 targetpos)
	{
		path = Game.PathFinder.find_path(transform.position, targetpos);
		if(path != null)
		{
			pathIndex = 1;
		}
		else
		{
			pathIndex = -1;
		}
	}
	public int PathIndex
	{
		set
		{
			pathIndex = value;
		}
	}
	public RecycleBGame.CharacterData CD
	{
		get {return character_data;}
	}
	/// <summary>
	/// Each enable builds a fresh model together with its character_data; this runs before Start,
	/// so CD and the component lookups are ready on the first frame.
	/// </summary>
	void OnEnable()
	{
		model = Game.generate_character(out character_data);
		model.SetActive(true);
		model.transform.SetParent(transform,false);
		mc = model.GetComponent<MinigameCharacter>();
	}
	/// <summary>
	/// Starts at the back of the queue (index 0), turned along the spline's start direction with
	/// only the yaw kept.
	/// </summary>
	public override void Start()
	{
		base.Start();
		act_slot = null;
		queueindex = 0;
		splineTime = 0.0f;
		Vector3 fwd = queue.Queue.m_Spline.get_vel(0.0f).normalized;
		float y=0,p=0;
		MathUtil.Vector3ToEuler(fwd,ref p,ref y);
		Quaternion rot = new Quaternion();
		rot.eulerAngles = new Vector3(0f,y * Mathf.Rad2Deg,0f);
		transform.rotation = rot;
		State = eState.standinginqueue;
	}
	private void setState(eState oldstate, eState newstate)
	{
		_state = newstate;
		switch(newstate)
		{

		case eState.grabbed:
			mc.start_anim(character_anim.hang,0.2f,character_anim.num,true);
			break;
		// At a drop slot with garbage still left, the put animation plays; at any other slot, or
		// once satisfied, idle1 plays.
		case eState.onspot:
			if (act_slot && act_slot.Type=="drop" && !satisfied)
			{
				mc.start_anim(character_anim.put,0.2f,character_anim.num,true);
			}
			else
			{
				mc.start_anim(character_anim.idle1,0.2f,character_anim.num,true);
			}
			break;
		case eState.standinginqueue:
			mc.start_anim(character_anim.idle2,0.2f,character_anim.num,true);
			break;
		case eState.walkingback:
			// act_slot must be non-null here, because its position is used to plan the path.
			get_path(act_slot.transform.position);
			mc.start_anim(character_anim.walk,0.2f,character_anim.num,true);
			break;
		case eState.walkinginqueue:
			mc.start_anim(character_anim.walk,0.2f,character_anim.num,true);
			break;
		case eState.exithappy:
			// Frees the slot, plays beckon once and then falls back to idle1, then waits 3.5 s
			// before exitwalkout.
			occupyslot(null);
			mc.set_anim_once_played(character_anim.beckon);
			mc.start_anim(character_anim.beckon,0.2f,character_anim.idle1,true);
			exittimer = 3.5f;
			break;
		case eState.exitwalkout:
			occupyslot(null);
			{
				int idx = 2;
				switch (idx)
				{
				case 1:
					mc.start_anim(character_anim.walksad,0f,character_anim.num,true);
					break;
				case 2:
					mc.start_anim(character_anim.walkmixed,0f,character_anim.num,true);
					break;
				default:
					mc.start_anim(character_anim.walkhappy,0f,character_anim.num,true);
					break;
				}
			}
			// Walks along ExitDirection for one second; Update then destroys the hero.
			exittimer = 1.0f;
			break;
		default:
			break;
		}
	}
	void Update()
	{
		var dt = GameEngine.DT;
		var vel = CharacterGenerator.instance.walk_speed;
		switch(State)
		{
			case eState.standinginqueue:
			{
				// Moves forward one spot whenever the next one is empty, updating HeroesInqueue so
				// each spot holds at most one hero.
				if (queueindex < queue.MaxQueueIndex)
				{
					if (queue.HeroesInqueue[queueindex+1] == null)
					{
						queue.HeroesInqueue[queueindex+1] = this;
						queue.HeroesInqueue[queueindex] = null;
						queueindex++;
						State = eState.walkinginqueue;
					}
				}
				else
				{
					//CHECK IF FIRST SLOT IS ACCESSIBLE
					MinigameSlot s = queue.queuespot;
					// The front hero leaves only when the queue spot is free, no hero is playing
					// and no bubble is showing, so customers are served one at a time.
					if (s.Occupier == null && Game.playing_hero == null && Game.bubblecount == 0)
					{
						occupyslot(s);
						State = eState.walkingback;
						queue.HeroesInqueue[queueindex] = null;
					}
				}

			}
			break;
			case eState.exithappy:
			{
				exittimer -= GameEngine.DT;
				float y=0,p=0;
				MathUtil.Vector3ToEuler(Vector3.back,ref p,ref y);
				turnto(y * Mathf.Rad2Deg);
				if (exittimer <= 0.0f)
				{
					State = eState.exitwalkout;
				}
			}
			break;
			case eState.exitwalkout:
			{
				exittimer -= GameEngine.DT;
				transform.position += dt * vel * Game.ExitDirection;
				float y=0,p=0;
				MathUtil.Vector3ToEuler(Game.ExitDirection,ref p,ref y);
				turnto(y * Mathf.Rad2Deg);
				if (exittimer <= 0.0f)
				{
					Destroy(gameObject);
				}
			}
			break;
			case eState.walkinginqueue:
			{
				// Keeps claiming free spots ahead while walking, so the target t can grow and the
				// hero may pass several spots without stopping.
				if (queueindex < queue.MaxQueueIndex)
				{
					if (queue.HeroesInqueue[queueindex+1] == null)
					{
						queue.HeroesInqueue[queueindex+1] = this;
						queue.HeroesInqueue[queueindex] = null;
						queueindex++;
					}
				}
				splineTime += dt * vel;
				float tt = queue.Queue.m_Spline.t_at(queueindex);
				if (splineTime >= tt)
				{
					splineTime = tt;
					State = eState.standinginqueue;
				}
				transform.position = queue.Queue.get_pos(splineTime);
				Vector3 fwd = queue.Queue.m_Spline.get_vel(splineTime).normalized;
				float y=0,p=0;
				MathUtil.Vector3ToEuler(fwd,ref p,ref y);
				transform.eulerAngles = new Vector3(0f,y * Mathf.Rad2Deg,0f);
			}
			break;
			case eState.walkingback:
			{
				Vector3 target = Vector3.zero;
				if (path != null)
				{
					target = path[pathIndex];
					float t;
					// Shortcut: if the straight segment to the last waypoint crosses neither
					// Excluder nor PathFind colliders, the path is dropped and the hero heads
					// straight for its end.
					if (RectCollider.segmentIntersection(RectCollider.ColliderType.Excluder,transform.position,path[path.Count-1],out t) == null)
					{
						if (RectCollider.segmentIntersection(RectCollider.ColliderType.PathFind,transform.position,path[path.Count-1],out t) == null)
						{
							target = path[path.Count-1];
							path = null;
						}
					}
				}
				else
				{
					if (act_slot != null)
						target = act_slot.transform.position;
					else
						target = queue.exitSpot.position;

				}
				Vector3 vec = target - transform.position;
				float dist = vec.magnitude;
				// Arrival means the remaining distance is less than one frame's step (vel*dt), so
				// the hero snaps to the target instead of overshooting; on a path this steps to
				// the next waypoint until the last one.
				if (dist < vel * dt)
				{
					if (path != null && pathIndex < path.Count-1)
						pathIndex++;
					else
					{
						path = null;
						transform.position = target;
						// Without a slot the target was queue.exitSpot, so reaching it removes the
						// hero.
						if (act_slot == null)
						{
							Destroy(gameObject);
							return;
						}
						State = eState.onspot;
					}
				}
				else
				{
					vec.Normalize();
					transform.position += dt * vel * vec;
					float a=0,p=0;
					MathUtil.Vector3ToEuler(vec,ref p,ref a);
					turnto(a * Mathf.Rad2Deg);
				}
			}
			break;
			case eState.onspot:
			{
				// Standing on a slot, the hero turns to the slot's own yaw.
				float dy = act_slot.transform.eulerAngles.y;
				turnto(dy);
			}
			break;
			default:
			case eState.grabbed:
		break;
		}
		
	}
	public override void LateUpdate()
	{
		base.LateUpdate();
		if (this == Game.GrabbedHero)
		{
			if (shadow != null)
			{
				shadow.SetActive(true);
				shadow.transform.position = Game.FingerPos;
				shadow.transform.rotation = Camera.main.transform.rotation;
				shadow.transform.position = shadow.transform.position - shadow.transform.forward;
				shadow.transform.localScale = Vector3.one;
			}

			var pl = Game.GrabbedHero.mc.wrist_left.transform.position;
			var pr = Game.GrabbedHero.mc.wrist_right.transform.position;
			// Pulls the midpoint of the wrists toward the finger in the horizontal plane, scaled
			// by FollowRate; a FollowRate of 0.5 and a 2-unit gap move the hero 1 unit this frame.
			var move = Game.FingerPos - 0.5f * (pl+pr);
			move.y = 0;
			Game.GrabbedHero.transform.position += move * Game.FollowRate;
			// Inside an Excluder the hero is pushed out and FollowRate drops to 0.1, and a pull
			// longer than maxPullDistance releases it; otherwise FollowRate climbs by
			// followRateIncSpeed per second up to 1.
			var penetr = RectCollider.checkPos(RectCollider.ColliderType.Excluder,Game.GrabbedHero.transform.position,Game.characterRadius);
			if (penetr)
			{ //punish the player for dragging character to bad places :) makes the game harder
				Game.GrabbedHero.transform.position += RectCollider.PenetrationVector;
				Game.FollowRate = 0.1f;
				moveVec = move;
				if (move.magnitude > Game.maxPullDistance)
				{
					Game.releaseHero(true);
				}
			}
			else
			{
				Game.FollowRate = Game.FollowRate + GameEngine.DT * Game.followRateIncSpeed;
				if (Game.FollowRate > 1.0f) {Game.FollowRate = 1.0f;}
				moveVec = move;
			}
		}
		else
		{
			if(shadow != null)
				shadow.SetActive(false);
		}
		moveHip(moveVec);
		moveVec = Vector3.zero;

	}

	void OnDisable()
	{
		Game.HeroExited(this);
	}

	/// <summary>
	/// The dropped hero walks to whatever act_slot it holds now.
	/// </summary>
	public override void onRelease()
	{
		State = eState.walkingback;
		MasterAudio.PlaySoundAndForget("AidGame/Dropped",1f);
	}
	/// <summary>
	/// Grabbing is refused during the start cutscene, in the queue or exit states, and at a
	/// RecycleBDropSlot that is not done.
	/// </summary>
	public override bool onGrab()
	{
		if (Minigame.instance.start_cutscene && Minigame.instance.start_cutscene.activeInHierarchy) {return false;}
		if (State == eState.standinginqueue ||
		    State == eState.walkinginqueue ||
		    State == eState.exithappy ||
		    State == eState.exitwalkout)
			return false;
		if (act_slot!=null && act_slot is RecycleBDropSlot && !((RecycleBDropSlot)act_slot).done)
			return false;
		State = eState.grabbed;
		return true;
	}
}

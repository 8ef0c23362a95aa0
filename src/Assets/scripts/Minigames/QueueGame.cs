/*
 * Abstract base for queue minigames. It keeps a static instance, the registered heroes, slots and
 * actors, and turns one finger's input into grabbing a hero and dropping it on a slot. Finger down
 * picks the hero whose head is under the touch, drag updates the finger and ground positions, and
 * finger up places the grabbed hero in the selected slot. Each Update recolors the slots and picks
 * the nearest one that accepts playing_hero.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class QueueGame : Minigame {
	public static QueueGame instance = null;

	public QueueHero heroPrefab;
	List<MinigameSlot> slots = new List<MinigameSlot>();

	List<QueueActor> _actor_list = new List<QueueActor>();
	public List<QueueActor> actor_list { get { return _actor_list; } }

	protected List<QueueHero> heroes = new List<QueueHero>();
	
	/// <summary>
	/// A negative timer means the game has not started; StartGame sets it to 0.
	/// </summary>
	float gameTimer = -10000;
	float followRate = 1;
	public float followRateIncSpeed = 2;
	protected QueueHero grabbedHero;
	public QueueHero GrabbedHero {
		get {
			return grabbedHero;
		}
	}
	protected MinigameSlot selected_slot;
	/// <summary>
	/// -1 means no finger is tracked; only the first finger down is followed until it lifts.
	/// </summary>
	int fingerID = -1;

	public float grab_height = 1.5f;
	Vector3 fingerPos = new Vector3(0,0,0);
	Vector3 groundPos = Vector3.zero;
	public Vector3 ExitDirection = Vector3.forward;

	public string storyterm= "AidB Game";

	public bool GameStarted { get { return gameTimer >= 0f; } }

	public void AddHero(QueueHero h) {
		heroes.Add(h);
	}

	public bool RemoveHero(QueueHero h) {
		if (heroes.Contains(h)) {
			heroes.Remove(h);
			return true;
		}
		return false;
	}

	public override void Awake() {
		base.Awake();
		instance = this;
	}

	public override void OnDestroy() {
		base.OnDestroy();
		instance = null;
	}

	Color normal_color = new Color(1,1,1);
	Color hi_color = new Color(0.5f,1,0.5f);
	Color disabled_color = new Color(1,1,1,0.1f);

	public void AddSlot(MinigameSlot s) {
		slots.Add(s);
	}

	public void RemoveSlot(MinigameSlot s) {
		slots.Remove(s);
	}

	/// <summary>
	/// With justDrop, or when no slot is selected, the hero is only released and does not occupy a
	/// slot.
	/// </summary>
	public void releaseHero(bool justDrop = false) {
		if (grabbedHero == null) return;

		MinigameSlot freeslot = null;
		if (!justDrop)
			freeslot = selected_slot;
		
		if (freeslot != null) {
			grabbedHero.occupyslot(freeslot);
		}

		grabbedHero.onRelease();
		grabbedHero = null;
	}
	public float FollowRate
	{ 
		get { return followRate ;} 
		set { followRate = value ;} 
	}

	public void onFingerUp(FingerInput finger) {
		if (fingerID != finger.m_fingerID) return;
		fingerID = -1;
		releaseHero();
	}

	public Vector3 FingerPos { get { return fingerPos; } }
	public Vector3 GroundPos { get { return groundPos; } }

	/// <summary>
	/// Casts the touch ray onto a horizontal plane at grab_height above the game's origin, scaled
	/// down for child heroes, to get fingerPos, and onto the ground at y 0 to get groundPos. When a
	/// ray misses, the previous value is kept.
	/// </summary>
	void setHeroAndGroundPos(Vector2 sp, QueueHero h)
	{
		Ray r = Camera.main.ScreenPointToRay(sp);
		Vector3 posOfPlane = transform.position;
		posOfPlane.y = grab_height;
		if(h && h.mc.age == character_age.child)
			posOfPlane.y *= CharacterGenerator.instance.child_body_scale;
		Plane p = new Plane(Vector3.up, posOfPlane);
		float dist = 0;
		if (p.Raycast(r, out dist)) {
			Vector3 fp = r.origin + dist*r.direction;
			fingerPos = fp;
		}

		// A zero distance with the same up normal moves the plane to y = 0.
		p.distance = 0;
		if (p.Raycast(r, out dist)) {
			Vector3 fp = r.origin + dist*r.direction;
			fp.y = 0;
			groundPos = fp;
		}
	}

	public void onFingerDown(FingerInput finger) {
		if (fingerID != -1) return;
		fingerID = finger.m_fingerID;
		grabHero(finger.m_screenPosition);
		// The grab happens first, so the plane height already uses the newly grabbed hero.
		setHeroAndGroundPos(finger.m_screenPosition, grabbedHero);
	}

	public void onFingerDrag(FingerInput finger) {
		if (fingerID != finger.m_fingerID) return;
		setHeroAndGroundPos(finger.m_screenPosition, grabbedHero);
		dragHero();
	}

	void grabHero(Vector2 sp) {
		if (GameEngine.instance._isDialogActive) return;
		if (grabbedHero != null) return;
		// A hero counts only if the touch falls inside its head collider's radius projected to the
		// screen, and the closest such hero wins. For example, a 30 pixel radius gives refdist
		// 900, and a touch 20 pixels away gives tdist 400, which qualifies.
		float bestdist = 10000;
		foreach (var h in heroes) {
			Transform headTr = h.mc.head_collider.transform;
			
			Vector2 a = Camera.main.WorldToScreenPoint(headTr.position);
			Vector2 b = Camera.main.WorldToScreenPoint(
				headTr.position + Camera.main.transform.right*(h.mc.head_collider.radius*headTr.lossyScale.x));

			float refdist = (a-b).sqrMagnitude;
			float tdist = (a-sp).sqrMagnitude;
			if (tdist < bestdist && tdist < refdist) {
				bestdist = tdist;
				grabbedHero = h;
			}
		}
		
		// A hero can refuse the grab; the base QueueHero.onGrab returns false.
		if (grabbedHero && !grabbedHero.onGrab()) {
			grabbedHero = null;
			return;
		}

		followRate = 1;
		dragHero();
	}

	void dragHero() {
		if (grabbedHero == null) return;
	}

	QueueHero _playing_hero;
	public QueueHero playing_hero {
		set { _playing_hero = value; }
		get { return _playing_hero; }
	}

	/// <summary>
	/// Fades slots that reject playing_hero and highlights the accepting slot nearest to it by
	/// squared distance. A slot stays selected only while a hero is grabbed. With no playing hero,
	/// every slot turns white at alpha 0.1.
	/// </summary>
	void update_selected_slot() {
		selected_slot = null;
		if (playing_hero != null) {
			Vector3 p = playing_hero.transform.position;
			float bestdist = 999999;
			foreach (var s in slots) {
				Renderer r = s.quad;
				if (r == null) continue;
				if (s.accept(playing_hero)) {
					r.material.color = normal_color;
					Vector3 d = p-s.transform.position;
					float dist = d.sqrMagnitude;
					if (dist < bestdist) {
						bestdist = dist;
						selected_slot = s;
					}
				} else {
					r.material.color = disabled_color;
				}
			}

			if (!grabbedHero)
				selected_slot = null;
		} else {
			foreach (var s in slots) {
				Renderer r = s.quad;
				if (r == null) continue;
				Color co = r.material.color;
				co.r = co.g = co.b = 1;
				co.a = 0.1f;
				r.material.color = co;
			}
		}
		if (selected_slot) {
			selected_slot.quad.material.color = hi_color;
		} 
	}

	public override void OnEnable() {
		base.OnEnable();
		// Clears finger and grab state so nothing stale carries over from before the object was
		// disabled; the subscriptions below are removed again in OnDisable.
		fingerID = -1;
		grabbedHero = null;
		
		InputManager.m_onFingerDownCB += onFingerDown;
		InputManager.m_onFingerDragCB += onFingerDrag;
		InputManager.m_onFingerUpCB += onFingerUp;
	}

	public override void OnDisable() {
		base.OnDisable();
		InputManager.m_onFingerDragCB  -= onFingerDrag;
		InputManager.m_onFingerUpCB    -= onFingerUp;
		InputManager.m_onFingerDownCB  -= onFingerDown;
	}

	bool _mehet = false;
	public bool mehet { get { return _mehet; } }

	void Mehet() {
		_mehet = true;
	}

	public override void Update() {
		base.Update();
		
		if (gameTimer >= 0f && !start_cutscene_running) {
			gameTimer += Time.deltaTime;
			// Runs every frame once the game has started and no start cutscene is running, so
			// mehet turns true about 1.5 seconds after that point.
			Invoke("Mehet", 1.5f);
		}
		update_selected_slot();
	}

	public override void Start () {
		base.Start();
		gameTimer = -10000;
	}

	public virtual void LateUpdate() {

	}

	public void StartGame() {
		gameTimer = 0;
	}
}

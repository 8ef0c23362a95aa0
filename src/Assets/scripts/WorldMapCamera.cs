/*
 * Moves the main camera over a world map that wraps around in x. Touch gestures drag the focus
 * point, which keeps coasting after release, and pinches switch between two zoom targets; other
 * scripts can instead send the camera toward a target. Each frame, Update eases a fractional
 * height_rate toward its target and moves act_position in one of three ways: held by a finger,
 * easing toward target_position, or coasting on damped velocity. It then wraps x and calls
 * set_pos. set_pos turns height_rate into a camera pose and keeps the view inside
 * north_south_bound.
 */
using UnityEngine;

public class WorldMapCamera : MonoBehaviour {
	public static WorldMapCamera instance = null;
	bool gestures_added = false;
	bool touched = false;
	public Vector2 north_south_bound = new Vector2(-20.0f, 20.0f);
	public float velocity_damp = 0.9f;
	public float position_blend_time = 0.4f;	//blend time for target position

	/// <summary>
	/// Components 0, 1 and 2 hold the values for height_rate 0, 1 and 2; distance, angle and fov
	/// use the same layout, and set_pos blends between neighbouring components.
	/// </summary>
	public Vector3 focus_height = new Vector3(1.0f, 1.2f, 1.2f);
	public Vector3 distance = new Vector3(3.0f, 4.0f, 10.0f);
	public Vector3 angle = new Vector3(25.0f, 45.0f, 75.0f);
	public Vector3 fov = new Vector3(40.0f, 40.0f, 40.0f);
	private float height_rate = 1f;
	private float target_height_rate = 1f;
	public float height_blend_time = 0.3f;	//blend time for target height

	/// <summary>
	/// x and z hold drag inertia in units per second, while y is the SmoothDamp rate for
	/// height_rate rather than a vertical speed.
	/// </summary>
	private Vector3 velocity = Vector3.zero;
	
	private Vector3 target_position = Vector3.zero;
	private Vector3 act_position = Vector3.zero;
	private bool _locked = false;
	/// <summary>
	/// While true, Update eases act_position toward target_position; every gesture handler that
	/// gets past its guards clears it.
	/// </summary>
	private bool follow_target = false;
	
	public int ZoomLevel {
		get {
			return Mathf.Abs(height_rate-1f) < 0.01f ? 0 : 1;
		}
	}

	public bool locked {
		set {
			_locked = value;
		}
	}

	/// <summary>
	/// A negative _height_rate keeps the current zoom target, as the pickup manager's -1 does;
	/// clearing touched lets the easing start even if a finger was down.
	/// </summary>
	public void set_target_position(Vector3 tp, float _height_rate) {
		target_position = tp;
		if (_height_rate >= 0) target_height_rate = _height_rate;

		follow_target = true;
		touched = false;
	}
	
	public void set_target_height(float th) {
		target_height_rate = th;
		touched = false;
		
		follow_target = true;
	}

	/// <summary>
	/// Snaps both the actual and the target values, so the next frame shows the new spot with no
	/// blend.
	/// </summary>
	public void set_position(Vector3 tp, float _height_rate) {
		target_position = tp;
		act_position = tp;
		target_height_rate = _height_rate;
		height_rate = _height_rate;
		
		follow_target = true;
		touched = false;
	}

	
	void add_gestures() {
		if (gestures_added) return;
		if (GetComponent<TouchScript.Gestures.TransformGesture>() != null){
			GetComponent<TouchScript.Gestures.TransformGesture>().Transformed += OnTransformed;
		}
		if (GetComponent<TouchScript.Gestures.TransformGesture>() != null){
			GetComponent<TouchScript.Gestures.TransformGesture>().TransformCompleted += OnTransformCompleted;
		}
		if (GetComponent<TouchScript.Gestures.PressGesture>() != null){
			GetComponent<TouchScript.Gestures.PressGesture>().Pressed += OnPressed;
		}
		if (GetComponent<TouchScript.Gestures.ReleaseGesture>() != null){
			GetComponent<TouchScript.Gestures.ReleaseGesture>().Released += OnReleased;
		}
		
		gestures_added = true;
	}
	
	void OnTransformed(object sender, System.EventArgs e)
	{
		if (_locked) return;

		TouchScript.Gestures.TransformGesture gesture = (TouchScript.Gestures.TransformGesture) sender;
		
		// Runs before the pause check, so touched follows the fingers even while paused.
		check_touch(gesture);

		if (GameEngine.paused) return;

		// One-finger drags move the focus against the finger's delta, and velocity stores that
		// delta divided by the frame time so the camera can coast; e.g. a delta of 0.1 with DT
		// 0.02 gives a speed of 5.
		if (gesture.DeltaPosition != Vector3.zero && !InputHelper.isOverGui(false) && !GameEngine.instance._isDialogActive && gesture.ActiveTouches.Count <= 1) {
			velocity.x = -(gesture.LocalDeltaPosition.x / GameEngine.DT);
			velocity.z = -(gesture.LocalDeltaPosition.z / GameEngine.DT);
			
			act_position.x -= gesture.LocalDeltaPosition.x;
			act_position.z -= gesture.LocalDeltaPosition.z;
		}

		// Spreading the fingers (scale above 1) targets height_rate 1 and pinching in targets 2;
		// scale changes within 0.01 of 1 cancel the gesture instead.
		if (!Mathf.Approximately(gesture.DeltaScale, 1.0f) && !InputHelper.isOverGui(true) && !GameEngine.instance._isDialogActive) {
			if (Mathf.Abs(gesture.DeltaScale-1.0f) > 0.01f) {
				if (gesture.DeltaScale > 1.0f)   target_height_rate = 1;
				else target_height_rate = 2;
			}
			else gesture.Cancel();
		}
		
		follow_target = false;
	}

	void OnTransformCompleted(object sender, System.EventArgs e)
	{
		if (_locked) return;
		if (GameEngine.paused || InputHelper.isOverGui(false) || GameEngine.instance._isDialogActive) return;
		
		TouchScript.Gestures.TransformGesture gesture = (TouchScript.Gestures.TransformGesture) sender;
		check_touch(gesture);
		
		follow_target = false;
	}

	void OnPressed(object sender, System.EventArgs e)
	{
		if (_locked) return;
		if (GameEngine.paused || InputHelper.isOverGui(false) || GameEngine.instance._isDialogActive) return;
		
		TouchScript.Gestures.PressGesture gesture = (TouchScript.Gestures.PressGesture) sender;
		check_touch(gesture);
		
		follow_target = false;
	}
	
	void OnReleased(object sender, System.EventArgs e)
	{
		if (_locked) return;
		if (GameEngine.paused || InputHelper.isOverGui(false) || GameEngine.instance._isDialogActive) return;
		
		TouchScript.Gestures.ReleaseGesture gesture = (TouchScript.Gestures.ReleaseGesture) sender;
		check_touch(gesture);
		
		follow_target = false;
	}
	
	void remove_gestures() {
		if (!gestures_added) return;
		if (GetComponent<TouchScript.Gestures.TransformGesture>() != null){
			GetComponent<TouchScript.Gestures.TransformGesture>().Transformed -= OnTransformed;
		}
		if (GetComponent<TouchScript.Gestures.TransformGesture>() != null){
			GetComponent<TouchScript.Gestures.TransformGesture>().TransformCompleted -= OnTransformCompleted;
		}
		if (GetComponent<TouchScript.Gestures.PressGesture>() != null){
			GetComponent<TouchScript.Gestures.PressGesture>().Pressed -= OnPressed;
		}
		if (GetComponent<TouchScript.Gestures.ReleaseGesture>() != null){
			GetComponent<TouchScript.Gestures.ReleaseGesture>().Released -= OnReleased;
		}
		gestures_added = false;
	}

	private void OnEnable()
	{
		add_gestures();
		touched = false;
		velocity = Vector2.zero;
		
		// Uses the same focus-height formula as set_pos, so act_position.y matches the zoom before
		// the first Update.
		int height_rate_int = (int)height_rate;
		float height_rate_remain = height_rate-height_rate_int;
		
		if (height_rate_int==2)
		{
			height_rate_int=1;
			height_rate_remain=1f;
		}
		
		act_position.y = focus_height[height_rate_int] + height_rate_remain*(focus_height[height_rate_int+1]-focus_height[height_rate_int]);
	}
	
	void check_touch(TouchScript.Gestures.Gesture g)
	{
		touched = g.ActiveTouches.Count > 0;
	}
	
	private void OnDisable()
	{
		remove_gestures();
	}
	
	void Update() {

		if (Input.GetKeyDown(KeyCode.Escape)) {
			if(GameEngine.paused == false) {
				if(GameEngine.instance._isDialogActive == false) {
					QuitMenu quitMenu = Object.Instantiate(GameEngine.instance.quitMenuPrefab);
					quitMenu.gameObject.SetActive(true);
				}
			}
		}
	
		// Gestures are detached during cutscenes and re-attached afterwards; the gestures_added
		// flag makes repeated calls return at once.
		if (!Cutscene.cutscene_running)	add_gestures();
		else remove_gestures();
		
		float dt = GameEngine.DT;
		// A zero time step skips the whole frame, set_pos included, so the camera does not move.
		if (dt == 0) return;
		
		height_rate = Mathf.SmoothDamp(height_rate, target_height_rate, ref velocity.y, height_blend_time);
		
		// While a finger is down, the drag handler has already moved act_position. When the camera
		// is locked, touches are ignored here and easing or inertia goes on.
		if (touched && !_locked) {
			//do nothing
		}
		else if (follow_target) {
			act_position.x = Mathf.SmoothDamp(act_position.x, target_position.x, ref velocity.x, position_blend_time);
			act_position.z = Mathf.SmoothDamp(act_position.z, target_position.z, ref velocity.z, position_blend_time);
		}
		else {
			// Frame-rate independent damping that applies velocity_damp once per 1/30 s: with 0.9,
			// the factor is 0.9 at dt 1/30 and about 0.949 at dt 1/60.
			velocity *= Mathf.Pow(velocity_damp, 30f*dt);
			
			act_position += velocity*dt;
		}

		float map_width = GameEngine.instance._mapWidth;

		// Crossing ±map_width jumps by two widths, and target_position moves too so an ongoing
		// ease does not swing back; e.g. with width 50, x 51 becomes -49.
		if( act_position.x > map_width ) {
			act_position.x -= 2.0f * map_width;
			target_position.x -= 2.0f * map_width;
		} else if( act_position.x < -map_width ) {
			act_position.x += 2.0f * map_width;
			target_position.x += 2.0f * map_width;
		}

		set_pos();
	}
	
	void set_pos() {
		int height_rate_int = (int)height_rate;
		float height_rate_remain = height_rate-height_rate_int;
		
		// height_rate 2 would read a fourth component, so it maps to component 1 plus a full step,
		// which is component 2. With the defaults, 1.5 gives angle 45 + 0.5·30 = 60 and distance 4
		// + 0.5·6 = 7.
		if (height_rate_int==2)
		{
			height_rate_int=1;
			height_rate_remain=1f;
		}
		
		act_position.y = focus_height[height_rate_int] + height_rate_remain*(focus_height[height_rate_int+1]-focus_height[height_rate_int]);
		
		float camera_angle = angle[height_rate_int] + height_rate_remain*(angle[height_rate_int+1]-angle[height_rate_int]);
		camera_angle *= Mathf.Deg2Rad;
		float camera_distance = distance[height_rate_int] + height_rate_remain*(distance[height_rate_int+1]-distance[height_rate_int]);
		
		float camera_fov = fov[height_rate_int] + height_rate_remain*(fov[height_rate_int+1]-fov[height_rate_int]);
		
		Vector3 camera_position = Vector3.zero;
		// Sets the camera back and up by the blended distance at the elevation angle. With the
		// pitch set to that same angle, the view line meets act_position when yaw and roll are
		// zero. For example, 45° at distance 4 gives about 2.83 back and 2.83 up.
		camera_position.z = -camera_distance*Mathf.Cos(camera_angle);
		camera_position.y = camera_distance*Mathf.Sin(camera_angle);
		
		Camera.main.transform.position = act_position + camera_position;
		
		Vector3 camera_rotation = Camera.main.transform.eulerAngles;
		camera_rotation.x = camera_angle*Mathf.Rad2Deg;
		Camera.main.transform.eulerAngles = camera_rotation;
		
		Camera.main.fieldOfView = camera_fov;
			
		Vector3 p1 = Camera.main.ViewportToWorldPoint(new Vector3(0f, 1f, Camera.main.transform.position.y));	//west - north
		Vector3 p2 = Camera.main.ViewportToWorldPoint(new Vector3(1f, 0f, Camera.main.transform.position.y));	//east - south
		
		// p2 is the bottom-right view corner. If it lies south of the lower bound, the camera and
		// the focus both move north by the overshoot; e.g. a bound of -20 with p2.z -22 moves them
		// by 2. The north check mirrors this with p1.
		float limit_south = north_south_bound[0] - p2.z;
		Vector3 move_vec = new Vector3(0f, 0f, limit_south);
		if (limit_south > 0f) {
			Camera.main.transform.position += move_vec;
			act_position += move_vec;
		}
		
		float limit_north = p1.z - north_south_bound[1];
		move_vec = new Vector3(0f, 0f, limit_north);
		if (limit_north > 0f) {
			act_position -= move_vec;
			Camera.main.transform.position -= move_vec;
		}
	}
	
	void OnDrawGizmos () {
		GizmosExtra.drawCircle(act_position, Vector3.up, 1f, 30);
		
		Debug.DrawLine(Camera.main.transform.position, act_position, Color.red);
	}
	
	
	void Awake () {
		instance = this;
	}

	void OnDestroy () {
		instance = null;
	}

}

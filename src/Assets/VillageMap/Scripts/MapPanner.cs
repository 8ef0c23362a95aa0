/*
 * Moves the map camera from touch gestures. The TouchScript handlers shift targetPosition and set
 * velocity, and LateUpdate turns that into the camera's real position. Each LateUpdate first adds
 * the release velocity to the target. It then clamps z so the view stays on the BoxCollider's
 * bounds, wraps x across ±GameEngine.instance._mapWidth and sets the camera pitch from its height.
 * Last, it eases lastPosition toward the target and writes it to the camera. The activeTouches and
 * velocityMode values, set by the press and release handlers, pick the easing speed, and the
 * handlers are subscribed only while no cutscene runs.
 */
using UnityEngine;
using TouchScript.Gestures;
using DarkTonic.MasterAudio;

public class MapPanner : MonoBehaviour {

	// for debugging
	#region debugging

	[Header("Debug")]
	public bool debugGui = false;

	public bool debugPreLastPos = false;
	public bool debugPreTargetPos = false;
	public bool debugPostTargetPos = false;

	public bool debugPreVelocity = false;
	public bool debugPostVelocity = false;

	public bool debugWriteUpdateInfo = false;
	public bool debugWritePanInfo = false;
	#endregion

	#region general map panning configuration

	[Header("Pan/zoom")]
	// start animation
	public bool cameraFallInAtStart = true;

	/// <summary>
	/// pan factors
	/// </summary>
	[Range(1, 50)]
	public float panLerpFactor = 50f; //sensitivity of the panning
	[Range(1, 20)]
	public float panLerpFactorCooldown = 3f; //map "cooling" to old position

	/// <summary>
	/// x is the lowest camera height and y the highest; the code indexes them as [0] and [1], so
	/// every zoom level argument must be 0 or 1.
	/// </summary>
	public Vector2 distanceLimit = new Vector2(2.1f, 8f);

	/// <summary>
	/// zoom factors
	/// </summary>
	[Range(1, 50)]
	public float zoomLerpFactor = 50f; //zoom factor when zooming
	[Range(1, 20)]
	public float zoomLerpFactorCooldown = 3f; //zoom factor after time
	public float zoomMultiplier = 1.0f; //can be used for devices with smaller screens 

	/// <summary>
	/// pan speed control, affects how fast the map is released
	/// </summary>
	[Range(0.01f, 2f)]
	public float velocityFactor = 0.55f; //decides how quckly the map stops when released
	[Range(1f, 50f)]
	public float velocityLerpFactor = 50f; //while panning
	[Range(1f, 20f)]
	public float velocityLerpFactorCooldown = 3f; //after releasing

	/// <summary>
	/// Pitch in degrees when the camera sits at distanceLimit.y; the line below gives the pitch at
	/// distanceLimit.x, and LateUpdate blends between the two.
	/// </summary>
	public float cameraPitchZoomOut = 75;
	public float cameraPitchZoomIn = 45;

	#endregion


	/// <summary>
	/// Gives 0 only when the target height is within 0.01 of the lowest limit, so any height above
	/// that counts as zoomed out.
	/// </summary>
	public int ZoomLevel { get { return Mathf.Abs(targetPosition.y - distanceLimit.x) < 0.01f ? 0 : 1; } }

	public Vector3 TargetPosition { get { return targetPosition; } }


	private Bounds mapBounds;			//map bounds
	/// <summary>
	/// Written by the gesture handlers and the setters below; LateUpdate clamps and wraps it before
	/// the camera eases toward it.
	/// </summary>
	public Vector3 targetPosition;	//position that the camera should be looking at 
	/// <summary>
	/// The eased camera position written to the camera at the end of every LateUpdate;
	/// OnTransformCompleted copies its x/z back into the target.
	/// </summary>
	private Vector3 lastPosition;		//last position of the camera
	/// <summary>
	/// Per-frame world offset, not scaled by time, added to targetPosition only while no finger is
	/// down.
	/// </summary>
	public Vector3 velocity;			//current velocity

	public Camera targetCamera;		//main camera
	/// <summary>
	/// Only the press and release handlers update this count; more than one touch selects the
	/// faster zoom easing.
	/// </summary>
	private int activeTouches = 0;		// active touches

	/// <summary>
	/// Stored by SetZoom and reused by SetTargetPosition; SetHeightRate ignores it.
	/// </summary>
	private float height_multiplier = 1;

	private BoxCollider boxCollider;	//box collider for the map
	public bool velocityMode = false;

	private bool _locked;

	/// <summary>
	/// Does not clear velocity, unlike the other setters, so a running drift keeps going after the
	/// zoom change.
	/// </summary>
	public void SetZoom(int zoomlevel, float heightmultiplier = 1) {
		height_multiplier = heightmultiplier;
		this.targetPosition.y = distanceLimit[zoomlevel] * heightmultiplier;
		velocityMode = false;
	}

	public void SetTargetPosition(Vector3 tp, int zoomLevel) {
		this.targetPosition.x = tp.x;
		this.targetPosition.z = tp.z;

		this.targetPosition.y = distanceLimit[zoomLevel] * height_multiplier;

		// move the target point a bit towards the camera's direction.
		// it is important to preserver the camera direction
		// otherwise the map will not nest seamlessly
		float rad = (zoomLevel == 0 ? cameraPitchZoomIn : cameraPitchZoomOut) * Mathf.Deg2Rad;
		// Offset backwards by height/tan(pitch) at the pitch LateUpdate will use for that height.
		// With zoom 0, height 2.1 and 45°, tan is 1, so z moves back 2.1; with zoom 1, height 8
		// and 75°, it moves back about 2.14.
		float z = this.targetPosition.y / Mathf.Tan(rad);
		this.targetPosition.z -= z;
		this.velocity.x = 0;
		this.velocity.y = 0;
		this.velocity.z = 0;
		velocityMode = false;
	}

	public void SetHeightRate(float r ) {
		// r is a 0..1 fraction of the height range, e.g. r = 0.5 with the defaults gives 2.1 + 0.5
		// × 5.9 = 5.05.
		targetPosition.y = distanceLimit[0] + r * (distanceLimit[1] - distanceLimit[0]);
		this.velocity.x = 0;
		this.velocity.y = 0;
		this.velocity.z = 0;
		velocityMode = false;
	}

	public void SetPosition(Vector3 p, int zoomLevel) {
		SetTargetPosition(p, zoomLevel);
		// Setting the camera straight away means the next LateUpdate eases from the new spot
		// instead of sliding across the map.
		targetCamera.transform.localPosition = this.targetPosition;
	}

	/// <summary>
	/// Write-only; while true, every gesture handler returns at once, so the map ignores touch but
	/// keeps applying any velocity it already has.
	/// </summary>
	public bool locked { set { _locked = value; } }
	static public MapPanner instance = null;

	void Awake() {
		instance = this;
		
		// If null, just set the targetCamera to camera.main. 
		if ( targetCamera == null )
			targetCamera = Camera.main;

		// needed for map bounds
		boxCollider = GetComponent<BoxCollider>();

		// Awake passes the existing first child to initMap, so no copy is made there and only the
		// positions are reset.
		mapChild = this.transform.GetChild(0).gameObject;

		initMap(mapChild);
	}

	public void initMap(GameObject newMap)
	{
		// A different map replaces the current child with a new instance; the same object skips
		// straight to resetting the positions.
		if (newMap != mapChild)
		{
			if (mapChild)
			{
				Destroy(mapChild);
			}
			
			mapChild = Instantiate(newMap);
			mapChild.transform.SetParent(this.transform);
			// Keeps the map at child index 0, where Awake looks for it.
			mapChild.transform.SetAsFirstSibling();
		}

		// Every map starts centred at the origin at the lowest height, with camera, target and
		// eased position all equal.
		Vector3 pos = new Vector3(0, distanceLimit[0], 0);
		lastPosition = pos;
		targetPosition = pos;

		targetCamera.transform.localPosition = lastPosition;
	}
	void OnDestroy() {
	}
	/// <summary>
	/// Update calls AddGestures every frame, so this flag stops the handlers from being subscribed
	/// more than once.
	/// </summary>
	bool gestures_added = false;

	void OnEnable() {
		gestures_added = false;

		AddGestures();

	}

	private void AddGestures() {
		if (gestures_added)
			return;
		gestures_added = true;

		if ( GetComponent<TransformGesture>() != null )
			GetComponent<TransformGesture>().Transformed += OnTransformed;

		if (GetComponent<TransformGesture>() != null)
			GetComponent<TransformGesture>().TransformCompleted += OnTransformCompleted;

		if (GetComponent<PressGesture>() != null)
			GetComponent<PressGesture>().Pressed += OnPressed;

		if ( GetComponent<ReleaseGesture>() != null )
			GetComponent<ReleaseGesture>().Released += OnReleased;
	}

	private void RemoveGestures() {
		if (gestures_added == false)
			return;
		gestures_added = false;

		if (GetComponent<TransformGesture>() != null)
			GetComponent<TransformGesture>().Transformed -= OnTransformed;

		if (GetComponent<TransformGesture>() != null )
			GetComponent<TransformGesture>().TransformCompleted -= OnTransformCompleted;

		if (GetComponent<PressGesture>() != null )
			GetComponent<PressGesture>().Pressed -= OnPressed;

		if (GetComponent<ReleaseGesture>() != null )
			GetComponent<ReleaseGesture>().Released -= OnReleased;
	}

	void Update()
	{
		// Escape opens a fresh quit menu instance unless the game is paused or a dialog is shown.
		if (Input.GetKeyDown( KeyCode.Escape ) && !GameEngine.paused   && !GameEngine.instance._isDialogActive) {
			QuitMenu quitMenu = Instantiate(GameEngine.instance.quitMenuPrefab);
			quitMenu.gameObject.SetActive(true);
		}
		// Unsubscribing during cutscenes means touches cannot move the map then; subscriptions
		// come back on the first frame after.
		if (Cutscene.cutscene_running)
			RemoveGestures();
		else
			AddGestures();
	}

	void OnDisable()
	{
		RemoveGestures();
	}


	private void drawCross(Vector3 position, Color color)
	{
		// Drawn at a fixed height of 0.2 as two unit-length rays centred on the point.
		position.y = 0.2f;
		Debug.DrawRay(position + Vector3.left * 0.5f, Vector3.right, color);
		Debug.DrawRay(position + Vector3.back * 0.5f, Vector3.forward, color);
	}

	private void drawVelocity(Vector3 vel, Color color)
	{
		Vector3 position = targetCamera.transform.position;
		position.y = 0.2f;
		Debug.DrawRay(position, vel, color);
	}

	void LateUpdate()
	{

		if (debugPreLastPos)
			drawCross(lastPosition, Color.red);

		if (debugPreTargetPos)
			drawCross(targetPosition, Color.magenta);

		if (debugPreVelocity)
			drawVelocity(velocity, Color.blue);



		//update the map bounds
		mapBounds = boxCollider.bounds;
		
		if (debugWriteUpdateInfo)
			Debug.LogFormat("Time {0}, fixedupdate, {1}, velocity {2}, {3}", Time.time, activeTouches==0?"free run":"grabbed", velocity.x, velocity.z );

		// deceleration only if no touch.
		// on touching the velocity should smoothly be reduced
		if (activeTouches == 0) {
			// Released drift decays toward zero at the cooldown rate; while a finger is down the
			// else branch decays it at the faster rate.
			velocity = Vector3.Lerp(velocity, Vector3.zero, velocityLerpFactorCooldown * GameEngine.DT);
			velocity.y = 0f;

			// When paused the drift is discarded, so it does not resume after unpausing.
			if (GameEngine.paused == false)
				targetPosition += velocity;
			else
				velocity = Vector3.zero;
		} else
			velocity = Vector3.Lerp(velocity, Vector3.zero, velocityLerpFactor * GameEngine.DT);



		// ===== change the pitch of camera based on height ==== //

		Vector3 preconstraint_pos =  targetCamera.transform.localPosition;
		// The camera is moved to the target for a moment so the viewport edges are measured from
		// where it is heading; it is put back further down.
		targetCamera.transform.position = targetPosition; //updated values to camera 

		if (boxCollider)
		{

			// Both points are projected at a depth equal to the camera height; only their z is
			// used, from viewport (0,1) and (1,0).
			Vector3 viewBtmLeft =  targetCamera.ViewportToWorldPoint(new Vector3(0f, 1f, targetCamera.transform.position.y ));
			Vector3 viewTopRight = targetCamera.ViewportToWorldPoint(new Vector3(1f, 0f, targetCamera.transform.position.y));

			Vector3 constrained_targetpos = targetPosition;

			//constrain z into mapBounds min and max
			float constrainzdist;
			// If the (1,0) edge falls below the map's min z, the camera z, target z and eased z
			// are raised by the gap. For example, min.z −10 with an edge at −12 raises them by 2.
			constrainzdist = mapBounds.min.z - viewTopRight.z;
			if (constrainzdist > 0f) {
				float constrainz = targetCamera.transform.position.z + constrainzdist;
				this.targetPosition.z = Mathf.Max(this.targetPosition.z, constrainz);

				preconstraint_pos.z = Mathf.Max(preconstraint_pos.z, constrainz);
				constrained_targetpos.z = Mathf.Max(constrained_targetpos.z, constrainz);
				this.targetPosition.z = constrained_targetpos.z;

				// Velocity pointing further out of the map is cut to zero so the drift cannot push
				// past the bound again.
				velocity.z = Mathf.Max(velocity.z, 0f);
			}
			// Mirror case: the (0,1) edge past max z lowers all three z values by the overshoot
			// and stops positive z velocity.
			constrainzdist = viewBtmLeft.z - mapBounds.max.z;
			if (constrainzdist > 0f) {
				float constrainz = targetCamera.transform.position.z - constrainzdist;
				this.targetPosition.z = Mathf.Min(this.targetPosition.z, constrainz);

				preconstraint_pos.z = Mathf.Min(preconstraint_pos.z, constrainz);
				constrained_targetpos.z = Mathf.Min(constrained_targetpos.z, constrainz);
				this.targetPosition.z = constrained_targetpos.z;

				velocity.z = Mathf.Min(velocity.z, 0f);
			}

			float mapwidth = GameEngine.instance._mapWidth;
			//Boundary behaviour for map
			if ( preconstraint_pos.x > mapwidth) {
				preconstraint_pos.x -= 2.0f * mapwidth;
				constrained_targetpos.x -= 2.0f * mapwidth;
			}

			if ( preconstraint_pos.x < -mapwidth) {
				preconstraint_pos.x += 2.0f * mapwidth;
				constrained_targetpos.x += 2.0f * mapwidth;
			}

			//set the camera to the constrained position
			targetCamera.transform.position = preconstraint_pos;

			//change pitch
			Vector3 rotation = targetCamera.transform.rotation.eulerAngles;
			// Squared height fraction: at height 5.05 with the defaults, t = 0.5 → 0.25, so pitch
			// = 45 + 0.25 × 30 = 52.5. It is not clamped for heights outside the limits.
			float t = (preconstraint_pos.y - distanceLimit[0]) / (distanceLimit[1] - distanceLimit[0]);
			t *= t;
			rotation.x = cameraPitchZoomIn + t*(cameraPitchZoomOut - cameraPitchZoomIn);

			targetCamera.transform.rotation = Quaternion.Euler(rotation);

			targetPosition = constrained_targetpos;
		}

		if (activeTouches > 1) {
			// A pinch (two or more touches) eases height with zoomLerpFactor, otherwise with the
			// slower cooldown factor. Mathf.Lerp clamps t, so 50 × 0.02 gives 1 and the camera
			// reaches the target that frame.
			lastPosition.y = Mathf.Lerp(targetCamera.transform.localPosition.y, targetPosition.y, zoomLerpFactor * GameEngine.DT);
		}
		else {
			lastPosition.y = Mathf.Lerp(targetCamera.transform.localPosition.y, targetPosition.y, zoomLerpFactorCooldown * GameEngine.DT);
		}

		if (activeTouches > 0) {
			// While any finger is down the camera follows the finger closely.
			lastPosition.x = Mathf.Lerp(targetCamera.transform.localPosition.x, targetPosition.x, panLerpFactor * GameEngine.DT);
			lastPosition.z = Mathf.Lerp(targetCamera.transform.localPosition.z, targetPosition.z, panLerpFactor * GameEngine.DT);
		}
		else if (velocityMode)
		{
			// After release the target already moves by velocity each frame, so the camera copies
			// it directly instead of easing.
			lastPosition.x = targetPosition.x;
			lastPosition.z = targetPosition.z;
		}
		else {
			// With no touch and no drift the camera eases back slowly, for example toward the
			// position OnTransformCompleted restored.
			lastPosition.x = Mathf.Lerp(targetCamera.transform.localPosition.x, targetPosition.x, panLerpFactorCooldown * GameEngine.DT);
			lastPosition.z = Mathf.Lerp(targetCamera.transform.localPosition.z, targetPosition.z, panLerpFactorCooldown * GameEngine.DT);
		}

		if (debugPostTargetPos)
			drawCross(targetPosition, Color.blue);

		if (debugPostVelocity)
			drawVelocity(velocity, Color.cyan);

		//set to target camera
		targetCamera.transform.localPosition = lastPosition;
    }

    void OnPressed( object sender, System.EventArgs e )
	{
		if (_locked)
			return;

		if (InputHelper.isOverGui())
			return;

		if (GameEngine.paused || GameEngine.instance._isDialogActive)
			return;

		PressGesture gesture = (PressGesture)sender;
		// The count is stored only when the press is accepted; a press over GUI or during a dialog
		// leaves it unchanged.
		activeTouches = gesture.ActiveTouches.Count;

		velocityMode = false;
	}

	void OnReleased( object sender, System.EventArgs e )
	{
		if (_locked)
			return;

		ReleaseGesture gesture = (ReleaseGesture) sender;
		// Stored before the GUI and pause checks, so a release over GUI still lowers the count and
		// the map does not stay 'grabbed'.
		activeTouches = gesture.ActiveTouches.Count;

		if (InputHelper.isOverGui()) {
			return;
		}

		if (GameEngine.paused || GameEngine.instance._isDialogActive)
		{
			return;
		}

		// Drift mode starts only when the last finger lifts.
		if (activeTouches == 0)
		{
			velocityMode = true;
		}

	}



	void OnTransformed( object sender, System.EventArgs e )
	{
		if (_locked)
			return;

		TransformGesture gesture = (TransformGesture)sender;

		// handle pan
		if ( gesture.DeltaPosition!=Vector3.zero && !InputHelper.isOverGui() && GameEngine.instance._isDialogActive==false && gesture.ActiveTouches.Count<=1 ) {
			// Lerp clamps t, and velocityLerpFactor is at least 1, so this gives −delta ×
			// velocityFactor. For example, delta.x 0.4 gives velocity.x −0.22.
			velocity.x = Mathf.Lerp(velocity.x, -gesture.LocalDeltaPosition.x, velocityLerpFactor) * velocityFactor;
			velocity.z = Mathf.Lerp(velocity.z, -gesture.LocalDeltaPosition.z, velocityLerpFactor) * velocityFactor;

			// Moving the target against the finger delta drags the map with the finger.
			targetPosition.x -= gesture.LocalDeltaPosition.x;
			targetPosition.z -= gesture.LocalDeltaPosition.z;

			if (debugWritePanInfo)
				Debug.LogFormat("Time {0}, onpanned, delta {1}, {2}, velocity {3}, {4}", Time.time, gesture.LocalDeltaPosition.x, gesture.LocalDeltaPosition.z, velocity.x, velocity.z );
		}

		// Zoom is binary: a scale change above 0.01 jumps the target to one height limit, and
		// smaller changes cancel the gesture.
		if (!Mathf.Approximately( gesture.DeltaScale, 1f ) && !InputHelper.isOverGui(true) && GameEngine.instance._isDialogActive==false ) {
			if( System.Math.Abs(gesture.DeltaScale-1f)>0.01f  ) {
				// handle zoom - just modify position
				if (gesture.DeltaScale > 1f) {
					// Spreading (scale > 1) moves to the lowest height; pinching moves to the
					// highest.
					targetPosition.y = distanceLimit.x;
				} else {
					targetPosition.y = distanceLimit.y;
				}
			} else {
				// cancel gesture which triggers transformcompleted to invistigate
				gesture.Cancel();
			}

			velocity.y = 0;
		}
	}


	void OnTransformCompleted( object sender, System.EventArgs e ) {
		if (_locked)
			return;
		
		TransformGesture gesture = (TransformGesture)sender;

		// handle pan
		if (gesture.DeltaPosition != Vector3.zero) {

				if( gesture.ActiveTouches.Count>1 )
					return;

				// Pulling the target back to the eased camera position stops the camera where it
				// is; any further motion comes from velocity after release.
				targetPosition.x = lastPosition.x;
				targetPosition.z = lastPosition.z;

				if (debugWritePanInfo)
				Debug.LogFormat("Time {0}, onpancompleted, velocity {1}, {2}", Time.time, velocity.x, velocity.z);
			
			// velocity attributes set on released
		}
	}

	void OnGUI()
	{
		if (!debugGui)
			return;
		
		GUIStyle style = new GUIStyle(GUI.skin.button);
		style.fontSize = (int)(Screen.height * 0.07f * 0.5f);

		style = new GUIStyle();
		// The label font is 0.07 × 0.75 of the screen height, e.g. about 56 px on a 1080 px
		// screen.
		style.fontSize = (int)(Screen.height * 0.07f * 0.75f);
		style.normal.textColor = Color.white;

		string txt = string.Format("Camera distance {0:0.00}", targetPosition.y);
		GUI.Label( new Rect(0f, Screen.height * 0.86f, Screen.width * 0.75f, Screen.height * 0.07f), txt, style );
	}
	/// <summary>
	/// The current map instance, a child of this object; initMap replaces it.
	/// </summary>
	GameObject mapChild;
}

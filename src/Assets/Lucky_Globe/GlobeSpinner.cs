/*
 * Runs a spin-the-globe minigame as a state machine driven from Update. Dragging on the globe adds
 * rotation speed, and every frame that speed decays toward zero. Once the globe spins freely fast
 * enough, it spawns gifts picked at random by weight under giftHolder until the cap is reached or
 * the speed falls. Then it cools down, waits for collection, shows the exit screen, and
 * exitConfirmed starts the zoom and loading transition. The same speed also sets the spin loop's
 * pitch, the globe shader's cross-fade and the whoosh alpha.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class GlobeSpinner : MonoBehaviour {

	/// <summary>
	/// Spawning stops and cooling down begins once giftHolder holds this many children.
	/// </summary>
	[HideInInspector]
	public int maxGifts = 10;

	/// <summary>
	/// Set by debugStart and static, so other code can read it after this instance is gone.
	/// </summary>
	public static bool _debugStart = false;

	[Header("Touch params")]
	public Vector3 touchXSensitivity = new Vector3 (0, 0.1f, 0);
	public Vector3 touchYSensitivity = new Vector3 (0, 0, 0);

	/// <summary>
	/// Decay rate while released: at 60 fps each frame keeps about 1 - 5/60, roughly 92% of the
	/// speed.
	/// </summary>
	public float lerpFreeRun = 5;
	/// <summary>
	/// Decay while held is much stronger (30/60 halves the speed each frame), so holding the globe
	/// brakes it.
	/// </summary>
	public float lerpTouch = 30;
	// re-maps fake rotation speed to velocity used for blend computation
	public Vector2 minMaxBlendSpeed = new Vector2(10f, 100f);

	[Header("Gift params")]
	public float minimumRotationSpeedToSpawnGifts = 50;
	public Vector2 minMaxSpawnRate = new Vector2 (0.25f, 2f);
	public float spinTimeout = 15;
	public float collectTimeout = 10;
	/// <summary>
	/// Shared timestamp: idle start, then the time of the next spawn, then the start of the stopped
	/// state.
	/// </summary>
	private float spawnStartTime = 0;

	[Header("Debug")]
	public GameObject debugStartButton;

	[Header("Prefabs")]
	public GameObject earthBase;
	public Transform giftHolder;

	public GameObject exitScreen;
	public GameObject loadingScreen;
	public GameObject whooshObject;
	public GameObject fingerSpinHud;
	public GameObject collectCoinsHud;

	[Serializable]
	public class RotationGift {
		public GameObject prefab;
		public float weight = 1;
	}
	public enum RotatorState {
		idle,
		spawning,
		coolingDown,
		stopped,
		exitWindowShown,
		exitingScene
	};
	public RotationGift[] gifts;
	private List<float> giftWeights = new List<float> ();
	private float totalWeights = 0;

	/// <summary>
	/// Local mesh bounds max x; it stays 0 without a MeshFilter, which places gifts at the centre.
	/// </summary>
	private float globeRadius = 0;

	private float crossFadeValue = 0;

	private Renderer earthRenderer = null;
	private Renderer whooshRenderer = null;
	private int crossFadeShaderId = -1;
	private int masterAlphaShaderId = -1;

	private DarkTonic.MasterAudio.PlaySoundResult spinningSound = null;

	/// <summary>
	/// Degrees per second per axis, given to Rotate after scaling by deltaTime.
	/// </summary>
	private Vector3 currentRotationSpeed = Vector3.zero;

	public RotatorState rotatorState;
	bool enoughSpeed = false;

	private Vector3 oldMousePos;
	private bool grabbed = false;


	public static GlobeSpinner instance = null;

	private void Start () {
		// Hides the debug shortcut outside debug builds.
		if (!Debug.isDebugBuild && debugStartButton != null) {
			debugStartButton.SetActive (false);
		}

		crossFadeShaderId = Shader.PropertyToID ("_Blend");
		masterAlphaShaderId = Shader.PropertyToID ("_MasterAlpha");

		instance = this;
		spawnStartTime = Time.time;

		// The globe mesh must be the first child of earthBase; without it the radius and both
		// renderers stay unset.
		if (earthBase.transform.childCount > 0) {
			GameObject globeObject = earthBase.transform.GetChild (0).gameObject;

			if (globeObject) {
				MeshFilter meshFilter = globeObject.GetComponent<MeshFilter> ();
				if (meshFilter) {
					globeRadius = meshFilter.mesh.bounds.max.x;
				}

				earthRenderer = globeObject.GetComponent<Renderer> ();
			}

			if (whooshObject) {
				whooshRenderer = whooshObject.GetComponent<Renderer> ();
			}
		}

		// Weights 1, 1 and 2 give totalWeights 4.
		for (int i = 0; i < gifts.Length; i++) {
			giftWeights.Add (gifts [i].weight);
			totalWeights += gifts [i].weight;
		}

		earthBase.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f,360f), 0);
	}

	private void Update () {
		// Auto-spin after spinTimeout idle seconds, e.g. a threshold of 50 gives 100 to 150 deg/s,
		// which moves to spawning in this same frame.
		if (rotatorState == RotatorState.idle && Time.time - spawnStartTime >= spinTimeout) {
			currentRotationSpeed.y = UnityEngine.Random.Range(minimumRotationSpeedToSpawnGifts * 2, minimumRotationSpeedToSpawnGifts * 3);
			grabbed = false;
		}

		earthBase.transform.Rotate (currentRotationSpeed * Time.deltaTime);

		// A held globe never counts, so the player must let go for spawning to begin.
		enoughSpeed = !grabbed && Mathf.Abs (currentRotationSpeed.y) >= minimumRotationSpeedToSpawnGifts;

		if (rotatorState == RotatorState.idle && enoughSpeed) {
			rotatorState = RotatorState.spawning;
			spawnStartTime = Time.time;
			// Turning the collider off stops the OnMouse callbacks, so the globe can no longer be
			// grabbed.
			GetComponent<BoxCollider> ().enabled = false;

			if (fingerSpinHud) {
				fingerSpinHud.SetActive (false);
			}

			if (collectCoinsHud) {
				collectCoinsHud.SetActive (true);
			}

			MasterAudio.PlaySoundAndForget ("Lucky Globe/Spin start");
			spinningSound = MasterAudio.PlaySound ("Lucky Globe/Spin looped");
		}

		if (spinningSound != null) {
			// Pitch is proportional to speed, e.g. 125 deg/s gives 0.5.
			spinningSound.ActingVariation.VarAudio.pitch = Mathf.Abs(currentRotationSpeed.y) / 250f;
		}

		if (rotatorState == RotatorState.spawning) {
			// In spawning, spawnStartTime holds when the next gift is due, and at most one gift
			// spawns per frame.
			if (enoughSpeed && spawnStartTime <= Time.time && giftHolder.childCount < maxGifts) {
				if (gifts.Length > 0) {
					// Walks the weight ranges in order: with weights 1, 1 and 2, rand 2.7 skips
					// [0,1) and [1,2) and lands in [2,4). A rand exactly equal to totalWeights
					// matches no range.
					float rand = UnityEngine.Random.Range (0, totalWeights);
					float weightSum = 0;
					for (int i = 0; i < giftWeights.Count; i++) {
						if (rand >= weightSum && rand < weightSum + gifts [i].weight) {
							GameObject chosenGift = GameObject.Instantiate (gifts [i].prefab);
							chosenGift.transform.SetParent (giftHolder, false);

							Vector3 giftStartPosition = chosenGift.GetComponent<GiftController> ().startDirection;
							// Rotating -90 degrees about x turns (0,0,1) into (0,1,0); scaling by
							// the radius then puts the gift on the globe surface, in giftHolder's
							// local space.
							Vector3 giftPosition = Quaternion.Euler (-90, 0, 0) * giftStartPosition.normalized;
							giftPosition = giftPosition * globeRadius;

							chosenGift.transform.Translate (giftPosition);
							// For example "Gift(Clone)" becomes "Gift 3" when it is the third
							// child.
							chosenGift.name =
								chosenGift.name.Replace ("(Clone)", " " + giftHolder.transform.childCount);

							MasterAudio.PlaySoundAndForget ("Lucky Globe/Gift spawn");

							break;
						} else {
							weightSum += gifts [i].weight;
						}
					}
				}

				// Reaching the cap ends spawning; otherwise the next gift is scheduled
				// minMaxSpawnRate seconds ahead.
				if (giftHolder.childCount >= maxGifts) {
					rotatorState = RotatorState.coolingDown;
				} else {
					spawnStartTime = Time.time + UnityEngine.Random.Range (minMaxSpawnRate.x, minMaxSpawnRate.y);
				}
			}

			if (!enoughSpeed && !grabbed) {
				rotatorState = RotatorState.coolingDown;

				MasterAudio.PlaySoundAndForget ("Lucky Globe/Spin cooldown");
			}
		}

		if (earthRenderer) {
			if (grabbed) {
				crossFadeValue = 0;
			} else {
				// With the default range, 55 deg/s gives (55-10)/90 = 0.5, while 5 or 200 clamp to
				// 0.01 or 0.99.
				crossFadeValue = Mathf.Abs (currentRotationSpeed.y) - minMaxBlendSpeed.x;
				crossFadeValue /= minMaxBlendSpeed.y - minMaxBlendSpeed.x; // [0..1] blend factor

				crossFadeValue = Mathf.Clamp (crossFadeValue, 0.01f, 0.99f);
			}

			earthRenderer.material.SetFloat (crossFadeShaderId, crossFadeValue);
		}

		if (whooshRenderer) {
			whooshRenderer.material.SetFloat (masterAlphaShaderId, crossFadeValue);
		}

		float lerpSpeed = grabbed ? lerpTouch : lerpFreeRun;
		// Exponential decay toward zero, faster while held.
		currentRotationSpeed = Vector3.Lerp (currentRotationSpeed, Vector3.zero, Time.deltaTime * lerpSpeed);

		// Snaps tiny residues to exactly zero so the speed settles.
		if (Mathf.Abs (currentRotationSpeed.x) < 0.001f) {
			currentRotationSpeed.x = 0;
		}
		if (Mathf.Abs (currentRotationSpeed.y) < 0.001f) {
			currentRotationSpeed.y = 0;
		}
		if (Mathf.Abs (currentRotationSpeed.z) < 0.001f) {
			currentRotationSpeed.z = 0;
		}

		if (rotatorState == RotatorState.coolingDown) {
			// Cooling down ends at 20 deg/s or less, or once no gifts remain, and restarts the
			// timer for collectTimeout.
			if (Mathf.Abs(currentRotationSpeed.y) <= 20 || giftHolder.childCount == 0) {
				if (spinningSound != null) {
					spinningSound.ActingVariation.Stop (false);
					spinningSound = null;
				}

				rotatorState = RotatorState.stopped;
				spawnStartTime = Time.time;
			}
		}

		if (rotatorState == RotatorState.stopped) {
			// The exit screen appears when every gift is gone or collectTimeout has passed.
			if (giftHolder.childCount == 0 || Time.time - spawnStartTime >= collectTimeout) {
				if (collectCoinsHud) {
					collectCoinsHud.SetActive (false);
				}
				exitScreen.SetActive (true);
				rotatorState = RotatorState.exitWindowShown;

				MasterAudio.PlaySoundAndForget ("Lucky Globe/Tap to continue");
			}
		}
	}

	/// <summary>
	/// Hides the exit screen, stops the globe animator's playback, triggers the camera zoom, starts
	/// the loading screen fade-in and fades the first playlist to silence over 0.7 s.
	/// </summary>
	public void exitConfirmed () {
		exitScreen.SetActive (false);
		rotatorState = RotatorState.exitingScene;

		Animator animator = earthBase.GetComponentInChildren<Animator> ();
		if (animator) {
			animator.StopPlayback ();
		}

		animator = Camera.main.GetComponentInChildren<Animator> ();
		if (animator) {
			animator.SetTrigger ("Zoom In");
		}

		if (loadingScreen) {
			LoadingScreen loadingScreenObject = loadingScreen.GetComponent<LoadingScreen> ();
			if (loadingScreenObject) {
				loadingScreenObject.startFadeIn ();
			}
		}

		MasterAudio.PlaySoundAndForget ("Lucky Globe/Exit confirmed");
		MasterAudio.PlaySoundAndForget ("Lucky Globe/Zoom in");
		if (PlaylistController.Instances.Count > 0) {
			PlaylistController.Instances[0].FadeToVolume (0, 0.7f);
		}
	}

	public void debugStart () {
		_debugStart = true;
		exitConfirmed ();
	}

	/// <summary>
	/// successfulHit is a true literal, so any press while idle grabs; the start position is stored
	/// for drag deltas.
	/// </summary>
	private void OnMouseDown() {
		bool successfulHit = true;

		// for now, there is no difference between touch down over sphere and NOT over sphere

		oldMousePos = Input.mousePosition;

		if (rotatorState == RotatorState.idle) {
			grabbed |= successfulHit;
		}
	}
	private void OnMouseUp() {
		grabbed = false;
	}
	/// <summary>
	/// Each drag frame adds an impulse made by mixing the mouse delta through both sensitivity
	/// vectors, so the speed builds up while the player keeps dragging.
	/// </summary>
	private void OnMouseDrag() {
		// increasing rotation speed, based on user's grab
		if (grabbed) {
			Vector3 diff = Input.mousePosition - oldMousePos;

			Vector3 impulse = new Vector3 ();

			// horizontal change affects both coordinates
			impulse.x += diff.x * touchXSensitivity.x;
			impulse.x += diff.y * touchYSensitivity.x;

			impulse.y += diff.x * touchXSensitivity.y;
			impulse.y += diff.y * touchYSensitivity.y;

			impulse.z += diff.x * touchXSensitivity.z;
			impulse.z += diff.y * touchYSensitivity.z;

			currentRotationSpeed += impulse;

			// Resetting the reference makes each frame add only its own movement.
			oldMousePos = Input.mousePosition;
		}
	}

	public void cameraAnimCallback () {
		if (earthBase.transform.childCount > 0) {
			Transform globeTransform = earthBase.transform.GetChild (0);
			float globeAngle = globeTransform.rotation.eulerAngles.y;
			// Maps yaw into [-1,1): 90 degrees gives 0.25, then -0.5.
			globeAngle = Mathf.Repeat (globeAngle, 360) / 360f;
			globeAngle = 2f * globeAngle - 1;
			PlayerPrefs.SetFloat ("Last Map Position x", globeAngle);
			PlayerPrefs.SetFloat ("Last Map Position z", 0);

			// Stores a fixed map position with the relative flag set to 0.
			PlayerPrefs.SetFloat ("Last Map Position x", -25.8064f);
			PlayerPrefs.SetFloat ("Last Map Position y", 2.1f);
			PlayerPrefs.SetFloat ("Last Map Position z", 4.575833f);
			PlayerPrefs.SetInt ("Last Map Position x is relative", 0);

			if (PlaylistController.Instances.Count > 0) {
				PlaylistController.Instances[0].StopPlaylist ();
				// Brings the controller back to full volume at once after the fade-out started in
				// exitConfirmed.
				PlaylistController.Instances[0].FadeToVolume (1, 0);
			}
		}
	}
}

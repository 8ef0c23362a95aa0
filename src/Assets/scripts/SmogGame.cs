/*
 * Runs a "clean the smog" minigame on a UI canvas. One frame after Start it spawns smog elements
 * at random positions and rotations across the canvas and tracks the ones still present in a set.
 * Cleaning removes elements from the set, and a pointer cleaning pass also cleans any other
 * elements under the pointer. Meanwhile Update fades the background in, blinks the title and then
 * fades it out, and registers a dialog with GameEngine once. When no elements remain, endGame
 * fades the background out, plays a sound and destroys the object, which runs OnDisable and
 * OnDestroy.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class SmogGame : MonoBehaviour {
	/// <summary>
	/// Set in Awake and cleared in OnDestroy. Story reads it as null to tell that no smog game is
	/// running.
	/// </summary>
	public static SmogGame instance = null;

	public GameObject _elementPrefab;
	public Transform _elementHolder;
	/// <summary>
	/// The remaining elements. Update compares its count with _numInitialElements to measure
	/// progress.
	/// </summary>
	public HashSet<SmogElement> _elements = new HashSet<SmogElement>();
	public int _numInitialElements = 100;

	bool _playing;
	float timer;
	public float t { get { return timer; } }
	public GameObject title_text;
	public RawImage background;

	bool smog_started;
	bool text_fading;

	public float fade_in_time = 1.0f;

	void Awake() {
		instance = this;

		var canvas = GetComponentInChildren<Canvas>();
		if (canvas == null)
			return;
	}

	void OnDestroy() {
		instance = null;
	}

	// Use this for initialization
	void Start () {
		if (title_text)
			title_text.SetActive (true);
		StartCoroutine (StartAfterOneFrame ());
	}

	/// <summary>
	/// If the prefab, canvas or canvas RectTransform is missing, it gives up silently. _playing
	/// then stays false, so Update only keeps the background alpha at zero.
	/// </summary>
	IEnumerator StartAfterOneFrame() {
		yield return new WaitForEndOfFrame ();

		if (_elementPrefab == null)
			yield break;
		
		var canvas = GetComponentInChildren<Canvas>();
		if (canvas == null)
			yield break;

		var canvasRect = canvas.GetComponent<RectTransform>();
		if (canvasRect == null)
			yield break;

		for (int i = 0; i < _numInitialElements; i++) {
			var go = Instantiate(_elementPrefab);
			go.transform.SetParent(_elementHolder, false);
			// Each new element is put at sibling index 1, right after the holder's first child.
			// Later spawns therefore end up ahead of earlier ones.
			go.transform.SetSiblingIndex (1);

			var rectTransform = go.GetComponent <RectTransform> ();
			if (rectTransform) {
				// The position is uniform over the canvas size around its centre. For example, an
				// 800x600 canvas gives x in [-400, 400] and y in [-300, 300].
				rectTransform.anchoredPosition = new Vector2 (
					Random.Range (-canvasRect.sizeDelta.x * 0.5f, canvasRect.sizeDelta.x * 0.5f), 
					Random.Range (-canvasRect.sizeDelta.y * 0.5f, canvasRect.sizeDelta.y * 0.5f));
				rectTransform.localEulerAngles = new Vector3 (0, 0, Random.Range (0.0f, 360.0f));
			}

			var smogElement = go.GetComponent <SmogElement> ();
			if (smogElement) {
				smogElement._smogGame = this;
				_elements.Add (smogElement);
			}
		}
		timer = 0.0f;
		_playing = true;

		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Smog/Started");
	}
	
	// Update is called once per frame
	void Update () {
		var c = background.color;
		// This runs even when not playing, so it also follows endGame's countdown of timer. For
		// example, timer 0.5 with fade_in_time 1 gives alpha 0.5 * 213/255.
		c.a = Mathf.Clamp (timer / fade_in_time, 0.0f, 1.0f) * 213.0f/255.0f;
		background.color = c;

		if (_playing == false)
			return;
		timer += GameEngine.DT;

		var numInitialElements = (float)_numInitialElements;
		var numElements = (float)_elements.Count;

		var text = title_text.GetComponent <Text> ();
		var tc = text.color;
		// Maps sin from [-1, 1] to [0, 1], so the title blinks with a period of 2π/10, about 0.63
		// s of timer.
		tc.a = (Mathf.Sin (timer * 10.0f) + 1.0f) / 2.0f;
		text.color = tc;

		if (timer > fade_in_time) {
			// Starts the title fade once fewer than 90% of elements remain. For example, 89 of 100
			// gives 0.89.
			if (numElements / numInitialElements < 0.9f && !text_fading) {
				text_fading = true;
				StartCoroutine (text_fade_out ());
			}

			// Guarded by smog_started, so add_dialog runs only once. OnDisable undoes it.
			if (!smog_started) {
				smog_started = true;
				GameEngine.instance.add_dialog ();

			}
		}
		// This stays true on every later frame. endGame clears _playing before its first yield, so
		// the next Update returns early and only one endGame is started.
		if (_elements.Count == 0 || (!Input.GetMouseButton (0)
            && Input.touchCount == 0
			&& (numInitialElements - numElements) / numInitialElements >= 1.0f)) {
			StartCoroutine (endGame ());
		}
    }

	/// <summary>
	/// Lowers the CanvasGroup alpha by 0.15 per unit of DT, so a fade from 1 takes about 6.7 units.
	/// The title is then deactivated.
	/// </summary>
	IEnumerator text_fade_out() {
		var cg = title_text.GetComponent <CanvasGroup> ();
		while (true) {
			cg.alpha -= 0.15f * GameEngine.DT;
			if (cg.alpha < 0.0f) {
				cg.alpha = 0.0f;
				title_text.SetActive (false);
				yield break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Reuses timer as a countdown from 0.5. Update's fade line computes the same alpha from it, so
	/// the two agree.
	/// </summary>
	IEnumerator endGame() {
		_playing = false;
		var fade_out_time = 0.5f;
		timer = fade_out_time;
		while (timer >= 0.0f) {
			var c = background.color;
			c.a = Mathf.Clamp (timer / fade_out_time, 0.0f, 1.0f) * 213.0f/255.0f;
			background.color = c;
			timer -= GameEngine.DT;
			yield return null;
		}
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Smog/Finished");

		Destroy(this.gameObject);
    }

	/// <summary>
	/// A HashSet removal of an element that is not there does nothing. A call with null event data
	/// stops after the removal, so only a pointer event raycasts and cleans the other elements
	/// under the pointer.
	/// </summary>
	public void onElementCleaned(SmogElement sourceElement, BaseEventData baseEventData) {
		_elements.Remove (sourceElement);

		if (EventSystem.current == null || baseEventData == null)
			return;

		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Smog/Clean element");

		//we have something to clean
		List<RaycastResult> raycastResults = new List<RaycastResult>();
		if (baseEventData is PointerEventData) {
			EventSystem.current.RaycastAll (baseEventData as PointerEventData, raycastResults);
		}

		//let's clean it
		foreach (var raycastResult in raycastResults) {
			var smogElement = raycastResult.gameObject.GetComponent <SmogElement> ();
			if (smogElement) {
				smogElement.cleaned (null);
			}
		}
	}

	void OnEnable() {
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget ("GUI/Smog");
	}

	/// <summary>
	/// The dialog is removed only if Update added it, keeping add_dialog and remove_dialog paired.
	/// </summary>
	void OnDisable() {
			DarkTonic.MasterAudio.MasterAudio.FadeOutAllOfSound ("GUI/Smog", 0.5f);
		if (smog_started) {
			smog_started = false;
			GameEngine.instance.remove_dialog ();
		}
	}
}

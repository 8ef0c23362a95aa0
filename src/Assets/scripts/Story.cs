/*
 * Loads every chapter's dialog script from JSON resources at Awake into chapter, then dialog id,
 * then rows. Dialogs play as timed sequences of speech bubbles anchored at positions, at character
 * heads, or taken from localization terms. Only one dialog coroutine is tracked: starting another
 * stops it, and stop_dialog also kills every bubble. The class also drives the widescreen overlay,
 * its polaroid, the pulsing camera image, the tap-to-skip prompt and a skip button fade.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;
using System.Collections;

using I2.Loc;
using UnityEngine.UI;
using UnityEngine.Serialization;
using DarkTonic.MasterAudio;


/// <summary>
/// Fields keep these defaults when the JSON row omits a key. actor_id is 1-based and is used minus
/// one to index positions and actors.
/// </summary>
public class DialogRow {
	public int actor_id = 1;
	public string text = "katyvasz";
	public float timeout = 2.0f;
	public string anim;
	public float anim_duration;
	/// <summary>
	/// Null when the row has no angle key. Both bubble branches still turn autoAngle off.
	/// </summary>
	public float? speechBubbleAngle;
}

public class LevelDialog {
	public int id = 1;
	public List <DialogRow> rows = new List <DialogRow>();
};

public class ChapterDialog {
	/// <summary>
	/// Keyed by DialogID from the JSON rows.
	/// </summary>
	public Dictionary <int, LevelDialog> leveldialogs = new Dictionary <int, LevelDialog>();
};

public class Story : MonoBehaviour {
	public static Story instance = null;

	public GameObject wide_screen;
	GameObject tapToSkip;
	GameObject cameraImage;
	/// <summary>
	/// Static, so it is captured once across Story instances. It falls back to 0.1 when there is no
	/// playlist controller.
	/// </summary>
	public static float? originalMusicVolume;
	/// <summary>
	/// Edge detection: the sound and camera pulse start only on a hidden-to-visible change, and the
	/// fade-out happens only on visible-to-hidden.
	/// </summary>
	bool prevVisible;
	
	Coroutine cameraLFOCo0;
	Coroutine cameraLFOCo1;
	Coroutine skipWaitCo;
	Coroutine skipCo;
	public int speechBubbleFontSize = 14;

	public Dictionary<int, ChapterDialog> chapterdialogs = new Dictionary<int, ChapterDialog>();
	List<SpeechBubble_v2> bubbles = new List<SpeechBubble_v2>();
	Coroutine started_dialog;

	/// <summary>
	/// Cancels a pending wsout so that an earlier WideScreenOut cannot hide the screen just
	/// reopened. Toggling off then on re-runs its enable.
	/// </summary>
	public void WideScreenIn() {
		CancelInvoke ("wsout");
		if (wide_screen) {
			wide_screen.SetActive (false);
			wide_screen.SetActive (true);
		}
	}
	/// <summary>
	/// Stops the camera pulse and plays the "out" trigger, then hides the screen one second later
	/// through wsout.
	/// </summary>
	public void WideScreenOut() {
		if (wide_screen) {
			if (cameraLFOCo0 != null)
				StopCoroutine (cameraLFOCo0);
			if (cameraLFOCo1 != null)
				StopCoroutine (cameraLFOCo1);
			cameraImage.SetActive (false);
			
			var anim = wide_screen.GetComponentInChildren<Animator>();
			if (anim) {
				anim.SetTrigger("out");
			}
			Invoke ("wsout", 1.0f);
		}

	}

	public void WideScreenPolariodSetVisible(bool visible, string musicName) {
		if (string.IsNullOrEmpty(musicName)) {
			musicName = "Polaroid";
		}
		if (wide_screen) {
			var polaroid = wide_screen.transform.FindDeepChild("Polaroid").gameObject;
			polaroid.SetActive(visible);
			if (visible && !prevVisible) {
				var e = polaroid.transform.eulerAngles;
				// With int arguments Random.Range excludes the maximum, so the tilt is a whole
				// number from -2 to 1 degrees.
				e.z = UnityEngine.Random.Range(-2, 2);
				polaroid.transform.eulerAngles = e;
				DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(musicName);
				cameraLFO(1);
			}
			if (!visible && prevVisible) {
				DarkTonic.MasterAudio.MasterAudio.FadeOutAllOfSound(musicName, 1);
			}
			prevVisible = visible;
		}
	}

	public void WideScreenPolariodSetText(string text) {
		if (wide_screen) {
			var polaroid = wide_screen.transform.FindDeepChild("Polaroid").gameObject;

			var t = polaroid.GetComponentInChildren<Text>();
			if (t) {
				t.text = text;
			}
		}
	}

	void wsout() {
		if (wide_screen) {
			wide_screen.SetActive (false);
		}
	}

	/// <summary>
	/// Hides the camera image at once and cancels any earlier pulse. After wait seconds it shows
	/// the image and loops its alpha in 2-second cycles. The stored coroutines let later calls,
	/// WideScreenOut and TapToSkipIn stop it.
	/// </summary>
	void cameraLFO(float wait)
	{
		var cg = cameraImage.GetComponent <CanvasGroup> ();
		cg.alpha = 0.0f;
		if (cameraLFOCo0 != null)
			StopCoroutine(cameraLFOCo0);
		if (cameraLFOCo1 != null)
			StopCoroutine(cameraLFOCo1);

		cameraLFOCo0 = this.delay(wait, () => {
			cameraImage.SetActive(true);
			cameraLFOCo1 = this.animateTLoop(2.0f, (t) => {
				cg.alpha = this.serp(t);
			});
		});
	}

	/// <summary>
	/// Shows the camera pulse first, then after wait seconds swaps it for the pulsing tap-to-skip
	/// prompt. Calling again restarts the wait.
	/// </summary>
	public void TapToSkipIn(float wait)
	{
		if (skipWaitCo != null)
			StopCoroutine(skipWaitCo);
		cameraLFO(1);

		skipWaitCo = this.delay(wait, ()=>
		{
			if (skipCo != null)
				StopCoroutine (skipCo);
			if (cameraLFOCo0 != null)
				StopCoroutine (cameraLFOCo0);
			if (cameraLFOCo1 != null)
				StopCoroutine (cameraLFOCo1);
			cameraImage.SetActive (false);
			tapToSkip.SetActive(true);
			var cg = tapToSkip.GetComponent <CanvasGroup> ();
			skipCo = this.animateTLoop (2.0f, (t) => {
				cg.alpha = this.serp(t);
			});
		});
	}

	/// <summary>
	/// Hides only the prompt. A camera pulse started by TapToSkipIn keeps running if its wait had
	/// not elapsed.
	/// </summary>
	public void TapToSkipOut() {
		if (skipWaitCo != null) { 
			StopCoroutine (skipWaitCo);
		}
		if (skipCo != null) { 
			StopCoroutine (skipCo);
		}
		if (tapToSkip) {
			tapToSkip.SetActive (false);
		}
	}

	/// <summary>
	/// Loads chapters 1, 2, 3 and so on until the first missing resource, so a gap ends the
	/// loading.
	/// </summary>
	void loadstorydialogs() {
		int dialog_index = 1;
		while (loadstorydialog(dialog_index++)) ;
	}

	bool loadstorydialog(int index) {
		// D2 pads to two digits: index 3 gives "Config/Chapter03Dialogs", while 100 gives
		// "Config/Chapter100Dialogs".
		var path = string.Format("Config/Chapter{0:D2}Dialogs", index);
		var story_json = Resources.Load<TextAsset> (path);
		if (story_json == null) {
			return false;
		}

		var chapterdialog = new ChapterDialog ();
		chapterdialogs.Add (index, chapterdialog);

		var dialogs = JsonMapper.ToObject<JsonData[]>(story_json.text);
		for (var i = 0; i < dialogs.Length; ++i)
		{
			var dialogrow = new DialogRow();
			
			// Rows without a DialogID are grouped under -1. Rows with the same id are appended in
			// file order even if other ids appear between them.
			int id = -1;
			WRUtil.TryGetInt(dialogs[i], "DialogID", ref id);

			var leveldialog = chapterdialog.leveldialogs.GetOrCreate(id);
			leveldialog.id = id;
			leveldialog.rows.Add(dialogrow);

			WRUtil.TryGetInt (dialogs[i], "ActorID", ref dialogrow.actor_id);
			WRUtil.TryGetFloat (dialogs[i], "Time", ref dialogrow.timeout);
			WRUtil.TryGetString (dialogs[i], "Text", ref dialogrow.text);
			WRUtil.TryGetFloat (dialogs[i], "AnimDuration", ref dialogrow.anim_duration);
			WRUtil.TryGetString (dialogs[i], "Anim", ref dialogrow.anim);
			// Only a present angle key sets the nullable field, leaving null to mean none.
			float speechBubbleAngle = 0f;
			if (WRUtil.TryGetFloat(dialogs[i], "SpeechBubble Angle", ref speechBubbleAngle)) {
				dialogrow.speechBubbleAngle = speechBubbleAngle;
			}
		}

		return true;
	}

	public void start_dialog(DialogCutsceneComponent dsc, int chapter_index, int dialog_index, List<Vector3> positions, Canvas canvas = null) {
		if (started_dialog != null) {
			StopCoroutine (started_dialog);
		}

        started_dialog = StartCoroutine(_start_dialog(dsc, chapter_index, dialog_index, positions, canvas));
    }

    /// <summary>
    /// actor index ai is zero-based, compared with actor_id - 1. Missing chapter or dialog keys
    /// throw KeyNotFoundException.
    /// </summary>
    public bool actor_acting(int chi, int di, int ai) {
		var leveldialog = chapterdialogs [chi].leveldialogs [di];
		foreach (var row in leveldialog.rows) {
			if (row.actor_id - 1 == ai)
				return true;
		}
		return false;
	}

	/// <summary>
	/// For each row with text it shows a bubble at positions[actor_id - 1]; an empty row only
	/// waits. If the coroutine is stopped early, dialog_finished is never called.
	/// </summary>
	IEnumerator _start_dialog(DialogCutsceneComponent dsc, int chapter_index, int dialog_index, List<Vector3> positions, Canvas canvas = null) {
		if (canvas == null)
			canvas = GetComponent <Canvas> ();

		var leveldialog = chapterdialogs [chapter_index].leveldialogs [dialog_index];
		if (leveldialog.rows.Count == 0) {
			Debug.LogError ("Story rows empty");
			yield break;
		}

		foreach (var row in leveldialog.rows) {
			//if the row has a text, create the bubble
			if (!string.IsNullOrEmpty (row.text)) {
				var position = positions[row.actor_id - 1];

				SpeechBubble_v2.Descriptor desc = new SpeechBubble_v2.Descriptor();
				desc.followWorldSpaceOffset = position;
				desc.timeout = row.timeout;
				desc.fade_out_time = 0.25f;
				desc.stayInCanvas = true;
				desc.angleConstrait = true;
				if (row.speechBubbleAngle != null)
				{
					desc.autoAngle = false;
					desc.Angle = (float)row.speechBubbleAngle;
				}
				else
				{
					desc.autoAngle = false;
				}
				var speechBubble = SpeechBubble_v2.create(desc, row.text, canvas.gameObject);

				bubbles.Add(speechBubble);

				// Waits half a second beyond the bubble timeout. For example, timeout 2 starts the
				// next row after 2.5 s.
				yield return new WaitForSeconds(row.timeout + 0.5f);
			} else {
				//only wait for the timeout
				yield return new WaitForSeconds(row.timeout);
			}
		}

		if (dsc) {
			dsc.dialog_finished();
		}

		// Cleared so that a later start_dialog does not try to stop a coroutine that has finished.
		started_dialog = null;
	}

    

	public void start_dialog(DialogCutsceneComponent dsc, int chapter_index, int dialog_index, List<MinigameCharacter> actors, Canvas canvas = null) {
		if (started_dialog != null) {
			StopCoroutine (started_dialog);
		}

        started_dialog = StartCoroutine(_start_dialog(dsc, chapter_index, dialog_index, actors, canvas));
    }

	/// <summary>
	/// Matches names case-insensitively, and unknown names fall back to idle1. Duration 0 plays the
	/// clip for its own length, a positive duration plays for that time, and both then return to
	/// idle1. A negative duration starts the animation and leaves it running.
	/// </summary>
	IEnumerator start_dialog_anim( MinigameCharacter mc, string anim, float anim_duration ) {

		character_anim anim_id = character_anim.idle1;
		switch(anim.ToLower()) {
			case "angry":
				anim_id = character_anim.angry;
				break;
			case "beckon":
				anim_id = character_anim.beckon;
				break;
			case "idle":
				anim_id = character_anim.idle1;
				break;
			case "idle5":
				anim_id = character_anim.idle5;
				break;
			case "idle1":
				anim_id = character_anim.idle1;
				break;
			case "idle2":
				anim_id = character_anim.idle2;
				break;
			case "idle3":
				anim_id = character_anim.idle3;
				break;
			case "idle4":
				anim_id = character_anim.idle4;
				break;
			case "story_idle":
				anim_id = character_anim.idle1;
				break;
		}

		if ( anim_duration == 0 ) {
			mc.start_anim(anim_id, 0.2f, character_anim.num, true);
			yield return new WaitForSeconds(mc.get_anim_length( anim_id ));
			mc.start_anim(character_anim.idle1, 0.2f, character_anim.num, false);
		}
		else {
			mc.start_anim(anim_id, 0.2f, character_anim.num, false);
			if (anim_duration > 0) {
				yield return new WaitForSeconds(anim_duration);
				mc.start_anim(character_anim.idle1, 0.2f, character_anim.num, true);
			}
		}
	}


    /// <summary>
    /// Same as the positions overload, but bubbles follow each actor's head and a row's anim starts
    /// on that actor.
    /// </summary>
    IEnumerator _start_dialog(DialogCutsceneComponent dsc, int chapter_index, int dialog_index, List<MinigameCharacter> actors, Canvas canvas = null)
    {
		if ( canvas == null )
			canvas = GetComponent <Canvas> ();

		var leveldialog = chapterdialogs [chapter_index].leveldialogs [dialog_index];
		if (leveldialog.rows.Count == 0) {
			Debug.LogError ("Story rows empty");
			yield break;
		}

		foreach (var row in leveldialog.rows) {
			//if the row has a text, create the bubble
			if (!string.IsNullOrEmpty (row.text)) {
				GameObject followObject = actors[row.actor_id - 1].head;

				SpeechBubble_v2.Descriptor desc = new SpeechBubble_v2.Descriptor();
				desc.followObject = followObject;
				desc.timeout = row.timeout;
				desc.fade_out_time = 0.25f;
				desc.stayInCanvas = true;
				desc.angleConstrait = true;
				if (row.speechBubbleAngle != null)
				{
					desc.autoAngle = false;
					desc.Angle = (float)row.speechBubbleAngle;
				}
				else
				{
					desc.autoAngle = false;
				}
				var speechBubble = SpeechBubble_v2.create(desc, row.text, canvas.gameObject);

				bubbles.Add(speechBubble);

				if (!string.IsNullOrEmpty(row.anim))
				{
					// Started separately and not stored, so stop_dialog does not stop these
					// animations.
					StartCoroutine(start_dialog_anim(actors[row.actor_id - 1], row.anim, row.anim_duration));
				}

				yield return new WaitForSeconds(row.timeout + 0.5f);
			} else {
				//only wait for the timeout
				yield return new WaitForSeconds(row.timeout);
			}
		}

		if (dsc) {
			dsc.dialog_finished();
		}

		started_dialog = null;
    }

    public void start_dialog(string storyTerm, List<SpeechBubble_v2.Descriptor> descriptors, Canvas canvas = null) {

        if (started_dialog != null) {
            StopCoroutine(started_dialog);
        }

        started_dialog = StartCoroutine(_start_dialog(storyTerm, descriptors, canvas));
    }

    /// <summary>
    /// Shows one bubble per localization term that starts with storyTerm, in sorted order, pairing
    /// each with the descriptor at the same index. Counts must match. Terms sort as strings, so a
    /// term ending in 10 comes before one ending in 2. There is no finished callback here.
    /// </summary>
    IEnumerator _start_dialog(string storyTerm, List<SpeechBubble_v2.Descriptor> descriptors, Canvas canvas = null)
     {
        if (canvas == null)
			canvas = GetComponent <Canvas> ();

        var allTerms = LocalizationManager.GetTermsList();
        var terms = allTerms.FindAll(delegate (string x) { return x.StartsWith(storyTerm); });
        terms.Sort();
        if (terms.Count == 0)
        {
            Debug.LogErrorFormat("Story: term '{0}' did not match any existing terms!", storyTerm);
            yield break;
        }

        if (terms.Count != descriptors.Count)
        {
            Debug.LogErrorFormat("Story: term '{0}' count did not match descriptors count!", storyTerm);
            yield break;
        }

        int id = 0;
        foreach(var term in terms)
        {
            if (!string.IsNullOrEmpty(term))
            {
                var descriptor = descriptors[id++];

                var speechBubble = SpeechBubble_v2.create(descriptor, LocalizationManager.GetTermTranslation(term), canvas.gameObject);

                bubbles.Add(speechBubble);

                // A fixed 2.5 s gap per bubble, independent of the descriptor's own timeout.
                yield return new WaitForSeconds(2.5f);
            }
        }

        started_dialog = null;

        yield return null;
    }


	/// <summary>
	/// Kills every tracked bubble still alive, then stops the running dialog coroutine, so no
	/// finished callback fires.
	/// </summary>
	public void stop_dialog() {
		foreach (var bubble in bubbles) {
			if (bubble) {
				bubble.Kill();
			}
		}
		bubbles.Clear ();

		if (started_dialog != null) {
			StopCoroutine (started_dialog);
		}

		started_dialog = null;
	}

	void Awake() {
		instance = this;

		loadstorydialogs ();

		tapToSkip = wide_screen.transform.FindChild ("Tap to skip").gameObject;
		if (tapToSkip == null) {
			Debug.LogError("There is no TapToSkip on the widescreen!");
		}
		cameraImage = wide_screen.transform.FindChild ("Camera Image").gameObject;
		if (cameraImage == null) {
			Debug.LogError("There is no cameraImage on the widescreen!");
		}
		// Captured only by the first Story to wake, since the field is static.
		if (!originalMusicVolume.HasValue) {
			originalMusicVolume = MasterAudio.OnlyPlaylistController != null ? MasterAudio.OnlyPlaylistController._playlistVolume : 0.1f;
		}
	}

	void OnEnable() {
		instance = this;
	}

	/// <summary>
	/// Drops destroyed or killed bubbles every frame so the list does not keep growing.
	/// </summary>
	void update_bubbles() {
        bubbles.RemoveAll(b => b == null || b.Killed);
    }

	// Update is called once per frame
	void Update () {
		update_bubbles ();

		//hack to fade in teh skip story button if any is present
		CanvasGroup skip_story_button = null;
		// The first child counts as the skip button only when it is not a speech bubble.
		if (transform.childCount > 0 && transform.GetChild(0).GetComponent <SpeechBubble_v2> () == null) {
			skip_story_button = transform.GetChild(0).GetComponent <CanvasGroup> ();
		}

		if (skip_story_button) {
			if (Cutscene.cutscene_running == false && SmogGame.instance == null) {
				// Fades at 3 per second of real time, so a full fade takes about 0.33 s. It is
				// shown only when no cutscene and no smog game is running.
				skip_story_button.alpha += 3.0f * GameEngine.RealDT;
			} else {
				skip_story_button.alpha -= 3.0f * GameEngine.RealDT;
			}
            
			skip_story_button.alpha = Mathf.Clamp(skip_story_button.alpha, 0, 1);
		}
	}
}

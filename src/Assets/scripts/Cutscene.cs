/*
 * Plays a sequence of step objects, the direct children of this object, one at a time. start or
 * OnEnable resets the index; next activates child index and hides the previous one; the last step
 * ends the cutscene. Each step's CutsceneComponent drives its own progress and calls next, while a
 * tap ends the current step early, except for smog steps. While enabled, this object is the static
 * active cutscene, and it toggles the game effect folder, the wide screen and music volume. It
 * restores these when it finishes or is disabled.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;
using I2.Loc;

public class Cutscene : MonoBehaviour
{
	//this will activated/deactivated when cutscene starts/finishes
	public GameObject EztKapcsoldBeIndulaskor;
	public bool EffektekKellenek;
	public delegate void OnFinishDelegate();

	private bool _replay;
	public bool is_replay
	{
		get { return _replay; }
		set
		{
			_replay = value;
		}
	}

	private int index;
	/// <summary>
	/// True from OnEnable until OnDisable, because those two set and clear the static field.
	/// </summary>
	public static bool cutscene_running
	{
		get { return _act_cutscene != null; }
	}
	private Chapter chapter;
	public bool autostart;

	private static Cutscene _act_cutscene;

	public static Cutscene act_cutscene
	{
		get { return _act_cutscene; }

		//for debug only!!!!!!!!!!!!
		set
		{
			_act_cutscene = value;
		}
	}

	public Chapter CH
	{
		get { return chapter; }
	}

	public bool minigame_cutscene;
	public bool start_cutscene;
	private BoxCollider bc;

	public float end_delay = 0f;

	public OnFinishDelegate onFinishDelegates;

	/// <summary>
	/// Passed to the chapter to pick the polaroid music name.
	/// </summary>
	private int gameIndex = -1;

	/// <summary>
	/// Called by a step on its first Update; it hides the step before it, if any.
	/// </summary>
	public void component_started(CutsceneComponent cc)
	{
		if (index > 0)
			transform.GetChild(index - 1).gameObject.SetActive(false);
	}

	/// <summary>
	/// Registers this cutscene as active before anything else, so steps started by the autostart
	/// below can already see it.
	/// </summary>
	private void OnEnable()
	{
		_act_cutscene = this;
		if (GameEngine.instance && GameEngine.instance.game_effect_folder && !EffektekKellenek)
			GameEngine.instance.game_effect_folder.SetActive(false);
		if (EztKapcsoldBeIndulaskor)
			EztKapcsoldBeIndulaskor.SetActive(true);
		if (GetComponent<TapGesture>() != null)
			GetComponent<TapGesture>().Tapped += OnTapped;
		if (minigame_cutscene)
		{
			//HACK if we have a minigame, register whether it is a minigame_cutscene, to
			//be used and unregistered later.
			Minigame.instance.start_cutscene = gameObject;
		}
		// Autostart runs without a chapter, so the chapter-based dialog, music fade and polaroid
		// title logic is skipped.
		if (autostart || minigame_cutscene)
		{
			start(null, 0);
		}
	}

	/// <summary>
	/// For a start cutscene that is not a replay, the chapter's first minigame is started before
	/// the shared finishing steps.
	/// </summary>
	private void EndCutscene()
	{
		if (Story.instance)
			Story.instance.WideScreenOut();

		//If any other cutscene started for the minigame
		if (this.start_cutscene && !is_replay)
		{
			this.chapter.start_first_minigame();
			EndCutsceneHelp();
		}
		else
		{
			EndCutsceneHelp();
		}
	}

	/// <summary>
	/// Level-up testing is skipped for minigame cutscenes; the finish delegates run before the
	/// object deactivates.
	/// </summary>
	private void EndCutsceneHelp()
	{
		if(!minigame_cutscene)
			LevelupSystem.instance.TestAct3();

        if (onFinishDelegates != null)
        {
            onFinishDelegates();
        }

        PlayerPrefs.SetInt("CutsceneAlredyPlayed", 1);
        DarkTonic.MasterAudio.MasterAudio.FadeAllPlaylistsToVolume(Story.originalMusicVolume.Value, 1f);
        // Deactivating triggers OnDisable, which undoes what OnEnable set up and clears the active
        // cutscene.
        this.gameObject.SetActive(false);
	}

	/// <summary>
	/// Runs on every disable, including when the cutscene is interrupted before its last step.
	/// </summary>
	private void OnDisable()
	{
		if (Story.instance)
			Story.instance.WideScreenOut();

		if (GameEngine.instance && GameEngine.instance.game_effect_folder && !EffektekKellenek)
			GameEngine.instance.game_effect_folder.SetActive(true);
		if (EztKapcsoldBeIndulaskor)
			EztKapcsoldBeIndulaskor.SetActive(false);

		_act_cutscene = null;
		if (GetComponent<TapGesture>() != null)
			GetComponent<TapGesture>().Tapped -= OnTapped;
		if (bc)
		{
			Destroy(bc);
			bc = null;
		}
	}

	/// <summary>
	/// Skips the current step on tap, unless the game is paused, the tap is over GUI, the index is
	/// out of range, or the step is a smog step.
	/// </summary>
	private void OnTapped(object sender, System.EventArgs e)
	{
		if (GameEngine.paused || InputHelper.isOverGui())
			return;
		if (index >= transform.childCount || index < 0)
			return;
		if(!(transform.GetChild(index).gameObject.GetComponent<CutsceneComponent>() is SmogCutsceneComponent))
		{
			transform.GetChild(index).gameObject.GetComponent<CutsceneComponent>().onFinished();
			next();
		}
	}
	/// <summary>
	/// Start the cutscene. _is_replay means this is a replay, no chest rewards and not marked as finished. _is_unlock_cutscene only meaning is that PolaroidInroKereso will handle this case differently.
	/// </summary>
	public void start(Chapter c, int gameIndex, bool _is_replay = false, bool _is_unlock_cutscene = false)
	{
		this.gameIndex = gameIndex;
		_replay = _is_replay;
		Story.instance.WideScreenIn();
		chapter = c;
		// The polaroid title is cleared when there is no chapter or minigame to name. A replay or
		// unlock shows the active minigame, and a normal start shows the next one.
		if (c == null || c.active_minigame == null || (!_is_replay && !_is_unlock_cutscene && c.next_minigame == null))
		{
			Story.instance.WideScreenPolariodSetText(string.Empty);
		}
		else
		{
			MinigameTest mgt = (_is_replay || _is_unlock_cutscene) ? c.active_minigame : c.next_minigame;
			game_data gd = MinigameDataPreLoader.get_game_data(mgt.type, mgt.situationID);
			string switch_title = LocalizationManager.GetTranslationOrTerm(gd.start_title);
			Story.instance.WideScreenPolariodSetText(switch_title);
		}
		// Adds a wide, thin collider only when none exists; OnDisable destroys only the one added
		// here.
		if (GetComponent<BoxCollider>() == null)
		{
			bc = gameObject.AddComponent<BoxCollider>();
			bc.center = new Vector3(0, 1, 0);
			bc.size = new Vector3(100, 0.1f, 100);
		}
		// next increments first, so -1 makes the first step child 0.
		index = -1;
		next();
	}

	/// <summary>
	/// Waits end_delay seconds, then ends the cutscene.
	/// </summary>
	private IEnumerator delayed_deactivation(float _d)
	{
		yield return new WaitForSeconds(end_delay);
		EndCutscene();
	}

	/// <summary>
	/// Advances one step. Past the last child it hides the last step and ends now or after
	/// end_delay. Otherwise it activates the step; on a replay it skips tutorial steps recursively.
	/// </summary>
	public void next()
	{
		index++;
		string polaroidMusicName = chapter != null ? chapter.getPolaroidMusicName(gameIndex) : string.Empty;
		if (index >= transform.childCount)
		{
			transform.GetChild(index - 1).gameObject.SetActive(false);
			if (end_delay > 0)
			{
				Story.instance.WideScreenOut();
				StartCoroutine(delayed_deactivation(end_delay));
			}
			else
			{
				Story.instance.WideScreenOut();
				EndCutscene();
			}
			Story.instance.WideScreenPolariodSetVisible(false, polaroidMusicName);
		}
		else
		{
            GameObject stepObject = transform.GetChild(index).gameObject;

			if (_replay)
			{
                TutorialCutsceneComponent tutorial = stepObject.GetComponent<TutorialCutsceneComponent>();
				if (tutorial)
				{
					next();
					return;
				}
			}
			// Activating a step runs its OnEnable, which may call next itself; comparing against
			// the saved index detects that.
			int at = index;
			stepObject.SetActive(true);
			if (at > 0)
				transform.GetChild(at - 1).gameObject.SetActive(false);
			if (index != at)
				return; // the step moved on from its OnEnable (a replayed walk)

            // Music fades out only for chapter-driven cutscenes.
            if (chapter != null)
			    MasterAudio.FadeAllPlaylistsToVolume(0, 1f);
			
            // The polaroid shows only for plain dialog steps, not minigame dialogs, and for spline
            // walker steps.
            Story.instance.WideScreenPolariodSetVisible((stepObject.GetComponent<DialogCutsceneComponent>() && !stepObject.GetComponent<MinigameDialogCutsceneComponent>()) || stepObject.GetComponent<SplineWalkerCutsceneComponent>(), polaroidMusicName);
		}
	}
}

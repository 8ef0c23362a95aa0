using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

/// <summary>
/// Base for a minigame scene; the static instance holds the one running minigame.
/// </summary>
public abstract class Minigame : MonoBehaviour
{
	public const string tutorialAnimatorShowTriggerName = "Show";
	public const string tutorialAnimatorHideTriggerName = "Hide";
	
	/// <summary>
	/// Felugrasztó gotext animációt tartalmazó prefab
	/// </summary>
	public GameObject gotext;
	public GameObject tutorial_prefab;
	private GameObject tutorial_instance;

	/// <summary>
	/// Cutscene script, amivel el lehet indítani a dialógot a minijáték elején
	/// </summary>
	protected DialogCutsceneComponent _start_cutscene_dialog;
	
	public GameObject flyingtextfolder;
	
	public GameObject start_cutscene;
	
	/// <summary>
	/// Eredményeket mutató obj
	/// </summary>
	public GameObject _scoreBoardToShowAfterFinishAndStory;
	
	
	/// <summary>
	/// Cutscene szobor, aki beszél
	/// </summary>
	protected MinigameCharacter _dialog_hero;
	
	
	public Animator tutorialAnimator;
	
	/// <summary>
	/// Minigame előugrás, befejezés nélkül
	/// </summary>
	public GameObject test_only;
	
	/// <summary>
	/// minigame hátterét rögtön elindítja (ha nincs game engine)
	/// </summary>
	public GameObject test_masteraudio;
	
	
	
	public abstract Canvas canvas { get; }
	
	/// <summary>
	/// kimegy a játékból, nem mutat semmit
	/// </summary>
	public abstract void AbortGame();
	
	public bool _debugUseRankingScreen = true;

	
	[HideInInspector]
	protected string _playlistName = string.Empty;
	
	public string situationID = "s1";
	
	protected int _rank = 3;
	
	
	/// <summary>
	/// Debughoz van ez, ne lássuk rögtön a start cutscene-t
	/// </summary>
	protected bool start_test_folder = true;

	public DialogCutsceneComponent start_cutscene_dialog
	{
		set
		{
			_start_cutscene_dialog = value;
		}
	}

	public bool start_cutscene_running
	{
		get { return start_cutscene != null && start_cutscene.activeInHierarchy; }
	}

	public MinigameCharacter dialog_hero
	{
		get { return _dialog_hero; }
		set {
			_dialog_hero = value;
		}
	}
	
	public void startTutorial()
	{
		if (tutorialAnimator)
		{
			tutorialAnimator.gameObject.SetActive(true);
			// Clearing the opposite trigger stops a queued Hide from firing right after Show.
			tutorialAnimator.ResetTrigger(tutorialAnimatorHideTriggerName);
			tutorialAnimator.SetTrigger(tutorialAnimatorShowTriggerName);
		}
		else
		{
			// With no animator the finished callback runs at once, so the flow goes on without a
			// tutorial.
			tutorialFinishedCallback();
		}
	}
	
	public void hideTutorial()
	{
		if (tutorialAnimator)
		{
			tutorialAnimator.ResetTrigger(tutorialAnimatorShowTriggerName);
			tutorialAnimator.SetTrigger(tutorialAnimatorHideTriggerName);
		}
	}
	
	/// <summary>
	/// Tutorialok game-enként.
	/// </summary>
	public static int[] last_tutorial_play_hours = new int[10];
	
	public virtual void tutorialFinishedCallback()
	{
		if (tutorialAnimator)
		{
			tutorialAnimator.gameObject.SetActive(false);
		}
	}
	
	
	public static Minigame instance = null;
	
	private void unloadUnusedAssets()
	{
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Debug.Break pauses the editor when a second minigame wakes before the first is destroyed. A
	/// non-empty situation id from GameEngine overrides the Inspector value.
	/// </summary>
	public virtual void Awake()
	{
		unloadUnusedAssets();
		
		if(GameEngine.minigame_situation_id != string.Empty)
		{
			situationID = GameEngine.minigame_situation_id;
		}
		
		if(instance != null)
		{
			Debug.Break();
		}
		
		instance = this;
	}
	
		
	public virtual void OnDestroy()
	{
		instance = null;
		
		unloadUnusedAssets();
	}
	
	//Pause gombnak hivva
	public void pause()
	{
		//ha fut a cutscene, akkor nem engedem kikapcsolni
		if(Cutscene.cutscene_running)
		{
			return;
		}
		
		MinigamePauseDialog mpd = Instantiate<MinigamePauseDialog>(GameEngine.instance.minigamePauseDialogPrefab);
		mpd.transform.SetParent(this.transform, false);
		mpd.mg = this;
		mpd.gameObject.SetActive(true);
	}
	
	public virtual void Update()
	{
		if(!GameEngine.paused && Input.GetKeyDown(KeyCode.Escape))
		{
			pause();
		}
		
		//a gotext gameobjectot is nézzük a tutorial miatt
		if(!start_cutscene_running)
		{
			// Runs once per gotext activation, as the branch is skipped while gotext stays active.
			// Invoke looks up start_tutorial by name, so renaming that method stops the delayed
			// call without an error.
			if(gotext != null && !gotext.activeSelf)
			{
				//a rescue mindig meghívódik a gotext-del, itt plusz feltétel szükségeltetik
				RescueGame rg = this as RescueGame;
				if(rg == null || rg.SituationIndex == 1)
				{
					MasterAudio.PlaySoundAndForget("Minigame/MissionStart");
				}
				
				gotext.SetActive(true);
				//a gotext animációt várjuk be először, azalatt ne mutassunk semmit
				Invoke("start_tutorial", 1.5f);
			}			
		}
	}

	public void start_tutorial()
	{
		// At most one tutorial instance per minigame.
		if(tutorial_instance != null || tutorial_prefab == null)
			return;
		
		
		//may2019	mivel teljesen más lett a rendszer, most nem az aktuális aktivitás szerint töltöm újra a tutot, hanem azt adom tovább
		//hány órát kell legalább várnunk egy újbóli tutorialra.
		
		int t = (int)(System.DateTime.Now.Ticks / System.TimeSpan.TicksPerHour);
		// t counts hours since DateTime.MinValue, about 17 million now, so it fits in int. With no
		// generator the stamp reads as 0.
		int otime = GameEngine.minigame_generator == null ? 0 : last_tutorial_play_hours[(int)GameEngine.minigame_generator.type];
		int diff = t - otime;
		
		//akkor töltjük, ha tényleg nem volt 24 órán belül. valamint ha az adott aktivitást ebben az aktivitási körben (még) nem játszottuk.
		if(tutorial_instance == null && tutorial_prefab != null && (diff >= 24 && GameEngine.minigame_generator != null && GameEngine.minigame_generator.type != MinigameTest.Type.Rescue || GameEngine.minigame_generator == null || GameEngine.minigame_generator.first_of_its_type))
		{
			// The condition above groups as: 24 or more hours since last shown for a non-Rescue
			// type, or no generator, or the first minigame of its type. Rescue shows it only in
			// SituationIndex 1 and not after wasGrabbed.
			if(!(this is RescueGame) || (this as RescueGame).SituationIndex == 1)
			{
				if(GameEngine.minigame_generator && GameEngine.minigame_generator.type == MinigameTest.Type.Rescue && (this as RescueGame).wasGrabbed)
					return;
					
				//a rescue első felrobbanásánál jönnek a tutorialok, a többinél nem hívunk ki belőle semmit.
				
				tutorial_instance = Instantiate(tutorial_prefab);
				// true keeps the prefab's world position when parenting.
				tutorial_instance.transform.SetParent(this.transform, true);
				
				//ide kell írni, hogy mikortól ne jelenjen meg (ha más kategóriájú a start game_generator)
				if(GameEngine.minigame_generator)
					last_tutorial_play_hours[(int)GameEngine.minigame_generator.type] = t;
				
				// Stored at once so the 24-hour wait survives a restart.
				LoadSave.save_minigame_tutorial_playtimes();
			}
		}
	}

	public string ActorName
	{
		get
		{
			if(GameEngine.minigame_generator == null)
				return "professor";
			
			if(GameEngine.minigame_generator.chapter == null)
				return "professor";
			
			return GameEngine.minigame_generator.chapter.actor_name;
		}
	}	
	
	/// <summary>
	/// Any touch closes the tutorial.
	/// </summary>
	public void on_finger_down(FingerInput finger)
	{
		if(tutorial_instance)
		{
			Destroy(tutorial_instance);
		}
	}
	
	public virtual void OnDisable()
	{
		InputManager.m_onFingerDownCB -= on_finger_down;
	}
	
	/// <summary>
	/// Subscribed here and removed in OnDisable, so a disabled minigame gets no touches. Without
	/// GameEngine the test objects let the scene run alone.
	/// </summary>
	public virtual void OnEnable()
	{
		InputManager.m_onFingerDownCB += on_finger_down;
		
		if(GameEngine.instance == null)
		{
			if(test_only != null)
			{
				test_only.SetActive(true);
			}
			
			if(test_masteraudio != null)
			{
				test_masteraudio.SetActive (true);
			}
		}
	}
	
	public virtual void Start()
	{
		if(GameEngine.instance == null)
		{
			if(test_only != null)
			{
				test_only.SetActive(true);
			}
			
			if(test_masteraudio != null)
			{
				test_masteraudio.SetActive (true);
			}
		}else{
			StartCoroutine(startMusic());
		}
		
		if(_scoreBoardToShowAfterFinishAndStory != null)
		{
			_scoreBoardToShowAfterFinishAndStory.SetActive(false);
		}
	}

	/// <summary>
	/// Játék eredményének lekérdezése start cutscene után
	/// </summary>
	/// <returns>The rank.</returns>
	public int getRank()
	{
		return _rank;
	}

	public void setRank(int r)
	{
		_rank = r;
	}

	public bool StartTestFolder
	{
		set { start_test_folder = value; }
	}




	private IEnumerator startMusic()
	{		
		// No playlist name means no music.
		if (string.IsNullOrEmpty(_playlistName))
		{
			yield break;
		}
		
		yield return new WaitForSeconds(0.01f);	
		MasterAudio.StartPlaylist(_playlistName);
	}
	

}

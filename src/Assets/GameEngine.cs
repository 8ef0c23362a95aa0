/*
 * Runs the world map as a single static instance: Awake keeps the first GameEngine, destroys any
 * later one, then loads the saved tutorial state and the pause hints. It keeps tutorials in a
 * pending queue that moves into a played list and can be replayed in a loop, and shows their count
 * on an info button with a fly-in animation. It keeps a static game speed that Update copies into
 * Time.timeScale every frame, mission counters that are written to PlayerPrefs, and factory
 * methods for dialogs. startMission loads a minigame scene additively and hides map objects;
 * missionFinished unloads that scene, shows the objects again and opens an EvalDialog whose finish
 * callback credits the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Facebook.Unity;
using TapjoyUnity;

public class GameEngine : MonoBehaviour 
{
    public enum DestroyReason
    {
        InstantTap,
        CollectReward,
        OneRightAnswer,
        FinalRightAnswer,
        WrongAnswer,
        Timeout,
        Common
    }

    private const string _actorSpritesPath = "Textures/Actors/";

	/// <summary>
	/// Shared speed factor that Update copies into Time.timeScale every frame; 0 means paused, and
	/// SetPaused sets it back to exactly 1 on resume, dropping any earlier speed.
	/// </summary>
	static float game_speed = 1.0f;

    public GameObject fast_forward_prefab;
    public GameObject game_effect_folder;

    public List<GameObject> tutorial_prefab_list = new List<GameObject>();
    /// <summary>
    /// Tutorials waiting to be shown; add_tutorial skips a prefab that is already queued here, but
    /// it does not check the played list.
    /// </summary>
    Queue<GameObject> pending_tutorials = new Queue<GameObject>();
    List<GameObject> played_tutorials = new List<GameObject>();
    /// <summary>
    /// Position in played_tutorials of the next replay; it wraps, so repeated presses cycle through
    /// every played tutorial.
    /// </summary>
    int played_tutorial_index = 0;
    /// <summary>
    /// Tutorial currently on screen; while it is non-null nothing new starts. Once the object is
    /// destroyed, Unity's null comparison reports it as null, which frees the button again.
    /// </summary>
    GameObject tutorial_instance = null;

    public List<string> pausehinttexts = new List<string>() { "hint1", "hint2", "hint3", "hint4", "hint5", "hint6", "hint7", "hint8" };
    /// <summary>
    /// -1 means the next hint is the first one; getpausehint advances this index, sets it back to
    /// -1 after the last hint, and LoadSave stores it.
    /// </summary>
    int pausehinttextindex = -1;

	public static bool tutorial_running = false;

    public bool cheatEnabled = true;
    public GameObject FastForwardCheat;

    public Queue<GameObject> PendingTutorials
    {
        get { return pending_tutorials; }
    }

    public List<GameObject> PlayedTutorials
    {
        get { return played_tutorials; }
    }

    public int PlayedTutorialIndex
    {
        get { return played_tutorial_index; }
        set { played_tutorial_index = value; }
    }

	public static string minigame_situation_id = string.Empty;

    /// <summary>
    /// Queues, saves and animates the info button; doneCB runs only when the fly-in animation ends,
    /// so it is dropped when the tutorial is already queued or the button objects are missing.
    /// </summary>
    public void add_tutorial(GameObject tut, Action doneCB = null)
    {
        if (!pending_tutorials.Contains(tut))
        {
            pending_tutorials.Enqueue(tut);
            LoadSave.save_worldmap_tutorial_info();
            setTutorialButton(true, doneCB);
        }
    }

    public void play_pending_tutorial()
    {
        if (tutorial_instance != null)
            return;

        if (pending_tutorials.Count == 0)
            return;

        // Dequeuing moves the tutorial into played_tutorials so replay_tutorial can show it later;
        // calling setTutorialButton with false updates the counter text at once, without
        // animation.
        GameObject tut = pending_tutorials.Dequeue();
        played_tutorials.Add(tut);

        tutorial_instance = Instantiate(tut);
        LoadSave.save_worldmap_tutorial_info();
        setTutorialButton(false);
    }

    public void replay_tutorial()
    {
        if (played_tutorials.Count == 0 || tutorial_instance != null)
            return;

        // The index is saved and loaded, so it can be out of range if the list changed size; with
        // 3 played tutorials a stored 5 shows entry 2 and then wraps to 0.
        played_tutorial_index = Mathf.Clamp(played_tutorial_index, 0, played_tutorials.Count - 1);

        tutorial_instance = Instantiate(played_tutorials[played_tutorial_index]);

        played_tutorial_index = (played_tutorial_index + 1) % played_tutorials.Count;

        LoadSave.save_worldmap_tutorial_info();
    }

    /// <summary>
    /// Pending tutorials come first; the button replays old ones only when none are waiting.
    /// </summary>
    public void tutorial_button_pressed()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");

        if (pending_tutorials.Count > 0)
            play_pending_tutorial();
        else
            replay_tutorial();
    }

    public int PauseHintTextIndex
    {
        get
        {
            return pausehinttextindex;
        }
        set
        {
            pausehinttextindex = value;
        }
    }

    /// <summary>
    /// Returns hints in list order and loops. With 8 hints, -1 shows hint 0 and leaves the index at
    /// 1; after hint 7 the index reaches 8 and is set to -1, so the next call starts over. The list
    /// needs at least one entry, because the indexer is read before any bound check.
    /// </summary>
    public string getpausehint()
    {
        if (pausehinttextindex == -1)
        {
            pausehinttextindex = 0;
        }
        string s = pausehinttexts[pausehinttextindex];
        ++pausehinttextindex;
        if (pausehinttextindex >= pausehinttexts.Count)
        {
            pausehinttextindex = -1;
        }

        LoadSave.SavePauseHintTextIndex();

        return s;
    }

    public RateUsDialog rateUs()
    {
        return Instantiate(rateUsDialogPrefab).GetComponent<RateUsDialog>();
    }

    public RecruiterWindow recruiterWindow()
    {
        return Instantiate(recruiterWindowPrefab).GetComponent<RecruiterWindow>();
    }

    public PurchaseDialog shop()
    {
        return Instantiate(purchaseDialogPrefab).GetComponent<PurchaseDialog>();
    }

    /// <summary>
    /// The dialog's text and action depend on the login state. When logged out, the button opens a
    /// loading window and logs in; when logged in, the button sends an invite with inviteData.
    /// </summary>
    public FacebookOfferingDialog offerFacebook()
    {
        var dlg = Instantiate(facebookOfferingDialogPrefab).GetComponent<FacebookOfferingDialog>();

        if (!FB.IsLoggedIn)
        {
            dlg.init(offerFacebookLoginDialogData.title, offerFacebookLoginDialogData.description, () =>
            {
                // When the SDK is not initialized, pressing the button does nothing.
                if (FB.IsInitialized)
                {
                    var loadingWindow = GameObject.Instantiate(loadingWindowPrefab);

                    // handling to close loading dialog window
                    loadingWindow.GetComponent<LoadingWindow>().m_OnappearDelegates += () =>
                    {
                        // Login starts only after the loading window's appear delegate fires, so
                        // the window is already visible during the login flow.
                        FacebookManager.instance.logIn((success) =>
                        {
                            if (success)
                            {
                                TrackingController.instance.logged_in_facebook();
                            }
                            // Called whether login succeeded or not, so the loading window always
                            // closes after the callback.
                            loadingWindow.GetComponent<AbstractDialog>().die();
                        }
                        );
                    };
                }
            });
        }
        else
        {
            dlg.init(offerFacebookInviteDialogData.title, offerFacebookInviteDialogData.description, () =>
            {
                FacebookManager.instance.invite(instance.inviteData);
            });
        }

        return dlg;
    }

    public void onPillarTapped()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");

        if (pillarTutorialPrefab)
            Instantiate(pillarTutorialPrefab);
    }

	public GameObject pillarTutorialPrefab;

	public GameObject guiBackground;
	public GameObject levelGlobe;
	public GameObject pauseScreen;
	public GameObject recruiterWindowPrefab;
    public GameObject facebookOfferingDialogPrefab;

    public GameObject purchaseDialogPrefab;
	public GameObject rateUsDialogPrefab;
	public GameObject superpowerBuyPrefab;
	public GameObject loadingWindowPrefab;
    public GameObject permissionsDialogPrefab;

    public FacebookManager.ShareData inviteData;
    public FacebookManager.ShareData shareFromEvalData;

    /// <summary>
    /// Title and description for the two states of offerFacebook: the login prompt and the invite
    /// prompt.
    /// </summary>
    public FacebookManager.ShareData offerFacebookLoginDialogData;
    public FacebookManager.ShareData offerFacebookInviteDialogData;
    
    public int life_price_second_play = 3;
    
    int session_number = 0;
    
    float play_time = 0.0f;
    float act_session_playtime = 0.0f;
    int played_story_mission = 0;
    int succeeded_story_mission = 0;
    int played_grind_mission = 0;
    int succeeded_grind_mission = 0;
    int played_trivia_mission = 0;
    int succeeded_trivia_mission = 0;
    int mission_played_count = 0;
    int mission_success_count = 0;

    public int one_life_price = 1;
    public int full_life_refill_price = 3;

    public int SessionNumber
    {
        get { return session_number; }
        set { session_number = value; }
    }

    /// <summary>
    /// Each of these setters also writes the value to PlayerPrefs under its own key; the Failed
    /// getters take played minus succeeded, so 7 played and 5 succeeded gives 2 failed.
    /// </summary>
    public int PlayedStoryMission
    {
        get { return played_story_mission; }
        set
        {
            played_story_mission = value;
            PlayerPrefs.SetInt("PlayedStoryMission", played_story_mission);
        }
    }

    public int SucceededStoryMission
    {
        get { return succeeded_story_mission; }
        set
        {
            succeeded_story_mission = value;
            PlayerPrefs.SetInt("SucceededStoryMission", succeeded_story_mission);
        }
    }

    public int FailedStoryMission
    {
        get { return played_story_mission - succeeded_story_mission; }
    }

    public int PlayedGrindMission
    {
        get { return played_grind_mission; }
        set
        {
            played_grind_mission = value;
            PlayerPrefs.SetInt("PlayedGrindMission", played_grind_mission);
        }
    }

    public int SucceededGrindMission
    {
        get { return succeeded_grind_mission; }
        set
        {
            succeeded_grind_mission = value;
            PlayerPrefs.SetInt("SucceededGrindMission", succeeded_grind_mission);
        }
    }

    public int FailedGrindMission
    {
        get { return played_grind_mission - succeeded_grind_mission; }
    }

    public int PlayedTriviaMission
    {
        get { return played_trivia_mission; }
        set
        {
            played_trivia_mission = value;
            PlayerPrefs.SetInt("PlayedTriviaMission", played_trivia_mission);
        }
    }

    public int SucceededTriviaMission
    {
        get { return succeeded_trivia_mission; }
        set
        {
            succeeded_trivia_mission = value;
            PlayerPrefs.SetInt("SucceededTriviaMission", succeeded_trivia_mission);
        }
    }

    public int FailedTriviaMission
    {
        get { return played_trivia_mission - succeeded_trivia_mission; }
    }

    public int MissionFailureCount
    {
        get { return mission_played_count - mission_success_count; }
    }

    /// <summary>
    /// These two setters change memory only; MissionPlayed and MissionSucceeded are the paths that
    /// also write PlayerPrefs.
    /// </summary>
    public int MissionSuccessCount
    {
        get { return mission_success_count; }
        set { mission_success_count = value; }
    }

    public int MissionPlayedCount
    {
        get { return mission_played_count; }
        set { mission_played_count = value; }
    }

    public void MissionPlayed()
    {
        mission_played_count++;
        PlayerPrefs.SetInt("MissionPlayedCount", mission_played_count);
    }

    public void MissionSucceeded()
    {
        mission_success_count++;
        PlayerPrefs.SetInt("MissionSuccessCount", mission_success_count);
    }

    /// <summary>
    /// Real seconds counted by this instance's Update and not saved, unlike play_time, which is
    /// saved once per whole minute.
    /// </summary>
    public float PlayTimeActSession
    {
        get { return act_session_playtime; }
    }

    public float PlayTime
    {
        get { return play_time; }
        set { play_time = value; }
    }

    public GameObject mapHolder;

    public MinigameTest SDG_TriviaGame;
    int act_sdg_index = -1;

    public int ActSDGIndex
    {
        get { return act_sdg_index; }
        set { act_sdg_index = value; }
    }

    public List<GameObject> minigameObjectList = new List<GameObject>();
    public Vector3 minigameObjectOffset = new Vector3(0.5f, 0, 0);
    public float minigameObjectScale = 1.0f;
    public float comicCutsceneScale = 1.0f;
    
    public Sprite dyk_sprite;

    public float idle_bubble_time_min = 5;
    public float idle_bubble_time_max = 10;

    public GameObject didYouKnowRibbonDialogPrefab;
    public BuyLifeDialog BuyLifeDialogPrefab;
    public MinigameStartDialog startDialogPrefab;
	public MinigamePauseDialog minigamePauseDialogPrefab;
	public QuitMenu quitMenuPrefab;
    public EvalDialog evalDialogPrefab;
    public MissionFailedScreen missionFailedScreenPrefab;
    public TriviaDialog triviaDialogPrefab;
    public OrderDialog orderDialogPrefab;

    public GameObject resourcesCanvasGO;
    public GameObject planetBar;
    public GameObject manpowerBar;
    public GameObject assetsBar;
    public GameObject superPowerBar;

    public Button infoButton;
    public GameObject infoCounter;
    public GameObject newInfoPrefab;
    public GameObject newInfoParticleSystem;

    [Header("Params")]
	public float _mapWidth = 70;
    public float _coinPickUpDistance = 0.1f;
	public float buildingStatMultiplier = 0.01f;
	public float evalRank1Multiplier = 1.5f;
	public float evalRank2Multiplier = 1.75f;
	public float evalRank3Multiplier = 2.0f;
	public bool _escapeButtonHandled = false;
	private string _minigameSceneName = string.Empty;
    /// <summary>
    /// Map objects that startMission hides for every level except the trivia game, and that
    /// missionFinishedCR shows again; null entries are skipped both times.
    /// </summary>
    public GameObject[] _gameObjectsToHideDuringMinigame;

    public static GameEngine instance;

    MinigameStartDialog _msd = null;
    GameObject replaycutscene = null;

    /// <summary>
    /// Speeds stepped through by the P and O keys; gsindex starts at 2, which is 1, normal speed.
    /// </summary>
    float[] gslist = new float[] { 0f, 0.5f, 1f, 2f, 4f, 8f, 16f };
    int gsindex = 2;

    /// <summary>
    /// Clears the static reference only when it points to this object, so a duplicate destroyed in
    /// Awake leaves the first instance registered.
    /// </summary>
    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    /// <summary>
    /// Hold-to-fast-forward: press sets speed 4 and on_dd_up sets it back to 1. Neither changes
    /// gsindex, so the next P or O step continues from the last speed chosen by key.
    /// </summary>
    public void on_ff_down(UnityEngine.EventSystems.BaseEventData baseEventData)
    {
		SetGameSpeed (4f);
    }

    public void on_dd_up(UnityEngine.EventSystems.BaseEventData baseEventData)
    {
		SetGameSpeed(1f);
    }

    public static float GameSpeed
    {
        get { return game_speed; }
    }

    /// <summary>
    /// Time.deltaTime is scaled by the timeScale that Update sets from game_speed, so DT is 0 while
    /// paused; RealDT ignores the scale.
    /// </summary>
    public static float DT
    {
        get { return Time.deltaTime; }
    }

    public static float RealDT
    {
        get { return Time.unscaledDeltaTime; }
    }

	/// <summary>
	/// Also pauses or resumes all MasterAudio sound. The new speed reaches Time.timeScale only at
	/// the next Update.
	/// </summary>
	public static void SetPaused(bool on)
	{
		if (on)
		{
			game_speed = 0f;
			MasterAudio.PauseEverything();
		}
		else
		{
			game_speed = 1f;
			MasterAudio.UnpauseEverything();
		}
	}
	
	public static void SetGameSpeed(float gs)
	{
		game_speed = gs;
	}

    public static bool paused
    {
        // The exact comparison works because pausing stores a literal 0; the gslist entry 0 chosen
        // with P or O also counts as paused.
        get { return game_speed == 0.0f; }
    }

    /// <summary>
    /// Replaces the built-in hint keys with every Hint string in the JSON array. The defaults are
    /// cleared only when the first valid entry is found, so a file with no Hint entries keeps them.
    /// A missing or unparsable file is logged, and any hints added before the error stay.
    /// </summary>
    void LoadPauseHints()
    {
        const string fileName = "Config/PauseHints";
        try
        {
            TextAsset data = Resources.Load<TextAsset>(fileName);
            var root = JsonMapper.ToObject<JsonData[]>(data.text);
            bool cleared = false;
            for (int i = 0, icnt = root.Length; i < icnt; i++)
            {
                var item = root[i];
                var hint = string.Empty;
                if (WRUtil.TryGetString(item, "Hint", ref hint))
                {
                    if (!cleared)
                    {
                        pausehinttexts.Clear();
                        cleared = true;
                    }
                    pausehinttexts.Add(hint);
                }
            }
        }
        catch
        {
            Debug.LogErrorFormat("Cannot parse {0}!", fileName);
        }
    }

    /// <summary>
    /// Shows the button once any tutorial has been queued or played, and the counter only while
    /// some are pending. With increaseAnim false the count text updates at once; with true, a
    /// new-info icon animates first and the count changes when it lands.
    /// </summary>
    void setTutorialButton(bool increaseAnim, Action doneCB = null)
    {
        if (!infoCounter || !infoButton)
            return;

        bool show_pending = pending_tutorials.Count > 0;

        infoCounter.SetActive(show_pending);
        infoButton.gameObject.SetActive(pending_tutorials.Count + played_tutorials.Count > 0);

        if(!increaseAnim)
            infoCounter.GetComponentInChildren<Text>().text = pending_tutorials.Count.ToString();
        else if(show_pending)
        {
            GameObject newInfo = Instantiate(newInfoPrefab);
            // The animation counts as an open dialog until remove_dialog runs at its end, so
            // _isDialogActive stays true while the icon is moving.
            add_dialog();
            newInfo.transform.SetParent(resourcesCanvasGO.transform, false);
            newInfo.transform.localScale = Vector3.zero;
            // First stage: the icon grows from zero to full size over 1 second with an elastic
            // ease.
            this.animateT(1, t =>
            {
                newInfo.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutElastic, Vector3.zero, Vector3.one, t);
            }, ()=>
            {
                Vector3 fromPos = newInfo.transform.position;
                Vector3 toPos = infoButton.transform.position;
                // Second stage, after a 0.3 s delay: over 1 second the icon flies to the info
                // button, x easing in cubically while y and z overshoot, and it shrinks to a tenth
                // of its size.
                this.animateTDelayed(1, .3f, t =>
                {
                    Vector3 newPos = newInfo.transform.position;
                    newPos.x = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInCubic, fromPos.x, toPos.x, t);
                    newPos.y = EasingFunction.EaseFloat(EasingFunction.Ease.EaseOutBack, fromPos.y, toPos.y, t);
                    newPos.z = EasingFunction.EaseFloat(EasingFunction.Ease.EaseOutBack, fromPos.z, toPos.z, t);
                    newInfo.transform.position = newPos;
                    newInfo.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseInOutSine, Vector3.one, Vector3.one * 0.1f, t);
                }, () =>
                {
                    Destroy(newInfo);
                    remove_dialog();
                    infoCounter.GetComponentInChildren<Text>().text = pending_tutorials.Count.ToString();
                    // Switching the particle object off and on enables it again, so its effect
                    // plays from the start.
                    newInfoParticleSystem.SetActive(false);
                    newInfoParticleSystem.SetActive(true);
                    this.animateT(0.5f, t =>
                    {
                        // The button bounces from double size back to normal.
                        infoButton.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutElastic, Vector3.one * 2, Vector3.one, t);
                    });
                    if (doneCB != null)
                        doneCB();
                });
            });

        }
    }

    void Awake()
    {
        // there is no instance yet
        if (instance == null)
        {
            // this is the first instance
            instance = this;
        }
        else
        {
            // A later copy destroys itself and returns before any loading, so the first instance's
            // state is left as it was.
            Destroy(gameObject);
            return;
        }

        // The tutorial lists must be loaded before setTutorialButton so the button shows the saved
        // state.
        LoadSave.load_worldmap_tutorial_info();
        setTutorialButton(false);

		Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (!Tapjoy.IsConnected)
            Tapjoy.Connect();

        MinigameDataPreLoader.preload_minigame_data();

        LoadPauseHints();
    }

    void Start()
    {
		MasterAudio.StartPlaylist("Map playlist");
	}

    /// <summary>
    /// Hides the start dialog while the previous cutscene replays, and counts it as a dialog.
    /// Update watches replaycutscene, and once it is inactive in the hierarchy it shows the dialog
    /// again and releases the count.
    /// </summary>
    public void start_replay(MinigameStartDialog msd)
    {
        _msd = msd;
        replaycutscene = msd.launcher.PrevMinigameCutscene;
        replaycutscene.SetActive(true);
        replaycutscene.GetComponent<Cutscene>().start(msd.launcher.chapter, msd.launcher.index, true);
        _msd.gameObject.SetActive(false);
        add_dialog();
    }

	public void pauseScreenTapped()
	{
		if (pauseScreen)
		{
			pauseScreen.SetActive(false);

            // Stays paused while a tutorial is running.
            if (!tutorial_running)
                SetPaused(false);
		}
	}

    void OnApplicationQuit()
    {
        if(TrackingController.instance)
            TrackingController.instance.session_ended();
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        // Nothing here runs until the PlayerPrefs flag CutsceneAlredyPlayed is non-zero, so no
        // session events are sent before that.
        if (PlayerPrefs.GetInt("CutsceneAlredyPlayed", 0) == 0)
            return;

        if (!pauseStatus)
            TrackingController.instance.session_open();
        else
            TrackingController.instance.session_suspended();

		// Resuming never unpauses by itself: the player has to tap the pause screen. Going to the
		// background while already paused shows nothing new.
		if (paused || !pauseStatus)
			return;

		if (pauseScreen)
		{
			pauseScreen.SetActive(true);

			SetPaused(true);
		}

        
    }
    
    void Update()
    {
        // Saves whenever the whole-minute count changes: 119.9 s is minute 1 and 120.0 s is minute
        // 2, so SavePlayTime runs once for each minute crossed.
        float old_play_time = play_time;
        play_time += RealDT;
        act_session_playtime += RealDT;
        int before_min = (int)old_play_time;
        before_min /= 60;
        int now_min = (int)play_time;
        now_min /= 60;
        if (before_min != now_min)
            LoadSave.SavePlayTime();

        if (Input.GetKeyDown(KeyCode.P))
        {
            // Steps up through gslist, wrapping from 16 back to 0, which pauses.
            gsindex++;
            gsindex %= gslist.Length;
            game_speed = gslist[gsindex];
        }

        if (Input.GetKeyDown(KeyCode.O))
        {
            // Adding Length-1 before the modulus steps back one without going negative: index 0 of
            // 7 becomes 6, speed 16.
            gsindex += gslist.Length - 1;
            gsindex %= gslist.Length;
            game_speed = gslist[gsindex];
        }

        // Applied every frame, so a change made through any static setter takes effect here.
        Time.timeScale = game_speed;

        // Ends a start_replay once its cutscene object is no longer active.
        if (_msd != null && !replaycutscene.activeInHierarchy)
        {
            replaycutscene = null;
            _msd.gameObject.SetActive(true);
            _msd = null;
            remove_dialog();
        }

        // Debug-build keys that open dialogs or run the mission-finished flow with fixed sample
        // values.
        if (Debug.isDebugBuild)
        {
            if (Input.GetKeyUp("e"))
            {
                var items = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>>();
                var resultScore = new ResourceBundle(items);
                resultScore.maxScore = 11000;
                resultScore.ranks = new int[] { 5000, 7500, 10000 };

                items.Add(new System.Collections.Generic.KeyValuePair<string, int>("Base Score", 100));
                items.Add(new System.Collections.Generic.KeyValuePair<string, int>("Bonus Score", 9000));
                resultScore.pillarScores[WRResource.Type.Planet] = 5;
                resultScore.pillarScores[WRResource.Type.Manpower] = 5;
                resultScore.pillarScores[WRResource.Type.Assets] = 5;
                resultScore.pillarScores[WRResource.Type.SuperPower] = 5;
                instance.missionFinished(resultScore);
            }
            else if (Input.GetKeyUp("l"))
            {
                LevelupDialog levelupDialog = Instantiate<LevelupDialog>(LevelupSystem.instance.levelUpDialog);
                levelupDialog.gameObject.SetActive(true);
                LevelupDialogDesc desc = new LevelupDialogDesc(5);
                levelupDialog.init(desc);
            }
            else if (Input.GetKeyUp("r"))
            {
                GameObject rateUsDlg = Instantiate(rateUsDialogPrefab);
                rateUsDlg.gameObject.SetActive(true);
            }
            else if (Input.GetKeyUp("f"))
            {
                offerFacebook();
            }
            else if (Input.GetKeyUp("i"))
            {
                setTutorialButton(true);
            }
        }
    }

    public bool freeIap = false;
    public bool debugIapNoConnection = false;

    /// <summary>
    /// Returns "base/node" when MasterAudio has that group, otherwise "base/Common" without
    /// checking it; for example, a missing Resource/Planet becomes Resource/Common.
    /// </summary>
    string soundExists(string keyBase, string keyNode)
    {
        string key = string.Format("{0}/{1}", keyBase, keyNode);
        if (!MasterAudio.SoundGroupExists(key))
        {
            key = string.Format("{0}/Common", keyBase);
        }

        return key;
    }

    public void playResourceStartSound(WRResource.Type resourceType)
    {
        if (resourceType == WRResource.Type.INVALID)
            return;

        MasterAudio.PlaySoundAndForget(soundExists("Resource", resourceType.ToString()));
    }

    public void playWindowOpenSound()
    {
        MasterAudio.PlaySoundAndForget(soundExists( "GUI", "Window Open"));
    }

    public void playWindowCloseSound()
    {
        MasterAudio.PlaySoundAndForget(soundExists("GUI", "Window Close"));
    }

    public void playGuiButtonClickSound()
    {
        MasterAudio.PlaySoundAndForget(soundExists("GUI", "Button Click"));
    }

    static MinigameTest _minigame_generator;

    public string MinigameSceneName { set { _minigameSceneName = value; } }

    public static MinigameTest minigame_generator
    {
        get { return _minigame_generator; }
        set { _minigame_generator = value; }
    }

    /// <summary>
    /// Callers must pair add_dialog with remove_dialog, because nothing stops the count from going
    /// below zero.
    /// </summary>
    int active_dialog_count = 0;

    public bool _isDialogActive { get { return active_dialog_count > 0; } }

    public void add_dialog() { active_dialog_count++; }
    public void remove_dialog() { active_dialog_count--; }

    /// <summary>
    /// Stores the minigame and situation in statics that missionFinishedCR reads later for the
    /// walker, the did-you-know term and SetRank.
    /// </summary>
    public void setGenerator(MinigameTest generator, string situation_id)
    {
		minigame_situation_id = situation_id;
		minigame_generator = generator;
    }

    /// <summary>
    /// Must run as a coroutine. It spends lifeprice lives first and records the level name so
    /// missionFinishedCR can unload it. Then it waits one fixed update before looking for MINIGAME;
    /// if that object is missing, the map objects stay shown.
    /// </summary>
    public IEnumerator startMission(string levelName, int lifeprice)
    {
        LifeSystem.instance.use_life(lifeprice);
        MinigameSceneName = levelName;
        SceneManager.LoadScene(levelName, LoadSceneMode.Additive);
        yield return new WaitForFixedUpdate();
        GameObject miniGame = GameObject.Find("MINIGAME");
        if (miniGame == null)
        {
            yield break;
        }
        // The level name is compared without case, so any spelling of triviagame keeps the map
        // objects visible.
        if (levelName.ToLower() != "triviagame")
        {
            foreach(var go in _gameObjectsToHideDuringMinigame)
            {
                if (go)
                    go.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Zooming in and zooming out differ only in whether offset is added to the walker position.
    /// With instant set, positions are set directly; otherwise targets are set for MapPanner and
    /// WorldMapCamera to move toward.
    /// </summary>
    public void zoomInOutChapterWalker(bool In, ChapterWalker walker, Vector3 offset = new Vector3(), bool instant = false)
    {
        if (In)
        {
            if (!instant)
            {
                MapPanner.instance.SetTargetPosition(walker.transform.position + offset, 0);
                WorldMapCamera.instance.set_target_position(walker.transform.position + offset, 1);
            }
            else
            {
                MapPanner.instance.SetPosition(walker.transform.position + offset, 0);
                WorldMapCamera.instance.set_position(walker.transform.position + offset, 1);
            }
        }
        else
        {
            if (!instant)
            {
                MapPanner.instance.SetTargetPosition(walker.transform.position, 0);
                WorldMapCamera.instance.set_target_position(walker.transform.position, 1);
            }
            else
            {
                MapPanner.instance.SetPosition(walker.transform.position, 0);
                WorldMapCamera.instance.set_position(walker.transform.position, 1);
            }
        }
    }

    public void missionFinished(ResourceBundle resultScore)
    {
        StartCoroutine(missionFinishedCR(resultScore));
    }

    IEnumerator missionFinishedCR(ResourceBundle resultScore)
    {
        // Waits for the end of the frame, then unloads the scene named by startMission, frees
        // unused assets, restarts the map playlist and shows the hidden objects again.
        yield return new WaitForEndOfFrame();

        // Destroy the previous scene (the minigame):
        SceneManager.UnloadScene(this._minigameSceneName);

        Resources.UnloadUnusedAssets();
        MasterAudio.ChangePlaylistByName("Map playlist");

        // enable hidden objects
        foreach (var go in _gameObjectsToHideDuringMinigame)
        {
            if (go)
                go.SetActive(true);
        }

        // Evaluate score with EvalDialog:
        var resourceCanvas = resourcesCanvasGO.GetComponent<Canvas>();

        if (minigame_generator && minigame_generator.chapter)
        {
            // Moves the camera at once to the chapter walker, shifted by (3, 0, 0.8).
            zoomInOutChapterWalker(true, minigame_generator.chapter.walker, new Vector3(3.0f, 0.0f, 0.8f), true);
        }

        EvalDialog evalDialog = Instantiate<EvalDialog>(evalDialogPrefab);

        EvalDialog.EvalDialogDescriptor descriptor = new EvalDialog.EvalDialogDescriptor(resultScore);

        // Viewport points of the four resource bars as seen by the canvas camera, in Planet,
        // Manpower, Assets, SuperPower order.
        descriptor.pillarViewportFlyDestinations = new Vector3[] {
                resourceCanvas.worldCamera.WorldToViewportPoint(planetBar.transform.position),
                resourceCanvas.worldCamera.WorldToViewportPoint(manpowerBar.transform.position),
                resourceCanvas.worldCamera.WorldToViewportPoint(assetsBar.transform.position),
                resourceCanvas.worldCamera.WorldToViewportPoint(superPowerBar.transform.position)
            };

        // Passes the first dynamic term, or null when there is no generator, no data or no terms.
        if (minigame_generator != null && minigame_generator.gameData != null && minigame_generator.gameData.dyn_terms.Count > 0)
        {
            evalDialog.setDidYouKnowTerm(minigame_generator.gameData.dyn_terms[0]);
        }
        else
        {
            evalDialog.setDidYouKnowTerm(null);
        }

        // Resources are credited and the rank is set only when the dialog finishes, and after that
        // the camera returns to the walker.
        evalDialog.onFinishDelegates += (rank) =>
        {
            resultScore.appendToResourceManager();

            if (minigame_generator)
            {
                minigame_generator.SetRank(rank, resultScore);
                if (minigame_generator.chapter)
                    zoomInOutChapterWalker(false, minigame_generator.chapter.walker);
            }
        };
        // Init runs after the callback is attached.
        evalDialog.Init(descriptor);
    }

    /// <summary>
    /// Builds a Resources path from the base folder, the size name as a subfolder unless it is
    /// INVALID, and the actor name; for example, actor a_b_c with INVALID size loads
    /// Textures/Actors/a_b_c. Resources.Load returns null when nothing is at that path.
    /// </summary>
    public static Sprite getActorSprite(string actorName, eActorSpriteSize size)
    {
        string spriteStr = _actorSpritesPath;
        if (size != eActorSpriteSize.INVALID)
        {
            spriteStr += size.ToString()+"/";
        }
        return Resources.Load<Sprite>(spriteStr + "" + actorName);
    }

    public static Sprite getActorSprite(string race, string gender, string age, eActorSpriteSize size)
    {
        // Joins race, gender and age with underscores to form the actor name.
        return getActorSprite(race + "_" + gender + "_" + age, size);
    }
}

/*
 * Represents one minigame tile on a chapter map and drives its life cycle from tap to result.
 * While enabled, the tile is listed in the static minigame_list. A tap opens a
 * MinigameStartDialog, or plays the chapter's unlock cutscene or an angry walker animation
 * instead. start_minigame loads the scene for the tile's type, with a life price chosen by rank.
 * The result comes back through SetRank, which updates play statistics and raises the stored rank
 * only upward. A rising rank unlocks the tiles in next_minigames, and unlocking switches on the
 * HUD parts picked by the start_* flags and swaps the stone texture. After a first success, at
 * most one follow-up dialog is shown, and after_set_rank waits for it to finish.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class MinigameTest : MonoBehaviour
{
    public enum Type
    {
        Aid,
        Aidb,
        Recycle,
        Recycleb,
        Calendar,
        Rescue,
        Shopping,
        Trivia
    };

    /// <summary>
    /// Textures loaded by set_stone_texture. The plain one is for a rank-0 regular tile and the
    /// _completed one for a ranked regular tile. The _grind one is for a rank-0
    /// RandomMinigameLauncher.
    /// </summary>
    private const string tokenunlockedstr = "MAP/New_objects/token_unlocked";
    private const string tokenunlockedstr_completed = "MAP/New_objects/token_unlocked_green";
    private const string tokenunlockedstr_grind="MAP/New_objects/token_unlocked_red";

    public GameObject eval_dialog_prefab;

    public bool first_of_its_type = false;

    public bool nelegyenpillar = false;
    public bool start_sdg = false;
    public bool start_resource_collect = false;
    public bool start_level_display = false;
    public bool start_pillar_display = false;
    public bool start_superpower_display = false;
    public bool facebook_offer_screen = false;
    public bool recruit_window = false;
    public bool rate_us_screen = false;
    public bool shop_screen = false;
    public bool kimarad = false;

    /// <summary>
    /// play_count rises on every SetRank call, while tryharder rises only on results of rank 0.
    /// </summary>
    protected int play_count = 0;
    int tryharder = 0;
    public int PlayCount{ get { return play_count; } set { play_count = value; } }
    public int TryHarder { get { return tryharder; } set { tryharder = value; } }

    //---------------------------------------------------
    //iteminfo
    public Type type;

    /// <summary>
    /// Maps type to the scene loaded by start_minigame. Any value outside the listed cases falls
    /// back to the rescue scene.
    /// </summary>
    private string scene_name
    {
        get
        {
            switch (type)
            {
                case Type.Aid: return "aiddistributionminigame";
                case Type.Aidb: return "aid_b_minigame";
                case Type.Recycle: return "recycle_minigame";
                case Type.Recycleb: return "recycle_b2_minigame";
                case Type.Calendar: return "calendargame_b";
                case Type.Rescue: return "rescuegame";
                case Type.Shopping: return "shoppingcartgame";
                case Type.Trivia: return "triviagame";
                default: return "rescuegame";
            }
        }
    }

    public GameObject CutsceneOnLeave;

    public Chapter chapter;

    //---------------------------------------------------
    //material
    public GameObject tokenStone;

    //---------------------------------------------------
    public StoryActor story_actor;

    //---------------------------------------------------
    //Path
    public List<GameObject> visual_path_to_next = new List<GameObject>();

    public List<Spline> spline_to_next;

    //---------------------------------------------------
    //Path
    public List<MinigameTest> next_minigames = new List<MinigameTest>();

    //---------------------------------------------------
    //legelso minigame lesz az index 0
    private int _index = -1;
    public int index
    {
        get { return _index; }
        set { _index = value; }
    }

    //---------------------------------------------------
    //a minigameok
    public static List<MinigameTest> minigame_list = new List<MinigameTest>();

    //---------------------------------------------------
    //locked
    public bool locked = true;

    //---------------------------------------------------
    //idle text
    public string idle_text = "MIERT HAGYTAL EL?";

    //---------------------------------------------------
    //star
    public Slider star;
    /// <summary>
    /// Filled in Start from the child named Character_Rotator, and stays null if there is no such
    /// child. It is exposed read-only through dd.
    /// </summary>
    Transform dialog_direction;
    public Transform dd { get { return dialog_direction; } }

    //---------------------------------------------------
    //ennyit fizet superpowerert
    public int superpower_price = 1;

    //---------------------------------------------------
    //ezzel a csempével kell játszani miyennel volt előtte
    GameObject prev_minigame_cutscene = null;
    /// <summary>
    /// MinigameStartDialog hides its cutscene button while this is null, and starts a replay when
    /// it is set.
    /// </summary>
    public GameObject PrevMinigameCutscene { get{ return prev_minigame_cutscene; } set{ prev_minigame_cutscene = value; }}

    /// <summary>
    /// Together with type, this selects the game data from MinigameDataPreLoader, and it is also
    /// passed to setGenerator.
    /// </summary>
    public string situationID = "s1";

    public game_data gameData;

    //---------------------------------------------------

    public MinigameTest()
    {
    }

    /// <summary>
    /// Polls every 0.01 s until both the ResourceManager and GameEngine singletons exist, then
    /// shows the three pillar bars and the GUI background. StartSuperpowerGUI and
    /// StartResourcePickup below poll the same way. Invoke finds the method by its name string, so
    /// renaming any of them silently stops the retry.
    /// </summary>
    public void StartBars()
    {
        //Wait for resource manager...
        if (ResourceManager.instance && GameEngine.instance)
        {
            ResourceManager.instance.PlanetBar.SetActive (true);
			ResourceManager.instance.ManpowerBar.SetActive (true);
			ResourceManager.instance.AssetsBar.SetActive (true);
			GameEngine.instance.guiBackground.SetActive (true);
        }
        else
        {
            Invoke("StartBars", 0.01f);
        }
    }

	public void StartSuperpowerGUI()
	{
		//Wait for resource manager...
		if (ResourceManager.instance)
			ResourceManager.instance.SuperPowerGUI.SetActive (true);
		else
			Invoke("StartSuperpowerGUI", 0.01f);
	}

	public void StartResourcePickup()
	{
		//Wait for pickup manager...
		if(PickupIconManager.instance)
			PickupIconManager.instance.ResourceStarted=true;
		else
			Invoke("StartResourcePickup", 0.01f);

	}

    /// <summary>
    /// Does nothing while the tile is locked. It works on a fresh copy of the current material
    /// before changing the main texture.
    /// </summary>
    public void set_stone_texture()
    {
        if (locked)
            return;

        if (tokenStone != null)
        {
            Renderer rend = tokenStone.GetComponent<Renderer>();

            if (rend != null)
            {
                if (rend.material != null)
                {
                    rend.material = Instantiate(rend.material);
                    // At rank 0 the texture depends on whether this is a RandomMinigameLauncher.
                    // Once ranked, only regular tiles switch to the completed texture, and a
                    // RandomMinigameLauncher keeps whatever texture it has.
                    if (rank == 0)
                    {
                        if (this is RandomMinigameLauncher)
                            rend.material.mainTexture = Resources.Load<Texture2D>(tokenunlockedstr_grind);
                        else
                            rend.material.mainTexture = Resources.Load<Texture2D>(tokenunlockedstr);
                    }
                    else
                    {
                        if (!(this is RandomMinigameLauncher))
                            rend.material.mainTexture = Resources.Load<Texture2D>(tokenunlockedstr_completed);
                    }
                }
                else
                {
                    // Debug.Break pauses the editor when the renderer or its material is missing.
                    // A missing tokenStone is tolerated only on the SDG trivia tile.
                    Debug.Break();
                }
            }
            else
            {
                Debug.Break();
            }
        }
        else if (this != GameEngine.instance.SDG_TriviaGame)
        {
            Debug.Break();
        }
    }

    /// <summary>
    /// Acts only on the locked-to-unlocked transition, so repeated calls do nothing. locked must be
    /// cleared before set_stone_texture, because that method returns early while the tile is
    /// locked.
    /// </summary>
    public void unlock()
    {
        if (locked)
        {
            locked = false;

            if (start_sdg)
            {
                SDGManager.instance.startSDG();
            }
            if (start_resource_collect)
            {
				StartResourcePickup();
            }
            if (start_level_display)
            {
                GameEngine.instance.levelGlobe.SetActive(true);
            }
            if (start_pillar_display)
            {
                StartBars();
            }
            if (start_superpower_display)
            {
                StartSuperpowerGUI();
            }

            set_stone_texture();
        }
    }

    /// <summary>
    /// Subscribes to the tap gesture and joins minigame_list. OnDisable undoes both, so the static
    /// list holds only enabled tiles.
    /// </summary>
    void OnEnable()
    {
        if (GetComponent<TouchScript.Gestures.TapGesture>() != null)
        {
            GetComponent<TouchScript.Gestures.TapGesture>().Tapped += OnTapped;
        }
        minigame_list.Add(this);
    }

    void OnDisable()
    {
        if (GetComponent<TouchScript.Gestures.TapGesture>() != null)
        {
            GetComponent<TouchScript.Gestures.TapGesture>().Tapped -= OnTapped;
        }
        minigame_list.Remove(this);
    }

    /// <summary>
    /// The generator is registered before any check. A locked tile in a chapter only plays the
    /// angry animation, and only when the walker is idle. A chapter whose unlock cutscene has not
    /// played yet starts that cutscene and shows no dialog. A tile without a chapter skips the lock
    /// check and goes straight to the start dialog.
    /// </summary>
    public void StartGame()
    {
        GameEngine.instance.setGenerator(this, situationID);

        if (chapter && locked)
        {
            if (chapter.walker.CurrentState == ChapterWalker.State.idle)
                chapter.walker.MC.start_anim(character_anim.angry, 0.2f, character_anim.idle1);

            return;
        }

        if (chapter)
        {
            if (!chapter.unlock_cutscene_played)
            {
                chapter.start_unlock_cutscene();
                return;
            }
            else
            {
                chapter.minigame_tapped(this);
            }
            
        }

        MinigameStartDialog startDialog = Instantiate(GameEngine.instance.startDialogPrefab);
        startDialog.init(this);
        startDialog.gameObject.SetActive(true);
    }

    public void OnTapped(object sender, System.EventArgs e)
    {

        // Taps are ignored over GUI, while paused, or while another dialog is active.
        if (InputHelper.isOverGui() || GameEngine.paused || GameEngine.instance._isDialogActive)
        {
            return;
        }
        StartGame();
    }

    /// <summary>
    /// The life price depends on rank. For example, rank 0 charges life_price_first_play, and any
    /// other rank charges life_price_second_play. The mission coroutine runs on this MonoBehaviour,
    /// so deactivating or destroying the tile's GameObject stops it.
    /// </summary>
    public void start_minigame()
    {
        GameEngine.instance.setGenerator(this, situationID);

        gameData = MinigameDataPreLoader.get_game_data(type, situationID);
        int life_price = rank == 0 ? gameData.life_price_first_play : gameData.life_price_second_play;
        StartCoroutine(
            GameEngine.instance.startMission(scene_name, life_price)
        );
    }

    /// <summary>
    /// Skips play and builds a fixed result: a base score of 400 out of a maximum of 400, with rank
    /// thresholds 100/200/300. Each pillar gets chapter.superpower_reward. The result goes through
    /// missionFinished as if the mission had been played. This needs a chapter, which is read
    /// without a check.
    /// </summary>
    public void solve_with_superpower()
    {
        GameEngine.minigame_generator = this;

        gameData = MinigameDataPreLoader.get_game_data(type, situationID);

        var explanation = new List<KeyValuePair<string, int>>();
        explanation.Add(new KeyValuePair<string, int>("Base Score", 400));
        ResourceBundle score = new ResourceBundle(explanation);

        score.maxScore = 400;
        score.ranks = new[] { 100, 200, 300 };
        score.pillarScores[WRResource.Type.Planet] = chapter.superpower_reward;
        score.pillarScores[WRResource.Type.Manpower] = chapter.superpower_reward;
        score.pillarScores[WRResource.Type.Assets] = chapter.superpower_reward;
        GameEngine.instance.missionFinished(score);

        TrackingController.instance.missionsolvedbysuperpower(this);
    }


    void Awake()
    {
        // When no chapter is set in the inspector, it is taken from the parent, so the tile must
        // then have a parent.
        if (chapter == null)
            chapter = transform.parent.GetComponent<Chapter>();
    }

    #region debug
    void OnDrawGizmos()
    {
        foreach (MinigameTest me in next_minigames)
        {
            Debug.DrawLine(transform.position, me.transform.position, Color.green);
        }
    }
    #endregion debug

    #region rank

    /// <summary>
    /// 0 means not completed. SetRank only raises it, with one exception: the SDG trivia tile is
    /// reset to 0.
    /// </summary>
    int rank = 0;
    public int Rank { get { return rank; } }

    /// <summary>
    /// Sets rank without statistics, unlocking or saving. The star is visible only for a nonzero
    /// rank; for example, r = 2 shows the star with value 2.
    /// </summary>
    public void set_initial_rank(int r)
    {
        rank = r;

        if (star)
        {
            star.gameObject.SetActive(!(r == 0));
            star.value = r;
        }

        set_stone_texture();
    }

    /// <summary>
    /// Runs either directly from SetRank or as the finish callback of a follow-up dialog. It
    /// notifies the chapter, reveals the path visuals and saves.
    /// </summary>
    public void after_set_rank()
    {
        if (chapter)
        {
            chapter.minigame_completed(this);
        }
        foreach (GameObject go in visual_path_to_next)
        {
            go.SetActive(true);
        }
        LoadSave.Save();
    }

    public virtual void SetRank(int r, ResourceBundle score)
    {
        play_count++;
        // Any successful trivia result counts as the top rank. For example, r = 1 becomes 3 before
        // any statistics or rank comparison.
        if (type == Type.Trivia && r > 0)
            r = 3;

        // SDG completion is reported on every successful play of that tile, not only the first
        // one.
        if (this == GameEngine.instance.SDG_TriviaGame && r >= 1)
        {
            SDGManager.instance.sdg_completed();
        }


        GameEngine.instance.MissionPlayed();
        // A failure increments tryharder and saves immediately. A success is counted through
        // MissionSucceeded instead.
        if (r == 0)
        {
            ++tryharder;
            LoadSave.Save();
        }
        else
        {
            GameEngine.instance.MissionSucceeded();
        }

        if (type == Type.Trivia)
        {
            GameEngine.instance.PlayedTriviaMission++;
            if (r > 0)
            {
                GameEngine.instance.SucceededTriviaMission++;
            }
        }
        else
        {
            GameEngine.instance.PlayedStoryMission++;
            if (r > 0)
            {
                GameEngine.instance.SucceededStoryMission++;
            }
        }


        TrackingController.instance.mission_completed(this, r, score);

        // Only an improvement changes state. For example, with rank 2, a result of 1 or 2 goes to
        // the else branch and only calls resource_changed.
        if (r > rank)
        {
            int old_rank = rank;
            this.rank = r;

            if (star)
            {
                star.gameObject.SetActive(true);
                star.value = r;
            }

            if (rank != 0)
            {
                foreach (MinigameTest mt in next_minigames)
                {
                    mt.unlock();
                }
            }

            if (old_rank == 0)
            {
                bool dialog_wait = false;

                // The SDG trivia tile drops back to rank 0. Every later success therefore enters
                // this first-success branch again, while the star keeps showing r.
                if (this == GameEngine.instance.SDG_TriviaGame)
                {
                    rank = 0;
                }
                else if (r > 0)
                {
                    set_stone_texture();

                    if (chapter.Finished)
                    {
                        //vege lett a fejezetnek
                        TrackingController.instance.chapter_finished(chapter);
                    }

                    // At most one dialog is chosen, checked in this order: offer, rate-us, shop,
                    // recruiter. PlayerPrefs flags skip the first two once they are done. If
                    // recruiterWindow returns null, nothing waits.
                    if (facebook_offer_screen && PlayerPrefs.GetInt("FacebookInvited", 0) == 0)
                    {
                        FacebookOfferingDialog fod = GameEngine.instance.offerFacebook();
                        fod.onFinishDelegates += after_set_rank;
                        dialog_wait = true;
                    }
                    else if (rate_us_screen && PlayerPrefs.GetInt("GameRated", 0) == 0)
                    {
                        RateUsDialog rud = GameEngine.instance.rateUs();
                        rud.onFinishDelegates += after_set_rank;
                        dialog_wait = true;
                    }
                    else if (shop_screen)
                    {
                        PurchaseDialog pd = GameEngine.instance.shop();
                        pd.onFinishDelegates += after_set_rank;
                        dialog_wait = true;
                    }
                    else if (recruit_window)
                    {
                        RecruiterWindow rw = GameEngine.instance.recruiterWindow();
                        if (rw!=null)
                        {
                            rw.onFinishDelegates += after_set_rank;
                            dialog_wait = true;
                        }
                    }
                }

                // When a dialog is pending, progress is saved now, and after_set_rank saves again
                // once the dialog finishes.
                if (!dialog_wait)
                {
                    after_set_rank();
                }
                else
                {
                    LoadSave.Save();
                }
            }
            else LoadSave.Save();
        }
        else
        {
            LoadSave.resource_changed();
        }
    }
    #endregion rank

    #region mono
    // Use this for initialization
    public virtual void Start()
    {
        // The icon prefab is picked by the enum's ordinal, so minigameObjectList must follow the
        // Type order; for example, Calendar (4) uses element 4. The list is read even for the SDG
        // tile.
        GameObject go = GameEngine.instance.minigameObjectList[(int)type];

        //if we are not in the sdg
        if (this != GameEngine.instance.SDG_TriviaGame)
        { 
            //spawnolunk a csempére az ikont.
            GameObject reference = Instantiate(go);
            // The icon is parented without keeping its world position, then gets the shared
            // offset, a world rotation of zero and a uniform scale.
            reference.transform.SetParent(this.transform,false);
            reference.transform.localPosition=GameEngine.instance.minigameObjectOffset;
            reference.transform.eulerAngles = new Vector3(0, 0, 0);
            var scale = GameEngine.instance.minigameObjectScale;
            reference.transform.localScale = new Vector3(scale,scale,scale);
        }


        //set dialog direction
        dialog_direction = transform.Find("Character_Rotator");

        // unlock only acts on locked tiles, so the tile is relocked first. This makes tiles placed
        // unlocked in the scene still enable their HUD flags and stone texture.
        if (!locked)
        {
            locked = true;
            unlock();
        }

        // Path visuals to the next tiles are visible only once this tile has a rank.
        foreach (GameObject pathObject in visual_path_to_next)
        {
            pathObject.SetActive(rank > 0);
        }
    }

    // Update is called once per frame
    public virtual void Update()
    {
    }
    #endregion mono
}

/*
 * Runs a rescue minigame as a chain of situations whose IDs come from a comma-separated list. Each
 * enable takes the next ID, finds its level data and builds the scene from it: lighting, setting,
 * event, layout, birds on splines and rotating enemies. Touch callbacks grab the hero whose head
 * is under the finger, LateUpdate highlights the nearest slot that would accept it and refreshes
 * the HUD, and lifting the finger drops the hero into the first accepting slot. Heroes draw their
 * character data from the first situation's list, which later situations overwrite with their own
 * texts and rewards. When a situation ends, finishGame either re-enables the object to load the
 * next one or turns the summed time and saved souls into a score bundle for GameEngine.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class RescueGame : Minigame
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened RescueGame.
    /// </summary>
    public static RescueGame instance = null;

    #region speech bubble
    float entrybubbletimer;
    SpeechBubble_v2 entryBubble;
    public SpeechBubble_v2 EntryBubble
    {
        get { return entryBubble; }
        // Setting a bubble starts a countdown of timeout plus fade-out time, for example 3 + 0.5 =
        // 3.5 seconds; Update decreases it and drops the reference when it reaches zero.
        set
        {
            entryBubble = value;
            entrybubbletimer = entryBubble.descriptor.timeout + entryBubble.descriptor.fade_out_time;
        }
    }
    float exit_timer;
    public float speechBubbleExitDelay = 0.5f;
    public float ExitBubbleDelay { get { return exit_timer; } }
    public SpeechBubble_v2 ExitBubble
    {
        // The assigned bubble is not stored; assigning one only restarts exit_timer at
        // speechBubbleExitDelay, which LateUpdate counts down and ExitBubbleDelay reports.
        set
        {
            exit_timer = speechBubbleExitDelay;
        }
    }
    #endregion speech bubble

    public GameObject rescuedText;
    public Text ennyiedikpaja;
    public GameObject rescuedPanel;
    public GameObject timerPanel;
    public Canvas IngameGUI;
    public override Canvas canvas { get { return IngameGUI; } }

    public RescueGameGlobalData global_data;
    [HideInInspector]
    public RescueGameLayoutData layout_data;    
    public float shadow_height = 10;
    public float shadow_scale = 1;  

    public RescueSavior savior_prefab;
    GameObject setting;
    GameObject eventobject;
    GameObject layoutobject;

    /// <summary>
    /// Searched by situation_id in loadeverything and OnEnable; the first match wins.
    /// </summary>
    public List<RescueGameLevelData> level_data_objects = new List<RescueGameLevelData>();
    RescueGameLevelData act_level_data;
    public RescueGameLevelData _act_level_data
    {
        get { return act_level_data; }
    }

    /// <summary>
    /// The level data of the first situation loaded; its character_data list is the queue that
    /// every situation deals heroes from.
    /// </summary>
    RescueGameLevelData first_level_data;
    int first_level_data_cc;

    /// <summary>
    /// Instances created by generate_birds and generate_rotating_enemies, kept so the next load can
    /// destroy them.
    /// </summary>
    List<GameObject> birdlist = new List<GameObject>();
    List<GameObject> rotlist = new List<GameObject>();

    public Animator canvasAnimator;
    public Text timeText;  

    public Text scoreText;
    public Text soulText;
    public Transform LostSouls;

    public Animator newSavedSoulFallIn;
    public Animator newLostSoulFallIn;
    public Animator TimeRunningOutAnimator;
    public float TimeRunningOutSeconds = 10f;

    public Color ScoreColorBad = new Color(0f,0f,0f,1f);
    public Color ScoreColorGood = new Color(1f, 1f, 1f, 1f);

    public CanvasGroup canvasGroup;
    [Range(0.0f,1.0f)]
	public float canvasAlphaWhenGrabbed = 0.1f;

    [HideInInspector]
    public int saved_soul_count;
    [HideInInspector]
    public int lost_soul_count;
    /// <summary>
    /// The length of the first situation's character list at load time; OnDisable trims the list
    /// back to this length, dropping entries added by put_character_back.
    /// </summary>
    int max_soul_count;

    public bool DEBUGFINISH;
    public int numRescuable;
    public int numRescued;
    public int numDead;
    public int soul_base_score = 100;
    public int time_base_score = 100;
    public float soul_bonus_multiplier = 1;
    public float time_bonus_multiplier = 1;
    /// <summary>
    /// Filled by load_setting from the layout hierarchy and sorted by name, so a bird's
    /// spline_index refers to a stable position.
    /// </summary>
    List<Spline> splines = new List<Spline>();

    List<RescueHeroSpawner> spawnerList = new List<RescueHeroSpawner>();
    public List<RescueHeroSpawner> SpawnerList { get { return spawnerList; } }

    float followRate = 1;
    public float FollowRate { get { return followRate; } set { followRate = value; } }
    public float followRateIncSpeed = 2;
    public float characterRadius = 0.3f;
    public float maxPullDistance = 2;

    public RescueHero heroPrefab;
    List<RescueHero> heroes = new List<RescueHero>();
    public void AddHero(RescueHero h) { heroes.Add(h); }
    public void RemoveHero(RescueHero h) { heroes.Remove(h); }
    /// <summary>
    /// Also true when the list is empty, which keeps Update from advancing gameTimer while no
    /// heroes exist.
    /// </summary>
    bool all_heroes_exited
    {
        get
        {           
            foreach (RescueHero h in heroes) { if (!h.exited) { return false; } }
            return true;
        }
    }
    /// <summary>
    /// Built once in Awake; situationindex counts how many entries have been consumed, so it is one
    /// ahead of the current entry.
    /// </summary>
    List<string> situationlist = new List<string>();
    public List<string> SituationList { get { return situationlist; } }
    int situationindex;
    public int SituationIndex { get { return situationindex; } }


    #region grab logic
    /// <summary>
    /// A value of -1 means no finger is tracked; only the finger that pressed first drives
    /// grabbing, dragging and releasing.
    /// </summary>
    private int fingerID = -1;
    public RescueSlot selected_slot;
    List<RescueSlot> slots = new List<RescueSlot>();
    Vector3 fingerPos = new Vector3(0, 0, 0);
    bool grabbed;

    GameObject level_light;
    public bool wasGrabbed 
    {
        get { return grabbed; }
    }
    #endregion grab logic


    public override void Awake()
    {
        base.Awake();
        instance = this;
        _playlistName = "Rescue playlist";
        // A value such as "A,B,C" yields three situations; Awake runs once, while OnEnable runs
        // for each situation.
        situationlist = new List<string>(situationID.Split(",".ToCharArray()));
        situationindex = 0;
    }

    public Color normal_color = new Color(1, 1, 1);
    public Color hi_color = new Color(0.5f, 1, 0.5f);

    /// <summary>
    /// Runs for the first situation and again each time finishGame toggles the object to advance,
    /// so per-situation state is reset here and input callbacks are subscribed again after
    /// OnDisable removed them.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        fingerID = -1;
        grabbed_hero = null;
        grabbed = false;
        InputManager.m_onFingerDragCB += onFingerDrag;
        InputManager.m_onFingerUpCB += onFingerUp;
        InputManager.m_onFingerDownCB += onFingerDown;

        // Expects situationindex to be below the list count; finishGame only re-enables while that
        // holds.
        situationID = situationlist[situationindex];
        situationindex++;
        finishgamecalled = false;
        act_character_data_index = 0;
        // After the increment, the second of three situations shows "2/3".
        ennyiedikpaja.text = situationindex.ToString() + "/" + situationlist.Count.ToString();

        // Loads the current level first, so the loop below can skip reloading act_level_data's
        // characters.
        loadeverything();

        // Later situations skip the start cutscene and keep the bar maxima already computed for
        // the first one.
        if (situationindex > 1)
        {
            if (start_cutscene)
            {
                start_cutscene.SetActive(false);
            }
        }
        else {
            // The bars are max valued with the sum of all situation's rewards
            bar_GUI.barmaxvalues[0] = 0;
            bar_GUI.barmaxvalues[1] = 0;
            bar_GUI.barmaxvalues[2] = 0;
            foreach (string s in situationlist)
            {
                foreach (RescueGameLevelData rd in level_data_objects)
                {
                    if (rd.situation_id == s)
                    {
                        if (rd != act_level_data) {
                            // The current level's characters were just loaded by loadeverything;
                            // the others are loaded here only to sum their rewards.
                            rd.loadCharacterData();
                        }
                        for (int i = 0; i < rd.character_data.Count; i++)
                        {
                            CharacterData cd = rd.character_data[i];
                            // The pillar value is used directly as a bar index, so it is expected
                            // to be 0, 1 or 2.
                            bar_GUI.barmaxvalues[(int)cd.pillar] += (cd.reward_amount);
                        }                        
                        break;
                    }
                }
            }
        }

        bar_GUI.set_bars();

        // Per-situation counts; finishGame adds saved_soul_count to a running total before they
        // reset.
        saved_soul_count = 0;
        lost_soul_count = 0;       
    }

    /// <summary>
    /// Lighting 0 picks a random prefab; any other value is a 1-based index clamped to the list, so
    /// with 3 prefabs a value of 5 uses index 2. Nothing happens when the list is empty.
    /// </summary>
    void set_light()
    {
        if (global_data.lighting_prefabs.Count > 0)
        {
            if (level_light) { Destroy(level_light); }
            int index = 0;
            if (act_level_data.lighting == 0)
            {
                index = Random.Range(0, global_data.lighting_prefabs.Count);
            }
            else {
                index = Mathf.Clamp((int)act_level_data.lighting - 1, 0, global_data.lighting_prefabs.Count - 1);
            }            
            level_light = GameObject.Instantiate(global_data.lighting_prefabs[index]);
            level_light.transform.SetParent(transform, true);
            level_light.transform.position = Vector3.zero;
            level_light.transform.eulerAngles = Vector3.zero;
            level_light.SetActive(true);
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Each situation can append returned characters to the shared list; trimming here restores
        // the length recorded at load.
        if (first_level_data.character_data.Count > max_soul_count) {
            
            first_level_data.character_data.RemoveRange(max_soul_count, first_level_data.character_data.Count - max_soul_count);
        }

        InputManager.m_onFingerDragCB -= onFingerDrag;
        InputManager.m_onFingerUpCB -= onFingerUp;
        InputManager.m_onFingerDownCB -= onFingerDown;

        if (level_light) { Destroy(level_light); }
    }

    void load_setting()
    {
        string settingNames = string.Empty;

        // Cleared first so each load rebuilds the map from the list instead of adding to entries
        // from earlier loads.
        global_data.region_data_map.Clear();
        foreach (RescueRegionData regionData in global_data.region_data_list) {
            global_data.region_data_map.Add(regionData.region_name, regionData);
        }
     
        settingNames = act_level_data.setting.ToUpper();        
        // For setting "forest" and layout_index 2 the path ends in "FOREST_SETTING_2".
        string settingPath = "Minigames/Rescuegame/Prefabs/" + settingNames + "_SETTING_" + act_level_data.layout_index.ToString();

        GameObject settingPrefab = Resources.Load<GameObject>(settingPath);

        // If the prefab is not found, any previously created setting stays in place.
        if (settingPrefab)
        {
            if (setting) { Destroy(setting); }
            setting = GameObject.Instantiate(settingPrefab);
            setting.transform.SetParent(transform, true);
            setting.transform.position = Vector3.zero;
            setting.transform.eulerAngles = Vector3.zero;
            setting.SetActive(true);
        }

        string eventName = string.Empty;
        // Expects at least one available event; the event sound plays even when its prefab cannot
        // be loaded.
        eventName = act_level_data.available_events[Random.Range(0, act_level_data.available_events.Count)];
        string eventPath = "Minigames/Rescuegame/Prefabs/EVENT_" + eventName;
        MasterAudio.PlaySoundAndForget("RescueGame/" + eventName);
        GameObject eventPrefab = Resources.Load<GameObject>(eventPath);

        if (eventPrefab)
        {
            if (eventobject) { Destroy(eventobject); }
            eventobject = GameObject.Instantiate(eventPrefab);
            eventobject.transform.SetParent(transform, true);
            eventobject.transform.position = Vector3.zero;
            eventobject.transform.eulerAngles = Vector3.zero;
            eventobject.SetActive(true);
        }


        string layoutName = string.Empty;
        layoutName = "GAME_LAYOUT_" + act_level_data.layout_index.ToString();
        string layoutPath = "Minigames/Rescuegame/Prefabs/" + layoutName;
        
        GameObject layoutPrefab = Resources.Load<GameObject>(layoutPath);


        if (layoutPrefab)
        {
            if (layoutobject) { DestroyImmediate(layoutobject); }
            layoutobject = GameObject.Instantiate(layoutPrefab);
            layoutobject.transform.SetParent(transform, true);
            layoutobject.SetActive(true);
            // Find all splines
            List<Transform> transforms = new List<Transform>();
            transforms.Add(layoutobject.transform);
            while (transforms.Count > 0)
            {
                Transform t = transforms[transforms.Count - 1];
                transforms.RemoveAt(transforms.Count - 1);
                Spline s = t.GetComponent<Spline>();
                if (s) { splines.Add(s); }
                foreach (Transform child in t) { transforms.Add(child); }
            }
        }


        // Sorting by name makes bird spline indices independent of hierarchy order; it runs even
        // when no layout prefab was found.
        splines.Sort(SplineCompare);        
    }

    int SplineCompare(Spline s1, Spline s2)
    {
        return s1.name.CompareTo(s2.name);
    }  

    /// <summary>
    /// Replaces the previous rotating enemies; a missing prefab falls back to the Rescue_Bird
    /// resource. position_index is zero-based into layout_data.rotating_enemy_positions, and start
    /// angle and speed go to the first Rotator found in the children.
    /// </summary>
    void generate_rotating_enemies()
    {
        foreach (GameObject o in rotlist) { Destroy(o); }
        rotlist.Clear();
        foreach (RescueRotatingEnemyData rotatingEnemyData in act_level_data.rotating_enemy_data) {
            // Yes, this is a persistent prefab!
            GameObject prefab = rotatingEnemyData.prefab;         
            if (!prefab)
            {
                prefab = Resources.Load<GameObject>("Minigames/Rescuegame/Prefabs/" + "Rescue_Bird");
            }
            GameObject newRotatingEnemy = GameObject.Instantiate(prefab);
            rotlist.Add(newRotatingEnemy);
            newRotatingEnemy.transform.SetParent(transform, true);
            newRotatingEnemy.transform.position = layout_data.rotating_enemy_positions[rotatingEnemyData.position_index].transform.position;
            newRotatingEnemy.transform.rotation = layout_data.rotating_enemy_positions[rotatingEnemyData.position_index].transform.rotation;
            Rotator rotationalObject = newRotatingEnemy.GetComponentInChildren<Rotator>();

            if(rotationalObject != null)
            {
                rotationalObject.start_angle = rotatingEnemyData.start_angle;
                rotationalObject.rotation_speed = rotatingEnemyData.rotation_speed;
            }
        }
    }


    /// <summary>
    /// Replaces the previous birds and puts each one on a spline. spline_index is 1-based and
    /// clamped: 0 or 1 select the first spline, and 9 with four splines selects the last. This
    /// relies on load_setting having filled splines.
    /// </summary>
    void generate_birds() {
        foreach (GameObject o in birdlist) { Destroy(o); }
        birdlist.Clear();
        foreach (RescueBirdData bird_data in act_level_data.bird_data) {
            // Yes, this is a persistent prefab!
            GameObject prefab = bird_data.prefab;         
            if (!prefab)
            {
                prefab = Resources.Load<GameObject>("Minigames/Rescuegame/Prefabs/Rescue_Bird");
            }
            GameObject bird = GameObject.Instantiate(prefab);
            birdlist.Add(bird);
            bird.transform.SetParent(transform, true);
            bird.transform.position = Vector3.zero;
            bird.transform.eulerAngles = Vector3.zero;
            SplineMover mover = bird.GetComponent<SplineMover>();
            if (mover)
            {
                mover.speed = bird_data.speed;
                mover.timeOffset = bird_data.time_offset;
                mover.spline = splines[Mathf.Clamp(bird_data.spline_index-1, 0, splines.Count - 1)];
                mover.restartperiod = bird_data.restart_period;
            }
        }
    }

    /// <summary>
    /// Per-situation reset and scene build; gameTimer is set far below zero so GameStarted stays
    /// false until StartGame sets it to 0.
    /// </summary>
    void loadeverything()
    {
        splines.Clear();
        spawnerList.Clear();
        heroes.Clear();
        init_idle_sound();
        gameTimer = -100000;
        if (situationID != string.Empty)
        {
            // Get level from situationID
            foreach (RescueGameLevelData levelData in level_data_objects)
            {
                if (levelData.situation_id == situationID)
                {
                    act_level_data = levelData;
                    break;
                }
            }
        }
        else {
            // No settings set, just assign a random setting
            act_level_data = level_data_objects[Random.Range(0, level_data_objects.Count)];
        }
        // The first load records the queue owner. Later loads copy texts, bubble angles, pillar
        // and reward onto the first list's entries, up to the shorter length, so heroes drawn from
        // that list carry the current situation's content.
        if (!first_level_data)
        {
            first_level_data = act_level_data;
        }
        else {
            for (int i = 0; i < Mathf.Min(first_level_data.character_data.Count, act_level_data.character_data.Count); i++)
            {
                first_level_data.character_data[i].entry_text = act_level_data.character_data[i].entry_text;
                first_level_data.character_data[i].exit_text = act_level_data.character_data[i].exit_text;
                first_level_data.character_data[i].entry_speech_bubble_angle = act_level_data.character_data[i].entry_speech_bubble_angle;
                first_level_data.character_data[i].exit_speech_bubble_angle = act_level_data.character_data[i].exit_speech_bubble_angle;
                first_level_data.character_data[i].pillar = act_level_data.character_data[i].pillar;
                first_level_data.character_data[i].reward_amount = act_level_data.character_data[i].reward_amount;
            }
        }


      
        // Order matters: load_setting fills splines that generate_birds indexes, and the rotating
        // enemies use layout_data positions.
        set_light();
        load_setting();
        generate_birds();
        generate_rotating_enemies();

        if (layout_data.exitTextObject) {
            layout_data.exitTextObject.text = act_level_data.exit_text;
        }

        act_level_data.loadCharacterData();
        // Measured on the shared first list, which is the list heroes are dealt from.
        max_soul_count = first_level_data.character_data.Count;
       
    }

    /// <summary>
    /// Start runs once, so it configures the cutscene from the first situation only. A chapter or
    /// dialog index of -1 removes the dialog's parent object; otherwise the indices and talker are
    /// copied onto it.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if (_start_cutscene_dialog)
        {
            if (act_level_data.start_cutscene_chapter_index == -1 || act_level_data.start_cutscene_dialog_index == -1)
            {
                DestroyImmediate(_start_cutscene_dialog.transform.parent.gameObject);
            }
            else
            {
                _start_cutscene_dialog.chapter_index = act_level_data.start_cutscene_chapter_index;
                _start_cutscene_dialog.dialog_index = act_level_data.start_cutscene_dialog_index;
                _start_cutscene_dialog.transform.GetChild(0).GetComponent<QueueActor>().actor_name = act_level_data.cutscene_talker;
            }
        }
    }

    /// <summary>
    /// Setting gameTimer to 0 makes GameStarted true; Update then advances it. The hide trigger is
    /// reset before the show trigger is set so both are not pending at once.
    /// </summary>
    public void StartGame()
    {
        if (timerPanel) {
            timerPanel.SetActive(act_level_data.timer_panel_needed);
        }
        gameTimer = 0;
        if (canvasAnimator)
        {         
            canvasAnimator.ResetTrigger(tutorialAnimatorHideTriggerName);
            canvasAnimator.SetTrigger(tutorialAnimatorShowTriggerName);
        }
    }

    public void AddSlot(RescueSlot s) { slots.Add(s); }
    public void RemoveSlot(RescueSlot s) { slots.Remove(s); }


    /// <summary>
    /// With justDrop the slot search is skipped. Otherwise the first slot in list order that
    /// accepts the hero is occupied, which can differ from the nearest slot highlighted in
    /// LateUpdate. onRelease always receives the slot or null.
    /// </summary>
    public void releaseHero(bool justDrop = false)
    {     
        if (grabbed_hero == null)
        {
            return;
        }
        RescueSlot slot = null;
        if (!justDrop)
        {
            foreach (RescueSlot s in slots)
            {
                if (s.accept(grabbed_hero))
                {
                    slot = s;

                    grabbed_hero.occupyslot(slot);
                   
                    break;
                }
            }
        }
        grabbed_hero.onRelease(slot);
        grabbed_hero = null;
    }

    RescueHero grabbed_hero;
    public RescueHero GrabbedHero { get { return grabbed_hero; } }

    public Vector3 grabpos;
    public Vector3 FingerPos { get { return fingerPos; } }

    /// <summary>
    /// Releases only for the tracked finger, then frees tracking for a new press.
    /// </summary>
    public void onFingerUp(FingerInput finger)
    {
        if (fingerID != finger.m_fingerID) { return; }
        fingerID = -1;
        releaseHero();
    }

    /// <summary>
    /// Returns where the touch ray meets the horizontal plane through this object, with y set to 0,
    /// or the zero vector if the ray misses. As a side effect it sets grabpos on a plane at height
    /// 5, scaled for a grabbed child; with a scale of 0.7 that height is 3.5. grabpos keeps its old
    /// value on a miss.
    /// </summary>
    Vector3 fingerGrabPos(Vector2 sp)
    {

        Ray ray = Camera.main.ScreenPointToRay(sp);

        Vector3 grabPos =  this.transform.position;
        Plane plane = new Plane(Vector3.up, grabPos);
        float dist = 0.0f;
        Vector3 result = Vector3.zero;

        if (plane.Raycast(ray, out dist)) {
            result = ray.origin + (dist * ray.direction);
            result.y = 0;
        }

        grabPos = this.transform.position;
        grabPos.y = 5;
        if (grabbed_hero)
        {
            if (grabbed_hero.mc.age == character_age.child)
            {
                grabPos.y *= CharacterGenerator.instance.child_body_scale;
            }
        }
        
        plane = new Plane(Vector3.up, grabPos);
        if (plane.Raycast(ray, out dist))
        {
           grabpos = ray.origin + (dist * ray.direction);
        }
       
        return result;     
    }

    public void onFingerDown(FingerInput finger)
    {
        // A second finger is ignored while one is tracked.
        if (fingerID != -1) { return; }

        fingerID = finger.m_fingerID;
        // Computed before grabHero, so grabpos here uses whichever hero was grabbed before,
        // usually none.
        fingerPos = fingerGrabPos(finger.m_screenPosition);
        grabHero(finger.m_screenPosition);
    }

    public void onFingerDrag(FingerInput finger)
    {
        if (fingerID != finger.m_fingerID) { return; }

        fingerPos = fingerGrabPos(finger.m_screenPosition);
        dragHero();
    }

    /// <summary>
    /// Blocked while a dialog is open or a hero is already held. A hero qualifies when the touch
    /// lies within its head collider's radius projected onto the screen, and the closest one wins.
    /// Squared pixel distances are compared, so the starting value of 10000 limits grabs to about
    /// 100 pixels.
    /// </summary>
    void grabHero(Vector2 sp)
    {
        if (GameEngine.instance._isDialogActive) {
            return;
        }
        if (grabbed_hero != null) {
            return;
        }

        float best = 10000;
        foreach (RescueHero h in heroes)
        {
            Transform headT = h.mc.head_collider.transform;

            Vector2 hp = Camera.main.WorldToScreenPoint(headT.position);
            Vector2 hr = Camera.main.WorldToScreenPoint(headT.position + Camera.main.transform.right * h.mc.head_collider.radius * headT.lossyScale.x);
            // For example, a head radius of 30 pixels gives 900, so a touch 20 pixels away (400)
            // qualifies.
            float hr2 = (hp - hr).sqrMagnitude;
            float d = (hp - sp).sqrMagnitude;
            if (d < best && d < hr2)
            {
                best = d;
                grabbed_hero = h;
                grabbed = true;
            }
        }
        if (grabbed_hero)
        {
            // A hero that refuses the grab is let go; the grabbed flag set above is cleared only
            // in OnEnable.
            if (!grabbed_hero.onGrab())
            {
                grabbed_hero = null;
                return;
            }
        }
        followRate = 1;
        dragHero();
    }

    void dragHero()
    {
        if (grabbed_hero == null) { return; }
    }
    float canvas_alpha = 1;
    /// <summary>
    /// Eases the HUD alpha 10% of the way toward its target each frame, so alpha 1 moving toward
    /// 0.1 becomes 0.91. The target drops while the held hero is in the top quarter of the
    /// viewport.
    /// </summary>
    private void LateUpdate()
    {      
        if (exit_timer > 0) { exit_timer -= GameEngine.DT; }

        if (canvasGroup)
        {
			float canvas_alpha_target;
			if (grabbed_hero == null)
			{
				canvas_alpha_target = 1;
			} else {
				Vector3 targetScreenPosition = Camera.main.WorldToViewportPoint (grabbed_hero.transform.position);
				if (targetScreenPosition.y > 0.75f) {
					canvas_alpha_target = canvasAlphaWhenGrabbed;
				} else {
					canvas_alpha_target = 1f;
				}
			}
            canvas_alpha += (canvas_alpha_target - canvas_alpha) * 0.1f;
            canvasGroup.alpha = canvas_alpha;
        }

        // Counts up, or counts down from time_limit when one is set, and never shows a negative
        // value. For 75.37 seconds remaining: min 1, sec 15, tenths 3, giving "01:15.3".
        if (timeText != null) { 
            float remainingTime = gameTimer;
            if (remainingTime < 0) { remainingTime = 0; }

            if (act_level_data.time_limit != -1)
            {
                remainingTime = act_level_data.time_limit - remainingTime;
                if (remainingTime < 0) { remainingTime = 0; }
            }

            float min = (int)(remainingTime/ 60.0f);
            float sec = (int)(remainingTime - min * 60);
            int rem = (int)(10.0f * (remainingTime - 60 * min - sec));
            timeText.text = string.Format("{0:D2}:{1:D2}.{2:D}", (int)min, (int)sec, rem);
        }

        if (missionFinished())
        {

        }

        if (soulText != null) {          
            soulText.text = saved_soul_count.ToString() + " / " + max_soul_count.ToString();
            // Saved souls must exceed a fraction of the total; with a reference of 0.5 and 8
            // souls, 5 are needed for the good colour.
            if (saved_soul_count > act_level_data.soul_bonus_reference * max_soul_count) {
                soulText.color = ScoreColorGood;
            }
            else
            {
                soulText.color = ScoreColorBad;
            }
        }
        if (LostSouls)
        {
            // The first lost_soul_count icons are shown and the rest are hidden.
            for (int i = 0; i < LostSouls.childCount; i++) {
                Transform t = LostSouls.GetChild(i);
                if (t.gameObject) {
                    t.gameObject.SetActive(lost_soul_count > i);
                }
            }
        }
        // Recomputed each frame: the nearest slot, by squared distance, that accepts the held
        // hero. Every slot's quad is then recoloured, so the previous highlight is cleared.
        selected_slot = null;

        if (grabbed_hero != null)
        {
            Vector3 pos = grabbed_hero.transform.position;
            float dist = 999999;

        
            foreach (RescueSlot s in slots)
            {
                float d = (pos - s.transform.position).sqrMagnitude;
                
                if (d < dist && s.accept(grabbed_hero))
                {
                    dist = d;
                    selected_slot = s;
                }
            }
        }
        foreach (RescueSlot s in slots)
        {
     
            Renderer quad = s.quad;
            if (quad == null) { continue; }

            quad.material.color = s == selected_slot ? hi_color : normal_color;
        }

        bar_GUI.update_bars();
    }

    float idle_sound_timer;
    int idle_sound_counter;
    /// <summary>
    /// Random delay between the global minimum and maximum before the next idle sound.
    /// </summary>
    void init_idle_sound()
    {
        idle_sound_timer = Random.Range(global_data.idle_sound_delay_min, global_data.idle_sound_delay_max);
    }

    /// <summary>
    /// Only once the game has started. When the delay runs out, a random hero standing on a
    /// non-exit slot plays a sound chosen by gender and child or adult; if none qualifies, the
    /// timer still restarts.
    /// </summary>
    void update_idle_sound()
    {
        if (!GameStarted) { return; }
        idle_sound_timer -= GameEngine.DT;
        if (idle_sound_timer <= 0)
        {
            idle_sound_counter++;
            init_idle_sound();
            List<RescueHero> idle_heroes = new List<RescueHero>();
            foreach (RescueHero h in heroes)
            {
                if (h.State == RescueHero.eState.onspot && h.ActSlot != null && !h.ActSlot.exitslot)
                {
                    idle_heroes.Add(h);
                }
            }
            if (idle_heroes.Count > 0)
            {
                int index = Random.Range(0, idle_heroes.Count);
                MinigameCharacter mc = idle_heroes[index].mc;
                character_gender gender = mc.gender;
                character_age age = mc.age;
                string sound_path = "RescueGame/Idle_" + (gender == character_gender.female ? "Female_" : "Male_") + (age == character_age.child ? "Child" : "Adult");
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(sound_path);
            }
        }
    }
    /// <summary>
    /// False before StartGame because loadeverything sets gameTimer to -100000.
    /// </summary>
    public bool GameStarted
    {
        get
        {
            return gameTimer >= 0;
        }
    }
    public override void Update()
    {
        base.Update();

		CamUtil.SetAspect ();
        // Grabbing a hero while the entry bubble is alive kills it and shortens the countdown to
        // the fade-out time, so the reference is dropped once the fade ends.
        if (entryBubble != null)
        {
            entrybubbletimer -= GameEngine.DT;
            if (entrybubbletimer <= 0) { entryBubble = null; }
        }

        if (entryBubble != null && !entryBubble.Killed && grabbed_hero != null)
        {           
            entrybubbletimer = global_data.entry_bubble_fadeout_time;
            entryBubble.Kill();
        }

        // Checked before the timer advances; finishGame ignores repeated calls within a situation.
        if (missionFinished())
        {
            finishGame();
            return;
        }

        // The clock pauses during the start cutscene and while no heroes remain active.
        if (gameTimer >= 0 && !start_cutscene_running && !all_heroes_exited) {

            gameTimer += GameEngine.DT;
        }

        update_idle_sound();
        if (TimeRunningOutAnimator)
        {
            // Enabled for the last TimeRunningOutSeconds of a timed level; a 60-second limit with
            // 10 seconds starts it at 50.
            TimeRunningOutAnimator.enabled = act_level_data.time_limit != -1 && act_level_data.time_limit - TimeRunningOutSeconds <= gameTimer;
        }
    }

    /// <summary>
    /// Reports a result with no details and zero pillar scores.
    /// </summary>
    public override void AbortGame() {
        ResourceBundle result = new ResourceBundle(new List<KeyValuePair<string, int>>());
        result.maxScore = act_level_data.max_score;
        result.ranks = act_level_data.rank_score;
        result.pillarScores[WRResource.Type.Planet] = 0;
        result.pillarScores[WRResource.Type.Manpower] = 0;
        result.pillarScores[WRResource.Type.Assets] = 0;


        if (GameEngine.instance)
        {
            GameEngine.instance.missionFinished(result);
        }
    }

    public MinigameBarHandler bar_GUI = new MinigameBarHandler();


    public void fastforward() {
        
    }
    bool finishgamecalled = false;

    public float GameTimer { get { return gameTimer; } }
    float gameTimer;

    float sumgameTimer;
    int sumsavedsoulcount;
    public bool blockUI;
    /// <summary>
    /// finishgamecalled is reset in OnEnable, so this runs once per situation. After a success with
    /// situations left, toggling the object runs OnDisable and then OnEnable, which loads the next
    /// situation; otherwise the final result is built from the summed totals.
    /// </summary>
    public void finishGame()
    {
        if (finishgamecalled)
        {
            return;
        }
        finishgamecalled = true;
        sumgameTimer += gameTimer;
        sumsavedsoulcount += saved_soul_count;
        if (finishsuccess() && situationindex < situationlist.Count)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }
        else
        {
            // Encapsulate the score into a result bundle.
            bool kill = false;
            List<KeyValuePair<string, int>> details = new List<KeyValuePair<string, int>>();
            int[] pillarScores = new int[3];
            // Test if failed due to any reason..
            if (act_level_data.life == -1 || act_level_data.act_life > 0)
            {
                if (act_level_data.time_limit == -1 || act_level_data.time_limit > gameTimer)
                {
                    // Positive ending, full score.
                    int soulBonus = soul_base_score * sumsavedsoulcount;
                    int timeBonus = 0;
                    if (sumgameTimer > 2 * act_level_data.time_bonus_reference)
                    {
                        timeBonus = 0;
                    }
                    else {
                        timeBonus = (int)(2 * act_level_data.time_bonus_reference - sumgameTimer) * time_base_score;
                        if (sumgameTimer < act_level_data.time_bonus_reference)
                        {
                            timeBonus += (int)((act_level_data.time_bonus_reference - sumgameTimer) * time_bonus_multiplier * time_base_score);
                        }
                    }
                    details.Add(new KeyValuePair<string, int>("Base Score", soulBonus));
                    details.Add(new KeyValuePair<string, int>("Time Bonus", timeBonus));
                    // Read back from the bar texts; Int32.Parse throws if a text is not a plain
                    // integer.
                    pillarScores[0] = System.Int32.Parse(bar_GUI.barTexts[0].text);
                    pillarScores[1] = System.Int32.Parse(bar_GUI.barTexts[1].text);
                    pillarScores[2] = System.Int32.Parse(bar_GUI.barTexts[2].text);                 
                }
                else {
                    // Failed due to time run out
                    kill = true;
                    blockUI = true;
                }
            }
            else
            {
                // Failed due to life count
                kill = true;
                blockUI = true;
            }

            // Show result screen.
            // Encapsulate the score into a result bundle.
            ResourceBundle scoreBundle = new ResourceBundle(details);
            scoreBundle.maxScore = act_level_data.max_score;
            scoreBundle.ranks = act_level_data.rank_score;
            scoreBundle.pillarScores[WRResource.Type.Planet] = pillarScores[0];
            scoreBundle.pillarScores[WRResource.Type.Manpower] = pillarScores[1];
            scoreBundle.pillarScores[WRResource.Type.Assets] = pillarScores[2];

            if (GameEngine.instance)
            {
                // A success reports at once; a failure first shows the failed screen, which
                // reports the same bundle when it is done.
                if (!kill)
                {
                    GameEngine.instance.missionFinished(scoreBundle);
                }
                else {
                    MissionFailedScreen mfailedScreen = GameObject.Instantiate(GameEngine.instance.missionFailedScreenPrefab);

                    mfailedScreen.doneDelegate = delegate () {
                        GameEngine.instance.missionFinished(scoreBundle);
                    };
                }
            }
        }
    }

    /// <summary>
    /// True only when no heroes are active and the character queue is exhausted.
    /// </summary>
    bool finishsuccess()
    {
        if (heroes.Count == 0 && !is_character_left())
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// True once finishGame has run, when limited lives reach zero, when time runs out, or when
    /// everyone has been handled.
    /// </summary>
    private bool missionFinished()
    {
        if (finishgamecalled)
        {
            return true;
        }
       
        if (act_level_data.life > 0 && act_level_data.act_life == 0)
        {
            return true;
        }

        if (act_level_data.time_limit != -1 && act_level_data.time_limit <= gameTimer)
        {
            return true;
        }
        if (heroes.Count == 0 && !is_character_left())
        {
            return true;
        }

     
        return false;
    }

    /// <summary>
    /// Compares the deal index with the shared first list, which can grow through
    /// put_character_back.
    /// </summary>
    public bool is_character_left()
    {
        return act_character_data_index < first_level_data.character_data.Count;
    }

    /// <summary>
    /// Returns the next queued character and advances the index, or null once the queue is
    /// exhausted.
    /// </summary>
    public CharacterData get_next_chardata()
    {
        if (act_character_data_index >= first_level_data.character_data.Count)
        {
            return null;
        }
        return first_level_data.character_data[act_character_data_index++];
    }

    /// <summary>
    /// Appends the hero's data to the end of the queue so it is dealt again after the others, with
    /// a random re-entry text; OnDisable trims these additions.
    /// </summary>
    public void put_character_back(RescueHero h)
    {
        first_level_data.character_data.Add(h.CD);
        CharacterData cd = first_level_data.character_data[first_level_data.character_data.Count - 1];
        cd.entry_text = global_data.reentry_text[Random.Range(0, global_data.reentry_text.Count)];
    }

    /// <summary>
    /// Position in the shared queue; reset to 0 in OnEnable for each situation.
    /// </summary>
    public int act_character_data_index = 0;
}

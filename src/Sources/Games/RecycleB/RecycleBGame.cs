/*
 * Runs a queue-based sorting minigame. Awake reads the current situation's row and its character
 * rows from JSON config. Start builds the scene: the setting prefab, the lighting, one container
 * per resource type with a counter, and the reward bar maxima. Each Update after the game starts
 * queues a new hero every second until all character data is used, prunes speech bubbles and
 * checks for the end. Characters are handed out in config order through generate_character, which
 * advances the shared character_index. finishGame turns the three bar texts into a score and
 * reward bundle and reports it to GameEngine once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using System.Linq;
using LitJson;




public class RecycleBGame : QueueGame
{   
    /// <summary>
    /// Values of act_setting; they pick both the setting prefab in load_setting and the ambient
    /// sound in start_setting_sound.
    /// </summary>
    const int jungle = 0;
    const int desert = 1;
    const int urban = 2;

    /// <summary>
    /// Bubbles created through createBubble; destroyed or killed entries are dropped every frame by
    /// update_bubbles, so bubblecount counts only bubbles left after that pruning.
    /// </summary>
    List<SpeechBubble_v2> bubbles = new List<SpeechBubble_v2>();
    
    public int bubblecount { get { return bubbles.Count; } }

    public override Canvas canvas { get { return InGameGUI.GetComponent<Canvas>(); } }
    public GameObject InGameGUI;
	
    /// <summary>
    /// Waits before creating; if a hero is grabbed when the delay ends, the bubble is skipped
    /// entirely rather than shown over the drag.
    /// </summary>
    IEnumerator create_bubble(string t, SpeechBubble_v2.Descriptor desc, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (grabbedHero)
            yield break;
        bubbles.Add(SpeechBubble_v2.create(desc, t, InGameGUI, false));
    }
    /// <summary>
    /// Returns at once; the bubble joins the list only after the delay, so bubblecount does not
    /// change in the same frame.
    /// </summary>
    public void createBubble(string t, SpeechBubble_v2.Descriptor desc, float delay = 0)
    {
        StartCoroutine(create_bubble(t, desc, delay));
    }
    /// <summary>
    /// Null entries are already destroyed Unity objects and are skipped before the list is emptied.
    /// </summary>
    void kill_bubbles()
    {
        foreach (SpeechBubble_v2 s in bubbles)
	        if (s != null)	
			    s.Kill();
		
        bubbles.Clear();
    }
    void update_bubbles()
    {
        // While a hero is grabbed every bubble is killed each frame, matching the grabbedHero
        // check in create_bubble.
        if (grabbedHero) kill_bubbles();
        bubbles.RemoveAll(b=>b == null || b.Killed);
    }

    /// <summary>
    /// NonSerialized keeps Unity from saving these, so at runtime they start from these initializer
    /// values.
    /// </summary>
    [System.NonSerialized] public float speechBubbleAngleOnDropSlot = 0.0f;
    [System.NonSerialized] public float speechBubbleAngleOnExitSlot = 180.0f;
    [System.NonSerialized] public float speechBubbleAngleOnQueueSlot = 0.0f;
    [System.NonSerialized] public float speechBubbleAngleOnRegistratorSlot = -90.0f;

    /// <summary>
    /// One anchor per resource type, indexed in parallel with resource_types, resource_pool and
    /// resource_pool_max; each anchor's first child must carry the Text counter. Anchors past
    /// resource_types.Count are deactivated in Start.
    /// </summary>
    public List<GameObject> container_position = new List<GameObject>();
    public List<AidResourceColorizer> colorizer = new List<AidResourceColorizer>();
    public MinigameQueue queue;
    public List<GameObject> settings = new List<GameObject>();
    public List<GameObject> lightings = new List<GameObject>();
    public float characterRadius = 1.0f;
    public float maxPullDistance = 2.0f;
    /// <summary>
    /// Filled by load_game_data during Awake; the class defaults remain only for fields the loader
    /// does not set.
    /// </summary>
    SituationData situation_data = new SituationData();

	public SituationData sd {get { return situation_data; } }
    
    int act_setting = 0;
    public float slotSize = 3.0f;

    List<CharacterData> character_data = new List<CharacterData>();
    /// <summary>
    /// Per-situation settings, read from the situation's column of the transposed game config.
    /// </summary>
    public class SituationData
    {
        public string name = "s1";
		public int base_score_multiplier = 0;
        public int[] star_score = { 0, 1, 2 };
        public int max_score = 4;
        public int reward_multiplier = 1;
        public int difficulty = 0;
        public string layout = "b1";
        public string background = "Desert";
        public string light = "All";
        public List<string> resource_types = new List<string>();
        public string briefing_description_term = "Uninited AidB Briefing Description";
        public int optimal_time = 120;
        public int trash_slot_threshold = 1;
        public string registrator_name = "professor";

		public int start_cutscene_chapter_index = 1;
		public int start_cutscene_dialog_index = 1;
		public string start_cutscene_talker = "professor";
    }

    /// <summary>
    /// One queued character for the current situation, with its dialog texts and up to three
    /// components.
    /// </summary>
    public class CharacterData
    {
        public string situationID = "s1";
        public string actor_name = "professor";
        public string entry_text = "";
        public string entry_reaction = "";
        public string registration_text = "";
        public string re_registration_text = "";
        public string exit_text = "";
        public string exit_reaction = "";
        public string bad_choice = "";
        public List<Component> comp = new List<Component>();

        /// <summary>
        /// A piece the character brings; index is the 1-based container number, and rew_type and
        /// rew_amount feed the reward bars.
        /// </summary>
        public class Component
        {
            public WRResource.Type rew_type = WRResource.Type.Planet;
            public string name = String.Empty;
            public int index = 1;
            public int rew_amount = 1;
            public int amount = 1;
        }
    }
    
    /// <summary>
    /// Seconds until the next hero is queued; it starts at 0, so the first hero is queued on the
    /// first frame after the game starts.
    /// </summary>
    float queuetimer = 0.0f;
    Pathfinder pf = new Pathfinder();

    // Game Elements
    public MinigameBarHandler bar_GUI = new MinigameBarHandler();
	
	/// <summary>
	/// Five slots. load_character_data adds one to slot index-1 for each component; Start then adds
	/// trash_slot_threshold to every slot and copies the result into resource_pool_max. Example:
	/// two components with TrashNum 2 and threshold 1 give resource_pool[1] = 3 and
	/// resource_pool_max[1] = 3.
	/// </summary>
	List<int> resource_pool = new List<int>{0, 0, 0, 0, 0};
    List<int> resource_pool_max = new List<int>{0, 0, 0, 0, 0};

    public static RecycleBGame instance = null;

    public Pathfinder PathFinder { get { return pf; } }

    public List<int> rp { get { return resource_pool; } }
    public List<int> rpm { get { return resource_pool_max; } }

    void start_setting_sound()
    {
        switch (act_setting)
        {
            case jungle:
                MasterAudio.PlaySoundAndForget("AidGame/Jungle");
                break;
            case desert:
                MasterAudio.PlaySoundAndForget("AidGame/Desert");
                break;
            case urban:
                MasterAudio.PlaySoundAndForget("AidGame/Urban");
                break;
        }
    }

    /// <summary>
    /// "Region" picks one of the three settings at random; an unrecognized name leaves act_setting
    /// unchanged. The index is clamped to the last prefab, so a list with fewer than three prefabs
    /// still yields one.
    /// </summary>
    void load_setting()
    {
        if (settings.Count > 0)
        {
            if (situation_data.background == "Region")
                act_setting = UnityEngine.Random.Range(0, 3);
            else
            {
                switch (situation_data.background)
                    {
                        case "Jungle":
                            act_setting = jungle;
                            break;
                        case "Desert":
                            act_setting = desert;
                            break;
                        case "Urban":
                            act_setting = urban;
                            break;
                    }    
            }
            
            // The prefab is parented while keeping its world pose, then moved to the world origin
            // with zero rotation.
            GameObject go = UnityEngine.Object.Instantiate(settings[Mathf.Min(act_setting, settings.Count - 1)]);
			go.transform.SetParent(this.transform, true);
			go.transform.position = Vector3.zero;
			go.transform.eulerAngles = Vector3.zero;
		}
    }

    /// <summary>
    /// Maps the light name to an index into lightings; "All" picks at random among all prefabs, and
    /// an unknown name falls back to index 0.
    /// </summary>
    void load_lighting()
    {
        if (lightings.Count > 0)
        {
            int light_index = 0;

            switch (situation_data.light)
            {
                case "All":
                    light_index = UnityEngine.Random.Range(0, lightings.Count);
                    break;
                case "Del":
                    light_index = 0;
                    break;
                case "Delelott":
                    light_index = 1;
                    break;
                case "Delutan":
                    light_index = 2;
                    break;
                case "Este":
                    light_index = 3;
                    break;
                case "Reggel":
                    light_index = 4;
                    break;
            }
            
            GameObject go = UnityEngine.Object.Instantiate(lightings[light_index]);
            go.transform.SetParent(this.transform, true);
            go.transform.position = Vector3.zero;
            go.transform.eulerAngles = Vector3.zero;
        }
    }

    /// <summary>
    /// Once every character is used it returns null with null data. Otherwise it returns a model
    /// for the current entry and advances character_index, so each call consumes one character in
    /// config order.
    /// </summary>
    public GameObject generate_character(out CharacterData _cd)
    {
        if (character_data.Count <= character_index)
        {
            _cd = null;
            return null;
        }
        _cd = character_data[character_index];
        return CharacterGenerator.instance.generate_character(character_data[character_index++].actor_name);
    }

    /// <summary>
    /// Shows max minus current, with a negative current clamped to 0. Right after Start the pool
    /// equals its max, so a counter reads "0/3" for max 3; if resource_pool[i] later drops to 1, it
    /// reads "2/3".
    /// </summary>
    public void set_pool_gui()
    {
        for (int i = 0; i < situation_data.resource_types.Count; i++)
        {
            int _max = resource_pool_max[i], _act = resource_pool[i];
            if (_act < 0) _act = 0;
            _act = _max - _act;
            container_position[i].transform.GetChild(0).GetComponent<Text>().text = _act.ToString() + "/" + _max.ToString();
        }
    }

    public override void Start()
    {
        base.Start();
        load_setting();
        load_lighting();

        // Runs after load_character_data in Awake, so the threshold is added on top of the
        // component counts before the max is captured.
        for (int i = 0; i < resource_pool.Count; i++)
        {
            resource_pool[i] += situation_data.trash_slot_threshold;
            resource_pool_max[i] = resource_pool[i];
        }
        set_pool_gui();
        
        // Container generation
        string gen_path = "Minigames/Recyclegame/Items/";

        for (int i = 0; i < situation_data.resource_types.Count; i++)
        {
            // The prefab path is the resource type name plus "s". A missing prefab is skipped, so
            // colorizer gains one entry per loaded prefab, in resource type order.
            string path = gen_path + situation_data.resource_types[i] + "s";
            var containerPrefab = Resources.Load<GameObject>(path);

            if (containerPrefab != null)
            {
                var go = UnityEngine.Object.Instantiate(containerPrefab);
                go.transform.SetParent(container_position[i].transform, true);
                go.transform.localPosition = Vector3.zero;
                colorizer.Add(go.AddComponent<AidResourceColorizer>());
                colorizer[colorizer.Count - 1].obj = go.GetComponent<Renderer>();
            }
        }

        set_pool_gui();
        for (int i = situation_data.resource_types.Count; i < container_position.Count; i++)
        {
            container_position[i].SetActive(false);
        }
        
        queuetimer = 0.0f;
        // The graph is built here in Start, before Update can queue any hero.
        pf.generate_graph();
        start_setting_sound();

        for (int i = 0; i < character_data.Count; i++)
        {
            CharacterData cd = character_data[i];

            foreach (CharacterData.Component comp in cd.comp)
            {

                // Each bar's maximum is the sum of rew_amount for that reward type over all
                // characters, indexed by the enum's integer value.
                bar_GUI.barmaxvalues[(int)comp.rew_type] += comp.rew_amount;
            }
        }

        bar_GUI.set_bars();
		
		// The first entry of actor_list acts as registrator, with its model chosen by the config.
		_registrator = actor_list[0];
		_registrator.generate_model(situation_data.registrator_name);

        if (_start_cutscene_dialog)
        {
            // -1 is the loader's default when the cutscene columns are missing; then the dialog's
            // parent object is destroyed at once. Otherwise the dialog indices and the first child
            // actor's talker come from config.
            if (situation_data.start_cutscene_chapter_index == -1 || situation_data.start_cutscene_dialog_index == -1)
                DestroyImmediate(_start_cutscene_dialog.transform.parent.gameObject);
            else
            {
                _start_cutscene_dialog.chapter_index = situation_data.start_cutscene_chapter_index;
                _start_cutscene_dialog.dialog_index = situation_data.start_cutscene_dialog_index;
                _start_cutscene_dialog.transform.GetChild(0).GetComponent<QueueActor>().actor_name = situation_data.start_cutscene_talker;
            }
        }
    }

    /// <summary>
    /// Reads the config as an array of row objects, transposes it into a column-to-situation
    /// lookup, then reads the situationID column. An empty situationID falls back to "s1".
    /// </summary>
    void load_game_data()
    {
        if (situationID == String.Empty)
        {
            this.situationID = "s1"; // Alapértelmezett fájl
        }

        // Loads the srouce json from Resources
        string path = "Config/RecycleB_Game";
        TextAsset json_src = (TextAsset)Resources.Load(path, typeof(TextAsset));
        JsonData[] jsond_situations = JsonMapper.ToObject<JsonData[]>(json_src.text);
        var transposed = WRUtil.transposeJson(jsond_situations);

        var s = situation_data;

        s.layout = jh.get_string(transposed, "Layout", situationID);
        s.background = jh.get_string(transposed, "Background", situationID);
        s.light = jh.get_string(transposed, "Level Lights", situationID);
        s.difficulty = jh.get_int(transposed, "Difficulty", situationID);
        // A comma-separated list; its order sets each resource type's container index, pool slot
        // and counter.
        s.resource_types = jh.get_string_list(transposed["ResourceTypes"][situationID], ",".ToCharArray());
        s.trash_slot_threshold = jh.get_int(transposed, "TrashSlotThreshold", situationID);
        s.briefing_description_term = jh.get_string(transposed, "Briefing Description", situationID);
        s.optimal_time = jh.get_int(transposed, "Optimal PlayTime", situationID);
        s.base_score_multiplier = jh.get_int(transposed["Base Score Multiplier"][situationID]);
        s.star_score[0] = jh.get_int(transposed["Rank1 Score"][situationID]);
        s.star_score[1] = jh.get_int(transposed["Rank2 Score"][situationID]);
        s.star_score[2] = jh.get_int(transposed["Rank3 Score"][situationID]);
        s.max_score = jh.get_int(transposed["Max Score"][situationID]);
        s.reward_multiplier = jh.get_int(transposed["Reward Multiplier"][situationID]);
        s.registrator_name = jh.get_string(transposed, "Registrator_Character_id", situationID);
		// -1 marks a missing cutscene value and is checked in Start.
		s.start_cutscene_chapter_index = jh.get_int(transposed, "Start Cutscene Chapter Index", situationID, -1);
		s.start_cutscene_dialog_index = jh.get_int(transposed, "Start Cutscene Dialog Index", situationID, -1);
		s.start_cutscene_talker = jh.get_string(transposed, "Start Cutscene Talker", situationID, s.start_cutscene_talker);
    }

    /// <summary>
    /// Keeps only rows whose Situation equals situationID, in file order, which is also the order
    /// in which characters are handed out.
    /// </summary>
    void load_character_data()
    {
        // Loads the source json from Resources
        string path = "Config/RecycleB_Characters";
        TextAsset json_src = (TextAsset)Resources.Load(path, typeof(TextAsset));
        JsonData[] jsond_situations = JsonMapper.ToObject<JsonData[]>(json_src.text);

        for (int i = 0; i < jsond_situations.Length; i++)
        {
            string sit = string.Empty;
            WRUtil.TryGetString(jsond_situations[i], "Situation", ref sit);

            if (sit != situationID)
                continue;

            CharacterData cd = new CharacterData();
            character_data.Add(cd);

            cd.situationID = sit;

            WRUtil.TryGetString(jsond_situations[i], "Character_id", ref cd.actor_name);
            WRUtil.TryGetString(jsond_situations[i], "Entry_Text", ref cd.entry_text);
            WRUtil.TryGetString(jsond_situations[i], "Reaction_Registrator", ref cd.entry_reaction);
            WRUtil.TryGetString(jsond_situations[i], "Registration_Text", ref cd.registration_text);
            WRUtil.TryGetString(jsond_situations[i], "ReRegistration_Text", ref cd.re_registration_text);
            WRUtil.TryGetString(jsond_situations[i], "Exit_Text", ref cd.exit_text);
            WRUtil.TryGetString(jsond_situations[i], "BadChoice_Text", ref cd.bad_choice);
            WRUtil.TryGetString(jsond_situations[i], "Exit_Reaction_Text", ref cd.exit_reaction);


            // Reads at most the Comp1 to Comp3 columns and stops at the first empty name, so any
            // component after a gap is ignored.
            for (int j = 0; j < 3; j++)
            {
                CharacterData.Component comp = new CharacterData.Component();

                string k, str;
                k = (j + 1).ToString();

                WRUtil.TryGetString(jsond_situations[i], "Comp" + k + " Name", ref comp.name);
                if (string.IsNullOrEmpty(comp.name)) break;
                cd.comp.Add(comp);

                WRUtil.TryGetInt(jsond_situations[i], "Comp" + k + " TrashNum", ref comp.index);

                // Counts this component against its container slot; Start adds the threshold
                // later.
                resource_pool[comp.index - 1]++;

                str = string.Empty;
                WRUtil.TryGetString(jsond_situations[i], "Comp" + k + " RewType", ref str);
                // An unrecognized RewType keeps the Planet default.
                switch (str)
                {
                    case "Env":
                        comp.rew_type = WRResource.Type.Planet;
                        break;
                    case "Eco":
                        comp.rew_type = WRResource.Type.Assets;
                        break;
                    case "Soc":
                        comp.rew_type = WRResource.Type.Manpower;
                        break;
                }

                WRUtil.TryGetInt(jsond_situations[i], "Comp" + k + " RewNum", ref comp.rew_amount);
            }
        }
    }
    
    /// <summary>
    /// Loading in Awake means the situation and character data are ready before Start builds the
    /// scene and bars.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        
        instance = this;

        load_game_data();
        load_character_data();
    }  

    /// <summary>
    /// Stops once generate_character has consumed every character. Otherwise it counts down with
    /// GameEngine.DT and queues a hero every second.
    /// </summary>
    private void create_hero()
    {
        if (character_index >= character_data.Count)
            return;

        queuetimer -= GameEngine.DT;
		
        if (queuetimer <= 0.0f)
        {
            queue.createNewHero();
            queuetimer = 1.0f;
        }
    }

    /// <summary>
    /// playing_hero is cleared only if the hero was actually removed and was the one being played.
    /// </summary>
    public void HeroExited(RecycleBHero h)
    {
        if (RemoveHero(h))
        {
            if (playing_hero == h)
            {
                playing_hero = null;
            }
        }
    }

    bool finishgamecalled = false;
	
    /// <summary>
    /// True once finishGame has run, or when no heroes remain in the scene or queue and every
    /// character has been handed out.
    /// </summary>
    bool missionFinished()
    {
        if (this.finishgamecalled)
            return true;

        if (this.heroes.Count == 0 && queue.heroCount == 0 && character_index == character_data.Count)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reports an empty score list and zero pillar rewards, but with the situation's max score and
    /// ranks.
    /// </summary>
    public override void AbortGame()
    {
        List<KeyValuePair<string, int>> scorePairs = new List<KeyValuePair<string, int>>();
        ResourceBundle ressBundle = new ResourceBundle(scorePairs);
        ressBundle.maxScore = situation_data.max_score;
        ressBundle.ranks = situation_data.star_score;
        ressBundle.pillarScores[WRResource.Type.Planet] = 0;
        ressBundle.pillarScores[WRResource.Type.Manpower] = 0;
        ressBundle.pillarScores[WRResource.Type.Assets] = 0;
        
        if (GameEngine.instance)
            GameEngine.instance.missionFinished(ressBundle);
    }

    /// <summary>
    /// Reports only once. The score is base_score_multiplier times the sum of the three bar values;
    /// for example bars 3, 2 and 1 with multiplier 10 give 60. Rewards, each bar times
    /// reward_multiplier, are paid only if that score reaches star_score[0]; otherwise all are
    /// zero.
    /// </summary>
    public void finishGame()
    {
        if (this.finishgamecalled)
            return;
        this.finishgamecalled = true;

        int total_score = Int32.Parse(bar_GUI.barTexts[0].text) + Int32.Parse(bar_GUI.barTexts[1].text) + Int32.Parse(bar_GUI.barTexts[2].text);
        int finalscore = situation_data.base_score_multiplier * total_score;

        List<KeyValuePair<string, int>> scorePairs = new List<KeyValuePair<string, int>>();
        scorePairs.Add(new KeyValuePair<string, int>("Base Score", finalscore));
        ResourceBundle ressBundle = new ResourceBundle(scorePairs);

        ressBundle.maxScore = situation_data.max_score;
        ressBundle.ranks = situation_data.star_score;

        if (finalscore >= situation_data.star_score[0])
        {
            ressBundle.pillarScores[WRResource.Type.Planet] = (int)(float.Parse(bar_GUI.barTexts[0].text) * situation_data.reward_multiplier);
            ressBundle.pillarScores[WRResource.Type.Manpower] = (int)(float.Parse(bar_GUI.barTexts[1].text) * situation_data.reward_multiplier);
            ressBundle.pillarScores[WRResource.Type.Assets] = (int)(float.Parse(bar_GUI.barTexts[2].text) * situation_data.reward_multiplier);
        }
        else
        {
            ressBundle.pillarScores[WRResource.Type.Planet] = 0;
            ressBundle.pillarScores[WRResource.Type.Manpower] = 0;
            ressBundle.pillarScores[WRResource.Type.Assets] = 0;
        }

		if (GameEngine.instance)
			GameEngine.instance.missionFinished(ressBundle);
    }
    
    /// <summary>
    /// The camera aspect is set every frame, even before the game starts; game logic runs only
    /// after GameStarted.
    /// </summary>
    public override void Update()
    {
        base.Update();
        CamUtil.SetAspect();

        if (!GameStarted)
            return;

        create_hero();

        update_bubbles();

        // missionFinished stays true after the first call, and finishGame ignores repeat calls.
        if (missionFinished())
            finishGame();
    }

    /// <summary>
    /// Current registrator actor.
    /// </summary>
	QueueActor _registrator = null;
	public QueueActor registrator { get { return _registrator; } }
	/// <summary>
	/// Index of the next character to hand out; generate_character advances it, and create_hero and
	/// missionFinished compare it with character_data.Count.
	/// </summary>
	int character_index = 0;
}

/*
 * Runs a drag-and-drop aid distribution minigame: heroes arrive from a queue, the player drags
 * them onto spots by touch, and the totals collected in the reward bars become the mission score.
 * Awake loads the character rows and the situation settings from JSON text assets in Resources,
 * and Start then uses them to build the scene setting, the lighting and the bar maximums. The game
 * clock stays negative until CameraIntroFinished sets it to zero; from then on Update spawns
 * heroes through the queue and advances the clock. LateUpdate recolours the spots around the hero
 * in play, and the finger callbacks grab and release heroes against those spots. finishGame runs
 * once and hands a ResourceBundle to GameEngine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class AidBDistributionGame : Minigame {
	// Konstansok
	private const int jungle 	= 0;
	/// <summary>
	/// These values are used as act_setting, as the index into settingPrefabs and as the choice of
	/// ambient sound in start_setting_sound.
	/// </summary>
	private const int desert 	= 1;
	private const int urban 		= 2;
	public static float ss = 3.0f;

	// The prefab for the batu
	public GameObject			batyu_prefab;

	// The canvasa of the level (UI in the levels space)
	// Elkell, hogy tudjunk MINDENT instantiatni, mivel a canvas definialja a koordinata rendszert
	override public Canvas canvas {
		get {
			// The canvas is looked up on InGameGUI on every access, so InGameGUI must be assigned
			// before anything reads this property.
			return InGameGUI.GetComponent<Canvas>();
		}
	}

	public AidBExitSpot			exit_spot;

	/// <summary>
	/// Start picks one entry by act_setting, clamped to the last index; with two prefabs and an
	/// urban setting (2), index 1 is used.
	/// </summary>
	public List<GameObject>		settingPrefabs = new List<GameObject>();

	/// <summary>
	/// Start picks one entry by the situation's light name; named lights map straight to indexes 0
	/// to 4, so the list must be long enough for the name in use, while "All" picks at random from
	/// the whole list.
	/// </summary>
	public List<GameObject>		lightingPrefabs = new List<GameObject>();

	/// <summary>
	/// Start adds up the maximum for each bar, indexed by the reward type cast to int, and
	/// finishGame parses the bar texts back into integers.
	/// </summary>
	public MinigameBarHandler	bar_GUI = new MinigameBarHandler();

	// Full ressource lista a regiókhoz
	public Dictionary<string, List<string>> RegionResources = new Dictionary<string, List<string>>(); 

	// Az animacios canvas, ahol a tutorial es a bemutatok vannak
	public GameObject			InGameGUI;
	public Animator				canvasAnimator;

	public ShoppingCartSlider	happySlider;
	public ShoppingCartSlider	sadSlider;
	public Color				ScoreColorBad = new Color(0,0,0,1);
	public Color				ScoreColorGood = new Color(1,1,1,1);
	/// <summary>
	/// loadGameData overwrites these four defaults from the scoring rows; finishGame multiplies
	/// remainingTimeBonus by the seconds left.
	/// </summary>
	public float				satisfiedBonus = 100f;
	public float				unsatisfiedMalus = 150f;
	public float				remainingResourceBonus = 200f;
	public float				remainingTimeBonus = 200f;

	// The offsest the gui elements tend to get to on those cases
	// Left  ---> Right 	: 40
	// Right ---> Left 		:-30
	// Top   ---> Bot 		: 30
	// Bot   ---> Top 		:-35
	public Vector3					guiPosOffsetLeft  = Vector3.zero;
	public Vector3					guiPosOffsetRight = Vector3.zero;
	public Vector3					guiPosOffsetUp    = Vector3.zero;
	public Vector3					guiPosOffsetDown  = Vector3.zero;


	// MInden kilopeskor konstans
	public float					slotSize = 3f, characterRadius=1f;
	/// <summary>
	/// grabHero resets this rate to 1 on every grab; other code reads and changes it through
	/// FollowRate.
	/// </summary>
	private float 					followRate = 1.0f;
	public float					followRateIncSpeed=2;
	public float 					maxPullDistance=2;
	/// <summary>
	/// While this is set, LateUpdate shows the spots that can accept this hero; heroExited clears
	/// it when the hero leaves.
	/// </summary>
	public AidBDistributionHero playing_hero;
	public SpeechBubble_v2 				exitdyn;

 	/// <summary>
 	/// Index of the next row in character_data for the current situation; generate_character
 	/// advances it and missionFinished compares it with the row count.
 	/// </summary>
 	private int						character_index;
 	public List<AidBDistributionHero>heroes 					= new List<AidBDistributionHero>();
 	public List<string> resourcetypes = new List<string>();

 	/// <summary>
 	/// Four slots that match the four koofa_id entries (three offers, then the registrator); they
 	/// start as null.
 	/// </summary>
 	private List<AidBKoofa> 		_koofa 		= new List<AidBKoofa>{null, null,null,null};

 	/// <summary>
 	/// Start sets this to a large negative value, which means "not started": the queue, the clock
 	/// and the flying countdown all wait for a value of zero or more.
 	/// </summary>
 	private float 					gameTimer;
	public AidBDistributionHero heroPrefab;
	public float 					consumeSpeed 	= 0.1f;
	/// <summary>
	/// The constructor fills this array with 10000 each, and loadGameData then replaces the whole
	/// array with the ResourceMax list, so its length follows the config.
	/// </summary>
	private float[] 				productMaxAmounts = new float[3];
	public Text[] 					productAmountDisplay = new Text[3];
	/// <summary>
	/// Entries may stay null; LateUpdate skips null entries.
	/// </summary>
	private AidResourceColorizer[] colorizer = new AidResourceColorizer[3];
	private Pathfinder 				pf = new Pathfinder();
	public AidBQueue 				queue;
	public static AidBDistributionGame instance;
	public float FollowRate { get { return followRate; } set { followRate = value; } }
	public int CharacterIndex { get { return character_index; } }
	/// <summary>
	/// Indexes the dictionary directly, so the current situation must have at least one row in the
	/// character config.
	/// </summary>
	private int max_character_count { get { return character_data[situationID].Count; } }
	
	
	#region reszletes leirasok
	/// <summary>
	/// Filled through AddSpot and RemoveSpot and emptied in OnEnable; LateUpdate recolours every
	/// spot in this list each frame.
	/// </summary>
	private List<AidBSpot> 				spots 			= new List<AidBSpot>();
	private AidBDistributionHero 		grabbedHero;
	public SituationData				situationData;
	/// <summary>
	/// Character rows grouped by situation id, kept in file order; character_index walks one of
	/// these lists.
	/// </summary>
	private Dictionary<string, List<CharacterData> > character_data = new Dictionary<string, List<CharacterData>>();
	
	// Path to items and prefabs
	private string 						itempath, prefabpath;
	#endregion

	/// <summary>
	/// Gives each product a default amount of 10000 until loadGameData replaces the array.
	/// </summary>
	private AidBDistributionGame() {
		for (int i = 0; i < productMaxAmounts.Length; ++i) {
			productMaxAmounts[i] = 10000f;
		}
	}

	/// <summary>
	/// Returns the next character for the situation and advances the index; with 3 rows and index 2
	/// it builds the third character and sets the index to 3, so the next call yields null for both
	/// the object and the data.
	/// </summary>
	public GameObject generate_character(out CharacterData _cd) {
		List<CharacterData> characters = character_data[situationID];
		if (characters.Count <= character_index) {
			_cd = null;
			return null;
		}
		_cd = character_data[situationID][character_index];
		return CharacterGenerator.instance.generate_character(character_data[situationID][character_index++].actor_name);
	}

	public List<AidBKoofa> koofa { get { return _koofa; } }
	public float GameTime { get { return gameTimer; } }
	public float[] ProductMaxAmounts { get { return productMaxAmounts; } }

	/// <summary>
	/// Returns 0 when the base score plus the punishment is below base_score_multiplier; otherwise
	/// it adds the bonuses and returns the first star threshold not reached, so with thresholds
	/// 100/200/300 a score of 250 gives 2 and a score of 300 or more gives 3.
	/// </summary>
	private int getRank() {
		if (base_score + punishment_score < situationData.base_score_multiplier) {
			return 0;
		}
		int score = (int)(base_score + punishment_score + timebonus + resourcebonus);
		for (int i = 0; i < 3; ++i) {
			if (score < situationData.star_score[i]) {
				return i;
			}
		}
		return 3;
	}

	public Pathfinder PathFinder { get { return pf; } }

	public void AddSpot(AidBSpot s) {
		spots.Add(s);
	}

	public void RemoveSpot(AidBSpot s) {
		spots.Remove(s);
	}

	public AidBDistributionHero GrabbedHero { get { return grabbedHero; } }

	// Betoltjük a data-kat, de inkabb /Resources/-on belul
	public void loadCharacterData(){

		string data_path = "Config/AidB_Characters";
		TextAsset ta = Resources.Load<TextAsset>(data_path);

		// Each element of the JSON array is one character row; the row's Situation column decides
		// which list it joins.
		JsonData[] jsa = JsonMapper.ToObject<JsonData[]> (ta.text);
		for (int i=0; i<jsa.Length; ++i){
			CharacterData chd = new CharacterData();
			WRUtil.TryGetString(jsa[i], "Situation", 		ref chd.situation_id);
			WRUtil.TryGetString(jsa[i], "Character_id", 	ref chd.actor_name);
			WRUtil.TryGetString(jsa[i], "Entry_Text", 		ref chd.entry_text);
			WRUtil.TryGetString(jsa[i], "Registration_Text",ref chd.registration_text);
			WRUtil.TryGetString(jsa[i], "Exit_Text", 		ref chd.exit_text);
			WRUtil.TryGetString(jsa[i], "Exit_Reaction_Text",ref chd.exit_reaction);
			for(int e=0; e < 3; e++){
				// an goes back to 1 before each lookup, so a value read for one offer never
				// carries over into the next.
				int an = 1;
				WRUtil.TryGetInt(jsa[i], "Exit_Anim_Offer" + (e+1), ref an);
				chd.exit_anim[e] = an;
			}

			// Transposing the data
			for (int offer_i = 1; offer_i <= 3; ++offer_i) {
				// The column suffixes are 1-based (Offer1 to Offer3), while offer_data is 0-based.
				string n = offer_i.ToString();
				CharacterData.KoofaData ofd = chd.offer_data[offer_i-1];
				WRUtil.TryGetString(jsa[i], "Reaction_Offer"+n,  	ref ofd.entry_reaction);
				WRUtil.TryGetString(jsa[i], "Offer"+n+"_Text",  	ref ofd.registration_reaction);

				string resource_type = string.Empty;
				WRUtil.TryGetString(jsa[i], "Reward"+n+"_Type", 	ref resource_type);
				// A missing or unrecognised type string leaves reward_type at its existing value.
				switch (resource_type){
					case "Env":  ofd.reward_type = WRResource.Type.Planet;   break;
					case "Eco":  ofd.reward_type = WRResource.Type.Assets;   break;
					case "Soc":  ofd.reward_type = WRResource.Type.Manpower; break;
				}
				WRUtil.TryGetInt(jsa[i], "Reward"+n+"_Num",  	ref ofd.reward_amount);
			}
			// The fourth offer_data slot holds only the registrator's entry reaction.
			WRUtil.TryGetString(jsa[i], "Reaction_Registrator", ref chd.offer_data[3].entry_reaction);

			List<CharacterData> sitlist;
			// A situation's list is created the first time one of its rows is seen.
			if (!character_data.TryGetValue(chd.situation_id, out sitlist)){
				sitlist = new List<CharacterData>();
				character_data.Add(chd.situation_id, sitlist);
			}

			sitlist.Add(chd);
		}
	}

	// Betöltjük a gamedata-kat
	public void loadGameData(){
		
		// An empty situation id falls back to "s1".
		if (situationID == string.Empty)
			situationID = "s1";

		string data_path = "Config/AidB_Game";
		TextAsset ta = Resources.Load<TextAsset>(data_path);

		JsonData[] jsa = JsonMapper.ToObject<JsonData[]> (ta.text);
		// From its use below, the table is keyed by column name first and then by situation id.
		Dictionary<string, Dictionary<string, JsonData> > transposed_jsa = WRUtil.transposeJson(jsa);

		situationData = new SituationData();

		// Start cutscene
		situationData.start_cutscene_chapter_index 	= jh.get_int(    transposed_jsa, "Start Cutscene Chapter Index", situationID, -1);
		situationData.start_cutscene_dialog_index 	= jh.get_int(    transposed_jsa, "Start Cutscene Dialog Index",  situationID, -1);
		situationData.start_cutscene_talker 		= jh.get_string( transposed_jsa, "Start Cutscene Talker", 		 situationID, situationData.start_cutscene_talker);

		// Koofaak
		situationData.koofa_id[0] 					= jh.get_string(transposed_jsa, "Offer1_Character_id", situationID, string.Empty);
		situationData.koofa_id[1] 					= jh.get_string(transposed_jsa, "Offer2_Character_id", situationID, string.Empty);
		situationData.koofa_id[2] 					= jh.get_string(transposed_jsa, "Offer3_Character_id", situationID, string.Empty);
		situationData.koofa_id[3] 					= jh.get_string(transposed_jsa, "Registrator_Character_id",situationID, string.Empty);

		// Background, Light
		situationData.layout						= jh.get_string(transposed_jsa, "Layout", 			situationID, string.Empty);
		situationData.briefing_description_term		= jh.get_string(transposed_jsa, "Briefing Description", situationID, string.Empty);
		// The ResourceMax cell is split on commas into one maximum per product.
		List<float> max_resources 					= jh.get_float_list(transposed_jsa, 	  "ResourceMax",  situationID, ",".ToCharArray());
		productMaxAmounts = max_resources.ToArray();
		situationData.background 					= jh.get_string(transposed_jsa, "Background", 		situationID, string.Empty);
		situationData.light 						= jh.get_string(transposed_jsa, "Level Lights", 	situationID, string.Empty);
		// In missionFinished, -1 means no time limit; any other value ends the game once the clock
		// reaches it.
		situationData.time_limit = jh.get_int(transposed_jsa, "Time limit", situationID, 0);
		situationData.optimal_time = jh.get_int(transposed_jsa, "Optimal PlayTime", situationID, 0);
		situationData.next_character_time			= jh.get_float(transposed_jsa, "Next Character Time", situationID, 0f);



		// Score ranks
		situationData.star_score[0]					= jh.get_int(transposed_jsa["Rank1 Score"][situationID]);
		situationData.star_score[1]					= jh.get_int(transposed_jsa["Rank2 Score"][situationID]);
		situationData.star_score[2]					= jh.get_int(transposed_jsa["Rank3 Score"][situationID]);
		situationData.max_score						= jh.get_int(transposed_jsa["Max Score"][situationID]);
		situationData.reward_multiplier				= jh.get_float(transposed_jsa["Reward Multiplier"][situationID]);
		situationData.base_score_multiplier			= jh.get_int(transposed_jsa["Base Score Multiplier"][situationID]);

		// Dictionary.Add throws on a key that already exists, so loadGameData must run only once
		// per instance.
		RegionResources.Add("America", 	new List<string>());
		RegionResources.Add("Africa", 	new List<string>());
		RegionResources.Add("Europe", 	new List<string>());
		RegionResources.Add("Australia", new List<string>());
		RegionResources.Add("Asia", 		new List<string>());
		

		for(int i = 0; i < jsa.Length; i++) {
			JsonData data = jsa [i];
			// Rows that have a Scoring column carry global scoring constants; their Situation
			// column names which bonus they set, and any other name is logged as an error.
			if (!data.Keys.Contains("Scoring")) {
				continue;
			}

			string place = data["Situation"].ToString();

			switch(place) {
			case "Satisfy Bonus":
				satisfiedBonus = jh.get_int (data ["Scoring"]);
				break;
			case "Unsatisfied Malus":
				unsatisfiedMalus = jh.get_int (data ["Scoring"]);
				break;
			case "Remain Resource Bonus":
				remainingResourceBonus = jh.get_int (data ["Scoring"]);
				break;
			case "Remain Time Bonus":
				remainingTimeBonus = jh.get_int (data ["Scoring"]);
				break;
			default:
				Debug.LogError("VALAMI BUZLIK DANIABAN");
				break;
			}

		}

		resourcetypes = jh.get_string_list(transposed_jsa["ResourceTypes"][situationID], ",".ToCharArray ());
	}

	// Megadjuk az utvonalat, ahol az itemeket megtaljuk
	public string Itempath {
		get { return itempath; }
	}
	public string Prefabpath {
		get { return prefabpath; }
	}

	/// <summary>
	/// The config must be loaded here, before Start, because Start reads character_data and
	/// situationData.
	/// </summary>
	public override void Awake () {
		base.Awake ();
		MinigameDataPreLoader.preload_aid_data();

		loadCharacterData();
		loadGameData();

		instance = this;

		itempath = "Minigames/AidBgame/Items/";
		prefabpath = "Minigames/AidBgame/Prefabs/";

		_playlistName = "AidDistribution playlist";
	}
	
	// Need to add heroes proactively
	public void AddHero(AidBDistributionHero h)
	{
		heroes.Add (h);
	}
	
	/// <summary>
	/// Clears input state left over from an earlier enable and subscribes the finger handlers;
	/// OnDisable removes the same three handlers, so they are not added twice across enable cycles.
	/// </summary>
	public override void OnEnable () {
		base.OnEnable ();
		spots.Clear();
		fingerID = -1;
		grabbedHero = null;
		InputManager.m_onFingerDownCB 	+= onFingerDown;
		InputManager.m_onFingerDragCB 	+= onFingerDrag;
		InputManager.m_onFingerUpCB 	+= onFingerUp;
	}

	private void start_setting_sound(){
		switch (act_setting){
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

	public override void Start () {
		base.Start ();
		// Set up scene prefab
		if (settingPrefabs.Count > 0) {
			if (situationData.background == "Region"){
				// Random.Range on ints excludes the upper bound, so "Region" picks 0, 1 or 2; an
				// unknown background name leaves act_setting unchanged.
				act_setting = UnityEngine.Random.Range(0, 3);
			} else {
				switch(situationData.background){
					case "Jungle": 	act_setting = jungle; break;
					case "Desert": 	act_setting = desert; break;
					case "Urban": 	act_setting = urban; break;
				}
			}
			GameObject setting = Instantiate(settingPrefabs[Mathf.Min(act_setting, settingPrefabs.Count-1)]);
			setting.transform.SetParent (transform, true);
			setting.transform.position = Vector3.zero;
			setting.transform.eulerAngles = Vector3.zero;
		}

		// Lighting prefab
		if (lightingPrefabs.Count > 0) {
			int litIndx = 0;
			switch(situationData.light) {
				case "All":			litIndx = UnityEngine.Random.Range(0, lightingPrefabs.Count); break;
				case "Del": 		litIndx = 0; break;
				case "Delelott":	litIndx = 1; break;
				case "Delutan":		litIndx = 2; break;
				case "Este":		litIndx = 3; break;
				case "Reggel":		litIndx = 4; break;
			}
			GameObject lighting = Instantiate(lightingPrefabs[litIndx]);
			lighting.transform.SetParent (transform, true);
			lighting.transform.position = Vector3.zero;
			lighting.transform.eulerAngles = Vector3.zero;
		}
		// A queuetimer of zero makes the first hero spawn as soon as the clock starts.
		queuetimer = 0;
		gameTimer = -100000;
		pf.generate_graph();
		start_setting_sound();
		// Sums each character's three offers into the bar maximums by reward type; two characters
		// that each offer 2 Planet add 4 to the Planet bar.
		for (int i = 0; i < character_data[situationID].Count; ++i) {
			CharacterData character = character_data[situationID][i];
			for (int j = 0; j < 3; ++j) {
				bar_GUI.barmaxvalues[(int)character.offer_data[j].reward_type] += character.offer_data[j].reward_amount;
			}
		}

		bar_GUI.set_bars();

		// Ha role-playing, akkor elobb jatszuk vegig a role-playt
		if (_start_cutscene_dialog) {
			// With no cutscene configured, the dialog's parent object is removed and Start returns
			// early.
			if (situationData.start_cutscene_chapter_index == -1 || situationData.start_cutscene_dialog_index == -1) {
				DestroyImmediate(_start_cutscene_dialog.transform.parent.gameObject);
				return;
			}
			_start_cutscene_dialog.chapter_index    = situationData.start_cutscene_chapter_index;
			_start_cutscene_dialog.dialog_index     = situationData.start_cutscene_dialog_index;
			_start_cutscene_dialog.transform.GetChild(0).GetComponent<QueueActor>().actor_name = situationData.start_cutscene_talker;
		}
	}


	#region speech/thought bubble
	IEnumerator create_bubble(SpeechBubble_v2.Descriptor desc, string t, float delay){
		yield return new WaitForSeconds(delay);
		create_bubble_now (desc, t);
	}
	
	/// <summary>
	/// No bubble is created while a hero is being held, and in that case null is returned.
	/// </summary>
	SpeechBubble_v2 create_bubble_now (SpeechBubble_v2.Descriptor desc, string t){
		if (grabbedHero){
			return null;
		}
		SpeechBubble_v2 nsb = SpeechBubble_v2.create (desc, t, InGameGUI, false);
		bubbles.Add (nsb);
		// Returns the bubble that was just added at the end of the list.
		return bubbles[bubbles.Count - 1];
	}
	/// <summary>
	/// With a delay, the bubble is created later by a coroutine and null is returned at once; the
	/// held-hero check runs only when the delay ends.
	/// </summary>
	public SpeechBubble_v2 createBubble( SpeechBubble_v2.Descriptor desc, string t, float delay=0){
		if (delay == 0){
			return create_bubble_now (desc,t);
		} else {
			StartCoroutine(create_bubble(desc, t, delay));
		}
		return null;
	}
	
	void kill_bubbles(){
		foreach (SpeechBubble_v2 bubble in bubbles){
			if (bubble != null)
				bubble.Kill();
		}
		bubbles.Clear();
	}
	void update_bubbles(){
		// Drops entries whose object was destroyed (Unity null) or that were killed.
		bubbles.RemoveAll(b => b == null || b.Killed);
	}

	#endregion
	private List<SpeechBubble_v2> bubbles = new List<SpeechBubble_v2>();

	/// <summary>
	/// Setting the clock to zero starts the queue, the clock and the flying countdown in Update.
	/// </summary>
	public void CameraIntroFinished(){
		gameTimer = 0;
		if (canvasAnimator) {
			canvasAnimator.SetTrigger(tutorialAnimatorShowTriggerName);
		}
	}

	public override void OnDisable () {
		base.OnDisable ();
		InputManager.m_onFingerDragCB -= onFingerDrag;
		InputManager.m_onFingerUpCB   -= onFingerUp;
		InputManager.m_onFingerDownCB -= onFingerDown;
	}


	AidBSpot selected_spot = null;
	/// <summary>
	/// Runs after every Update so that the spot colours and selected_spot match this frame's finger
	/// position when releaseHero reads them.
	/// </summary>
	void LateUpdate(){
		// BAR
		bar_GUI.update_bars();

		// label
		update_bubbles();

		// aspect
		CamUtil.SetAspect();
		
		// spot.accepting.grabbedhero-nal
		selected_spot = null;
		if (playing_hero) {
			List<AidBSpot> candidates = new List<AidBSpot>();
			foreach (AidBSpot s in spots) {
				var q = s.quad;
				if (q == null)
					continue;
				var mcol  = q.material.color;
				// The && binds tighter than the ||, so a spot is lit when it accepts the hero and
				// is empty, or when the hero already occupies it.
				if (s.accept (playing_hero) && s.Occupier == null || s.Occupier == playing_hero) {
					mcol.r = mcol.g = mcol.b = mcol.a = 1;
					if (s.isInside (groundPos))
						candidates.Add(s);
				} else {
					mcol.r = mcol.g = mcol.b = 1; mcol.a = 0.10f;
				}
				q.material.color = mcol;
			}
			// A spot is only selected while a hero is being held; the candidate whose centre is
			// nearest to the ground point wins, by squared distance.
			if (grabbedHero) {
				float bestDist = 100000;
				foreach (AidBSpot s in candidates) {
					float d = (groundPos - s.transform.position).sqrMagnitude;
					if (d < bestDist) {
						bestDist = d;
						selected_spot = s;
					}
				}
			}
			if (selected_spot != null) {
				var q     = selected_spot.quad;
				var mcol  = q.material.color;
				// The selected spot is tinted green: red and blue are set to 0.5 and green to 1.
				mcol.r = mcol.g = mcol.b = 0.5f; mcol.g = 1;
				q.material.color = mcol;
			}
		} else {
			foreach (AidBSpot s in spots) {
				var q = s.quad;
				if (q == null)
					continue;
				var mcol  = q.material.color;
				mcol.r = mcol.g = mcol.b = 1; mcol.a = 0.10f;
				q.material.color = mcol;
			}
		}
		
		// ADM resource visual indicator
		int greenIndex = -1;
		if (selected_spot != null && selected_spot is AidBConsumerSpot) {
			// productIndex is 1-based; a consumer spot with productIndex 2 turns colorizer[1]
			// green.
			greenIndex = (selected_spot as AidBConsumerSpot).productIndex - 1;
		}
		
		for (int i = 0; i < productMaxAmounts.Length; ++i){
			if (colorizer[i] == null) continue;
			
			// Green takes priority over red, so a product that has run out still shows green while
			// its spot is selected.
			if (i == greenIndex){
				colorizer[i].switch_green();
			}
			else if (productMaxAmounts[i] <= 0){
				colorizer[i].switch_red();
			}
			else {
				colorizer[i].switch_normal();
			}
		}
	}
	
	[SerializeField]
	private float queuetimer;
	private int act_setting;
	// flying
	[SerializeField]
	private float 		flyingt = 200000;
	public override void Update () {
		base.Update ();
		// flying
		if (gameTimer >= 0) {
			flyingt -= GameEngine.DT;
			// The countdown only resets to 2 seconds when it runs out while heroes are present.
			if (flyingt <= 0 && heroes.Count > 0) {
				flyingt = 2;
			}
		}
		// ADM counting
		for (int i = 0; i < productAmountDisplay.Length; ++i) {
			if (productAmountDisplay[i] == null)
				continue;
			// The amount is cut down to a whole number before display, so 12.7 shows as "12".
			float v = (int)productMaxAmounts[i];
			productAmountDisplay[i].text = v.ToString();
			if (productMaxAmounts[i] == 0)
				productAmountDisplay[i].color = Color.red;
		}

		// Queue
		if (gameTimer >= 0 && character_index < max_character_count && queue) {
			queuetimer -= GameEngine.DT;
			if (queuetimer <= 0) {
				queue.createNewHero();
				queuetimer = situationData.next_character_time;
			}
		}

		// check mission satisfaction
		if (missionFinished()) {
			finishGame();
		} else if (gameTimer >= 0 && !start_cutscene_running) {
			gameTimer += GameEngine.DT;
		}
	}
	
	#region Input
	
	[SerializeField]
	private int    				fingerID = -1;
	[SerializeField]
	private Vector3				fingerPos = new Vector3(0, 0, 0);
	[SerializeField]
	private Vector3				groundPos = Vector3.zero;
	
	public Vector3  FingerPos { get { return fingerPos; } }
	public Vector3  GroundPos { get { return groundPos; } }
	
	public float grab_height = 1.5f;
	/// <summary>
	/// The screen ray is cut against a horizontal plane at grab height to get fingerPos, then
	/// against the y = 0 plane to get groundPos; for a child the height is scaled, so 1.5 with a
	/// scale of 0.7 gives 1.05.
	/// </summary>
	void setHeroAndGroundPos(Vector2 sp, AidBDistributionHero h) {
		Ray wr = Camera.main.ScreenPointToRay (sp);
		Vector3 height = transform.position;
		height.y = grab_height;
		if (h && h.mc.age == character_age.child){
			height.y *= CharacterGenerator.instance.child_body_scale;
		}
		Plane heroPlane = new Plane(Vector3.up, height);
		float dhero = 0;
		if (heroPlane.Raycast(wr, out dhero)) {
			fingerPos = wr.origin + dhero * wr.direction;
		}
		// With the normal pointing up, a distance of zero moves the plane to y = 0.
		heroPlane.distance = 0;
		if (heroPlane.Raycast(wr, out dhero)) {
			Vector3 groundpos = wr.origin + dhero * wr.direction;
			groundpos.y = 0;
			groundPos = groundpos;
		}
	}
	
	public void onFingerUp(FingerInput finger) {
		// Only the finger that started the grab can release it; fingerID -1 means no finger is
		// being tracked.
		if (fingerID != finger.m_fingerID)
			return;
		
		fingerID = -1;
		releaseHero ();
	}
	public void onFingerDown(FingerInput finger) {
		// A second finger is ignored while one is already tracked.
		if (fingerID != -1)
			return;
		fingerID = finger.m_fingerID;
		grabHero (finger.m_screenPosition);
		setHeroAndGroundPos (finger.m_screenPosition, grabbedHero);
	}
	public void onFingerDrag(FingerInput finger) {
		if (fingerID != finger.m_fingerID)
			return;
		setHeroAndGroundPos (finger.m_screenPosition, grabbedHero);
		dragHero ();
	}
	/// <summary>
	/// Picks the hero whose projected head centre is nearest the touch and lies within the head's
	/// projected radius; the radius comes from projecting a point one head radius to the camera's
	/// right, and bestDist starts at 10000 squared pixels, which is 100 pixels.
	/// </summary>
	void grabHero(Vector2 sp) {
		if (GameEngine.instance._isDialogActive) {
			return;
		}
		if (grabbedHero != null) {
			return;
		}
		float bestDist = 10000;
		foreach (AidBDistributionHero h in heroes) {
			Transform t = h.mc.head_collider.transform;
			Vector2 top = Camera.main.WorldToScreenPoint (t.position);
			Vector2 side = Camera.main.WorldToScreenPoint (t.position + Camera.main.transform.right * (h.mc.head_collider.radius * t.lossyScale.x));
			float headRadiusSqr = (top - side).sqrMagnitude;
			float d = (top - sp).sqrMagnitude;
			if (d < bestDist && d < headRadiusSqr) {
				bestDist = d;
				grabbedHero = h;
			}
		}
		if (grabbedHero) {
			// The hero can refuse the grab through onGrab; in that case nothing is held and the
			// bubbles stay.
			if (!grabbedHero.onGrab()){
				grabbedHero = null;
				return;
			}
			kill_bubbles();
		}
		followRate = 1;
		dragHero ();
	}
	void dragHero() {
		if (grabbedHero == null) {
			return;
		}
	}
	
	/// <summary>
	/// With justDrop set, the hero is let go without taking a spot; otherwise it takes the spot
	/// that LateUpdate selected last.
	/// </summary>
	public void releaseHero(bool justDrop=false) {
		if (grabbedHero == null) {
			return;
		}
		AidBSpot spot = null;
		if (!justDrop)
			spot = selected_spot;
		if (spot != null) {
			grabbedHero.occupyslot(spot);
		}
		grabbedHero.onRelease();
		grabbedHero = null;
	}
	#endregion


	private float base_score;
	private float punishment_score;
	private float timebonus;
	private float resourcebonus;

	/// <summary>
	/// Latched by finishGame so that scoring and GameEngine.missionFinished run only once.
	/// </summary>
	private bool finishgamecalled = false;

	[SerializeField]
	private float sumneedpercent;
	public float sumsatisfied = 0;
	[SerializeField]
	private float sumunsatisfied;

	/// <summary>
	/// Ends the game when finishGame has already run, when a time limit other than -1 is reached,
	/// or when every character has been generated and no heroes remain.
	/// </summary>
	private bool missionFinished()
	{
		if(finishgamecalled) {
			return true; // annak ellenere, hogy nincs vege, ne inditsunk el uj kodot
		}
		// Időkeret esetén
		if(situationData.time_limit != -1 && situationData.time_limit <= gameTimer) {
			return true;
		}
		if (heroes.Count == 0 && character_index == max_character_count) {
			return true;	
		}
		return false;
	}
	
	public void heroExited(AidBDistributionHero h) {
		// Heroes not in the list are ignored, so repeated exit calls for the same hero count once.
		if (heroes.Contains(h)) {
			heroes.Remove (h);
			if (playing_hero == h) {
				playing_hero = null;
				foreach (var k in koofa) {
					k.register = false;
				}
			}
			sumneedpercent++;
			sumunsatisfied = sumunsatisfied;
		}
	}
	
	public override void AbortGame(){
		// An abort reports an empty breakdown and zero for every pillar, and only when a
		// GameEngine instance exists.
		ResourceBundle bundle = new ResourceBundle(new List<KeyValuePair<string, int>>());
		bundle.maxScore = situationData.max_score;
		bundle.ranks = situationData.star_score;
		bundle.pillarScores[WRResource.Type.Planet] = 0;
		bundle.pillarScores[WRResource.Type.Manpower] = 0;
		bundle.pillarScores[WRResource.Type.Assets] = 0;
		if (GameEngine.instance) {
			GameEngine.instance.missionFinished(bundle);
		}
	}
	/// <summary>
	/// loadGameData passes its own defaults for most fields, so these initial values matter mainly
	/// for fields it does not read and for start_cutscene_talker, which it passes through.
	/// </summary>
	public class SituationData {
		public int		base_score_multiplier;
		public int		difficulty;
		/// <summary>
		/// Three ascending thresholds that getRank and finishGame compare the score against.
		/// </summary>
		public int[]	star_score 					= {0, 1, 2};
		public int		max_score 					= 4;
		public float	reward_multiplier			= 2f;
		public string 	layout 						= "b1";
		public string 	background 					= "Desert";
		public string	light 						= "All";
		public string  	briefing_description_term 	= "Uninited AidB Briefing Description";
		public int		time_limit 					= -1;
		public int 		optimal_time 				= 120;
		public int 		start_cutscene_chapter_index= 1;
		public int 		start_cutscene_dialog_index	= 1;
		public string	start_cutscene_talker 		= "professor";
		public string[]  koofa_id 					= new string[4];
		public float	next_character_time 		= 15f;

		public float	resource_multiplier 		= 1.5f;
	}

	public class CharacterData {
		public string situation_id 	= "s1";
		public string actor_name 	= "professor";
		public string entry_text;
		public string registration_text;
		public string exit_text;
		public string exit_reaction;
		public List<int> exit_anim		 	= new List<int>{1,1,1};
		/// <summary>
		/// Four entries: the three offers and a fourth slot used only for the registrator reaction.
		/// </summary>
		public KoofaData[] offer_data 		= new KoofaData[]{new KoofaData(), new KoofaData(), new KoofaData(), new KoofaData()};

		public class KoofaData {
			public string 				entry_reaction;
			public string 				registration_reaction;
			public WRResource.Type		reward_type;
			public int 					reward_amount	 		= 1;
		}
	}
	
	/// <summary>
	/// With bar texts 3, 5 and 2 and a multiplier of 50, the base score is 500; with an optimal
	/// time of 120 and a clock of 90, the time bonus is 30 times remainingTimeBonus.
	/// </summary>
	public void finishGame() {
		if(finishgamecalled) {
			return; // annak ellenere, hogy nincs vege, nehogy dupla kod induljon
		}
		finishgamecalled = true;

		int rewardscore = int.Parse(bar_GUI.barTexts[0].text) + int.Parse(bar_GUI.barTexts[1].text) + int.Parse(bar_GUI.barTexts[2].text);

		base_score = situationData.base_score_multiplier * rewardscore;

		// Without a time limit, the optimal play time is used as the reference for the time bonus.
		float time_top = situationData.time_limit == -1 ? situationData.optimal_time : situationData.time_limit;
		
		float t = time_top - gameTimer;
		// Running over time gives no time bonus rather than a negative one.
		if (t < 0) t = 0;
		timebonus = t * remainingTimeBonus;
		
		List<KeyValuePair<string, int>> breakDown = new List<KeyValuePair<string, int>>();
		
		int baseScore = (int)base_score;
		int timeBonus = (int)timebonus;
		
		// ResourceBundle összeállítása
		ResourceBundle bundle = new ResourceBundle(breakDown);
		bundle.maxScore = situationData.max_score;
		bundle.ranks = situationData.star_score;


		breakDown.Add(new KeyValuePair<string, int>("Base Score",(int)base_score));
		// The time bonus appears in the breakdown only when it is above zero.
		if (timebonus > 0f) {
			breakDown.Add (new KeyValuePair<string, int> ("Time Bonus", (int)timebonus));
		}
		// Ha nem elegendő a jatekos pontszama, akkor az osszes kept nullara allitjuk
		if (baseScore + timeBonus >= situationData.star_score[0]) {
			bundle.pillarScores[WRResource.Type.Planet]   = (int)(float.Parse(bar_GUI.barTexts[0].text) * situationData.reward_multiplier);
			bundle.pillarScores[WRResource.Type.Manpower] = (int)(float.Parse(bar_GUI.barTexts[1].text) * situationData.reward_multiplier);
			bundle.pillarScores[WRResource.Type.Assets]   = (int)(float.Parse(bar_GUI.barTexts[2].text) * situationData.reward_multiplier);
		} else {
			bundle.pillarScores[WRResource.Type.Planet]   = 0;
			bundle.pillarScores[WRResource.Type.Manpower] = 0;
			bundle.pillarScores[WRResource.Type.Assets]   = 0;
		}
		GameEngine.instance.missionFinished(bundle);
	}
	
	/// <summary>
	/// The init methods set the slider maximum and jump to zero without animation; the set methods
	/// animate, and only when the value actually changes.
	/// </summary>
	public void initHappySlider(float total){
		if (happySlider) {
			happySlider.maxValue = total;
			happySlider.setValueInstant(0);
		}
	}
	
	public void initSadSlider(float total){
		if (sadSlider) {
			sadSlider.maxValue = total;
			sadSlider.setValueInstant(0);
		}
	}
	
	public void initSliders(float totalNeeds){
		if (happySlider) {
			happySlider.maxValue = totalNeeds;
			happySlider.setValueInstant(0);
		}
		if (sadSlider) {
			sadSlider.maxValue = totalNeeds;
			sadSlider.setValueInstant(0);
		}
	}
	
	public void setHappySlider(float val){
		if (happySlider && happySlider.value != val)
			happySlider.setValueShowDifference (val, true);
	}
	
	public void setSadSlider(float val){
		if (sadSlider && sadSlider.value != val)
			sadSlider.setValueShowDifference (val, true);
	}
	
	public void setSliders(float satisfiedNeeds, float unsatisfiedNeeds){
		if (happySlider) {
			if(happySlider.value != satisfiedNeeds)
				happySlider.setValueShowDifference (satisfiedNeeds, true);
		}
		if (sadSlider && sadSlider.value != unsatisfiedNeeds)
			sadSlider.setValueShowDifference (unsatisfiedNeeds, true);
	}

	public GameObject getGuiRoot()
	{
		return InGameGUI;
	}
	/// <summary>
	/// Looks up the icon by its hierarchy path; other types, or an icon missing from the scene,
	/// give null.
	/// </summary>
	public static GameObject getRewardElement(WRResource.Type type) {
		switch(type)
		{
		case WRResource.Type.Planet:
			return GameObject.Find("Planet Bar/Icon");
		case WRResource.Type.Manpower:
			return GameObject.Find("Manpower Bar/Icon");
		case WRResource.Type.Assets:
			return GameObject.Find("Assets Bar/Icon");
		}
		return null;
	}
}

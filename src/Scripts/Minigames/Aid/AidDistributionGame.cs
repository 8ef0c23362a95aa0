/*
 * Runs a drag-and-drop distribution minigame, with a recycle variant when RecycleGame is set, in
 * which the player picks up queued characters and drops them onto spots. Awake preloads data and
 * calls loadGameData, which reads this situation's column from a JSON table into situationData, a
 * list of needs (pairs of product indexes), reward values and product amounts, then sizes the
 * reward sliders from those needs. Start instantiates the setting and lighting prefabs, reorders
 * the needs, copies queue parameters onto the queues and builds the pathfinding graph. Update
 * releases characters from the queues on a timer and advances the game clock; LateUpdate
 * highlights spots for the grabbed character and refreshes product colours and progress sliders.
 * heroExited adds up satisfied and unsatisfied amounts, and finishGame turns them into a score and
 * pillar rewards passed to GameEngine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

using Random = UnityEngine.Random;
using LitJson;
using EventType = WRResource.Type;
using ResRew = AidDistributionGame.NeedRewardValues;

public class AidDistributionGame : Minigame
{

    /*****************************************************************
     *  RECYCLE GAME VARIABLES
     *  
     * *****************************************************************/
    const int jungle = 0, desert = 1, urban = 2;
    /// <summary>
    /// Index into both queue and situationData.queueParams of the queue that releases the next
    /// character; Update advances it cyclically and skips queues whose params are not marked
    /// needed.
    /// </summary>
    int queueindex = 0;
    public bool RecycleGame;
    [Header("Recycle Parameters")]
    public GameObject GarbageFolder;
    /// <summary>
    /// Number of GarbageFolder children already activated by show_garbage, which turns them on in
    /// child order.
    /// </summary>
    int actGarbage;
    public GameObject smileyGUI;
    public UnityEngine.UI.Text HalszamGUI;
    public GameObject Garbage;
    [Header("General")]
    public GameObject batyu_prefab;
    public GameObject planetRewardElement;
    public GameObject manpowerRewardElement;
    public GameObject assetsRewardElement;
    /// <summary>
    /// Round-robin cursor over Garbage's children used by generate_garbage_slot.
    /// </summary>
    int actslot = 0;
    /// <summary>
    /// Creates an empty object carrying a RecycleGarbageSlot under the Garbage child at actslot,
    /// then advances actslot modulo the child count. With 3 children, successive calls use children
    /// 0, 1, 2, 0, and so on. Garbage must have at least one child, because GetChild on an empty
    /// transform throws.
    /// </summary>
    public RecycleGarbageSlot generate_garbage_slot()
    {
        GameObject slotParent = Garbage.transform.GetChild(actslot).gameObject;
        GameObject slotObject = new GameObject("Garbage Drop Slot");
        RecycleGarbageSlot slot = slotObject.AddComponent<RecycleGarbageSlot>();
        slotObject.transform.SetParent(slotParent.transform, false);
        actslot = (actslot + 1) % Garbage.transform.childCount;
        return slot;
    }
    /// <summary>
    /// Each call reveals one more hidden garbage child. Once every child is shown, or when no
    /// GarbageFolder is assigned, the call does nothing.
    /// </summary>
    public void show_garbage()
    {
        if (GarbageFolder && actGarbage < GarbageFolder.transform.childCount)
        {
            GarbageFolder.transform.GetChild(actGarbage).gameObject.SetActive(true);
            actGarbage++;
        }
    }
	public GameObject InGameGUI;
    public Animator canvasAnimator;
    /// <summary>
    /// Reads the Canvas component from InGameGUI on every access.
    /// </summary>
    public override Canvas canvas { get { return InGameGUI.GetComponent<Canvas>(); } }

    public ShoppingCartSlider happySlider;
    public ShoppingCartSlider sadSlider;
    public GameObject EndScoreGUI;
    public UnityEngine.UI.Text BaseScore, Malus, TimeBonus, ResourceBonus, TotalScore, Rank;

    public float characterSizeMultiplier = 1;
    /// <summary>
    /// get_character_id hands out character_list entries in order (loadGameData shuffles the list).
    /// Once the list is used up, every further call returns "professor".
    /// </summary>
    int _character_index = 0;
    public string get_character_id()
    {
        if (_character_index < situationData.character_list.Count)
            return situationData.character_list[_character_index++];
        return "professor";
    }

    /// <summary>
    /// Running reward totals per resource type, increased by appendRewardValue and shown in the
    /// reward elements. Awake sets all three keys to 0 so that += works, and finishGame scales them
    /// by reward_multiplier only when the score reaches star_score[0].
    /// </summary>
    private Dictionary<WRResource.Type, int> pillarScores = new Dictionary<WRResource.Type, int>();

    public float fastForwardGameSpeed = 4;
    /// <summary>
    /// In recycle mode, LateUpdate divides sumunsatisfied by this value: the whole quotient is
    /// shown in HalszamGUI and the remainder drives the sad slider. Example: with 5 and
    /// sumunsatisfied 12, the text shows 2 and the slider gets 5 - 2 = 3.
    /// </summary>
    public float halValtoSzam = 5;

    /// <summary>
    /// Reset to 1 on every successful grab in grabHero.
    /// </summary>
    private float followRate = 1;
    public float FollowRate { get { return followRate; } set { followRate = value; } }
    public float followRateIncSpeed = 2;
    public float maxPullDistance = 2;

    /*
     EREDETI VALTOZOK
     * */
	private float gameTimer = 0;
    public float GameTime { get { return gameTimer; } }
	/// <summary>
	/// Set in Awake; GetNeed callers and the Awake display loop reach the game through it.
	/// </summary>
	public static AidDistributionGame instance = null;
	public AidDistributionHero heroPrefab;
	private AidDistributionHero grabbedHero;
	public AidDistributionGame.SituationData situationData;

    public List<GameObject> settingPrefabs = new List<GameObject>();
    public List<GameObject> lightingPrefabs = new List<GameObject>();
    string itempath;
    string prefabpath;

    public string Itempath { get { return itempath; } }
    public string Prefabpath { get { return prefabpath; } }

    public Color ScoreColorBad = new Color(0, 0, 0, 1.0f), ScoreColorGood = new Color(1, 1, 1, 1);
    /// <summary>
    /// Scoring weights used by calcScore; loadGameData overwrites each one from a table row that
    /// names it.
    /// </summary>
    public float satisfiedBonus = 100.0f, unsatisfiedMalus = 150.0f, remainingResourceBonus = 200, remainingTimeBonus = 200;
    public Vector3 guiPosOffsetLeft = Vector3.zero;
    public Vector3 guiPosOffsetRight = Vector3.zero;
    public Vector3 guiPosOffsetUp = Vector3.zero;
    public Vector3 guiPosOffsetDown = Vector3.zero;
    public float slotSize = 3; // minden slot negyzet alaku, fix meretu, ezzel fognak hozza igazodni a geometriak
    public float characterRadius = 1;

    /// <summary>
    /// needindex counts the characters registered through AddHero, and Update stops releasing once
    /// it reaches needs.Count. nextneedindex counts the needs handed out by GetNeed, which reads
    /// them starting at needstartindex and wrapping around needs.
    /// </summary>
    private int needindex, nextneedindex, needstartindex;

    public List<AidDistributionHero> heroes = new List<AidDistributionHero>();
    public List<AidQueue> queue = new List<AidQueue>();

    private List<AidSpot> spots = new List<AidSpot>();

	private float queuetimer = 0;

    public List<string> resourcetypes = new List<string>();

    public float consumeSpeed = 0.1f;
    /// <summary>
    /// Amount of each product, by zero-based product index. The constructor sets every entry to
    /// 10000; in aid mode loadGameData recomputes the first three from the needs. The displays show
    /// it, LateUpdate paints a product red when it is at or below 0, and calcScore turns the first
    /// three into the resource bonus.
    /// </summary>
    private float[] productMaxAmounts = new float[4];
    public float[] ProductMaxAmounts { get { return productMaxAmounts; } }
    public UnityEngine.UI.Text[] productAmountDisplay = new UnityEngine.UI.Text[4];

    /// <summary>
    /// One colorizer per product. Awake creates it only for displayed products whose item prefab
    /// loads, so null entries are skipped in LateUpdate.
    /// </summary>
    AidResourceColorizer[] colorizer = new AidResourceColorizer[4];

    /// <summary>
    /// The 10000 default stays in recycle mode; in aid mode the first three entries are replaced
    /// during loadGameData.
    /// </summary>
    AidDistributionGame()
    {
        for(int i = 0; i < productMaxAmounts.Length; ++i)
        {
            productMaxAmounts[i] = 10000;
        }
    }


    int act_setting;
    private AidSpot selected_spot;

    private Pathfinder pf = new Pathfinder();

    /// <summary>
    /// Static copy of slotSize, refreshed only when OnDrawGizmos runs; until then it keeps 3.
    /// </summary>
    public static float ss = 3;

    /// <summary>
    /// Game time at which the next smog object is spawned; -1 means none is scheduled yet, and
    /// LateUpdate then schedules one.
    /// </summary>
    private float smog_time = -1;
    public float grab_height = 1.5f;
    GameObject smoggame;
    private GameObject fast_forward_instance;
    public UnityEngine.UI.Image ff_villogo;

    public Pathfinder PathFinder
    {
        get
        {
            return pf;
        }
    }

	/// <summary>
	/// Editor gizmo: keeps ss in sync with slotSize and draws the grab radius around the held
	/// character.
	/// </summary>
	private void OnDrawGizmos()
    {
        ss = slotSize;
		if(grabbedHero != null) // not null
		{
			GizmosExtra.drawCircle(grabbedHero.transform.position, Vector3.up, characterRadius, 30);
		}
	}


    public void setSuccessRate()
    {
        _rank = getRank();
    }

    /******************************************************************
     * Utils
     * 
     * ****************************************************************/

	public void AddSpot(AidSpot s)
	{
        spots.Add(s);
	}

	public void RemoveSpot(AidSpot s)
	{
        spots.Remove(s);
	}

    /// <summary>
    /// Reports whether a spot is used in this situation. A consumer spot is looked up in the
    /// resource slot list of its product (productIndex is 1-based, so it is reduced by 1);
    /// security, registration and waiting spots are looked up in their own lists, and any other
    /// type counts as needed. Example: productIndex 2 and index 3 with available_resource_slots[1]
    /// = {1,3} returns true.
    /// </summary>
    public bool isSlotNeeded(AidSpot s)
    {
        switch (s.Type)
        {
            case AidSpot.eType.consume:
                AidConsumerSpot consumer = s as AidConsumerSpot;
                if (situationData.available_resource_slots[consumer.productIndex - 1].Contains(consumer.index))
                {
                    return true;
                }
                return false;
            case AidSpot.eType.dangerous:
                return situationData.available_security_slots.Contains(s.index);
            case AidSpot.eType.distributor:
                return situationData.available_registration_slots.Contains(s.index);
            case AidSpot.eType.waiting:
                return situationData.available_waiting_slots.Contains(s.index);
        }
        return true;
    }


    public AidDistributionHero GrabbedHero { get { return grabbedHero; } }

	/// <summary>
	/// A character's demand: a and b are 1-based product indexes, and 0 means no product. (a,0) is
	/// a single need, (a,b) with b &gt;= a is a double need, and (0,0) comes from the "Spec Terror"
	/// count and asks for nothing.
	/// </summary>
	private struct Need
	{
		public Need(int _a, int _b)
		{
			a = _a;
			b = _b;
		}
		public int a,b;
	}
		

	/// <summary>
	/// Loads the recycle or aid table, parses it as an array of rows, and transposes it so that
	/// every lookup reads jsonCols[column][situationID]. An empty situationID falls back to "s1".
	/// </summary>
	public void loadGameData()
	{
        if(situationID == string.Empty)
        {
            situationID = "s1";
        }
		string path = RecycleGame ? "Config/Recycle_Game" : "Config/Aid_Game";
        TextAsset f = Resources.Load<TextAsset>(path);
		JsonData[] data = JsonMapper.ToObject<JsonData[]>(f.text);

        Dictionary<string, Dictionary<string, JsonData>> jsonCols = WRUtil.transposeJson(data);

		situationData = new AidDistributionGame.SituationData ();

        var s = situationData;

        IJsonWrapper retrieveWrapper = null;

        int index = 1;
        Dictionary<string, JsonData> current_dict;
        // Reads "Queue1 Start Time:Char", "Queue2 …" and so on until a column is missing. A value
        // such as "3.5:2" marks the queue as needed with start_time 3.5 and start_character_count
        // 2. A value without exactly one colon leaves the queue not needed, and an unparsable part
        // ends up as 0 through TryParse.
        while (jsonCols.TryGetValue("Queue" + index + " Start Time:Char", out current_dict))
        {
            retrieveWrapper = current_dict[situationID];
            var str = retrieveWrapper.ToString();
            var options = str.Split(":"[0]);
            
            s.queueParams.Add(new AidDistributionGame.SituationData.cQueueParams());
            s.queueParams[index - 1] = new SituationData.cQueueParams();
            s.queueParams[index - 1].needed = options.Length == 2;
            if(s.queueParams[index - 1].needed)
            {
                float.TryParse(options[0], out s.queueParams[index - 1].start_time);
                int.TryParse(options[1], out s.queueParams[index - 1].start_character_count);
            }
            index++;
        }

        s.layout = jh.get_string(jsonCols, "Layout", situationID);
        s.briefing_description_term = jh.get_string(jsonCols, "Briefing Description", situationID);
        s.background = jh.get_string(jsonCols, "Background", situationID);
        s.light = jh.get_string(jsonCols, "Level Lights", situationID);
        s.time_limit = jh.get_int(jsonCols, "Time limit", situationID);
        s.optimal_time = jh.get_int(jsonCols, "Optimal PlayTime", situationID);
        s.next_character_time = jh.get_float(jsonCols, "Next Character Time", situationID);

        s.available_waiting_slots = jh.get_int_list(jsonCols["Waiting Slots"][situationID], ",".ToCharArray());
        s.available_registration_slots = jh.get_int_list(jsonCols["Registration Slots"][situationID], ",".ToCharArray());
        s.available_security_slots = jh.get_int_list(jsonCols["Security Slot"][situationID], ",".ToCharArray());
        
        s.character_list = jh.get_string_list(jsonCols["Characters"][situationID], ",".ToCharArray());


        // Shuffled so that get_character_id hands characters out in random order.
        MathUtil.randomize_list(s.character_list);


        // All six product slot lists start empty, so products without a "Resource SlotN" column
        // get empty lists instead of null. The reading loop stops at the first missing column
        // number.
        for(int i = 0; i < s.available_resource_slots.Length; i++)
        {
            s.available_resource_slots[i] = new List<int>();
        }
        index = 1;
        while (jsonCols.TryGetValue("Resource Slot" + index, out current_dict))
        {
            retrieveWrapper = current_dict[situationID];
            s.available_resource_slots[index - 1] = jh.get_int_list(retrieveWrapper, ",".ToCharArray());
            index++;
        }

        float resourceMultiplier = jh.get_float(jsonCols["ResourceMultiplier"][situationID]);

        // Number of product types: 4 in recycle mode, 3 in aid mode.
        int need_types = RecycleGame ? 4 : 3;

        index = 0; // szamolo valtozo
        // needcount totals the product units demanded: each single need adds 1 and each double
        // need adds 2. Start uses it as the slider maximum.
        needs.Clear();
        for (int i = 1; i <= need_types; i++)
        {
            // "NeedI_Chars" gives the number of single-need characters for product I; for example,
            // 3 in Need2_Chars adds three (2,0) needs.
            int cnt = jh.get_int(jsonCols["Need" + i + "_Chars"][situationID]);
            for( int j = 0; j < cnt; j++)
            {
                needs.Add(new Need(i, 0));
                ++needcount;
            }
        }

        // One reward entry per need type, stored at index type - 1. Each comma-separated item such
        // as "Planet 5" is split on a space; unknown names are ignored, and a non-numeric amount
        // makes int.Parse throw.
        needRewardValues.Clear();

		for (int i = 1; i <= need_types; i++) {
            var rewards = jh.get_string_list(jsonCols["Need" + i + " Reward"][situationID], ",".ToCharArray());
            var thatNeedsRewardValues = new Dictionary<EventType, int>();
            foreach (string reward in rewards)
            {
                string[] reward_options = reward.Split(" ".ToCharArray());
                switch (reward_options[0])
                {
                    case "Planet": thatNeedsRewardValues[EventType.Planet] = int.Parse(reward_options[1]); break;
                    case "Manpower": thatNeedsRewardValues[EventType.Manpower] = int.Parse(reward_options[1]); break;
                    case "Assets": thatNeedsRewardValues[EventType.Assets] = int.Parse(reward_options[1]); break;
                }
            }
            needRewardValues.Add(new NeedRewardValues(thatNeedsRewardValues));
		}

		// Double needs for every pair with a <= b, read from columns such as "Need13_Chars". a ==
		// b is allowed and means two units of the same product.
		for(int a = 1; a <= need_types; a++)
		{
			for(int b = a; b <= need_types; b++)
			{
				int cnt = jh.get_int(jsonCols["Need"+a+b+"_Chars"][situationID]);
				for(int i = 0; i < cnt; i++)
				{
					needs.Add(new Need(a,b));
					needcount += 2;
				}
			}
		}
		 
		// (0,0) needs add to needs.Count, so one extra character is released for each, but they
		// add nothing to needcount or to product amounts.
		int spec_count = jh.get_int(jsonCols["Spec Terror"][situationID]);
		for(int j = 0; j < spec_count; j++)
		{
			needs.Add(new Need(0,0));
		}

        // In aid mode, each product's amount is the number of units demanded across all needs
        // times resourceMultiplier. Example: needs (1,0), (1,2) and (2,2) count 2, 3 and 0 units;
        // with a multiplier of 1.5 the amounts become 3, 4.5 and 0.
        if(!RecycleGame)
        {
            productMaxAmounts[0] = productMaxAmounts[1] = productMaxAmounts[2] = 0;
            foreach (Need n in needs)
            {
                if (n.a > 0)
                {
                    productMaxAmounts[n.a - 1]++;
                }
                if (n.b > 0)
                {
                    productMaxAmounts[n.b - 1]++;
                }
            }
            for (int i = 0; i < need_types; i++)
            {
                productMaxAmounts[i] *= resourceMultiplier;
            }
        }


        // Optional columns. A -1 index means no start cutscene, and Start then destroys the dialog
        // object.
        s.start_cutscene_chapter_index = jh.get_int(jsonCols, "Start Cutscene Chapter Index", situationID,-1);
        s.start_cutscene_dialog_index = jh.get_int(jsonCols, "Start Cutscene Dialog Index", situationID, -1);
        s.start_cutscene_talker = jh.get_string(jsonCols, "Start Cutscene Talker", situationID, s.start_cutscene_talker);

		// Score thresholds; finishGame compares the final score with star_score[0] to decide
		// whether pillar rewards are paid.
		s.star_score[0] = jh.get_int(jsonCols["Rank1 Score"][situationID]);
        s.star_score[1] = jh.get_int(jsonCols["Rank2 Score"][situationID]);
        s.star_score[2] = jh.get_int(jsonCols["Rank3 Score"][situationID]);

        s.base_score_multiplier = jh.get_int(jsonCols["Base Score Multiplier"][situationID]);
		s.max_score = jh.get_int(jsonCols["Max Score"][situationID]);
		s.bonus_limit = jh.get_int(jsonCols["Bonus Limit"][situationID]);
		s.reward_multiplier = jh.get_float(jsonCols["Reward Multiplier"][situationID]);

        // Optional smog columns. The default count of 0 disables smog spawning in LateUpdate.
        s.smog_count = jh.get_int(jsonCols, "SmogEnabled", situationID, 0);
        s.smog_time_min = jh.get_float(jsonCols, "SmogTimeMin", situationID, 0);
        s.smog_time_max = jh.get_float(jsonCols, "SmogTimeMax", situationID, 0);

		// Scoring weights come from scanning the raw rows, not the situation columns: any row with
		// a "Scoring" key names in its "Situation" field which weight it sets. These values
		// therefore apply to every situation.
		for(int i = 0; i < data.Length; ++i)
		{
			JsonData d = data[i];

			if(d.Keys.Contains("Scoring"))
			{
				var scoringSituationType = d["Situation"].ToString ();

                var scoringSituationValue = d["Scoring"];
				
				switch(scoringSituationType)
				{
					case "Satisfy Bonus": 
                        satisfiedBonus = jh.get_int(scoringSituationValue);
					break;
					case "Unsatisfied Malus": 
                        unsatisfiedMalus = jh.get_int(scoringSituationValue);
					break;
					case "Remain Resource Bonus": 
                        remainingResourceBonus = jh.get_int(scoringSituationValue);
					break;
					case "Remain Time Bonus": 
                        remainingTimeBonus = jh.get_int(scoringSituationValue);
					break;
					default:
					Debug.LogError("VALAMI BUZLIK DANIABAN");
					break;
				}
			}
		}

        // Product names by product index; Awake builds each product's item prefab path as itempath
        // + name + "s".
        List<string> resources = jh.get_string_list(jsonCols["ResourceTypes"][situationID], ",".ToCharArray());
		resourcetypes = resources;

        // The first smog time is min + Random[0, 1/count) × (max − min), so more smog events pull
        // the first one earlier. Example: min 10, max 40 and count 2 give a time in [10, 25).
        if(s.smog_count>0)
        {
            float ef = s.smog_time_max - s.smog_time_min;
            smog_time = s.smog_time_min + Random.Range(0,1.0f/s.smog_count) * ef;
        }
    }

	/// <summary>
	/// loadGameData must run before the reward maxima are summed, because it rebuilds needs and
	/// needRewardValues.
	/// </summary>
	public override void Awake()
	{
		base.Awake ();

        // With the generator's nelegyenpillar flag, the smiley and the three reward elements are
        // hidden by alpha only, so appendRewardValue can still update them.
        if (GameEngine.minigame_generator && GameEngine.minigame_generator.nelegyenpillar)
        {
            if (smileyGUI)
            {
                smileyGUI.SetActive(false);
            }
            planetRewardElement.GetComponent<CanvasGroup>().alpha = 0.0f;
            assetsRewardElement.GetComponent<CanvasGroup>().alpha = 0.0f;
            manpowerRewardElement.GetComponent<CanvasGroup>().alpha = 0.0f;
        }

        if (RecycleGame)
        {
            MinigameDataPreLoader.preload_recycle_data();
        }
        else
        {
            MinigameDataPreLoader.preload_aid_data();
        }

        loadGameData();

        // Sums the reward values of every product unit across all needs to get each slider's
        // maximum. A (1,2) need adds the rewards of need type 1 and of need type 2, and a (0,0)
        // need adds nothing. Example: type 1 giving Planet 2 and needs (1,0) and (1,1) give a
        // Planet maximum of 6.
        int planets = 0, mps = 0, assets = 0;
        foreach(Need need in needs)
        {
            int[] nd = { need.a, need.b};
            foreach(int a in nd)
            {
                if( a > 0)
                {
                    foreach(var p in needRewardValues[a-1].values)
                    {
                        switch(p.Key)
                        {
                            case WRResource.Type.Planet: planets += p.Value; break;
                            case WRResource.Type.Manpower: mps += p.Value; break;
                            case WRResource.Type.Assets: assets += p.Value; break;
                        }
                    }
                }
            }
        }
        planetRewardElement.GetComponentInChildren<UnityEngine.UI.Slider>().minValue = 0;
        manpowerRewardElement.GetComponentInChildren<UnityEngine.UI.Slider>().minValue = 0;
        assetsRewardElement.GetComponentInChildren<UnityEngine.UI.Slider>().minValue = 0;

        planetRewardElement.GetComponentInChildren<UnityEngine.UI.Slider>().maxValue = planets;
        manpowerRewardElement.GetComponentInChildren<UnityEngine.UI.Slider>().maxValue = mps;
        assetsRewardElement.GetComponentInChildren<UnityEngine.UI.Slider>().maxValue = assets;

        planetRewardElement.GetComponentInChildren<UnityEngine.UI.Slider>().value = 0;
        manpowerRewardElement.GetComponentInChildren<UnityEngine.UI.Slider>().value = 0;
        assetsRewardElement.GetComponentInChildren<UnityEngine.UI.Slider>().value = 0;

        pillarScores[WRResource.Type.Planet] = 0;
        pillarScores[WRResource.Type.Manpower] = 0;
        pillarScores[WRResource.Type.Assets] = 0;

        // instance is assigned before the display loop, which reads instance.resourcetypes.
        instance = this;
		itempath = RecycleGame ? "Minigames/Recyclegame/Items/" : "Minigames/Aidgame/Items/";
		prefabpath = RecycleGame ? "Minigames/Recyclegame/Prefabs/" : "Minigames/Aidgame/Prefabs/";
		_playlistName = RecycleGame ? "Recycle playlist" : "AidDistribution playlist";

		// For each product display: show the amount, hide the display when the product's slot list
		// contains 0, and otherwise place the product's item model next to it with a colorizer
		// attached.
		for (int i = 0; i < productAmountDisplay.Length; ++i) // product kijelzo
		{
            if (productAmountDisplay[i] == null)
                continue;
			float d = productMaxAmounts [i];
            productAmountDisplay[i].text = d.ToString();
		
            bool _disable = situationData.available_resource_slots[i].Contains(0);
			if (_disable) // amiben nincs senki ott az is disabled lesz
			{
                productAmountDisplay[i].gameObject.SetActive(false);
			}
			else
			{
				string itempath_ = itempath + instance.resourcetypes[i] + "s";
				GameObject go = Resources.Load<GameObject>(itempath_);
				if(go != null)
				{
					GameObject gm = Instantiate(go);
					gm.transform.SetParent(productAmountDisplay[i].transform.parent,true);
					gm.transform.localPosition = Vector3.zero;

					colorizer[i] = gm.AddComponent<AidResourceColorizer>();
					colorizer[i].obj = gm.GetComponent<Renderer>();
				}
			}
		}
	}
	
	/// <summary>
	/// Hands the next need to a character by raising neededAmounts at the zero-based product
	/// indexes; a (2,2) need adds 2 to index 1. Needs are read circularly from needstartindex: with
	/// 10 needs and a start of 7, the order is 7, 8, 9, 0, and so on. An empty needs list makes the
	/// modulo throw DivideByZeroException.
	/// </summary>
	public void GetNeed(AidDistributionHero h)
	{
        var theSelectedNeed = needs[(needstartindex + nextneedindex) % needs.Count];

        if (theSelectedNeed.a > 0)
            h.neededAmounts[theSelectedNeed.a - 1] ++;
        if (theSelectedNeed.b > 0)
            h.neededAmounts[theSelectedNeed.b - 1] ++;
        nextneedindex ++;
    }
	
	/// <summary>
	/// needindex counts created characters, not handed-out needs; Update compares it with
	/// needs.Count to stop releasing.
	/// </summary>
	public void AddHero(AidDistributionHero h)
	{
		heroes.Add(h);
		needindex++;
	}
	
	/// <summary>
	/// Spots are cleared so that AidSpots can register again through AddSpot, and the finger state
	/// is reset. The three input callbacks subscribed here are removed in OnDisable.
	/// </summary>
	public override void OnEnable()
	{
        base.OnEnable();
        spots.Clear();

		fingerID = -1;
		grabbedHero = null;
		
		InputManager.m_onFingerDownCB += onFingerDown;
		InputManager.m_onFingerDragCB += onFingerDrag;
		InputManager.m_onFingerUpCB += onFingerUp;
	}

    void start_setting_sound()
    {
        switch (act_setting)
        {
            case jungle: MasterAudio.PlaySoundAndForget("AidGame/Jungle"); break;
            case desert: MasterAudio.PlaySoundAndForget("AidGame/Desert"); break;
            case urban: MasterAudio.PlaySoundAndForget("AidGame/Urban"); break;
        }
    }

    private void randomize_need_list2()
    {
        needstartindex = UnityEngine.Random.Range(0, needs.Count);
        int need_types = RecycleGame ? 4 : 3;

        List<int>[] indices = new List<int>[need_types+1];
        List<Need> shortened = new List<Need>();

        for (int i = 1; i <= need_types; ++i)
            indices[i] = new List<int>();

        // színek szerint előindexelés
        for(int i = 0; i < needs.Count; ++i)
        {
            Need need = needs[i];
            if(need.a > 0)
            {
                indices[need.a].Add(i);
            }
            if(need.b > 0)
            {
                indices[need.b].Add(i);
            }
        }
        

        for(int i = 0; i < needs.Count; ++i)
        {
            // összes elem megszámolása
            int sum_element_count = 0;
            for(int j = 1; j <= need_types; ++j)
            {
                sum_element_count += indices[j].Count;
            }
            int dice = Random.Range(0, sum_element_count);
            int selected = 0;
            for(int j = 1; j <= need_types; ++j)
            {
                if (indices[j].Count == 0)
                    continue;
                if (selected == 0)
                    selected = j;
                sum_element_count -= indices[j].Count;
                if (dice >= sum_element_count)
                {
                    selected = j;
                    break;
                }
            }
            int present_element_index = indices[selected][Random.Range(0,indices[selected].Count)];
            shortened.Add(needs[present_element_index]);

            for (int j = 1; j <= need_types; ++j)
                indices[j].RemoveAll(x => x == present_element_index);

        }

        needs = shortened;
    }

    /// <summary>
    /// Reorders the needs so that consecutive characters spread demand across products. Each need
    /// is indexed under both of its products. On each step the product with the most remaining
    /// needs is chosen (ties are settled by a coin flip), and one of its needs is taken at random
    /// and removed from every index. Example: product 1 with 4 remaining and product 2 with 2 picks
    /// from product 1. Also randomizes needstartindex for GetNeed.
    /// </summary>
    private void randomize_need_list()
    {
        needstartindex = UnityEngine.Random.Range(0, needs.Count);
        int need_types = RecycleGame ? 4 : 3;

        List<int>[] indices = new List<int>[need_types + 1];
        List<Need> shortened = new List<Need>();

        for (int i = 1; i <= need_types; ++i)
            indices[i] = new List<int>();

        // színek szerint előindexelés
        for (int i = 0; i < needs.Count; ++i)
        {
            Need need = needs[i];
            if (need.a > 0)
            {
                indices[need.a].Add(i);
            }
            if (need.b > 0)
            {
                indices[need.b].Add(i);
            }
        }

        // Products of the previous pick share one counter: each time one of them is examined the
        // counter drops, and every second such examination skips that product. The product is
        // still kept as bestidx when nothing else is found.
        int lastwk = -1;
        int elwklast = -1;
        int max_rep = 2;
        int max_rep_count = max_rep;

        // Runs once per need with a product, so every such need is placed exactly once. The (0,0)
        // needs, which are never indexed, are appended at the end.
        for (int i = 0; i < needs.FindAll(n => n.a > 0).Count; ++i)
        {
            // elemek megszámolása
            int maxdb = 0;
            int bestidx = -1;
            int sum_element_count = 0;
            for (int wk = 1; wk <= need_types; wk++)
            {
                sum_element_count += indices[wk].Count;
            }
            for (int wk = 1; wk <= need_types; ++wk)
            {
                if (indices[wk].Count == 0)
                    continue;
                if(wk == lastwk || wk == elwklast)
                {
                    if (bestidx == -1) bestidx = wk;
                    max_rep_count--;
                    if (max_rep_count <= 0)
                    {
                        max_rep_count = max_rep;
                        continue;
                    }
                }
                if (indices[wk].Count == maxdb && UnityEngine.Random.Range(0, 2) == 0)
                    bestidx = wk;
                if (indices[wk].Count > maxdb)
                {
                    maxdb = indices[wk].Count;
                    bestidx = wk;
                }
            }

            int present_element_index = indices[bestidx][Random.Range(0, indices[bestidx].Count)];
            shortened.Add(needs[present_element_index]);

            lastwk = needs[present_element_index].a;
            elwklast = needs[present_element_index].b;

            for (int wk = 1; wk <= need_types; ++wk)
                indices[wk].RemoveAll(x => x == present_element_index);
        }
        shortened.AddRange(needs.FindAll(n => n.a == 0));

        needs = shortened;
    }

    /// <summary>
    /// An unknown background name keeps setting index 0, and lighting names map to fixed prefab
    /// indexes. An unknown light name keeps index 0.
    /// </summary>
    public override void Start()
	{
        base.Start();

        // setting itemek
        if (settingPrefabs.Count > 0)
        {
            act_setting = 0;
            switch (situationData.background)
            {
                case "Jungle": act_setting = jungle; break;
                case "Desert": act_setting = desert; break;
                case "Urban": act_setting = urban; break;
                case "Random": act_setting = Random.Range(0, 3); break;
            }

            GameObject go = Instantiate(settingPrefabs[Mathf.Min(act_setting, settingPrefabs.Count - 1)]);
            go.transform.SetParent(this.transform, true);
            go.transform.position = Vector3.zero;
            go.transform.eulerAngles = Vector3.zero;
        }

        if (lightingPrefabs.Count > 0)
        {
            int which = 0;

            switch (situationData.light)
            {
                case "Random": which = UnityEngine.Random.Range(0, lightingPrefabs.Count); break;
                case "All": which = UnityEngine.Random.Range(0, lightingPrefabs.Count); break;
                case "Del": which = 0; break;
                case "Delelott": which = 1; break;
                case "Delutan": which = 2; break;
                case "Este": which = 3; break;
                case "Reggel": which = 4; break;
            }

            GameObject go = Instantiate(lightingPrefabs[which]);
            go.transform.SetParent(this.transform, true);
            go.transform.position = Vector3.zero;
            go.transform.eulerAngles = Vector3.zero;
        }

        SituationData data = situationData;

		// Shuffled first, then reordered by randomize_need_list, which also chooses the random
		// start offset that GetNeed uses.
		MathUtil.randomize_list(needs);

        randomize_need_list();

        queuetimer = 0;
        // Copies the start parameters onto queues by index. Queues beyond the parameter list, null
        // entries and queues whose params are not needed keep their own settings.
        for(int i = 0; i < queue.Count; ++i)
        {
            if (i >= data.queueParams.Count)
                break;
            if (queue[i] != null)
            {
                if(data.queueParams[i].needed)
                {
                    queue[i].startherocount = data.queueParams[i].start_character_count;
                    queue[i].startTime = data.queueParams[i].start_time;
                }
            }
        }
		// Holds the game paused, with no releases and no clock, until CameraIntroFinished.
		gameTimer = -100000;
		
		pf.generate_graph();

        start_setting_sound();
        // In aid mode both sliders span needcount. In recycle mode the happy slider spans
        // needcount and the sad slider spans one halValtoSzam unit.
        if (!RecycleGame)
            initSliders(needcount);
        else
        {
            initHappySlider(needcount);
            initSadSlider(halValtoSzam);
        }

        if (_start_cutscene_dialog)
        {
            if (situationData.start_cutscene_chapter_index == -1 || situationData.start_cutscene_dialog_index == -1)
                DestroyImmediate(_start_cutscene_dialog.transform.parent.gameObject);
            else
            {
                _start_cutscene_dialog.chapter_index = situationData.start_cutscene_chapter_index;
                _start_cutscene_dialog.dialog_index = situationData.start_cutscene_dialog_index;
                _start_cutscene_dialog.transform.GetChild(0).GetComponent<QueueActor>().actor_name = situationData.start_cutscene_talker;
            }
        }
    }

    /// <summary>
    /// Starts the game clock and triggers the tutorial animation on the canvas.
    /// </summary>
    public void CameraIntroFinished()
    {
        gameTimer = 0;
        if(canvasAnimator)
        {
            canvasAnimator.SetTrigger(tutorialAnimatorShowTriggerName);
        }
    }

    /// <summary>
    /// Resets the game speed so that fast forward does not carry over after this game is disabled.
    /// </summary>
    public override void OnDisable()
	{
        base.OnDisable();
        InputManager.m_onFingerDragCB -= onFingerDrag;
		InputManager.m_onFingerUpCB -= onFingerUp;
		InputManager.m_onFingerDownCB -= onFingerDown;

        GameEngine.SetGameSpeed(1f);
	}

	float flyingt = 200000;
	/// <summary>
	/// -1 means no finger is tracked; only the first finger to touch down is followed until that
	/// same finger lifts.
	/// </summary>
	int fingerID = -1;
	Vector3 fingerPos = new Vector3(0,0,0);
    Vector3 groundPos = Vector3.zero;
    int needcount;

    public Vector3 FingerPos {  get { return fingerPos; } }
    public Vector3 GroundPos { get { return groundPos; } }

	/// <summary>
	/// While the game runs faster than normal speed, the fast-forward image blinks with alpha
	/// (sin(gameTimer × 6) + 1) / 2, between 0 and 1; at normal speed it is hidden.
	/// </summary>
	private void LateUpdate()
	{
        if (ff_villogo != null)
        {
            var c = ff_villogo.color;
            if (GameEngine.GameSpeed <= 1.0f)
                c.a = 0;
            else
            {
                var f = 6;
                c.a = (Mathf.Sin(gameTimer * f) + 1) / 2;
            }
            ff_villogo.color = c;
        }

        // Only one smog object exists at a time. When none is scheduled, the next is set for
        // gameTimer + min + Random[0,1] × (max − min); once that time passes, it is spawned, the
        // schedule is cleared and the remaining count is reduced.
        if (situationData.smog_count > 0 && smoggame == null)
        {
            if(smog_time == -1)
            {
                var df = situationData.smog_time_max - situationData.smog_time_min;
                smog_time = gameTimer + situationData.smog_time_min + UnityEngine.Random.Range(0, 1.0f) * df;
            }

            if (smog_time < gameTimer)
            {
                smoggame = Instantiate(Resources.Load<GameObject>("Prefabs/Smog/SmogGame"));
                smog_time = -1;
                smoggame.transform.SetParent(this.transform, true);
                situationData.smog_count--;

            }
        }

        CamUtil.SetAspect();
        // Recomputed every frame; releaseHero drops the character onto whatever is selected at
        // that moment.
        selected_spot = null;
		if(grabbedHero != null)
		{
            List<AidSpot> available_spots = new List<AidSpot>();
			foreach(AidSpot s in spots)
			{
				var _q = s.quad;
				if(_q == null)
					continue;
				
				Color c = _q.material.color;
				
                // A spot is available when it accepts the held character and is free, or when that
                // same character already holds it. Available spots are drawn opaque and the rest
                // at alpha 0.1; only available spots that contain the ground point become drop
                // candidates.
                if((s.accept(grabbedHero) && s.Occupier == null )|| s.Occupier == grabbedHero) // vagy nem foglalja le senki, vagy ha le van foglalva akkor ugyanez a szereplo foglalja le
				{
					c.r = c.g = c.b = c.a = 1.0f;
                    if(s.isInside(groundPos))
                        available_spots.Add(s);
				}
				else
				{
					c.r = c.g = c.b = 1.0f;
                    c.a = 0.1f;
				}
				
				_q.material.color = c;
			}
            // Chooses the candidate nearest to groundPos by squared distance. The 100000 starting
            // value excludes candidates more than about 316 units away.
            float min = 100000;
            foreach(AidSpot s in available_spots)
            {
                var d = (groundPos - s.transform.position).sqrMagnitude;
                if (d < min)
                {
                    min = d;
                    selected_spot = s;
                }
            }

            if(selected_spot != null)
            {
                var _q = selected_spot.quad;
                Color c = _q.material.color;
                float alpha = c.a;
                // f oscillates between 0 and 1 on real time, so the highlight blinks even while
                // the game is paused. The colour moves between selected_slot_color and white, and
                // alpha moves from its current value toward 1.
                float f = (Mathf.Sin(Time.time * 10) + 1) / 2;

                c = selected_slot_color;
                c.a = alpha;
                Color other = Color.white;
                other.a = alpha;
                _q.material.color = c + f * (Color.white - c);
            }
		}
		else
		{
			foreach(AidSpot s in spots)
			{
				var _q = s.quad;
				if(_q == null)
					continue;
				
				Color c = _q.material.color;

                c.r = c.g = c.b = 1.0f;
                c.a = 1.0f;

				_q.material.color = c;
			}
		}

        // p is the zero-based product of the selected consumer spot. That product turns green; the
        // others turn red when their amount is at or below 0 and normal otherwise.
        int p = -1;
        if (selected_spot != null && selected_spot is AidConsumerSpot)
        {
            p = (selected_spot as AidConsumerSpot).productIndex - 1;
        }
        for(int i = 0; i < productMaxAmounts.Length; ++i)
        {
            if (colorizer[i] == null)
                continue;
            if(i == p)
                colorizer[i].switch_green();
            else if (productMaxAmounts[i] <= 0)
                colorizer[i].switch_red();
            else colorizer[i].switch_normal();
        }

        if (!RecycleGame)
            setSliders(sumsatisfied, sumunsatisfied);
        else
        {
            setHappySlider(sumsatisfied);
            // Example: halValtoSzam 5 and sumunsatisfied 7 give halval 1 and maradek 5 − 2 = 3.
            var halval = (int)(sumunsatisfied / halValtoSzam);
            var maradek = halValtoSzam - Mathf.Repeat(sumunsatisfied, halValtoSzam);
            setSadSlider(maradek);
            if(HalszamGUI)
            {
                HalszamGUI.text = halval.ToString();
            }
        }
    }

    public override void Update()
	{
        base.Update();
        if (gameTimer >= 0)
        {
            flyingt -= GameEngine.DT;
            if (flyingt <= 0 && heroes.Count > 0)
            {
                flyingt = 2;
            }
        }

        // The amount is shown truncated to an integer, and the text turns red once the amount is
        // exactly 0.
        for (int i = 0; i < productAmountDisplay.Length; i++ ) // product kijelzo
        {
            if (productAmountDisplay[i] == null)
                continue;
            float d = (int)productMaxAmounts[i];
            productAmountDisplay[i].text = d.ToString();
            if(productMaxAmounts[i] == 0)
                productAmountDisplay[i].color = Color.red;
        }


		// Releases characters only while the game runs and fewer have been created than there are
		// needs. queuetimer starts at 0, so the first release comes right after the intro. After
		// each release, the cursor moves on to the next queue marked needed, so at least one
		// needed entry is required. queueParams must also be at least as long as queue.
		if(gameTimer >= 0 && needindex < needs.Count) // ez csak queuereleasenal megy
		{
			queuetimer -= GameEngine.DT;
			if(queuetimer <= 0)
			{
                queue[queueindex].createNewHero();
                while (true)
                {
                    queueindex = (queueindex + 1) % queue.Count;
                    var q = situationData.queueParams[queueindex];
                    if (q.needed)
                        break;
                }
				queuetimer = situationData.next_character_time;
			}
		}

        // The finish check comes before the clock update, and the clock stops while the start
        // cutscene runs.
        if (missionFinished())
            finishGame();
        else if (gameTimer >= 0 && !start_cutscene_running)
            gameTimer += GameEngine.DT;

    }
    /// <summary>
    /// Intersects the touch ray with a horizontal plane at grab height to get fingerPos, and with
    /// the y = 0 plane to get groundPos. The grab height is scaled for children and by
    /// ScaleModifier; for example, 1.5 × child scale 0.7 gives a plane at y = 1.05. A ray that
    /// misses a plane leaves the previous value in place.
    /// </summary>
    private void setHeroAndGroundPos(Vector2 sp, AidDistributionHero h)
    {
        Ray r = Camera.main.ScreenPointToRay(sp);

        Vector3 pos = this.transform.position;
        pos.y = grab_height;
        if (h)
        {
            if(h.mc.age == character_age.child)
            {
                pos.y *= CharacterGenerator.instance.child_body_scale;
            }
            pos.y *= h.mc.ScaleModifier; // hordo paradox
        }
        Plane p = new Plane(Vector3.up, pos);
        float d = 0;
        if (p.Raycast(r, out d))
        {
            fingerPos = r.origin + d * r.direction;
        }

        // Setting distance to 0 moves the plane to pass through the origin, which makes it the
        // ground plane.
        p.distance = 0;
        if (p.Raycast(r, out d))
        {
            Vector3 p2 = r.origin + d * r.direction;
            p2.y = 0; // parnanak földszintinek ki kell essen
            groundPos = p2;

        }
    }
    public void onFingerUp(FingerInput finger)
	{
		if(fingerID != finger.m_fingerID)
		{
			return;
		}
		fingerID = -1; 
		
		releaseHero();
	}
	public void onFingerDown(FingerInput finger)
	{
		if(fingerID != -1)
		{
			return;
		}
		fingerID = finger.m_fingerID;
		
		grabHero(finger.m_screenPosition);

        setHeroAndGroundPos(finger.m_screenPosition, grabbedHero);
    }
	public void onFingerDrag(FingerInput finger)
	{
		if(fingerID != finger.m_fingerID)
		{
			return;
		}

        setHeroAndGroundPos(finger.m_screenPosition, grabbedHero);
    }

    /// <summary>
    /// Grabs the character whose head projects nearest to the touch, but only when the touch lies
    /// inside the head's projected radius. Example: a 20-pixel radius gives ssdelta 400, so a touch
    /// 15 pixels away (225) grabs it. mindist starts at 10000, which also limits picks to under 100
    /// pixels. Nothing is grabbed while a dialog is active or while a character is already held.
    /// </summary>
    private void grabHero(Vector2 sp)
    {
        if (GameEngine.instance._isDialogActive)
			return;
		if(grabbedHero != null)  // van mar karakter amit fogsz
		{
			return;
		}
		
		float mindist = 10000;
		foreach(AidDistributionHero h in heroes)
		{
            // FEJ MAGASSAGA PROBATUM EST
            // elso protba megkeressuk a legjobb pozicio az amit megfog az ujjunk, mert a 
            // mindist-en alapul az implementacio

            var tr = h.mc.head_collider.transform;
				
			var cscreen_pos = (Vector2)Camera.main.WorldToScreenPoint(tr.position);
			var sscreen_pos = (Vector2)Camera.main.WorldToScreenPoint(tr.position + Camera.main.transform.right * h.mc.head_collider.radius * tr.lossyScale.x); // kamera x iranyaba
            var ssdelta = (cscreen_pos - sscreen_pos).sqrMagnitude;
				
			var distance = (cscreen_pos - sp).sqrMagnitude;
			if(distance < mindist && distance < ssdelta)
			{
				mindist = distance;
				grabbedHero = h;
			}
		}

        // The character can refuse the grab through onGrab, which clears the selection.
        if (grabbedHero && !grabbedHero.onGrab())
        {
            grabbedHero = null;
            return;
        }
		followRate = 1;
	}
	
	/// <summary>
	/// With justDrop set, the selected spot is ignored and the character is released with a null
	/// spot. Otherwise it occupies the selected spot first and is then notified of it.
	/// </summary>
	public void releaseHero(bool justDrop = false)
	{
		if(grabbedHero == null)
		{
			return;
		}
		AidSpot s = null;
		if(!justDrop)
        {
            s = selected_spot;
        }
		
		if(s != null)
		{
            grabbedHero.occupyslot(s);
		}

		grabbedHero.onRelease(s);
		grabbedHero = null;
	}

	/// <summary>
	/// The game ends once finishGame has run, once a time limit (other than -1) is reached, or once
	/// every need has been released and no characters remain.
	/// </summary>
	private bool missionFinished()
	{
        if (finishgamecalled)
            return true;
        if (situationData.time_limit != -1)
        {
            if (situationData.time_limit <= gameTimer)
                return true;
        }

        if (heroes.Count == 0 && needindex >= needs.Count)
        {
            return true;
        }
        return false;
    }

    private float base_score = 0,timebonus = 0, resourcebonus = 0;
    private float sumneedpercent = 0; // osszesen ennyi percent teljesult
    public float sumsatisfied = 0;
    private float sumunsatisfied = 0;
    private bool finishgamecalled = false;

    /// <summary>
    /// Past the time limit, every part of the score is 0. Otherwise: base = satisfied units ×
    /// satisfiedBonus × base_score_multiplier; time bonus = seconds left before the limit, or
    /// before optimal_time when there is no limit, clamped at 0, × remainingTimeBonus; resource
    /// bonus = the first three product amounts × remainingResourceBonus. Example: 8 units, 100 and
    /// ×2 give 1600; 30 seconds left × 200 gives 6000.
    /// </summary>
    private void calcScore()
    {
        if(situationData.time_limit != -1)
        {
            if(gameTimer >= situationData.time_limit)
            {
                base_score = timebonus = resourcebonus = 0;
                return;
            }
        }
        // score: teljesules, idobonusz, eroforrasbonusz
        base_score = sumneedpercent * satisfiedBonus *
            situationData.base_score_multiplier;
        var remainingtime = (situationData.time_limit == -1 ? situationData.optimal_time : situationData.time_limit) - gameTimer;
        if (remainingtime < 0)
            remainingtime = 0;
        timebonus = (remainingtime) * remainingTimeBonus;
        resourcebonus = (productMaxAmounts[0] + productMaxAmounts[1] + productMaxAmounts[2]) * remainingResourceBonus;
    }
	
	/// <summary>
	/// Counts each character once, since it is removed from heroes. A character that was never
	/// given a need gets one here, so its demand counts as unsatisfied. For each product,
	/// min(consumed, needed) goes to sumneedpercent and the shortfall to sumunsatisfied; for
	/// example, needed 2 and consumed 3 add 2 and 0.
	/// </summary>
	public void heroExited(AidDistributionHero h)
	{
        if(heroes.Contains(h))
        {
            heroes.Remove (h);

            if(!h.Distributed)
                instance.GetNeed(h);

            for(int i = 0; i < 4; ++i)
            {
                if(h.neededAmounts[i] > 0)
                {
                    float at = Mathf.Min(h.consumedAmounts[i], h.neededAmounts[i]);
                    sumneedpercent += at;
                    sumunsatisfied += Mathf.Max(h.neededAmounts[i] - h.consumedAmounts[i],0);
                }
            }


        }
	}

    /// <summary>
    /// Keeps a count of nasty characters present. Faces are refreshed only when the count changes
    /// from 0 to 1 here or from 1 to 0 in nasty_leave, so the calls must come in pairs.
    /// </summary>
    public void nasty_come()
    {
        nastynum++;
        if(nastynum == 1) // csak akkor valtoztatjuk arcot ha mar nem jott be valaki szembol
        {
            foreach (AidDistributionHero h in heroes)
            {
                h.DisplayObject.setMainImage();
            }
        }
    }
    public void nasty_leave()
    {
        nastynum--;
        if (nastynum == 0) // csak akkor valtoztatjuk arcot ha mar nem jott be valaki szembol
        {
            foreach (AidDistributionHero h in heroes)
            {
                h.DisplayObject.setMainImage();
            }
        }
    }

    public bool NastyAround { get { return nastynum > 0; } }
    private int nastynum = 0;

    #region GUI

    /// <summary>
    /// Reports an empty score bundle with zero pillar rewards to GameEngine.
    /// </summary>
    public override void AbortGame()
    {
        ResourceBundle b = new ResourceBundle(new List<KeyValuePair<string, int>>());
        b.maxScore = situationData.max_score;
        b.ranks = situationData.star_score;
        b.pillarScores[EventType.Planet] = 0;
        b.pillarScores[EventType.Manpower] = 0;
        b.pillarScores[EventType.Assets] = 0;
        if (GameEngine.instance) {
			GameEngine.instance.missionFinished(b);
        }
    }


    /// <summary>
    /// Raises the game speed and spawns the fast-forward effect once; on_dd_up restores speed 1 and
    /// removes the effect.
    /// </summary>
    public void on_ff_down(UnityEngine.EventSystems.BaseEventData baseEventData)
    {
        GameEngine.SetGameSpeed(fastForwardGameSpeed);
        if (GameEngine.instance && GameEngine.instance.fast_forward_prefab && !fast_forward_instance)
        {
            fast_forward_instance = Instantiate(GameEngine.instance.fast_forward_prefab);
            fast_forward_instance.transform.SetParent(this.transform, true);
        }
    }
    public void on_dd_up(UnityEngine.EventSystems.BaseEventData baseEventData)
    {
        GameEngine.SetGameSpeed(1f);
        if (fast_forward_instance)
        {
            Destroy(fast_forward_instance);
            fast_forward_instance = null;
        }
    }

    /// <summary>
    /// Runs once: the flag also makes missionFinished return true from then on. Time and resource
    /// bonuses are added only when the base score reaches bonus_limit. The resource bonus line is
    /// not listed in recycle mode or when it is zero, but its value still counts toward s. Pillar
    /// rewards are paid only when s reaches star_score[0].
    /// </summary>
    public void finishGame()
	{
        if (finishgamecalled) return;
        finishgamecalled = true;
        calcScore();
		setSuccessRate ();
        List<KeyValuePair<string, int>> score = new List<KeyValuePair<string, int>>();
        var rb = new ResourceBundle(score);
        int s = (int)base_score;
        if(s >= situationData.bonus_limit)
        {
            s += (int)timebonus;
            s += (int)resourcebonus;
        }

        score.Add(new KeyValuePair<string, int>("Base Score", (int)base_score));
        if ((int)base_score >= situationData.bonus_limit)
        {
            score.Add(new KeyValuePair<string, int>("Time Bonus", (int)timebonus));
            if (!RecycleGame && resourcebonus > 0)
            {
                score.Add(new KeyValuePair<string, int>("Resource Bonus", (int)resourcebonus));
            }
        }
        bool good = s >= situationData.star_score[0];

        if (good)
        {
            rb.pillarScores[WRResource.Type.Planet] = (int)(pillarScores[WRResource.Type.Planet] * situationData.reward_multiplier);
            rb.pillarScores[WRResource.Type.Manpower] = (int)(pillarScores[WRResource.Type.Manpower] * situationData.reward_multiplier);
            rb.pillarScores[WRResource.Type.Assets] = (int)(pillarScores[WRResource.Type.Assets] * situationData.reward_multiplier);
        }
        else
        {
            rb.pillarScores[WRResource.Type.Planet] = 0;
            rb.pillarScores[WRResource.Type.Manpower] = 0;
            rb.pillarScores[WRResource.Type.Assets] = 0;
        }
        rb.maxScore = situationData.max_score;
        rb.ranks = situationData.star_score;
        if (GameEngine.instance)
        {
			GameEngine.instance.missionFinished(rb);
        }
    }

    #region ShoppingCartBar
    public void initHappySlider(float total)
    {
        if(happySlider)
        {
            happySlider.maxValue = total;
            happySlider.setValueInstant(0);
        }
    }
    public void initSadSlider(float total)
    {
        if (sadSlider)
        {
            sadSlider.maxValue = total;
            sadSlider.setValueInstant(0);
        }
    }
    public void initSliders(float totalNeeds)
    {
        if (happySlider)
        {
            happySlider.maxValue = totalNeeds;
            happySlider.setValueInstant(0);
        }
        if(sadSlider)
        {
            sadSlider.maxValue = totalNeeds;
            sadSlider.setValueInstant(0);
        }
    }
    /// <summary>
    /// Updates only on change, so the difference animation is not restarted every frame by
    /// LateUpdate.
    /// </summary>
    public void setHappySlider(float val)
    {
        if (happySlider && happySlider.value != val)
        {
            happySlider.setValueShowDifference(val);
        }
    }
    public void setSadSlider(float val)
    {
        if (sadSlider && sadSlider.value != val)
        {
            sadSlider.setValueShowDifference(val);
        }
    }
    public void setSliders(float satisfiedNeeds, float unsatisfiedNeeds)
    {
        if(happySlider && happySlider.value != satisfiedNeeds)
        {
            happySlider.setValueShowDifference(satisfiedNeeds);
        }
        if(sadSlider && sadSlider.value != unsatisfiedNeeds)
        {
            sadSlider.setValueShowDifference(unsatisfiedNeeds);
        }
    }
    #endregion

    #endregion
    public GameObject getGuiRoot() { return InGameGUI; }

    /// <summary>
    /// Only Planet, Manpower and Assets have reward elements; any other type returns null.
    /// </summary>
    public GameObject getRewardElement(EventType type)
    {
        switch(type)
        {
            case EventType.Planet: return planetRewardElement;
            case EventType.Manpower: return manpowerRewardElement;
            case EventType.Assets: return assetsRewardElement;
            default: return null;
        }
    }
    /// <summary>
    /// Adds to the running pillar total and mirrors it in the element's "Text" child and slider.
    /// Only types that have both an element and a pillarScores key can be passed.
    /// </summary>
    public void appendRewardValue(EventType type, int value)
    {
        var element = getRewardElement(type);
        this.pillarScores[type] += value;
        element.transform.FindChild("Text").gameObject.GetComponent<UnityEngine.UI.Text>().text = pillarScores[type].ToString();
        element.GetComponentInChildren<UnityEngine.UI.Slider>().value = pillarScores[type];
    }
    /// <summary>
    /// The field values here act as defaults when the table does not provide them; loadGameData
    /// overwrites what the table contains.
    /// </summary>
    public class SituationData
    {
        public int smog_count = 0;

        public float smog_time_min = 1, smog_time_max = 2;

        public int base_score_multiplier, difficulty;

        public List<string> character_list = new List<string>();

        public int start_cutscene_chapter_index = 1;
        public int start_cutscene_dialog_index = 1;
        public string start_cutscene_talker = "professor";

        public int[] star_score = { 0 ,1,2 };
        public int max_score = 4;
        public int bonus_limit = 1;
        public float reward_multiplier = 2;
        public string layout = "b1";
        public string background = "Desert";
        public string light = "All";
        public string briefing_description_term = "Uninited Aid Briefing Description";
        public int time_limit = -1; // time limit = -1 means there's no time limit
        public int optimal_time = 120;

        public List<cQueueParams> queueParams = new List<cQueueParams>();
        public float next_character_time = 15;

        public List<int> available_registration_slots = new List<int>();
        public List<int> available_waiting_slots = new List<int>();
        public List<int> available_security_slots = new List<int>();
        /// <summary>
        /// Six slot lists by zero-based product index; a list containing 0 marks the product as
        /// unused in this situation.
        /// </summary>
        public List<int>[] available_resource_slots = new List<int>[6];
        public float resource_multiplier = 1.5f;

        public class cQueueParams
        {
            public bool needed = false;
            public float start_time = 0;
            public int start_character_count = 1;
        }
    }
    private List<Need> needs = new List<Need>();
    public List<NeedRewardValues> needRewardValues = new List<NeedRewardValues>();

    /// <summary>
    /// Reward amounts for one need type, by resource type.
    /// </summary>
    public class NeedRewardValues
    {
        public Dictionary<WRResource.Type, int> values;
        public NeedRewardValues()
        {
            values = new Dictionary<WRResource.Type, int>();
        }
        public NeedRewardValues(Dictionary<WRResource.Type, int> _values)
        {
            values = _values;
        }
        /// <summary>
        /// Returns a new merged dictionary with amounts summed per key and leaves both operands
        /// unchanged. Example: {Planet 2} + {Planet 3, Assets 1} gives {Planet 5, Assets 1}.
        /// </summary>
        public static NeedRewardValues operator+(NeedRewardValues a, NeedRewardValues b)
        {
            Dictionary<WRResource.Type, int> returningValue = new Dictionary<WRResource.Type, int>();
            foreach(var pair in a.values)
            {
                if(returningValue.ContainsKey(pair.Key))
                {
                    returningValue[pair.Key] += pair.Value;
                }
                else
                {
                    returningValue[pair.Key] = pair.Value;
                }
            }
            foreach (var pair in b.values)
            {
                if (returningValue.ContainsKey(pair.Key))
                {
                    returningValue[pair.Key] += pair.Value;
                }
                else
                {
                    returningValue[pair.Key] = pair.Value;
                }
            }
            return new NeedRewardValues(returningValue);
            
        }
    }

    /// <summary>
    /// Base colour of the blinking highlight on the spot selected in LateUpdate.
    /// </summary>
    public Color selected_slot_color = Color.green;
}

/*
 * Describes one rescue level: scoring, lives, timing, enemies, start texts and the characters to
 * be rescued. Characters come from the inspector list or from loadCharacterData. That method reads
 * the JSON array in Resources/Config/Rescue_Characters and keeps the entries whose Situation
 * matches situation_id. It replaces character_data only when at least one entry matches. act_life
 * is the working life count: OnEnable resets it from life, and RescueHero lowers it when a
 * character falls.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

[System.Serializable]
public class RescueBirdData
{
    public float time_offset;
    public GameObject prefab;
    public int spline_index = 1;
    public float restart_period = 10.0f;
    public float speed = 1.0f;
}

[System.Serializable]
public class RescueRotatingEnemyData
{
    public int position_index;
    public GameObject prefab;
    public Vector3 start_angle;
    public Vector3 rotation_speed;
}

[System.Serializable]
public class CharacterData
{
	public string actor_name;
	public string entry_text;
    public float entry_speech_bubble_angle;
	public string exit_text;
    public float exit_speech_bubble_angle;
    public Pillar pillar;
    public int reward_amount;
    /// <summary>
    /// Not serialized: RescueHero caches the built character model here on first use, and later
    /// heroes with the same data reuse it.
    /// </summary>
    [System.NonSerialized] public GameObject model;
}

public class RescueGameLevelData : MonoBehaviour 
{
    public string situation_id = "s1";
    public string cutscene_talker = "professor";
    public bool rescued_panel_needed = true;
    public bool timer_panel_needed = true;
    public string exit_text = "XXX IT";

    public RescueLighting lighting;

    public int start_cutscene_chapter_index = 1;
    public int start_cutscene_dialog_index = 1;

    public int layout_index = 1;
    public List<string> available_events = new List<string> {"EarthQuake"};
    public string setting = "Region";
    public float time_limit = -1.0f;
	public int difficulty = 1;
	public int life = 3;
	public int[] rank_score = {10000,16000,25000};
	public int max_score = 30000;
	public float soul_bonus_reference = 0.8f;
	public float time_bonus_reference = 40.0f;

    // Lightning
    public float lightning_delay_time = 5.0f;
    public float lightning_alert_time = 2.0f;

    //Bird 
    public List<RescueBirdData> bird_data = new List<RescueBirdData>();
    public List<RescueRotatingEnemyData> rotating_enemy_data = new List<RescueRotatingEnemyData>();

    //Character
    public List<CharacterData> character_data;

    //Starting description
    public string description_term = "Not found!";
    public string start_title = "Not found!";
    public List<string> did_you_know_terms = new List<string>();

    /// <summary>
    /// Reset to life in OnEnable. RescueHero decrements it once per fall when life is above zero,
    /// and life itself stays unchanged.
    /// </summary>
    private int _act_life;
    public int act_life
    {
        get {return _act_life; }
        set { _act_life = value; }
    }

    void Awake()
    {

    }

    void OnEnable()
    {
        _act_life = life;
    }

	public void loadCharacterData()
	{
		List<CharacterData> lCharacterData = new List<CharacterData>();
		
		// The path is relative to a Resources folder and has no extension, as Resources.Load
		// expects.
		string filename="Config/Rescue_Characters";
		
		TextAsset textAsset=Resources.Load<TextAsset>(filename);
		
		// A missing asset leaves character_data as it was.
		if(textAsset == null)
			return;
		
		JsonData[] characterArray = JsonMapper.ToObject<JsonData[]>(textAsset.text);
		
		if(characterArray == null)
			return;
		
		for(int i=0;i<characterArray.Length;++i)
		{
            string situation = string.Empty;
            // Entries with no readable Situation, or with another situation, are skipped. For
            // example, with situation_id "s1" only rows whose Situation is "s1" are kept.
            if (!WRUtil.TryGetString(characterArray[i], "Situation", ref situation))
            {
                continue;
            }
            if (situation != situation_id)
            {
                continue;
            }

            CharacterData characterData = new CharacterData();
			
			WRUtil.TryGetString(characterArray[i],"Character_id",ref characterData.actor_name);
			WRUtil.TryGetString(characterArray[i],"Entry_Text",ref characterData.entry_text);
            WRUtil.TryGetFloat(characterArray[i], "Entry_Speech_Bubble_Angle", ref characterData.entry_speech_bubble_angle);
			WRUtil.TryGetString(characterArray[i],"Exit_Text",ref characterData.exit_text);
            WRUtil.TryGetFloat(characterArray[i], "Exit_Speech_Bubble_Angle", ref characterData.exit_speech_bubble_angle);

            string rewardType = string.Empty;
            WRUtil.TryGetString(characterArray[i], "Reward Type", ref rewardType);

            // Maps the reward code to a pillar. Any other code leaves pillar at the enum's default
            // value 0.
            switch (rewardType)
            {
                case "Env":
                    {
                        characterData.pillar = Pillar.Planet;
                        break;
                    }
                case "Eco":
                    {
                        characterData.pillar = Pillar.Assets;
                        break;
                    }
                case "Soc":
                    {
                        characterData.pillar = Pillar.Manpower;
                        break;
                    }
            }

            WRUtil.TryGetInt(characterArray[i], "Reward Num", ref characterData.reward_amount);

            lCharacterData.Add(characterData);
		}

        // Only a non-empty result replaces the list, so a level whose situation has no rows keeps
        // its inspector characters.
        if (lCharacterData.Count > 0)
        {
            character_data = lCharacterData;
        }
	}
}

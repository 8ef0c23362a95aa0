/*
 * Holds game-wide tuning for the rescue minigame: re-entry lines, lighting prefabs, region
 * settings, sound timing ranges and speech bubble timings. The constructor sets defaults, and
 * values serialized in the inspector replace them. Unity does not serialize the dictionary, so
 * region_data_map keeps its constructor content unless code changes it.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RescueRegionData
{
    public string region_name;
    public List<string> available_settings;

    /// <summary>
    /// The default region is America with three settings, and each call builds a new list, so
    /// instances share nothing.
    /// </summary>
    public RescueRegionData()
    {
        region_name = "America";
        available_settings = new List<string> { "Desert", "Jungle", "Urban" };
    }
}

public class RescueGameGlobalData : MonoBehaviour 
{
    public List<string> reentry_text;
    public List<GameObject> lighting_prefabs;

    //Region settings
    public List<RescueRegionData> region_data_list;
    /// <summary>
    /// Built separately from region_data_list: its America entry is a distinct RescueRegionData
    /// instance, so an edit to one is not seen in the other.
    /// </summary>
    public Dictionary<string, RescueRegionData> region_data_map;

    /// <summary>
    /// Seconds range passed to Random.Range when RescueHero repeats its holding sound while
    /// grabbed, 1 to 3 by default.
    /// </summary>
    public float holding_sound_repeat_min;
    public float holding_sound_repeat_max;
    public float idle_sound_delay_min;
    public float idle_sound_delay_max;

    /// <summary>
    /// Timeout and fade-out used for both the entry and exit speech bubbles that RescueHero
    /// creates.
    /// </summary>
    public float entry_bubble_time;
    public float entry_bubble_fadeout_time;
    public int idle_anim_num;

    public RescueGameGlobalData()
    {
        reentry_text = new List<string>
        {
            "Thanks for saving me!",
            "Try again!",
            "I'm back!"
        };

        lighting_prefabs = new List<GameObject>();

        region_data_list = new List<RescueRegionData>
        {
            new RescueRegionData()
        };

        region_data_map = new Dictionary<string, RescueRegionData>()
        {
            {"America", new RescueRegionData()}
        };

        holding_sound_repeat_min = 1.0f;
        holding_sound_repeat_max = 3.0f;
        idle_sound_delay_min = 4.0f;
        idle_sound_delay_max = 6.0f;

        entry_bubble_time = 2.0f;
        entry_bubble_fadeout_time = 0.5f;
        idle_anim_num = 2;
    }
}

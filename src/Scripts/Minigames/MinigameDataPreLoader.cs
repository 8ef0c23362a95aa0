/*
 * Builds and caches per-situation briefing data for the minigames. Five static lists are filled
 * once, from JSON config tables or a rescue prefab. Shopping, calendar and trivia entries are
 * built on demand from their holder singletons. get_game_data trims the situation id to its first
 * comma-separated part, dispatches on the minigame type and always returns an object. When nothing
 * matches it falls back to a default game_data titled "Not found!". preload_minigame_data should
 * run before lookups on the list-backed types, because those only search what is already cached.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Briefing record for one situation. The defaults remain for any field a source does not provide.
/// </summary>
public class game_data
{
    public string situation_id = "s1";
    public int difficulty = 1;
    public string description_term = string.Empty;
    public List<string> dyn_terms = new List<string>();
    public string start_title = "Not found!";
    public int life_price_first_play = 1;
    public int life_price_second_play = 3;
    /// <summary>
    /// The second-play price comes from GameEngine when one exists; otherwise it stays at 3.
    /// </summary>
    public game_data()
    {
        life_price_second_play = GameEngine.instance ? GameEngine.instance.life_price_second_play : life_price_second_play;
    }
}

public class MinigameDataPreLoader
{
    public static List<game_data> aid_data = new List<game_data>();
    public static List<game_data> aidB_data = new List<game_data>();
    public static List<game_data> rescue_data = new List<game_data>();
    public static List<game_data> recycle_data = new List<game_data>();
    public static List<game_data> recycleB_data = new List<game_data>();
    public static game_data get_game_data(MinigameTest.Type game_type, string sitid)
    {
        // An id like "s3,s4" becomes "s3". An id without commas passes through unchanged.
        sitid = sitid.Split(",".ToCharArray())[0]; //csak hogy tampered data mellett se bukjon el ha ",s"-bl van
        switch (game_type)
        {
            case MinigameTest.Type.Aid: return get_game_data(aid_data, sitid);
            case MinigameTest.Type.Aidb: return get_game_data(aidB_data, sitid);
            case MinigameTest.Type.Recycle: return get_game_data(recycle_data, sitid);
            case MinigameTest.Type.Recycleb: return get_game_data(recycleB_data, sitid);
            case MinigameTest.Type.Rescue: return get_game_data(rescue_data, sitid);
            case MinigameTest.Type.Shopping: return get_shopping_data(sitid);
            case MinigameTest.Type.Calendar: return get_calendar_data(sitid);
            case MinigameTest.Type.Trivia: return get_trivia_data(sitid);
        }
        // Types not listed above get a fresh default record.
        return new game_data();
    }

    /// <summary>
    /// Built fresh on each call from the trivia pack, including both life prices. Without a holder
    /// or a pack, the defaults are returned.
    /// </summary>
    private static game_data get_trivia_data(string sitid)
    {
        var gdat = new game_data();
        if (TriviaDataHolder.instance)
        {
            TriviaPackData pm = TriviaDataHolder.instance.get_pack(sitid);
            if (pm != null)
                {                  
                    gdat.start_title = pm.title;
                    gdat.description_term = pm.briefing;
                    gdat.difficulty = pm.difficulty;
                    gdat.situation_id = sitid;
                    gdat.life_price_first_play = pm.life_price_first_play;
                    gdat.life_price_second_play = pm.life_price_second_play;
                }
        }
        return gdat;
    }
    /// <summary>
    /// Scans every situation for a key equal to sitid. The did-you-know list is assigned by
    /// reference, so it is shared with the situation.
    /// </summary>
    private static game_data get_calendar_data(string sitid)
    {
        var gdat = new game_data();
        if (!CalendarBHolder.instance)
            return gdat;
        CalendarBSituation shopMissionData = null;
        var dict = CalendarBHolder.instance.Situations;
        foreach (var sd in dict)
        {
            var sm = sd.Value;
            var key = sd.Key;
            if (key == sitid)
                shopMissionData = sm;

        }
        if (shopMissionData == null)
            return gdat;
        gdat.situation_id = sitid;
        gdat.difficulty = shopMissionData._difficulty;
        gdat.description_term = shopMissionData._briefing_description;
        gdat.dyn_terms = shopMissionData._didYouKnowTags;
        gdat.start_title = shopMissionData.start_title;
        return gdat;
    }

    /// <summary>
    /// Same lookup as the calendar path, against the shopping holder. Life prices stay at their
    /// defaults.
    /// </summary>
    private static game_data get_shopping_data(string sitid)
    {
        var gdat = new game_data();
        if (!ShoppingCartHolder.instance)
            return gdat;
        CartSituation shopMissionData = null;
        var dict = ShoppingCartHolder.instance.Situations;
        foreach (var sd in dict)
        {
            var sm = sd.Value;
            var key = sd.Key;
            if (key == sitid)
                shopMissionData = sm;

        }
        if (shopMissionData == null)
            return gdat;
        gdat.situation_id = sitid;
        gdat.difficulty = shopMissionData._difficulty;
        gdat.description_term = shopMissionData._briefing_description;
        gdat.dyn_terms = shopMissionData._didYouKnowTags;
        gdat.start_title = shopMissionData.start_title;
        return gdat;

    }

    /// <summary>
    /// This linear search returns the cached object itself, so a caller that modifies it changes
    /// the cached entry. No match yields a new default.
    /// </summary>
    private static game_data get_game_data(List<game_data> d, string sitid)
    {
        foreach (var gd in d)
        {
            if (gd.situation_id == sitid)
            {
                return gd;
            }
        }
        return new game_data();
    }
    public static void preload_minigame_data()
    {
        preload_aid_data();
        preload_aidB_data();
        preload_recycle_data();
        preload_recycleB_data();
        preload_rescue_data();
    }

    /// <summary>
    /// Each preload is skipped when its list already has entries, so data loads once. A load that
    /// adds nothing is retried on the next call.
    /// </summary>
    public static void preload_aid_data()
    {
        if (aid_data.Count > 0)
            return;
        preload_aid_type_data("Config/Aid_Game", aid_data);
    }
    public static void preload_aidB_data()
    {
        if (aidB_data.Count > 0)
            return;
        preload_aid_type_data("Config/AidB_Game", aidB_data);
    }
    public static void preload_recycle_data()
    {
        if (recycle_data.Count > 0)
            return;
        preload_aid_type_data("Config/Recycle_Game", recycle_data);
    }
    public static void preload_recycleB_data()
    {
        if (recycleB_data.Count > 0)
            return;
        preload_aid_type_data("Config/RecycleB_Game", recycleB_data);
    }

    public static void preload_rescue_data()
    {
        if (rescue_data.Count > 0)
            return;
        // Each child of the RescueData prefab that carries RescueGameLevelData becomes one entry,
        // in child order. Children without it are skipped, and life prices keep their defaults.
        GameObject rd_go = Resources.Load<GameObject>("Minigames/Rescuegame/Prefabs/RescueData");
        if (rd_go == null)
            return;
        foreach (Transform t in rd_go.transform)
        {
            RescueGameLevelData d = t.GetComponent<RescueGameLevelData>();
            if (d == null)
                continue;
            game_data gd = new game_data();
            gd.difficulty = d.difficulty;
            gd.situation_id = d.situation_id;
            gd.description_term = d.description_term;
            gd.dyn_terms = d.did_you_know_terms;
            gd.start_title = d.start_title;
            rescue_data.Add(gd);
        }
    }

    /// <summary>
    /// The JSON is an array of rows. After transposing, the table is looked up by column name and
    /// then by situation id, e.g. table["Difficulty"]["s4"].
    /// </summary>
    private static void preload_aid_type_data(string fn, List<game_data> gdata)
    {
        TextAsset recycle_gd = Resources.Load<TextAsset>(fn);
        JsonData[] recycle_dat = JsonMapper.ToObject<JsonData[]>(recycle_gd.text);
        Dictionary<string, Dictionary<string, JsonData>> recycle_t_dat = WRUtil.transposeJson(recycle_dat);
        JsonData tempd = null;
        // Ids s1 through s199 are probed, and only those with a Briefing Description cell are
        // added. Those rows must also have Difficulty and Start Title cells, because both are read
        // with the dictionary indexer.
        for (int i = 1; i < 200; i++)
        {
            string sitnr = "s" + i;
            if (!recycle_t_dat["Briefing Description"].TryGetValue(sitnr, out tempd))
                continue;
            game_data gd = new game_data();
            gd.situation_id = sitnr;
            gd.difficulty = jh.get_int(recycle_t_dat["Difficulty"][sitnr]);
            gd.description_term = jh.get_string(recycle_t_dat["Briefing Description"][sitnr]);
            gd.start_title = jh.get_string(recycle_t_dat["Start Title"][sitnr]);
            // Tags are optional and are split on commas into dyn_terms.
            if (recycle_t_dat["Did You Know Tags"].TryGetValue(sitnr, out tempd))
                gd.dyn_terms = jh.get_string_list(recycle_t_dat["Did You Know Tags"][sitnr], ",".ToCharArray());
            gdata.Add(gd);
        }
    }
}

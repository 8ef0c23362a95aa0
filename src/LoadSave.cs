/*
 * Keeps game progress in PlayerPrefs under string keys. Awake collects every Chapter under
 * locationholder, including inactive ones, into the static chapterlist and then calls Load. Load
 * restores global counters and, for each chapter, its active state, play time, cutscene flag and
 * per-minigame lock, rank, tryharder and play count. Save writes the chapter and minigame values
 * back and then stores the resources. The other static pairs save and load their own data under
 * their own keys: numbered SDG states, icon positions stored as X/Y/Z float triples, and tutorial
 * lists stored as comma-separated prefab indices.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LoadSave : MonoBehaviour
{
	public GameObject locationholder;
	/// <summary>
	/// Shared by every static method here. Awake replaces the whole list, so Load, Save and
	/// unlock_all_level only see chapters once a LoadSave has awoken.
	/// </summary>
	public static List<Chapter> chapterlist = new List<Chapter>();
	
	/// <summary>
	/// Depth-first walk that stops descending at the first Chapter on each branch, so Chapters
	/// nested under another Chapter are not collected; Awake's GetComponentsInChildren call
	/// collects nested ones too.
	/// </summary>
	void gather_chapters_rec(GameObject go)
	{
		Chapter c = go.GetComponent<Chapter>();
		
		if(c != null)
		{
			chapterlist.Add(c);
		}else{
			foreach(Transform child in go.transform)
			{
				gather_chapters_rec(child.gameObject);
			}
		}
	}
	
	void Awake ()
	{
		// The true argument includes inactive chapters; Load needs them because it can reactivate
		// a chapter that was saved as active.
		chapterlist = locationholder.GetComponentsInChildren<Chapter>(true).ToList();
		Load();
	}
	
	public void _unlock_all_level()
	{
		unlock_all_level();
	}
	
	/// <summary>
	/// Skips test and act3 chapters. It activates every other chapter, unlocks all of its
	/// minigames, gives unranked ones that are not kimarad a rank of 3, sets the final level and
	/// saves the result.
	/// </summary>
	public static void unlock_all_level()
	{		
		foreach(Chapter c in chapterlist)
		{
			if(c.test)
				continue;
			
			if(c.act3)
				continue;
			
			if(c.gameObject.activeInHierarchy == false)
			{
				// A chapter activated here has its cutscene flag cleared. The minigame list is
				// refilled only for these chapters; already active chapters rely on the list Load
				// filled.
				c.unlock_cutscene_played = false;
				c.gameObject.SetActive(true);
				c.fill_minigame_list();
			}
			
			for(int i = 0 ; i < c.minigame_list.Count ; i++)
			{
				MinigameTest test = c.minigame_list[i];
				
				if(test.locked)
				{
					test.unlock();
				}
				
				if(test.Rank == 0 && !test.kimarad)
				{
					test.set_initial_rank(3);
				}
				
				// Later entries overwrite earlier ones, so the index ends at the last unlocked
				// minigame that is not a RandomMinigameLauncher.
				if(!test.locked && !(test is RandomMinigameLauncher))
				{
					c._active_minigame_index = i;
					
				}
				
			}
		}
		
		LevelupSystem.instance.DEBUG_set_final_level();
		
		Save();
	}
	
	/// <summary>
	/// Reads SDG01, SDG02 and so on in order until a key is missing, which the -100 default
	/// signals. Example: SDG01=-1, SDG02=100 and no SDG03 returns [-1, 100]. Values follow
	/// save_sdg's encoding, and list position k matches save_sdg index k.
	/// </summary>
	public static List<int> load_sdg()
	{
		List<int> ret = new List<int>();
		
		int i = 0;
		while(true)
		{
			
			int d = -100;
			d = PlayerPrefs.GetInt(string.Format("SDG{0:D2}", i+1), d);
			
			if(d == -100)
				break;
			
			ret.Add(d);
			i++;
		}
		
		return ret;
	}
	
	/// <summary>
	/// Encodes the element state as one int: -1 for locked, the pack's used count while in
	/// progress, 100 for seen and 1000 for completed. Any other state keeps -1. Index 0 is stored
	/// as SDG01.
	/// </summary>
	public static void save_sdg(int index)
	{
		sdg_elem e = SDGManager.instance.list[index];
		
		int state = -1;
		switch(e.state)
		{
			case sdg_state.locked:
				state = -1;
				break;
				
			case sdg_state.inprogress:
				state = e.pack.get_used_count();
				break;
				
			case sdg_state.seen:
				state = 100;
				break;
				
			case sdg_state.completed:
				state = 1000;
				break;
		}
		
		PlayerPrefs.SetInt(string.Format("SDG{0:D2}", index+1), state);
		
	}
	
	/// <summary>
	/// Loads icon categories 0 to 2. Within each category it reads numbered entries from 01 upward
	/// until an X key is missing. pos and index grow in step, so pos[k] belongs to category
	/// index[k]. Example key: the third icon of category 2 reads "ResourceIcon2/03/X".
	/// </summary>
	public static void load_resource_icons(ref List<Vector3> pos, ref List<int> index)
	{
		for(int i = 0 ; i < 3 ; i++)
		{
		
			int n = 0;
			while(true)
			{
				
				if(!PlayerPrefs.HasKey(string.Format("ResourceIcon{1}/{0:D2}/X",n+1,i)))
				{
					break;
				}
				index.Add(i);
				
				Vector3 v;
				
				v.x = PlayerPrefs.GetFloat(string.Format("ResourceIcon{1}/{0:D2}/X",n+1,i), 0.0f);
				v.y = PlayerPrefs.GetFloat(string.Format("ResourceIcon{1}/{0:D2}/Y",n+1,i), 0.0f);
				v.z = PlayerPrefs.GetFloat(string.Format("ResourceIcon{1}/{0:D2}/Z",n+1,i), 0.0f);
				pos.Add(v);
				
				n++;
			}
		}
	}
	
	/// <summary>
	/// Writes entries 1 to Count for one category, then deletes higher-numbered entries until it
	/// reaches a gap. Example: 5 saved before and 3 now deletes 04 and 05, so load_resource_icons
	/// stops at 3 instead of reading stale positions.
	/// </summary>
	public static void save_resource_icons(int index, List<GameObject> list)
	{
		for(int i = 0 ; i < list.Count ; i++)
		{
			Vector3 v = list[i].transform.position;
			
			PlayerPrefs.SetFloat(string.Format("ResourceIcon{1}/{0:D2}/X",i+1,index), v.x);
			PlayerPrefs.SetFloat(string.Format("ResourceIcon{1}/{0:D2}/Y",i+1,index), v.y);
			PlayerPrefs.SetFloat(string.Format("ResourceIcon{1}/{0:D2}/Z",i+1,index), v.z);
		}
		
		int n = list.Count;
		while(true)
		{
				
			if(PlayerPrefs.HasKey(string.Format("ResourceIcon{1}/{0:D2}/X",n+1,index)))
			{
				PlayerPrefs.DeleteKey(string.Format("ResourceIcon{1}/{0:D2}/X",n+1,index));
				PlayerPrefs.DeleteKey(string.Format("ResourceIcon{1}/{0:D2}/Y",n+1,index));
				PlayerPrefs.DeleteKey(string.Format("ResourceIcon{1}/{0:D2}/Z",n+1,index));
			}else{
				break;
			}
			
			n++;
		}
		
		
	}
	
	/// <summary>
	/// The end of the list is detected when X reads 0, which is the default for a missing key. v is
	/// reused between entries; Add stores a copy because Vector3 is a struct.
	/// </summary>
	public static void load_dyk_icons(ref List<Vector3> pos)
	{
		int n = 0;
		Vector3 v = new Vector3();
		while(true)
		{
				
			v.x = PlayerPrefs.GetFloat(string.Format("DYKIcon{0:D2}/X",n+1), 0.0f);
			if(v.x == 0.0f)
				break;
			
			v.y = PlayerPrefs.GetFloat(string.Format("DYKIcon{0:D2}/Y",n+1), 0.0f);
			v.z = PlayerPrefs.GetFloat(string.Format("DYKIcon{0:D2}/Z",n+1), 0.0f);
			pos.Add(v);
			
			n++;
		}
	}
	
	
	/// <summary>
	/// Same write-then-trim pattern as save_resource_icons, with a single unnumbered category.
	/// </summary>
	public static void save_dyk_icons(List<GameObject> list)
	{
		for(int i = 0 ; i < list.Count ; i++)
		{
			Vector3 v = list[i].transform.position;
			
			PlayerPrefs.SetFloat(string.Format("DYKIcon{0:D2}/X",i+1), v.x);
			PlayerPrefs.SetFloat(string.Format("DYKIcon{0:D2}/Y",i+1), v.y);
			PlayerPrefs.SetFloat(string.Format("DYKIcon{0:D2}/Z",i+1), v.z);
		}
		
		int n = list.Count;
		while(true)
		{
				
			if(PlayerPrefs.HasKey(string.Format("DYKIcon{0:D2}/X",n+1)))
			{
				PlayerPrefs.DeleteKey(string.Format("DYKIcon{0:D2}/X",n+1));
				PlayerPrefs.DeleteKey(string.Format("DYKIcon{0:D2}/Y",n+1));
				PlayerPrefs.DeleteKey(string.Format("DYKIcon{0:D2}/Z",n+1));
			}else{
				break;
			}
			
			n++;
		}
		
		
	}

	/// <summary>
	/// Tutorial hours are loaded before the counters and the chapter loop. Values that were never
	/// saved fall back to 0, or to -1 for the hint index and per-test lock and rank.
	/// </summary>
	public static void Load ()
	{
		LoadPauseHintTextIndex();
		
		load_minigame_tutorial_playtimes();
		
		GameEngine.instance.PlayTime = PlayerPrefs.GetFloat("PlayTime",  0.0f);
		// The session number is incremented and written back at once, so every Load counts as a
		// new session; the first run stores 1.
		GameEngine.instance.SessionNumber = PlayerPrefs.GetInt("SessionNumber",  0)+1;
		PlayerPrefs.SetInt("SessionNumber", GameEngine.instance.SessionNumber);
		GameEngine.instance.MissionPlayedCount = PlayerPrefs.GetInt("MissionPlayedCount",  0);
		GameEngine.instance.MissionSuccessCount = PlayerPrefs.GetInt("MissionSuccessCount",  0);
		
		GameEngine.instance.PlayedStoryMission = PlayerPrefs.GetInt("PlayedStoryMission",  0);
		GameEngine.instance.SucceededStoryMission = PlayerPrefs.GetInt("SucceededStoryMission",  0);

		GameEngine.instance.PlayedGrindMission = PlayerPrefs.GetInt("PlayedGrindMission",  0);
		GameEngine.instance.SucceededGrindMission = PlayerPrefs.GetInt("SucceededGrindMission",  0);

		GameEngine.instance.PlayedTriviaMission = PlayerPrefs.GetInt("PlayedTriviaMission",  0);
		GameEngine.instance.SucceededTriviaMission = PlayerPrefs.GetInt("SucceededTriviaMission",  0);
		
		foreach (Chapter c in chapterlist) {
			
			int active = -1;
			// -1 means nothing was saved, and the chapter then keeps the active state it has in
			// the scene.
			active = PlayerPrefs.GetInt (c.name + "/isactive", active);
			
			c.PlayTime = PlayerPrefs.GetFloat(c.name + "/playtime",  0.0f);
			
			int cutscene_played = 0;
			cutscene_played = PlayerPrefs.GetInt (c.name + "/cutsceneplayed", cutscene_played);
			
			c.unlock_cutscene_played = (cutscene_played == 1);
			
			//volt mentés
			if(active != -1)
				c.gameObject.SetActive(active==1);
			
			// The list is filled after the active state is applied and before the loop reads
			// minigame_list.
			c.fill_minigame_list();
			
			for(int i = 0 ; i < c.minigame_list.Count ; i++)
			{
				MinigameTest test = c.minigame_list[i];
				
				int locked = PlayerPrefs.GetInt(c.name + "/" + test.name + "/locked", -1);
				// Only a stored 0 unlocks. A stored 1 or a missing key leaves the test as the
				// scene set it, so Load never relocks a test.
				if(locked != -1 && locked == 0)
				{
					test.unlock();
				}
				
				if(!test.locked && !(test is RandomMinigameLauncher))
				{
					c._active_minigame_index = i;
				}
				
				int rank = PlayerPrefs.GetInt(c.name + "/" + test.name + "/rank", -1);
				int tryharder = PlayerPrefs.GetInt(c.name + "/" + test.name + "/tryharder", 0);
				
				test.TryHarder = tryharder;
				test.PlayCount = PlayerPrefs.GetInt(c.name + "/" + test.name + "/playcount",  0);
				
				// Missing (-1) and 0 ranks are skipped, so Save's 0 for an unranked test is not
				// applied as a rank.
				if(rank > 0)
				{
					test.set_initial_rank(rank);
				}
			}

		}
				
	}
	
	/// <summary>
	/// Load turns this into unlock_cutscene_played only when the stored value is exactly 1.
	/// </summary>
	public static void ChapterCutscenePlayed(Chapter c)
	{
		PlayerPrefs.SetInt(c.name + "/cutsceneplayed", 1);
	}
	
	public static void SavePlayTime()
	{
		PlayerPrefs.SetFloat("PlayTime", GameEngine.instance.PlayTime);
	}
	
	public static void SaveChapterPlayTime(Chapter c)
	{
		PlayerPrefs.SetFloat(c.name + "/playtime", c.PlayTime);
	}
	
	public static void SavePauseHintTextIndex()
	{
		PlayerPrefs.SetInt("pausehinttextindex", GameEngine.instance.PauseHintTextIndex);
	}
	
	/// <summary>
	/// -1 when no index has been saved yet.
	/// </summary>
	public static void LoadPauseHintTextIndex()
	{
		GameEngine.instance.PauseHintTextIndex = PlayerPrefs.GetInt("pausehinttextindex", -1);
	}
	
	/// <summary>
	/// Writes each chapter's own activeSelf flag, which Load later passes to SetActive. The session
	/// number, mission counters and cutscene flags are not written here. Resources are saved last
	/// through resource_changed.
	/// </summary>
	public static void Save ()
	{
		PlayerPrefs.SetFloat("PlayTime", GameEngine.instance.PlayTime);
		
		foreach (Chapter c in chapterlist) {
			
			PlayerPrefs.SetInt (c.name + "/isactive", c.gameObject.activeSelf ? 1 : 0);
			PlayerPrefs.SetFloat (c.name + "/playtime", c.PlayTime);
			
			for(int i = 0 ; i < c.minigame_list.Count ; i++)
			{
				MinigameTest test = c.minigame_list[i];
				// Locked is stored as 1 or 0; Load acts only on 0.
				PlayerPrefs.SetInt (c.name + "/" + test.name + "/locked", test.locked ? 1 : 0);
				PlayerPrefs.SetInt (c.name + "/" + test.name + "/rank", test.Rank);
				PlayerPrefs.SetInt (c.name + "/" + test.name + "/tryharder", test.TryHarder);
				PlayerPrefs.SetInt (c.name + "/" + test.name + "/playcount", test.PlayCount);
				
			}

		}
		
		
		resource_changed();

	}
	
	public static void mission_complete(MinigameTest m)
	{
	}
	
	/// <summary>
	/// Missing keys load as 0. The values are read from the same keys that resource_changed writes.
	/// </summary>
	public static void load_resources()
	{
		int planet = PlayerPrefs.GetInt("Resource/Planet", 0);
		int assets = PlayerPrefs.GetInt("Resource/Assets", 0);
		int manpower = PlayerPrefs.GetInt("Resource/Manpower", 0);
		int superpower = PlayerPrefs.GetInt("Resource/Superpower", 0);
		
		ResourceManager.instance.ResourceList[WRResource.Type.Planet].setValue(planet, true);
		ResourceManager.instance.ResourceList[WRResource.Type.Assets].setValue(assets, true);
		ResourceManager.instance.ResourceList[WRResource.Type.Manpower].setValue(manpower, true);
		ResourceManager.instance.ResourceList[WRResource.Type.SuperPower].setValue(superpower, true);
	}
	
	/// <summary>
	/// Written under the key that load_level reads.
	/// </summary>
	public static void level_changed(int new_level)
	{
		PlayerPrefs.SetInt("Resource/Level", new_level);
	}
	
	/// <summary>
	/// Also reloads all resources before returning the saved level, which defaults to 0.
	/// </summary>
	public static int load_level()
	{
		load_resources();
		return PlayerPrefs.GetInt("Resource/Level", 0);
	}
	
	/// <summary>
	/// Each key holds comma-separated indices into tutorial_prefab_list. Example: "2,0" enqueues
	/// prefab 2 and then prefab 0. Out-of-range indices are skipped, while a part that is not a
	/// number makes int.Parse throw. Entries are appended to the existing collections, which are
	/// not cleared first.
	/// </summary>
	public static void load_worldmap_tutorial_info()
	{
		if(PlayerPrefs.HasKey("pending_tutorials"))
		{
			string s = PlayerPrefs.GetString("pending_tutorials");
			string[] parts = s.Split(',');
			foreach(string part in parts)
			{
				int i = int.Parse(part);
				if(i >= 0 && i < GameEngine.instance.tutorial_prefab_list.Count)
				{
					GameEngine.instance.PendingTutorials.Enqueue(GameEngine.instance.tutorial_prefab_list[i]);
				}
			}
		}
		
		if(PlayerPrefs.HasKey("played_tutorials"))
		{
			string s = PlayerPrefs.GetString("played_tutorials");
			string[] parts = s.Split(',');
			foreach(string part in parts)
			{
				int i = int.Parse(part);
				if(i >= 0 && i < GameEngine.instance.tutorial_prefab_list.Count)
				{
					GameEngine.instance.PlayedTutorials.Add(GameEngine.instance.tutorial_prefab_list[i]);
				}
			}
		}
		
		GameEngine.instance.PlayedTutorialIndex = PlayerPrefs.GetInt("played_tutorial_index", 0);
	}
	
	/// <summary>
	/// Converts each collection to prefab indices with IndexOf and drops objects that are not in
	/// tutorial_prefab_list. When nothing remains, the key is deleted instead of storing an empty
	/// string, which load_worldmap_tutorial_info would try to parse.
	/// </summary>
	public static void save_worldmap_tutorial_info()
	{
		if(GameEngine.instance.PendingTutorials.Count == 0)
		{
			PlayerPrefs.DeleteKey("pending_tutorials");
		}else{
			string s = string.Empty;
			bool empty = true;
			foreach(GameObject go in GameEngine.instance.PendingTutorials)
			{
				int i = GameEngine.instance.tutorial_prefab_list.IndexOf(go);
				if(i != -1)
				{
					// Adds a separator before every index except the first.
					if(s != string.Empty)
					{
						s += ",";
					}
					s += i.ToString();
					empty = false;
				}
			}
			
			if(!empty)
			{
				PlayerPrefs.SetString("pending_tutorials", s);
			}else{
				PlayerPrefs.DeleteKey("pending_tutorials");
			}
		}
		
		if(GameEngine.instance.PlayedTutorials.Count == 0)
		{
			PlayerPrefs.DeleteKey("played_tutorials");
		}else{
			string s = string.Empty;
			bool empty = true;
			foreach(GameObject go in GameEngine.instance.PlayedTutorials)
			{
				int i = GameEngine.instance.tutorial_prefab_list.IndexOf(go);
				if(i != -1)
				{
					if(s != string.Empty)
					{
						s += ",";
					}
					s += i.ToString();
					empty = false;
				}
			}
			
			if(!empty)
			{
				PlayerPrefs.SetString("played_tutorials", s);
			}else{
				PlayerPrefs.DeleteKey("played_tutorials");
			}
		}
		
		PlayerPrefs.SetInt("played_tutorial_index", GameEngine.instance.PlayedTutorialIndex);
	}
	
	/// <summary>
	/// Values are hour counts (Ticks / TicksPerHour), as written by Minigame.start_tutorial, and
	/// index last_tutorial_play_hours by minigame type. A missing key gives 0, which makes the hour
	/// difference large enough for the tutorial to show again.
	/// </summary>
	public static void load_minigame_tutorial_playtimes()
	{
		Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Aid] = PlayerPrefs.GetInt("AidTutorialPlayTime", 0);
		Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Aidb] = PlayerPrefs.GetInt("AidBTutorialPlayTime", 0);
		Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Recycle] = PlayerPrefs.GetInt("RecycleTutorialPlayTime", 0);
		Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Recycleb] = PlayerPrefs.GetInt("RecycleBTutorialPlayTime", 0);
		Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Rescue] = PlayerPrefs.GetInt("RescueTutorialPlayTime", 0);
		Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Calendar] = PlayerPrefs.GetInt("CalendarTutorialPlayTime", 0);
		Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Trivia] = PlayerPrefs.GetInt("TriviaTutorialPlayTime", 0);
		Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Shopping] = PlayerPrefs.GetInt("ShoppingTutorialPlayTime", 0);
	}
	
	public static void save_minigame_tutorial_playtimes()
	{
		PlayerPrefs.SetInt("AidTutorialPlayTime", Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Aid]);
		PlayerPrefs.SetInt("AidBTutorialPlayTime", Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Aidb]);
		PlayerPrefs.SetInt("RecycleTutorialPlayTime", Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Recycle]);
		PlayerPrefs.SetInt("RecycleBTutorialPlayTime", Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Recycleb]);
		PlayerPrefs.SetInt("RescueTutorialPlayTime", Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Rescue]);
		PlayerPrefs.SetInt("CalendarTutorialPlayTime", Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Calendar]);
		PlayerPrefs.SetInt("TriviaTutorialPlayTime", Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Trivia]);
		PlayerPrefs.SetInt("ShoppingTutorialPlayTime", Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Shopping]);
	}
	
	/// <summary>
	/// Reads the live resource values and stores them under the keys load_resources reads. Save
	/// calls it too, so resources are written on every full save.
	/// </summary>
	public static void resource_changed()
	{
		int planet = ResourceManager.instance.getResourceValue(WRResource.Type.Planet);
		int assets = ResourceManager.instance.getResourceValue(WRResource.Type.Assets);
		int manpower = ResourceManager.instance.getResourceValue(WRResource.Type.Manpower);
		int superpower = ResourceManager.instance.getResourceValue(WRResource.Type.SuperPower);
		
		PlayerPrefs.SetInt("Resource/Planet", planet);
		PlayerPrefs.SetInt("Resource/Assets", assets);
		PlayerPrefs.SetInt("Resource/Manpower", manpower);
		PlayerPrefs.SetInt("Resource/Superpower", superpower);
	}
}

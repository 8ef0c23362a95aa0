/*
 * Holds one chapter's missions. Awake collects the MinigameTest children in order, numbers them by
 * position and chains each mission's leave cutscene to its follow-up's previous cutscene; the
 * first mission takes the unlock cutscene. Start creates the did-you-know pack, hands the chapter
 * to the walker and begins counting play time. The active mission is stored as an index into the
 * list, and the progress properties scan that list, skipping trivia and random launchers as each
 * requires.
 */
using UnityEngine;
using System.Collections.Generic;

public class Chapter : MonoBehaviour
{
	private float play_time = 0;
	
	public float PlayTime
	{
		get{ return play_time; }
		set{ play_time = value; }
	}
	
	public string ChapterName = "Chapter";
	public int superpower_reward = 10;
	public string actor_name = "professor";
	
	public bool activate_life_system;
	
	//this puts the actor in the first mission, poses him and makes him celebrate
	public bool act3;
	//capa antiga que já funciona para colocar ruas como se estivessem desbloqueadas
	public bool test;
	private bool _unlock_cutscene_played;
	
	public bool unlock_cutscene_played{ get{ return _unlock_cutscene_played; } set{ _unlock_cutscene_played = value; } }
	
	public void start_unlock_cutscene(){

		// Runs at most once: it teleports the walker to the first mission, starts the cutscene and
		// records it through LoadSave.
		if(unlock_cutscene&&!_unlock_cutscene_played){
			walker.teleport(minigame_list[0]);
			unlock_cutscene.SetActive(true);
			unlock_cutscene.GetComponent<Cutscene>().start(this,0,false,true);
			LoadSave.ChapterCutscenePlayed(this);
		}
		
		// The flag is set even when no unlock cutscene exists, so later calls do nothing.
		_unlock_cutscene_played=true;
	}
	
	public GameObject unlock_cutscene;
	
	void OnEnable(){

	}

	private int active_minigame_index;

    public int _active_minigame_index
    {
        get
        {
            return active_minigame_index;
        }
        set { active_minigame_index = value; }
    }

    public MinigameTest active_minigame
    {
		get{return list[active_minigame_index];} 
		set{ active_minigame_index=value.index;} 
	}
	
	public MinigameTest next_minigame{
		// -1 from next_active_minigame_index means there is no follow-up, which gives null.
		get{return next_active_minigame_index<0 ? null : list[next_active_minigame_index];} 
	}
	
	public ChapterWalker walker;

	public List<MinigameTest> minigame_list{
		get{ return list; } 
	}

	private List<MinigameTest> list = new System.Collections.Generic.List<MinigameTest>();

	private dyn_pack _dyn_pack;

	public string did_you_know_pack_name="Chapter1";

	public dyn_pack dyn_pack{get{ return _dyn_pack; }}

	/// <summary>
	/// True when every non-random mission has a nonzero Rank. Trivia counts here and locked state
	/// is not checked, unlike Finished.
	/// </summary>
	public bool complete{ 
		get{
			foreach(MinigameTest t in list){
				if(t is RandomMinigameLauncher)
					continue;
				
				if(t.Rank==0)
					return false;
				}

			return true;
		}
	}
	
	[SerializeField ]
	private string[] polaroidMusicNames;

	public string getPolaroidMusicName( int id )
	{
		// Ids at or past the array length give null.
		if (id < polaroidMusicNames.Length) {
			return polaroidMusicNames [id];
		}
		return null;
	}
	
	public void dialog_finished()
	{

		// Debug.Break pauses playback in the editor before the story actor grows.
		Debug.Break();

		StoryActor a=active_minigame.story_actor;
		
		if(a)
			a.Grow();
	}

	public void start_first_minigame(){
		
		minigame_list[0].start_minigame();
	}

	public void minigame_tapped(MinigameTest m){
		
		// Taps on locked missions are ignored; otherwise the mission becomes active through its
		// index and the walker moves to it.
		if(m.locked)
			return;
		
		active_minigame=m;
		
		walker.teleport(m);
	}

	public int next_active_minigame_index{
			get{
			// Only the first entry of next_minigames is followed.
			if(active_minigame.next_minigames!=null&&active_minigame.next_minigames.Count>0&&active_minigame.next_minigames[0]!=null){

				return active_minigame.next_minigames[0].index;
			}

			return -1;
			}}

	public void minigame_completed(MinigameTest m){

		if(m.CutsceneOnLeave){
			
			m.CutsceneOnLeave.SetActive(true);
			m.CutsceneOnLeave.GetComponent<Cutscene>().start(this,m.index,false,false);
		}
	}
	
	public void fill_minigame_list(){
		
		list.Clear();
		
		int index=0;
		
		foreach(Transform t in transform)
		{
			MinigameTest mt=t.GetComponent<MinigameTest>();
			
			if(mt==null)
				continue;

			//if cutscene button has prev cutscene
			
			if(mt.next_minigames.Count>0&&mt.next_minigames[0]!=null){
				mt.next_minigames[0].PrevMinigameCutscene=mt.CutsceneOnLeave;
			}
			
			// The list is empty only while handling the first MinigameTest child, so that child
			// alone gets the unlock cutscene.
			if(list.Count==0){
				mt.PrevMinigameCutscene=unlock_cutscene;
			}
			
			// Each index equals the mission's position in the list, which active_minigame and
			// next_minigame rely on.
			mt.index=index++;
			
			list.Add(mt);
		}
	}
	
	void Awake()
	{
		fill_minigame_list();
	}
	
	// Use this for initialization
	void Start ()
	{
		_dyn_pack=DidYouKnowManager.instance.create_pack(did_you_know_pack_name);

		walker.SetChapter(this);
		
		if(activate_life_system)
			LifeSystem.instance.activated=true;
		
		// The first call comes after 60 seconds and then every 60; each call adds 60, so play time
		// grows in whole minutes and is saved each time.
		InvokeRepeating("update_playtime",60,60);
	}
	
	void update_playtime ()
	{
		play_time+=60;
		LoadSave.SaveChapterPlayTime(this);
	}

	public bool Finished{ 
		get{
			foreach(MinigameTest m in minigame_list)
			{
				if(m.type==MinigameTest.Type.Trivia)
					continue;

				if(m is RandomMinigameLauncher)
					continue;

				// Locked missions and unranked missions both leave the chapter unfinished.
				if(m.locked||m.Rank==0)
					return false;
			}
			return true; 
		} 
	}

	public int StoryMissionFinishedCount{
		get{
			int co=0;
			foreach(MinigameTest m in minigame_list)
			{
				if(m.type==MinigameTest.Type.Trivia)
					continue;
				
				if(m is RandomMinigameLauncher)
					continue;
				
				
				if(!m.locked&&m.Rank!=0)
					co++;
			}
			return co; 
		} 
	}

	public int GrindMissionPlayedCount{
		get{
			int co=0;
			foreach(MinigameTest m in minigame_list)
			{
				if(m is RandomMinigameLauncher){
					// PlayCount is summed over random launchers only.
					co+=m.PlayCount;
				}
			}
			return co; 
		} 
	}

	//last story mission played, excluding trivias and random missions
	public MinigameTest LastMission{
		get{
			
			MinigameTest r=null;
			
			// Returns the last unlocked story mission in list order, or null when none exists.
			foreach(MinigameTest m in minigame_list){

				if(m.locked||m.type==MinigameTest.Type.Trivia)
					continue;
				
				if(m is RandomMinigameLauncher)
					continue;
				
				r=m;
			}
			
			return r;
		}
	}
	
	//last unlocked mission, excluding trivias
	//random missions only count when no mission is locked
	public MinigameTest LastUnlockedMission{
		// If any mission is locked, the result is the last unlocked story mission; otherwise
		// random launchers count too. Example: [A story, B random, C locked] gives A, while [A
		// story, B random] gives B.
		get{
			
			MinigameTest r=null;
			MinigameTest temp_rand_mission=null;
			
			bool restore_random=false;
			
			foreach(MinigameTest m in minigame_list){
				
				if(m.locked)
					restore_random=true;
				
				if(m.locked||m.type==MinigameTest.Type.Trivia)
					continue;
				
				r=m;
				
				if(r is RandomMinigameLauncher)
					continue;
				
				temp_rand_mission=r;
			}
			
			if(restore_random)
				r=temp_rand_mission;
			
			return r;
		}
	}
}

using UnityEngine;
using System.Collections.Generic;
using LitJson;

//## <summary> Singleton DataHolder class that reads and serializes Tasks and Situations configuration
//## <para> loaded in Json format from Resources </para> </summary>
//## <seealso cref="CalendarBTask.cs" />
//## <seealso cref="CalendarBSituation.cs" />
public class CalendarBHolder : MonoBehaviour 
{
	private Dictionary< string,  CalendarBTask> _allTasks = new Dictionary< string, CalendarBTask>();
	private Dictionary< string,  CalendarBSituation> _allSituations = new Dictionary< string, CalendarBSituation>();
	
	//## <summary> Singleton pattern getter property for Calendar Situations </summary>
	public Dictionary< string,  CalendarBSituation> Situations { get{ return _allSituations; } }

	public static CalendarBHolder instance = null;

	void OnDestroy()
	{
		// Only the registered instance clears the static, so destroying a duplicate leaves the
		// original reachable.
		if(instance==this)
			instance = null;
	}

	//## <summary> Singleton pattern setter method </summary>
	void Awake()
	{
		if(instance==null) {
			instance = this;
		}
		else
		{
			Debug.LogErrorFormat( "Destroying second CalendarHolder {0}", name );
			
			DestroyImmediate( gameObject );
		}
		
		// Tasks must load first, because situation rows resolve their task ids through getTask.
		loadAllTasks ("Config/Calendar");
		loadAllSituations ("Config/Calendar");
	}
	
	// Use this for initialization
	void Start ()
	{ 
	}
	
	//## <summary> Read all tasks from given Json file </summary>
	public void loadAllTasks( string fileName )
	{
		int row = 0;
		
		// Any exception, including a missing asset leaving metadata null, stops the whole file;
		// tasks read before it stay, and the row is logged.
		try
		{
			TextAsset metadata = Resources.Load<TextAsset>( fileName );
			JsonData[] jtasks = JsonMapper.ToObject<JsonData[]>( metadata.text );
			
			// Cleared only after the JSON parsed, so a file that fails to parse keeps the previous
			// tasks.
			_allTasks.Clear();
			
			for( row = 0; row < jtasks.Length; ++row )
			{
				JsonData jd = jtasks[ row ];
				
				// Rows without a "Task ID" key, such as heading rows, are skipped.
				if( !jd.Keys.Contains( "Task ID" ) )
					continue;
				
				CalendarBTask task = new CalendarBTask( jd );
				
				if( string.IsNullOrEmpty( task._id ) )
				{
					continue; // no id, never mind then!
				}
				
				// A repeated id overwrites the earlier row.
				_allTasks[ task._id ] = task;
			}
		}
		catch
		{
			Debug.LogErrorFormat( "Cannot parse {0} at row {1}!", fileName, row );
		}
	}

	//## <summary> Read all situations from given Json file </summary>
	public void loadAllSituations( string fileName )
	{
		int row = 0;
		
		try
		{
			TextAsset metadata = Resources.Load<TextAsset>( fileName );
			JsonData[] jsituations = JsonMapper.ToObject<JsonData[]>( metadata.text );
			
			_allSituations.Clear();
			
			List<string> headers = new List<string>();
			
			int startSituations = 0;
			string firstTask = null;
			// Sheet layout: rows before the one whose "Task Name" is "Name" are task rows. That
			// row and all rows after it are property rows. Every other key in that row is a
			// situation name. With no such row, no situations are built.
			for( row = 0; row < jsituations.Length; ++row )
			{
				// firstTask is only scratch space here; it is reused again for Pillar Category.
				if( !WRUtil.TryGetString( jsituations[ row ], "Task Name", ref firstTask ) || firstTask != "Name" )
					continue;
				
				headers.AddRange( jsituations[ row ].Keys );
				
				headers.Remove( "Task Name" );
				
				startSituations = row;
				
				break;
			}
			
			foreach( string situationName in headers )
			{
				CalendarBSituation situation = new CalendarBSituation();
				
				// Column titles come only from row 0, under keys like "Flood:Base Day 1" to "Base
				// Day 7". A missing title becomes an empty string.
				for( int column = 1; column < 8; ++column )
				{
					string combinedTitle = string.Format( "{0}:Base Day {1}", situationName, column );
					string columnTitle = null;
					
					WRUtil.TryGetString( jsituations[ 0 ], combinedTitle, ref columnTitle );
					
					if( columnTitle == null )
						columnTitle = string.Empty;

					situation._columnTitles[ column - 1 ] = columnTitle;
				}
				
				// Reuses row, so an error message reports the row of the situation being read, not
				// the header search.
				for( row = 0; row < jsituations.Length; ++row )
				{
					if( row < startSituations )
					{
						string taskId = null;
						
						if( !WRUtil.TryGetString( jsituations[ row ], "Task ID", ref taskId ) )
							continue;
						
						CalendarBTask task = getTask( taskId );
						
						if( task == null )
							continue;
						
						for( int day = 0; day < 7; ++day )
						{
							string combinedTitle = string.Format( "{0}:Base Day {1}", situationName, day + 1 );
							List< string > slotList = new List<string>();
							
							// A cell holds comma-separated 1-based slot numbers. "2,f3" puts the
							// task in slot 2 unlocked and slot 3 locked. A day with no cell is
							// skipped.
							if( !WRUtil.TryGetStringArray( jsituations[ row ], combinedTitle, ref slotList, "," ) )
							{
								continue;
							}
							
							// Counts a day as used once its cell exists, even if none of its slots
							// parse.
							situation._daysPerWeek = Mathf.Max( situation._daysPerWeek, day + 1 );
							
							foreach( string slotString in slotList )
							{
								string slotTrimmed = slotString;
								//trim locked state char
								int index = slotString.IndexOf( "f" );
								if( index != -1 )
									slotTrimmed = slotTrimmed.Remove( index, 1 );
								
								int slot = -1;
								if( int.TryParse( slotTrimmed, out slot ) )
								{
									CalendarBSituation.DayPreset dayPreset = new CalendarBSituation.DayPreset();
									
									dayPreset._locked = index == -1 ? false : true;
									dayPreset._task = task;
									
									
									// Slot numbers above _maxSlotsPerDay are dropped. A later row
									// naming the same day and slot overwrites the earlier preset.
									if( day < situation._baseDaysMatrix.GetLength( 0 ) && slot - 1 < situation._baseDaysMatrix.GetLength( 1 ) )
									{
										situation._baseDaysMatrix[ day, slot - 1 ] = dayPreset;
										
										// _slotsPerDay ends up as the highest slot number used on
										// any day.
										situation._slotsPerDay = Mathf.Max( situation._slotsPerDay, slot );
									}
								}
							}
						}
						
						int availableTasks = -1;
						// Tasks without an "<situation>:Available Tasks" cell are left out of
						// _availableTasks.
						if( WRUtil.TryGetInt( jsituations[ row ], string.Format( "{0}:Available Tasks", situationName ), ref availableTasks ) )
							situation._availableTasks[ task ] = availableTasks;
					}
					else
					{
						// Property rows are keyed by their "Task Name" cell; the value sits in
						// this situation's column. Unknown keys are ignored.
						string taskName=string.Empty;
						
						WRUtil.TryGetString( jsituations[ row ], "Task Name", ref taskName );
						
						switch( taskName )
						{
						case "Name":
							WRUtil.TryGetString( jsituations[ row ], situationName, ref situation._name );
							
							break;
							
						case "Start Cutscene Chapter Index":
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation.start_cutscene_chapter_index);
							break;
							
						case "Start Cutscene Dialog Index":
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation.start_cutscene_dialog_index);
							break;
							
						case "Short Description":
							WRUtil.TryGetString( jsituations[ row ], situationName, ref situation._short_description);
							break;
							
						case "Difficulty":
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation._difficulty);
							break;
							
						case "Briefing Description":
							WRUtil.TryGetString( jsituations[ row ], situationName, ref situation._briefing_description);
							break;
							
						case "Start Title":
							WRUtil.TryGetString( jsituations[ row ], situationName, ref situation.start_title);
							break;
							
						case "Escalation Size":
							WRUtil.TryGetString( jsituations[ row ], situationName, ref situation._escalationSize );
							
							break;
							
						case "Did You Know Tags":
							WRUtil.TryGetStringArray( jsituations[ row ], situationName, ref situation._didYouKnowTags, "," );
							
							break;
							
						
						case "Character Race":
							WRUtil.TryGetString( jsituations[ row ], situationName, ref situation._characterRace );
							
							break;
							
						case "Character Gender":
							WRUtil.TryGetString( jsituations[ row ], situationName, ref situation._characterGender );
							
							break;
							
						case "Character Age":
							WRUtil.TryGetString( jsituations[ row ], situationName, ref situation._characterAge );
							
							break;
						
						case "Region Tag":
							WRUtil.TryGetString( jsituations[ row ], situationName, ref situation._regionTag );
							
							break;
							
						case "Pillar Category":
							if( WRUtil.TryGetString( jsituations[ row ], situationName, ref firstTask ) )
							{
								// Matches by exact enum name. Relies on WRResource.Type running
								// contiguously from 0 up to INVALID.
								for(  int i = 0; i != (int)WRResource.Type.INVALID; ++i )
								{
									
									WRResource.Type tt = (WRResource.Type) i;
									
									if( tt.ToString() == firstTask )
									{
										situation._pillarCategory = tt;
										break;
									}
								}
								
								// An unknown name only warns; the situation keeps INVALID.
								if( situation._pillarCategory == WRResource.Type.INVALID )
									Debug.LogWarningFormat( "PillarCategory {0} for situation {1} not found!", firstTask, situationName );
							}
							break;
							
						case "First Day":
							WRUtil.TryGetString( jsituations[ row ], situationName, ref situation._firstDay );
							
							break;
							
						case "Non Working Days":
							WRUtil.TryGetStringArray( jsituations[ row ], situationName, ref situation._nonWorkingDays, "," );
							break;
							
						case "Need Health":
							// The Need rows map to differently named fields: Health to
							// _needPlanet, Social to _needManpower, Development to _needAssets.
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation._needPlanet );
							
							break;
							
						case "Need Social":
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation._needManpower );
							break;
							
						case "Need Development":
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation._needAssets );
							break;
							
						case "Row Titles":
							WRUtil.TryGetStringArray( jsituations[ row ], situationName, ref situation._rowTitles, "," );
							
							break;
							
							
						case "RewardMultiplier":
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation._rewardMultiplier );
							break;
							
						case "BaseScore":
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation._baseScore );
							break;
							
						case "ScoreMultiplier":
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation._scoreMultiplier );
							break;
							
						case "Rank1":
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation._rank1 );
							break;
							
						case "Rank2":
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation._rank2 );
							break;
							
						case "Rank3":
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation._rank3 );
							break;
							
						case "Max Score":
							WRUtil.TryGetInt( jsituations[ row ], situationName, ref situation._maxScore );
							break;
							
						case "Reward Names":
							WRUtil.TryGetStringArray( jsituations[ row ], situationName, ref situation._rewardNames, "," );
							break;
						}
					}
				}
				
				
				// Columns with no "Name" value are dropped. Situations are keyed by their column
				// header, not their display name.
				if( !string.IsNullOrEmpty( situation._name ) )
				{
					_allSituations[ situationName ] = situation;
				}
			}
		}
		catch
		{
			// Situations are cleared before parsing, so a failure here leaves only the ones
			// finished before it.
			Debug.LogErrorFormat( "Cannot parse {0} at row {1}!", fileName, row );
		}
	}

	//## <summary> Singleton Pattern Getter for all created tasks </summary>
	//## <p> Call this to retrieve the task, check if it is not null! </p>
	//## <param name="taskId"> ID of task to be retrieved </param>
	//## <returns> A pointer to the requested Task, or null if it was not successful </returns>
	//## <seealso cref="CalendarBTask.cs" />
	public CalendarBTask getTask( string taskId )
	{
		// Returns null for an empty or unknown id instead of throwing.
		if( string.IsNullOrEmpty( taskId ) )
			return null;
		
		if( !_allTasks.ContainsKey( taskId ) )
			return null;
		
		return _allTasks[ taskId ];
	}
    //## <summary> Singleton Pattern Getter for all created situations </summary>
	//## <p> Call this to retrieve the situation, check if it is not null! </p>
	//## <param name="situationId"> ID of situation to be retrieved </param>
	//## <returns> A pointer to the requested situation, or null if it was not successful </returns>
	//## <seealso cref="CalendarBSituation.cs" />
    public CalendarBSituation getCalendarSituation( string situationId )
    {
        if( string.IsNullOrEmpty( situationId ) )
            return null;

        if( !_allSituations.ContainsKey( situationId ) )
            return null;

        return _allSituations[situationId];
    }

	//## <summary> Instantiates and returns a new GameObject of a prefab associated with the given task </summary>
	//## <param name="task"> Task to be used as key for a prefab name
	//## <para> The given prefab name (field prefab from Json) must be a valid name of a gameObject on Resources folder </para></param>
	//## <param name="parent"> Transform that should be used to initialize the new gameObject </param>
	//## <returns> The newly instantiated GameObject </returns>
	//## <remarks> Call this method to load the tasks GameObjects to your game </remarks>
	//## <seealso cref="CalendarBTask.cs" />
	public GameObject spawnTaskGraphic( CalendarBTask task, Transform parent )
	{
		if( task == null )
			return null;
		
		return spawnTaskGraphic( task._prefabName, parent );
	}

	//## <summary> Instantiates and returns a new GameObject of a prefab associated with the given task </summary>
	//## <param name="prefabName"> The given prefab name (field prefab from Json) must be a valid name of a gameObject on Resources folder </param>
	//## <param name="parent"> Transform that should be used to initialize the new gameObject </param>
	//## <returns> The newly instantiated GameObject </returns>
	//## <remarks> Call this method to load the tasks GameObjects to your game </remarks>
	//## <seealso cref="CalendarBTask.cs" />
	//## <seealso cref="spawnTaskGraphic(CalendarBTask, Transform)" />
	public GameObject spawnTaskGraphic( string prefabName, Transform parent )
	{
		if( string.IsNullOrEmpty( prefabName ) )
		{
			return null;
		}
		// The name is a path under a Resources folder; null is returned when nothing loads.
		GameObject prefab = Resources.Load<GameObject>( prefabName );
		
		if( prefab == null )
			return null;
		
		GameObject go = Instantiate( prefab );
		
		if( parent )
		{
			// worldPositionStays false keeps the prefab's local transform under the new parent, as
			// UI elements need.
			go.transform.SetParent( parent, false );
		}
		return go;
	}
}

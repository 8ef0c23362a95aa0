using UnityEngine;
using System.Collections.Generic;

//## <summary> Class for situation holder. Use along with
//## <para> its matching CalendarBTask, that can be fetch
//## on the calendar task dictionary </para> </summary>
//## <seealso cref="CalendarBHolder.cs" />
//## <seealso cref="CalendarBTask.cs" />
public class CalendarBSituation 
{
	/// <summary>
	/// Sizes the first dimension of _baseDaysMatrix and _columnTitles; the loader reads "Base Day
	/// 1" to "Base Day 7" to match.
	/// </summary>
	public const int _maxDaysPerWeek = 7;
	/// <summary>
	/// Second dimension of _baseDaysMatrix. Cells the config never fills stay null.
	/// </summary>
	public const int _maxSlotsPerDay = 9;

	//## <summary> Quick representation of a slot of a Day (Actually a slot!) </summary>
	//## <seealso cref="CalendarBTask.cs" />
	public class DayPreset
	{
		//## <summary> Assigned task to that slot (may be null) </summary>
		public CalendarBTask _task;
		
		//## <summary> Is this slot locked? Locked slots cannot be modified! </summary>
		public bool _locked;
	}
	
	//## <summary> Displayed name for this situation </summary>
	public string _name;
	//## <summary> Shortened description for this situation </summary>
	public string _short_description;
	//## <summary> How many days can a player work on this situation </summary>
	public int _daysPerWeek;
	//## <summary> How many slots the player can assign on a day </summary>
	public int _slotsPerDay;
	//## <summary> Initial preset to use when starting this situation </summary>
	public DayPreset[,] _baseDaysMatrix = new DayPreset[_maxDaysPerWeek, _maxSlotsPerDay];

	//## <summary> How the escalation meter will behave.
	//## <para> "large" = will grow a lot per task correctly done; "small" will grow a little bit; "large_and_happy" will not got below a base value </para> </summary>
	public string _escalationSize; //large, small or large_and_happy

	//## <summary> Index of the dialog of the starting cutscene </summary>
	public int start_cutscene_dialog_index=-1;
	//## <summary> Index of the chapter of the starting cutscene </summary>
	public int start_cutscene_chapter_index=-1;
	//## <summary> Difficulty of this situation </summary>
	public int _difficulty = 1;
	//## <summary> This is the text of briefing description </summary>
	public string _briefing_description = "United Calendar Description";
	
	/// <summary>
	/// Shown when the config has no "Start Title" row.
	/// </summary>
	public string start_title="Not found!";
	/// <summary>
	/// Filled from the comma-separated "Did You Know Tags" row.
	/// </summary>
	public List<string> _didYouKnowTags = new List<string>();
	//## <summary> Sums up the wr information
	//## <para> Resource Type </para> </summary>
	public WRResource.Type _pillarCategory = WRResource.Type.INVALID;
	//## <summary> Sums up the wr information
	//## <para> Race of the character </para> </summary>
	public string _characterRace;
	//## <summary> Sums up the wr information
	//## <para> Gender of the character </para> </summary>
	public string _characterGender;
	//## <summary> Sums up the wr information
	//## <para> Age range of the character </para> </summary>
	public string _characterAge;
	//## <summary> Sums up the wr information
	//## <para> Region tag of the situation </para> </summary>
	public string _regionTag;
	//## <summary> Week day for the first character's task </summary>
	public string _firstDay;
	//## <summary> Days of the week that are non-working days </summary>
	public List<string> _nonWorkingDays = new List<string>();
	//## <summary> Values our the situation gauges must have before completing this situation </summary>
	public int _needPlanet;
	/// <summary>
	/// Loaded from the "Need Social" row.
	/// </summary>
	public int _needManpower;
	/// <summary>
	/// Loaded from the "Need Development" row.
	/// </summary>
	public int _needAssets;
	
	//## <summary> Complete titles from first row </summary>
	public string[] _columnTitles = new string[_maxDaysPerWeek];
	//## <summary> Complete titles from first column </summary>
	public List<string> _rowTitles = new List<string>();
	//## <summary> List of names for rewards </summary>
	public List<string> _rewardNames = new List<string>();
	/// <summary>
	/// These score fields stay 0 when their rows are missing from the config.
	/// </summary>
	public int _rewardMultiplier;
	public int _baseScore;
	public int _maxScore;
	public int _scoreMultiplier;
	public int _rank1;
	public int _rank2;
	public int _rank3;
	//## <summary> Dictionary of tasks pointing to how many copies of them can the player choose
	//## <para> from for this situation </para> </summary>
	public Dictionary<CalendarBTask, int> _availableTasks = new Dictionary<CalendarBTask, int>();
	
}

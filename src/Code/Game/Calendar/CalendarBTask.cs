using UnityEngine;
using LitJson;

//## <summary> Class for task holder because Unity3D is
//## <para> not saving </para> </summary>
//## <seealso cref="CalendarBHolder.cs" />
public class CalendarBTask 
{
		
	/// <summary>
	/// The loader walks values by int from 0 to INVALID. INVALID must stay last and the values
	/// contiguous.
	/// </summary>
	public enum TaskType{ Health = 0, Social, Recreation, Development, Misc, INVALID }

	//## <summary> ID used to identify this task in the future </summary>
	public string _id;
	//## <summary> Displayed name for this task </summary>
	public string _name;
	//## <summary> Type of task </summary>
	public TaskType _type  = TaskType.INVALID;

	//## <summary> Value added to Planet gauge when this Task is done correctly </summary>
	public int _health;
	//## <summary> Value added to Recreation gauge when this Task is done correctly </summary>
	public int _recreation;
	//## <summary> Value added to Social gauge when this Task is done correctly </summary>
	public int _social;
	//## <summary> Value added to Development gauge when this Task is done correctly </summary>
	public int _development;

	//## <summary> Resource name (on Resources folder) of the prefab used for this task </summary>
	public string _prefabName;
	
	public CalendarBTask( JsonData jso ) 
	{
		// Fields whose keys are missing keep their defaults: null strings, 0 gauges.
		WRUtil.TryGetString( jso, "Task ID", ref _id );
		WRUtil.TryGetString( jso, "Task Name", ref _name );
		
		string type = null;
		if( WRUtil.TryGetString( jso, "Task Type", ref type ) )
		{
			// Case-sensitive name match. An unknown type leaves INVALID and logs a warning.
			for( int i = 0; i != (int)TaskType.INVALID; ++i )
			{
				TaskType tt = (TaskType) i;
				if( tt.ToString() == type )
				{
					_type = tt;
					break;
				}
			}
			
			if( _type == TaskType.INVALID )
				Debug.LogWarningFormat( "Task Type {0} not found for task {1}!", type, string.IsNullOrEmpty( _name ) ? "UNKNOWN" : _name );
		}
		
		WRUtil.TryGetInt( jso, "Health", ref _health );
		WRUtil.TryGetInt( jso, "Recreation", ref _recreation );
		WRUtil.TryGetInt( jso, "Social", ref _social );
		WRUtil.TryGetInt( jso, "Development", ref _development );
		
		WRUtil.TryGetString( jso, "Prefab", ref _prefabName );
	}

}

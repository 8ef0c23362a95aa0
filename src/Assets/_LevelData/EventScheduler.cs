/*
 * Fires inspector-set events in time order: Start sorts the list by time, then each Update adds
 * GameEngine.DT to timer and handles every event now due, activating, deactivating or messaging
 * its object. actindex marks the next unfired event, and OnEnable resets it and timer, so
 * re-enabling replays the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventScheduler : MonoBehaviour
{
	[System.Serializable]
	public class EventStruct
	{
		public GameObject game_object;
		public enum EventType {Activate, Deactivate, Message};
		public EventType event_type;
		public float time = 1.0f;
		public string msg;
	}
	public List<EventStruct> eventlist = new List<EventStruct>();
	float timer;
	int actindex;
	int compare_events(EventStruct e1, EventStruct e2)
	{
		return e1.time.CompareTo(e2.time);
	}
	void OnEnable()
	{
		timer = 0;
		actindex = 0;
	}
	// Use this for initialization
	void Start ()
	{
		timer = 0;
		eventlist.Sort(compare_events);
	}
	
	void Update ()
	{
		if (actindex >= eventlist.Count)
			return;
		timer += GameEngine.DT;
		while (actindex < eventlist.Count)
		{
			EventStruct es = eventlist[actindex];
			// Sorted order lets the loop stop at the first future event; several events due in one
			// frame all fire in that frame.
			if (es.time > timer)
				break;
			if(es.game_object)
			{
				switch (es.event_type)
				{
				case EventStruct.EventType.Activate:
				es.game_object.SetActive(true);
				break;
				case EventStruct.EventType.Deactivate:
				es.game_object.SetActive(false);
				break;
				case EventStruct.EventType.Message:
				es.game_object.SendMessage(es.msg, SendMessageOptions.DontRequireReceiver);
				break;
				}
			}
			actindex++;
		}
	}
}

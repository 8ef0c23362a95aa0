/*
 * Tracks heroes waiting along a spline. OnEnable sizes the slot array to the spline's point count,
 * so the queue must be enabled before any hero is created or counted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MinigameQueue : MonoBehaviour
{
    QueueHero[] heroesinqueue;
    public int heroCount {
        get
        {
            int hc = 0;
            // Counts only occupied slots; empty ones hold null.
            for (int i = 0; i < heroesinqueue.Length; i++)
            {
                if (heroesinqueue[i] != null) hc++;
            }
            return hc;
        }
    }

    public void createNewHero()
    {
        // Slot 0 is always overwritten, and the new hero is placed at the spline start, parameter
        // 0.
        heroesinqueue[0] = GameObject.Instantiate<QueueHero>(QueueGame.instance.heroPrefab);
        heroesinqueue[0].queue = this;
        heroesinqueue[0].transform.SetParent(transform, true);
        heroesinqueue[0].transform.position = Queue.get_pos(0f);
    }

    public QueueHero[] HeroesInqueue { get { return heroesinqueue; } }
	public Spline Queue { get { return queue; } }
	public List<Vector3> QueuePos { get { return queue.m_Points; } }
	public int MaxQueueIndex { get { return QueuePos.Count - 1; } }
	private Spline queue;
    public MinigameSlot queuespot;
    public Transform exitSpot;
    private void OnEnable()
    {
        queue = GetComponent<Spline>();
        heroesinqueue = new QueueHero[queue.m_Points.Count];
    }
}

/*
 * Holds the heroes standing along a spline path: the array gets one entry per spline point, so
 * entry i belongs to point i. createNewHero builds a hero from the game's prefab into entry 0,
 * links it to this queue, parents it here, places it at its start and registers it with the game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AidQueue : MonoBehaviour {
	private AidDistributionHero[] heroesinqueue;
	public int startherocount;
	private Spline queue;
	public AidQueueSpot queuespot;
	public Transform exitSpot;
	public float startTime = -1;

	public AidDistributionHero[] HeroesInqueue { get { return heroesinqueue; } }
	public Spline Queue { get { return queue; } }
	public List<Vector3> QueuePos { get { return queue.m_Points; } }
	public int MaxQueueIndex { get { return QueuePos.Count - 1; } }

	void OnEnable() {
		queue = GetComponent<Spline>();
		heroesinqueue = new AidDistributionHero[queue.m_Points.Count];
	}

	/// <summary>
	/// Counts only filled entries, so gaps are skipped; heroes at entries 0 and 2 of four give 2.
	/// </summary>
	public int heroCount { get {
			int ret = 0;
			for (int i = 0; i < heroesinqueue.Length; i++) {
				if (heroesinqueue[i] != null)
					ret++;
			}
			return ret;
		}
	}

	public bool createNewHero() {
		heroesinqueue[0] = GameObject.Instantiate (AidDistributionGame.instance.heroPrefab);
		heroesinqueue [0].queue = this;
		heroesinqueue [0].transform.SetParent (transform, true);
		heroesinqueue [0].set_start_pos ();
		AidDistributionGame.instance.AddHero (heroesinqueue [0]);

		return true;
	}

	void Update() {
	}
}

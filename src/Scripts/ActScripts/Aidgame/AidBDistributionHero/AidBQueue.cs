/*
 * Holds the waiting line of heroes as an array with one slot per point of the attached Spline:
 * slot 0 is at the spline start and the last slot, MaxQueueIndex, is the front. Heroes move
 * themselves forward through this array, while createNewHero fills slot 0 with a new hero and
 * registers it with the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AidBQueue : MonoBehaviour {

    AidBDistributionHero[]  heroesinqueue;
    Spline                  queue;

    public  AidBQueueSpot   queuespot;
    public  Transform       exitSpot;

    public AidBDistributionHero[]   HeroesInqueue
    {
        get
        {
            return this.heroesinqueue;
        }
    }

    public  Spline                  Queue
    {
        get
        {
            return this.queue;
        }
    }

	public	List<Vector3>	QueuePos
	{
		get
		{
			return this.queue.m_Points;
		}
	}

    public  int     MaxQueueIndex
    {
        get
        {
            return this.QueuePos.Count-1;
        }
    }

    void    OnEnable()
    {
        this.queue = GetComponent<Spline>();
        // One slot per spline point, so a hero at slot i can check slot i+1 whenever i is below
        // MaxQueueIndex.
        this.heroesinqueue  = new AidBDistributionHero[this.queue.m_Points.Count];

    }

    public  int     heroCount
    {
        get
        {
            // Counts occupied slots by scanning the whole array.
            int count = 0;
            for(int i=0;i<this.heroesinqueue.Length;i++)
            {
                if( this.heroesinqueue[i] != null )
                    count++;
            }

            return count;
        }
    }

    public  bool        createNewHero()
    {
        // The new hero is linked to this queue, parented under it while keeping its world
        // position, and placed at the spline start.
        this.heroesinqueue[0] = GameObject.Instantiate<AidBDistributionHero>(AidBDistributionGame.instance.heroPrefab);
        this.heroesinqueue[0].queue = this;
        this.heroesinqueue[0].transform.SetParent(this.transform,true);
        this.heroesinqueue[0].set_start_pos();
        AidBDistributionGame.instance.AddHero(this.heroesinqueue[0]);

        return true;
    }
}

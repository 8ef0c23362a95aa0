/*
 * Base slot for the queue minigames. It registers with QueueGame while enabled and tracks one
 * occupying hero. Each frame it polls that hero until it reports arrival, then calls on_arrive
 * once. Subclasses hook entry and exit and can filter heroes through accept, and isInside tests
 * positions with the sensor or a square footprint.
 */
using UnityEngine;

public class MinigameSlot : MonoBehaviour {
    public int index = -1;
    protected string type = "invalid";
    public string Type { get { return type; } }
    public Texture2D texture;
    public virtual bool accept(MinigameHero h) { return true; }
    public RectCollider sensor;
    public Renderer quad
    {
        get
        {
            return _renderer;
        }
    }
    /// <summary>
    /// Only the first child renderer gets a copied material with the named texture from the
    /// Recyclegame slots folder, and it becomes quad. With no renderer, quad stays null.
    /// </summary>
    public void SetSlotTexture(string t)
    {
        foreach (var r in GetComponentsInChildren<Renderer>())
        {
            string path = "Minigames/Recyclegame/Slots/";
            r.material = Instantiate(r.material);
            r.material.mainTexture = Resources.Load<Texture>(path + t);
            _renderer = r;
            break;
        }
    }

    protected MinigameHero occupier = null;
    public MinigameHero Occupier
    {
        get
        {
            return occupier;
        }
        // onOccupationExit runs while the old hero is still stored, and onOccupationEnter runs
        // after the new one is set. Debug builds log null-to-null and hero-to-hero assignments.
        set
        {
            if (Debug.isDebugBuild)
            {
                if (occupier == null && value == null) Debug.LogError("MinigameSlot Occupier Set null to null, wtf?");
                if (occupier != null && value != null) Debug.LogError("MinigameSlot Occupier Set sth to sth, wtf?");
            }
            if(value == null)
            {
                onOccupationExit();
            }
            occupier = value;
            if (occupier != null)
            {
                onOccupationEnter();
            }
        }
    }
    private bool arrived = false;
    /// <summary>
    /// Resets arrival for the new occupier. Overrides must call this base so that on_arrive fires
    /// again.
    /// </summary>
    public virtual void onOccupationEnter()
    {
        arrived = false;
    } //itt kell hasznalni az arrived-ot
    public virtual void OccupationUpdate()
    {
        if(!arrived)
        {
            if(occupier.Arrived)
            {
                arrived = true;
                occupier.on_arrive(this);
            } 
        }
    }
    public virtual void onOccupationExit() { }



    /// <summary>
    /// Clears the occupier directly, so no exit hook runs.
    /// </summary>
    public virtual void OnEnable()
    {
        QueueGame.instance.AddSlot(this);
        occupier = null;
    }
    public virtual void OnDisable()
    {
        QueueGame.instance.RemoveSlot(this);
    }
    public virtual void Update()
    {
        if (occupier != null)
        {
            OccupationUpdate();
        }
    }
    /// <summary>
    /// Without a sensor, this tests an axis-aligned square of side slotSize on X and Z and ignores
    /// height. With size 2, an offset of (0.9, 5, 1.1) is outside.
    /// </summary>
    public bool isInside(Vector3 pos)
    {
        if (!sensor)
        {
            Vector3 offset = pos - transform.position;
            float ss = AidBDistributionGame.instance.slotSize;
            if (Mathf.Abs(offset.x) > ss / 2f) return false;
            if (Mathf.Abs(offset.z) > ss / 2f) return false;
            return true;
        }
        else
        {
            return sensor.isInside(pos);
        }
    }
    UnityEngine.Renderer _renderer;
    void OnDrawGizmos()
    {
        float w = AidBDistributionGame.ss;
        GizmosExtra.drawRect(transform, w, w);
    }
}

/*
 * A place a RescueHero can occupy; it registers with RescueGame.instance while enabled and clears
 * its occupier on each enable.
 */
using UnityEngine;

public class RescueSlot : MonoBehaviour {
    public RectCollider _collider;
    public Renderer quad;

    private RescueHero occupier = null;

    public RescueHero Occupier
    {
        get { return occupier; }
        set { occupier = value; }
    }

    public bool exitslot
    {
        get { return this is RescueExitSlot; }
    }

    void Awake()
    {
        if (!_collider)
        {
            _collider = GetComponentInChildren<RectCollider>();
        }
        if (!quad)
        {
            quad = GetComponentInChildren<Renderer>();
        }
    }

    void OnEnable()
    {
        RescueGame.instance.AddSlot(this);
        occupier = null;
    }

    void OnDisable()
    {
        RescueGame.instance.RemoveSlot(this);
    }

    // the hero can be put here when it is over this free slot
    public virtual bool accept(RescueHero h)
    {
        // A slot held by another hero refuses; otherwise the collider test decides, and it fails
        // when no collider was found.
        if (occupier != null && occupier != h)
        {
            return false;
        }
        return _collider && _collider.isInside(h.transform.position, RescueGame.instance.characterRadius);
    }
}

/*
 * Base for every cutscene step. A step must be a direct child of its Cutscene, because the
 * cutscene and chapter are looked up through the parent each time they are read. On its first
 * Update a step reports to the cutscene, which hides the previous step.
 */
using UnityEngine;

public abstract class CutsceneComponent : MonoBehaviour
{

    protected enum Type
    {
        Dialog,
        Comic,
        MinigameDialog,
        MinigameWalker,
        Smog,
        SplineWalker,
        Tutorial,
    }

    public Chapter chapter
    {
        get
        {
            return cutscene.CH;
        }
    }

    private Type m_Type;

    public Cutscene cutscene
    {
        get
        {
            // Looked up on every access; there is no cached value.
            return transform.parent.GetComponent<Cutscene>();
        }
    }

    protected bool firstframe = true;

    protected CutsceneComponent(Type type)
    {
        m_Type = type;
    }

    public abstract void onFinished();

    public virtual void Update()
    {
        if (firstframe)
        {
            cutscene.component_started(this);
        }
        firstframe = false;
    }

    private void OnDisable()
    {
        // Re-arms the first-frame report so a reactivated step reports again.
        firstframe = true; //in case used on a pooled object
    }
}

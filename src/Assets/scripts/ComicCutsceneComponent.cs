/*
 * Shows one comic cutscene step: on enable it instantiates the comic prefab under the Story object
 * and starts it. It routes the comic's animation-finished message back here, so the end of the
 * comic's animation closes the step and advances the owning Cutscene.
 */
using System;
using UnityEngine;

public class ComicCutsceneComponent : CutsceneComponent
{
    public ComicCutscene comicPrefab;
    private ComicCutscene comic;

    private ComicCutsceneComponent() : base(Type.Comic)
    {
    }

    public override void onFinished()
    {
        comic.fingerUp(null);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Reports the step as started only on the first frame and only if the comic exists and is
    /// running; firstframe is cleared either way, so the report is never retried.
    /// </summary>
    public override void Update()
    {
        if (firstframe)
        {
            if(comic && comic.running)
                cutscene.component_started(this);
            firstframe = false;
        }
    }

    private void OnEnable()
    {
        GameObject story = Story.instance.gameObject;
        comic = Instantiate(comicPrefab);
        comic.transform.SetParent(story.transform, false);
        comic.start(comicPrefab.name);
        // set anim event handler
        AnimationEventHandler handler = comic.GetComponent<AnimationEventHandler>();
        if(handler)
        {
            handler.MessageTo = gameObject;
            // AnimationEventHandler sends this message name to this object, which invokes
            // anim_finished below.
            handler.Message = "anim_finished";
        }
    }

    /// <summary>
    /// Called by the animation event: it hides this step, then asks the cutscene for the next one.
    /// </summary>
    public void anim_finished()
    {
        onFinished();
        cutscene.next();
    }
}

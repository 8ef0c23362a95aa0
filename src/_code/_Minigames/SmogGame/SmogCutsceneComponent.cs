/*
 * Cutscene step that spawns the smog minigame prefab on enable and advances the cutscene once that
 * instance is gone; finishing the step early destroys the instance.
 */
using UnityEngine;

public class SmogCutsceneComponent : CutsceneComponent
{
    GameObject smoggame;
    SmogCutsceneComponent ()
        : base (CutsceneComponent.Type.Smog)
    {
    }
    public override void onFinished()
    {
        if(smoggame)
        {
            GameObject.Destroy(smoggame);
        }
    }
    void OnEnable()
    {
        smoggame = GameObject.Instantiate(
                                Resources.Load<GameObject>("Prefabs/Smog/SmogGame")
                                );
    }
    override public void Update()
    {
        base.Update();
        
        if(!smoggame)
        {
            cutscene.next();
        }
    }
}

/*
 * Cutscene step that runs a story dialog inside a minigame. On enable it adjusts the canvas scaler
 * and picks a start mode. On its first Update it shows only the characters the story marks as
 * acting in this dialog. It then starts the dialog either with the minigame's dialog hero plus
 * these characters, or at preset positions. When the dialog ends, active characters with a
 * QueueActor are told to leave before the cutscene advances or the story dialog stops.
 */
using System.Collections.Generic;
using UnityEngine;

public class MinigameDialogCutsceneComponent : DialogCutsceneComponent {
    public enum State
    {
        StartOnDialogHero,
        StartOnPosition,
        Done,
        Unset
    }
    /// <summary>
    /// OnEnable only replaces Unset, so a mode chosen earlier through setPositions is kept.
    /// </summary>
    State state = State.Unset;
    public List<GameObject> characters = new List<GameObject>();
    List<Vector3> positions = null;
    bool first_update = true;

    private MinigameDialogCutsceneComponent()
        : base(CutsceneComponent.Type.MinigameDialog)
    {
    }
    void OnEnable()
    {
        if (Minigame.instance.canvas)
        {
            UnityEngine.UI.CanvasScaler scaler = Minigame.instance.canvas.GetComponent<UnityEngine.UI.CanvasScaler>();
            if (scaler)
                scaler.matchWidthOrHeight = 0.001f - scaler.matchWidthOrHeight;
        } 
        Canvas.ForceUpdateCanvases();
        if (state == State.Unset)
            state = State.StartOnDialogHero;
        // Without a Story the step finishes at once.
        if (!Story.instance)
        {
            dialog_finished();
        }
        first_update = true;
    }
    public void setPositions(List<Vector3> ps)
    {
        state = State.StartOnPosition;
        positions = ps;
    }
    public override void Update()
    {
        base.Update();
        if(first_update)
        {
            first_update = false;
            // Characters are counted from 1 when Story is asked whether they act.
            int i = 0;
            foreach (var go in characters)
            {
                ++i;
                go.SetActive(Story.instance.actor_acting(chapter_index, dialog_index, i));
            }
        }
        switch (state)
        {
                case State.StartOnDialogHero:
                // Retries every frame until the dialog hero exists. The hero always goes first in
                // the actor list.
                if (Minigame.instance.dialog_hero)
                {
                    var actorlist = new List<MinigameCharacter>();
                    actorlist.Add(Minigame.instance.dialog_hero);
                    foreach (var chargo in characters)
                    {
                        MinigameCharacter tmpmc = chargo.GetComponentInChildren<MinigameCharacter>();
                        if (tmpmc)
                            actorlist.Add(tmpmc);
                        else if (chargo.activeInHierarchy)
                            Debug.Break();
                    }
                    Story.instance.start_dialog(this, chapter_index, dialog_index, actorlist, Minigame.instance.canvas);
                    state = State.Done;
                }
                    break;
                    case State.StartOnPosition:
                // Position mode waits until positions have been supplied.
                if (positions != null)
                {
                    Story.instance.start_dialog(this, chapter_index, dialog_index, positions, Minigame.instance.canvas);
                    state = State.Done;
                }
                break;
        }
    }
    void leave_actors()
    {
        foreach (var go in characters)
        {
            if (go.activeInHierarchy)
            {
                QueueActor qa = go.GetComponent<QueueActor>();
                if (qa)
                    qa.Leave();
            }
        }
    }
    public override void dialog_finished()
    {
        leave_actors();
        cutscene.next();
    }
    public override void onFinished()
    {
        leave_actors();
        Story.instance.stop_dialog();
    }
}

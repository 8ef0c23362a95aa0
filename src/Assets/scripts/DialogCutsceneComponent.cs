/*
 * Runs a story dialog as a cutscene step. On enable, when the cutscene has a chapter, it grows the
 * story actor, starts the dialog between the walker and that actor, centres the map camera and
 * makes the walker speak. dialog_finished reverses those effects and advances the cutscene.
 * onFinished, used when the step is skipped, stops the dialog and reverses them without advancing,
 * because the cutscene's tap handler calls next itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class DialogCutsceneComponent : CutsceneComponent
{
	public bool minigame_start_dialog;
	public int chapter_index = 1;
	public int dialog_index = 1;

	private DialogCutsceneComponent() : base(Type.Dialog)
	{
	}

	protected DialogCutsceneComponent(Type type) : base(type) { }

	/// <summary>
	/// Registers this dialog with the minigame as its start dialog; Minigame.instance must exist at
	/// Awake time.
	/// </summary>
	private void Awake()
	{
		if (minigame_start_dialog)
		{
			Minigame.instance.start_cutscene_dialog = this;
		}
	}

	private void OnEnable()
	{
		if (chapter != null)
		{
			StoryActor sa = chapter.active_minigame.story_actor;
			if (sa)
				sa.Grow();

			// Without a story actor the walker's character fills both speaker slots.
			Story.instance.start_dialog(this, chapter_index, dialog_index, new List<MinigameCharacter> { chapter.walker.MC, sa ? sa.MC : chapter.walker.MC }, Story.instance.wide_screen.GetComponent<Canvas>());
			//HACK
			if(MapPanner.instance)
			{
				MapPanner.instance.SetTargetPosition(chapter.walker.transform.position + Vector3.forward, 0);
				MapPanner.instance.SetZoom(0, 0.8f);
			}
			if (WorldMapCamera.instance)
            {
				// With an actor, the camera targets the midpoint between walker and actor.
				if(chapter.active_minigame.story_actor)
					WorldMapCamera.instance.set_target_position(0.5f * (chapter.walker.transform.position + chapter.active_minigame.story_actor.transform.position), 0);
				else
					WorldMapCamera.instance.set_target_position(chapter.walker.transform.position, 0);
			}
			
			chapter.walker.speak();
		}
	}

	public virtual void dialog_finished()
	{
		chapter.walker.idle();

		StoryActor sa = chapter.active_minigame.story_actor;
		if (sa)
			sa.Shrink();
		//HACK
		if (MapPanner.instance)
		{
			MapPanner.instance.SetZoom(0, 1f);
		}
		if (WorldMapCamera.instance)
			WorldMapCamera.instance.set_target_position(chapter.walker.transform.position, 1f);
		cutscene.next();
	}

	public override void onFinished()
	{
		Story.instance.stop_dialog();
		if (chapter == null)
			return;
		chapter.walker.idle();

		StoryActor sa = chapter.active_minigame.story_actor;
		if (sa)
			sa.Shrink();

		//HACK
		if (MapPanner.instance)
		{
			MapPanner.instance.SetZoom(0, 1f);
		}
		if (WorldMapCamera.instance)
			WorldMapCamera.instance.set_target_position(chapter.walker.transform.position, 1f);
	}
}

/*
 * Cutscene step that makes the chapter's walker walk toward the next minigame, or on replay moves
 * straight to the next step. When it finishes, it re-tracks the walker, teleports it to the next
 * minigame and recentres the map and camera there.
 */
using UnityEngine;

public class SplineWalkerCutsceneComponent : CutsceneComponent {

	SplineWalkerCutsceneComponent() : base(Type.SplineWalker) {}

	public override void onFinished() {
		chapter.walker.set_track (true);
		chapter.active_minigame = chapter.active_minigame.next_minigames [0];
		chapter.walker.teleport (chapter.active_minigame);
		MapPanner.instance.SetTargetPosition (chapter.walker.transform.position, 0);
		WorldMapCamera.instance.set_target_position (chapter.walker.transform.position, 1.0f);
	}

	/// <summary>
	/// Advances to the next minigame before continuing the cutscene.
	/// </summary>
	public void walk_finished() {
		chapter.active_minigame = chapter.active_minigame.next_minigames [0];
		cutscene.next ();
	}

	void OnEnable() {
		if (cutscene.is_replay) {
			cutscene.next ();
			return;
		}

		chapter.walker.walk(this);
	}
}

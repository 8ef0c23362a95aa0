/*
 * Pulses the object's scale between its original size and 1.5 times that size. It does so while
 * its parent minigame is the chapter's active one, the walker is in that chapter and no cutscene
 * runs. Each change of state stops the pulse and restores the original scale.
 */
using UnityEngine;

public class StoneAnimator : MonoBehaviour {
	MinigameTest mg;
	bool _active;
	Vector3 scale;

	void Awake() {
		scale = transform.localScale;
	}

	void OnEnable() {
		mg = transform.GetComponentInParent<MinigameTest> ();
		_active = false;
	}

	// Update is called once per frame
	void Update () {
		bool active = mg.chapter.active_minigame == mg
			&& mg.chapter.walker.CH == mg.chapter
			&& Cutscene.cutscene_running == false;
        
		if (active != _active) {
			StopAllCoroutines ();
			transform.localScale = scale;
            
			if (active)
				this.animateTLoop (1.0f, (t) => {
					transform.localScale = Vector3.Lerp (scale, scale * 1.5f, this.serp(t));
				});
			_active = active;
		}
	}
}

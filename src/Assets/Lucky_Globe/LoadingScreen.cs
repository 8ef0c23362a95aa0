/*
 * Animator-driven loading overlay. Start begins the globe playlist, and startFadeIn triggers the
 * "Fade In" animation. The fadeinFinished coroutine asks TargetFpsAndQuit to load the map, yields
 * once, then triggers "Fade Out" and switches to the map playlist. fadeoutFinished destroys the
 * overlay.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;

public class LoadingScreen : MonoBehaviour {

	private Animator animator;

	private void Awake () {
		animator = GetComponent<Animator> ();
	}

	// Use this for initialization
	void Start () {
		MasterAudio.StartPlaylist ("Lucky Globe playlist");
	}

	public void startFadeIn () {
		if (animator) {
			animator.SetTrigger ("Fade In");
		}
	}

	public IEnumerator fadeinFinished () {
		Debug.LogFormat("{0} {1} Fade in finished", Time.time, Time.realtimeSinceStartup);

		TargetFpsAndQuit.instance.loadMap ();

		Debug.LogFormat ("{0} {1} Load level called", Time.time, Time.realtimeSinceStartup);

		yield return Application.isLoadingLevel;

		Debug.LogFormat ("{0} {1} Loading finished", Time.time, Time.realtimeSinceStartup);

		startFadeOut ();
	}

	public void startFadeOut () {
		if (animator) {
			animator.SetTrigger ("Fade Out");
		}

		MasterAudio.StartPlaylist ("Map playlist");
	}

	public void fadeoutFinished () {
		Destroy (gameObject);
	}
}

/*
 * Sets the app's target frame rate in Awake, keeps its object across scene loads and exposes the
 * latest instance statically; loadMap loads the scene named world_map_test.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TargetFpsAndQuit : MonoBehaviour {

	public static TargetFpsAndQuit instance = null;

	public int targetFps = 60;

	private void Awake () {
		instance = this;
		Application.targetFrameRate = targetFps;
		DontDestroyOnLoad (gameObject);
	}

	private void OnDestroy () {
		if (instance == this) {
			instance = null;
		}
	}

	public void loadMap () {
		SceneManager.LoadScene ("world_map_test");
	}
}

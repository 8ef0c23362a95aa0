/*
 * Pauses the game and counts an open dialog while enabled; resume, Escape or OK destroy it, which
 * unpauses through OnDisable, and OK also quits.
 */
using UnityEngine;

public class QuitMenu : MonoBehaviour {
	void OnEnable() {
		GameEngine.instance.add_dialog();
		GameEngine.SetPaused(true);
	}
	
	void OnDisable() {
		GameEngine.instance.remove_dialog();
		GameEngine.SetPaused(false);
	}

	public void on_resume_click() {
		Destroy(gameObject);
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Destroy(gameObject);
		}
	}

	public void on_ok_click() {
		Application.Quit();
		Destroy(gameObject);
	}
}

/*
 * Shows its Text at full opacity for life_time seconds, fades the alpha linearly to zero over
 * fade_out_time, then deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class GrindHint : MonoBehaviour {

	float timer;
	Text text;
	int state;

	public float life_time = 2.0f;
	public float fade_out_time = 1.0f;

	void Start () {
		state = 0;
		timer = life_time;
		text = GetComponent<Text>();
	}
	
	void Update () {
		Color c = text.color;
		timer -= GameEngine.DT;

		// Clamping at zero makes the exact timer == 0 checks below reachable.
		if (timer < 0) timer = 0;

		switch (state) {
			case 0:
				c.a = 1;
				if (timer == 0) {
					state = 1;
					timer = fade_out_time;
				}
				break;
			case 1:
				c.a = timer/fade_out_time;
				if (timer == 0) {
					gameObject.SetActive(false);
				}
				break;
		}

		text.color = c;
	}
}

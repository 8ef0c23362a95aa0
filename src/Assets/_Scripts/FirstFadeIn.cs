/*
 * Covers its area with opaque black, holds for wait_time, then fades alpha linearly to zero over
 * fade_in_time and destroys its own GameObject.
 */
using UnityEngine;

public class FirstFadeIn : MonoBehaviour {

	public float wait_time = 0.1f;
	public float fade_in_time = 0.5f;
	UnityEngine.UI.Image image;
	int state;
	float timer;
	// Use this for initialization
	void Start ()
	{
		image = GetComponent<UnityEngine.UI.Image>();
		Color c = Color.black;
		c.a = 1;
		image.color = c;
		state = 0;
		timer = wait_time;
	}
	
	// Update is called once per frame
	void Update ()
	{
		switch (state)
		{
		case 0:
			timer -= GameEngine.DT;
			if (timer <= 0)
			{
				state = 1;
				timer = fade_in_time;
			}
			break;
		case 1: //fade in
			timer -= GameEngine.DT;
			if (timer <= 0)
			{
				Destroy (gameObject);
				return;
			}
			Color c = image.color;
			// With fade_in_time 0.5 and 0.2 left, alpha is 0.4.
			c.a = timer / fade_in_time;
			image.color = c;
			break;
		}
	}
}

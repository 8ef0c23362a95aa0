using UnityEngine;

public class AidResourceColorizer : MonoBehaviour {
	public Renderer obj;
	Color white = Color.white;
	int state;
	public Material mat;
	Color green, red;

	// Use this for initialization
	void Start () {
		if (obj) {
			mat = GameObject.Instantiate (obj.material);
			obj.material = mat;
			white = mat.color;
		} else {
#if AID_DEBUG
			Debug.LogError("Object missing from resource colorizer " + transform.name + " !!");
#endif
		}
		state = 1;
		red = Color.red;
		green = Color.green;
	}

	public void switch_normal()
	{
		state = 1;
	}
	public void switch_green()
	{
		state = 2;
	}
	public void switch_red()
	{
		state = 3;
	}

	// Update is called once per frame
	void Update () {
		if (!obj)
			return;
		switch (state) {
		case 1:
			mat.color = white;
			break;
		case 2:
			float t2 = (Mathf.Sin(Time.time * 10.0f) + 1.0f) / 2.0f;
			mat.color = green + t2 * (Color.white - green);
			break;
		case 3:
			float t3 = (Mathf.Sin(Time.time * 10.0f) + 1.0f) / 2.0f;
			mat.color =  red + t3 * (Color.white - red);
			break;
		}
	}
}

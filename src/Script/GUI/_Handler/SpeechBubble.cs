/*
 * Shows a localized UI bubble at a point, optionally following a Transform each frame. It counts
 * down a timeout, then fades its CanvasGroup and destroys itself. create instantiates a prefab,
 * cached on first use, and derives the timeout from the text length. A leading '!' turns the
 * bubble into a yellow '!' button, and clicking it shows the stored text.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class SpeechBubble : MonoBehaviour {

	static GameObject prefab = null;
	public Image image;
	Button button;
	public Text text;
	string dyntext;
	CanvasGroup cg;
	int state; // 0 - in, 1 - out
	public float timeout = 3f;
	public float fade_out_time = 1f;
	float timer;
	Transform tr = null;
	Vector3 offset = Vector3.zero;
	bool world_pos;

	public Canvas canvas
	{ 
		get {
			return transform.parent.GetComponent<Canvas>();
		}
	}

	/// <summary>
	/// Click handler for dynamic bubbles: it shows the stored text and restarts the countdown at
	/// full opacity, which also revives a bubble that had started fading.
	/// </summary>
	public void on_click_dyn()
	{
		text.text = dyntext;
		timer = timeout;
		state = 0;
		cg.alpha = 1;
	}

	static int min_character = 10;
	static float min_delay = 3;
	static int max_character = 110;
	static float max_delay = 7;

	public static SpeechBubble create_dyn(string text, Vector3 pos3D, GameObject parent_canvas, bool up = true, bool right = true, float _timeout = 3, float fade_out_time = 0.5f, Transform _tr = null)
	{
		SpeechBubble bubble = create(text, pos3D, parent_canvas, up, right, _timeout, fade_out_time, _tr);
		bubble.button = bubble.image.GetComponent<Button>();
		bubble.button.enabled = true;
		// When this is reached through create, that call then recomputes the timeout from this
		// single '!', which clamps to 10 characters and gives 3 seconds.
		bubble.dyntext = bubble.text.text;
		bubble.text.text = "!";
		bubble.image.color = Color.yellow;
		return bubble;
	}

	public static SpeechBubble create(string text, Vector3 pos3D, GameObject parent_canvas, bool up = true, bool right = true, float _timeout = 3, float fade_out_time = 0.5f, Transform _tr = null, bool timeoutcounts = false, bool _world_pos = false)
	{
		if (!prefab)
		{
			prefab = Resources.Load<GameObject>("Prefabs/GUI/Speech Bubble");
		}

		SpeechBubble speechbubble;
		// The text must not be empty because its first character is read.
		if (text[0]=='!')
		{	
			// Dynamic text
			text = text.Remove(0, 1);

			speechbubble = create_dyn(I2.Loc.LocalizationManager.GetTranslationOrTerm(text, false), pos3D, parent_canvas, up, right, _timeout, fade_out_time, _tr);

		} else {
			GameObject go = Instantiate(prefab);
			go.transform.SetParent(parent_canvas.transform, false);
			speechbubble = go.GetComponent<SpeechBubble>();
		
			speechbubble.text.text = I2.Loc.LocalizationManager.GetTranslationOrTerm(text, false);
		}
		speechbubble.fade_out_time = fade_out_time;
		speechbubble.world_pos = _world_pos;

		// Timeouts of 10 or more are kept, and so is any timeout when timeoutcounts is set.
		// Otherwise the shown length, clamped to 10..110, maps linearly onto 3..7 s; for example,
		// 60 characters give 3 + 4 * 50 / 100 = 5 s.
		if (_timeout < 10 && !timeoutcounts)
		{
			// Adjust the timeout
			// Minimum time for min_character's and maximum time for max_character's

			var num_chars = Mathf.Clamp(speechbubble.text.text.Length, min_character, max_character);
			_timeout = min_delay + (max_delay - min_delay) * (num_chars - min_character) / (max_character - min_character);
		}
		speechbubble.timeout = _timeout;

		if (!_tr)
			speechbubble.gameObject.transform.position = _world_pos?  pos3D : Camera.main.WorldToScreenPoint(pos3D);
		else {
			// With a Transform, pos3D becomes the offset that Update keeps adding to the
			// Transform's position.
			speechbubble.offset = pos3D;
			speechbubble.gameObject.transform.position = _world_pos ? _tr.position + pos3D : Camera.main.WorldToScreenPoint(_tr.position + pos3D);
		}
		// A negative x or y scale mirrors the bubble to the left or downward.
		var s = new Vector3(right?1:-1, up?1:-1, 1f);
		speechbubble.gameObject.transform.localScale = s;
		speechbubble.text.transform.localScale = s;
		speechbubble.tr = _tr;

		return speechbubble;
	}

	// Use this for initialization
	void Start () {
		timer = timeout;
		state = 0;
		cg = GetComponent<CanvasGroup>();
	}

	public bool Killed
	{
		get { return state == 1;}
	}

	public float Timer
	{
		get { return timer;}
	}

	public void Kill()
	{
		if (state != 1)
		{
			state = 1;
			timer = fade_out_time;
		}
	}

	// Update is called once per frame
	void Update () {

		if (tr)
		{
			gameObject.transform.position = world_pos ? tr.position + offset : Camera.main.WorldToScreenPoint(tr.position + offset);

			// Keeps the viewport position but takes the canvas's depth, so the bubble stays on the
			// canvas plane.
			if (world_pos)
			{
				var canvasPoint = Camera.main.WorldToViewportPoint(canvas.transform.position);
				var bubblePoint = Camera.main.WorldToViewportPoint(gameObject.transform.position);
				bubblePoint.z = canvasPoint.z;
				gameObject.transform.position = Camera.main.ViewportToWorldPoint(bubblePoint);
			}
		}

		switch(state)
		{
		case 0:
			// in
			if (timeout >= 0)
			{
				timer -= GameEngine.DT;
				if (timer <= 0)
				{
					Kill();
				}
			}
		break;
		case 1:
			// out
			if (cg && fade_out_time > 0)
				cg.alpha = timer / fade_out_time;

			timer -= GameEngine.DT;
			if (timer <= 0)
			{
				Destroy(gameObject);
			}
			break;
		}
	}
}

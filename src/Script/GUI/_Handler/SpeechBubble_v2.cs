/*
 * Draws a speech bubble on a canvas: a body panel with text that types itself out, plus a
 * triangular leg pointing at a world position or a followed object. Each Update projects the
 * target into canvas coordinates centred on the canvas middle and places the body at a chosen
 * angle and distance from it. It then pushes the body off the screen rectangles of registered
 * renderers and clamps it inside the canvas. Finally it aims the leg and runs the show-then-fade
 * timer. create must assign the Descriptor before Start, because Start and every Update read it; a
 * static list tracks the enabled bubbles.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;

//process text

internal static class StringExtensions
{
	/// <summary>
	/// Greedy word wrap on single spaces: the count includes the joining space, and a word that
	/// would pass the limit starts a new line. With a limit of 10, "aaaa bbbb cccc" becomes "aaaa
	/// bbbb \ncccc". Longer words are not split.
	/// </summary>
	public static string wrap(this string str, int maxCharacterInARow)
	{
		string[] words = str.Split(' ');
		string newSentence = string.Empty;
 
		int counter = 0;
		for (int i = 0; i < words.Length; i++)
		{
			string word = words[i];
			counter += word.Length + (counter > 0 ? 1 : 0);
			if (counter > maxCharacterInARow)
			{
				counter = word.Length;
				newSentence += '\n';
			}
			newSentence += word;
			newSentence += i < words.Length - 1 ? " " : string.Empty;
		}
		return newSentence;
	}
}

public class SpeechBubble_v2 : MonoBehaviour
{	
	public GameObject body;
	GameObject leg;
	public Shader speechBubbleShader;

	/// <summary>
	/// Shared by reference with the caller; create rewrites its timeout and followPosition clears
	/// its autoAngle.
	/// </summary>
	public Descriptor descriptor;

	/// <summary>
	/// Full-text body size, measured by calcFullBodySize and used by calcAutoAngle to keep room for
	/// the bubble.
	/// </summary>
	private Vector2 finalSize;

	public Text text;
	/// <summary>
	/// Number of characters typed so far, as a fraction that grows each frame.
	/// </summary>
	float typingRunner;
	[HideInInspector]
	public string dyntext;
	float timer;
	int state;
	CanvasGroup cg;
	RectTransform canvasRectTransform;

	/// <summary>
	/// Set once a follow object has been seen, so that losing the object later destroys the bubble.
	/// </summary>
	bool hadFollowObject;

	/// <summary>
	/// Renderers whose screen rectangles the body is pushed away from each frame.
	/// </summary>
	private List<Renderer> meshesToAvoid = new List<Renderer>();

	string textStr = "Speech...";

	static int min_character = 10;
	static float min_delay = 3;
	static int max_character = 110;
	static float max_delay = 7;
	public static GameObject prefab = null;

	public void addMeshToAvoid(Renderer renderer)
	{
		meshesToAvoid.Add(renderer);
	}

	public void clearMeshesToAvoid()
	{
		meshesToAvoid.Clear();
	}

	/// <summary>
	/// Per-bubble settings; distances are in canvas units and angles in degrees, where 0 points up
	/// and negative angles turn toward the right.
	/// </summary>
	public class Descriptor
	{
		//Movement
		[Header("Movement", order = 1)]
		[Range(0, 50)]
		public float legWidth = 20;
		public float followDistance = 80;
		[Range(0, 50)]
		public float followSpeed = 3;
		[Range(1, 1.50f)]
		public float exponent = 1.383f;
		[Range(-50, 50)]
		public float legOffset = 20;
		public bool stayInCanvas = true;

		[Header("Angle")]
		public bool angleConstrait = true;
		[Range(-180, 180)]
		float angle = 0;
		/// <summary>
		/// When true, followPosition picks Angle once from the screen position and then clears this
		/// flag.
		/// </summary>
		public bool autoAngle = true;

		// Following
		public UnityEngine.GameObject followObject = null;
		[Header("Following")]
		public Vector3 followWorldSpaceOffset = Vector3.zero;

		//Text
		[Header("Text", order = 0)]
		[Range(0, 100)]
		public float typingSpeed = 80;
		[Range(0, 100)]
		public int maxCharacterInARow = 30;

		// Animation
		[Header("Animation")]
		public float timeout = 3;
		public float fade_out_time = 0.5f;

		public float Angle { get { return angle; } set { angle = value; } }
	}

	public static GameObject createLeg(Shader shader, Transform parent)
	{
		// Builds a triangle with its tip at the origin and a base one unit wide at y = 1. alignLeg
		// later scales it to legWidth by legLength and rotates it.
		GameObject container = new GameObject("Leg");

		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[]{new Vector3(0, 0, 0), new Vector3(-0.5f, 1, 0), new Vector3(0.5f, 1, 0)};
		mesh.colors32 = new Color32[]{new Color32(255,255,255,255), new Color32(255,255,255,255), new Color32(255,255,255,255)};
		mesh.triangles = new int[]{0, 1, 2};
		MeshFilter meshfilter = container.AddComponent<MeshFilter>();
		meshfilter.mesh = mesh;
		MeshRenderer meshrenderer = container.AddComponent<MeshRenderer>();
		meshrenderer.receiveShadows = false;
		meshrenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		meshrenderer.material = new Material(shader);
		container.transform.SetParent(parent);
		// Puts the leg first among its siblings, ahead of the body in hierarchy order.
		container.transform.SetAsFirstSibling();
		container.transform.localPosition = Vector3.zero;
		container.layer = parent.gameObject.layer;
		container.AddComponent<CanvasRenderer>();
		container.AddComponent<GuiMesh>();
		return container;
	}

	/// <summary>
	/// Returns the nearest point, or the target itself when the list is empty. Because of the 0.001
	/// tolerance, a later point replaces an earlier one on near ties.
	/// </summary>
	private Vector3 closestPointTo(Vector3 to, Vector3[] points)
	{
		if (points.Length == 0)
			return to;
		Vector3 minPoint = points[0];
		for (int i = 1; i < points.Length; ++i)
		{
			if (Vector3.Distance(points[i], to) < Vector3.Distance(to, minPoint) + 0.001f)
				minPoint = points[i];
		}
		return minPoint;
	}

	/// <summary>
	/// Projects p onto segment ab and clamps it to the ends. A zero-length segment makes the
	/// division NaN, and bodyClosestPointTo then replaces that result with zero.
	/// </summary>
	private Vector3 closestPointOnSegment(Vector3 a, Vector3 b, Vector3 p)
	{	
		Vector3 ap = a - p;
		Vector3 ab = b - a;
		Vector3 h = ab * (Vector3.Dot(ap, ab) / Vector3.Dot(ab, ab));
		if (Vector3.Dot(-ap, ab) < 0)
			return a;
		if (Vector3.Dot(p - b, -ab) < 0)
			return b;
		return a - h;
	}

	/// <summary>
	/// Body rectangle in the parent's local space, shrunk by offset on every side and centred on
	/// the body's local position.
	/// </summary>
	private Rect getBodyRect(float offset)
	{
		RectTransform rectTransform = body.GetComponent<RectTransform>();
		Vector2 size = new Vector2(rectTransform.sizeDelta.x - offset * 2, rectTransform.sizeDelta.y - offset * 2);
		Vector2 bodyPos = new Vector2(body.transform.localPosition.x, body.transform.localPosition.y)  - size / 2;
		return new Rect(bodyPos, size);
	}

	private Vector3 bodyClosestPointTo(Vector3 position, float offset, out bool isIn)
	{
		Rect rect = getBodyRect(offset);
		// Nearest point on each of the four edges, so the result lies on the outline even when the
		// position is inside.
		Vector3[] points = new Vector3[]{	closestPointOnSegment(new Vector3(rect.min.x, rect.min.y, 0), new Vector3(rect.max.x, rect.min.y, 0), position),
											closestPointOnSegment(new Vector3(rect.max.x, rect.min.y, 0), new Vector3(rect.max.x, rect.max.y, 0), position),
											closestPointOnSegment(new Vector3(rect.max.x, rect.max.y, 0), new Vector3(rect.min.x, rect.max.y, 0), position),
											closestPointOnSegment(new Vector3(rect.min.x, rect.max.y, 0), new Vector3(rect.min.x, rect.min.y, 0), position)};
		isIn = rect.Contains(new Vector2(position.x, position.y));
		Vector3 closest = closestPointTo(position, points);
		if (float.IsNaN(closest.x))
			closest = Vector3.zero;
		return closest;
	}

	public static void alignLeg(GameObject leg, Vector3 followPos, Vector3 bodyPos, float legWidth)
	{
		// The leg spans from the followed point toward the body; after the scale, the base rests
		// on the body point and the tip reaches halfway to the target.
		Vector3 dir = Vector3.Normalize(followPos - bodyPos);
		float distance = Vector3.Distance(followPos, bodyPos);
		float legLength = 0.5f * distance;
		leg.transform.localPosition = followPos + dir * (-(distance - legLength)) + new Vector3(0, 0, 0.1f);
		if (followPos.x > bodyPos.x)
			leg.transform.localRotation = Quaternion.Euler(0, 0, Vector3.Angle(Vector3.up, -dir));
		else
			leg.transform.localRotation = Quaternion.Euler(0, 0, 180 + Vector3.Angle(Vector3.up, dir));
		// The scale is left unchanged when any input coordinate is NaN.
		for (int i = 0; i < 3; i++)
		{
			if (float.IsNaN(followPos[i]) || float.IsNaN(bodyPos[i]))
				return;
		}
		leg.transform.localScale = new Vector3(legWidth, legLength, 1);
	}

	/// <summary>
	/// Chooses an angle facing away from the canvas edges that are within followDistance plus the
	/// bubble size of the target. The top check needs 80 more units. For example, near the left
	/// edge -90 puts the bubble to the right, near the top 180 puts it below, and left plus bottom
	/// gives -45 (up-right).
	/// </summary>
	private float calcAutoAngle(Vector3 position)
	{
		const int verticalOffset = 80;

		if (position.x - descriptor.followDistance - finalSize.x < -canvasRectTransform.sizeDelta.x / 2)
			if (position.y - descriptor.followDistance - finalSize.y < -canvasRectTransform.sizeDelta.y / 2)
				return -45;
			else if (position.y + descriptor.followDistance + finalSize.y + verticalOffset > canvasRectTransform.sizeDelta.y / 2)
				return -135;
			else
				return -90;
		else if (position.x + descriptor.followDistance + finalSize.x > canvasRectTransform.sizeDelta.x / 2)
			if (position.y - descriptor.followDistance - finalSize.y < -canvasRectTransform.sizeDelta.y / 2)
				return 45;
			else if (position.y + descriptor.followDistance + finalSize.y + verticalOffset > canvasRectTransform.sizeDelta.y / 2)
				return 135;
			else
				return 90;
		else
			if (position.y - descriptor.followDistance - finalSize.y < -canvasRectTransform.sizeDelta.y / 2)
				return 0;
			else if (position.y + descriptor.followDistance + finalSize.y + verticalOffset > canvasRectTransform.sizeDelta.y / 2)
				return 180;
			else
				return 0;
	}

	private void followPosition(Vector3 position, bool instant)
	{
		bool isIn;
		Vector3 bodyPoint = bodyClosestPointTo(position, descriptor.legOffset, out isIn);
		
		//default
		Vector3 offsetDirection = descriptor.followDistance * Vector3.Normalize(bodyPoint - position);

		if (descriptor.angleConstrait)
		{
			if (descriptor.autoAngle)
			{
				descriptor.Angle = calcAutoAngle(position);
				descriptor.autoAngle = false;
			}
			//should respect angleConstrait
			if (Vector3.Distance(position, bodyPoint) < descriptor.followDistance * 1.0f)
			{
				offsetDirection = Quaternion.Euler(0, 0, descriptor.Angle) * new Vector3(0, descriptor.followDistance, 0); //force desired direction
			}
			else
			{
				// Signed current angle: it is negative when the offset points right, which matches
				// Quaternion.Euler's sign.
				int dir = (Vector3.Cross(Vector3.up, offsetDirection).z < 0) ? -1 : 1;
				float currentAngle = dir * Vector3.Angle(Vector3.up, offsetDirection);
				// When the gap exceeds 180 degrees, a negative angle is moved into 0..360 before
				// the difference is taken.
				if (Mathf.Abs(descriptor.Angle - currentAngle) > 180)
				{
					for (;currentAngle < 0; currentAngle += 360)
					;
				}
				float delta = descriptor.Angle - currentAngle;
				offsetDirection = Quaternion.Euler(0, 0, delta * GameEngine.DT * 20) * offsetDirection;
			}
		}
		offsetDirection = position + offsetDirection;

		// Moving by this shift puts the nearest inset body point exactly at position plus offset.
		Vector3 bodyShift = offsetDirection - bodyPoint;
		if (instant)
			body.transform.localPosition += bodyShift;
		else
		{
			// The gradual path speeds up with distance through the exponent and reverses direction
			// when the target is inside the body.
			Vector3 dir = Vector3.Normalize(bodyShift) * (isIn ? -1 : 1);
			Vector3 movement = dir * descriptor.followSpeed * Mathf.Pow(Vector3.Magnitude(bodyShift), descriptor.exponent) * GameEngine.DT;
			if (!float.IsNaN(movement.x))
				body.transform.localPosition += movement;
		}
	}

	/// <summary>
	/// Screen pixels shifted so that the origin is the canvas centre, matching the body's local
	/// coordinates.
	/// </summary>
	private Vector3 WorldToGUIPoint(Vector3 point)
	{
		Vector3 posOriginal = Camera.main.WorldToScreenPoint(point);
		posOriginal.x -= canvasRectTransform.sizeDelta.x / 2;
		posOriginal.y -= canvasRectTransform.sizeDelta.y / 2;
		posOriginal.z = 0;
		return posOriginal;
	}

	/// <summary>
	/// Projects the eight corners of the renderer bounds and takes their min and max, giving a
	/// screen-aligned rectangle.
	/// </summary>
	private Rect GUIRectWithObject(Renderer renderer)
	{
		Vector3 position = renderer.bounds.center;
		Vector3 extends = renderer.bounds.extents;
		Vector2[] points = new Vector2[]{
			WorldToGUIPoint(new Vector3(position.x - extends.x, position.y - extends.y, position.z - extends.z)),
			WorldToGUIPoint(new Vector3(position.x + extends.x, position.y - extends.y, position.z - extends.z)),
			WorldToGUIPoint(new Vector3(position.x - extends.x, position.y - extends.y, position.z + extends.z)),
			WorldToGUIPoint(new Vector3(position.x + extends.x, position.y - extends.y, position.z + extends.z)),
			WorldToGUIPoint(new Vector3(position.x - extends.x, position.y + extends.y, position.z - extends.z)),
			WorldToGUIPoint(new Vector3(position.x + extends.x, position.y + extends.y, position.z - extends.z)),
			WorldToGUIPoint(new Vector3(position.x - extends.x, position.y + extends.y, position.z + extends.z)),
			WorldToGUIPoint(new Vector3(position.x + extends.x, position.y + extends.y, position.z + extends.z))
		};
		Vector2 min = points[0];
		Vector2 max = points[0];
		foreach (Vector2 point in points)
		{
			min = Vector2.Min(min, point);
			max = Vector2.Max(max, point);
		}
		return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
	}

	private void avoidRect(Rect rect)
	{
		const float detectOffset = 0f;
		Rect bodyRect = getBodyRect(detectOffset);
		// Each axis is handled on its own. On an overlap the body moves by half the size
		// difference, away from the rectangle's centre when the rectangle is larger; for example,
		// heights of 100 and 40 give a move of 30.
		if (Mathf.Abs(rect.center.y - bodyRect.center.y) < (rect.height + bodyRect.height) / 2)
			body.transform.localPosition += new Vector3(0, (rect.height - bodyRect.height) * (rect.center.y < bodyRect.center.y ? 1 : -1) / 2, 0);
		if (Mathf.Abs(rect.center.x - bodyRect.center.x) < (rect.width + bodyRect.width) / 2)
			body.transform.localPosition += new Vector3((rect.width - bodyRect.width) * (rect.center.x < bodyRect.center.x ? 1 : -1) / 2, 0, 0);
	}

	private void avoidExcludingAreas()
	{
		if (meshesToAvoid == null)
			return;
		foreach (Renderer renderer in meshesToAvoid)
		{
			if (!renderer)
				continue;
			Vector3 posOnScreen = Camera.main.WorldToViewportPoint(renderer.bounds.center);
			// Skips renderers whose centre is behind the camera's near plane or outside the
			// viewport.
			if (posOnScreen.z < Camera.main.nearClipPlane || posOnScreen.x < 0 || posOnScreen.y < 0 || posOnScreen.x > 1 || posOnScreen.y > 1)
				continue;

			Rect guiRect = GUIRectWithObject(renderer);
			avoidRect(guiRect);
		}
	}

	/// <summary>
	/// Shifts the body so that each edge lies within half the canvas size of the centre. Update
	/// runs this after avoidance, so the canvas bounds win.
	/// </summary>
	private void moveToCanvasArea()
	{
		Rect rect = getBodyRect(0);
		if (rect.min.x < -canvasRectTransform.sizeDelta.x / 2)
			body.transform.localPosition += new Vector3(-canvasRectTransform.sizeDelta.x / 2 - rect.min.x, 0, 0);
		if (rect.min.y < -canvasRectTransform.sizeDelta.y / 2)
			body.transform.localPosition += new Vector3(0, -canvasRectTransform.sizeDelta.y / 2 - rect.min.y, 0);
		if (rect.max.x > canvasRectTransform.sizeDelta.x / 2)
			body.transform.localPosition += new Vector3(canvasRectTransform.sizeDelta.x / 2 - rect.max.x, 0, 0);
		if (rect.max.y > canvasRectTransform.sizeDelta.y / 2)
			body.transform.localPosition += new Vector3(0, canvasRectTransform.sizeDelta.y / 2 - rect.max.y, 0) ;
	}

	private void typeText()
	{
		// Markup is added after cutting the text, so a tag is never shown half typed. '[' and ']'
		// become colour tags, and a closing tag is appended when only '[' has been typed so far.
		string str = textStr.Substring(0, Mathf.Min((int)typingRunner, textStr.Length));
		string bondiColor = "#008aff";

		if (str.Contains("["))
		{
			str = str.Replace("[", "<color=" + bondiColor + ">");

			if (str.Contains("]"))
				str = str.Replace("]", "</color>");
			else
				// Turn off dangling tag
				str += "</color>";
		}
		text.text = str;
		// An empty result is replaced by one space.
		if (text.text == string.Empty)
			text.text = " ";
		// typingSpeed is characters per second; at 80 the text grows by 80 characters each second.
		typingRunner += GameEngine.DT * descriptor.typingSpeed;
	}

	public void setText(string str)
	{	
		{
			typingRunner = 0;
			char c;
			// Text that already contains a line break is stored as it is; the early return skips
			// the body measurement and the first typing step.
			for (int i = 0; i < str.Length; i++)
			{
				c = str[i];
				if (c == '\n')
				{
					// Messed up text
					textStr = str;
					return;
				}
			}
			textStr = StringExtensions.wrap(str, descriptor.maxCharacterInARow);
			// Force recalc the full body size
			calcFullBodySize();
			typeText();
		}
	}

	/// <summary>
	/// Same greedy wrapping as the string extension.
	/// </summary>
	private string wrapText(string str, int maxCharacter)
	{
		var words = str.Split(' ');
		string newSentence = string.Empty;
 
		int counter = 0;
		for (int i = 0; i < words.Length; i++)
		{
			string word = words[i];
			counter += word.Length + (counter > 0 ? 1 : 0);
			if (counter > maxCharacter)
			{
				counter = word.Length;
				newSentence += '\n';
			}
			newSentence += word;
			newSentence += i < words.Length - 1 ? " " : string.Empty;
		}
		return newSentence;
	}

	private void setFontSize(int fontSize)
	{
		text.fontSize = fontSize;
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
			timer = descriptor.fade_out_time;
		}
	}

	/// <summary>
	/// Applies the alpha to the canvas group, the leg material and the body image.
	/// </summary>
	void setAlpha(float a)
	{
		cg.alpha = a;
		var meshRenderer = leg.GetComponent<MeshRenderer>();
		var mclr = meshRenderer.material.color;
		mclr.a = a;
		meshRenderer.material.color = mclr;
		var img = body.GetComponent<Image>();
		var clr = img.color;
		clr.a = a;
		img.color = clr;
	}

	void fading()
	{
		switch(state)
		{
		case 0:
			// in
			if (descriptor.timeout >= 0)
			{
				// While GameEngine.tutorial_running is set, unscaled time is used and a showing
				// bubble starts fading at once. A negative timeout skips all of this and keeps the
				// bubble showing.
				timer -= GameEngine.tutorial_running ? GameEngine.RealDT : GameEngine.DT;
				if (timer <= 0 || GameEngine.tutorial_running)
				{
					Kill();
				}
			}
			break;
		case 1:
			// out
			if (cg && descriptor.fade_out_time > 0)
				setAlpha(timer / descriptor.fade_out_time);

			timer -= GameEngine.tutorial_running ? GameEngine.RealDT : GameEngine.DT;
			if (timer <= 0)
			{
				Destroy(gameObject);
			}
			break;
		}
	}

	public static int bubbleCount
	{
		get
		{
			return speechbubbles.Count;
		}
	}
	
	/// <summary>
	/// Filled in OnEnable and emptied in OnDisable, so bubbleCount counts the enabled bubbles.
	/// </summary>
	private static List<SpeechBubble_v2> speechbubbles = new List<SpeechBubble_v2>();

	/// <summary>
	/// Runs inside Instantiate, before create sets the descriptor. It creates the leg and a body
	/// material for this bubble, and starts invisible.
	/// </summary>
	private void Awake()
	{
		cg = GetComponent<CanvasGroup>();
		leg = createLeg(speechBubbleShader, transform);
		body.GetComponent<Image>().material = new Material(speechBubbleShader);
		cg.alpha = 0;
	}

	private void OnEnable()
	{
		speechbubbles.Add(this);
		StartCoroutine(appear());
	}

	private IEnumerator appear()
	{
		bool sound = true;
		// t runs from -1 to 1 at 6 per second. Alpha stays 0 for about 1/6 s and then rises over
		// another 1/6 s. The sound and the body toggle fire on the first frame where t is above 0.
		float t = -1;
		while (t < 1)
		{
			cg.alpha = Mathf.Max(t, 0);
			if (sound && t > 0)
			{
				MasterAudio.PlaySoundAndForget("Resource/Ongoing/Common");
				StartCoroutine(invisibleBugWorkaround());
				sound = false;
			}
			yield return null;
			t += Time.deltaTime * 6;
		}
		cg.alpha = 1;
	}

	private void OnDisable()
	{
		speechbubbles.Remove(this);
	}

	private void OnDestroy()
	{
		// The mesh and materials were created for this bubble, so they are destroyed with it.
		Destroy(leg.GetComponent<MeshFilter>().mesh);
		Destroy(leg.GetComponent<MeshRenderer>().material);
		Destroy(body.GetComponent<Image>().material);
	}

	Vector3 calcFollowingPosition()
	{
		Vector3 followPos = descriptor.followWorldSpaceOffset;
		// Calculate where this speech bubble is going to follow
		if (descriptor.followObject)
			followPos = Camera.main.WorldToViewportPoint(descriptor.followObject.transform.position + descriptor.followWorldSpaceOffset);
		else
			followPos = Camera.main.WorldToViewportPoint(descriptor.followWorldSpaceOffset);
		// Viewport 0..1 becomes canvas units centred on the canvas; for example, 0.75 on an
		// 800-wide canvas gives 200.
		followPos.x = (followPos.x - 0.5f) * canvasRectTransform.sizeDelta.x;
		followPos.y = (followPos.y - 0.5f) * canvasRectTransform.sizeDelta.y;
		followPos.z = 0;

		return followPos;
	}

	void calcFullBodySize()
	{
		// temporarily change the text to a full sentence
		text.text = textStr;
		// Forces a layout pass so that the body's sizeDelta already reflects the full text.
		Canvas.ForceUpdateCanvases();
		RectTransform textRectTransform = (body.transform as RectTransform);
		finalSize = textRectTransform.sizeDelta;
	}

	void Start () {
		timer = descriptor.timeout;
		state = 0;

		Canvas canvas = GetComponentInParent<Canvas>();
		canvasRectTransform = canvas.gameObject.GetComponent<RectTransform>();

		// Starts the body on the target point, so it does not slide in from the prefab position.
		body.transform.localPosition = calcFollowingPosition();
	}


	IEnumerator invisibleBugWorkaround()
	{
		// Turns the body off and back on across two end-of-frame waits.
		yield return new WaitForEndOfFrame();
		body.SetActive(false);
		yield return new WaitForEndOfFrame();
		body.SetActive(true);
	}
	
	void Update()
	{
		if (descriptor.followObject)
			hadFollowObject = true; // trigger the self-destruct timer
		else if (hadFollowObject)
		{
			// self-destruct
			DestroyImmediate(gameObject);
			return;
		}

		Vector3 followPos = calcFollowingPosition();
		typeText();

		// The order matters: place the body, push it off the avoided meshes, clamp it to the
		// canvas, then aim the leg at the final body position.
		followPosition(followPos, true);
		avoidExcludingAreas();
		if (descriptor.stayInCanvas)
			moveToCanvasArea();
		bool isIn;
		Vector3 bodyPoint = bodyClosestPointTo(followPos, descriptor.legOffset, out isIn);
		alignLeg(leg, followPos, bodyPoint, descriptor.legWidth);

		fading();
	}

	

	public static SpeechBubble_v2 create(SpeechBubble_v2.Descriptor descriptor, string text, GameObject parent_canvas, bool timeoutcounts = false)
	{
		if (!prefab)
			prefab = Resources.Load<GameObject>("Prefabs/GUI/SpeechBubble_v2");

    	SpeechBubble_v2 speechbubble = null;
		GameObject go = Instantiate(prefab);
		go.transform.SetParent(parent_canvas.transform, false);
    	speechbubble = go.GetComponent<SpeechBubble_v2>();

		// The timeout comes from the unwrapped text length: 10..110 characters map onto 3..7 s. It
		// stays as given when it is 10 or more, or when timeoutcounts is set. The new value is
		// written into the caller's descriptor.
		if (descriptor.timeout < 10 && !timeoutcounts)
		{
			// Adjust the timeout

			// Minimum time for min_character's and maximum time for max_character's
			var num_chars = Mathf.Clamp(text.Length, min_character, max_character);
			descriptor.timeout = min_delay + (max_delay - min_delay) * (num_chars - min_character) / (max_character - min_character);
		}

		speechbubble.descriptor = descriptor;
		speechbubble.setText(text);

		speechbubble.setFontSize(Story.instance.speechBubbleFontSize);

		return speechbubble;
	}
}

/*
 * A map pickup icon that pops in, bobs above a fading shadow and, when destroyed, calls
 * dieDelegates. The picked flag tells whether a tap destroyed it. Tap handling and bobbing both
 * start only after the pop-in scale animation completes.
 */
using UnityEngine;
using System.Collections;
using TouchScript.Gestures;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine.UI;


public class PickupIcon : Location {

	public delegate void DieDelegate(bool _picked, PickupIcon _icon);
	/// <summary>
	/// Called from OnDestroy, whichever way the icon is destroyed.
	/// </summary>
	public DieDelegate dieDelegates;

	private TapGesture tapGesture;
	private float lifeTime = -1f;
	private float dyingTime = -1f;

	private Animator animator;
	
	public GameObject icon;
	public GameObject shadow;
	private Vector3 shadowpos;



	private bool picked = false;

	private void Awake()
	{
		animator = GetComponent<Animator>();
		tapGesture = GetComponentInChildren<TapGesture>();
	}

	private void Start() {
		shadowpos = shadow.transform.localPosition;
	}

	private void OnEnable()
	{
		Vector3 toVec = 0.01f * Vector3.one;
		// Grows from 0.0002 to 0.01 with an EaseOutBack overshoot.
		transform.localScale = toVec / 50f;
		this.animateT(0.2f, (float t) => {
			transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutBack, toVec / 50f, toVec, t);
		}, () => {
			tapGesture.Tapped += OnTapped;
			StartCoroutine(anim());
		});
	}

	private void OnDisable()
	{
		tapGesture.Tapped -= OnTapped;
	}

	private void OnTapped( object sender, System.EventArgs e )
	{
		
		if( InputHelper.isOverGui() || GameEngine.paused || GameEngine.instance._isDialogActive )
			return;

		// Set before Destroy so OnDestroy reports the icon as picked.
		picked = true;

		MasterAudio.PlaySoundAndForget("Resource/Ongoing/Common");

		Destroy( gameObject );
	}

	private void OnDestroy()
	{
		if (dieDelegates != null)
			dieDelegates(picked, this);
	}
	private IEnumerator life()
	{
		yield return new WaitForSeconds(lifeTime);

		// Leaves picked false, so dieDelegates report an expiry rather than a pick.
		animator.SetTrigger("die");
		yield return new WaitForSeconds(dyingTime);

		Destroy(gameObject);
	}

	private void Update()
	{
		Canvas canvas = GetComponent<Canvas>();

		Vector3 pos = transform.position;
		// Pins the icon to height 0.2 every frame.
		pos.y = 0.2f;
		transform.position = pos;

		if ( canvas )
		{
			canvas.enabled = !Cutscene.cutscene_running;
		}


	}

	// animation coroutine
	IEnumerator anim()
	{
		// wait for rendering to recalc, otherwise the scaling does not recognize resizing
		Canvas.ForceUpdateCanvases();
		yield return new WaitForEndOfFrame();

		float ampl = -25f;
		// A random start phase keeps icons from bobbing in step.
		float t = UnityEngine.Random.Range(0f, 2f * Mathf.PI);

		Vector3 fromPos = icon.transform.up * ampl;
		shadow.transform.localPosition = shadowpos + icon.transform.up * ampl;

		while (true)
		{
			// Moves the icon between −25 and +5 along its up axis; as it rises the shadow fades
			// from 0.5 to 0.2 alpha and grows to 1.5×.
			float animT = Mathf.Sin(t) * 0.5f + 0.5f;
			icon.transform.localPosition = Vector3.Lerp(fromPos, fromPos + icon.transform.up * 30f , animT);
			Color c = shadow.GetComponent<Image>().color;
			c.a = Mathf.Lerp(0.5f, 0.2f, animT);
			shadow.GetComponent<Image>().color = c;
			shadow.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 1.5f, animT);

			// At 4 rad/s one bob takes about 1.57 s.
			t += Time.deltaTime * 4;
			if (t > 2f * Mathf.PI)
				t = 0f;

			yield return null;
		}
	}

}

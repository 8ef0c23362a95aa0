/*
 * Launches a gift rigidbody on a random path and lets the player tap it to collect it. Awake picks
 * a launch velocity and Start applies it once. OnEnable and OnDisable attach and detach OnTapped
 * on every child TapGesture. A tap plays a sound, leaves a collect effect for one second and
 * destroys the gift.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;
using UnityEngine.UI;

using TouchScript.Gestures;

public class GiftController : MonoBehaviour
{
	public Vector3 startDirection;

	public GameObject collectObject;

	public Vector2 minMaxPower = new Vector2(10f, 20f);

	public Vector2 minMaxXAngle = new Vector2(45f, 100f);

	public Vector2 minMaxYAngle = new Vector2(40f, 160f);

	public bool canMirrorX = true;

	private void Awake()
	{
		float power = UnityEngine.Random.Range(this.minMaxPower.x, this.minMaxPower.y);
		Vector3 vector = new Vector3(UnityEngine.Random.Range(this.minMaxXAngle.x, this.minMaxXAngle.y), UnityEngine.Random.Range(this.minMaxYAngle.x, this.minMaxYAngle.y), 0f);
		// eulerAngles of a pure yaw gives (0, yaw, 0), which is then rolled about Z and
		// normalised. For example, yaw 90 and roll 90 give (-90, 0, 0), which normalises to (-1,
		// 0, 0).
		vector = Quaternion.Euler(0f, UnityEngine.Random.Range(this.minMaxYAngle.x, this.minMaxYAngle.y), 0f).eulerAngles;
		vector = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(this.minMaxXAngle.x, this.minMaxXAngle.y)) * vector;
		vector = vector.normalized;
		// The integer Random.Range(0, 2) returns 0 or 1, so mirroring happens on about half of
		// launches.
		if (this.canMirrorX && UnityEngine.Random.Range(0, 2) != 0)
		{
			vector.x *= -1f;
		}
		// The direction has unit length, so the launch speed equals power, drawn from minMaxPower.
		this.startDirection = power * vector;
	}

	private void Start()
	{
		// VelocityChange sets speed directly regardless of the rigidbody's mass.
		base.GetComponent<Rigidbody>().AddForce(this.startDirection, ForceMode.VelocityChange);
	}

	private void OnEnable()
	{
		TapGesture[] componentsInChildren = base.GetComponentsInChildren<TapGesture>();
		foreach (TapGesture tapGesture in componentsInChildren)
		{
			tapGesture.Tapped += OnTapped;
		}
	}

	private void OnDisable()
	{
		TapGesture[] componentsInChildren = base.GetComponentsInChildren<TapGesture>();
		foreach (TapGesture tapGesture in componentsInChildren)
		{
			tapGesture.Tapped -= OnTapped;
		}
	}
	private void Update()
	{
		Debug.DrawRay(base.transform.position, base.GetComponent<Rigidbody>().velocity);
	}

	private void debugstate(object sender, EventArgs e)
	{
	}
	private void OnTapped(object sender, EventArgs e)
	{
		// Taps that land on GUI are ignored, so the gift stays.
		if (InputHelper.isOverGui(true))
		{
			return;
		}
		MasterAudio.PlaySoundAndForget("Lucky Globe/Gift collect", 1f, null, 0f, null);
		if (this.collectObject)
		{
			GameObject collected = UnityEngine.Object.Instantiate(this.collectObject);
			// Parenting the effect to the gift's parent keeps it alive after the gift is destroyed
			// below.
			collected.transform.SetParent(base.transform.parent);
			collected.transform.position = base.transform.position;
			UnityEngine.Object.Destroy(collected, 1f);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void OnMouseDown()
	{
	}

	private void OnMouseUp()
	{
	}
}

/*
 * Base for every slot a hero can stand on. Assigning Occupier drives the hooks: clearing calls
 * onOccupationExit while the old hero is still stored, and setting calls onOccupationEnter after
 * storing, so subclasses can read occupier in both. Update calls OccupationUpdate each frame only
 * while occupied. Enabling registers the spot with the game, or deactivates it if the game does
 * not need it.
 */
using UnityEngine;
using System;
using System.IO.Compression;
using UnityEngine.Assertions;

public class AidSpot : MonoBehaviour {
	public int index = -1;

	public enum eDisplayPosition { left, right, up, down, none }
	public eDisplayPosition displayPosition;
	public enum eType { queue, distributor, waiting, consume, dangerous, exit, garbage, invalid };
	protected eType type = eType.invalid;
	protected AidDistributionHero occupier = null;

	public Texture2D texture;

	public RectCollider sensor;

	public virtual bool accept(AidDistributionHero h) { return true; }

	public AidDistributionHero Occupier { get { return occupier;} set {
			// Debug builds log these cases, but the assignment still goes ahead.
			if (Debug.isDebugBuild) {
				if (occupier == null && value == null) {
					Debug.LogError ("AidSpot Occupier Set null to null, wtf?");
				}
				if (occupier != null && value != null) {
					Debug.LogError ("AidSpot Occupier Set sth to sth, wtf?");
				}
			}
			if (value == null)
			{
				onOccupationExit();
			}
			occupier = value;
			if (occupier != null) {
				onOccupationEnter ();
			}
		}
	}

	public virtual void onOccupationEnter() {}
	public virtual void OccupationUpdate() {}
	public virtual void onOccupationExit() {}
	public eType Type { get { return type; } }
	private Renderer _renderer;

	public Renderer quad {
		get {
			return _renderer;
		}
	}

	public void SetSlotTexture(string t)
	{
		// The break means only the first renderer found gets the texture. The material is copied
		// first, so other objects sharing it keep their texture.
		foreach (Renderer rd in GetComponentsInChildren<Renderer>()) {
			string path = AidDistributionGame.instance.RecycleGame ? "Minigames/Recyclegame/Slots/" : "Minigames/Aidgame/Slots/";
			rd.material = GameObject.Instantiate (rd.material);
			rd.material.mainTexture = Resources.Load<Texture>(path + t);
			_renderer = rd;
			break;
		}
	}

	public virtual void OnEnable() {
		if (!AidDistributionGame.instance.isSlotNeeded(this)) {
			gameObject.SetActive(false);
			return;
		}

		AidDistributionGame.instance.AddSpot(this);
		// Writes the field directly, so no exit hook runs on enable.
		occupier = null;
	}

	public virtual void OnDisable() {
		AidDistributionGame.instance.RemoveSpot(this);
	}

	public virtual void Update() {
		if (occupier != null) {
			OccupationUpdate();
		}
	}

	/// <summary>
	/// Without a sensor the spot is a square of slotSize centred on it in the XZ plane, height
	/// ignored; with size 2, an offset of (0.9, 5, -1.1) is outside because of z.
	/// </summary>
	public bool isInside(Vector3 pos) {
		if (!sensor) {
			Vector3 delta = pos - transform.position;
			float s = AidDistributionGame.instance.slotSize;
			if (Mathf.Abs (delta.x) > s / 2.0f)
				return false;
			if (Mathf.Abs (delta.z) > s / 2.0f)
				return false;
			return true;
		}
		else {
			return sensor.isInside (pos);
		}
	}

	void OnDrawGizmos() {
		float s = AidDistributionGame.ss;
		GizmosExtra.drawRect (transform, s, s);
	}
}

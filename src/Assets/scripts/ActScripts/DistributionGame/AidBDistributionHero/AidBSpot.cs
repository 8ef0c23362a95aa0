/*
 * A floor slot that registers with the game while enabled and holds at most one hero. Setting
 * Occupier calls onOccupationExit before clearing and onOccupationEnter after filling, and Update
 * calls OccupationUpdate every frame while the slot is occupied. Subclasses override these hooks
 * and accept. isInside checks a position against the sensor, or against a square of the game's
 * slotSize when there is no sensor.
 */
using UnityEngine;

public class AidBSpot : MonoBehaviour {
	public int index = -1;

	public enum eType { queue, distributor, consume, exit, invalid };
	protected eType type = eType.invalid;
	protected AidBDistributionHero occupier = null;

	public RectCollider sensor;

	public virtual bool accept(AidBDistributionHero h) { return true; }

	public AidBDistributionHero Occupier { get { return occupier;} set {
			if (Debug.isDebugBuild) {
				// Debug builds only log these cases: clearing an empty spot, and replacing a hero
				// without clearing first.
				if (occupier == null && value == null) {
					Debug.LogError ("AidBSpot Occupier Set null to null, wtf?");
				}
				if (occupier != null && value != null) {
					Debug.LogError ("AidBSpot Occupier Set sth to sth, wtf?");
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
		foreach (Renderer rd in GetComponentsInChildren<Renderer>()) {
			string path = "Minigames/AidBgame/Slots/";
			// Copies the material before setting the texture, so other renderers that share it
			// keep theirs. The break means only the first renderer is changed.
			rd.material = GameObject.Instantiate (rd.material);
			rd.material.mainTexture = Resources.Load<Texture>(path + t);
			_renderer = rd;
			break;
		}
	}

	public virtual void OnEnable() {
		AidBDistributionGame.instance.AddSpot(this);
		occupier = null;
	}

	public virtual void OnDisable() {
		AidBDistributionGame.instance.RemoveSpot(this);
	}

	public virtual void Update() {
		if (occupier != null) {
			OccupationUpdate();
		}
	}

	public bool isInside(Vector3 pos) {
		if (!sensor) {
			Vector3 delta = pos - transform.position;
			float s = AidBDistributionGame.instance.slotSize;
			// With slotSize 4, an offset of 2.1 in x or z falls outside; y is not checked.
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
}

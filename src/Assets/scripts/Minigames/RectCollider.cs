/*
 * Rectangles lying in a transform's local XZ plane, width by height and centred on its origin,
 * that join a global list and a list for their type while enabled. Static queries return the first
 * active rectangle of a type that contains a point or overlaps a circle, or the nearest one a
 * segment crosses. The circle test also stores the push-out direction in the shared
 * PenetrationVector, in world space.
 */
using UnityEngine;
using System.Collections.Generic;

public class RectCollider : MonoBehaviour {
	public enum ColliderType {
		Excluder,
		Trigger,
		PathFind,
		Num
	}

	public static List<RectCollider> rectColliderList = new List<RectCollider>();
	/// <summary>
	/// Each type's list is created on the first enable of that type, so queries on a type never
	/// enabled return null.
	/// </summary>
	public static List<RectCollider> []rectCollidersByType = new List<RectCollider>[(int) ColliderType.Num];

	public ColliderType colliderType;
	public float tolerance_multiplier = 1;
	public float width = 1;
	public float height = 1;
	public bool active = true;

	public static Vector3 PenetrationVector = Vector3.zero;

	void OnEnable() {
		rectColliderList.Add(this);
		int type = (int)colliderType;
		if (rectCollidersByType[type] == null)
			rectCollidersByType[type] = new List<RectCollider>();

		rectCollidersByType[type].Add(this);
	}

	void OnDisable() {
		rectColliderList.Remove(this);
		int type = (int)colliderType;
		rectCollidersByType[type].Remove(this);
	}

	public bool segmentIntersection(Vector3 ss, Vector3 se, out float t) {
		Vector3 l_ss = transform.InverseTransformPoint(ss);
		Vector3 l_se = transform.InverseTransformPoint(se);

		return MathUtil.segment_rect_intersect(Vector3.zero, width/2f, height/2f, l_ss, l_se, out t);
	}
	
	public static RectCollider segmentIntersection(ColliderType ct, Vector3 ss, Vector3 se, out float t)
	{
		// t starts at 2 so any reported hit below it counts; the nearest hit wins, and with no hit
		// the result is null and t stays 2.
		t = 2;
		if (rectCollidersByType[(int) ct] == null) {
			return null;
		}

		RectCollider ret = null;
		foreach (RectCollider rc in rectCollidersByType[(int) ct]) {
			float mt;
			if (rc.segmentIntersection(ss, se, out mt) && mt < t) {
				t = mt;
				ret = rc;
			}
		}
		return ret;
	}

	public static RectCollider checkPos(ColliderType ct, Vector3 pos) {
		if (rectCollidersByType[(int) ct] == null) {
			return null;
		}

		foreach (RectCollider rc in rectCollidersByType[(int) ct]) {
			if (rc.isInside(pos)) {
				return rc;
			}
		}
		return null;
	}

	public static RectCollider checkPos(ColliderType ct, Vector3 pos, float radius) {
		if (rectCollidersByType[(int) ct] == null) {
			return null;
		}
		
		foreach (RectCollider rc in rectCollidersByType[(int) ct]) {
			if (rc.isInside(pos, radius)) {
				return rc;
			}
		}
		return null;
	}

	public static RectCollider checkPosition(Vector3 pos) {
		foreach (var rc in rectColliderList) {
			if (rc.isInside(pos)) {
				return rc;
			}
		}
		return null;
	}

	public bool isInside(Vector3 pos) {
		if (!active) { return false; }
		// Working in local space takes rotation, position and scale into account: width 2 on an
		// object scaled by 3 covers 3 world units on each side.
		Vector3 P = transform.InverseTransformPoint(pos);
		if (Mathf.Abs(P.x) > width/2)
			return false;

		if (Mathf.Abs(P.z) > height/2)
			return false;
		return true;
	}

	public bool isInside(Vector3 pos, float radius, bool forced = false) {
		if (!active && !forced) { return false; }
		Vector3 P = transform.InverseTransformPoint(pos);
		// Converts the world radius into local units using only the x scale.
		float r = radius/transform.lossyScale.x;
		bool ret = MathUtil.circle_rect_intersect(Vector3.zero, width/2f, height/2f, P, r, ref PenetrationVector);
		if (ret) {
			// PenetrationVector is static and overwritten by each hit, so callers must read it
			// right after the call.
			PenetrationVector = transform.TransformDirection(PenetrationVector);
		}
		return ret;
	}

	void drawRect() {

		float s = transform.lossyScale.x;
		// The gizmo scales the rectangle by lossyScale.x to show its world size.
		Vector3 dx = width *transform.right*s;
		Vector3 dy = height*transform.forward*s;
		
		Vector3 o = transform.position-0.5f*(dx+dy);

		Gizmos.DrawLine(o   , o+dx);
		Gizmos.DrawLine(o   , o+dy);
		Gizmos.DrawLine(o+dy, o+dx+dy);
		Gizmos.DrawLine(o+dx, o+dx+dy);
	}
	void OnDrawGizmos() {
		drawRect();
	}
}

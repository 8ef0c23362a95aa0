/*
 * Moves its object along a Catmull-Rom spline through a list of control points over a given time,
 * optionally shrinking it on the way. Once the end is reached, the next Update calls the finish
 * delegates and destroys the object. The two-point Fly builds a four-point path whose outer points
 * bend the curve by the curvature amount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlyingIcon : MonoBehaviour {

	public delegate void OnFinishDelegate();
	public OnFinishDelegate onFinishDelegates;

	public GameObject DestinationGO {get; set;}
	public bool animScale {get; set;}
	private bool flying = false;
	private bool letsDie = false;
	
	
	/// <summary>
	/// Evaluates the Catmull-Rom cubic between knot1 and knot2 for x in 0..1: x = 0 returns knot1
	/// and x = 1 returns knot2, while knot0 and knot3 only shape the tangents.
	/// </summary>
	private float spline(float x, float knot0, float knot1, float knot2, float knot3){
		float a, b, c, d;
		d = -.5f*knot0 + 1.5f*knot1 - 1.5f*knot2 + .5f*knot3;
		c = 1f*knot0 - 2.5f*knot1 + 2.0f*knot2 - .5f*knot3;
		b = -.5f*knot0 + 0f*knot1 + .5f*knot2 + 0f*knot3;
		a = 0f*knot0 + 1f*knot1 + 0f*knot2 + 0f*knot3;
		return ((d*x+c)*x+b)*x+a;
	}
	
	private Vector3 spline(float x, Vector3 knot0, Vector3 knot1, Vector3 knot2, Vector3 knot3){
		return new Vector3(spline(x, knot0.x, knot1.x, knot2.x, knot3.x), spline(x, knot0.y, knot1.y, knot2.y, knot3.y), spline(x, knot0.z, knot1.z, knot2.z, knot3.z));
	}
	
	private void Update(){
		if(letsDie){
			// call listeners
			if(onFinishDelegates != null){
				onFinishDelegates();
			}
			

			Destroy (this.gameObject);
		}
		
		if(flying){
			// Maps flyT in 0..1 onto the count - 3 curve segments between the second and the
			// second-last point. Example: with five points and flyT 0.6, CP is 1.2 and CP_int is
			// 2, so points 1 to 4 are used and the position lies 0.2 of the way from point 2 to
			// point 3.
			float CP = flyT * (controlPoints.Count - 3);
			int CP_int = (int)Math.Floor(CP) + 1;
			
			transform.position = spline (CP - (float)(Math.Floor(CP)), controlPoints [CP_int - 1], controlPoints [CP_int], controlPoints [CP_int + 1], controlPoints [CP_int +2]);
			flyT += GameEngine.DT / flyTime;
			
			// At or past 1, the position snaps to the second-last point, the end of the path.
			// Destruction is left to the next Update.
			if(flyT >= 1){
				letsDie = true;
				flying = false;
				transform.position = controlPoints [controlPoints.Count - 2];
			}
			
			if(animScale){
				float scale = 0;
				if(flyT < 1 && flyT > 0){
					// Scale follows a quarter circle, from 1 at the start down to 0 at the end; at
					// flyT 0.6 it is 0.8. Outside the open range it is 0.
					scale = Mathf.Sqrt (1 - flyT * flyT);
				}
				transform.localScale = Vector3.one * scale;
			}
		}
	}
	
	private float flyT, flyTime;
	private List<Vector3> controlPoints;
	
	public void Fly(float flyTime, List<Vector3> controlPoints){
		flying = true;
		letsDie = false;
		flyT = 0;
		this.flyTime = flyTime;
		this.controlPoints = controlPoints;
		// The path starts at the second point because the first point only shapes the starting
		// tangent.
		transform.position = controlPoints [1];
	}
	
	public void Fly(float flyTime, float curvature, Vector3 from, Vector3 to){
		
		List<Vector3> pnts = new List<Vector3>();
		// The leading point is pushed back along x against the direction of travel, and the
		// trailing point ahead along z, so the curve leaves along x and arrives along z with a
		// bend that grows with curvature.
		pnts.Add (from - new Vector3(Math.Sign(to.x - from.x) * curvature, 0, 0));
		pnts.Add (from);
		pnts.Add (to);
		pnts.Add (to + new Vector3(0, 0, Math.Sign(to.z - from.z) * curvature));
		
		
		Fly (flyTime, pnts);
	}
}

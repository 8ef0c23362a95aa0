/*
 * Builds a flat ribbon mesh of constant width along the Spline on the same object, from its start
 * up to a given time or over its whole length, and gives it to a MeshFilter, adding one when
 * missing. Start builds the full track once unless a mesh already exists; each call clears and
 * refills the same mesh.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Spline))]
public class TrackRenderer : MonoBehaviour
{
	public float width = 1f;
	public float segment_length = 0.5f;
	public float uv_length = 1f;

	private Mesh mesh;

	void Start()
	{
		if (mesh == null)
		{
			buildFromSpline(-1f);
		}
	}

	// Builds the track mesh along the spline from its start to time t (t < 0: the whole spline).
	public void buildFromSpline(float t)
	{
		var ns = GetComponent<Spline>().m_Spline;

		float end = ns.node_num > 1 ? ns.max_time : 0f;
		if (t >= 0f && t < end)
		{
			end = t;
		}

		var times = new List<float>();
		float step = Mathf.Max(segment_length, 0.01f);
		// Samples every step from 0, then the end itself: end 1.2 with step 0.5 gives 0, 0.5, 1.0,
		// 1.2.
		for (float st = 0f; st < end; st += step)
		{
			times.Add(st);
		}
		times.Add(end);

		var vertices = new List<Vector3>();
		var uvs = new List<Vector2>();
		var triangles = new List<int>();
		if (end > 0f)
		{
			for (int i = 0; i < times.Count; ++i)
			{
				Vector3 p = ns.get_pos(times[i]);
				Vector3 dir = ns.get_vel(times[i]);
				dir.y = 0f;
				// A near-zero horizontal velocity falls back to the chord toward a neighbouring
				// sample, keeping the side vector defined.
				if (dir.sqrMagnitude < 1e-8f)
				{
					dir = i > 0 ? p - ns.get_pos(times[i - 1]) : ns.get_pos(times[Mathf.Min(i + 1, times.Count - 1)]) - p;
					dir.y = 0f;
				}
				Vector3 side = Vector3.Cross(Vector3.up, dir.normalized) * (width * 0.5f);
				float v = times[i] / uv_length;
				vertices.Add(p - side);
				vertices.Add(p + side);
				uvs.Add(new Vector2(0f, v));
				uvs.Add(new Vector2(1f, v));
				if (i > 0)
				{
					// Each new sample pair joins the previous pair as a quad of two triangles.
					int b = vertices.Count - 4;
					triangles.Add(b);
					triangles.Add(b + 2);
					triangles.Add(b + 1);
					triangles.Add(b + 1);
					triangles.Add(b + 2);
					triangles.Add(b + 3);
				}
			}
		}

		if (mesh == null)
		{
			mesh = new Mesh();
			var mf = GetComponent<MeshFilter>();
			if (mf == null)
			{
				mf = gameObject.AddComponent<MeshFilter>();
			}
			mf.mesh = mesh;
		}
		mesh.Clear();
		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}
}

using UnityEngine;
using System.Collections.Generic;

public static class MathUtil
{
    // Pitch (X, positive looks down) and yaw (Y) in radians that turn the forward axis into dir.
    public static void Vector3ToEuler(Vector3 dir, ref float pitch, ref float yaw)
    {
        yaw = Mathf.Atan2(dir.x, dir.z);
        // Example: dir (0, -1, 1) gives yaw 0 and pitch π/4, looking 45° down.
        pitch = Mathf.Atan2(-dir.y, Mathf.Sqrt(dir.x * dir.x + dir.z * dir.z));
    }

    // Segment a-b against the rectangle around center on the XZ plane; t is the fraction of a-b where it enters.
    public static bool segment_rect_intersect(Vector3 center, float halfW, float halfH, Vector3 a, Vector3 b, out float t)
    {
        // Slab clipping: t0..t1 is the part of a-b inside both slabs. t is 0 when a starts inside.
        float t0 = 0, t1 = 1;
        t = 0;
        if (!clip(b.x - a.x, center.x - halfW - a.x, center.x + halfW - a.x, ref t0, ref t1))
            return false;
        if (!clip(b.z - a.z, center.z - halfH - a.z, center.z + halfH - a.z, ref t0, ref t1))
            return false;
        t = t0;
        return true;
    }

    static bool clip(float d, float lo, float hi, ref float t0, ref float t1)
    {
        // A segment parallel to a slab is inside only if its start lies between the bounds.
        if (d == 0)
            return lo <= 0 && 0 <= hi;
        float ta = lo / d, tb = hi / d;
        // Swaps the two values when the segment runs in the negative direction.
        if (ta > tb) { float tmp = ta; ta = tb; tb = tmp; }
        t0 = Mathf.Max(t0, ta);
        t1 = Mathf.Min(t1, tb);
        return t0 <= t1;
    }

    // Circle p, r against the rectangle on the XZ plane; penetration is the shift that moves the circle out of it.
    public static bool circle_rect_intersect(Vector3 center, float halfW, float halfH, Vector3 p, float r, ref Vector3 penetration)
    {
        // q is the rectangle point closest to p. It keeps p.y, so the distance is measured in the
        // XZ plane only.
        Vector3 q = new Vector3(Mathf.Clamp(p.x, center.x - halfW, center.x + halfW), p.y, Mathf.Clamp(p.z, center.z - halfH, center.z + halfH));
        Vector3 d = p - q;
        float dist = d.magnitude;
        if (dist >= r)
            return false;
        if (dist > 0)
        {
            // Centre outside: push along d out to the radius. Example: half size 1, p at x 1.5, r
            // 1 gives dist 0.5 and penetration (0.5, 0, 0).
            penetration = d / dist * (r - dist);
            return true;
        }
        // Centre inside: push out through the nearest side, by that depth plus r.
        float left = p.x - (center.x - halfW), right = center.x + halfW - p.x;
        float back = p.z - (center.z - halfH), front = center.z + halfH - p.z;
        float min = Mathf.Min(Mathf.Min(left, right), Mathf.Min(back, front));
        if (min == left) penetration = new Vector3(-(left + r), 0, 0);
        else if (min == right) penetration = new Vector3(right + r, 0, 0);
        else if (min == back) penetration = new Vector3(0, 0, -(back + r));
        else penetration = new Vector3(0, 0, front + r);
        return true;
    }

    public static void randomize_list<T>(List<T> list)
    {
        // Fisher–Yates shuffle. The int Random.Range excludes its max, so i + 1 lets j equal i.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }
}

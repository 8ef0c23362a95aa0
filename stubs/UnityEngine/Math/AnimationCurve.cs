// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe (headless, written from Curve_Extended's calls).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        float m_Time, m_Value, m_InTangent, m_OutTangent;
        int m_TangentMode; // read and written by name through reflection (Curve_Extended/KeyframeUtil.cs)

        public Keyframe(float time, float value)
        {
            m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; m_TangentMode = 0;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    public class AnimationCurve
    {
        readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys.Clear();
                if (value != null) m_Keys.AddRange(value);
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length { get { return m_Keys.Count; } }

        public Keyframe this[int index] { get { return m_Keys[index]; } }

        // Answers the new key's index, or -1 when a key already sits at that time.
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
            if (i < m_Keys.Count && m_Keys[i].time == key.time) return -1;
            m_Keys.Insert(i, key);
            return i;
        }

        // Replaces the key at index; when another key already sits at key.time, the old time is kept.
        public int MoveKey(int index, Keyframe key)
        {
            Keyframe old = m_Keys[index];
            m_Keys.RemoveAt(index);
            int at = AddKey(key);
            if (at < 0) { key.time = old.time; at = AddKey(key); }
            return at;
        }

        // Sets in and out tangent of the key to a blend of the slopes to its neighbours; weight 0 averages them.
        public void SmoothTangents(int index, float weight)
        {
            if (index < 0 || index >= m_Keys.Count || m_Keys.Count < 2) return;
            Keyframe k = m_Keys[index];
            float slopeIn = index > 0 ? Slope(m_Keys[index - 1], k) : Slope(k, m_Keys[index + 1]);
            float slopeOut = index + 1 < m_Keys.Count ? Slope(k, m_Keys[index + 1]) : slopeIn;
            if (index == 0) slopeIn = slopeOut;
            float t = (1f + weight) * 0.5f * slopeIn + (1f - weight) * 0.5f * slopeOut;
            k.inTangent = t;
            k.outTangent = t;
            m_Keys[index] = k;
        }

        static float Slope(Keyframe a, Keyframe b)
        {
            float dt = b.time - a.time;
            return dt != 0f ? (b.value - a.value) / dt : 0f;
        }

        // Cubic Hermite between neighbouring keys; clamped to the first / last value outside the keys.
        public float Evaluate(float time)
        {
            // This stub always clamps, unlike Unity, whose Evaluate follows the curve's
            // preWrapMode and postWrapMode, which this stub lacks.
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 0;
            while (m_Keys[i + 1].time < time) i++;
            Keyframe k0 = m_Keys[i], k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
        }
    }
}

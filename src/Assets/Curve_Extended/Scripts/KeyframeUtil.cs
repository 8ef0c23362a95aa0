/*
 * Reads and writes the private m_TangentMode integer of UnityEngine.Keyframe through reflection,
 * because Keyframe exposes no public setter for it. In that integer, bit 0 is the broken flag,
 * bits 1–2 hold the left (in) tangent mode and bits 3–4 hold the right (out) tangent mode. GetNew
 * builds a keyframe by setting the broken bit and both modes on one boxed copy, then unboxes it
 * and gives Stepped sides an infinite tangent.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace CurveExtended
{
    /// <summary>
    /// Utils regarding the extended keyframe data contained in AnimationCurve such as TangentMode.
    /// </summary>
    public class KeyframeUtil
    {
        public static Keyframe GetNew(float time, float value, TangentMode leftAndRight)
        {
            return GetNew(time, value, leftAndRight, leftAndRight);
        }

        public static Keyframe GetNew(float time, float value, TangentMode left, TangentMode right)
        {
            // Keyframe is a struct, so it is boxed once here; the setters below change this one
            // box through reflection, and the unboxing cast afterwards picks up all their changes.
            object k = new Keyframe(time, value);
            SetKeyBroken(k, true);
            SetKeyTangentMode(k, 0, left);
            SetKeyTangentMode(k, 1, right);
            var kf = (Keyframe)k;
            // A Stepped side gets a positive-infinity tangent on the unboxed copy; any other mode
            // leaves the tangent at the constructor's value.
            if (left == TangentMode.Stepped)
            {
                kf.inTangent = float.PositiveInfinity;
            }
            if (right == TangentMode.Stepped)
            {
                kf.outTangent = float.PositiveInfinity;
            }

            return kf;
        }

        /// <summary>
        /// Public and non-public instance members, so GetField can find the private m_TangentMode
        /// field.
        /// </summary>
        private const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;

        /// <summary>
        /// Sets the tangent mode for the left or right tangent of a keyframe.
        /// </summary>
        /// <param name="leftRight">Pass 0 for left tangent or 1 for right tangent.</param>
        public static void SetKeyTangentMode(object keyframe, int leftRight, TangentMode mode)
        {
            var type = typeof(Keyframe);
            FieldInfo field = type.GetField("m_TangentMode", flags);
            // The keyframe must be a boxed Keyframe; with an unboxed value, SetValue would change
            // only a temporary copy.
            int tangentMode = (int)field.GetValue(keyframe);

            if (leftRight == 0)
            {
                // -7 is ~6: this clears bits 1–2 (the left mode) and keeps the broken bit and the
                // right mode; the new mode is then ORed in at bit 1.
                tangentMode &= -7;
                tangentMode |= (int)mode << 1;
            }
            else
            {
                // -25 is ~24: this clears bits 3–4 (the right mode); the new mode is then ORed in
                // at bit 3.
                tangentMode &= -25;
                tangentMode |= (int) mode << 3;
            }

            field.SetValue(keyframe, tangentMode);

            if (GetKeyTangentMode(tangentMode, leftRight) != mode)
            {
                Debug.Log("bug");
            }
        }

        public static TangentMode GetKeyTangentMode(int tangentMode, int leftRight)
        {
            if (leftRight == 0)
            {
                // Example: the stored value 11 (binary 01011) gives left (11 & 6) >> 1 = 1 and
                // right (11 & 24) >> 3 = 1, with broken bit 0 set.
                return (TangentMode)((tangentMode & 6) >> 1);
            } else
            {
                return (TangentMode)((tangentMode & 24) >> 3);
            }
        }

        public static TangentMode GetKeyTangentMode(Keyframe keyframe, int leftRight)
        {
            var type = typeof(Keyframe);
            FieldInfo field = type.GetField("m_TangentMode", flags);
            // The keyframe argument is boxed into a fresh copy, which is only read here.
            int tangentMode = (int)field.GetValue(keyframe);

            if (leftRight == 0)
            {
                return (TangentMode)((tangentMode & 6) >> 1);
            }
            else
            {
                return (TangentMode)((tangentMode & 24) >> 3);
            }
        }
        


        /// <summary>
        /// Flags a keyframe as Broken or not.
        /// </summary>
        public static void SetKeyBroken(object keyframe, bool broken)
        {
            var type = typeof(Keyframe);
            FieldInfo field = type.GetField("m_TangentMode", flags);
            int tangentMode = (int) field.GetValue(keyframe);

            if (broken)
            {
                tangentMode |= 1; // Set Broken
            } else
            {
                tangentMode &= -2; // Set Continuous
            }

            field.SetValue(keyframe, tangentMode);
        }
    }
}

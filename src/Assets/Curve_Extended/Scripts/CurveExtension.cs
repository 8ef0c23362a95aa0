using UnityEngine;

namespace CurveExtended
{
    /// <summary>
    /// UnityEditor's CurveUtility protected and private methods, like UpdateTangentsFromMode .
    /// </summary>
    public static class CurveExtension
    {

        /// <summary>
        /// Calls UpdateTangentsFromMode for all Linear keyframes in a curve.
        /// </summary>
        public static void UpdateAllLinearTangents(this AnimationCurve curve)
        {
            // Slopes depend only on neighbouring times and values, never on tangents, so the order
            // in which keys are updated does not change the result.
            for (int i = 0; i < curve.keys.Length; i++)
            {
                UpdateTangentsFromMode(curve, i);
            }
        }

        /// <summary>
        /// Calculates the in and out tangents of a keyframe that has a TangentMode set to Linear (not Broken).
        /// This will not calculate anything when the keyframe's tangent mode property returns for either left or
        /// right tangents a value that is different from Linear.
        /// Next to this, this function will also calculate the tangents for Smooth tangents to match the UnityEditor behaviour.
        /// </summary>
        public static void UpdateTangentsFromMode(AnimationCurve curve, int index)
        {
            // Out-of-range indices are ignored rather than thrown.
            if (index < 0 || index >= curve.length)
            {
                return;
            }
            var key = curve[index];
            // The first key has no left neighbour, so its in tangent is left as it is; likewise
            // the last key's out tangent below.
            if (KeyframeUtil.GetKeyTangentMode(key, 0) == TangentMode.Linear && index >= 1)
            {
                key.inTangent = CalculateLinearTangent(curve, index, index - 1);
                // Keyframe is a struct, so the new tangent only takes effect once written back
                // with MoveKey.
                curve.MoveKey(index, key);
            }
            if (KeyframeUtil.GetKeyTangentMode(key, 1) == TangentMode.Linear && index + 1 < curve.length)
            {
                key.outTangent = CalculateLinearTangent(curve, index, index + 1);
                curve.MoveKey(index, key);
            }
            if (KeyframeUtil.GetKeyTangentMode(key, 0) == TangentMode.Smooth || KeyframeUtil.GetKeyTangentMode(key, 1) == TangentMode.Smooth)
            {
                // Runs after the Linear updates, so a Smooth side on this key can overwrite them.
                curve.SmoothTangents(index, 0f);
            }
        }

        /// <summary>
        /// UnityEditor Utility copied for use in MonoBehaviours.
        /// </summary>
        private static float CalculateLinearTangent(AnimationCurve curve, int index, int toIndex)
        {
            // Slope between two keys, e.g. (time 1, value 2) and (time 0, value 0) gives (2 - 0) /
            // (1 - 0) = 2. Keys sharing a time give an infinite or NaN slope.
            return (curve[index].value - curve[toIndex].value) / (curve[index].time - curve[toIndex].time);
        }
    }
}

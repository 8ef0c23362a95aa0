/*
 * Maps progress t through one of ten easing curves, then blends floats, vectors or colours by the
 * result without clamping. Overshooting curves therefore carry values past the end.
 */
using UnityEngine;

public static class EasingFunction
{
    public enum Ease
    {
        EaseInCubic,
        EaseOutCubic,
        EaseInQuint,
        EaseInOutSine,
        EaseInOutExpo,
        EaseInCirc,
        EaseOutCirc,
        EaseInBack,
        EaseOutBack,
        EaseOutElastic,
    }

    // Share of the way from start to end at t (0..1); the back and elastic eases go past 1 on the way.
    public static float Evaluate(Ease ease, float t)
    {
        // The back overshoot constant. At t = 1, EaseInBack gives 1·(2.70158 − 1.70158) = 1.
        const float s = 1.70158f;
        switch (ease)
        {
            case Ease.EaseInCubic: return t * t * t;
            case Ease.EaseOutCubic: t -= 1; return t * t * t + 1;
            case Ease.EaseInQuint: return t * t * t * t * t;
            case Ease.EaseInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1);
            case Ease.EaseInOutExpo:
                if (t <= 0) return 0;
                if (t >= 1) return 1;
                // The two halves meet at t = 0.5: the first gives 0.5·2^0 = 0.5 and the second
                // gives 1 − 0.5 = 0.5.
                return t < 0.5f ? 0.5f * Mathf.Pow(2, 20 * t - 10) : 1 - 0.5f * Mathf.Pow(2, -20 * t + 10);
            case Ease.EaseInCirc: return 1 - Mathf.Sqrt(1 - t * t);
            case Ease.EaseOutCirc: t -= 1; return Mathf.Sqrt(1 - t * t);
            case Ease.EaseInBack: return t * t * ((s + 1) * t - s);
            case Ease.EaseOutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
            case Ease.EaseOutElastic:
                if (t <= 0) return 0;
                if (t >= 1) return 1;
                // Decays as 2^(−10t) around 1. With a period of 0.3, the sine is zero at t =
                // 0.075.
                return Mathf.Pow(2, -10 * t) * Mathf.Sin((t - 0.075f) * (2 * Mathf.PI) / 0.3f) + 1;
        }
        // Reached only for a value outside the listed cases, which returns t unchanged, i.e.
        // linear.
        return t;
    }

    public static float EaseFloat(Ease ease, float start, float end, float t)
    {
        return start + (end - start) * Evaluate(ease, t);
    }

    public static Vector3 EaseVector3(Ease ease, Vector3 start, Vector3 end, float t)
    {
        return start + (end - start) * Evaluate(ease, t);
    }

    public static Color32 EaseColor32(Ease ease, Color32 start, Color32 end, float t)
    {
        // The Color32 arguments convert to Color and the result converts back; LerpUnclamped keeps
        // any overshoot.
        return Color.LerpUnclamped(start, end, Evaluate(ease, t));
    }
}

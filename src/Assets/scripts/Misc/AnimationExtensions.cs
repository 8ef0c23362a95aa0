using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Provides coroutine/animation extensions methods on the MonoBehavior interface (e.g. you can start the coroutine
/// using a methos that returns a t from 0 to 1).
/// </summary>
public static class AnimationExtensions
{
    /// <summary>
    /// Animates a float value in the 0..1 range, where t grows linearly from 0 to 1 during duration.
    /// The changeCB is called with this animated value every frame, and the doneCB whe done.
    /// </summary>
    public static Coroutine animateT(this MonoBehaviour o, float duration, Action<float> changeCB, Action doneCB = null)
    {
        // Runs on o, so it stops if o is disabled or destroyed.
        return o.StartCoroutine(animateTInner(duration, changeCB, doneCB));
    }
    private static IEnumerator animateTInner(float duration, Action<float> changeCB, Action doneCB)
    {
        float t = 0;
        // The last value inside the loop is below 1, so the call with exactly 1 after it
        // guarantees the end value. Duration 0 makes t infinite after one frame.
        while (t < 1)
        {
            changeCB(t);
            yield return null;

            // Time.deltaTime is scaled, so a timeScale of 0 stalls the animation.
            t += Time.deltaTime / duration;
        }
        changeCB(1);
        if (doneCB != null)
            doneCB();
    }
    
    public static Coroutine delay(this MonoBehaviour o, float seconds, Action doneCB)
    {
        return o.StartCoroutine(delayInner(seconds, doneCB));
    }
    private static IEnumerator delayInner(float seconds, Action doneCB)
    {
        yield return new WaitForSeconds(seconds);
        if (doneCB != null)     
            doneCB();
    }

    /// <summary>
    /// Doesn't do any animating during the delay, but provides the same parameters as for the animateT( ... )
    /// </summary>
    public static Coroutine animateTDelayed(this MonoBehaviour o, float delay, float duration, Action<float> changeCB, Action doneCB = null)
    {
        return o.StartCoroutine(animateTDelayedInner(delay, duration, changeCB, doneCB));
    }
    private static IEnumerator animateTDelayedInner(float delay, float duration, Action<float> changeCB, Action doneCB)
    {
        yield return new WaitForSeconds(delay);
        // Yielding the inner enumerator runs it to the end before this coroutine finishes.
        yield return animateTInner(duration, changeCB, doneCB);
    }

    /// <summary>
    /// Repeatedly animates, from 0 to 1 at each period, without any pauses in between.
    /// </summary>
    public static Coroutine animateTLoop(this MonoBehaviour o, float period, Action<float> changeCB, Action doneCB = null)
    {
        return o.StartCoroutine(animateTLoopInner(period, changeCB, doneCB));
    }
    private static IEnumerator animateTLoopInner(float period, Action<float> changeCB, Action doneCB)
    {
        while (true)
        {
            var t = 0f;
            while (t < 1)
            {
                changeCB(t);
                yield return null;

                t += Time.deltaTime / period;
            }
            changeCB(1);
            if (doneCB != null)
                doneCB();
            // One frame passes between the closing 1 and the next cycle's 0.
            yield return null;
        }
    }

    /// <summary>
    /// Like animateT, but runs once in one direction, and then again in the reverse, for a total
    /// of the specified duration.
    /// </summary>
    public static Coroutine animateTPingPong(this MonoBehaviour o, float period, Action<float, bool> changeCB)
    {
        // Each direction takes half the period: period 2 gives 1 s up and 1 s down.
        return o.StartCoroutine(animateTPingPongInner(period / 2, changeCB));
    }
    private static IEnumerator animateTPingPongInner(float period, Action<float, bool> changeCB)
    {
        {
            var t = 0f;
            while (t < 1)
            {
                changeCB(t, true);
                yield return null;

                t += Time.deltaTime / period;
            }
        }

        // One frame rests at the top; the reverse leg then starts with exactly 1.
        yield return null;

        {
            var t = 1f;
            while (t > 0)
            {
                changeCB(t, false);
                yield return null;

                t -= Time.deltaTime / period;
            }
        }
        // Guarantees a final call with exactly 0, since the loop may stop just above it.
        changeCB(0, false);
        yield return null;
    }

    /// <summary>
    /// Like animateTLoop, but in sequence always pingponging in both directions one after another.
    /// Useful for infinite pulsing or wave animations.
    /// </summary>
    public static Coroutine animateTLoopPingPong(this MonoBehaviour o, float period, Action<float, bool> changeCB)
    {
        // Same halving as animateTPingPong; runs until the coroutine is stopped.
        return o.StartCoroutine(animateTLoopPingPongInner(period / 2, changeCB));
    }
    private static IEnumerator animateTLoopPingPongInner(float period, Action<float, bool> changeCB)
    {
        while (true)
        {
            {
                var t = 0f;
                while (t < 1)
                {
                    changeCB(t, true);
                    yield return null;

                    t += Time.deltaTime / period;
                }
            }

            yield return null;

            {
                var t = 1f;
                while (t > 0)
                {
                    changeCB(t, false);
                    yield return null;

                    t -= Time.deltaTime / period;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Calls a given callback after a spcified delay, and repeats indefinitely. Useful for intermitten pulsing behaviours.
    /// </summary>
    public static Coroutine tick(this MonoBehaviour o, float period, Action cb)
    {
        return o.StartCoroutine(tickInner(period, cb));
    }
    private static IEnumerator tickInner(float period, Action changeCB)
    {
        while (true)
        {
            // The first call comes after one full period, not immediately.
            yield return new WaitForSeconds(period);
            changeCB();
        }
    }

    /// <summary>
    /// Given a 0..1 value of t, returns a t2 value that goes in sinodal wave from 0 to 1 over the period of t.
    /// </summary>
    public static float serp(this MonoBehaviour o, float t)
    {
        // Goes 0 to 1 and back: t = 0 gives 0, t = 0.5 gives 1, t = 1 gives 0.
        return Mathf.Sin(t * Mathf.PI * 2 - Mathf.PI / 2) * 0.5f + 0.5f;
    }
}

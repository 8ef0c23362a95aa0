/*
 * Pulses a set of UI Graphics toward red, then rests, then repeats. Awake stores each element's
 * starting colour, and each frame Update blends from those stored colours. setSpeed(0) stops the
 * pulse and restores the stored colours.
 */
using UnityEngine;
using UnityEngine.UI;

public class TintUIElements : MonoBehaviour {

    public Graphic[] elements;
    Color[] origColors;
    public float speed = 6;
    public float originalColorTime = 1;
    public float minPercent = 0.5f;
    public float maxPercent = 1f;

    /// <summary>
    /// Starting t at 2π puts the first frames in the resting phase.
    /// </summary>
    float t = Mathf.PI * 2;

	void Awake () {
        origColors = new Color[elements.Length];
        int ctr = 0;
        if (elements != null)
        {
            foreach (var item in elements)
            {
                origColors[ctr++] = item.color;
            }
        }
    }

	void Start () {
	    
	}

    public void setSpeed(float speed)
    {
        this.speed = speed;
        if(speed == 0)
        {
            int ctr = 0;
            foreach (var item in elements)
            {
                item.color = origColors[ctr++];
            }
        }
    }

    public void setOriginalColorTime(float originalColorTime)
    {
        this.originalColorTime = originalColorTime;
    }

    // Update is called once per frame
    void Update () {
        if(speed > 0)
        {
            // One cycle runs t from 0 to 2π, which is one cosine wave from 0 up to 1 and back,
            // then rests for originalColorTime seconds. Because t grows by speed per second, the
            // rest covers originalColorTime·speed units of t.
            if (t > (Mathf.PI * 2) + originalColorTime * speed)
            {
                t = 0;
            }

            float p = 1 - (Mathf.Cos(t) * 0.5f + 0.5f);
            if (t > (Mathf.PI * 2))
            {
                p = 0;
            }
            t += Time.deltaTime * speed;
            lerpColor(Color.red, p * 0.8f);
        }
        
    }

    /// <summary>
    /// Each element is blended between its stored colour moved minPercent toward otherColor and its
    /// stored colour moved maxPercent toward otherColor. With the defaults 0.5 and 1 and t = 0.8,
    /// the result is 0.9 of the way to otherColor. At t = 0 the element is still tinted halfway.
    /// </summary>
    public void lerpColor(Color otherColor, float t)
    {
            // change the canvas elements
        if (elements != null)
        {
            int ctr = 0;
            foreach (var item in elements)
            {
                var source = Color.Lerp(origColors[ctr], otherColor, minPercent);
                var dest = Color.Lerp(origColors[ctr], otherColor, maxPercent);
                item.color = Color.Lerp(source, dest, t);
                ctr++;
            }
        }
    }
}

/*
 * Shows an integer on the attached Text, interpolated between min and max by the public t or, once
 * enableAutoAnim is called, by a timer that runs from 0 to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class CounterText : MonoBehaviour
{
    Text text;

    int max = 20;
    int min = 0;
    int value = 0;
    float autoT = 0.0f;

    bool autoAnim = false;

    [Range(0, 1)]
    public float t = 1.0f;

    float autoAnimTime = 2.0f;

    void Awake()
    {
        text = GetComponent<Text>();
    }

    public void setMinMaxValue(int min, int max)
    {
        this.min = min;
        this.max = max;
        // Auto time is 0.2 per unit of range, capped at 1.5: 0 to 5 gives 1.0, while 0 to 20 gives
        // 1.5.
        autoAnimTime = Mathf.Min(Mathf.Abs(max - min) * 0.2f, 1.5f);
        updateValue();
    }

    public void enableAutoAnim()
    {
        autoAnim = true;
        autoT = 0.0f;
    }

    public int getValue()
    {
        updateValue();
        return value;
    }

    public int getMinValue()
    {
        return min;
    }
    
    public int getMaxValue()
    {
        return max;
    }

    // Update is called once per frame
    void Update()
    {
        updateValue();
        if (autoAnim)
        {
            autoT += GameEngine.DT / autoAnimTime;
            if (autoT > 1.0f)
            {
                autoT = 1.0f;
            }
        }
    }

    void updateValue()
    {
        if (text == null)
        {
            Debug.LogError("There is no Text component in the gameObject!");
            return;
        }

        // The auto timer replaces t completely while auto animation is on.
        float animt = t;
        if (autoAnim)
        {
            animt = autoT;
        }

        // A factor of 1 pins the value to max; below that the cast truncates, so 0 to 20 at 0.49
        // shows 9.
        if (animt >= 1.0f)
        {
            value = max;
        }
        else
        {
            value = (int)Mathf.Lerp(min, max, animt);
        }
        text.text = value.ToString();
    }
}

/*
 * Displays an integer resource on an optional slider and text label, easing the shown number
 * toward the stored Value. setValue either snaps or sets a speed, Update moves shownValue each
 * frame until it lands, and show writes it to whichever widgets are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class WRResource : MonoBehaviour
{
    public enum Type
    {
        Planet,
        Manpower,
        Assets,
        SuperPower,
        INVALID
    }

    public Slider slider;
    public Text valueText;
    public float animTime = 1.0f;

    int value = 0;
    float shownValue = 0;
    float animSpeed = 0;

    public int Value
    {
        get { return value; }
    }

    public void setMaxValue(int max)
    {
        if (slider)
        {
            slider.maxValue = max;
        }
        show();
    }

    public void setValue(int newValue, bool animate)
    {
        value = newValue;
        if (animate && animTime > 0)
        {
            // The speed covers the current gap in animTime seconds: shown 20, new value 80 and
            // animTime 1 give 60 per second.
            animSpeed = Mathf.Abs(value - shownValue) / animTime;
        }
        else
        {
            shownValue = value;
        }
        show();
    }

    void OnEnable()
    {
        show();
    }

    void Update()
    {
        if (shownValue != value)
        {
            float step = animSpeed * Time.deltaTime;
            // Snap onto the target when the remaining gap fits in one step, so the shown value
            // never overshoots.
            if (Mathf.Abs(value - shownValue) <= step)
                shownValue = value;
            else
                shownValue += Mathf.Sign(value - shownValue) * step;
            show();
        }
    }

    void show()
    {
        if (slider)
        {
            slider.value = shownValue;
        }
        if (valueText)
        {
            valueText.text = ((int)shownValue).ToString();
        }
    }
}

/*
 * Animates a Slider toward each new value while a cloned fill image, drawn behind the real fill,
 * highlights the gained or lost part in the add or subtract color. m_Value is the eased value
 * shown in the text and pushed into the slider each step. A target value places an arrow and
 * splits the range; subscribers to m_OnAboveDelegates hear when a new value crosses it. A call
 * made while an animation runs first snaps to that animation's pending value (newValueTemp) and
 * then starts over.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class AnimatedSlider : MonoBehaviour
{
    public delegate void OnAboveDelegate(bool above);

    Slider m_Slider;

    [SerializeField]
    RectTransform m_Arrow;

    [SerializeField]
    Text m_ValueText;

    [SerializeField]
    Text m_AddendumText;

    [SerializeField]
    Color m_AddColor = Color.green;

    [SerializeField]
    Color m_SubtractColor = Color.red;

    /// <summary>
    /// Called with true when a new value lands at or above TargetValue, and with false when it
    /// drops below it.
    /// </summary>
    public OnAboveDelegate m_OnAboveDelegates;
    EasingFunction.Ease m_AnimType = EasingFunction.Ease.EaseInOutSine;

    float m_TargetValue = 0.5f;

    public float MaxValue
    {
        get
        {
            return m_Slider.maxValue;
        }
        set
        {
            m_Slider.maxValue = value;
        }
    }
    public float MinValue
    {
        get
        {
            return m_Slider.minValue;
        }
        set
        {
            m_Slider.minValue = value;
        }
    }
    /// <summary>
    /// The arrow's anchors move to the target's normalized place, e.g. min 0, max 10 and target 5
    /// put both x anchors at 0.5.
    /// </summary>
    public float TargetValue
    {
        get
        {
            return m_TargetValue;
        }
        set
        {
            m_TargetValue = value;
            if (m_Arrow)
            {
                Vector2 anchorMin = m_Arrow.anchorMin;
                anchorMin.x = Mathf.InverseLerp(MinValue, MaxValue, value);
                m_Arrow.anchorMin = anchorMin;
                anchorMin = m_Arrow.anchorMax;
                anchorMin.x = Mathf.InverseLerp(MinValue, MaxValue, value);
                m_Arrow.anchorMax = anchorMin;
            }
        }
    }

    private float m_Value;
    public float Value
    {
        get
        {
            return m_Value;
        }
    }
    void updateText()
    {
        // The cast applies only to m_Value, so 7.6 with MinValue 2 shows "5"; the text counts from
        // the minimum.
        m_ValueText.text = ((int)m_Value - MinValue).ToString();
    }
    /// <summary>
    /// Makes the first valueChanged call report even when nothing is crossed.
    /// </summary>
    bool first = true;
    public void setValue(float newValue, bool showAddendum)
    {
        // An interrupted animation is completed instantly, and its addendum hidden, so the new
        // animation starts from a settled value.
        if (anim != null)
        {
            m_Slider.value = newValueTemp;
            m_Value = newValueTemp;
            updateText();
            m_AddendumText.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            StopCoroutine(anim);
        }
        newValueTemp = newValue;
        if (m_Fill != null)
        {
            Destroy(m_Fill);
        }
        bool addition = newValue > m_Value ? true : false;
        // The difference is truncated toward zero, so 3.7 shows "+3" and -2.5 shows "-2"; only
        // positive values get a plus sign.
        int difference = (int)(newValue - m_Value);
        m_AddendumText.text = (difference > 0 ? "+" : string.Empty) + difference;
        // The clone is placed as first sibling so it renders behind the real fill, starting from
        // the same anchors and position.
        m_Fill = Instantiate(m_Slider.fillRect.gameObject);
        m_Fill.transform.SetParent(m_Slider.fillRect.gameObject.transform.parent);
        m_Fill.transform.SetAsFirstSibling();
        Image fillImage = m_Fill.GetComponent<Image>();
        fillImage.color = addition ? m_AddColor : m_SubtractColor;
        RectTransform fillTransform = m_Fill.transform as RectTransform;
        fillTransform.anchorMin = m_Slider.fillRect.anchorMin;
        fillTransform.anchorMax = m_Slider.fillRect.anchorMax;
        fillTransform.position = m_Slider.fillRect.position;
        fillTransform.localScale = Vector3.one;

        float fromValue = m_Value;

        // The duration is twice the fraction of the range covered: a change of 30 on a 0–100 range
        // gives 0.6, and a full sweep gives 2.
        float duration = Mathf.Abs((fromValue - newValue) / (MaxValue - MinValue)) * 2;

        if (addition)
        {
            // On a gain the clone reaches the new value at once and blends toward the real fill's
            // color as the real fill grows into it.
            Vector2 anchorMax = fillTransform.anchorMax;
            anchorMax.x = Mathf.InverseLerp(MinValue, MaxValue, newValue);
            fillTransform.anchorMax = anchorMax;
            anim = this.animateT(duration, (t) => {
                Color color = fillImage.color;
                color = EasingFunction.EaseColor32(m_AnimType, m_AddColor, m_Slider.fillRect.GetComponent<Image>().color, t);
                fillImage.color = color;
                m_Value = EasingFunction.EaseFloat(m_AnimType, fromValue, newValue, t);
                m_Slider.value = m_Value;
                updateText();
                if (showAddendum && difference != 0)
                {
                    Color shift = m_AddendumText.color;
                    shift = EasingFunction.EaseColor32(m_AnimType, m_AddColor, Color.clear, t);
                    m_AddendumText.color = shift;
                }
            }, () =>
            {
                m_Slider.value = newValue;
                Destroy(m_Fill);
            });
        }
        else
        {
            // On a loss the clone stays at the old value and fades to clear as the real fill
            // shrinks away from it.
            Vector2 anchorMax = fillTransform.anchorMax;
            anchorMax.x = Mathf.InverseLerp(MinValue, MaxValue, fromValue);
            fillTransform.anchorMax = anchorMax;
            anim = this.animateT(duration, (t) =>
            {
                Color color = fillImage.color;
                color = EasingFunction.EaseColor32(m_AnimType, m_SubtractColor, Color.clear, t);
                fillImage.color = color;
                m_Value = EasingFunction.EaseFloat(m_AnimType, fromValue, newValue, t);
                updateText();
                m_Slider.value = m_Value;
                if (showAddendum && difference != 0)
                {
                    m_AddendumText.color = color;
                }
            }, () =>
            {
                Destroy(m_Fill);
            });
        }
        // This runs right away with the final value, not after the animation, comparing it against
        // the slider's value at call time.
        valueChanged(newValue);
    }
    Coroutine anim;
    float newValueTemp;
    GameObject m_Fill;

    /// <summary>
    /// Fires only on a crossing: with target 0.5, a slider at 0.3 and a new value of 0.7 it reports
    /// true. Mathf.Sign returns 1 for zero, so a value exactly on the target counts as above.
    /// </summary>
    void valueChanged(float value)
    {
        var sign1 = Mathf.Sign(m_Slider.value - TargetValue);
        var sign2 = Mathf.Sign(value - TargetValue);
        var above = false;
        var invoke = false;
        if (sign1 < 0f && sign2 > 0f)
        {
            above = true;
            invoke = true;
        }
        else if (sign1 > 0f && sign2 < 0f)
        {
            above = false;
            invoke = true;
        }
        if (first)
        {
            first = false;
            invoke = true;
            above = sign2 > 0;
        }

        if (m_OnAboveDelegates != null && invoke)
        {
            m_OnAboveDelegates(above);
        }
    }

    void Awake()
    {
        m_Slider = GetComponent<Slider>();
    }

    /// <summary>
    /// Zero is ignored. Otherwise it finishes any running animation, drops the clone fill, and
    /// shows the signed number in a fixed color with no fade.
    /// </summary>
    public void showAddendum(int value)
    {
        if (value == 0)
        {
            return;
        }
        if (anim != null)
        {
            StopCoroutine(anim);
            m_Slider.value = newValueTemp;
            m_Value = newValueTemp;
            updateText();
            Destroy(m_Fill);
        }
        m_AddendumText.text = (value > 0 ? "+" : string.Empty) + value;
        if (value > 0)
        {
            m_AddendumText.color = m_AddColor;
        }
        else
        {
            m_AddendumText.color = m_SubtractColor;
        }
    }
}

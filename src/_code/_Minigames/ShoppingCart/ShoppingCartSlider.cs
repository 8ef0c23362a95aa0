/*
 * Draws a horizontal value bar, such as money left, from several anchored fill rectangles. Values
 * map to anchor x through minValue..maxValue, so those bounds must be set first. setValueInstant
 * shows only a white fill at the value; setValueShowDifference marks the change, green between old
 * and new on a gain or red on a loss, shows a signed difference text, and lets Update fade the
 * white fill in or the red fill and the text out over m_fadeOutTime seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShoppingCartSlider : MonoBehaviour
{
    public RectTransform m_fillRectRed;
    public RectTransform m_fillRectGreen;
    public RectTransform m_fillRectWhite1;
    public RectTransform m_fillRectWhite2;
    public RectTransform m_targetHandle;
    public Text m_addendumText;
    public Text m_valueText;
    protected float m_Value;
    [Range(0, 10)]
    public float m_fadeOutTime = 2;
    Image m_fadeInImage = null;
    Image m_fadeOutImage = null;
    public Color _positiveColor = Color.green;
    public Color _negativeColor = Color.red;
    public float value
    {
        get { return this.m_Value; }
        set { this.setValueInstant(value); }
    }
    public float maxValue { get; set; }
    public float minValue { get; set; }

    /// <summary>
    /// A positive rate fades in and a negative one fades out; images not currently fading are null
    /// and skipped.
    /// </summary>
    void Update()
    {
        setAlphaDelta(m_fadeInImage, m_fadeOutTime);
        setAlphaDelta(m_fadeOutImage,-m_fadeOutTime);
        setAlphaDelta(m_addendumText,-m_fadeOutTime);
    }
    /// <summary>
    /// addendumPerSec is the seconds for a full 0-to-1 change and its sign the direction: with 2
    /// and a 0.02 s frame, alpha rises by 0.01. With a positive frame time, a tiny rate like ±1e-9
    /// jumps alpha straight to 0 or 1 through the clamp; a zero rate is skipped.
    /// </summary>
    void setAlphaDelta(Graphic image, float addendumPerSec)
    {
        if(image == null || addendumPerSec == 0)
        {
            return;
        }

        Color currColor = image.color;
        currColor.a = Mathf.Clamp01(currColor.a + GameEngine.DT / addendumPerSec);
        image.color = currColor;
    }
    /// <summary>
    /// The handle's min and max anchors collapse to one x, marking a point, and the white fill's
    /// right edge moves there too.
    /// </summary>
    public void setTargetValue(float newValue)
    {
        setAnchor(m_targetHandle, newValue, true, true);
        setAnchor(m_fillRectWhite2, newValue,false,true);
    }
    public void setValueInstant(float newValue)
    {
        m_Value = newValue;
        m_fadeInImage = null;
        m_fadeOutImage = null;
        if (m_fillRectGreen)
            m_fillRectGreen.gameObject.SetActive(false);
        if (m_fillRectRed)
            m_fillRectRed.gameObject.SetActive(false);
        if (m_fillRectWhite1)
            m_fillRectWhite1.gameObject.SetActive(false);
        if (m_fillRectWhite2)
            m_fillRectWhite2.gameObject.SetActive(true);
        setAnchor(m_fillRectWhite2, newValue,false, true);
    }
    public void setValueShowDifference(float newValue, bool showAddendum = true)
    {
        float oldValue = value;
        m_Value = newValue;

        if (m_valueText)
        {
            // Shows the value relative to minValue, e.g. 150 with minValue 50 shows 100.
            m_valueText.text = (newValue - minValue).ToString();
        }

        // An unchanged value counts as a gain and shows +0.
        bool moneyIncreased = newValue >= oldValue;
        if (moneyIncreased)
        {
            setAnchor(m_fillRectGreen, newValue,false, true);
            setAnchor(m_fillRectWhite1, oldValue,false, true);
            setAnchor(m_fillRectWhite2, newValue,false, true);
            m_fadeInImage = m_fillRectWhite2 == null ? null : m_fillRectWhite2.GetComponent<Image>();
            m_fadeOutImage = null;
            // Starts the white fill transparent so Update fades it in.
            setAlphaDelta(m_fadeInImage, -1e-9f);
            if (showAddendum)
            {
                if (m_addendumText)
                {
                    m_addendumText.text = string.Format("+{0}",newValue - oldValue);
                    m_addendumText.color = _positiveColor;
                }
                setAlphaDelta(m_addendumText, 1e-9f);
            }
        }
        else
        {
            setAnchor(m_fillRectRed, oldValue,false, true);
            setAnchor(m_fillRectWhite2, newValue,false, true);
            m_fadeInImage = null;
            m_fadeOutImage = m_fillRectRed == null ? null : m_fillRectRed.GetComponent<Image>();
            // Makes the red fill opaque at once; Update then fades it out.
            setAlphaDelta(m_fadeOutImage, 1e-9f);
            if (showAddendum)
            {
                if(m_addendumText)
                {
                    m_addendumText.text = string.Format("{0}", newValue - oldValue);
                    m_addendumText.color = _negativeColor;
                }
                setAlphaDelta(m_addendumText, 1e-9f);
            }
        }
        if (m_fillRectGreen)
            m_fillRectGreen.gameObject.SetActive(moneyIncreased);
        if (m_fillRectRed)
            m_fillRectRed.gameObject.SetActive(!moneyIncreased);
        if (m_fillRectWhite1)
            m_fillRectWhite1.gameObject.SetActive(moneyIncreased);
        if (m_fillRectWhite2)
            m_fillRectWhite2.gameObject.SetActive(true);
    }
    /// <summary>
    /// InverseLerp clamps, so values outside the range pin to an edge: min 0, max 200 and value 50
    /// give x 0.25, and equal bounds give 0.
    /// </summary>
    virtual protected void setAnchor(RectTransform rectTransform, float value, bool setMin, bool setMax)
    {
        if (rectTransform == null)
        {
            return;
        }
        if (setMin)
        {
            Vector2 anchorMin = rectTransform.anchorMin;
            anchorMin.x = Mathf.InverseLerp(minValue, maxValue, value);
            rectTransform.anchorMin = anchorMin;
        }
        if (setMax)
        {
            Vector2 anchorMax = rectTransform.anchorMax;
            anchorMax.x = Mathf.InverseLerp(minValue, maxValue, value);
            rectTransform.anchorMax = anchorMax;
        }
        return;
    }
}

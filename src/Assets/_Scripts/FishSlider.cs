/*
 * Extends ShoppingCartSlider so each of its four fill rects can be drawn by a matching Filled-type
 * Image whose fillAmount tracks the value.
 */
using UnityEngine;
using UnityEngine.UI;

public class FishSlider : ShoppingCartSlider
{
	[UnityEngine.Header("Use these filled mode images instead")]
	public Image m_filledRed;
	public Image m_filledGreen;
	public Image m_filledWhite1;
	public Image m_filledWhite2;
	protected override void setAnchor(RectTransform rectTransform, float value, bool setMin, bool setMax)
	{
		if (rectTransform == null)
			return;
		Image img = null;
		if (rectTransform == m_fillRectRed)
			img = m_filledRed;
		else if (rectTransform == m_fillRectGreen)
			img = m_filledGreen;
		else if (rectTransform == m_fillRectWhite1)
			img = m_filledWhite1;
		else if (rectTransform == m_fillRectWhite2)
			img = m_filledWhite2;
	
		if (img != null && img.type == Image.Type.Filled)
		{
			// InverseLerp gives a clamped 0–1 fraction: with min 0, max 200 and value 50, it is
			// 0.25.
			img.fillAmount = Mathf.InverseLerp(minValue, maxValue, value);
		}
		else
		{
			// Used when no matching image is assigned or its type is not Filled.
			base.setAnchor(rectTransform, value, setMin, setMax);
		}
	}
}

/*
 * Fills one purchase row from an IapProductWithCharity: title, description, price, superpower
 * count, and an icon loaded from Resources under Textures/Coinpacks by m_iconName. The background
 * is tinted by charity id. When freeIap is on, the price reads "FREE" and the button reads "get".
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseElement : MonoBehaviour
{
    public Image m_PurchaseImage;
    public Text m_Title;
    public Text m_Description;
    public Text m_PriceText;
    public Text m_SuperpowerCountText;
    public Button m_BuyButton;

    public void init(IapProductWithCharity product, Color[] colorsByCharity)
    {
        m_PriceText.text = product.m_priceString;
        m_Title.text = product.m_title;
        m_Description.text = product.m_description;
        if (!GameEngine.instance.freeIap)
        {
            m_PriceText.text = product.m_priceString;
        }
        else
        {
            m_PriceText.text = "FREE";
            m_BuyButton.GetComponentInChildren<Text>().text = "get";
        }
        m_SuperpowerCountText.text = product.SuperPowerReard.ToString();

        m_PurchaseImage.sprite = Resources.Load<Sprite>("Textures/Coinpacks/" + product.m_iconName);
        // A charity id at or beyond the color array's length leaves the background color as it is.
        if (product.m_charityId < colorsByCharity.Length)
        {
            GetComponent<Image>().color = colorsByCharity[product.m_charityId];
        }
    }
}

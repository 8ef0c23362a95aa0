/*
 * Dialog that sells lives for superpower. OnEnable shows the life count and both prices and
 * attaches the button listeners, which OnDisable removes again. Both purchase buttons go through
 * buy: when SpendSuperpower succeeds the gain runs and the dialog closes; otherwise it closes and
 * hands die a callback that creates the superpower purchase prefab. The object is destroyed once
 * the disappear animation finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class BuyLifeDialog : AbstractDialog
{
    public Text m_LifeText;
    public Button m_BuyOneButton;
    public Text m_BuyOnePriceText;
    public Button m_RefillButton;
    public Text m_RefillPriceText;
    public Button m_CloseButton;

    void OnEnable()
    {
        base.OnEnable();

        int life = LifeSystem.instance.Life;
        int max = LifeSystem.instance.max_life_count;

        if (m_LifeText)
            m_LifeText.text = life + "/" + max;
        m_BuyOnePriceText.text = GameEngine.instance.one_life_price.ToString() + "X";
        m_RefillPriceText.text = GameEngine.instance.full_life_refill_price.ToString() + "X";

        // Purchases are offered only below the maximum: at 5/5 both buttons are disabled, at 4/5
        // both are enabled.
        m_BuyOneButton.interactable = life < max;
        m_RefillButton.interactable = life < max;

        m_BuyOneButton.onClick.AddListener(onBuyOneClicked);
        m_RefillButton.onClick.AddListener(onRefillClicked);
        m_CloseButton.onClick.AddListener(onCloseClicked);
    }

    void OnDisable()
    {
        m_BuyOneButton.onClick.RemoveListener(onBuyOneClicked);
        m_RefillButton.onClick.RemoveListener(onRefillClicked);
        m_CloseButton.onClick.RemoveListener(onCloseClicked);
        base.OnDisable();
    }

    public void onBuyOneClicked()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        buy(GameEngine.instance.one_life_price, () => LifeSystem.instance.add_life());
    }

    public void onRefillClicked()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        buy(GameEngine.instance.full_life_refill_price, () => LifeSystem.instance.refill());
    }

    public void onCloseClicked()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        die();
    }

    void buy(int price, System.Action gain)
    {
        if (ResourceManager.instance.SpendSuperpower(price))
        {
            // The gain runs only after the price has been spent.
            gain();
            die();
        }
        else
        {
            die(() =>
            {
                Instantiate(GameEngine.instance.superpowerBuyPrefab);
            });
        }
    }

    protected override void appearAnimationDone()
    {
    }

    protected override void disappearAnimationDone()
    {
        Destroy(gameObject);
    }
}

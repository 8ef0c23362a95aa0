/*
 * A message window whose text is set by init; it destroys itself once its disappear animation has
 * finished.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseGainedWindow : AbstractDialog
{
    [SerializeField]
    private Text m_Description;

    public void init(string text)
    {
        m_Description.text = text;
    }

    protected override void appearAnimationDone()
    {
    }

    protected override void disappearAnimationDone()
    {
        Destroy(gameObject);
    }
}

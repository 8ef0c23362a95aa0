/*
 * Shows a message with an OK button; pressing OK passes allowPermissions to die. The object is
 * destroyed when the disappear animation completes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PermissionsDialog : AbstractDialog
{
    [SerializeField] private Text m_Text;
    [SerializeField] private Button m_OkButton;

    public void init(string text, Action allowPermissions)
    {
        m_Text.text = text;
        m_OkButton.onClick.AddListener(() =>
        {
            die(() =>
            {
                allowPermissions();
            });
        });
    }

    protected override void disappearAnimationDone()
    {
        Destroy(gameObject);
    }

    protected override void appearAnimationDone()
    {

    }
}

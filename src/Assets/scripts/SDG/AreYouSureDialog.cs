/*
 * Yes/no dialog that labels its two buttons and, through either init overload, wires each button
 * to call die with a callback that reports true or false to the caller. Its disappear animation
 * ends by destroying the dialog. Each init call adds another listener pair, and earlier listeners
 * stay attached.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DarkTonic.MasterAudio;
using System;

public class AreYouSureDialog : AbstractDialog
{
    public Text m_Description;
    public Button m_YesButton;
    public Button m_NoButton;

    protected override void appearAnimationDone()
    {
    }
    protected override void disappearAnimationDone()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Hides the description; this overload's buttons also play the click sound before closing.
    /// </summary>
    public void init(string yesStr, string noStr, Action<bool> onResult)
    {
        m_Description.gameObject.SetActive(false);
        m_YesButton.gameObject.GetComponentInChildren<Text>().text = yesStr;
        m_NoButton.gameObject.GetComponentInChildren<Text>().text = noStr;
        m_YesButton.onClick.AddListener(() => {
            MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
            die(() =>
            {
                onResult(true);
            });
        });
        m_NoButton.onClick.AddListener(() => {
            MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
            die(() =>
            {
                onResult(false);
            });
        });
    }

    /// <summary>
    /// Shows the description text; unlike the shorter overload, these buttons play no click sound.
    /// </summary>
    public void init(string description, string yesStr, string noStr, Action<bool> onResult)
    {
        m_Description.gameObject.SetActive(true);
        m_Description.text = description;
        m_YesButton.gameObject.GetComponentInChildren<Text>().text = yesStr;
        m_NoButton.gameObject.GetComponentInChildren<Text>().text = noStr;
        m_YesButton.onClick.AddListener(() => {
            die(() =>
            {
                onResult(true);
            });
        });
        m_NoButton.onClick.AddListener(() =>
        {
            die(() =>
            {
                onResult(false);
            });
        });
    }
}

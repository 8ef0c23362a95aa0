/*
 * Invite prompt. Invite closes the dialog and passes die a callback that sends a Facebook invite
 * with GameEngine's inviteData. Later plays the click sound and closes. After the disappear
 * animation, onFinishDelegates runs once and the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

using DarkTonic.MasterAudio;

public class RecruiterWindow : AbstractDialog
{
    [SerializeField]
    private Button m_InviteButton;

    [SerializeField]
    private Button m_LaterButton;

    public delegate void OnFinishDelegate();
    public OnFinishDelegate onFinishDelegates = null;

    protected void Awake()
    {
        base.Awake();

        m_InviteButton.onClick.AddListener(() =>
        {
            die(() =>
            {
                FacebookManager.instance.invite(GameEngine.instance.inviteData);
            });
        });
        m_LaterButton.onClick.AddListener(onCloseButton);

    }

    public void onCloseButton()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        die();
    }

    protected override void disappearAnimationDone()
    {
        // The finish callbacks run before Destroy here, the reverse of the order used in
        // PurchaseDialog.
        if (onFinishDelegates != null)
        {
            onFinishDelegates();
            onFinishDelegates = null;
        }
        Destroy(gameObject);
    }

    protected override void appearAnimationDone()
    {
    }
}

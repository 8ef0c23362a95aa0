/*
 * Two-step rating prompt. The first view asks Yes/No with the middle button hidden; the answer is
 * tracked and the dialog disappears. disappearAnimationDone then rebuilds the same object as a
 * second view and shows it again with born instead of destroying it. Liking leads to a Rate
 * button, disliking to E-mail and Survey buttons. Each of these closes the dialog and queues a
 * finish callback that opens a page and sets the GameRated pref to 1. The callbacks run when the
 * second view disappears and the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

using DarkTonic.MasterAudio;

public class RateUsDialog : AbstractDialog
{

    [SerializeField]
    private Text m_Title;
    [SerializeField]
    private Text m_Description;
    [SerializeField]
    private Button m_Button1;
    [SerializeField]
    private Button m_Button2;
    [SerializeField]
    private Button m_Button3;

    /// <summary>
    /// m_ChangeView marks that the next disappearance should switch to the second view rather than
    /// close; m_Like chooses which second view.
    /// </summary>
    private bool m_ChangeView = false;
    private bool m_Like = false;

    public delegate void OnFinishDelegate();
    public OnFinishDelegate onFinishDelegates = null;

    private string m_StoreLink;
    // Use this for initialization
    protected void Awake()
    {
        base.Awake();
        m_StoreLink = "https://play.google.com/store/apps/details?id=com.example.worldrescue";

        m_Button2.gameObject.SetActive(false);
        m_Button3.gameObject.GetComponentInChildren<Text>().text = "No";
        m_Button3.onClick.AddListener(dislikeTheGame);
        m_Button1.gameObject.GetComponentInChildren<Text>().text = "Yes";
        m_Button1.onClick.AddListener(likeTheGame);
    }

    void likeTheGame()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        
        TrackingController.instance.like_the_game();
        m_ChangeView = true;
        m_Like = true;
        die();
    }

    void dislikeTheGame()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
       
        TrackingController.instance.dislike_the_game();
        m_ChangeView = true;
        m_Like = false;
        die();
    }

    void onCloseButton()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
       
        die();
    }

    protected override void disappearAnimationDone()
    {
        if (m_ChangeView)
        {
            m_Button3.gameObject.GetComponentInChildren<Text>().text = "Later";
            // Listeners are cleared before new ones are added; otherwise the first-view handlers
            // would still fire on these buttons.
            m_Button3.onClick.RemoveAllListeners();
            m_Button3.onClick.AddListener(onCloseButton);

            m_Button1.onClick.RemoveAllListeners();
            if (m_Like)
            {
                m_Description.text = "Rate us five stars!";
                m_Button1.gameObject.GetComponentInChildren<Text>().text = "Rate";
                m_Button1.onClick.AddListener(() =>
                {
                    // The callback is added after die has been called. onFinishDelegates is read
                    // only in disappearAnimationDone, which invokes it.
                    onCloseButton();
                    onFinishDelegates += () =>
                    {
                        Application.OpenURL(m_StoreLink);
                        PlayerPrefs.SetInt("GameRated", 1);
                    };
                });
               
            }
            else
            {
                m_Description.text = "Send us your comments!";
                m_Button1.gameObject.GetComponentInChildren<Text>().text = "E-mail";
                m_Button1.onClick.AddListener(() =>
                {
                    onCloseButton();
                    onFinishDelegates += () =>
                    {
                        SettingsDialog.onContactUsClicked();
                        PlayerPrefs.SetInt("GameRated", 1);
                    };
                });

                // The middle button, hidden in Awake, is shown only on the dislike path.
                m_Button2.gameObject.SetActive(true);
                m_Button2.gameObject.GetComponentInChildren<Text>().text = "Survey";
                m_Button2.onClick.AddListener(() =>
                {
                    onCloseButton();
                    onFinishDelegates += () =>
                    {
                        Application.OpenURL("https://survey.example/feedback");
                        PlayerPrefs.SetInt("GameRated", 1);
                    };
                });
            }
            // m_ChangeView is cleared so the next disappearance takes the destroy branch. "Later"
            // only closes the dialog and leaves GameRated unset.
            born();

            m_ChangeView = false;
        }
        else {
            // Unity's Destroy is deferred to the end of the frame, so the queued callbacks still
            // run; they are then cleared so they fire only once.
            Destroy(gameObject);
            if (onFinishDelegates != null)
            {
                onFinishDelegates();
                onFinishDelegates = null;
            }
        }
    }

    protected override void appearAnimationDone()
    {
    }

}

/*
 * Settings panel with music and sound sliders stored through MasterAudio's
 * PersistentAudioSettings. It also offers Facebook login/logout and invite, credits, contact, a
 * progress reset behind a confirmation dialog, and rate-us. Listeners are attached in OnEnable,
 * and those on the sliders and main buttons are removed in OnDisable. The cheat toggle mirrors
 * GameEngine.cheatEnabled and shows or hides the three cheat buttons and the fast-forward control.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class SettingsDialog : AbstractDialog
{
    public Slider m_MusicVolume;
    public Slider m_SoundVolume;
    public Button m_FacebookLogin;
    public Button m_FacebookInvite;
    public Button m_Credits;
    public Button m_ContactUs;
    public Button m_ResetProgress;
    public Button m_CloseButton;
    public Button m_RateUsButton;

    public GameObject m_AreYouSureDialog;

    public Text m_VersionText;

    public Button m_LifeCheat;
    public Button m_ResourcesCheat;
    public Button m_SuperPowerCheat;
    public Toggle m_CheatEnabled;
    public GameObject m_CreditsWindowPrefab;

    void Awake()
    {
        base.Awake();

        // If cheats are off when the dialog wakes, the toggle itself is hidden, so cheats can be
        // switched only when they were already enabled at that point.
        if (GameEngine.instance.cheatEnabled == false)
        {
            m_CheatEnabled.gameObject.SetActive(false);
        }
    }

    public void onCheatEnabled()
    {
        if (GameEngine.instance != null)
        {
            GameEngine.instance.cheatEnabled = m_CheatEnabled.isOn;

            m_LifeCheat.gameObject.SetActive(GameEngine.instance.cheatEnabled);
            m_ResourcesCheat.gameObject.SetActive(GameEngine.instance.cheatEnabled);
            m_SuperPowerCheat.gameObject.SetActive(GameEngine.instance.cheatEnabled);

            GameEngine.instance.FastForwardCheat.SetActive(GameEngine.instance.cheatEnabled);
        }
    }

    void OnEnable()
    {
        base.OnEnable();
        // Assigning isOn is followed by an explicit onCheatEnabled call so the cheat buttons'
        // visibility matches the stored flag.
        m_CheatEnabled.isOn = GameEngine.instance.cheatEnabled;
        onCheatEnabled();

        // A volume that has no stored value defaults to full (1). The values are set before the
        // listeners are attached, so these assignments aren't written back through them.
        m_MusicVolume.value = DarkTonic.MasterAudio.PersistentAudioSettings.MusicVolume ?? 1f;
        m_SoundVolume.value = DarkTonic.MasterAudio.PersistentAudioSettings.MixerVolume ?? 1f;
        m_MusicVolume.onValueChanged.AddListener(onMusicVolumeChanged);
        m_SoundVolume.onValueChanged.AddListener(onSoundVolumeChanged);
        m_FacebookLogin.onClick.AddListener(onFacebookLoginClicked);
        m_FacebookInvite.onClick.AddListener(onFacebookInviteClicked);
        m_Credits.onClick.AddListener(onCreditsClicked);
        m_ContactUs.onClick.AddListener(onContactUsClicked);
        m_ResetProgress.onClick.AddListener(onResetProgressClicked);
        m_CloseButton.onClick.AddListener(onCloseButton);
        m_RateUsButton.onClick.AddListener(onRateUsButton);

        // The login button label reflects the current session: "Logout" when logged in, "Login"
        // otherwise.
        updateLoginText(Facebook.Unity.FB.IsLoggedIn);
        m_VersionText.text = "v" + UnityEngine.Application.version;

        m_LifeCheat.onClick.AddListener(() =>
        {
            LifeSystem.instance.refill();
        });

        m_ResourcesCheat.onClick.AddListener(() =>
        {
            LoadSave.unlock_all_level();
        });

        m_SuperPowerCheat.onClick.AddListener(() =>
        {
            ResourceManager.instance.onsuperpowerbuttonclicked();

        });
    }
    void OnDisable()
    {
        m_MusicVolume.onValueChanged.RemoveAllListeners();
        m_SoundVolume.onValueChanged.RemoveAllListeners();
        m_FacebookLogin.onClick.RemoveAllListeners();
        m_FacebookInvite.onClick.RemoveAllListeners();
        m_Credits.onClick.RemoveAllListeners();
        m_ContactUs.onClick.RemoveAllListeners();
        m_ResetProgress.onClick.RemoveAllListeners();
        m_CloseButton.onClick.RemoveAllListeners();
        m_RateUsButton.onClick.RemoveAllListeners();
        base.OnDisable();
    }

    void onMusicVolumeChanged(float value)
    {
        PersistentAudioSettings.MusicVolume = value;
    }

    void onSoundVolumeChanged(float value)
    {
        PersistentAudioSettings.MixerVolume = value;
    }

    public void onSoundVolumeEndDrag()
    {
        MasterAudio.PlaySoundAndForget("Resource/Ongoing/Common");
    }

    void onFacebookLoginClicked()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");

        // Login runs only when not logged in and the SDK is initialized; if it is not initialized,
        // the click does nothing. The loader appears first, login starts after it has appeared,
        // and the loader closes whatever the result.
        if (Facebook.Unity.FB.IsLoggedIn == false)
        {
            if (Facebook.Unity.FB.IsInitialized == true)
            {
                GameObject loadingWindow = Instantiate(GameEngine.instance.loadingWindowPrefab);
                loadingWindow.GetComponent<LoadingWindow>().m_OnappearDelegates += () =>
                {
                    FacebookManager.instance.logIn((success) =>
                    {
                        updateLoginText(success);

                        if (success)
                        {
                            TrackingController.instance.logged_in_facebook();
                        }

                        loadingWindow.GetComponent<AbstractDialog>().die();
                    });
                };
            }
        }
        else
        {
            // Logging out is immediate, so the label is updated directly to "Login".
            FacebookManager.instance.logOut();
            updateLoginText(false);
        }
    }

    void updateLoginText(bool loggedIn)
    {
        m_FacebookLogin.GetComponentInChildren<Text>().text = (loggedIn) ? "Logout" : "Login";
    }

    void onFacebookInviteClicked()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        FacebookManager.instance.invite(GameEngine.instance.inviteData);
    }

    void onCreditsClicked()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        Instantiate(m_CreditsWindowPrefab);
    }

    /// <summary>
    /// Static so RateUsDialog can call it without a SettingsDialog instance.
    /// </summary>
    static public void onContactUsClicked()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        Application.OpenURL("http://support.example/contact-support/");
    }

    void onResetProgressClicked()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        GameObject go = Instantiate(m_AreYouSureDialog);
        // On "Yes", all PlayerPrefs keys are deleted and the world_map_test scene is reloaded; on
        // "No", nothing changes.
        go.GetComponent<AreYouSureDialog>().init("Yes", "No", result =>
        {
            if (result)
            {
                PlayerPrefs.DeleteAll();
                UnityEngine.SceneManagement.SceneManager.LoadScene("world_map_test");
            }
        });

    }

    void onCloseButton()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        die();
    }

    void onRateUsButton()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");

        // rateUs runs through the die callback, after this dialog starts closing.
        die(() =>
        {
            GameEngine.instance.rateUs();
        });
    }

    protected override void appearAnimationDone()
    {
    }

    protected override void disappearAnimationDone()
    {
        Destroy(gameObject);
    }
}

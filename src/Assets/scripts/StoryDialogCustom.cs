using I2.Loc;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Singleton dialog that shows story lines one by one, advancing on each close click. It destroys
/// itself after the last line.
/// </summary>
public class StoryDialogCustom : MonoBehaviour {
    //===============

    /// <summary>
    /// If called for sure, it will instantiate a new StoryDialogCustom object, or return the currently existing one.
    /// Do not use in OnDestroy, might cause a recursive prefab instantiation bug.
    /// </summary>
    /// <returns></returns>
    private static StoryDialogCustom getInstanceForSure()
    {
        // instance is set in Awake, which runs during Instantiate, so it is filled in by the time
        // this returns.
        if (instance == null)
        {
            GameObject prefab = Resources.Load<GameObject>(_dialogPrefabName);
            Instantiate(prefab);            
        }
        return instance;
    }

    //===============

    const string _dialogPrefabName = "Prefabs/GUI/StoryDialogCustom";

    // Delegates

    public delegate void StoryFinishedDelegate(string finishedTerm);

    public StoryFinishedDelegate OnStoryFinished;

    public delegate string StoryElementFormatDelegate(string currentTerm, string stringToFormat);

    public static StoryElementFormatDelegate OnStoryElementFormat;

    public static StoryDialogCustom instance = null;

    //the bubbles (holding the text)
    public GameObject leftBubble;
    public GameObject rightBubble;

    //this is waaaay more comfortable than the visibility thing
    static GameObject leftCharacterHolderToHide;
    static GameObject rightCharacterHolderToHide;

    public bool leftShouldDisappear;
    public bool rightShouldDisappear;

    public SlowTyper leftText;
    public SlowTyper rightText;

    string _initialTerm;
    int _termCounter;
    List<string> _terms = new List<string>();


    /// <summary>
    /// Starts a new story with a manual list of story terms. You must specify the proper strings of the term yourself to avoid errors.
    /// </summary>
    /// <param name="manualStoryTerms"></param>
    public static void startStoryWithManualTerms(List<string> manualStoryTerms)
    {
        // A null or empty list closes any open dialog instead of showing one.
        if(manualStoryTerms == null || manualStoryTerms.Count == 0)
        {
            if (instance != null) Destroy(instance.gameObject);
            return;
        }
        getInstanceForSure();
        instance._terms = manualStoryTerms;
        // Starts at -1 so the first showNextStoryElement shows element 0.
        instance._termCounter = -1;
        instance.showNextStoryElement();
    }

    public static void showSingleStory(string actorName, bool onRight, string spokenText)
    {
        if(string.IsNullOrEmpty(spokenText))
        {
            return;
        }
        getInstanceForSure();
        // The raw text goes through say as a term. GetTranslationOrTerm returns it unchanged when
        // no such term exists.
        instance.say (spokenText, onRight);
    }

    public static void startStory(string storyTerm)
    {
        if (string.IsNullOrEmpty(storyTerm))
        {
            if (instance != null) Destroy(instance.gameObject);
            return;
        }
        getInstanceForSure();
        instance.startStoryWithTerm(storyTerm);
    }

    public static List<string> prepareStoryTerms(string storyTerm)
    {
        // The stored term is what OnStoryFinished reports.
        if (instance)
        {
            instance._initialTerm = storyTerm;
        }

        List<string> terms = LocalizationManager.GetTermsList();

        // find all terms that start with the given term slug
        string termToCheck = storyTerm + "/";
        terms = terms.FindAll((string x) => x.StartsWith(termToCheck));
        // Text sort, so "x/10r_a" comes before "x/2l_b". Step numbers need equal width to keep
        // their order.
        terms.Sort();

        if(terms.Count == 0)
        {
            Debug.LogWarningFormat("StoryDialog: term '{0}' did not match any existing terms!", storyTerm);
        }
        return terms;
    }

    public static void setLeftCharacterHolderToHide(GameObject go)
    {
        getInstanceForSure();
        leftCharacterHolderToHide = go;        
    }

    public static void setRightCharacterHolderToHide(GameObject go)
    {
        getInstanceForSure();
        rightCharacterHolderToHide = go;
    }

    private void startStoryWithTerm(string storyTerm)
    {
        _terms = prepareStoryTerms(storyTerm);
        _termCounter = -1;
        showNextStoryElement();
    }

    private void showNextStoryElement()
    {
        _termCounter++;

        // are we done yet?
        if(_termCounter < _terms.Count)
        {
            showStoryWithTerm(_terms[_termCounter]);
        }
        else
        {
            // close the dialog
            MasterAudio.PlaySoundAndForget("Story Dialog/Close");
            // Closing hides both character holders, then destroys the dialog.
            if (leftCharacterHolderToHide)
            {
                leftCharacterHolderToHide.SetActive(false);
            }
            if (rightCharacterHolderToHide)
            {
                rightCharacterHolderToHide.SetActive(false);
            }
            Destroy(gameObject);
        }
    }

    private void showStoryWithTerm(string elementTerm)
    {
        // we expect the element term to have an additional "r" or "l" at the end, which tells us on which part of the screen is the character we want to show
        Regex r = new Regex(@".*/\d+([lrLR])_(.*)");

        Match m = r.Match(elementTerm);
        if (m.Groups.Count != 3)
        {
            Debug.LogErrorFormat("Story localization key {0} is in invalid format!", elementTerm);
            return;
        }

        bool showOnRight = m.Groups[1].Value.ToLower() == "r";
        say(elementTerm, showOnRight);
    }

    /// <summary>
    /// Says a single line in the dialog box.
    /// </summary>
    /// <param name="spokenTerm"></param>
    /// <param name="onRight"></param>
    private void say(string spokenTerm, bool onRight)
    {
        rightBubble.SetActive(onRight);
        leftBubble.SetActive(!onRight);

        if (onRight)
        {
            if (rightCharacterHolderToHide)
            {
                rightCharacterHolderToHide.SetActive(true);
            }
        }
        else
        {
            if (leftCharacterHolderToHide)
            {
                leftCharacterHolderToHide.SetActive(true);
            }
        }

        string translatedText = LocalizationManager.GetTranslationOrTerm(spokenTerm);

        // process translated text if needed
        if(OnStoryElementFormat != null)
        {
            // The format hook may rewrite the text. OnDestroy clears it, so it only applies to the
            // current dialog.
            translatedText = OnStoryElementFormat(spokenTerm, translatedText);
        }

        if (onRight)
        {
            MasterAudio.PlaySoundAndForget("Story Dialog/Show right");
            rightText.setText(translatedText, true);
        }
        else
        {
            MasterAudio.PlaySoundAndForget("Story Dialog/Show left");
            leftText.setText(translatedText, true);
        }
    }

    public void onCloseButtonClicked()
    {
        showNextStoryElement();
    }
    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Runs on every destroy, including a close caused by an empty term, so listeners always hear
    /// about the end.
    /// </summary>
    void OnDestroy()
    {
        // ensure a call of the story finished delegate
        if (OnStoryFinished != null)
        {
            OnStoryFinished(_initialTerm);
        }
        OnStoryElementFormat = null;
        // Cleared so the next getInstanceForSure builds a new dialog.
        instance = null;
    }
}

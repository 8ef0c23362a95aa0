/*
 * Pause dialog. The game pauses once the appear animation ends. Every button and Escape unpause
 * and close the dialog, and settings and abort pass their follow-up action to die. The object is
 * destroyed when the disappear animation ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class MinigamePauseDialog : AbstractDialog
{
    public Button resume_button;
    public Minigame mg;
    public CanvasGroup cg;
    public GameObject settingsDialogPrefab;

    public void on_resume_click()
    {
        GameEngine.SetPaused(false);
        die();
    }
    public void on_help_click()
    {
        GameEngine.SetPaused(false);
        die();
    }
    public void on_settings_click()
    {
        GameEngine.SetPaused(false);
        // The settings dialog is created through the callback passed to die rather than
        // immediately.
        die(()=>
        {
            GameObject.Instantiate(settingsDialogPrefab);
        });
    }
    bool help_clicked = false;
	void Update () {
        if (help_clicked)
            GameObject.Destroy(gameObject);
	    else if(Input.GetKeyDown(KeyCode.Escape))
        {
            GameEngine.SetPaused(false);
            die();
        }
    }
    public void on_abort_click()
    {
        GameEngine.SetPaused(false);
        die(() =>
        {
            if (mg)
                mg.AbortGame();
        });
    }
    protected override void disappearAnimationDone()
    {
        GameObject.Destroy(gameObject);
    }
    protected override void appearAnimationDone()
    {
            GameEngine.SetPaused(true);
    }
}

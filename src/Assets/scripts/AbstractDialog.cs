/*
 * Runs the shared appear and disappear animations for dialog windows, and subclasses react when
 * each one ends. Awake finds a descendant named "Window" and records its starting scale and
 * position, which both animations use as their resting state. Each enable registers the dialog
 * with GameEngine and replays the appear animation. Each disable unregisters it. die() switches
 * off the buttons that are currently enabled before the window shrinks away, and the next born()
 * switches those same buttons back on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using System;

public abstract class AbstractDialog : MonoBehaviour
{
    [SerializeField]
    [Header("Dialog Animations")]
    private float m_AppearTime = 0.5f;
    protected Transform m_Window;
    private Vector3 m_InitialScale;
    private Vector3 m_InitialPos;

    [SerializeField]
    private Image m_BackgroundToFade;

    bool added = false;

    protected abstract void appearAnimationDone();
    protected abstract void disappearAnimationDone();

    /// <summary>
    /// At t = 0 the window has zero scale and sits 1000 units to the right of its recorded
    /// position. At t = 1 it is back at its recorded scale and position. The optional background
    /// fades from alpha 0 to 1 at the same time.
    /// </summary>
    private void animateAppear(float t)
    {
        m_Window.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutCubic, Vector3.zero, m_InitialScale, t);
        m_Window.position = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutCubic, m_InitialPos + new Vector3(1000, 0, 0), m_InitialPos, t);

        if(m_BackgroundToFade)
        {
            var col = m_BackgroundToFade.color;
            col.a = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, 0, 1, t);
            m_BackgroundToFade.color = col;
        }
    }

    private void animateDisappear(float t)
    {
        m_Window.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutCubic, m_InitialScale, Vector3.zero, t);
        if (m_BackgroundToFade)
        {
            var col = m_BackgroundToFade.color;
            col.a = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, 1, 0, t);
            m_BackgroundToFade.color = col;
            if(t <= 0)
            {
                m_BackgroundToFade.raycastTarget = false;
            }
        }
    }

    /// <summary>
    /// This runs before OnEnable, so the resting scale and position are captured before the first
    /// appear animation moves the window away from them.
    /// </summary>
    protected virtual void Awake()
    {
        m_Window = transform.FindDeepChild("Window");
        m_InitialScale = m_Window.localScale;
        m_InitialPos = m_Window.position;

    }

    protected void OnEnable()
    {
        if (GameEngine.instance)
        {
            GameEngine.instance.add_dialog();
            // This flag pairs each remove_dialog call with an earlier add_dialog call. A dialog
            // enabled while no GameEngine exists is then never unregistered.
            added = true;
        }

        born();
    }

    protected void OnDisable()
    {
        removeDialog();
    }

    protected void removeDialog()
    {
        if (GameEngine.instance && added)
        {
            GameEngine.instance.remove_dialog();
            added = false;
        }
    }

    public void born()
    {
        this.animateT(m_AppearTime, animateAppear, appearAnimationDone);

        foreach(var b in m_Buttons)
        {
            b.enabled = true;
        }
        m_Buttons.Clear();
    }

    /// <summary>
    /// This list holds only the buttons that die() switched off, so buttons that were already
    /// disabled stay disabled after born().
    /// </summary>
    List<Button> m_Buttons = new List<Button>();

    public void die()
    {
        Button[] buttons = GetComponentsInChildren<Button>();        
        foreach(var button in buttons)
        {
            if(button.enabled)
            {
                button.enabled = false;
                m_Buttons.Add(button);
            }
        }

        this.animateT(m_AppearTime, animateDisappear, disappearAnimationDone);
    }

    /// <summary>
    /// This overload skips the button disabling. It runs the callback before
    /// disappearAnimationDone.
    /// </summary>
    public void die(Action cb)
    {

        this.animateT(m_AppearTime, animateDisappear, ()=>
        {
            if (cb != null)
                cb();
            disappearAnimationDone();
        });

    }
}

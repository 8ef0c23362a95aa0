/*
 * Shows tutorial_prefab on this object, then each on_tapped swaps in the next entry of
 * additional_tutorial_prefabs. After the last one, main_object is destroyed. Playback waits until
 * the running Minigame's start cutscene is over, or starts on the first Update when no Minigame
 * exists. While enabled, the tutorial counts as a GameEngine dialog, and destruction fires
 * onFinishDelegates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour {
    public GameObject main_object;
    public GameObject tutorial_prefab;
    public List<GameObject> additional_tutorial_prefabs = new List<GameObject> ();
    GameObject tgo;
    Button b;
    int additional_index = 0;
	public delegate void OnFinishDelegate ();
	public OnFinishDelegate onFinishDelegates;

    /// <summary>
    /// 0 while waiting for the start cutscene, 1 once playing. Only state 1 accepts taps.
    /// </summary>
    int state = 0;
    bool ran = false;
    void start_playing () {
        state = 1;
        ran = true;
        if (b) b.enabled = true;

        tgo = Instantiate (tutorial_prefab);
        tgo.transform.SetParent (transform, false);
        tgo.transform.localEulerAngles = Vector3.zero;
        tgo.transform.localPosition = Vector3.zero;
        Canvas.ForceUpdateCanvases ();
        StartCoroutine (pause ());
    }

    /// <summary>
    /// Raises the canvas camera's fieldOfView by 1 for one frame and then restores it.
    /// </summary>
    IEnumerator pause () {
        yield return new WaitForEndOfFrame ();
        GetComponentInParent<Canvas> ().worldCamera.fieldOfView += 1;
        yield return new WaitForEndOfFrame ();
        GetComponentInParent<Canvas> ().worldCamera.fieldOfView -= 1;
    }

    void start_next () {
        if (tgo)
            Destroy (tgo);

        // Callers must keep additional_index below the list count, which on_tapped checks.
        tgo = Instantiate (additional_tutorial_prefabs[additional_index]);
        tgo.transform.SetParent (transform, false);
        tgo.transform.localEulerAngles = Vector3.zero;
        tgo.transform.localPosition = Vector3.zero;
        additional_index += 1;
    }

    /// <summary>
    /// Shared by all instances: raised in OnEnable and lowered in OnDisable.
    /// </summary>
    static int tutorial_counter = 0;
    void OnEnable () {
        ran = false;
        ++tutorial_counter;
        if (GameEngine.instance)
            GameEngine.instance.add_dialog();
        b = GetComponentInChildren<Button>();
        if (b)
            b.enabled = false;
        CanvasScaler scl = GetComponent<CanvasScaler>();
        if (scl)
            scl.matchWidthOrHeight = 1.999f - scl.matchWidthOrHeight;
    }

    bool firstframe = true;
    void Update () {
        if (firstframe) {
            firstframe = false;
            // Without an engine or a prefab, the whole tutorial is removed on its first frame.
            if (!GameEngine.instance || !tutorial_prefab) {
                Destroy (main_object);
                return;
            }
            if (!Minigame.instance)
                start_playing();
        }

        switch (state) {
            case 0:
                // In state 0 this reads Minigame.instance every frame. It is reached only when a
                // Minigame existed on the first frame, since otherwise start_playing has already
                // set state 1.
                if (!Minigame.instance.start_cutscene_running) {
                    start_playing ();
                }
                break;
            case 1:
                break;
        }
    }

    public void on_tapped () {
        if (state == 1) {
            if (additional_index < additional_tutorial_prefabs.Count) {
                start_next ();
            } else {
                Destroy (main_object);
            }
        }
    }

    void OnDisable () {
        if (GameEngine.instance)
            GameEngine.instance.remove_dialog();
        --tutorial_counter;
        if (tgo)
            Destroy (tgo);

    }

    /// <summary>
    /// Delegates run once here and are then cleared, so listeners hear about the finish a single
    /// time.
    /// </summary>
    void OnDestroy () {
        if (onFinishDelegates != null)
            onFinishDelegates.Invoke();
        onFinishDelegates = null;
    }
}

/*
 * Floating "did you know" popup. On enable it pulls a fact and its SDG icon from SDGManager, sizes
 * itself by camera height, rises briefly and then bobs forever. It closes when its timeout passes,
 * and is removed at once if a minigame or cutscene starts. Its final handler notifies die
 * delegates and destroys mainObject.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;

public class DidYouKnow : Location
{
    public GameObject mainObject;

    bool closing = false;

    public Text text;
    public Image icon;

    Vector3 startPos;

    public delegate void DieDelegate(DidYouKnow self);
    public DieDelegate dieDelegates;
    public float animdistance = 2.0f;

    private Vector3 scale;
    private float transformrate;
    private float act_rate = 1.0f;
    public float TransformRate
    {
        get { return transformrate; }
    }
    void OnEnable()
    {
        closing = false;
        Invoke("OnClose", PickupIconManager.instance.didYouKnowTimeout);
        int sdgIndex = 0;
        // get_dyk returns the fact text and writes the matching SDG index, which picks the icon.
        text.text = SDGManager.instance.get_dyk(out sdgIndex);
        icon.sprite = SDGManager.instance.sdgIcons[sdgIndex];


        scale = transform.localScale;
        // InverseLerp clamps to 0..1, so a camera at half of distance[2] halves the popup, and at
        // or above it gives full size.
        transformrate = Mathf.InverseLerp(0, WorldMapCamera.instance.distance[2], Camera.main.transform.position.y);
        transform.localScale = scale * transformrate;
        startPos = transform.position + transform.up * 2.0f * transformrate;
        transform.position = startPos;
        

        StartCoroutine(appear());
    }

    void Update()
    {
        // close unneccesary popup
        if (Minigame.instance != null || Cutscene.cutscene_running == true)
        {
            CancelInvoke("OnClose");
            Destroy(mainObject);
        }

        // Unlike transformrate, which is fixed at enable, this follows the camera every frame.
        act_rate = Mathf.InverseLerp(0, WorldMapCamera.instance.distance[2], Camera.main.transform.position.y);

        transform.localScale = this.scale * act_rate;
    }

    IEnumerator appear()
    {
        // The rise lasts about 0.1 seconds, since t gains deltaTime divided by 0.1.
        for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / 0.1f)
        {
            transform.position = Vector3.Lerp(startPos, startPos + transform.up * animdistance * transformrate, t);
            yield return 0;
        }

        transform.position = startPos + transform.up * animdistance * transformrate;
        Vector3 fromPos = transform.position;
        Vector3 toPos = fromPos + Camera.main.transform.up * 0.5f;
        Vector3 dir = fromPos - toPos;
        // The sine maps to 0..1 and t grows by 4 per second, so one bob lasts about 1.57 seconds.
        // dir points half a unit against camera up, so the popup dips below its rest point. A
        // random start phase keeps popups out of step.
        for (float t = Random.Range(0.0f, Mathf.PI * 2); ; )
        {
            float animT = Mathf.Sin(t) * 0.5f + 0.5f;
            transform.position = Vector3.Lerp(fromPos, fromPos + act_rate * dir, animT);
            t += Time.deltaTime * 4.0f;
            if (t > Mathf.PI * 2.0f)
            {
                t = 0.0f;
            }
            yield return 0;
        }
    }

    void OnDisable()
    {
    }

    public void OnClose()
    {
        // Repeat calls are ignored, so the "out" trigger is set only once.
        if (closing)
        {
            return;
        }
        closing = true;
        GetComponent<Animator>().SetTrigger("out");
        GetComponent<Button>().enabled = false;
    }

    /// <summary>
    /// Notifies each subscribed delegate with this popup before destroying mainObject.
    /// </summary>
    public void OnAppearAnimationDone()
    {
        if (dieDelegates != null)
        {
            dieDelegates(this);
        }
        Destroy(mainObject);
    }
}

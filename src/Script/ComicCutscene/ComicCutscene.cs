/*
 * Plays a comic-style cutscene of image panels, each able to show timed text boxes and animated
 * prefabs on top. start fetches the data by id, plays its sound, starts every panel's animation,
 * and tells Story when to offer tap-to-skip, using the longest disappear or out time. The first
 * finger-up, received through the InputManager callback hooked in OnEnable, invokes the tap
 * delegates, hands the skip back to Story and runs finish, which fades sound and UI out and
 * destroys the object. Disabling also unsubscribes and destroys it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine.UI;

public class ComicCutscene : MonoBehaviour
{
    public delegate void OnTapDelegate();

    public GameObject CutsceneTextBoxPrefab;
    public GameObject CutsceneImagePrefab;
    public GameObject background;

    private ComicCutsceneData data;
    /// <summary>
    /// Panel objects whose index i pairs with data.byImages[i].
    /// </summary>
    public GameObject[] images;
    private int imagesDone;
    public bool running;
    public OnTapDelegate onTapDelegates;
    private float fadeInTime = 0.5f;
    private float fadeOutTime = 0.5f;
    /// <summary>
    /// Colour applied to text enclosed in square brackets in cutscene text.
    /// </summary>
    private string colorCode = "#008aff";
    /// <summary>
    /// Guards fingerUp so only the first tap starts the exit sequence.
    /// </summary>
    private bool finished;

    void Awake()
    {
        // Scales the whole cutscene by the engine-wide factor before any content is laid out.
        transform.localScale *= GameEngine.instance.comicCutsceneScale;
    }

    public void start(string cutsceneId)
    {
        // data is null for an unknown id; panels still animate, but no sound plays and no child
        // items are shown.
        data = ComicCutsceneHolder.instance.getData(cutsceneId);
        if (data!=null && !string.IsNullOrEmpty(data.sound))
        {
            MasterAudio.PlaySoundAndForget(data.sound, 1);
        }
        // Ends as the largest of every panel's disappearTime and every item's outTime; for
        // disappear times 3 and 5 and an out time of 6 it is 6.
        float skipTime = 0; 

        if (images != null)
        {
            for (int i = 0; i < images.Length; ++i)
            {
                animImage(i);
                float t = images[i].GetComponent<ComicCutsceneImage>() ? images[i].GetComponent<ComicCutsceneImage>().disappearTime : 0;
                if (skipTime < t) 
                    skipTime = t;
            }
        }
        if (data != null)
        {
            for (int i = 0; i < data.byImages.Count; ++i)
            {
                foreach (var j in data.byImages[i].outTimes)
                {
                    if (skipTime < j)
                        skipTime = j;
                }
            }
        }

        Story.instance.TapToSkipIn(skipTime);
    }

	private void OnEnable()
	{
		InputManager.m_onFingerUpCB += fingerUp;
	}
	
	private void OnDisable()
	{
		InputManager.m_onFingerUpCB -= fingerUp;
		// Destroying on disable means a deactivated cutscene is removed rather than kept for
		// reuse.
		Destroy(gameObject);
	}

    /// <summary>
    /// Every finger-up after the first returns at once because finished stays true.
    /// </summary>
    public void fingerUp(FingerInput finger)
    {
        if (finished) return;
        finished = true;
        if (onTapDelegates != null)
        {
            onTapDelegates();
        }

        StartCoroutine(finish());

		Story.instance.TapToSkipOut();
	}

    /// <summary>
    /// Fades in two phases of fadeOutTime / 2 (0.25 s) each: first the content under the background
    /// canvas group, then the background itself. t advances by GameEngine.DT / duration, so at a
    /// 1/60 s step each phase takes about 15 frames.
    /// </summary>
    IEnumerator finish()
    {
        // Fade sound
        if (data != null && !string.IsNullOrEmpty(data.sound))
        {
            MasterAudio.FadeOutAllOfSound(data.sound, 0.5f);
        }

        // Fade canvas group
        var bg_cg = GetComponentInChildren<CanvasGroup>();
        var bg_img = GetComponentInChildren<Image>(); 
        var cgs = new List<CanvasGroup>();
        var images = new List<Image>();
        var texts = new List<Text>();
        var renderers = new List<Renderer>();
        
        foreach (Transform child in bg_cg.transform)
        {
            cgs.AddRange(child.gameObject.GetComponentsInChildren<CanvasGroup>());
            images.AddRange(child.gameObject.GetComponentsInChildren<Image>());
            texts.AddRange(child.gameObject.GetComponentsInChildren<Text>());
        }
        // Mesh renderers and lights are not faded; they are switched off at once.
        foreach (var mr in GetComponentsInChildren<MeshRenderer>())
        {
            mr.enabled = false;
        }
        foreach (var light in GetComponentsInChildren<Light>())
        {
            light.enabled = false;
        }
        
        float duration = fadeOutTime / 2;
        for (float t = 0; t < 1; t += GameEngine.DT / duration)
        {
            foreach (var cg in cgs)
            {
                // Items already fully transparent are left alone so they do not reappear; the
                // background group is excluded here because it fades in the second phase.
                if (cg && cg != bg_cg && cg.alpha > 0)
                {
                    cg.alpha = 1 - t;
                }
            }
            foreach (var image in images)
            {
                if (image && image.gameObject.activeInHierarchy)
                {
                    var c = image.color;
                    if (c.a > 0)
                    {
                        c.a = 1 - t;
                        image.color = c;
                    }
                }
            }
            foreach (var tx in texts)
            {
                if (tx && tx.gameObject.activeInHierarchy)
                {
                    var c = tx.color;
                    if (c.a > 0)
                    {
                        c.a = 1 - t;
                        tx.color = c;
                    }
                }
            }
            foreach (var r in renderers)
            {
                if (r && r.gameObject.activeInHierarchy)
                {
                    var c = r.material.color;
                    if (c.a > 0)
                    {
                        c.a = 1 - t;
                        r.material.color = c;
                    }
                }
            }
            yield return null;
        }
        // The loop can stop just short of t = 1, so alphas are forced to exactly 0 afterwards.
        foreach (var cg in cgs)
        {
            if (cg)
            {
                cg.alpha = 0;
            }
        }
        for (float t = 0; t < 1; t += GameEngine.DT / duration)
        {
            if (bg_cg.alpha > 0)
            {
                bg_cg.alpha = 1 - t;
            }
            // The background image's alpha follows the canvas group's alpha instead of its own
            // counter.
            var c = bg_img.color;
            if (c.a > 0)
            {
                c.a = bg_cg.alpha;
                bg_img.color = c;
            }
            yield return null;
        }
        bg_cg.alpha = 0;
        {
            var c = bg_img.color;
            if (c.a > 0)
            {
                c.a = bg_cg.alpha;
                bg_img.color = c;
            }
        }

        yield return new WaitForSeconds(2);
        Destroy(gameObject);
    }

    /// <summary>
    /// Shows the items of one panel in sequence; in and out times are marks from the start of this
    /// coroutine, and each wait is the difference from the previous mark. With in 1 and out 4 a
    /// text box waits 1 s, fades in over 0.5 s, stays 2 s (4 - 1 - 0.5 - 0.5), fades out over 0.5 s
    /// and is gone about 4 s in. An item is created only after the previous item's out step.
    /// </summary>
    IEnumerator animChildren(int imageId)
    {
        var image = images[imageId];
        var types = data.byImages[imageId].types;
        var names = data.byImages[imageId].names;
        var texts = data.byImages[imageId].texts;
        var anchors = data.byImages[imageId].anchors;
        var pivots = data.byImages[imageId].pivots;
        var legAnchors = data.byImages[imageId].legAnchors;
        var fontSizes = data.byImages[imageId].fontSizes;
        var maxCharacter = data.byImages[imageId].maxCharacterPerRow;
        float prevWaitTime = 0;
        for (int i = 0; i < texts.Count; ++i)
        {
            yield return new WaitForSeconds(data.byImages[imageId].inTimes[i] - prevWaitTime);

            prevWaitTime = data.byImages[imageId].inTimes[i];
            GameObject go = null;
            CanvasGroup cg = null;
            switch (types[i])
            {
                case ComicCutsceneData.Type.Text:
                    go = Instantiate(CutsceneTextBoxPrefab, Vector3.zero, Quaternion.identity);
                    var text = go.GetComponentInChildren<Text>();
                    // Text is wrapped to maxCharacterPerRow, then each [ and ] become opening and
                    // closing rich-text color tags, so [word] is drawn in colorCode.
                    text.text = texts[i].wrap(maxCharacter[i])
                        .Replace("[", "<color=" + colorCode + ">")
                        .Replace("]", "</color>");
                    text.fontSize = fontSizes[i];
                    var rect = go.GetComponent<RectTransform>();
                    rect.anchorMin = anchors[i];
                    rect.anchorMax = anchors[i];
                    rect.pivot = pivots[i];
                    go.transform.SetParent(image.transform, false);
                    // A leg anchor turns the box into a speech bubble; canvases are updated first
                    // so the panel's LegAnchor position reflects the new anchors before it is
                    // read.
                    if (legAnchors[i] != null)
                    {
                        Canvas.ForceUpdateCanvases();
                        var anchor = image.GetComponent<ComicCutsceneImage>().LegAnchor;
                        anchor.anchorMax = legAnchors[i].Value;
                        anchor.anchorMin = legAnchors[i].Value;
                        go.GetComponent<ComicCutsceneTextBox>().initToSpeechBubble(anchor.position);
                    }
                    cg = go.GetComponent<CanvasGroup>();
                    // A nested canvas with override sorting at order 2000 draws the box above
                    // canvases with a lower order.
                    var goc = go.AddComponent<Canvas>();
                    goc.overrideSorting = true;
                    goc.sortingOrder = 2000;
                    // The shared sound plays once, on the first frame past half of the fade-in.
                    bool sound = true;
                    for (float t = 0; t < 1; t += GameEngine.DT / fadeInTime)
                    {
                        cg.alpha = t;
                        if (sound && t > 0.5f)
                        {
                            sound = false;
                            MasterAudio.PlaySoundAndForget("Resource/Ongoing/Common");
                        }
                        yield return null;
                    }
                    cg.alpha = 1;
                    break;
                case ComicCutsceneData.Type.Prefab:
                    // Prefab items load from Resources under MAP/Story_animation by name and get
                    // the same anchor and pivot, without any fade.
                    go = Instantiate(Resources.Load<GameObject>("MAP/Story_animation/" + names[i]), Vector3.zero, Quaternion.identity);
                    var g_rect = go.GetComponent<RectTransform>();
                    g_rect.anchorMin = anchors[i];
                    g_rect.anchorMax = anchors[i];
                    g_rect.pivot = pivots[i];
                    go.transform.SetParent(image.transform, false);
                    break;
            }
            // An outTime of 0 keeps the item until the cutscene ends; otherwise it is destroyed
            // and prevWaitTime moves to outTime, so the next item's wait is measured from there.
            if (data.byImages[imageId].outTimes[i] != 0)
            {
                yield return new WaitForSeconds(data.byImages[imageId].outTimes[i] - prevWaitTime - fadeInTime - fadeOutTime);
                prevWaitTime = data.byImages[imageId].outTimes[i];
                switch (types[i])
                {
                    case ComicCutsceneData.Type.Text:
                        for (float t = 0; t < 1; t += GameEngine.DT / fadeOutTime)
                        {
                            cg.alpha = 1 - t;
                            yield return null;
                        }
                        cg.alpha = 0;
                        break;
                    case ComicCutsceneData.Type.Prefab:
                        break;
                }
                Destroy(go);
            }
        }
    }

    /// <summary>
    /// Panels without a ComicCutsceneImage log an error and are skipped, inactive panels are
    /// skipped silently, and child items start only when the data has an entry for this index.
    /// </summary>
    private void animImage(int imageId)
    {
        var image = images[imageId];
        var cci = image.GetComponent<ComicCutsceneImage>();
        if (cci == null)
        {
            Debug.LogError("There is no ComicCutsceneImage component on the image!");
            return;
        }
        if (!image.activeInHierarchy) return;
        
        
        if (data != null && imageId<data.byImages.Count)
        {
            StartCoroutine(animChildren(imageId));
        }

        cci.startAnim();
    }

    /// <summary>
    /// running becomes true on the first frame and stays true.
    /// </summary>
    private void Update()
    {
        running = true;
    }
}

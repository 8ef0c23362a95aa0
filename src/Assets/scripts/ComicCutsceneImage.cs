/*
 * Animates one comic image in and out. startAnim records the current local position and z rotation
 * as the rest pose. It then waits inTime seconds and eases each enabled transition (alpha, scale,
 * move, rotate) from its start state to that pose over appearTime. If shouldGoOut is set, the
 * image later eases each enabled disappear transition away from the pose over disappearTime and
 * destroys its own GameObject. Awake also makes sure a "Leg Anchor" child exists for speech bubble
 * legs to aim at.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ComicCutsceneImage : MonoBehaviour
{
    /// <summary>
    /// Rest pose captured by startAnim; both appear and disappear animations are computed relative
    /// to it.
    /// </summary>
    public Vector3 basePosition;
    public float baseRotation;
    public float appearRotationAngle;
    public float disappearRotationAngle;
    /// <summary>
    /// Seconds after startAnim; outTime is the moment the disappear animation starts.
    /// </summary>
    public float inTime;
    public float outTime;

    private CanvasGroup cg;
    private RectTransform legAnchor;

    /// <summary>
    /// Both flag arrays and both ease arrays are indexed by the Transition values: Alpha 0, Scale
    /// 1, Move 2, Rotate 3.
    /// </summary>
    public bool[] appearAnims = new bool[4];
    public EasingFunction.Ease[] appearType = new EasingFunction.Ease[4]
    {
        EasingFunction.Ease.EaseInOutSine,
        EasingFunction.Ease.EaseInOutSine,
        EasingFunction.Ease.EaseInOutSine,
        EasingFunction.Ease.EaseInOutSine
    };

    public bool[] disappearAnims = new bool[4];
    public EasingFunction.Ease[] disappearType = new EasingFunction.Ease[4]
    {
        EasingFunction.Ease.EaseInOutSine,
        EasingFunction.Ease.EaseInOutSine,
        EasingFunction.Ease.EaseInOutSine,
        EasingFunction.Ease.EaseInOutSine
    };

    public float appearTime = 1.00f;
    public float disappearTime = 1.00f;

    public Vector3 appearMoveDirection = new Vector3();
    public Vector3 disappearMoveDirection = new Vector3();

    /// <summary>
    /// When false, the image stays at its rest pose after appearing and is never destroyed by this
    /// script.
    /// </summary>
    public bool shouldGoOut = true;

    public RectTransform LegAnchor
    {
        get
        {
            return legAnchor;
        }
    }

    public enum Transition
    {
        Alpha,
        Scale,
        Move,
        Rotate
    }

    /// <summary>
    /// Restores four-entry flag arrays, because the animations index them by Transition without
    /// bounds checks.
    /// </summary>
    private void Awake()
    {
        // Init
        if (appearAnims == null || appearAnims.Length != 4)
            appearAnims = new bool[4];
        if (disappearAnims == null || disappearAnims.Length != 4)
            disappearAnims = new bool[4];
        cg = GetComponent<CanvasGroup>();
        // Reuses an existing "Leg Anchor" child, or creates one as a RectTransform, and places it
        // at the image's own position.
        Transform legAnchorTf = transform.Find("Leg Anchor");
        if (!legAnchorTf)
        {
            legAnchorTf = new GameObject("Leg Anchor", typeof(RectTransform)).transform;
            legAnchorTf.SetParent(transform);
        }
        legAnchorTf.position = transform.position;
        legAnchor = legAnchorTf as RectTransform;
    }

    public void startAnim()
    {
        // Store base values
        basePosition = transform.localPosition;
        baseRotation = transform.localRotation.eulerAngles.z;
        // Start appearing!
        StartCoroutine(appearAnim());
    }

    /// <summary>
    /// Puts each enabled transition into its start state before the wait, so the image does not
    /// show its rest pose during inTime.
    /// </summary>
    private IEnumerator appearAnim()
    {
        // Prepare
        if (appearAnims[(int)Transition.Alpha])
            cg.alpha = 0;
        if (appearAnims[(int)Transition.Scale])
            transform.localScale = Vector3.zero;
        if (appearAnims[(int)Transition.Move])
            transform.localPosition = basePosition + appearMoveDirection;
        // Only the z angle changes; the x and y rotation are kept.
        if (appearAnims[(int)Transition.Rotate])
        {
            float angle = baseRotation + appearRotationAngle;
            Quaternion quat = transform.localRotation;
            quat.eulerAngles = new Vector3(quat.eulerAngles.x, quat.eulerAngles.y, angle);
            transform.localRotation = quat;
        }

        // Waiting
        yield return new WaitForSeconds(inTime);

        // Animation
        bool sound = true;
        // animateT calls the first callback with the progress t and runs the second callback when
        // appearTime has elapsed.
        this.animateT(appearTime,
            t =>
            {
                if (appearAnims[(int)Transition.Alpha])
                    cg.alpha = EasingFunction.EaseFloat(appearType[(int)Transition.Alpha], 0, 1, t);
                if (appearAnims[(int)Transition.Scale])
                    transform.localScale = EasingFunction.EaseVector3(appearType[(int)Transition.Scale], Vector3.zero, Vector3.one, t);
                if (appearAnims[(int)Transition.Move])
                {
                    transform.localPosition = EasingFunction.EaseVector3(appearType[(int)Transition.Move], basePosition + appearMoveDirection, basePosition, t);
                    // The image sound plays once, when the move passes half its progress, and only
                    // if the Move transition is enabled.
                    if(sound && t > 0.5f)
                    {
                        sound = false;
                        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("GUI/ComicImage");
                    }
                }
                if (appearAnims[(int)Transition.Rotate])
                {
                    float angle = EasingFunction.EaseFloat(appearType[(int)Transition.Rotate], baseRotation + appearRotationAngle, baseRotation, t);
                    Quaternion quat = transform.localRotation;
                    quat.eulerAngles = new Vector3(quat.eulerAngles.x, quat.eulerAngles.y, angle);
                    transform.localRotation = quat;
                }
            },
            () =>
            {
                if (shouldGoOut)
                    StartCoroutine(appearDone());
            }
        );
    }

    /// <summary>
    /// Waits so the disappearance starts outTime seconds after the appear animation began. Example:
    /// inTime 1, appearTime 1, outTime 4 gives a wait of 2 seconds.
    /// </summary>
    private IEnumerator appearDone()
    {
        // Waiting
        yield return new WaitForSeconds(outTime - inTime -  appearTime);
        // Animation
        this.animateT(disappearTime,
            t =>
            {
                // The disappear animation starts from full alpha and unit scale, not from whatever
                // values the appear left.
                if (disappearAnims[(int)Transition.Alpha])
                    cg.alpha = EasingFunction.EaseFloat(disappearType[(int)Transition.Alpha], 1, 0, t);
                if (disappearAnims[(int)Transition.Scale])
                    transform.localScale = EasingFunction.EaseVector3(disappearType[(int)Transition.Scale], Vector3.one, Vector3.zero, t);
                if (disappearAnims[(int)Transition.Move])
                    transform.localPosition = EasingFunction.EaseVector3(disappearType[(int)Transition.Move], basePosition, basePosition + disappearMoveDirection, t);
                if (disappearAnims[(int)Transition.Rotate])
                {
                    float angle = EasingFunction.EaseFloat(disappearType[(int)Transition.Rotate], baseRotation, baseRotation + disappearRotationAngle, t);
                    Quaternion quat = transform.localRotation;
                    quat.eulerAngles = new Vector3(quat.eulerAngles.x, quat.eulerAngles.y, angle);
                    transform.localRotation = quat;
                }
            },
            () =>
            {
                // The image removes itself once it has disappeared.
                Destroy(gameObject);
            }
        );
    }
}

/*
 * Scrolling credits overlay. OnEnable fades in a darkening plane, then shows the edge fades and
 * pops in the close button. Update scrolls the text upward, pauses while the user drags, and wraps
 * the position at either end. Closing plays the same steps in reverse and destroys the object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class Credits : MonoBehaviour
{

    [SerializeField]
    Image m_DarkeningPlane;

    [SerializeField]
    Button m_CloseButton;

    [SerializeField]
    GameObject m_ContentText;
    /// <summary>
    /// This is the text's own RectTransform; its height converts the scroll speed into normalized
    /// units.
    /// </summary>
    RectTransform m_ContentTransform;

    [SerializeField]
    ScrollRect m_Scroll;

    [SerializeField]
    GameObject m_SpaceTop;
    [SerializeField]
    GameObject m_SpaceBottom;

    [SerializeField]
    GameObject m_BottomFade;
    [SerializeField]
    GameObject m_TopFade;

    [TextArea(20, 20)]
    public string m_Text;
    /// <summary>
    /// Set when a drag begins; auto scroll waits until it is cleared.
    /// </summary>
    private bool m_Draging = false;

    public float m_AutoScrollSpeed = 10;

    /// <summary>
    /// Stays false until the drag is released, so motion that settles mid-drag cannot resume auto
    /// scroll.
    /// </summary>
    private bool m_DragCanFinish = true;

    void OnEnable()
    {
        // Listeners are added on every enable and cleared in OnDisable, so they never stack.
        m_CloseButton.onClick.AddListener(onCloseButton);
        
        this.animateT(0.2f, (t) =>
        {
            {
                Color color = m_DarkeningPlane.color;
                color.a = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, 0.0f, 1.0f, t);
                m_DarkeningPlane.color = color;
            }
        }, () =>
        {
           
            m_TopFade.SetActive(true);
            m_BottomFade.SetActive(true);
            this.animateT(0.2f, (t) =>
            {
                {
                    m_CloseButton.gameObject.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutBack, Vector3.zero, 
                        Vector3.one, t);
                }
            });

        });
    }

    void OnDisable()
    {
        m_CloseButton.onClick.RemoveAllListeners();
    }

    // Use this for initialization
    void Start()
    {
        // Top and bottom spacers as tall as the viewport let the text enter from below and leave
        // fully at the top before the wrap.
        float size = (m_Scroll.gameObject.transform as RectTransform).rect.height;
        m_SpaceTop.GetComponent<LayoutElement>().preferredHeight = size;
        m_SpaceBottom.GetComponent<LayoutElement>().preferredHeight = size;

        m_TopFade.SetActive(false);
        m_BottomFade.SetActive(false);

        m_CloseButton.gameObject.transform.localScale = Vector3.zero;

        
    }

    void Awake()
    {
        // Forcing a canvas update right after setting the text lets the rect height reflect the
        // new text before Update divides by it.
        m_ContentText.GetComponent<Text>().text = m_Text;
        Canvas.ForceUpdateCanvases();
        m_ContentTransform = m_ContentText.GetComponent<RectTransform>();
    }

    public void onScrollBeginDrag()
    {
        m_Draging = true;
        m_DragCanFinish = false;
    }

    public void onScrollEndDrag()
    {
        m_DragCanFinish = true;
    }

    /// <summary>
    /// Content flung upward can resume once it is slower than auto speed. Any other motion must
    /// almost stop first.
    /// </summary>
    bool canStop()
    {
        if (m_Scroll.velocity.y > 0)
        {
            return m_Scroll.velocity.magnitude < m_AutoScrollSpeed;
        }
        else
        {
            return m_Scroll.velocity.magnitude < 0.01f;
        }
    }

    void Update()
    {
        // auto scroll
        if (m_Draging)
        {
            if (m_DragCanFinish && canStop())
            {
                m_Draging = false;
            }
        }
        else
        {
            // Speed is in rect units per second: speed 10 on a 2000-high text lowers the position
            // by 0.005 each second.
            m_Scroll.verticalNormalizedPosition -= (m_AutoScrollSpeed / m_ContentTransform.rect.height) * Time.deltaTime;
        }
        // Running past the bottom jumps back to the top, and past the top jumps to the bottom, so
        // the credits loop.
        if (m_Scroll.verticalNormalizedPosition < 0.0f)
        {
            m_Scroll.verticalNormalizedPosition = 1.0f;
        }
        if (m_Scroll.verticalNormalizedPosition > 1.0f)
        {
            m_Scroll.verticalNormalizedPosition = 0.0f;
        }
    }

    /// <summary>
    /// Shrinks the button, hides the fades, fades the plane out, and only then destroys the
    /// overlay.
    /// </summary>
    void onCloseButton()
    {
        this.animateT(0.2f, (t) =>
        {
            m_CloseButton.gameObject.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutBack, 
                Vector3.one, Vector3.zero, t);
        }, () =>
        {
            m_TopFade.SetActive(false);
            m_BottomFade.SetActive(false);
            this.animateT(0.2f, (t) =>
            {
                {
                    Color color = m_DarkeningPlane.color;
                    color.a = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, 1.0f, 0.0f, t);
                    m_DarkeningPlane.color = color;
                }
            }, () =>
            {
                Destroy(this.gameObject);
            });
        });
    }
}

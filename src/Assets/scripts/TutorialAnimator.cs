using UnityEngine;

public class TutorialAnimator : MonoBehaviour {

    [SerializeField]
    private Spline[] m_Paths;

    [SerializeField]
    private GameObject m_Hand;

    [SerializeField]
    private float m_AnimGap = 1f;

    [SerializeField]
    private float m_AnimDuration = 1f;

    void OnEnable()
    {
        StartCoroutine(anim());
    }

    /// <summary>
    /// Moves the hand along each path in turn, easing with InOutExpo over m_AnimDuration. Each wait
    /// covers the animation plus m_AnimGap, so the hand rests for m_AnimGap seconds between paths.
    /// The loop repeats until the object is disabled. If there are no paths, the loop does nothing.
    /// </summary>
    private System.Collections.IEnumerator anim()
    {
        while (m_Paths.Length > 0)
        {
            for (int i = 0; i < m_Paths.Length; ++i)
            {
                Spline spline = m_Paths[i];
                this.animateT(m_AnimDuration, (t) =>
                {
                    m_Hand.transform.position = spline.get_pos(EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutExpo, 0, 1, t));
                });

                yield return new WaitForSeconds(m_AnimGap + m_AnimDuration);
            }
        }
    }
}

/*
 * Pulses this button's scale on its first enable ever; stop() halts the pulse and restores the
 * base size.
 */
using UnityEngine;

public class InfoButtonAnimator : MonoBehaviour
{
	Vector3 m_BaseSize;

	[SerializeField]
	string m_ButtonName = "button";

	void Awake()
	{
		m_BaseSize = transform.localScale;
	}

    void OnEnable()
    {
        // The PlayerPrefs key m_ButtonName marks the button as seen, so later enables skip the
        // pulse.
        if(PlayerPrefs.GetInt(m_ButtonName, 0) == 0)
        {
            PlayerPrefs.SetInt(m_ButtonName, 1);
            this.animateTLoop(1.0f, (t) => {
                transform.localScale = Vector3.Lerp(m_BaseSize, m_BaseSize * 2.0f, this.serp(t));
            });
        }
    }

	public void stop()
	{
		StopAllCoroutines();
		transform.localScale = m_BaseSize;
	}
}

/*
 * Animates a mission-failed overlay. On Start the text springs in from twice its size while the
 * darkening plane fades up to its scene alpha; after that, the text pulses in Update until done is
 * called. done shrinks the text to zero and fades the plane out, then disappeared calls the done
 * delegate and destroys the object. m_IsAnimating keeps the pulse from overwriting the entry and
 * exit scales.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionFailedScreen : MonoBehaviour {

	public delegate void DoneDelegate();
	public DoneDelegate doneDelegate;
	
	public GameObject m_Text;
	public Image m_DarkeningPlane;
	public float m_AppearDuration = 0.2f;
	public float m_DisappearDuration = 0.2f;

	public float m_AnimScaleMin = 0.7f;
	public float m_AnimScaleMax = 1.7f;
	public float m_AnimSpeed = 1f;
	
	private bool m_IsAnimating = true;

	private Vector3 fromPos, toPos;

	private void Start(){
		Vector3 fromScale = m_Text.transform.localScale;
		// The plane's alpha as set in the scene becomes the fade-in target, since the fade starts
		// from 0.
		float toAlpha = m_DarkeningPlane.color.a;
		this.animateT(m_AppearDuration, (t)=>{
			m_Text.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutElastic,
			                                                    Vector3.one * 2,
			                                                    fromScale,
			                                                    t);
			Color color = m_DarkeningPlane.color;
			color.a = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, 0, toAlpha, t);
			m_DarkeningPlane.color = color;
		}, ()=>{
			m_IsAnimating = false;
		});
	}

	public void done(){
		// Set first so that Update's pulse stops writing the scale while it shrinks.
		m_IsAnimating = true;
		Vector3 fromScale = m_Text.transform.localScale;
		float fromAlpha = m_DarkeningPlane.color.a;
		this.animateT(m_DisappearDuration, (t)=>{
			m_Text.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseInBack,
			                                                    fromScale,
			                                                    Vector3.zero,
			                                                    t);
			Color color = m_DarkeningPlane.color;
			color.a = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, fromAlpha, 0, t);
			m_DarkeningPlane.color = color;
		}, disappeared);
	}
	
	public void disappeared(){
		if(doneDelegate != null){
			doneDelegate ();
		}
		
		Destroy (this.gameObject);
	}
	
	/// <summary>
	/// The pulse phase starts at -pi/2, where sin is -1, so the pulse begins at the minimum scale.
	/// </summary>
	private float t = -Mathf.PI / 2;
	private void Update(){
		if(!m_IsAnimating){
			// Maps sin(t) from -1..1 onto 0..1. At t = 0, smoothT is 0.5 and the scale is halfway
			// between the limits, 1.2 with the defaults.
			float smoothT = Mathf.Sin(t) * 0.5f + 0.5f;
			m_Text.transform.localScale = Vector3.Lerp(Vector3.one * m_AnimScaleMin, Vector3.one * m_AnimScaleMax, smoothT);
			t += Time.deltaTime * m_AnimSpeed;
			// Wrapping back to 0 keeps t bounded. Since sin(2pi) equals sin(0), the scale barely
			// jumps.
			if(t > Mathf.PI * 2){
				t = 0;
			}
		}
	}
}

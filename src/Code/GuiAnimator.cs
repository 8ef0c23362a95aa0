/*
 * Registers a UI element with the shared GuiAnimatorController while enabled, and performs the two
 * effects that controller triggers. One is a flash light that grows, rotates and vanishes at a set
 * position; the other is a slight scale pulse. Registration waits one frame after enabling, and
 * disabling destroys any flash object and unregisters.
 */
using UnityEngine;
using System.Collections;

public class GuiAnimator : MonoBehaviour {

	public Transform m_FlashPosition;
	public GameObject m_FlashLight;
	private GameObject m_FlashingGO;

	public bool m_FlashAnimEnabled = true;
	public bool m_ScaleLFOAnimEnabled = true;

	private void OnEnable(){
		StartCoroutine(add());
	}
	
	/// <summary>
	/// Registration is delayed by one frame, and GuiAnimatorController.instance must be set by
	/// then.
	/// </summary>
	private IEnumerator add(){
		yield return null;
		GuiAnimatorController.instance.addGuiElement(this);
	}
	
	private void OnDisable(){
		Destroy(m_FlashingGO);
		m_FlashingGO = null;
		
		GuiAnimatorController.instance.removeGuiElement(this);
	}

	/// <summary>
	/// Maps 0..1 onto an eased 0..1 curve: serp(0) is 0, serp(0.5) is 0.5 and serp(1) is 1.
	/// </summary>
	private float serp(float t){
		return Mathf.Sin(t * Mathf.PI - Mathf.PI / 2) * 0.5f + 0.5f;
	}
	
	/// <summary>
	/// Returns true only when a flash was started, which needs both a flash position and the flash
	/// setting.
	/// </summary>
	public bool flashing(){
		if(m_FlashPosition){
			if(m_FlashAnimEnabled){
				m_FlashingGO = Instantiate(m_FlashLight);
				m_FlashingGO.transform.SetParent(transform);
				m_FlashingGO.transform.position = m_FlashPosition.position;
				m_FlashingGO.transform.localRotation = Quaternion.identity;
				m_FlashingGO.transform.localScale = Vector3.zero;
				
				// Over the controller's flash time, the light scales between zero and half size
				// through serp. A parallel animation turns it to -90 degrees and destroys it at
				// the end.
				this.animateTPingPong(GuiAnimatorController.instance.m_FlashTime, (t, f)=>{
					if(m_FlashingGO){
						m_FlashingGO.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * 0.5f, serp(t));
					}
				});
				
				this.animateT(GuiAnimatorController.instance.m_FlashTime, (t)=>{
					if(m_FlashingGO){
						Vector3 eulerAngles = m_FlashingGO.transform.localEulerAngles;
						eulerAngles.z = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, 0, -90, t);
						m_FlashingGO.transform.localEulerAngles = eulerAngles;
					}
				}, ()=>{
					if(m_FlashingGO){
						Destroy(m_FlashingGO);
						m_FlashingGO = null;
					}
				});
				return true;
			}
		}
		return false;
	}
	
	public bool scaleLFO(){
		
		if(m_ScaleLFOAnimEnabled){
			this.animateTPingPong(GuiAnimatorController.instance.m_ScaleLFOTime, (t, f)=>{
				// The pulse scales between 1 and 1.1.
				transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 1.1f, serp(t));
			});
		}
		return m_ScaleLFOAnimEnabled;
	}
}

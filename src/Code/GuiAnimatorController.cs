/*
 * Keeps a left-to-right list of registered GuiAnimator elements and keeps running flash and
 * scale-pulse waves across them. Additions and removals are queued and applied in Update. That
 * update also stops all coroutines, sorts the list by x position and restarts both timers, so any
 * registration change restarts the waves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GuiAnimatorController : MonoBehaviour {

	/// <summary>
	/// Set in Awake; if several controllers exist, the last one to wake wins.
	/// </summary>
	public static GuiAnimatorController instance;

	private List<GuiAnimator> m_GuiElements = new List<GuiAnimator>();
	/// <summary>
	/// Changes are queued rather than applied at once, so the list is not changed while a wave
	/// coroutine is enumerating it.
	/// </summary>
	private List<GuiAnimator> m_GuiElementAddable = new List<GuiAnimator>();
	private List<GuiAnimator> m_GuiElementRemovable = new List<GuiAnimator>();

	public float m_FlashGap = 2f;
	public float m_FlashTime = 1.7f;

	public float m_ScaleLFOGap = 2f;
	public float m_ScaleLFOTime = 1.4f;
	
	private void Awake(){
		instance = this;
	}
	
	public void addGuiElement(GuiAnimator element){
		m_GuiElementAddable.Add(element);
	}
	
	public void removeGuiElement(GuiAnimator element){
		m_GuiElementRemovable.Add(element);
	}

	private void Update(){
		if(m_GuiElementAddable.Count > 0 || m_GuiElementRemovable.Count > 0){
			StopAllCoroutines();
			
			m_GuiElements.AddRange(m_GuiElementAddable);
			
			// Removals are applied after additions, so an element added and removed in the same
			// frame ends up absent.
			foreach(var element in m_GuiElementRemovable){
				m_GuiElements.Remove(element);
			}
			
			m_GuiElementAddable.Clear();
			m_GuiElementRemovable.Clear();
			
			m_GuiElements = m_GuiElements.OrderBy (e => e.transform.position.x).ToList();
			
			startAnim();
		}
	}
	
	private void startAnim(){
		this.tick(m_FlashGap, ()=>{ 
			StartCoroutine(flashing());
		});
		
		this.tick(m_ScaleLFOGap, ()=>{ 
			StartCoroutine(scaleLFO());
		});
	}
	
	/// <summary>
	/// Visits each active element in sorted order, 0.1 seconds apart. Inactive elements are skipped
	/// without waiting.
	/// </summary>
	private IEnumerator flashing(){
		foreach(var element in m_GuiElements){
			if(element.gameObject.activeInHierarchy){
				element.flashing();
				
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
	
	private IEnumerator scaleLFO(){
		foreach(var element in m_GuiElements){
			if(element.gameObject.activeInHierarchy){
				element.scaleLFO();
				
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
}

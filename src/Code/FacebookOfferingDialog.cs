/*
 * Shows a dialog that offers an action, filling its title and description in init. Both buttons
 * close it. When the disappear animation ends, the queued finish delegates run once, then the
 * stored action runs unless the later button cleared it.
 */
using UnityEngine;
using System.Collections;using UnityEngine.UI;

public class FacebookOfferingDialog : AbstractDialog {

	[SerializeField]
	private Text m_Title;
	[SerializeField]
	private Text m_Description;
	[SerializeField]
	private Button m_ActionButton;
	[SerializeField]
	private Button m_LaterButton;
	
	public delegate void OnFinishDelegate();
	public OnFinishDelegate onFinishDelegates;

	public System.Action m_Action;
	
	public void init(string title, string description, System.Action action){
		m_Title.text = title;
		m_Description.text = description;

		m_ActionButton.GetComponentInChildren<Text> ().text = title;
		// The click also queues a finish delegate that sets "FacebookInvited" in PlayerPrefs. That
		// delegate runs from disappearAnimationDone together with any other finish delegates.
		m_ActionButton.onClick.AddListener (()=>{
			onCloseButton();
			onFinishDelegates += ()=>{
				PlayerPrefs.SetInt ("FacebookInvited", 1);
			};
		});
		
		m_Action = action;
	}

	protected void Awake(){
		base.Awake ();
		
		// Listeners run in the order they were added, so the action is cleared before closing
		// starts and disappearAnimationDone then skips it.
		m_LaterButton.onClick.AddListener (()=>{m_Action = null;});
		m_LaterButton.onClick.AddListener (onCloseButton);
	}
	
	public void onCloseButton(){
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget ("GUI/DialogButtonClicked");

		// call disappear
		die ();
	}
	
	
	protected override void disappearAnimationDone(){
		Destroy (this.gameObject);

		// The delegates are cleared after running, so a second call does not repeat them.
		if(onFinishDelegates != null){
			onFinishDelegates ();
			onFinishDelegates = null;
		}
		
		if(m_Action != null){
			m_Action ();
		}
	}
	
	// override this function for a specifi version of the dialog
	protected override void appearAnimationDone(){
	}
}

using UnityEngine;
using System.Collections;using UnityEngine.UI;

public class LoadingWindow : AbstractDialog {

	public delegate void OnAppearDelegate();

	[SerializeField]
	private Text m_Text;
	[SerializeField]
	private int m_TimeGap;
	
	public OnAppearDelegate m_OnappearDelegates;
	
	private IEnumerator anim(){
		// dots cycles 2, 0, 1, giving "Loading...", "Loading.", "Loading..".
		int dots = 2;
		while(true){
			m_Text.text = "Loading.";
			
			for (int i = 0; i < dots ; i++) {
				m_Text.text += ".";
			}
			
			dots++;
			dots %= 3;
			
			yield return new WaitForSeconds(m_TimeGap);
		}
	}
	
	// override this function for a specifi version of the dialog
	protected override void appearAnimationDone(){
		// The text animation starts only after the appear animation, before the delegates run.
		StartCoroutine(anim());
		if(m_OnappearDelegates != null){
			m_OnappearDelegates();
		}
	}

	// method runs when the dialog by itself is disappeared
	protected override void disappearAnimationDone(){
		Destroy(this.gameObject);
	}
}

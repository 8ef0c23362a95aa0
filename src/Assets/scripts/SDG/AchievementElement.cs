/*
 * Sets up one achievement row from an SDG entry. Color, icon and title come from SDGManager tables
 * indexed by the entry's own index, while the trivia pack and the challenge started on click
 * follow the row id the dialog assigned. The entry's state picks which of the button, progress
 * bar, globe and rewards are shown, and a click hands the pack id to the SDG trivia game.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DarkTonic.MasterAudio;

public class AchievementElement : MonoBehaviour
{
	int m_Id;
	public Image m_Icon;
	public Text m_Description;
	public Button m_Button;
	public Slider m_ProgressBar;
	public GameObject m_Rewards;
	public Text m_SuperPowerCount;
	public GameObject m_Globe;
	public Button m_Info;

	string situationID;

	// Use this for initialization
	public void init(int id, sdg_elem sdg)
	{
		this.m_Id = id;
		// Row ids start at zero while pack ids are one-based and two-digit: id 0 gives "Sdg01" and
		// id 11 gives "Sdg12".
		situationID = String.Format("Sdg{0:D2}", m_Id + 1);

		TriviaPackData pack = TriviaDataHolder.instance.get_pack(situationID);

		int sdgId = sdg.index;
		// The index is copied to a local before the lambda captures it; the page number is that
		// index plus one, so index 4 ends in sdg5.
		this.m_Info.onClick.AddListener(() => { Application.OpenURL("https://sustainabledevelopment.un.org/sdg" + (sdgId + 1)); });
		
		this.GetComponent<Image>().color = SDGManager.instance.sdgColors[sdgId];
		this.m_SuperPowerCount.text = pack.reward_spw.ToString();

		this.m_Icon.sprite = SDGManager.instance.sdgIcons[sdgId];
		// The title table may be shorter than the icon table; an index past its end falls back to
		// the fixed text.
		if(SDGManager.instance.sdgTitles.Length > sdgId)
		{

		this.m_Description.text = SDGManager.instance.sdgTitles[sdgId];
		}
		else
		{
			this.m_Description.text = "show me what you're made of";
			
		}

		this.m_Button.onClick.AddListener(onClick);

		switch(sdg.state)
		{
		case sdg_state.locked:
			this.m_Button.gameObject.SetActive(true);

			this.m_Button.GetComponentInChildren<Text>().text = "Locked";
			// Disabling the Button component keeps its label visible but stops clicks from
			// reaching onClick.
			this.m_Button.enabled = false;

			this.m_ProgressBar.gameObject.SetActive(false);

			this.m_Globe.SetActive(false);
			this.m_Rewards.SetActive(true);
			break;
		case sdg_state.inprogress:
			this.m_Button.gameObject.SetActive(false);
			this.m_ProgressBar.gameObject.SetActive(true);

			int count = sdg.pack.get_count();
			int used = sdg.pack.used_count;
			// Progress is the share of the pack already used: 3 used of 12 gives 0.25 and the
			// label "3/12".
			float pct = ((float)used) / ((float)count);

			this.m_ProgressBar.GetComponentInChildren<Text>().text = "Collected did you know bubbles: " + used + "/" + count;
			this.m_ProgressBar.value = pct;

			this.m_Globe.SetActive(false);
			this.m_Rewards.SetActive(true);
			break;
		case sdg_state.seen:
			this.m_Button.gameObject.SetActive(true);

			this.m_Button.GetComponentInChildren<Text>().text = "Start Challenge";

			this.m_ProgressBar.gameObject.SetActive(false);

			this.m_Globe.SetActive(false);
			this.m_Rewards.SetActive(true);
			break;
		case sdg_state.completed:
			this.m_Button.gameObject.SetActive(true);

			this.m_Button.GetComponentInChildren<Text>().text = "Challenge completed";
			this.m_Button.enabled = false;

			this.m_ProgressBar.gameObject.SetActive(false);

			this.m_Globe.SetActive(true);
			this.m_Rewards.SetActive(false);
			break;
		}
	}

	/// <summary>
	/// The pack id is set before StartGame, and the dialog is destroyed at once rather than through
	/// its disappear animation.
	/// </summary>
	public void onClick()
	{
		MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
		GameEngine.instance.SDG_TriviaGame.situationID = situationID;
		GameEngine.instance.SDG_TriviaGame.StartGame();
		GameEngine.instance.ActSDGIndex = m_Id;
		Destroy(AchievementDialog.instance.gameObject);
	}
}

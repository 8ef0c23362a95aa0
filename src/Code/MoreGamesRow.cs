/*
 * Fills one row with an icon, a label and a button tinted with the given color. Each init call
 * adds one more click listener that runs the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MoreGamesRow : MonoBehaviour {

	[SerializeField]
	private Image m_Image;
	[SerializeField]
	private Text m_Text;
	[SerializeField]
	private Button m_Button;

	public void init(Sprite icon, string text, Color color, Action cb){
		m_Image.sprite = icon;
		m_Text.text = text;

		m_Button.GetComponent<Image> ().color = color;
		m_Button.onClick.AddListener (()=>{cb();});
	}
}

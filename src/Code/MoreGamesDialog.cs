/*
 * Builds a list of promoted game rows when the dialog wakes and reports the opening to
 * TrackingController. Each m_RowData entry fills one row, up to the four slots of the static
 * online data. A slot's online title, link and icon are used when present; otherwise the entry's
 * Android text, link and sprite are used. A missing online icon is downloaded and cached back into
 * the static array, and clicking a row opens its link and reports the click.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class MoreGamesDialog : AbstractDialog {

	[Serializable]
	public struct desc{
		public Sprite androidSprite;
		public string androidText;
		public string androidURL;
		public Sprite iosSprite;
		public string iosText;
		public string iosURL;
	}

	[SerializeField]
	private Image m_bg;
	[SerializeField]
	private GameObject m_RowPrefab;
	[SerializeField]
	private Transform m_ContentPanel;

	public List<MoreGamesDialog.desc> m_RowData;

	public  struct Moregamesonlinedata
	{
		public string title, url;
		public Sprite sprite;
		public string urlicon;
	}
	/// <summary>
	/// Static and shared by every dialog. It gains the downloaded sprites, so later openings reuse
	/// them.
	/// </summary>
	public static Moregamesonlinedata[] moregamesonlinedata = new Moregamesonlinedata[4];
	private void Awake(){
		base.Awake ();

		TrackingController.instance.more_games_opened ();

		Color color = m_bg.color;

		if(m_RowData != null){
			int rowindex = 0;

			foreach (var desc in m_RowData) {
				// Builds no more rows than there are online slots, even if m_RowData holds more
				// entries.
				if(rowindex >= moregamesonlinedata.Length) break;
				string url = string.Empty;
				string title = string.Empty;
				Sprite sprite = null;
				string urlicon =string.Empty;
				url = moregamesonlinedata[rowindex].url; 
				title = moregamesonlinedata[rowindex].title;
				urlicon = moregamesonlinedata[rowindex].urlicon; 
				sprite = moregamesonlinedata[rowindex].sprite;
				// A slot counts as empty when its title is missing or "Default", or its link is
				// missing. Then the Android fields are used and the iOS fields are not read.
				if(string.IsNullOrEmpty(title) || title == "Default" || string.IsNullOrEmpty(url))
				{
					url = desc.androidURL;
					title = desc.androidText;
					sprite = desc.androidSprite;
				}
				else if(sprite == null)
				{
					// Awake waits for the download in a loop until it is done. On an error or a
					// missing texture it falls back to a bundled unknown icon. That fallback is
					// not cached, so the download is tried again on the next opening.
					WWW www = new WWW (urlicon);
					while ( ! www.isDone) { }
					if(!string.IsNullOrEmpty(www.error) || www.texture == null)
					{
						sprite = Resources.Load<Sprite>("Textures/Moregames/icon_unknown");
					}
					else{
						sprite = Sprite.Create(www.texture, new Rect(0,0,www.texture.width,www.texture.height), new Vector2(0.5f,0.5f));
						moregamesonlinedata[rowindex].sprite = sprite;
					}
				}
				// A per-row copy, so each click reports its own index rather than the final value
				// of rowindex.
				int clickedIndex = rowindex;
				GameObject copy = Instantiate (m_RowPrefab);
				copy.transform.SetParent(m_ContentPanel, false);
				// Each row's button is tinted with the dialog background color.
				copy.GetComponent<MoreGamesRow>().init(sprite, title, color, ()=>{
					Application.OpenURL(url);

					TrackingController.instance.more_games_item_clicked (clickedIndex, title);
				});
				rowindex++;
			}
		}
	}
	
	// override this function for a specifi version of the dialog
	protected override void appearAnimationDone(){
	}
	
	// method runs when the dialog by itself is disappeared
	protected override void disappearAnimationDone(){
		Destroy(this.gameObject);
	}
}

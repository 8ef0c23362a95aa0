/*
 * Fills a scrolling list with one achievement row per entry of SDGManager.instance.list, giving
 * each row a running index. Awake stores the dialog in the static instance so a row can destroy it
 * on click. The back button runs die, whose disappear animation ends by destroying the dialog.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;

public class AchievementDialog : AbstractDialog
{
	public static AchievementDialog instance;
	public GameObject m_AchievementElementPrefab;

	public GameObject m_Content;

	List<GameObject> elements = new List<GameObject>();

	protected void Awake()
	{
		base.Awake();
		instance = this;
	}

	// Use this for initialization
	void Start()
	{
		int id = 0;
		foreach(var p in SDGManager.instance.list)
		{
			GameObject d = Instantiate(m_AchievementElementPrefab, Vector3.zero, Quaternion.identity, m_Content.transform);
			d.transform.localScale = Vector3.one;
			d.transform.localPosition = Vector3.zero;

			AchievementElement element = d.GetComponent<AchievementElement>();
			element.init(id++, p);

			elements.Add(d);
		}
	}

	public void OnBackButtonPressed()
	{
		die();
	}
	override protected void appearAnimationDone()
	{
	}
	override protected void disappearAnimationDone()
	{
		Destroy(this.gameObject);
	}
}

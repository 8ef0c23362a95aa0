/*
 * Shows a sprite above a hero's grab point on the in-game GUI and fades it out over half a second
 * once any hero is grabbed. The prefab is loaded from Resources on first use and cached in a
 * static field.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecycleBHeroIcon : MonoBehaviour {
	private static GameObject prefab;
	public Image imageObject;
	private CanvasGroup cg;
	private Vector3 offset = new Vector3(0.0f,2.0f,0.0f);
	public static RecycleBHeroIcon create(string image, RecycleBHero h)
	{
		if (!prefab)
		{
			prefab = Resources.Load <GameObject> ("Minigames/Aidgame/Prefabs/RecycleBHeroIcon");
		}
		var Game = RecycleBGame.instance;
		// No icon is made while a hero is held; the caller gets null.
		if (Game.GrabbedHero != null){return null;}
		GameObject g = Instantiate(prefab);
		g.transform.SetParent(Game.InGameGUI.transform.GetChild(0),false);
		var b = g.GetComponent<RecycleBHeroIcon>();
		b.imageObject.overrideSprite = Resources.Load <Sprite> (image);
		// The icon is placed at the screen point two units above the grab node.
		g.transform.position = Camera.main.WorldToScreenPoint(h.GrabPos + b.offset);
		return b;
	}
	int state = 0;
	float timer = 0.5f;
	float fade_out_time = 0.5f;
	void Start()
	{
		state = 0;
		timer = fade_out_time;
		cg = GetComponent<CanvasGroup>();
	}
	void Update()
	{
		RecycleBGame Game = RecycleBGame.instance;
		switch (state)
		{
		case 0:
			if (Game.GrabbedHero != null)
			{
				state = 1;
			}
			break;
		case 1:
			if (cg && fade_out_time > 0.0f)
				cg.alpha = timer / fade_out_time;
			timer -= GameEngine.DT;
			if (timer <= 0.0f)
				Destroy(gameObject);
			break;
		}
	}
}

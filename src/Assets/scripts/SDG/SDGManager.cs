/*
 * Tracks progress through a row of goals, one per sdgIcons entry. Awake rebuilds their states from
 * the saved list. startSDG opens the first locked goal only if none has started. get_dyk hands out
 * facts from the goal in progress and opens the next locked goal once that goal's pack is used up.
 * sdg_completed marks the goal whose index GameEngine gives. Each state change passes the goal's
 * index to LoadSave.save_sdg.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SDGManager : MonoBehaviour
{
	public static SDGManager instance = null;

	public Color[] sdgColors;
	public Sprite[] sdgIcons;
	public string[] sdgTitles;

	public List<sdg_elem> list = new List<sdg_elem>();

	public bool Started
	{
		get { return list.Exists(x => x.state != sdg_state.locked); }
	}

	public bool Completed
	{
		get { return Started && !list.Exists(x => x.state == sdg_state.locked || x.state == sdg_state.inprogress); }
	}

	void Awake()
	{
		instance = this;

		List<int> saved = LoadSave.load_sdg();
		for (int i = 0; i < sdgIcons.Length; i++)
		{
			sdg_elem e = new sdg_elem();
			e.index = i;
			if (DidYouKnowManager.instance)
			{
				e.pack = DidYouKnowManager.instance.create_pack(String.Format("Sdg{0:D2}", i + 1));
			}

			// Saved codes are -1 locked, 100 seen and 1000 completed. Any other value counts the
			// pack facts already used, capped at the pack size: 3 marks the first three entries
			// used. Goals past the end of the saved list stay locked.
			if (i < saved.Count)
			{
				switch (saved[i])
				{
				case -1:
					e.state = sdg_state.locked;
					break;
				case 100:
					e.state = sdg_state.seen;
					break;
				case 1000:
					e.state = sdg_state.completed;
					break;
				default:
					e.state = e.pack != null ? sdg_state.inprogress : sdg_state.seen;
					if (e.pack != null)
					{
						e.pack.used_count = Mathf.Min(saved[i], e.pack.get_count());
						for (int j = 0; j < e.pack.used_count; j++)
						{
							e.pack.list[j].used = true;
						}
					}
					break;
				}
			}
			list.Add(e);
		}
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public void startSDG()
	{
		if (!Started)
		{
			start_next();
		}
	}

	void start_next()
	{
		sdg_elem e = list.Find(x => x.state == sdg_state.locked);
		if (e != null)
		{
			e.state = e.pack != null ? sdg_state.inprogress : sdg_state.seen;
			LoadSave.save_sdg(e.index);
		}
	}

	public string get_dyk(out int sdgIndex)
	{
		sdgIndex = 0;
		sdg_elem e = list.Find(x => x.state == sdg_state.inprogress);
		if (e == null)
			return string.Empty;

		sdgIndex = e.index;
		string text = e.pack != null ? e.pack.get_dyn() : string.Empty;
		// A goal without a pack gives empty text and turns seen at once, so a single call can move
		// straight on to the next goal.
		if (e.pack == null || e.pack.seen())
		{
			e.state = sdg_state.seen;
			start_next();
		}
		LoadSave.save_sdg(e.index);
		return text;
	}

	public void sdg_completed()
	{
		int i = GameEngine.instance.ActSDGIndex;
		if (i >= 0 && i < list.Count)
		{
			list[i].state = sdg_state.completed;
			LoadSave.save_sdg(i);
		}
	}
}

/*
 * Serves "did you know" texts loaded from the Config/Did_you_know JSON, each row giving an Id and
 * its English text. Texts are fetched by exact key or through packs. A pack is a cached group of
 * the items whose key contains the pack name; it hands out its items in shuffled order and
 * reshuffles once all have been used. Packs and the key map share the same item objects, so a used
 * flag set through one path is seen by the other.
 */
using I2.Loc;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class dyn_item
{
	public string key;
	public string text;
	public bool used;
}
public class dyn_pack
{
	public string name;
	public List<dyn_item> list = new List<dyn_item>();
	public int used_count = 0;
	/// <summary>
	/// In-place Fisher-Yates shuffle that also clears every used flag.
	/// </summary>
	public void randomize()
	{
		for (int i = 0; i < list.Count - 1; i++)
		{
			int r = Random.Range(i, list.Count);
			var tmp = list[r];
			list[r] = list[i];
			list[i] = tmp;
			list[i].used = false;
		}
		list[list.Count - 1].used = false;
	}

	public int get_count()
	{
		return list.Count;
	}

	public int get_used_count()
	{
		return used_count;
	}
	public bool seen()
	{
		// True once each item has been handed out at least once; used_count is capped at the list
		// size.
		return used_count >= list.Count;
	}

	/// <summary>
	/// Returns the first unused item and marks it used. Example: with 3 items, the fourth call
	/// finds none unused, reshuffles and returns the first item in the new order.
	/// </summary>
	public string get_dyn()
	{
		if (list.Count == 0)
		{
			return String.Empty;
		}
		foreach (dyn_item item in list)
		{
			if (!item.used)
			{
				item.used = true;
				if (used_count < list.Count)
					used_count++;
				return item.text;
			}
		}
		randomize();
		return get_dyn();
	}
}

public class DidYouKnowManager : MonoBehaviour
{
	public static DidYouKnowManager instance;
	Dictionary<string, dyn_item> dyn_map = new Dictionary<string, dyn_item>();
	List<dyn_item> dyn_list = new List<dyn_item>();
	Dictionary<string, dyn_pack> pack_map = new Dictionary<string, dyn_pack>();
	
	private void Awake()
	{
		// A second manager disables itself and leaves the first as the instance.
		if (instance)
		{
			enabled = false;
			return;
		}
		instance = this;
		load_didyouknows();
	}
	private void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void load_didyouknows()
	{
		TextAsset targetFile = Resources.Load<TextAsset>("Config/Did_you_know");
		if (targetFile == null)
		{
			return;
		}

		JsonData[] jsonFile = JsonMapper.ToObject<JsonData[]>(targetFile.text);
		for (int i = 0; i < jsonFile.Length; ++i)
		{
			string ID = string.Empty;
			string eng = string.Empty;
			WRUtil.TryGetString(jsonFile[i], "Id", ref ID);
			WRUtil.TryGetString(jsonFile[i], "English", ref eng);
			dyn_item item = new dyn_item();
			item.key = ID;
			item.text = eng;
			item.used = false;
			// Ids must be unique, since Dictionary.Add throws on a repeated key.
			dyn_map.Add(ID, item);
			dyn_list.Add(item);
		}
	}

	/// <summary>
	/// Returns the cached pack if one exists. A name that matches no key returns null and is not
	/// cached, so a later call searches again.
	/// </summary>
	public dyn_pack create_pack(string name)
	{
		dyn_pack pack;
		if (pack_map.TryGetValue(name, out pack))
			return pack;

		pack = new dyn_pack();
		pack.name = name;
		pack.list = dyn_list.Where(x => x.key.Contains(name)).ToList();
		if (pack.list == null || pack.list.Count == 0)
		{
			return null;
		}
		pack_map.Add(name, pack);

		return pack;
	}
	public string get_did_you_know(string term)
	{
		dyn_item item;
		if (dyn_map.TryGetValue(term, out item))
		{
			item.used = true;
			return item.text;
		}
		// Unknown keys are returned unchanged.
		return term;
	}

	public string get_did_you_know_from_pack(string packid)
	{
		dyn_pack pack;
		if (pack_map.TryGetValue(packid, out pack))
		{
			return pack.get_dyn();
		}
		// Returns the id itself when create_pack has not built that pack.
		return packid;
	}
}

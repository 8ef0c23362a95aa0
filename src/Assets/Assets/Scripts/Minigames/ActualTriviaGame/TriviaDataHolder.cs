/*
 * Loads trivia questions and puzzle packs from two JSON text assets under Resources when the
 * component wakes, and publishes itself through the static instance. Questions are read first into
 * a flat list. Each pack then takes every question whose id contains the pack id, and is stored in
 * a dictionary keyed by that id. get_pack only returns data after this Awake has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.Analytics;


public class TriviaDataHolder : MonoBehaviour {

	/// <summary>
	/// Filled once by load_trivia_data. The list property hands out this same list object, not a
	/// copy.
	/// </summary>
	List<TriviaData> _list = new List<TriviaData>();
	Dictionary<string,TriviaPackData> triviapack = new Dictionary<string,TriviaPackData>();

	public static TriviaDataHolder instance = null;

	public List<TriviaData> list{
		get{
			return _list;
		}
	}

	/// <summary>
	/// Returns null when no pack has this id, because TryGetValue leaves result at its default on a
	/// miss.
	/// </summary>
	public TriviaPackData get_pack(string id){
		TriviaPackData result ;
		triviapack.TryGetValue(id,out result);
		return result;
	}

	/// <summary>
	/// Assigning instance before loading lets other scripts find the holder. Any later
	/// TriviaDataHolder overwrites it.
	/// </summary>
	void Awake(){
		instance = this;
		load_trivia_data();
	}

	void load_trivia_data(){
		
		TextAsset file = Resources.Load<TextAsset>("Config/Trivia");
		// Each config must be a top-level JSON array of objects. Every element becomes one record.
		JsonData[] json_data = JsonMapper.ToObject<JsonData[]>(file.text);
		for(int i = 0 ; i < json_data.Length ; i++){
			TriviaData _data = new TriviaData();

			WRUtil.TryGetString(json_data[i],"Id",ref _data.id);
			WRUtil.TryGetString(json_data[i],"Title",ref _data.title);
			WRUtil.TryGetString(json_data[i],"Description",ref _data.description);

			// The four answers go into selection slots 0 to 3. TriviaMinigame treats an empty slot
			// 3 as the cue to use TriviaDialog rather than OrderDialog.
			WRUtil.TryGetString(json_data[i],"Selection1",ref _data.selection[0]);
			WRUtil.TryGetString(json_data[i],"Selection2",ref _data.selection[1]);
			WRUtil.TryGetString(json_data[i],"Selection3",ref _data.selection[2]);
			WRUtil.TryGetString(json_data[i],"Selection4",ref _data.selection[3]);

			_list.Add(_data);

		}

		TextAsset pack_file = Resources.Load<TextAsset>("Config/PuzzlePacks");
		JsonData[] pack_json_data = JsonMapper.ToObject<JsonData[]>(pack_file.text);
		for(int i = 0 ; i < pack_json_data.Length ; i++){
			TriviaPackData _data = new TriviaPackData();

			WRUtil.TryGetString(pack_json_data[i],"Id",ref _data.id);
			WRUtil.TryGetString(pack_json_data[i],"Title",ref _data.title);
			WRUtil.TryGetString(pack_json_data[i],"Briefing",ref _data.briefing);
			WRUtil.TryGetInt(pack_json_data[i],"Difficulty",ref _data.difficulty);
			WRUtil.TryGetFloat(pack_json_data[i],"Time_Limit",ref _data.time_limit);
			WRUtil.TryGetInt(pack_json_data[i],"Puzzle_Max",ref _data.puzzle_max);
			WRUtil.TryGetInt(pack_json_data[i],"Reward_Env",ref _data.reward_env);
			WRUtil.TryGetInt(pack_json_data[i],"Reward_Soc",ref _data.reward_soc);
			WRUtil.TryGetInt(pack_json_data[i],"Reward_Eco",ref _data.reward_eco);
			WRUtil.TryGetInt(pack_json_data[i],"Reward_SP",ref _data.reward_spw);
			WRUtil.TryGetInt(pack_json_data[i],"LifePrice",ref _data.life_price_first_play);
			// Set to 0 before the optional read, so the field starts at 0 whatever TriviaData
			// gives it.
			_data.life_price_second_play = 0;
			WRUtil.TryGetInt(pack_json_data[i],"LifePrice 2",ref _data.life_price_second_play);

			WRUtil.TryGetInt(pack_json_data[i],"Tolerance",ref _data.tolerance);

			// This is a substring match, so pack "A1" picks up "A1_2" and also "A10_1". It works
			// only because all questions were loaded above, and it keeps file order.
			_data.trivialist = _list.Where(x => x.id.Contains(_data.id)).ToList();

			// Dictionary.Add throws on a duplicate pack id.
			triviapack.Add(_data.id , _data);
		}

	}
	

}

using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.Analytics;


public class TriviaDataHolder : MonoBehaviour {

	List<TriviaData> _list = new List<TriviaData>();
	Dictionary<string,TriviaPackData> triviapack = new Dictionary<string,TriviaPackData>();

	public static TriviaDataHolder instance = null;

	public List<TriviaData> list{
		get{
			return _list;
		}
	}

	public TriviaPackData get_pack(string id){
		TriviaPackData result ;
		triviapack.TryGetValue(id,out result);
		return result;
	}

	void Awake(){
		instance = this;
		load_trivia_data();
	}

	void load_trivia_data(){
		
		TextAsset file = Resources.Load<TextAsset>("Config/Trivia");
		JsonData[] json_data = JsonMapper.ToObject<JsonData[]>(file.text);
		for(int i = 0 ; i < json_data.Length ; i++){
			TriviaData _data = new TriviaData();

			WRUtil.TryGetString(json_data[i],"Id",ref _data.id);
			WRUtil.TryGetString(json_data[i],"Title",ref _data.title);
			WRUtil.TryGetString(json_data[i],"Description",ref _data.description);

			WRUtil.TryGetString(json_data[i],"Selection1",ref _data.selection[0]);
			WRUtil.TryGetString(json_data[i],"Selection2",ref _data.selection[1]);
			WRUtil.TryGetString(json_data[i],"Selection3",ref _data.selection[2]);
			WRUtil.TryGetString(json_data[i],"Selection4",ref _data.selection[3]);

			_list.Add(_data);

		}

		TextAsset file2 = Resources.Load<TextAsset>("Config/PuzzlePacks");
		JsonData[] json_data2 = JsonMapper.ToObject<JsonData[]>(file2.text);
		for(int i = 0 ; i < json_data2.Length ; i++){
			TriviaPackData _data = new TriviaPackData();

			WRUtil.TryGetString(json_data2[i],"Id",ref _data.id);
			WRUtil.TryGetString(json_data2[i],"Title",ref _data.title);
			WRUtil.TryGetString(json_data2[i],"Briefing",ref _data.briefing);
			WRUtil.TryGetInt(json_data2[i],"Difficulty",ref _data.difficulty);
			WRUtil.TryGetFloat(json_data2[i],"Time_Limit",ref _data.time_limit);
			WRUtil.TryGetInt(json_data2[i],"Puzzle_Max",ref _data.puzzle_max);
			WRUtil.TryGetInt(json_data2[i],"Reward_Env",ref _data.reward_env);
			WRUtil.TryGetInt(json_data2[i],"Reward_Soc",ref _data.reward_soc);
			WRUtil.TryGetInt(json_data2[i],"Reward_Eco",ref _data.reward_eco);
			WRUtil.TryGetInt(json_data2[i],"Reward_SP",ref _data.reward_spw);
			WRUtil.TryGetInt(json_data2[i],"LifePrice",ref _data.life_price_first_play);
			_data.life_price_second_play = 0;
			WRUtil.TryGetInt(json_data2[i],"LifePrice 2",ref _data.life_price_second_play);

			WRUtil.TryGetInt(json_data2[i],"Tolerance",ref _data.tolerance);

			_data.trivialist = _list.Where(x => x.id.Contains(_data.id)).ToList();

			triviapack.Add(_data.id , _data);
		}

	}
	

}

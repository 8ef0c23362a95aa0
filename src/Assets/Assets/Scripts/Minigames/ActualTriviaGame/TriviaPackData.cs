/*
 * Holds a trivia pack's settings and its question list: briefing, difficulty, time limit, puzzle
 * count, four rewards, two life prices and tolerance.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriviaPackData {
	public string id;
	public string title;
	public string briefing;
	public int difficulty;
	public float time_limit;
	public int puzzle_max;
	public int reward_env;
	public int reward_soc;
	public int reward_eco;
	public int reward_spw;
	public int life_price_first_play;
	public int life_price_second_play;
	public int tolerance;
	public List<TriviaData> trivialist = new List<TriviaData>();
}

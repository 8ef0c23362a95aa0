/*
 * Plays one trivia pack as a minigame. Start fetches the pack named by situationID, shuffles
 * question order and opens the first dialog. Each dialog's finish callback counts the result and
 * opens the next one, until the count is reached. Update counts down the pack's time limit and
 * writes timer and counter text borrowed from the current dialog. game_finished and AbortGame both
 * build a ResourceBundle and hand it to GameEngine.missionFinished. game_finished scores the run,
 * while AbortGame always reports zero rewards.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;



public class TriviaMinigame : Minigame
{
	TriviaDialog td;
	OrderDialog od;

	public TriviaDialog triviaDialogPrefab;
	public OrderDialog orderDialogPrefab;



	public Text timer_text = null;
	public Text counter_text = null;

	public override Canvas canvas{
		get{
			return null;
		}
	}

	/// <summary>
	/// add_dialog here pairs with remove_dialog in OnDisable.
	/// </summary>
	public override void OnEnable()
	{	
		base.OnEnable();
		if (GameEngine.instance)
		{
			GameEngine.instance.add_dialog();
			if (GameEngine.minigame_generator && GameEngine.minigame_generator.chapter)
			{
				GameEngine.instance.zoomInOutChapterWalker(true, GameEngine.minigame_generator.chapter.walker, new Vector3(2.8f, 0, 0.8f), false);
			}
		}
	}

	public override void OnDisable()
	{
		base.OnDisable();
		if (GameEngine.instance)
		{
			GameEngine.instance.remove_dialog();
		}
	}

    List<int> randomIds = new List<int>();
    TriviaPackData packdata;
    public override void Start()
    {
        base.Start();
        // TriviaDataHolder must have run its Awake already. An unknown situationID yields null,
        // and the next line then throws.
        packdata = TriviaDataHolder.instance.get_pack(this.situationID);

        // A puzzle_max of 0 or less means every question in the pack. Otherwise it caps the count,
        // e.g. puzzle_max 5 with 8 questions gives 5, and with 3 questions gives 3.
        trivia_count = packdata.puzzle_max > 0 ? Mathf.Min(packdata.puzzle_max, packdata.trivialist.Count) : packdata.trivialist.Count;
        
        for (int i = 0; i < packdata.trivialist.Count; ++i)
        {
            randomIds.Add(i);
        }
        // Fisher–Yates shuffle: the integer Random.Range excludes its max, so slot i swaps with a
        // random slot in [i, Count). With 3 questions, slot 0 picks from 0..2 and slot 1 from
        // 1..2.
        for (int i = 0; i < packdata.trivialist.Count - 1; ++i)
        {
            int rand = UnityEngine.Random.Range(i, packdata.trivialist.Count);
            int tmp = randomIds[i];
            randomIds[i] = randomIds[rand];
            randomIds[rand] = tmp;
        }
        index = 0;
        // A time_limit of 0 or less means no limit. Update only counts down a positive timer, and
        // start_dialog hides the timer text.
        timer = packdata.time_limit;
        start_dialog();
    }

    float timer;

    int trivia_count;

    int index;
    int failcount;

    /// <summary>
    /// Removes any open dialog before reporting, so no dialog outlives the minigame.
    /// </summary>
    void game_finished(bool success) {
        if (od)
        {
            GameEngine.Destroy(od.gameObject);
        }
        if (td)
        {
            GameEngine.Destroy(td.gameObject);
        }
        List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>();
        ResourceBundle resBundle = new ResourceBundle(list);

        resBundle.maxScore = 100;

        // Unreached questions count as failures. With 10 questions and a timeout at index 6 after
        // 1 miss, failcount becomes 5.
        failcount += trivia_count - index;

        // The rank threshold is the score reached with exactly tolerance misses. For example, 10
        // questions with tolerance 2 gives 80.
        int threestar = (int)((float)resBundle.maxScore * (float)(trivia_count - packdata.tolerance) / (float)trivia_count);
        resBundle.ranks = new int[] { threestar };

        // Percentage of questions answered correctly, e.g. 10 questions with 3 fails gives 70.
        int perc = (int)((float)resBundle.maxScore * (float)(trivia_count - failcount) / (float)trivia_count);

        list.Add(new KeyValuePair<string, int>("Result Percentage", perc));

        // Pillar rewards are paid only on success, and only when the generator's Rank is 0 or the
        // generator is the SDG trivia game. Every other case writes zeros.
        if (success && GameEngine.minigame_generator && (GameEngine.minigame_generator.Rank == 0 || GameEngine.minigame_generator == GameEngine.instance.SDG_TriviaGame))
        {
            resBundle.pillarScores[WRResource.Type.Planet] = packdata.reward_env;
            resBundle.pillarScores[WRResource.Type.Manpower] = packdata.reward_soc;
            resBundle.pillarScores[WRResource.Type.Assets] = packdata.reward_eco;
            resBundle.pillarScores[WRResource.Type.SuperPower] = packdata.reward_spw;
            
        }
        else
        {
            resBundle.pillarScores[WRResource.Type.Planet] = 0;
            resBundle.pillarScores[WRResource.Type.Manpower] = 0;
            resBundle.pillarScores[WRResource.Type.Assets] = 0;
			resBundle.pillarScores[WRResource.Type.SuperPower] = 0;
        }
        if (GameEngine.instance)
        {
            GameEngine.instance.missionFinished(resBundle);
        }
    }
    /// <summary>
    /// Once index reaches trivia_count, the game ends and succeeds if misses stay within tolerance.
    /// Otherwise it shows the shuffled question at index. Always returns false.
    /// </summary>
    bool start_dialog() {
        
        if (index >= trivia_count)
        { //Minigame missionFinished
            game_finished(failcount <= packdata.tolerance);

        }
        else {
            int rand_index = randomIds[index];
            // An empty fourth answer selects the TriviaDialog prefab, and a filled one selects
            // OrderDialog.
            if (string.IsNullOrEmpty(packdata.trivialist[rand_index].selection[3])) {
                td = GameEngine.Instantiate<TriviaDialog>(triviaDialogPrefab);
                td.gameObject.SetActive(true);
                // The callback advances index, records a miss and recurses into start_dialog, so
                // the questions chain without any loop. td is then reassigned to the next dialog.
                td.finishDelegates += (bool succ) => {
                    index++;
                    if (!succ)
                    {
                        failcount++;
                    }
                    start_dialog();
                };
                td.create(packdata.trivialist[rand_index]);

                // Adopting the dialog's text fields makes Update write into whichever dialog is
                // visible.
                if (td.timer_text)
                {
                    this.timer_text = td.timer_text;
                }
                if (td.counter_text)
                {
                    this.counter_text = td.counter_text;
                }
            }
            else {
                od = GameEngine.Instantiate<OrderDialog>(orderDialogPrefab);
                od.gameObject.SetActive(true);
                od.finishDelegates += (bool succ) => {
                    index++;
                    if (!succ)
                    {
                        failcount++;
                    }
                    start_dialog();
                };
                od.create(packdata.trivialist[rand_index]);

                if (od.timer_text)
                {
                    this.timer_text = od.timer_text;
                }
                if (od.counter_text)
                {
                    this.counter_text = od.counter_text;
                }
            }

            if (timer_text)
                timer_text.enabled = (timer > 0);
        }

            
        return false;
    }
    
	/// <summary>
	/// When the timer first drops to 0 or below it is clamped to 0. That stops the countdown, so
	/// game_finished(false) fires only once from here.
	/// </summary>
	public override void Update ()
	{
		base.Update ();
        if (timer > 0) {
            timer -= GameEngine.DT;
            if (timer <= 0)
            {
                timer = 0;
                game_finished(false);
            }
        }

        if (timer_text)
        {
            float time = timer;
            // For example, 125.7 seconds gives minutes 2 and seconds 5, shown as "02:05".
            int minutes = (int)(time/60);
            int seconds = (int)(time- minutes*60);
            timer_text.text = string.Format("{0:D2}:{1:D2}",minutes,seconds);

        }

        if (counter_text)
        {
            // index is zero-based, so it is shown plus one, e.g. "1/10" for the first question.
            counter_text.text = string.Format("{0:D}/{1:D}",index+1,trivia_count);
        }
    }

    /// <summary>
    /// Uses the same rank threshold as game_finished but adds no "Result Percentage" entry and sets
    /// no rewards.
    /// </summary>
    public override void AbortGame()
    {
        List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>();
        ResourceBundle resBundle = new ResourceBundle(list);

        resBundle.maxScore = 100;

        int threestar = (int)((float)resBundle.maxScore * (float)(trivia_count - packdata.tolerance) / (float)trivia_count);
        resBundle.ranks = new int[] { threestar };

        resBundle.pillarScores[WRResource.Type.Planet] = 0;
        resBundle.pillarScores[WRResource.Type.Manpower] = 0;
        resBundle.pillarScores[WRResource.Type.Assets] = 0;

        if (od)
        {
            GameEngine.Destroy(od.gameObject);
        }
        if (td)
        {
            GameEngine.Destroy(td.gameObject);
        }

        if (GameEngine.instance)
        {
            GameEngine.instance.missionFinished(resBundle);
        }

    }
}

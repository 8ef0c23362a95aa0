/*
 * A chapter entry that stays locked until the chapter's other minigames hold starCountToUnlock
 * stars between them, and shows progress as "count/target". It then plays minigameList entries in
 * shuffled rounds. Each finished play records statistics and copies the next entry's type and
 * situation into the inherited fields.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[System.Serializable]
public class MinigameLaunchData {
    public MinigameTest.Type type = MinigameTest.Type.Rescue;
    public string situationID = "s1";
}

public class RandomMinigameLauncher : MinigameTest {
    public List<MinigameLaunchData> minigameList = new List<MinigameLaunchData>();
    private List<int> play_order = new List<int>();
    int next_minigame_index = 0;

    public int starCountToUnlock = 1;
    public Text text;

    public override void SetRank(int r, ResourceBundle score) {
        play_count++;
        LoadSave.resource_changed();
        GameEngine.instance.MissionPlayed();
        GameEngine.instance.PlayedGrindMission++;
        if (r > 0) {
            GameEngine.instance.MissionSucceeded();
            GameEngine.instance.SucceededGrindMission++;
        }
        TrackingController.instance.mission_completed(this, r, score);
        set_next_minigame();
    }

    void check_chapter(bool forced = false) {
        // Update calls this every frame, but it only works while locked; Start forces one check.
        if (!locked && !forced) return;
        int starCount = 0;
        foreach (MinigameTest t in chapter.minigame_list) {
            if (t is RandomMinigameLauncher) continue;
            starCount += t.Rank;
        }

        if (starCount >= starCountToUnlock) {
            unlock();
            if (minigameList.Count > 0) {
                set_next_minigame();
            }
            
            if(text)
                text.transform.parent.gameObject.SetActive(false);
        } else {
            if (text) {
                text.text = starCount.ToString() + "/" + starCountToUnlock.ToString();
            }
        }
    }

    void set_next_minigame() {
        if (minigameList.Count == 0) return;
        // Needs play_order built first, which Start does. After the last entry of a round, it
        // reshuffles and passes the entry just chosen, so the next round does not open with it.
        int selected = play_order[next_minigame_index];
        type = minigameList[selected].type;
        situationID = minigameList[selected].situationID;
            
        next_minigame_index += 1;
        if (next_minigame_index >= minigameList.Count) {
            create_random_order(play_order[play_order.Count - 1]);
        }
    }

    void create_random_order(int last = -1) {
        play_order.Clear();
        for (int i = 0; i < minigameList.Count; ++i) {
            play_order.Add(i);
        }
        // Fisher-Yates shuffle: each position swaps with a random position at or after it.
        for (int i = 0; i<minigameList.Count; ++i) {
            int index = Random.Range(i, minigameList.Count);
            int tmp = play_order[index];
            play_order[index] = play_order[i];
            play_order[i] = tmp;
        }

        // For example, with three entries, last 2 and order [2,0,1], position 0 swaps with
        // position 1 or 2.
        if (minigameList.Count > 1 && play_order[0] == last) {
            int index = Random.Range(1, minigameList.Count);
            int tmp = play_order[index];
            play_order[index] = play_order[0];
            play_order[0] = tmp;
        }

        next_minigame_index = 0;
    }

    public override void Start() {
        base.Start();
        create_random_order(-1);
        check_chapter(true);
        // If the forced check left it locked, an entry is still chosen so type and situationID are
        // set.
        if (locked)
            set_next_minigame();
    }

    public override void Update() {
        base.Update();
        check_chapter();
    }
}

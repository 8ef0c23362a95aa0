/*
 * On click, reports the mission as finished to GameEngine with a null argument, if an engine
 * exists.
 */
using UnityEngine;

public class MinigameMissionScoreButtonScript : MonoBehaviour {

    public void onButtonClick()
    {
        if (GameEngine.instance)
            GameEngine.instance.missionFinished(null);
    }
}

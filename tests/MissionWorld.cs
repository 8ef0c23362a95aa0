// A minigame played on the world map: started from its tile or loaded as GameEngine.startMission loads a mission, waited
// on with the player's commands, evaluated; the exceptions it throws counted apart from the map's.
public abstract class MissionWorld : World
{
    /// <summary>
    /// Engine.Exceptions.Count once the map is ready; any exception past this index belongs to the
    /// minigame.
    /// </summary>
    int mapExceptions;

    // The map a minigame starts from, past what it may open with (a cutscene, a tutorial: a touch takes a step of them
    // away, as a player does) unless told not to tap. What was thrown so far is the map's, not the minigame's.
    protected void MinigameMap(bool tapPastItsOpening = true)
    {
        Map();
        // At most 15 taps, a second apart. The loop stops as soon as no cutscene runs and no
        // dialog is active.
        if (tapPastItsOpening)
            for (int i = 0; i < 15 && (Cutscene.cutscene_running || GameEngine.instance._isDialogActive); i++)
            {
                host.Execute("tap 20,20");
                host.Execute("wait 1");
            }
        // This is taken after the taps, so whatever the opening throws is counted as the map's.
        mapExceptions = Engine.Exceptions.Count;
    }

    protected void NoExceptionsInTheMinigame() { Assert.Empty(Engine.Exceptions.Skip(mapExceptions)); }

    // The tile (under Map) tapped and its start dialog's Start clicked.
    protected void StartFromTile(string tile)
    {
        host.Execute("tap Map/" + tile);
        host.Execute("click StartDialog(Clone)/Window/Start");
    }

    // A mission loaded the way GameEngine.startMission loads it: the tile (under Map) and situation set, the scene added.
    protected static void LoadMission(string scene, string tile, string situation)
    {
        // The tile path is relative to mapHolder, e.g. "Chapter 2/Tile 3", and that object must
        // carry a MinigameTest.
        GameEngine.instance.setGenerator(GameEngine.instance.mapHolder.transform.Find(tile).GetComponent<MinigameTest>(), situation);
        GameEngine.instance.MinigameSceneName = scene;
        // The load is additive, so the map scene stays loaded beside the minigame.
        SceneManager.LoadScene(scene, LoadSceneMode.Additive);
    }

    // ... and a moment later the map hidden, as during a minigame.
    protected void StartMission(string scene, string tile, string situation)
    {
        LoadMission(scene, tile, situation);
        host.Execute("wait 0.1");
        foreach (var go in GameEngine.instance._gameObjectsToHideDuringMinigame) go.SetActive(false);
    }

    protected void WaitFor(Func<bool> done, float seconds = 40, float step = 0.5f)
    {
        // Formatted invariantly, so a step of 0.5 is always sent as "wait 0.5" whatever the
        // culture. done() is checked once more after the loop, so a timeout fails the test.
        for (float t = 0; t < seconds && !done(); t += step) host.Execute(FormattableString.Invariant($"wait {step}"));
        Assert.True(done());
    }

    // The tutorial overlay (MINIGAME/`name`(Clone)) comes after the start; a touch takes it away.
    protected void PastTutorial(string name, float seconds = 40)
    {
        WaitFor(() => GameObject.Find("MINIGAME/" + name + "(Clone)") != null, seconds);
        host.Execute("tap 20,20");
    }

    // A person of the minigame dragged by the head to a spot.
    protected void Drag(MinigameCharacter who, string spot) { host.Execute("drag " + who.name + "/Model/Hip/Head " + spot); }

    // The evaluation once it shows (within `seconds`) and has played for `played` seconds: its texts.
    protected string[] Evaluation(float seconds = 60, float played = 8)
    {
        WaitFor(() => GameObject.Find("EvalDialog(Clone)") != null, seconds);
        host.Execute(FormattableString.Invariant($"wait {played}"));
        return EvaluationTexts();
    }

    // Each text of the evaluation dialog as "its object's name: the text".
    protected static string[] EvaluationTexts()
    {
        return GameObject.Find("EvalDialog(Clone)").GetComponentsInChildren<Text>().Select(t => t.gameObject.name + ": " + t.text).ToArray();
    }
}

using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// J26 (AidB distribution): the visitors of a situation, one at a time, from the queue through registration, an offer and
// the exit, played with the player's commands from the map's tile (or loaded as GameEngine.startMission loads a mission).
public class AidBTests : World
{
    Host host;
    int mapExceptions;

    static AidBDistributionGame Game { get { return AidBDistributionGame.instance; } }

    // A save with chapter 2 open, the map past what it may open with.
    void Map()
    {
        PlayerPrefs.SetInt("Resource/Level", 2);
        foreach (var chapter in new[] { "Chapter 1", "Chapter 2" })
        {
            PlayerPrefs.SetInt(chapter + "/isactive", 1);
            PlayerPrefs.SetInt(chapter + "/cutsceneplayed", 1);
        }
        PlayerPrefs.SetInt("Chapter 2/Tile 1/locked", 0);
        host = new Host("world_map_test", 0, PrefsFile);
        host.Execute("wait 3");
        for (int i = 0; i < 15 && (Cutscene.cutscene_running || GameEngine.instance._isDialogActive); i++)
        {
            host.Execute("tap 20,20");
            host.Execute("wait 1");
        }
        mapExceptions = Engine.Exceptions.Count;
    }

    // The mission loaded as GameEngine.startMission loads it, past the tutorial overlay.
    void Mission(string situation)
    {
        Map();
        GameEngine.instance.setGenerator(GameEngine.instance.mapHolder.transform.Find("Chapter 2/Tile 1").GetComponent<MinigameTest>(), situation);
        GameEngine.instance.MinigameSceneName = "aid_b_minigame";
        SceneManager.LoadScene("aid_b_minigame", LoadSceneMode.Additive);
        host.Execute("wait 0.1");
        foreach (var go in GameEngine.instance._gameObjectsToHideDuringMinigame) go.SetActive(false);
        PastTutorial();
    }

    void PastTutorial()
    {
        WaitFor(() => GameObject.Find("MINIGAME/AidB Tutorial(Clone)") != null);
        host.Execute("tap 20,20");
    }

    void WaitFor(Func<bool> done, float seconds = 40, float step = 0.5f)
    {
        for (float t = 0; t < seconds && !done(); t += step) host.Execute(FormattableString.Invariant($"wait {step}"));
        Assert.True(done());
    }

    // The visitor who came to the queue spot and is being served.
    AidBDistributionHero Playing()
    {
        AidBDistributionHero h = null;
        WaitFor(() => (h = Game.playing_hero) != null && h.State == AidBDistributionHero.eState.onspot);
        host.Execute("wait 2");
        return h;
    }

    void Drag(AidBDistributionHero h, string spot) { host.Execute("drag " + h.mc.name + "/Model/Hip/Head " + spot); }

    void On(AidBDistributionHero h, string spot)
    {
        WaitFor(() => h.ActSlot != null && h.ActSlot.name == spot && h.State == AidBDistributionHero.eState.onspot, 10);
    }

    // What the speech bubbles say.
    static string[] Said()
    {
        return GameObject.Find("MINIGAME/Canvas").GetComponentsInChildren<SpeechBubble_v2>().Select(b => b.text.text.Replace("\n", "")).ToArray();
    }

    static string TextAt(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

    string[] Evaluation()
    {
        WaitFor(() => GameObject.Find("EvalDialog(Clone)") != null, 60);
        host.Execute("wait 8");
        return GameObject.Find("EvalDialog(Clone)").GetComponentsInChildren<Text>().Select(t => t.gameObject.name + ": " + t.text).ToArray();
    }

    [Fact]
    public void J26_EveryVisitorRegisteredGivenAnOfferAndSentOutReachesTheEvaluationWithTheBars()
    {
        Map();
        host.Execute("tap Map/Chapter 2/Tile 1");
        host.Execute("click StartDialog(Clone)/Window/Start");
        PastTutorial();
        Assert.All(Game.koofa, k => Assert.True(Vector3.Distance(k.spline.m_Points.Last(), k.transform.position) < 0.01f));

        var boy = Playing();
        Assert.Equal("boy", boy.mc.name);
        Assert.Equal(new[] { "The flood took our house. I am so hungry!", "Poor little one!", "He needs a drink, too.", "Is he hurt?", "Come to the desk, young man." }, Said());
        Drag(boy, "Registration");
        On(boy, "Registration");
        host.Execute("wait 2");
        Assert.Equal(new[] { "I am Tom, nine years old.", "Hot soup and bread for you!", "Clean water, as much as you can carry!", "Let me look at that scratch." }, Said());
        Drag(boy, "Food");
        On(boy, "Food");
        host.Execute("wait 3");
        Assert.Equal("1", TextAt("MINIGAME/Canvas/Stock/Food Stock/Count"));
        Assert.Equal("2", TextAt("MINIGAME/Canvas/Bars/Manpower Bar/Text"));
        Assert.Equal("done", GameObject.Find("MINIGAME/Canvas/Character HUDs/AidBHeroIcon(Clone)/Image").GetComponent<Image>().overrideSprite.name);
        Drag(boy, "Exit");
        WaitFor(() => boy.State == AidBDistributionHero.eState.exitwalkout, 5, 0.1f);
        Assert.True(boy.mc.anim.IsPlaying("walkhappy"));
        Assert.Contains("Thank you, I am full now!", Said());
        host.Execute("wait 1.5");
        Assert.True(boy == null);
        Assert.Equal(new[] { "One hungry child less." }, Said());

        foreach (var (who, offer) in new[] { ("grandma", "Water"), ("nurse", "Medicine") })
        {
            var h = Playing();
            Assert.Equal(who, h.mc.name);
            Drag(h, "Registration");
            On(h, "Registration");
            host.Execute("wait 2");
            Drag(h, offer);
            On(h, offer);
            host.Execute("wait 3");
            Drag(h, "Exit");
        }
        var eval = Evaluation();
        Assert.Contains("Score Text(Clone): Base Score: 60", eval);
        Assert.Contains(eval, t => t.StartsWith("Score Text(Clone): Time Bonus: ") && int.Parse(t.Split(' ').Last()) > 0);
        Assert.Equal(new[] { "4", "4", "4" }, new[] { "Planet", "Manpower", "Assets" }.Select(p => TextAt("EvalDialog(Clone)/Window/Rewards/" + p + "/Text")));
        host.Execute("tap 640,360");
        host.Execute("wait 1");
        host.Execute("click EvalDialog(Clone)/Window/Done");
        host.Execute("wait 3");
        Assert.Equal(3, PlayerPrefs.GetInt("Chapter 2/Tile 1/rank"));
        Assert.Empty(Engine.Exceptions.Skip(mapExceptions));
    }

    // A visitor goes only where the rules let them: not to an offer or the exit before registration, not to an offer whose
    // vendor made no pitch, not off an offer before it is handed out (refused, they stay or walk back); taking an offer
    // leaves only its vendor registered; the next visitor comes only once the registrator's reaction to the last is over.
    [Fact]
    public void SpotsRefuseWhomTheRulesKeepOutAndTheNextVisitorWaitsForTheRegistrator()
    {
        Mission("s1");
        var boy = Playing();
        Drag(boy, "Food");
        On(boy, "Queue Spot");
        Drag(boy, "Exit");
        On(boy, "Queue Spot");
        Assert.False(boy.Distributed);
        Assert.False(Game.koofa[0].register);
        Assert.Equal("2", TextAt("MINIGAME/Canvas/Stock/Food Stock/Count"));

        Drag(boy, "Registration");
        On(boy, "Registration");
        host.Execute("wait 2");
        Assert.Equal(new[] { true, true, true, false }, Game.koofa.Select(k => k.register));
        Drag(boy, "Water");
        On(boy, "Water");
        Assert.Equal(new[] { false, true, false, false }, Game.koofa.Select(k => k.register));
        Drag(boy, "Exit");
        Assert.Equal("Water", boy.ActSlot.name);
        Assert.Equal(AidBDistributionHero.eState.onspot, boy.State);
        host.Execute("wait 2");
        Assert.Equal("1", TextAt("MINIGAME/Canvas/Stock/Water Stock/Count"));
        Drag(boy, "Exit");
        WaitFor(() => boy == null, 5);
        Assert.True(Game.exitdyn != null);
        Assert.Null(Game.playing_hero);
        Assert.True(Game.koofa.All(k => !k.register));
        WaitFor(() => Game.queue.queuespot.Occupier != null || Game.exitdyn == null, 10, 0.1f);
        Assert.Null(Game.queue.queuespot.Occupier);

        var grandma = Playing();
        Drag(grandma, "Registration");
        On(grandma, "Registration");
        host.Execute("wait 2");
        Assert.False(Game.koofa[2].register);
        Drag(grandma, "Medicine");
        On(grandma, "Registration");
        Assert.False(grandma.Satisfied);
        Assert.Empty(Engine.Exceptions.Skip(mapExceptions));
    }

    // A time limit ends the game with whom it served; below the first rank the bars earn the pillars nothing.
    [Fact]
    public void ATimeLimitEndsTheGameAndBelowTheFirstRankTheBarsEarnNothing()
    {
        Mission("s2");
        var boy = Playing();
        Drag(boy, "Registration");
        On(boy, "Registration");
        host.Execute("wait 2");
        Drag(boy, "Food");
        On(boy, "Food");
        host.Execute("wait 3");
        Assert.Equal("1", TextAt("MINIGAME/Canvas/Bars/Manpower Bar/Text"));
        var eval = Evaluation();
        Assert.True(Game == null);
        Assert.Contains("Score Text(Clone): Base Score: 10", eval);
        Assert.DoesNotContain(eval, t => t.Contains("Time Bonus"));
        Assert.Contains("Text: Try again!", eval);
        Assert.Null(GameObject.Find("EvalDialog(Clone)/Window/Rewards/Manpower"));
        Assert.Empty(Engine.Exceptions.Skip(mapExceptions));
    }
}

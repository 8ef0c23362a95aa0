// J26 (AidB distribution): the visitors of a situation, one at a time, from the queue through registration, an offer and
// the exit, played with the player's commands from the map's tile (or loaded as GameEngine.startMission loads a mission).
public class AidBTests : MissionWorld
{
    /// <summary>
    /// Read anew on every use, because the instance goes away once the game ends (the time-limit
    /// test checks Game == null).
    /// </summary>
    static AidBDistributionGame Game { get { return AidBDistributionGame.instance; } }

    // A save with chapter 2 open, the map past what it may open with.
    void SavedMap()
    {
        ChapterTwoOpen("Tile 1");
        MinigameMap();
    }

    // The mission loaded as GameEngine.startMission loads it, past the tutorial overlay.
    void Mission(string situation)
    {
        SavedMap();
        StartMission("aid_b_minigame", "Chapter 2/Tile 1", situation);
        PastTutorial("AidB Tutorial");
    }

    // The visitor who came to the queue spot and is being served.
    AidBDistributionHero Playing()
    {
        AidBDistributionHero h = null;
        // The lambda keeps the visitor it saw, so the caller gets the one that was on the spot
        // when the wait ended.
        WaitFor(() => (h = Game.playing_hero) != null && h.State == AidBDistributionHero.eState.onspot);
        host.Execute("wait 2");
        return h;
    }

    void Drag(AidBDistributionHero h, string spot) { Drag(h.mc, spot); }

    void On(AidBDistributionHero h, string spot)
    {
        // Also used after a refused drag, to check the visitor stayed on or walked back to the
        // named spot.
        WaitFor(() => h.ActSlot != null && h.ActSlot.name == spot && h.State == AidBDistributionHero.eState.onspot, 10);
    }

    // What the speech bubbles say.
    static string[] Said()
    {
        // Line breaks are dropped so that wrapped bubble text compares as one sentence.
        return GameObject.Find("MINIGAME/Canvas").GetComponentsInChildren<SpeechBubble_v2>().Select(b => b.text.text.Replace("\n", "")).ToArray();
    }

    [Fact]
    public void J26_EveryVisitorRegisteredGivenAnOfferAndSentOutReachesTheEvaluationWithTheBars()
    {
        SavedMap();
        StartFromTile("Chapter 2/Tile 1");
        PastTutorial("AidB Tutorial");
        // Past the tutorial, every k has walked to the last point of its spline, within 0.01.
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
        // == rather than Assert.Null: the visitor's object is destroyed, not nulled, once it has
        // walked out.
        Assert.True(boy == null);
        Assert.Equal(new[] { "One hungry child less." }, Said());

        // Each visitor comes only after the previous one has left, and each takes a different
        // offer.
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
        Claim();
        // The rank is saved under the tile's own key.
        Assert.Equal(3, PlayerPrefs.GetInt("Chapter 2/Tile 1/rank"));
        NoExceptionsInTheMinigame();
    }

    // A visitor goes only where the rules let them: not to an offer or the exit before registration, not to an offer whose
    // vendor made no pitch, not off an offer before it is handed out (refused, they stay or walk back); taking an offer
    // leaves only its vendor registered; the next visitor comes only once the registrator's reaction to the last is over.
    [Fact]
    public void SpotsRefuseWhomTheRulesKeepOutAndTheNextVisitorWaitsForTheRegistrator()
    {
        Mission("s1");
        var boy = Playing();
        // Before registration, both the offer and the exit refuse the boy, and he stays on the
        // queue spot.
        Drag(boy, "Food");
        On(boy, "Queue Spot");
        Drag(boy, "Exit");
        On(boy, "Queue Spot");
        Assert.False(boy.Distributed);
        Assert.False(Game.koofa[0].register);
        // Nothing was handed out, so the food count is unchanged.
        Assert.Equal("2", TextAt("MINIGAME/Canvas/Stock/Food Stock/Count"));

        Drag(boy, "Registration");
        On(boy, "Registration");
        host.Execute("wait 2");
        // Registration gets a pitch from the first three k, not from the fourth.
        Assert.Equal(new[] { true, true, true, false }, Game.koofa.Select(k => k.register));
        Drag(boy, "Water");
        On(boy, "Water");
        // Taking Water leaves only its vendor, k[1], registered.
        Assert.Equal(new[] { false, true, false, false }, Game.koofa.Select(k => k.register));
        // The exit refuses him until the water is handed out.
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
        // This ends on the first of the two: the queue spot still being empty proves nobody
        // arrived while exitdyn was set.
        WaitFor(() => Game.queue.queuespot.Occupier != null || Game.exitdyn == null, 10, 0.1f);
        Assert.Null(Game.queue.queuespot.Occupier);

        var grandma = Playing();
        Drag(grandma, "Registration");
        On(grandma, "Registration");
        host.Execute("wait 2");
        // k[2] made no pitch, so Medicine refuses her and she walks back to Registration.
        Assert.False(Game.koofa[2].register);
        Drag(grandma, "Medicine");
        On(grandma, "Registration");
        Assert.False(grandma.Satisfied);
        NoExceptionsInTheMinigame();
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
        // One visitor served gives a Manpower of 1 here, against 2 in the full situation.
        Assert.Equal("1", TextAt("MINIGAME/Canvas/Bars/Manpower Bar/Text"));
        var eval = Evaluation();
        Assert.True(Game == null);
        Assert.Contains("Score Text(Clone): Base Score: 10", eval);
        // There is no time bonus when the time runs out.
        Assert.DoesNotContain(eval, t => t.Contains("Time Bonus"));
        Assert.Contains("Text: Try again!", eval);
        // Below the first rank, the Manpower row is not shown at all.
        Assert.Null(GameObject.Find("EvalDialog(Clone)/Window/Rewards/Manpower"));
        NoExceptionsInTheMinigame();
    }
}

// J23 (the parts every minigame shares), J24 (Aid distribution), J25 (Recycle) and J32 (the smog interlude), played with
// the player's commands on the map: from the tile, or loaded as GameEngine.startMission loads a mission.
public class AidTests : MissionWorld
{
    /// <summary>
    /// Each name here is a spot to drag to, and its index is the index into a visitor's
    /// neededAmounts and consumedAmounts in Serve, so the order must match the game's product
    /// order.
    /// </summary>
    static readonly string[] Goods = { "Food", "Water", "Medicine" };
    /// <summary>
    /// The recycle bins, indexed the same way as Goods when Serve is given them in J25.
    /// </summary>
    static readonly string[] Bins = { "Paper", "Glass", "Plastic", "Metal" };

    /// <summary>
    /// The recycle mission is also driven through this instance: J25 reads its heroes, HalszamGUI
    /// and ProductMaxAmounts.
    /// </summary>
    static AidDistributionGame Game { get { return AidDistributionGame.instance; } }

    void FromTile(string tile)
    {
        MinigameMap();
        StartFromTile("Chapter 1/" + tile);
    }

    void Mission(string scene, string tile, string situation)
    {
        MinigameMap();
        StartMission(scene, tile, situation);
    }

    /// <summary>
    /// Watches only the first queue. The assignment inside the lambda keeps the occupier that met
    /// the condition, so the visitor returned is the one that has finished walking onto the spot.
    /// </summary>
    AidDistributionHero OnQueueSpot()
    {
        AidDistributionHero h = null;
        WaitFor(() => (h = Game.queue[0].queuespot.Occupier) != null && h.State == AidDistributionHero.eState.onspot);
        return h;
    }

    void Drag(AidDistributionHero h, string spot) { Drag(h.mc, spot); }

    /// <summary>
    /// Used after a drag the spot should refuse: waits up to 10 seconds for the visitor to stand
    /// again on a spot of type T.
    /// </summary>
    void BackOn<T>(AidDistributionHero h) where T : AidSpot { WaitFor(() => h.ActSlot is T && h.State == AidDistributionHero.eState.onspot, 10); }

    /// <summary>
    /// Registration is judged done by the Distributed flag, not by where the visitor stands.
    /// </summary>
    void Register(AidDistributionHero h)
    {
        Drag(h, "Registration");
        WaitFor(() => h.Distributed, 10);
    }

    // Each need at its goods until it is met, then out.
    void Serve(AidDistributionHero h, string[] goods)
    {
        // Needs of zero are skipped, so the visitor is never dragged to goods they don't need.
        // Each wait lasts up to 10 seconds, until the consumed amount reaches the needed one. Only
        // after that is the visitor sent to the exit.
        for (int i = 0; i < goods.Length; i++)
            if (h.neededAmounts[i] > 0)
            {
                int k = i;
                Drag(h, goods[i]);
                WaitFor(() => h.consumedAmounts[k] >= h.neededAmounts[k], 10);
            }
        Drag(h, "Exit");
    }

    [Fact]
    public void J23_StartDialogGoTutorialAndPauseWhoseAbortEndsWithAnEmptyResult()
    {
        FromTile("Tile 1");
        var bubble = "MINIGAME/Canvas/SpeechBubble_v2(Clone)/Body/Text";
        // Waits until the bubble exists and its text ends with its last word before comparing it.
        // Line breaks are removed for the comparison.
        WaitFor(() => GameObject.Find(bubble) != null && TextAt(bubble).EndsWith("first."));
        Assert.Equal("Welcome to the aid station! Register everyone first.", TextAt(bubble).Replace("\n", ""));
        Assert.NotNull(Game.dialog_hero);
        // The GO text stays hidden until the tutorial is passed.
        Assert.False(Game.gotext.activeSelf);
        PastTutorial("Aid Tutorial");
        Assert.True(Game.gotext.activeSelf);
        Assert.True(PlayerPrefs.GetInt("AidTutorialPlayTime") > 400000);
        host.Execute("wait 0.1");
        Assert.Null(GameObject.Find("MINIGAME/Aid Tutorial(Clone)"));

        // Escape pauses and Resume unpauses. A second pause is then ended through Abort, which
        // leads to the evaluation.
        host.Execute("key Escape");
        host.Execute("wait 1");
        Assert.True(GameEngine.paused);
        host.Execute("click MINIGAME/PauseDialog(Clone)/Window/Resume");
        host.Execute("wait 1");
        Assert.False(GameEngine.paused);
        host.Execute("key Escape");
        host.Execute("wait 1");
        host.Execute("click MINIGAME/PauseDialog(Clone)/Window/Abort");
        var eval = Evaluation();
        // An aborted game removes the MINIGAME root, and its evaluation has no score lines, only
        // the retry text.
        Assert.Null(GameObject.Find("MINIGAME"));
        Assert.DoesNotContain(eval, t => t.StartsWith("Score Text"));
        Assert.Contains("Text: Try again!", eval);
        NoExceptionsInTheMinigame();
    }

    [Fact]
    public void J23_TheTutorialComesAgainOnlyAfter24Hours()
    {
        Mission("recycle_minigame", "Chapter 2/Tile 2", "s1");
        PastTutorial("Recycle Tutorial");
        Game.AbortGame();
        host.Execute("wait 1");
        // Restarted at once, the mission skips the tutorial and shows the GO text.
        StartMission("recycle_minigame", "Chapter 2/Tile 2", "s1");
        host.Execute("wait 5");
        Assert.True(Game.gotext.activeSelf);
        Assert.Null(GameObject.Find("MINIGAME/Recycle Tutorial(Clone)"));
        Game.AbortGame();
        host.Execute("wait 1");
        // Moves the stored hour of the last Recycle tutorial back by 24, so the next start counts
        // a full day as passed.
        Minigame.last_tutorial_play_hours[(int)MinigameTest.Type.Recycle] -= 24;
        StartMission("recycle_minigame", "Chapter 2/Tile 2", "s1");
        PastTutorial("Recycle Tutorial");
        NoExceptionsInTheMinigame();
    }

    [Fact]
    public void J24_AWholeAidSituationPlayedByDragsReachesTheEvaluation()
    {
        FromTile("Tile 1");
        PastTutorial("Aid Tutorial");
        // Four visitors. A nasty one is registered, then dragged to Exit, which is refused and
        // puts them back on the distributor spot, and is then sent to Security.
        for (int served = 0; served < 4; served++)
        {
            var h = OnQueueSpot();
            Register(h);
            if (!h.Nasty) Serve(h, Goods);
            else
            {
                Drag(h, "Exit");
                BackOn<AidDistributorSpot>(h);
                Drag(h, "Security");
            }
        }
        // Only the first three products are compared, rounded to two decimals.
        Assert.Equal(new[] { 1f, 0.5f, 0.5f }, Game.ProductMaxAmounts.Take(3).Select(a => (float)Math.Round(a, 2)));
        var eval = Evaluation();
        Assert.Contains("Score Text(Clone): Base Score: 400", eval);
        Assert.Contains("Score Text(Clone): Resource Bonus: 40", eval);
        Assert.Contains(eval, t => t.StartsWith("Score Text(Clone): Time Bonus: ") && int.Parse(t.Split(' ').Last()) > 200);
        Assert.Equal(new[] { "Text: 6", "Text: 2", "Text: 2" }, new[] { "Planet", "Manpower", "Assets" }.Select(p => "Text: " + TextAt("EvalDialog(Clone)/Window/Rewards/" + p + "/Text")));
        Assert.NotNull(GameObject.Find("EvalDialog(Clone)/Window/Success Bar/Stars/Star 3/Gold"));
        NoExceptionsInTheMinigame();
    }

    [Fact]
    public void SpotsTakeOnlyWhomTheyAcceptAndTheGuardWatchesTheTroubleMaker()
    {
        Mission("aiddistributionminigame", "Chapter 1/Tile 1", "s1");
        PastTutorial("Aid Tutorial");
        var parked = OnQueueSpot();
        // A visitor parked on the Waiting spot can't be sent to goods from there. They stay on the
        // waiting spot and consume nothing.
        Drag(parked, "Waiting");
        BackOn<AidWaitingSpot>(parked);
        Drag(parked, "Food");
        BackOn<AidWaitingSpot>(parked);
        Assert.Equal(0f, parked.consumedAmounts.Sum());

        var guard = GameObject.Find("MINIGAME/Spots/Security Guy").GetComponent<Animator>();
        // Starts with the parked visitor, then takes each next one from the queue. It serves the
        // peaceful ones and stops at the first nasty visitor, after that visitor has left the
        // heroes.
        for (var h = parked; ; h = OnQueueSpot())
        {
            Register(h);
            if (!h.Nasty) { Serve(h, Goods); continue; }
            host.Execute("wait 0.1");
            Assert.True(Game.NastyAround);
            Assert.True(guard.GetBool("nasty"));
            Drag(h, "Exit");
            BackOn<AidDistributorSpot>(h);
            Drag(h, "Security");
            WaitFor(() => !Game.NastyAround, 5);
            Assert.False(guard.GetBool("nasty"));
            WaitFor(() => !Game.heroes.Contains(h), 10);
            break;
        }
        NoExceptionsInTheMinigame();
    }

    [Fact]
    public void FastForwardWhileHeldAndATimeLimitReachedScoresNothing()
    {
        // Situation s3 has a time limit.
        Mission("aiddistributionminigame", "Chapter 1/Tile 1", "s3");
        PastTutorial("Aid Tutorial");
        var h = OnQueueSpot();
        Register(h);
        Serve(h, Goods);
        WaitFor(() => !Game.heroes.Contains(h), 5);
        Assert.True(Game.GameTime < 25);
        float before = Game.GameTime;
        // Holding fast forward for one second moves game time on by about four seconds. Game speed
        // is back to 1 once the button is released.
        host.Execute("hold MINIGAME/Canvas/Fast Forward 1");
        Assert.InRange(Game.GameTime - before, 3.8f, 4.4f);
        Assert.Equal(1f, GameEngine.GameSpeed);
        // With the time limit reached, the evaluation shows no score and the success slider sits
        // at 0.
        var eval = Evaluation();
        Assert.DoesNotContain(eval, t => t.StartsWith("Score Text"));
        Assert.Contains("Text: Try again!", eval);
        Assert.Equal(0f, GameObject.Find("EvalDialog(Clone)/Window/Success Bar/Slider").GetComponent<Slider>().value);
        NoExceptionsInTheMinigame();
    }

    [Fact]
    public void J25_RecycleWhoGivesUpDumpsGarbageAndCostsAFish()
    {
        Mission("recycle_minigame", "Chapter 2/Tile 2", "s1");
        PastTutorial("Recycle Tutorial");
        // The first visitor is left unserved and gives up on their own. A garbage pile appears,
        // and HalszamGUI shows the sum of that visitor's needed amounts.
        var quitter = OnQueueSpot();
        WaitFor(() => !Game.heroes.Contains(quitter));
        Assert.True(GameObject.Find("MINIGAME/Garbage Piles/Pile 1") != null);
        Assert.Equal(quitter.neededAmounts.Sum().ToString(), Game.HalszamGUI.text);
        float units = 0;
        for (int served = 0; served < 2; served++)
        {
            var h = OnQueueSpot();
            Register(h);
            // In Recycle, Exit right after registration is refused as well, and the visitor
            // returns to the distributor spot.
            Drag(h, "Exit");
            BackOn<AidDistributorSpot>(h);
            Serve(h, Bins);
            // The base score is 100 per unit served: for example, 3 and 4 units give "Base Score:
            // 700".
            units += h.neededAmounts.Sum();
        }
        // Every product's maximum amount reads 10000 in this mission, and the evaluation has no
        // resource bonus.
        Assert.All(Game.ProductMaxAmounts, a => Assert.Equal(10000f, a));
        var eval = Evaluation();
        Assert.Contains("Score Text(Clone): Base Score: " + units * 100, eval);
        Assert.DoesNotContain(eval, t => t.Contains("Resource Bonus"));
        NoExceptionsInTheMinigame();
    }

    [Fact]
    public void J32_SmogIsWipedByDragsAndHoldsThePeopleMeanwhile()
    {
        Mission("aiddistributionminigame", "Chapter 1/Grind", "s2");
        PastTutorial("Aid Tutorial");
        // The smog starts with 100 pieces while the engine's dialog flag is on.
        WaitFor(() => SmogGame.instance != null && SmogGame.instance._elements.Count == 100 && GameEngine.instance._isDialogActive, 10);
        var h = OnQueueSpot();
        Drag(h, "Registration");
        // While the smog is up, a drag to Registration leaves the visitor on the queue spot.
        Assert.Same(Game.queue[0].queuespot, h.ActSlot);
        // A wipe of more than a tenth fades the title out slowly (0.15 a second), once.
        host.Execute("drag Smog Piece(Clone) 640,360");
        host.Execute("wait 1");
        Assert.InRange(SmogGame.instance.title_text.GetComponent<CanvasGroup>().alpha, 0.7f, 0.9f);
        // Up to 20 more wipes until no pieces remain. The smog game then goes away within 3
        // seconds, the dialog flag clears and registration works again.
        for (int i = 0; i < 20 && SmogGame.instance != null && SmogGame.instance._elements.Count > 0; i++)
            host.Execute("drag Smog Piece(Clone) 640,360");
        WaitFor(() => SmogGame.instance == null, 3);
        Assert.False(GameEngine.instance._isDialogActive);
        Register(h);
        NoExceptionsInTheMinigame();
    }
}

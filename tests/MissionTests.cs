// J06, J07, J08, J10, J11, J12 and J31: a mission from its map tile through the Trivia minigame to the evaluation.
public class MissionTests : World
{
    /// <summary>
    /// Rows whose text is in this list count as right answers; any other row is taken as a wrong
    /// one.
    /// </summary>
    static readonly string[] Right = { "About two billion", "Dry rice" };
    /// <summary>
    /// The right top-down order of the rows in the ordering puzzle; Sort places them by these
    /// texts.
    /// </summary>
    static readonly string[] Order = { "Queue up", "Register", "Receive the aid", "Go home" };

    /// <summary>
    /// Looks up the MinigameTest on a child of Map/Chapter 1 by name; a missing child makes
    /// GameObject.Find return null, and the GetComponent call then throws.
    /// </summary>
    static MinigameTest Tile(string name) { return GameObject.Find("Map/Chapter 1/" + name).GetComponent<MinigameTest>(); }
    /// <summary>
    /// Name of the main texture on the tile's token stone, or null through ?. when the material has
    /// no texture.
    /// </summary>
    static string Stone(string tile) { return Tile(tile).tokenStone.GetComponent<Renderer>().sharedMaterial.mainTexture?.name; }

    /// <summary>
    /// Taps Tile 3, the Trivia tile in these tests, and presses Start on its dialog; the waits give
    /// the dialog and then the minigame time to appear.
    /// </summary>
    void StartTrivia()
    {
        host.Execute("tap Map/Chapter 1/Tile 3");
        host.Execute("wait 1");
        host.Execute("click StartDialog(Clone)/Window/Start");
        host.Execute("wait 2");
    }

    // Answers what is left of pack s1: the questions right but the first `wrong` of them, the rows dragged into order.
    void PlayTrivia(int wrong)
    {
        // The assignment in the condition keeps the order dialog for the body, and the loop ends
        // only when neither dialog is left, so it answers every remaining question whatever the
        // pack holds.
        for (GameObject order; (order = GameObject.Find("OrderDialog(Clone)")) != null || GameObject.Find("TriviaDialog(Clone)") != null; )
        {
            if (order != null)
            {
                Sort();
                host.Execute("click OrderDialog(Clone)/Window/Done");
            }
            else
            {
                // Post-decrement counts the wrong answers down: with wrong = 1 the first check is
                // 1 <= 0, false, so a wrong answer is clicked and wrong drops to 0; every later
                // question gets 0 <= 0, true. The ordering puzzle takes none of them.
                bool right = wrong-- <= 0;
                // First throws if no row of the wanted kind is shown.
                var answer = GameObject.Find("TriviaDialog(Clone)").GetComponent<TriviaDialog>().rows
                    .First(b => Right.Contains(b.GetComponentInChildren<Text>().text) == right);
                host.Execute("click TriviaDialog(Clone)/Window/" + answer.name);
            }
            // The 1.5-second wait lets the next dialog replace the answered one before the loop
            // checks again.
            host.Execute("wait 1.5");
        }
    }

    // Drags the rows of the ordering puzzle into the right order, top down.
    void Sort()
    {
        var dialog = GameObject.Find("OrderDialog(Clone)").GetComponent<OrderDialog>();
        // Positions are fixed from the top down; each pass reads dialog.rows again after the
        // previous drag and its wait, so the row at p is compared with the order as it stands
        // then.
        for (int p = 0; p < Order.Length; p++)
        {
            var row = dialog.rows.First(r => r.GetComponentInChildren<Text>().text == Order[p]);
            // A row already in its place is not dragged.
            if (row != dialog.rows[p])
                host.Execute("drag OrderDialog(Clone)/Window/" + row.name + " OrderDialog(Clone)/Window/" + dialog.rows[p].name);
            host.Execute("wait 0.5");
        }
    }

    [Fact]
    public void J06_TileTapShowsTheStartDialogAndStartSpendsALifeAndLoadsTheMinigame()
    {
        Saved(1, 3, 3);
        Map();
        // The Start dialog for Tile 3 shows the quiz text, difficulty 2 on the slider, a price of
        // one life, and no superpower button.
        host.Execute("tap Map/Chapter 1/Tile 3");
        host.Execute("wait 1");
        Assert.Equal("Water and food quiz", TextAt("StartDialog(Clone)/Window/Title"));
        Assert.Equal("Answer the questions and put the steps in order.", TextAt("StartDialog(Clone)/Window/Description"));
        Assert.Equal(2f, GameObject.Find("StartDialog(Clone)/Window/Difficulty").GetComponent<Slider>().value);
        Assert.Equal("-1", TextAt("StartDialog(Clone)/Window/Life Price/Text"));
        Assert.Null(GameObject.Find("StartDialog(Clone)/Window/Superpower"));

        host.Execute("click StartDialog(Clone)/Window/Start");
        host.Execute("wait 1");
        // Start spends one life, leaving 4, and writes that count to the LifeCount pref at once.
        Assert.Equal(4, LifeSystem.instance.Life);
        Assert.Equal(4, PlayerPrefs.GetInt("LifeCount"));
        // The triviagame scene loads while the Map object stays present, and the first of three
        // questions is shown.
        Assert.True(SceneManager.GetSceneByName("triviagame").isLoaded);
        Assert.NotNull(GameObject.Find("MINIGAME").GetComponent<TriviaMinigame>());
        Assert.NotNull(GameObject.Find("Map"));
        Assert.Equal("1/3", TextAt("TriviaDialog(Clone)/Window/Counter"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J07_TheResultIsEvaluatedAddedRankedSavedAndKept()
    {
        Saved(1, 3, 3);
        Map();
        StartTrivia();
        // One wrong answer out of three gives 66 percent, two thirds truncated.
        PlayTrivia(1);
        host.Execute("wait 3");
        Assert.Null(GameObject.Find("MINIGAME"));
        Assert.Equal("Result Percentage: 66", TextAt("EvalDialog(Clone)/Window/Score Text(Clone)"));
        // Done stays hidden until the tap; after it and 2.5 seconds the bar shows one gold star, a
        // x1.5 multiplier and 4 Planet.
        Assert.Null(GameObject.Find("EvalDialog(Clone)/Window/Done"));
        host.Execute("tap 640,360");
        host.Execute("wait 2.5");
        Assert.NotNull(GameObject.Find("EvalDialog(Clone)/Window/Success Bar/Stars/Star 1/Gold"));
        Assert.Null(GameObject.Find("EvalDialog(Clone)/Window/Success Bar/Stars/Star 2"));
        Assert.Equal("x1.5", TextAt("EvalDialog(Clone)/Multiplier(Clone)"));
        Assert.Equal("4", TextAt("EvalDialog(Clone)/Window/Rewards/Planet/Text"));
        Assert.Equal("Claim", TextAt("EvalDialog(Clone)/Window/Done"));
        host.Execute("click EvalDialog(Clone)/Window/Done");
        host.Execute("wait 3");

        // Claiming pays the 4 Planet and 1 superpower, ranks Tile 3 at 3, turns its stone green
        // and unlocks Tile 4.
        Assert.Equal(4, Resource(WRResource.Type.Planet));
        Assert.Equal(1, Resource(WRResource.Type.SuperPower));
        Assert.Equal(3, Tile("Tile 3").Rank);
        Assert.Equal(3f, Tile("Tile 3").star.value);
        Assert.Equal("token_unlocked_green", Stone("Tile 3"));
        Assert.False(Tile("Tile 4").locked);
        Assert.Equal("token_unlocked", Stone("Tile 4"));
        Assert.Equal(1, GameEngine.instance.SucceededTriviaMission);
        // After this claim the Facebook offer opens and the rate-us dialog does not.
        Assert.NotNull(GameObject.Find("FacebookOfferingDialog(Clone)"));
        Assert.Null(GameObject.Find("RateUsDialog(Clone)"));

        // A restart must bring back the rank, the unlocked Tile 4, the Planet and the
        // played-mission count.
        Map();
        Assert.Equal(3, Tile("Tile 3").Rank);
        Assert.False(Tile("Tile 4").locked);
        Assert.Equal(4, Resource(WRResource.Type.Planet));
        Assert.Equal(1, GameEngine.instance.PlayedTriviaMission);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J08_SuperpowerSolvesTheTileAtOnceOrOffersTheShop()
    {
        Saved(3);
        PlayerPrefs.SetInt("Resource/Superpower", 1);
        Map();
        int scenes = SceneManager.sceneCount;
        host.Execute("tap Map/Chapter 1/Tile 1");
        host.Execute("wait 1");
        // Using the superpower asks for confirmation with its cost of one.
        host.Execute("click StartDialog(Clone)/Window/Superpower");
        host.Execute("wait 1");
        Assert.Equal("It will cost 1 superpower", TextAt("AreYouSureDialog(Clone)/Window/Description"));
        host.Execute("click AreYouSureDialog(Clone)/Window/Yes");
        host.Execute("wait 2");
        // The scene count is unchanged, so no minigame scene was loaded; the tile is still solved
        // and pays 20 Planet.
        Assert.Equal(scenes, SceneManager.sceneCount);
        Claim();
        Assert.Equal(3, Tile("Tile 1").Rank);
        Assert.Equal(20, Resource(WRResource.Type.Planet));
        Assert.Equal(0, Resource(WRResource.Type.SuperPower));
        Assert.False(Tile("Tile 2").locked);

        host.Execute("wait 3");
        host.Execute("tap Map/Chapter 1/Tile 2");
        host.Execute("wait 1");
        host.Execute("click StartDialog(Clone)/Window/Superpower");
        host.Execute("wait 1");
        // With the superpower now at 0, the same button offers to buy some, and Yes opens the
        // purchase dialog while Tile 2 stays unranked.
        Assert.Equal("You don't have enough Superpower, do you want to buy some?", TextAt("AreYouSureDialog(Clone)/Window/Description"));
        host.Execute("click AreYouSureDialog(Clone)/Window/Yes");
        host.Execute("wait 1");
        Assert.NotNull(GameObject.Find("PurchaseDialog(Clone)"));
        Assert.Equal(0, Tile("Tile 2").Rank);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J10_GrindTileOpensAtItsStarCountAndPicksTheNextMissionEachPlay()
    {
        Saved(3, 2);
        PlayerPrefs.SetInt("Resource/Superpower", 5);
        Map();
        var grind = (RandomMinigameLauncher)Tile("Grind");
        // Grind is locked and its lock reads 2 of 3, so a tap opens no Start dialog.
        Assert.True(grind.locked);
        Assert.Equal("2/3", TextAt("Map/Chapter 1/Grind/Lock/Text"));
        host.Execute("tap Map/Chapter 1/Grind");
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("StartDialog(Clone)"));

        // Setting Tile 1's rank pref to 3 and restarting unlocks Grind and removes its lock
        // object.
        PlayerPrefs.SetInt("Chapter 1/Tile 1/rank", 3);
        Map();
        grind = (RandomMinigameLauncher)Tile("Grind");
        Assert.False(grind.locked);
        Assert.Null(GameObject.Find("Map/Chapter 1/Grind/Lock"));
        var played = new System.Collections.Generic.List<string>();
        var console = Console.Out;
        var printed = new System.IO.StringWriter();
        // Console output is captured so the tracking lines printed for each completed Grind
        // mission can be read back.
        Console.SetOut(printed);
        for (int i = 0; i < 3; i++)
        {
            played.Add(grind.type + " " + grind.situationID);
            Solve("Map/Chapter 1/Grind");
            // A level-up during the loop is dismissed, and 8 seconds are waited before the next
            // play.
            if (GameObject.Find("LevelupDialog(Clone)")) { host.Execute("click LevelupDialog(Clone)/Window/OK"); host.Execute("wait 8"); }
        }
        Console.SetOut(console);
        // Each "Tracking: mission_completed Grind" line is split on spaces, and tokens 3 and 4
        // must match the recorded type and situationID, e.g. "Aid s1", in the same order as
        // played.
        Assert.Equal(played, printed.ToString().Split('\n').Where(l => l.StartsWith("Tracking: mission_completed Grind ")).Select(l => string.Join(" ", l.Split(' ').Skip(3).Take(2))));
        // Two distinct missions, with no two consecutive plays alike, means three plays go A, B,
        // A.
        Assert.Equal(2, played.Distinct().Count());
        Assert.True(played[0] != played[1] && played[1] != played[2]);
        Assert.Equal(3, GameEngine.instance.PlayedGrindMission);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J11_FullPillarsLevelUpRevealTheNextChapterAndRefillLives()
    {
        Saved(1, 3, 3);
        // With 8 of each resource, the rewards of a perfect Trivia run fill the pillars.
        PlayerPrefs.SetInt("Resource/Planet", 8);
        PlayerPrefs.SetInt("Resource/Manpower", 8);
        PlayerPrefs.SetInt("Resource/Assets", 8);
        Map();
        StartTrivia();
        PlayTrivia(0);
        Claim();
        // Claiming raises the level to 2, empties Planet and reveals chapter 2, while the lives
        // stay at 4 until the level-up dialog is closed.
        Assert.Equal(2, LevelupSystem.instance.ActLevel);
        Assert.Equal("2", TextAt("LevelupDialog(Clone)/Window/New Level"));
        Assert.Equal(0, Resource(WRResource.Type.Planet));
        Assert.NotNull(GameObject.Find("Map/Chapter 2"));
        Assert.Equal(4, LifeSystem.instance.Life);

        // The Facebook offer is dismissed before OK is clicked on the level-up dialog.
        host.Execute("click FacebookOfferingDialog(Clone)/Window/Later");
        host.Execute("click LevelupDialog(Clone)/Window/OK");
        host.Execute("wait 8");
        Assert.Equal(5, LifeSystem.instance.Life);
        Assert.Equal(2, PlayerPrefs.GetInt("Resource/Level"));
        // The superpower is the 1 paid by the mission, as in J07, plus 5 from the level-up.
        Assert.Equal(1 + 5, Resource(WRResource.Type.SuperPower));
        Assert.Empty(Engine.Exceptions);
    }

    // J11 branch: a level that reveals no chapter but has a camera target still plays its cutscene and refills the lives.
    [Fact]
    public void J11_ALevelWithoutAChapterStillPlaysItsCutsceneAndRefillsLives()
    {
        Saved(2, 3, 3);
        foreach (var p in new[] { "Planet", "Manpower", "Assets" }) PlayerPrefs.SetInt("Resource/" + p, 18);
        Map();
        // Index 2 is level 3, which the claim below reaches; it gets chapter 2 as a camera target
        // and borrows level 2's cutscene.
        var level3 = LevelupSystem.instance.levelupData[2];
        level3.cameraTarget = GameObject.Find("Map/Chapter 2");
        level3.cutscene = LevelupSystem.instance.levelupData[1].cutscene;
        StartTrivia();
        PlayTrivia(0);
        Claim();
        Assert.Equal(3, LevelupSystem.instance.ActLevel);
        Assert.Equal(4, LifeSystem.instance.Life);

        host.Execute("click FacebookOfferingDialog(Clone)/Window/Later");
        host.Execute("click LevelupDialog(Clone)/Window/OK");
        host.Execute("wait 8");
        Assert.Equal(5, LifeSystem.instance.Life);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J12_LivesRegenerateBetweenRunsAndTheHudCountsDown()
    {
        Saved(1);
        PlayerPrefs.SetInt("LifeCount", 0);
        // LastSaveDate is stored as the string of DateTime.ToBinary; 25 minutes back with no lives
        // must load as 2 lives, a timer between 290 and 300 seconds, and the same count in the
        // pref.
        PlayerPrefs.SetString("LastSaveDate", DateTime.Now.AddMinutes(-25).ToBinary().ToString());
        Map();
        Assert.Equal(2, LifeSystem.instance.Life);
        Assert.Equal(2, PlayerPrefs.GetInt("LifeCount"));
        // The timer text is parsed as minutes and two-digit seconds; 5 seconds of waiting must
        // lower it by 4 to 6.
        var before = TimeSpan.ParseExact(TextAt("HUD/Lives/Timer"), @"m\:ss", null);
        Assert.InRange(before.TotalSeconds, 290, 300);
        host.Execute("wait 5");
        var after = TimeSpan.ParseExact(TextAt("HUD/Lives/Timer"), @"m\:ss", null);
        Assert.InRange((before - after).TotalSeconds, 4, 6);

        // A restart before the next life keeps the time already run towards it.
        Map();
        Assert.Equal(2, LifeSystem.instance.Life);
        Assert.InRange(TimeSpan.ParseExact(TextAt("HUD/Lives/Timer"), @"m\:ss", null).TotalSeconds, 285, 300);

        // So does a restart after a life is used meanwhile.
        LifeSystem.instance.use_life();
        Map();
        Assert.Equal(1, LifeSystem.instance.Life);
        Assert.InRange(TimeSpan.ParseExact(TextAt("HUD/Lives/Timer"), @"m\:ss", null).TotalSeconds, 285, 300);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J31_TriviaMarksTheAnswersCountsTheTimeAndScoresWhatIsLeftAsWrong()
    {
        Saved(1, 3, 3);
        Map();
        StartTrivia();
        var timer = TextAt("TriviaDialog(Clone)/Window/Timer");
        // The first row not in Right is clicked; it must turn red at once.
        var wrong = GameObject.Find("TriviaDialog(Clone)").GetComponent<TriviaDialog>().rows
            .First(b => !Right.Contains(b.GetComponentInChildren<Text>().text));
        host.Execute("click TriviaDialog(Clone)/Window/" + wrong.name);
        Assert.Equal(Color.red, wrong.GetComponentInChildren<Text>().color);
        host.Execute("wait 1.5");
        // After the wrong answer, question 2 of 3 is the ordering puzzle, and its timer has moved
        // on from the first reading.
        Assert.Equal("2/3", TextAt("OrderDialog(Clone)/Window/Counter"));
        Assert.NotEqual(timer, TextAt("OrderDialog(Clone)/Window/Timer"));
        var rows = GameObject.Find("OrderDialog(Clone)").GetComponent<OrderDialog>().rows;
        Sort();
        host.Execute("click OrderDialog(Clone)/Window/Done");
        // Once Done is pressed, every correctly sorted row turns green.
        Assert.All(rows, r => Assert.Equal(Color.green, r.GetComponentInChildren<Text>().color));
        host.Execute("wait 1.5");
        Assert.Equal("3/3", TextAt("TriviaDialog(Clone)/Window/Counter"));

        // 120 seconds run the timer out on question 3: the scene unloads, Minigame.instance is
        // cleared, and the unanswered question counts as wrong, so 1 right of 3 gives 33 percent
        // and a failure.
        host.Execute("wait 120");
        Assert.False(SceneManager.GetSceneByName("triviagame").isLoaded);
        Assert.Null(Minigame.instance);
        Assert.Equal("Result Percentage: 33", TextAt("EvalDialog(Clone)/Window/Score Text(Clone)"));
        Assert.Equal("Try again!", TextAt("EvalDialog(Clone)/Window/Failure/Text"));
        Assert.Empty(Engine.Exceptions);
    }

    // J07 with a pack whose limit is none (0: all its questions) or more than its questions: each is asked once and scored.
    [Fact]
    public void APackLimitOfNoneOrOverItsQuestionsAsksThemAllAndScoresThem()
    {
        foreach (int limit in new[] { 0, 5 })
        {
            Saved(1, 3, 3);
            Map();
            // The limit is set after the map loads and before Start, so the run reads it; with 0
            // or 5 the three questions are each asked once, and one wrong still gives 66.
            TriviaDataHolder.instance.get_pack("s1").puzzle_max = limit;
            StartTrivia();
            PlayTrivia(1);
            host.Execute("wait 3");
            Assert.Equal("Result Percentage: 66", TextAt("EvalDialog(Clone)/Window/Score Text(Clone)"));
        }
        Assert.Empty(Engine.Exceptions);
    }

    // J06 branches: a locked tile angers the walker; too few lives open BuyLifeDialog (a life bought there lets the mission
    // start); another minigame than Trivia hides the map while it runs.
    [Fact]
    public void StartIsRefusedOnALockedTileAndWithTooFewLives()
    {
        Saved(1);
        PlayerPrefs.SetInt("LifeCount", 0);
        PlayerPrefs.SetInt("Resource/Superpower", 1);
        Map();
        Engine.RegisterScene("aiddistributionminigame", () => new GameObject("MINIGAME"));
        host.Execute("tap Map/Chapter 1/Tile 2");
        host.Execute("wait 0.2");
        Assert.Null(GameObject.Find("StartDialog(Clone)"));
        // Tapping the locked Tile 2 opens no dialog and plays the walker's angry animation.
        Assert.True(GameObject.Find("Map/Chapter 1/Walker").GetComponent<ChapterWalker>().MC.anim.IsPlaying("angry"));

        host.Execute("wait 2");
        host.Execute("tap Map/Chapter 1/Tile 1");
        host.Execute("wait 1");
        host.Execute("click StartDialog(Clone)/Window/Start");
        host.Execute("wait 1");
        // With no lives, Start opens the buy dialog at 0 of 5 and loads no scene.
        Assert.Equal("0/5", TextAt("BuyLifeDialog(Clone)/Window/Lives"));
        Assert.Equal(1, SceneManager.sceneCount);
        // Buy One spends the only superpower for one life, and a second Start spends that life.
        host.Execute("click BuyLifeDialog(Clone)/Window/Buy One");
        host.Execute("wait 1");
        Assert.Equal(1, LifeSystem.instance.Life);
        Assert.Equal(0, Resource(WRResource.Type.SuperPower));
        host.Execute("click StartDialog(Clone)/Window/Start");
        host.Execute("wait 2");
        Assert.Equal(0, LifeSystem.instance.Life);
        Assert.NotNull(GameObject.Find("MINIGAME"));
        // GameObject.Find skips inactive objects, so a null Map means it is hidden while this
        // minigame runs.
        Assert.Null(GameObject.Find("Map"));
        Assert.Empty(Engine.Exceptions);
    }

    // J07/J31 branches: more wrong answers than the pack tolerates fail the mission; a tile already won pays nothing again.
    [Fact]
    public void FailedOrReplayedTriviaPaysNothing()
    {
        Saved(1, 3, 3);
        Map();
        StartTrivia();
        // Two wrong answers are more than the pack allows, so the run fails.
        PlayTrivia(2);
        host.Execute("tap 640,360");
        Assert.Equal("Try again!", TextAt("EvalDialog(Clone)/Window/Failure/Text"));
        Claim();
        Assert.Equal(0, Tile("Tile 3").Rank);
        // The failed claim leaves Tile 3 unranked and Tile 4 locked, pays no Planet and sets the
        // tile's tryharder pref to 1.
        Assert.Equal(1, PlayerPrefs.GetInt("Chapter 1/Tile 3/tryharder"));
        Assert.True(Tile("Tile 4").locked);
        Assert.Equal(0, Resource(WRResource.Type.Planet));

        Saved(1, 3, 3, 3);
        Map();
        host.Execute("tap Map/Chapter 1/Tile 3");
        host.Execute("wait 1");
        // A tile already won shows No Reward instead of a life price, and replaying it costs no
        // life and pays no Planet.
        Assert.NotNull(GameObject.Find("StartDialog(Clone)/Window/No Reward"));
        Assert.Null(GameObject.Find("StartDialog(Clone)/Window/Life Price"));
        int lives = LifeSystem.instance.Life;
        host.Execute("click StartDialog(Clone)/Window/Start");
        host.Execute("wait 2");
        PlayTrivia(0);
        Claim();
        Assert.Equal(3, Tile("Tile 3").Rank);
        Assert.Equal(0, Resource(WRResource.Type.Planet));
        Assert.Equal(lives, LifeSystem.instance.Life);
        Assert.Empty(Engine.Exceptions);
    }

    // J07/J08 rule: a better rank on a tile already won is saved at once (MinigameTest.SetRank).
    [Fact]
    public void AnImprovedRankIsSavedAtOnce()
    {
        Saved(3, 1);
        PlayerPrefs.SetInt("Resource/Superpower", 1);
        Map();
        // Solving Tile 1 raises its rank to 3, and the restart must still find 3.
        Solve("Map/Chapter 1/Tile 1");
        Assert.Equal(3, Tile("Tile 1").Rank);

        Map();
        Assert.Equal(3, Tile("Tile 1").Rank);
        Assert.Empty(Engine.Exceptions);
    }
}

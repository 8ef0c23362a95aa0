// J30 (the Calendar minigame), played with the player's commands: from its tile on the map, or loaded as
// GameEngine.startMission loads a mission (situation s2 has no start dialog).
public class CalendarTests : MissionWorld
{
    /// <summary>
    /// The property reads CalendarBGame.instance on every use instead of caching it, so each access
    /// sees the instance of the mission that is loaded now.
    /// </summary>
    static CalendarBGame Game { get { return CalendarBGame.instance; } }
    static string Left(string task) { var t = GameObject.Find("CalendarElement " + task + "/Left"); return t != null ? t.GetComponent<Text>().text : null; }
    /// <summary>
    /// The day comes first and the slot second, so Cell(3, 2) gives "CalendarSlot d3,s2". Preset
    /// cards are named with the same "d2,s1" form.
    /// </summary>
    static string Cell(int d, int s) { return "CalendarSlot d" + d + ",s" + s; }
    /// <summary>
    /// The slot must exist, or GetComponent is called on null and throws. The result is the task
    /// name of the card on the slot, or null when the slot is empty.
    /// </summary>
    static string OnCell(int d, int s) { var e = GameObject.Find(Cell(d, s)).GetComponent<CalendarBSlot>()._elementOnMe; return e != null ? e._task._name : null; }
    /// <summary>
    /// The bars always come in the order planet, manpower, assets, and every Bars() assertion below
    /// compares against three numbers in that order.
    /// </summary>
    static float[] Bars() { return new[] { Game.planetBar, Game.manpowerBar, Game.assetsBar }.Select(b => b.Value).ToArray(); }

    // The map with chapter 2 open (its unlock cutscene seen).
    void SavedMap()
    {
        ChapterTwoOpen("Tile 4");
        Map();
    }

    /// <summary>
    /// Loads the mission directly with a situation key instead of tapping the tile, so no start
    /// dialog is involved. The one-second wait lets the mission set up before its state is read.
    /// </summary>
    void Situation(string situation)
    {
        SavedMap();
        LoadMission("calendargame_b", "Chapter 2/Tile 4", situation);
        host.Execute("wait 1");
    }

    void Drag(string card, string to) { host.Execute("drag " + card + " " + to); }

    // The evaluation's texts once it shows (looked for up to 10 seconds, without failing there) and has played for 8.
    string[] Evaluated()
    {
        // The loop polls at most 20 times, 0.5 s apart, which is 10 s, and stops early once
        // EvalDialog appears. If the dialog never shows, the method carries on and the caller's
        // assertions on the texts are what fail.
        for (int i = 0; i < 20 && GameObject.Find("EvalDialog(Clone)") == null; i++) host.Execute("wait 0.5");
        host.Execute("wait 8");
        return EvaluationTexts();
    }

    [Fact]
    public void J30_FromItsTileTheWeekIsPlannedAndScored()
    {
        SavedMap();
        host.Execute("tap Map/Chapter 2/Tile 4");
        host.Execute("wait 1");
        Assert.Equal("A week to plan", TextAt("StartDialog(Clone)/Window/Title"));
        Assert.Equal(2f, GameObject.Find("StartDialog(Clone)/Window/Difficulty").GetComponent<Slider>().value);
        host.Execute("click StartDialog(Clone)/Window/Start");
        host.Execute("wait 2");
        // Line breaks are removed before comparing, so only the words of the bubble are checked.
        Assert.Equal("This week is packed. Let us plan it together!", TextAt("MINIGAME/Canvas/SpeechBubble_v2(Clone)/Body/Text").Replace("\n", ""));
        // Each character panel must render from its own camera (Prof on the left, Player on the
        // right) into a RenderTexture.
        var panels = new[] { "Left Character", "Right Character" }.Select(p => GameObject.Find("MINIGAME/Canvas/" + p)).ToArray();
        Assert.Equal(new[] { "Prof Character Camera", "Player Character Camera" }, panels.Select(p => p.GetComponent<CameraViewPanel>().RenderCamera.name));
        Assert.All(panels, p => Assert.IsType<RenderTexture>(p.GetComponent<RawImage>().texture));
        host.Execute("wait 9");
        Assert.False(Game.start_cutscene_running);

        // Pressing Finish while cells are still empty is refused: the bubble asks to fill all
        // cells and the game stays unfinished.
        host.Execute("click MINIGAME/Canvas/Finish");
        host.Execute("wait 0.5");
        Assert.Equal("Fill all cells", TextAt("MINIGAME/Canvas/SpeechBubble_v2(Clone)/Body/Text"));
        Assert.False(Game.finished);

        // plan and free are paired by index, so card i goes to cell i; for example, the first
        // Football goes to d0,s1 and the last Visit grandma to d2,s2. Together with Cooking class
        // at d3,s2, nine cards fill the week.
        var plan = new[] { "Football", "Football", "Football", "Homework", "Homework", "Homework", "Visit grandma", "Visit grandma" };
        var free = new[] { (0, 1), (1, 1), (2, 1), (3, 1), (4, 1), (0, 2), (1, 2), (2, 2) };
        for (int i = 0; i < plan.Length; i++) Drag("CalendarElement " + plan[i], Cell(free[i].Item1, free[i].Item2));
        // Cooking class is absent until tab 3 is opened, and Football is absent afterwards, so the
        // Filofax shows the cards of one tab at a time.
        Assert.Null(GameObject.Find("CalendarElement Cooking class"));
        host.Execute("click MINIGAME/Canvas/Filofax/Tab 3");
        Assert.Null(GameObject.Find("CalendarElement Football"));
        Drag("CalendarElement Cooking class", Cell(3, 2));
        host.Execute("wait 1");
        // After the full plan the bars read planet 11, manpower 17 and assets 22.
        Assert.Equal(new[] { 11f, 17f, 22f }, Bars());
        host.Execute("click MINIGAME/Canvas/Finish");

        var eval = Evaluated();
        // A base score of 500 plus a bonus of 100 earns the second gold star but not the third,
        // and the tile's rank after Claim is 2.
        Assert.Contains("Score Text(Clone): Base Score: 500", eval);
        Assert.Contains("Score Text(Clone): Bonus: 100", eval);
        Assert.NotNull(GameObject.Find("EvalDialog(Clone)/Window/Success Bar/Stars/Star 2/Gold"));
        Assert.Null(GameObject.Find("EvalDialog(Clone)/Window/Success Bar/Stars/Star 3/Gold"));
        Claim();
        Assert.Equal(2, GameObject.Find("Map/Chapter 2/Tile 4").GetComponent<MinigameTest>().Rank);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void CardsMoveFromTheTrayBetweenCellsAndBackButNotOntoLockedTasksAndResetKeepsTheLockedOnes()
    {
        Situation("s2");
        Assert.True(Game.start_cutscene == null);
        Assert.Empty(Engine.Exceptions);
        // Situation s2 starts with two presets, Cycling at d0,s0 and Family dinner at d2,s1; the
        // other four cells of this three-day, two-slot grid are empty.
        Assert.Equal(new[] { "Cycling", null, null, null, null, "Family dinner" }, new[] { (0, 0), (1, 0), (2, 0), (0, 1), (1, 1), (2, 1) }.Select(c => OnCell(c.Item1, c.Item2)));
        Assert.Equal(new[] { "1", "0", "1" }, new[] { "Cycling", "Family dinner", "Visit grandma" }.Select(Left));
        Assert.Equal(new[] { 3f, 2f, 0f }, Bars());

        // The tray card lands on an empty cell. The placed clone dragged onto the Family dinner
        // preset stays where it was, and a tray card dropped on that preset does not land either.
        // Homework's count drops from 2 to 1.
        Drag("CalendarElement Homework", Cell(1, 0));
        Drag(Cell(1, 0) + "/CalendarElement Homework(Clone)", "CalendarElement Family dinner preset on d2,s1");
        Drag("CalendarElement Homework", "CalendarElement Family dinner preset on d2,s1");
        Assert.Equal(new[] { "Homework", "Family dinner" }, new[] { OnCell(1, 0), OnCell(2, 1) });
        Assert.Equal("1", Left("Homework"));
        // Moving a placed card to another cell empties the cell it came from.
        Drag(Cell(1, 0) + "/CalendarElement Homework(Clone)", Cell(2, 0));
        Assert.Equal(new[] { null, "Homework" }, new[] { OnCell(1, 0), OnCell(2, 0) });
        // Dropping a placed card on the Filofax takes it off the grid and raises its count back to
        // 2.
        Drag(Cell(2, 0) + "/CalendarElement Homework(Clone)", "Filofax");
        Assert.Null(OnCell(2, 0));
        Assert.Equal("2", Left("Homework"));

        Drag("CalendarElement Cycling preset on d0,s0", Cell(1, 1));
        Drag("CalendarElement Family dinner preset on d2,s1", Cell(1, 0));
        Drag("CalendarElement Visit grandma", Cell(0, 1));
        host.Execute("wait 1");
        Assert.Equal(new[] { 3f, 5f, 0f }, Bars());
        Drag("CalendarElement Visit grandma", Cell(0, 0));
        Assert.Equal(new[] { null, null, "Visit grandma", "Cycling", "Family dinner" }, new[] { (0, 0), (1, 0), (0, 1), (1, 1), (2, 1) }.Select(c => OnCell(c.Item1, c.Item2)));

        // Reset sends the movable cards back, Cycling's preset included, so Cycling reads 2 and
        // Visit grandma 1. Family dinner stays at d2,s1, and the bars fall to 1, 2 and 0.
        host.Execute("click MINIGAME/Canvas/Reset");
        host.Execute("wait 1");
        Assert.Equal(new[] { null, null, "Family dinner" }, new[] { (0, 1), (1, 1), (2, 1) }.Select(c => OnCell(c.Item1, c.Item2)));
        Assert.Equal(new[] { "2", "1" }, new[] { "Cycling", "Visit grandma" }.Select(Left));
        Assert.Equal(new[] { 1f, 2f, 0f }, Bars());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AFullWeekShortOfAPillarNamesItAndEndsWithoutScoreOrRewards()
    {
        Situation("s2");
        // With the two presets, these four Video games cards fill all six cells of s2. That gets
        // past "Fill all cells" but not the pillar check.
        foreach (var c in new[] { (1, 0), (2, 0), (0, 1), (1, 1) }) Drag("CalendarElement Video games", Cell(c.Item1, c.Item2));
        host.Execute("wait 1");
        host.Execute("click MINIGAME/Canvas/Finish");
        host.Execute("wait 2");
        Assert.Equal("Hmm, you have not filled up the required pillar levels. Next time work more on yourDevelopment, Health, Social pillars!",
            TextAt("MINIGAME/Canvas/SpeechBubble_v2(Clone)/Body/Text").Replace("\n", ""));
        // After the pillar message a second Finish goes on to the evaluation, which shows no score
        // texts, "Try again!" and no reward icons.
        host.Execute("click MINIGAME/Canvas/Finish");
        var eval = Evaluated();
        Assert.DoesNotContain(eval, t => t.StartsWith("Score Text"));
        Assert.Contains("Text: Try again!", eval);
        Assert.All(new[] { "Planet", "Manpower", "Assets" }, p => Assert.Null(GameObject.Find("EvalDialog(Clone)/Window/Rewards/" + p)));
        Assert.Empty(Engine.Exceptions);
    }
}

// J27 (the RecycleB minigame), played with the player's commands on the map: from its tile, or loaded as
// GameEngine.startMission loads a mission. s1: one farmer with a bottle, a newspaper and a jar; s2: three people.
public class RecycleBTests : MissionWorld
{
    /// <summary>
    /// Shortcut to the running minigame's instance.
    /// </summary>
    static RecycleBGame Game { get { return RecycleBGame.instance; } }

    // The map with chapter 2 open and its tiles unlocked, past what it may open with.
    void SavedMap()
    {
        ChapterTwoOpen("Tile 3");
        MinigameMap();
    }

    // A mission loaded the way GameEngine.startMission loads it, with the given situation.
    void Mission(string situation)
    {
        SavedMap();
        StartMission("recycle_b2_minigame", "Chapter 2/Tile 3", situation);
    }

    RecycleBHero OnQueueSpot()
    {
        RecycleBHero h = null;
        // The lambda stores the occupier in h as it tests it. When WaitFor passes, h is the person
        // who is both on the queue spot and the game's playing_hero, and either alone is not
        // enough.
        WaitFor(() => (h = (RecycleBHero)Game.queue.queuespot.Occupier) != null && Game.playing_hero == h, 30);
        return h;
    }

    void Drag(RecycleBHero h, string slot) { Drag(h.mc, slot); }

    void Register(RecycleBHero h)
    {
        Drag(h, "Registration");
        // Registration counts only once the person's registered flag turns, within 10 seconds.
        WaitFor(() => h.registered, 10);
    }

    // Dropped at a bin, which takes (or refuses) the item a second after the person stands there.
    void Drop(RecycleBHero h, string bin)
    {
        // The bin's drop slot is found before the drag, so its Occupier and done flag can be
        // watched.
        var slot = GameObject.Find(bin).GetComponent<RecycleBDropSlot>();
        Drag(h, bin);
        // All three must hold: the person is on that slot, is standing on the spot, and the slot
        // is done. Half a second more passes before the caller reads any text.
        WaitFor(() => slot.Occupier == h && h.State == RecycleBHero.eState.onspot && slot.done, 10);
        host.Execute("wait 0.5");
    }

    static string[] Bubbles()
    {
        // Killed bubbles are left out and line breaks removed, so a wrapped text compares as one
        // string, as in "Already sorted:Bottle".
        return GameObject.Find("MINIGAME/Canvas").GetComponentsInChildren<SpeechBubble_v2>().Where(b => !b.Killed).Select(b => b.text.text.Replace("\n", "")).ToArray();
    }

    static string[] FlyingTexts()
    {
        // " green" or " red" is appended for exactly those colours and nothing for any other, e.g.
        // "Bottle green".
        return GameObject.Find("MINIGAME/Canvas/Flying Texts").GetComponentsInChildren<Text>()
            .Select(t => t.text + (t.color == Color.green ? " green" : t.color == Color.red ? " red" : "")).ToArray();
    }

    /// <summary>
    /// Pool texts of containers 1 to 3, in that order.
    /// </summary>
    static string[] Pools() { return Enumerable.Range(1, 3).Select(i => GameObject.Find("MINIGAME/Containers/Container " + i + "/Pool").GetComponent<Text>().text).ToArray(); }

    static string[] BarTexts() { return Game.bar_GUI.barTexts.Select(t => t.text).ToArray(); }

    [Fact]
    public void J27_FromItsTileEveryItemSortedOneIntoAWrongBinReachesTheEvaluation()
    {
        SavedMap();
        StartFromTile("Chapter 2/Tile 3");
        PastTutorial("RecycleB Tutorial", 30);
        var farmer = OnQueueSpot();
        WaitFor(() => Bubbles().Contains("Register here first!"), 3);
        Assert.Equal(new[] { "Where does all this go?", "Register here first!" }, Bubbles());
        // Started from the tile, the layout has no fourth bin.
        Assert.Null(GameObject.Find("MINIGAME/Slots/Bin 4"));
        Register(farmer);
        Drop(farmer, "Bin 1");
        Assert.Contains("Bottle green", FlyingTexts());
        Drop(farmer, "Bin 2");
        // The jar goes to Bin 1, the wrong bin for it: it flies red and the farmer complains.
        Drop(farmer, "Bin 1");
        Assert.Contains("Jar red", FlyingTexts());
        Assert.Contains("That was the wrong bin!", Bubbles());
        Assert.True(farmer.satisfied);
        Assert.Equal(new[] { "2/2", "1/2", "0/2" }, Pools());
        Assert.Equal(new[] { "2", "1", "0" }, BarTexts());
        Drag(farmer, "Exit");
        WaitFor(() => Bubbles().Contains("Thank you!") && Bubbles().Contains("See you next week!"), 5);
        var eval = Evaluation(20);
        // With one item in the wrong bin the base score is still 30, enough for Success but only
        // the first gold star.
        Assert.Contains("Score Text(Clone): Base Score: 30", eval);
        Assert.Contains("Text: Success!", eval);
        Assert.NotNull(GameObject.Find("EvalDialog(Clone)/Window/Success Bar/Stars/Star 1/Gold"));
        Assert.Null(GameObject.Find("EvalDialog(Clone)/Window/Success Bar/Stars/Star 2/Gold"));
        NoExceptionsInTheMinigame();
    }

    [Fact]
    public void ARegisteredPersonWithItemsGoesOnlyToABinAndTheNextWaitsInTheQueue()
    {
        Mission("s2");
        PastTutorial("RecycleB Tutorial", 30);
        var nurse = OnQueueSpot();
        Assert.Equal("nurse", nurse.CD.actor_name);
        // An unregistered person dragged to a bin ends up registered and on the Registration slot
        // instead.
        Drag(nurse, "Bin 3");
        WaitFor(() => nurse.registered, 10);
        Assert.Same(nurse, GameObject.Find("Registration").GetComponent<MinigameSlot>().Occupier);
        Drag(nurse, "Exit");
        // With items still on her, the exit takes no one: after 3 seconds the exit slot is empty
        // and she is not satisfied, while the boy keeps standing in the queue and the queue spot
        // stays free.
        host.Execute("wait 3");
        Assert.Null(GameObject.Find("Exit").GetComponent<MinigameSlot>().Occupier);
        Assert.False(nurse.satisfied);
        var boy = (RecycleBHero)Game.queue.HeroesInqueue.Last();
        Assert.Equal("boy", boy.CD.actor_name);
        Assert.Equal(RecycleBHero.eState.standinginqueue, boy.State);
        Assert.Null(Game.queue.queuespot.Occupier);
        Drop(nurse, "Bin 3");
        Drag(nurse, "Exit");
        // The boy takes the queue spot only after her last item is dropped and she leaves.
        Assert.Same(boy, OnQueueSpot());
        NoExceptionsInTheMinigame();
    }

    [Fact]
    public void AWrongBinLosesEveryItemLeftIntoItsPoolAndAScoreUnderRankOnePaysNoPillars()
    {
        Mission("s1");
        PastTutorial("RecycleB Tutorial", 30);
        var farmer = OnQueueSpot();
        Register(farmer);
        Drop(farmer, "Bin 1");
        // Sent back to Registration after one item, she is told what is already sorted.
        Drag(farmer, "Registration");
        WaitFor(() => Bubbles().Contains("Already sorted:Bottle"), 10);
        // This one wrong-bin drop loses both items she still has: the newspaper and the jar fly
        // red, and their pools stay at 0/2.
        Drop(farmer, "Bin 1");
        Assert.Equal(new[] { "Newspaper red", "Jar red" }, FlyingTexts().Where(t => t.EndsWith("red")));
        Assert.Equal(new[] { "2/2", "0/2", "0/2" }, Pools());
        Drag(farmer, "Exit");
        var eval = Evaluation(20);
        // Two items lost leave 20, which the assertions tie to Try again! and no Planet, Manpower
        // or Assets reward.
        Assert.Contains("Score Text(Clone): Base Score: 20", eval);
        Assert.Contains("Text: Try again!", eval);
        Assert.All(new[] { "Planet", "Manpower", "Assets" }, p => Assert.Null(GameObject.Find("EvalDialog(Clone)/Window/Rewards/" + p)));
        NoExceptionsInTheMinigame();
    }
}

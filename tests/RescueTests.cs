// J28 (Rescue), played with the player's commands on the map: from its tile (the situation list "s1,s2": two rounds),
// or loaded the way GameEngine.startMission loads one situation. People are dragged by the slot they stand on.
public class RescueTests : MissionWorld
{
    static RescueGame Game { get { return RescueGame.instance; } }

    // The map with chapter 1's first tile done, so that the Rescue tile (Tile 2) is open.
    void SavedMap()
    {
        // This sets level 1, marks both chapter cutscenes as played, records Tile 1 as done at
        // rank 1 and unlocks Tile 2. The map is then not tapped.
        PlayerPrefs.SetInt("Resource/Level", 1);
        foreach (var chapter in new[] { "Chapter 1", "Chapter 2" }) PlayerPrefs.SetInt(chapter + "/cutsceneplayed", 1);
        PlayerPrefs.SetInt("Chapter 1/isactive", 1);
        PlayerPrefs.SetInt("Chapter 1/Tile 1/locked", 0);
        PlayerPrefs.SetInt("Chapter 1/Tile 1/rank", 1);
        PlayerPrefs.SetInt("Chapter 1/Tile 2/locked", 0);
        MinigameMap(tapPastItsOpening: false);
    }

    // A situation loaded the way GameEngine.startMission loads it, then past its start dialog.
    void Mission(string situation)
    {
        SavedMap();
        StartMission("rescuegame", "Chapter 1/Tile 2", situation);
        Started();
    }

    void Started() { WaitFor(() => Game != null && Game.GameStarted && !Game.start_cutscene_running); }

    static RescueSlot Slot(string name) { return GameObject.Find("GAME_LAYOUT_1(Clone)/" + name).GetComponent<RescueSlot>(); }
    static bool Active(string path) { return GameObject.Find(path) != null; }

    // Who stands on the slot, once there.
    RescueHero On(string slot)
    {
        RescueHero h = null;
        WaitFor(() => (h = Slot(slot).Occupier) != null && h.State == RescueHero.eState.onspot);
        return h;
    }

    // Not while the lightning is near: its alert shows for its last seconds, the bolt stays a moment after it strikes.
    void Drag(string from, string to)
    {
        // A person held while the bolt strikes falls, so no drag starts while the alert or the
        // bolt shows.
        WaitFor(() => !Active("EVENT_Flood(Clone)/Lightning GUI/Alert") && !Active("EVENT_Flood(Clone)/Lightning(Clone)"));
        // `from` is a path under GAME_LAYOUT_1(Clone); `to` is a full path or a screen point.
        host.Execute("drag GAME_LAYOUT_1(Clone)/" + from + " " + to);
    }

    // From the start slot to the slot beside it, then to the boat, which takes the person away.
    void Save(int i)
    {
        var h = On("Start Slot " + i);
        Drag("Start Slot " + i, "GAME_LAYOUT_1(Clone)/Slot " + i);
        Assert.Same(h, On("Slot " + i));
        Drag("Slot " + i, "GAME_LAYOUT_1(Clone)/Exit Slot");
        Assert.Equal(RescueHero.eState.exit, h.State);
        // Unity's == reports a destroyed object as null, so this waits until the boat has taken
        // the person away.
        WaitFor(() => h == null, 5);
    }

    [Fact]
    public void J28_TwoRoundsFromTheTileSaveEveryoneAndReachTheEvaluation()
    {
        SavedMap();
        host.Execute("tap Map/Chapter 1/Tile 2");
        host.Execute("wait 1");
        host.Execute("click StartDialog(Clone)/Window/Start");
        for (int round = 1; round <= 2; round++)
        {
            Started();
            Assert.Equal(round + "/2", TextAt("MINIGAME/Canvas/HUD/Round"));
            // Round 1 has no time limit (-1); round 2 has 60 s.
            Assert.Equal(round == 1 ? -1f : 60f, Game._act_level_data.time_limit);
            Save(1);
            Save(2);
        }
        var eval = Evaluation();
        // Four saves over two rounds give 400; two saves in one round give 200, as in the fall
        // test.
        Assert.Contains("Score Text(Clone): Base Score: 400", eval);
        Assert.Contains(eval, t => t.StartsWith("Score Text(Clone): Time Bonus: ") && int.Parse(t.Split(' ').Last()) > 1000);
        Assert.Equal(new[] { "2", "6", "4" }, new[] { "Planet", "Manpower", "Assets" }.Select(p => TextAt("EvalDialog(Clone)/Window/Rewards/" + p + "/Text")));
        NoExceptionsInTheMinigame();
    }

    // A drop beside a slot, or on a slot someone stands on, makes the person fall: a life and a lost soul; the savior
    // carries the person back to the end of the queue, who comes again with a re-entry text and still counts once.
    [Fact]
    public void AFallCostsALifeAndTheSaviorBringsThePersonBack()
    {
        Mission("s1");
        var grandma = On("Start Slot 1");
        var boy = On("Start Slot 2");
        Drag("Start Slot 2", "GAME_LAYOUT_1(Clone)/Slot 2");
        // Slot 2 already holds the boy, so grandma falls and the boy keeps the slot.
        Drag("Start Slot 1", "GAME_LAYOUT_1(Clone)/Slot 2");
        Assert.Equal(RescueHero.eState.fallen, grandma.State);
        Assert.Same(boy, Slot("Slot 2").Occupier);
        Assert.True(Active("MINIGAME/Canvas/HUD/Lost Souls/Lost Soul 1"));
        Assert.False(Active("MINIGAME/Canvas/HUD/Lost Souls/Lost Soul 2"));
        // The life goes only after about a second. In s1 one fall leaves 2 lives; in s2 one fall
        // leaves 1 and two falls leave 0.
        host.Execute("wait 1.1");
        Assert.Equal(2, Game._act_level_data.act_life);
        Assert.NotNull(GameObject.Find("MINIGAME/Savior(Clone)"));
        var who = grandma.CD;
        WaitFor(() => grandma == null, 5);
        var back = On("Start Slot 1");
        // The person who comes back carries the same character data as the one who fell.
        Assert.Same(who, back.CD);
        Assert.Contains(who.entry_text, Game.global_data.reentry_text);

        Drag("Slot 2", "GAME_LAYOUT_1(Clone)/Exit Slot");
        WaitFor(() => boy == null, 5);
        Save(1);
        Assert.Contains("Score Text(Clone): Base Score: 200", Evaluation());
        NoExceptionsInTheMinigame();
    }

    // The lightning strikes whom the finger holds (there, the bolt): held away from any slot, the person falls.
    [Fact]
    public void LightningStrikesTheHeldPerson()
    {
        Mission("s2");
        var h = On("Start Slot 1");
        // This waits at most 300 × 0.01 = 3 s for the bolt, then drags to a screen point beside no
        // slot.
        for (int i = 0; i < 300 && !Active("EVENT_Flood(Clone)/Lightning(Clone)"); i++) host.Execute("wait 0.01");
        host.Execute("drag GAME_LAYOUT_1(Clone)/Start Slot 1 640,700");
        Assert.Equal(RescueHero.eState.fallen, h.State);
        var bolt = GameObject.Find("EVENT_Flood(Clone)/Lightning(Clone)").transform.position;
        // The distance is measured on the ground plane (x, z) only.
        Assert.True(new Vector2(bolt.x - h.transform.position.x, bolt.z - h.transform.position.z).magnitude < 0.01f);
        Assert.Null(Game.GrabbedHero);
        host.Execute("wait 1.1");
        Assert.Equal(1, Game._act_level_data.act_life);
        // Without its timer image it strikes all the same.
        GameObject.Find("EVENT_Flood(Clone)").GetComponent<RescueLightning>().timer_gui = null;
        // The bolt must vanish within 2 s and strike again within 7 s.
        WaitFor(() => !Active("EVENT_Flood(Clone)/Lightning(Clone)"), 2, 0.1f);
        WaitFor(() => Active("EVENT_Flood(Clone)/Lightning(Clone)"), 7, 0.1f);
        NoExceptionsInTheMinigame();
    }

    // No lives left, or the time out, ends in the mission-failed screen (no more grabbing), then an empty result.
    [Fact]
    public void NoLivesLeftOrTheTimeOutEndInTheFailedScreenAndAnEmptyResult()
    {
        Mission("s2");
        On("Start Slot 1");
        Drag("Start Slot 1", "640,700");
        Drag("Start Slot 2", "640,40");
        WaitFor(() => Active("MissionFailedScreen(Clone)"), 3);
        // With blockUI set, no more grabbing is possible.
        Assert.True(Game.blockUI);
        Assert.Equal(0, Game._act_level_data.act_life);
        host.Execute("click MissionFailedScreen(Clone)/Done");
        var eval = Evaluation();
        Assert.DoesNotContain(eval, t => t.StartsWith("Score Text"));
        Assert.Contains("Text: Try again!", eval);

        Mission("s2");
        // 65 s covers the 60 s limit, and the time out leaves all 2 of s2's lives.
        WaitFor(() => Active("MissionFailedScreen(Clone)"), 65);
        Assert.Equal("00:00.0", TextAt("MINIGAME/Canvas/HUD/Timer/Time"));
        Assert.Equal(2, Game._act_level_data.act_life);
        host.Execute("click MissionFailedScreen(Clone)/Done");
        eval = Evaluation();
        Assert.DoesNotContain(eval, t => t.StartsWith("Score Text"));
        Assert.Contains("Text: Try again!", eval);
        NoExceptionsInTheMinigame();
    }
}

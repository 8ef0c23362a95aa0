// J03, J04, J05, J16 and J17: the world map started in the player.
public class MapTests : World
{
    [Fact]
    public void HubStartsWithItsCatalogueHintsAndGameSpeedKeys()
    {
        // Only the Aid data for situation s1 and the Recycleb data for s2 are checked, and both
        // must be loaded once the map has started, before any tile is tapped.
        Map(1);
        Assert.NotNull(MinigameDataPreLoader.get_game_data(MinigameTest.Type.Aid, "s1"));
        Assert.NotNull(MinigameDataPreLoader.get_game_data(MinigameTest.Type.Recycleb, "s2"));
        Assert.Equal("Tap a tile on the map to start a mission.", GameEngine.instance.getpausehint());
        // Key P doubles GameSpeed and key O brings it back to 1, and Time.timeScale must then be 1
        // as well.
        host.Execute("key P");
        Assert.Equal(2f, GameEngine.GameSpeed);
        host.Execute("key O");
        Assert.Equal(1f, GameEngine.GameSpeed);
        Assert.Equal(1f, Time.timeScale);

        // A lamp switched on each second and off half a second later, the on-steps listed first: the schedule keeps time order.
        var lamp = new GameObject("Lamp");
        // Activations fall at 1 to 10 seconds and deactivations at 1.5 to 10.5, yet the list holds
        // all ten on-steps first; fired in list order the lamp would end on, but in time order the
        // last event is the off-step at 10.5, so after 11 seconds it must be inactive.
        var on = Enumerable.Range(1, 10).Select(i => new EventScheduler.EventStruct { game_object = lamp, event_type = EventScheduler.EventStruct.EventType.Activate, time = i });
        var off = Enumerable.Range(1, 10).Select(i => new EventScheduler.EventStruct { game_object = lamp, event_type = EventScheduler.EventStruct.EventType.Deactivate, time = i + 0.5f });
        Make<EventScheduler>("Lamp Schedule").eventlist = on.Concat(off).ToList();
        host.Execute("wait 11");
        Assert.False(lamp.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void DragPansTheCameraWithinTheMapBoundsAndAPinchZooms()
    {
        Map(20);
        var before = Camera.main.transform.position;
        // Dragging the pointer 240 pixels to the left must move the camera more than half a unit
        // towards positive x.
        host.Execute("drag 640,300 400,300");
        host.Execute("wait 2");
        var after = Camera.main.transform.position;
        Assert.True(after.x > before.x + 0.5f);
        // Six drags of 600 pixels downward push the camera towards one edge, yet it must stay no
        // more than 5 units below the minimum z of the Map collider's bounds.
        for (int i = 0; i < 6; i++) host.Execute("drag 640,100 640,700");
        host.Execute("wait 3");
        var box = GameObject.Find("Map").GetComponent<BoxCollider>().bounds;
        Assert.True(Camera.main.transform.position.z >= box.min.z - 5f);

        // Spreading two fingers from 100 to 400 pixels apart gives zoom level 0; pinching back
        // from 400 to 100 gives level 1, and the camera rises more than 3 units while its x stays
        // equal to one decimal place.
        host.Execute("pinch 640,360 100 400");
        host.Execute("wait 2");
        Assert.Equal(0, WorldMapCamera.instance.ZoomLevel);
        var near = Camera.main.transform.position;
        host.Execute("pinch 640,360 400 100");
        host.Execute("wait 2");
        Assert.Equal(1, WorldMapCamera.instance.ZoomLevel);
        Assert.True(Camera.main.transform.position.y > near.y + 3f);
        Assert.Equal(near.x, Camera.main.transform.position.x, 1);
        // With the settings opened, a further spreading pinch must leave the zoom level at 1.
        host.Execute("click HUD/Settings");
        host.Execute("pinch 640,360 100 400");
        host.Execute("wait 2");
        Assert.Equal(1, WorldMapCamera.instance.ZoomLevel);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ChapterTilesAreInOrderAndTheWalkerStandsAtTheActiveOne()
    {
        Map(1);
        var chapter = GameObject.Find("Map/Chapter 1").GetComponent<Chapter>();
        // Every tile's index must equal its position in minigame_list, from 0 up to Count - 1.
        Assert.Equal(Enumerable.Range(0, chapter.minigame_list.Count), chapter.minigame_list.Select(m => m.index));
        Assert.Equal("Tile 1", chapter.minigame_list[0].name);
        // The grind tile's lock reads 0 of 3 at this start.
        Assert.Equal("0/3", TextAt("Map/Chapter 1/Grind/Lock/Text"));
        Assert.NotNull(GameObject.Find("Map/Chapter 1/Tile 1/Aid Icon(Clone)"));
        var walker = GameObject.Find("Map/Chapter 1/Walker");
        // The walker must stand within 3 units of the active tile.
        Assert.True(Vector3.Distance(walker.transform.position, chapter.active_minigame.transform.position) < 3f);

        // The last tile, its next-tile entry left empty: the list fills whole and the active last tile has no next one.
        var last = chapter.minigame_list[3];
        last.next_minigames.Add(null);
        // Refilling with a null next-tile entry must not throw, which Engine.Exceptions checks at
        // the end, and must keep the count at 5.
        chapter.fill_minigame_list();
        Assert.Equal(5, chapter.minigame_list.Count);
        chapter.active_minigame = last;
        Assert.Null(chapter.next_minigame);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PauseShowsAHintAndEscapeOpensTheQuitMenu()
    {
        Map(4);
        PlayerPrefs.SetInt("CutsceneAlredyPlayed", 1);
        // Pausing both sets GameEngine.paused and shows the map's hint text on the pause screen.
        host.Execute("pause");
        Assert.Equal("Tap a tile on the map to start a mission.", TextAt("HUD/PauseScreen/Hint"));
        Assert.True(GameEngine.paused);
        host.Execute("resume");
        // After resume, the click on the pause screen must find the game unpaused and the screen
        // gone from the active hierarchy.
        host.Execute("click HUD/PauseScreen");
        Assert.False(GameEngine.paused);
        Assert.Null(GameObject.Find("HUD/PauseScreen"));

        // Escape opens QuitMenu and pauses the game; No closes it within 0.1 seconds and unpauses
        // it.
        host.Execute("key Escape");
        Assert.NotNull(GameObject.Find("QuitMenu(Clone)"));
        Assert.True(GameEngine.paused);
        host.Execute("click QuitMenu(Clone)/Window/No");
        host.Execute("wait 0.1");
        Assert.Null(GameObject.Find("QuitMenu(Clone)"));
        Assert.False(GameEngine.paused);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASecondRunFindsWhatTheFirstSaved()
    {
        Map(2);
        // Unlock All gives every tile of chapter 1 rank 3; the session number is read afterwards
        // to compare it with the next run.
        host.Execute("click HUD/Unlock All");
        host.Execute("wait 1");
        int session = GameEngine.instance.SessionNumber;
        Assert.True(GameObject.Find("Map/Chapter 1").GetComponent<Chapter>().minigame_list.All(m => m.Rank == 3));

        // Calling Map again starts a second run over the same prefs: the session number grows by
        // exactly one, and the ranks and chapter 2 come back from what was saved.
        Map(2);
        Assert.Equal(session + 1, GameEngine.instance.SessionNumber);
        Assert.True(GameObject.Find("Map/Chapter 1").GetComponent<Chapter>().minigame_list.All(m => m.Rank == 3));
        Assert.NotNull(GameObject.Find("Map/Chapter 2"));
        Assert.Empty(Engine.Exceptions);
    }
}

/*
 * Plays the map's story sequences from saved progress: each test writes PlayerPrefs keys, opens
 * the map with Map, drives it with host tap, click and wait commands, and checks the scene through
 * GameObject.Find and the static Cutscene state (cutscene_running, act_cutscene). The helpers read
 * the live speech bubbles and comic text boxes under the "Story" object, so assertions can follow
 * a cutscene step by step against the elapsed waits. Some tests call Map again, or delete a key
 * first, to check what PlayerPrefs keeps between runs. Each test ends by checking that
 * Engine.Exceptions is empty, so an error raised anywhere during the run fails it.
 */
using DarkTonic.MasterAudio;
using TouchScript.Gestures;

// J09, J21 and J22: the map's cutscenes (chapter unlock, a tile's leave cutscene, the replay from the start dialog),
// their story dialogs and the comic, played with the player's commands.
public class CutsceneTests : World
{
    // A save with chapter 1 open at the given level, its unlock cutscene seen.
    static void ChapterOneOpen(int level)
    {
        PlayerPrefs.SetInt("Resource/Level", level);
        PlayerPrefs.SetInt("Chapter 1/isactive", 1);
        PlayerPrefs.SetInt("Chapter 1/cutsceneplayed", 1);
        PlayerPrefs.SetInt("Chapter 1/Tile 1/locked", 0);
    }

    /// <summary>
    /// Bubbles flagged Killed are left out, so only bubbles still in play are counted. Their texts
    /// come back in hierarchy order and keep any embedded "\n".
    /// </summary>
    static string[] Bubbles() { return GameObject.Find("Story").GetComponentsInChildren<SpeechBubble_v2>().Where(b => !b.Killed).Select(b => b.text.text).ToArray(); }
    /// <summary>
    /// Reads the first Text under each comic text box. The string is returned raw, color tags
    /// included.
    /// </summary>
    static string[] Boxes() { return GameObject.Find("Story").GetComponentsInChildren<ComicCutsceneTextBox>().Select(b => b.GetComponentInChildren<Text>().text).ToArray(); }
    static Chapter Chapter1 { get { return GameObject.Find("Map/Chapter 1").GetComponent<Chapter>(); } }
    static GameObject Step(string name) { return GameObject.Find("Cutscenes/Chapter 1 Unlock/" + name); }

    [Fact]
    public void J21_ANewGameOpensWithTheChapterCutsceneAndItsStartDialogAfter()
    {
        // A new save, without ChapterOneOpen, starts the chapter 1 unlock cutscene as soon as the
        // map opens, with the first bubble anchored to the main character's head.
        Map(1);
        var actor = GameObject.Find("Map/Chapter 1/Tile 1/Story Actor").GetComponent<StoryActor>();
        Assert.Same(actor, Chapter1.minigame_list[0].story_actor);
        Assert.True(actor.MC.gameObject.activeSelf);
        Assert.Equal(new[] { "Professor! The river flooded \nour village." }, Bubbles());
        Assert.Same(actor.MC.head, GameObject.Find("Story").GetComponentInChildren<SpeechBubble_v2>().descriptor.followObject);
        // The bubble lines arrive about 2 s apart. At 6.5 s the comic is up, tile 1 is the active
        // minigame and the main character is hidden.
        host.Execute("wait 2");
        Assert.Contains("We will bring food and water.", Bubbles());
        host.Execute("wait 2");
        Assert.Contains("Hurry, the aid station is this \nway!", Bubbles());
        host.Execute("wait 2.5");
        Assert.NotNull(GameObject.Find("Story/Comic01(Clone)"));
        Assert.Same(Chapter1.minigame_list[0], Chapter1.active_minigame);
        Assert.False(actor.MC.gameObject.activeSelf);

        // When the cutscene ends, the comic is gone, the info counter reads 1, both played flags
        // are saved, and a tap on the walker opens tile 1's start dialog.
        host.Execute("wait 10");
        Assert.False(Cutscene.cutscene_running);
        Assert.Null(GameObject.Find("Story/Comic01(Clone)"));
        Assert.Equal("1", GameEngine.instance.infoCounter.GetComponent<Text>().text);
        Assert.Equal(1, PlayerPrefs.GetInt("CutsceneAlredyPlayed"));
        Assert.Equal(1, PlayerPrefs.GetInt("Chapter 1/cutsceneplayed"));
        host.Execute("tap Map/Chapter 1/Walker");
        host.Execute("wait 1");
        Assert.Equal("Food for the village", TextAt("StartDialog(Clone)/Window/Title"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J22_TheComicShowsItsBoxesOnTimeAndATapEndsItOnce()
    {
        Map(1);
        // A tap at the screen center (640,360) skips ahead to the comic, and the camera moves to
        // (-3, 3, -2) while it plays.
        host.Execute("tap 640,360");
        Assert.NotNull(GameObject.Find("Story/Comic01(Clone)"));
        Assert.Equal(new Vector3(-3, 3, -2), Camera.main.transform.position);
        // Box timeline: at 1.2 s there is one box; at 4.2 s there are none and "Tap to skip" is
        // showing; at 5.2 s the second panel's first box is up; at 7.2 s its second box, with its
        // Leg, is up as well.
        host.Execute("wait 1.2");
        Assert.Equal(new[] { "That night the river rose." }, Boxes());
        host.Execute("wait 3");
        Assert.Empty(Boxes());
        Assert.NotNull(GameObject.Find("Story/WideScreen/Tap to skip"));
        host.Execute("wait 1");
        Assert.Equal(new[] { "By morning the fields were under water." }, Boxes());
        host.Execute("wait 2");
        Assert.Equal(new[] { "By morning the fields were under water.", "Our <color=#008aff>harvest</color> is gone!" }, Boxes());
        Assert.NotNull(GameObject.Find("Story/Comic01(Clone)/Background/Panel 2/Comic Text Box(Clone)/Leg"));

        // The tap must fade the Comic/Flood sound out exactly once. After that, the comic and the
        // skip hint are gone and the camera has left the comic position.
        var sound = Sounds("tap 640,360", "wait 3");
        Assert.Single(sound.Split('\n'), l => l.StartsWith("sound: fade out Comic/Flood"));
        Assert.Null(GameObject.Find("Story/Comic01(Clone)"));
        Assert.Null(GameObject.Find("Story/WideScreen/Tap to skip"));
        Assert.False(Cutscene.cutscene_running);
        Assert.NotEqual(new Vector3(-3, 3, -2), Camera.main.transform.position);
        Assert.Empty(Engine.Exceptions);
    }

    // J22: each panel times its boxes from its own start, not from another panel's: the flood panel's first box comes in
    // while the first panel's box goes out, and its second box still comes 2.8 s after the first.
    [Fact]
    public void EachComicPanelTimesItsBoxesFromItsOwn()
    {
        Map(1);
        // The edit is made on the comic data before the tap, so the comic that then plays reads
        // it. Only panel 2's first box moves, to 3.2 s, and the 0.8 s step checks that its second
        // box still trails it.
        ComicCutsceneHolder.instance.getData("Comic01").byImages[1].inTimes[0] = 3.2f;
        host.Execute("tap 640,360");
        host.Execute("wait 6.1");
        Assert.Equal(new[] { "By morning the fields were under water." }, Boxes());
        host.Execute("wait 0.8");
        Assert.Equal(new[] { "By morning the fields were under water.", "Our <color=#008aff>harvest</color> is gone!" }, Boxes());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J09_TheStartDialogReplaysThePreviousCutsceneAndComesBack()
    {
        ChapterOneOpen(1);
        Map(3);
        host.Execute("tap Map/Chapter 1/Tile 1");
        host.Execute("wait 1");
        // The Cutscene button closes the start dialog and replays chapter 1's unlock cutscene from
        // its first bubble.
        host.Execute("click StartDialog(Clone)/Window/Cutscene");
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("StartDialog(Clone)"));
        Assert.Equal(new[] { "Professor! The river flooded \nour village." }, Bubbles());
        // In the replay, the first tap jumps to the comic without the Dialog step or the Polaroid,
        // and the second tap ends it.
        host.Execute("tap 640,360");
        Assert.NotNull(GameObject.Find("Story/Comic01(Clone)"));
        Assert.Null(Step("Dialog"));
        Assert.Null(GameObject.Find("Story/WideScreen/Polaroid"));
        Assert.Same(Chapter1.minigame_list[0], Chapter1.active_minigame);
        host.Execute("tap 640,360");
        host.Execute("wait 3");
        Assert.False(Cutscene.cutscene_running);
        // After the replay the start dialog is back and the info counter reads 0, where the first
        // play left it at 1.
        Assert.NotNull(GameObject.Find("StartDialog(Clone)/Window/Title"));
        Assert.Equal("0", GameEngine.instance.infoCounter.GetComponent<Text>().text);
        Assert.Empty(Engine.Exceptions);
    }

    // J21/J09: a finished tile's leave cutscene walks the walker on after the evaluation; its replay from the next tile's
    // start dialog skips the walk and gives the music back.
    [Fact]
    public void AFinishedTileWalksOnAfterItsEvaluationAndItsReplayGivesTheMusicBack()
    {
        ChapterOneOpen(3);
        PlayerPrefs.SetInt("Resource/Superpower", 1);
        Map(3);
        host.Execute("tap Map/Chapter 1/Tile 1");
        host.Execute("wait 1");
        // The Superpower button, confirmed with Yes, finishes the tile, so a tap then brings up
        // the evaluation dialog.
        host.Execute("click StartDialog(Clone)/Window/Superpower");
        host.Execute("wait 1");
        host.Execute("click AreYouSureDialog(Clone)/Window/Yes");
        host.Execute("wait 2");
        Assert.False(Cutscene.cutscene_running);
        host.Execute("tap 640,360");
        host.Execute("wait 1");
        host.Execute("click EvalDialog(Clone)/Window/Done");
        // Done on the evaluation starts the tile's leave cutscene with the walker walking; 3 s
        // later tile 2 is the active minigame.
        host.Execute("wait 1.5");
        Assert.Equal("Chapter 1 Tile 1 Leave", Cutscene.act_cutscene.name);
        Assert.Equal(ChapterWalker.State.walk, Chapter1.walker.CurrentState);
        host.Execute("wait 3");
        Assert.False(Cutscene.cutscene_running);
        Assert.Same(Chapter1.minigame_list[1], Chapter1.active_minigame);

        host.Execute("tap Map/Chapter 1/Tile 2");
        host.Execute("wait 1");
        host.Execute("click StartDialog(Clone)/Window/Cutscene");
        host.Execute("wait 2");
        Assert.False(Cutscene.cutscene_running);
        Assert.NotNull(GameObject.Find("StartDialog(Clone)/Window/Title"));
        // After the replay from tile 2's start dialog, the playlist volume must be back at 1.
        Assert.Equal(1f, MasterAudio.OnlyPlaylistController._playlistVolume);

        // The chapter's last tile has no next tile: its leave cutscene plays, with no title on the polaroid.
        Won(3, 3, 3);
        PlayerPrefs.SetInt("Resource/Superpower", 1);
        Map(3);
        // The last tile's leave cutscene is set to the unlock cutscene, so solving tile 4 plays a
        // cutscene that has a polaroid. The polaroid then shows an empty title.
        Chapter1.minigame_list[3].CutsceneOnLeave = Chapter1.unlock_cutscene;
        Solve("Map/Chapter 1/Tile 4");
        host.Execute("click PurchaseDialog(Clone)/Window/Close");
        host.Execute("wait 1");
        Assert.Equal("Chapter 1 Unlock", Cutscene.act_cutscene?.name);
        Assert.Equal("", TextAt("Story/WideScreen/Polaroid/Text"));
        Assert.Empty(Engine.Exceptions);
    }

    // J21: a chapter whose cutscene has not played takes its first tap for the cutscene, not the start dialog; chapter 2's
    // first tile is open from the start; its minigame walker step waits for a tap; a tap ends a story dialog at once.
    [Fact]
    public void TheFirstTapPlaysTheUnlockCutsceneAndTapsSkipItsSteps()
    {
        // Chapter 2 is active but its cutscenes-played flag is unset, so the first tap on its tile
        // starts "Chapter 2 Unlock" instead of the start dialog.
        ChapterOneOpen(2);
        PlayerPrefs.SetInt("Chapter 2/isactive", 1);
        Map(3);
        host.Execute("tap Map/Chapter 2/Tile 1");
        host.Execute("wait 5");
        Assert.Equal("Chapter 2 Unlock", Cutscene.act_cutscene.name);
        Assert.NotNull(GameObject.Find("Cutscenes/Chapter 2 Unlock/Minigame Walker"));
        Assert.Null(GameObject.Find("StartDialog(Clone)"));
        // The played flag is already saved while the cutscene is still waiting at its Minigame
        // Walker step.
        Assert.Equal(1, PlayerPrefs.GetInt("Chapter 2/cutsceneplayed"));
        // One tap ends the cutscene, and a second tap on the tile now opens the start dialog.
        host.Execute("tap 640,360");
        host.Execute("wait 1");
        Assert.False(Cutscene.cutscene_running);
        host.Execute("tap Map/Chapter 2/Tile 1");
        host.Execute("wait 1");
        Assert.NotNull(GameObject.Find("StartDialog(Clone)"));

        PlayerPrefs.DeleteKey("Chapter 1/cutsceneplayed");
        Map(3);
        host.Execute("tap Map/Chapter 1/Tile 1");
        host.Execute("wait 1");
        Assert.Equal("Chapter 1 Unlock", Cutscene.act_cutscene.name);
        // 0.3 s after a tap, the bubbles are cleared, the comic is showing and the walker is
        // within 0.5 units of tile 1.
        host.Execute("tap 640,360");
        host.Execute("wait 0.3");
        Assert.Empty(Bubbles());
        Assert.NotNull(GameObject.Find("Story/Comic01(Clone)"));
        Assert.True(Vector3.Distance(Chapter1.walker.transform.position, Chapter1.minigame_list[0].transform.position) < 0.5f);
        host.Execute("tap 640,360");
        host.Execute("wait 3");
        Assert.False(Cutscene.cutscene_running);

        // A cutscene that starts by itself (no chapter) with a story dialog step: a tap ends the step and the cutscene.
        var reveal = new GameObject("Reveal");
        // The object is kept inactive until the TapGesture, the autostarting Cutscene and an
        // inactive "Dialog" child carrying a DialogCutsceneComponent are all added, so the
        // cutscene starts with its step in place.
        reveal.SetActive(false);
        reveal.AddComponent<TapGesture>();
        reveal.AddComponent<Cutscene>().autostart = true;
        Make<DialogCutsceneComponent>("Dialog", reveal.transform).gameObject.SetActive(false);
        reveal.SetActive(true);
        host.Execute("wait 1");
        host.Execute("tap 640,360");
        host.Execute("wait 1");
        Assert.False(Cutscene.cutscene_running);
        Assert.Empty(Engine.Exceptions);
    }

    // J21: the story dialog box and the legacy speech bubble (no caller in the game) show what they are given.
    [Fact]
    public void TheStoryDialogBoxAndTheLegacyBubbleShowWhatTheyAreGiven()
    {
        ChapterOneOpen(1);
        Map(1);
        // Each term is shown as given, one bubble at a time: the first on the left, then, after
        // Close, the second on the right. A last Close removes the dialog.
        StoryDialogCustom.startStoryWithManualTerms(new System.Collections.Generic.List<string> { "Intro/01l_Hello there", "Intro/02r_Hi!" });
        host.Execute("wait 1");
        Assert.Equal("Intro/01l_Hello there", TextAt("StoryDialogCustom(Clone)/Left Bubble/Text"));
        Assert.Null(GameObject.Find("StoryDialogCustom(Clone)/Right Bubble"));
        host.Execute("click StoryDialogCustom(Clone)/Close");
        host.Execute("wait 1");
        Assert.Equal("Intro/02r_Hi!", TextAt("StoryDialogCustom(Clone)/Right Bubble/Text"));
        host.Execute("click StoryDialogCustom(Clone)/Close");
        host.Execute("wait 0.1");
        Assert.Null(GameObject.Find("StoryDialogCustom(Clone)"));

        var canvas = GameObject.Find("Story");
        // The bubble first shows "!"; a click on its image changes the text to "No meat", and it
        // is gone within 4 s.
        var bubble = SpeechBubble.create("!Shopping Cart/No Meat", Vector3.zero, canvas);
        host.Execute("wait 0.1");
        Assert.Equal("!", bubble.text.text);
        host.Execute("click Story/Speech Bubble(Clone)/Image");
        Assert.Equal("No meat", bubble.text.text);
        host.Execute("wait 4");
        Assert.Null(GameObject.Find("Story/Speech Bubble(Clone)"));
        Assert.Empty(Engine.Exceptions);
    }
}

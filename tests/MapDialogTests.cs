/*
 * Plays the map's HUD dialogs as a player would: each test writes a save with Saved or
 * PlayerPrefs, opens the map with Map, clicks and taps by object path through host, and checks
 * dialog texts, PlayerPrefs keys and singleton state. Calling Map again rebuilds the map from the
 * same PlayerPrefs, which the tests use to check what a second run keeps. WinTrivia plays an SDG
 * challenge's question and ordering dialogs to the end, and Pickup finds pickup icons under Map by
 * name. Each test ends by checking that Engine.Exceptions is empty.
 */
using DarkTonic.MasterAudio;
using UnityEngine.Purchasing;

// J13, J14, J15, J18, J19 and J20: the map's pickups, SDG achievements, info button, settings, shop, rate-us and
// Facebook dialogs, played on the map in the player.
public class MapDialogTests : World
{
    static string[] Texts(string path) { return GameObject.Find(path).GetComponentsInChildren<Text>().Select(t => t.text).ToArray(); }

    static GameObject Pickup(string kind)
    {
        // Matching by name prefix lets "DYK Pickup" find "DYK Pickup(Clone)". The result is null
        // when there is no such icon.
        return GameObject.Find("Map").GetComponentsInChildren<PickupIcon>().Select(p => p.gameObject).FirstOrDefault(g => g.name.StartsWith(kind));
    }

    // Answers every question right and drags the ordering rows into the given order, then claims.
    void WinTrivia(string[] right, string[] order)
    {
        // Each pass handles whichever dialog is open, the order dialog first, then waits 1.5 s and
        // looks again. The loop ends only when neither dialog remains.
        for (GameObject dialog; (dialog = GameObject.Find("OrderDialog(Clone)")) != null || GameObject.Find("TriviaDialog(Clone)") != null; host.Execute("wait 1.5"))
        {
            if (dialog != null)
            {
                var rows = dialog.GetComponent<OrderDialog>().rows;
                // For each position p, the row with text order[p] is dragged onto the row at p; a
                // row already in place is not dragged.
                for (int p = 0; p < order.Length; p++)
                {
                    var row = rows.First(r => r.GetComponentInChildren<Text>().text == order[p]);
                    if (row != rows[p]) host.Execute("drag OrderDialog(Clone)/Window/" + row.name + " OrderDialog(Clone)/Window/" + rows[p].name);
                    host.Execute("wait 0.5");
                }
                host.Execute("click OrderDialog(Clone)/Window/Done");
            }
            else
            {
                // First throws if no row's text is among the right answers, so every question the
                // challenge asks must have its answer in right.
                var answer = GameObject.Find("TriviaDialog(Clone)").GetComponent<TriviaDialog>().rows.First(b => right.Contains(b.GetComponentInChildren<Text>().text));
                host.Execute("click TriviaDialog(Clone)/Window/" + answer.name);
            }
        }
        host.Execute("wait 3");
        Claim();
    }

    [Fact]
    public void J13_PickupIconsAppearAreCollectedAndKeptAcrossRuns()
    {
        Saved(1, 3, 3, 3);
        Map();
        // The DYK pickup is expected within 28 s. Tapping it shows goal 1's text and sets SDG01 to
        // 1.
        host.Execute("wait 28");
        var dyk = Pickup("DYK Pickup");
        Assert.NotNull(dyk);
        host.Execute("tap Map/Pickup Area/DYK Pickup(Clone)");
        host.Execute("wait 1");
        Assert.Equal("Goal 1: end poverty in all its forms everywhere.", TextAt("DidYouKnow(Clone)/Text"));
        Assert.Equal(1, PlayerPrefs.GetInt("SDG01"));
        host.Execute("click DidYouKnow(Clone)");
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("DidYouKnow(Clone)"));

        GameObject icon = null;
        // Polls up to 15 times, 20 s apart, for up to 300 s, and takes the first resource pickup
        // found in the order Planet, Manpower, Assets.
        for (int i = 0; i < 15 && (icon = new[] { "Planet", "Manpower", "Assets" }.Select(k => Pickup(k + " Pickup")).FirstOrDefault(g => g != null)) == null; i++)
            host.Execute("wait 20");
        Assert.NotNull(icon);
        // The array index (0, 1 or 2) is cast to WRResource.Type, so these names must line up with
        // the enum's first three values.
        var type = (WRResource.Type)System.Array.FindIndex(new[] { "Planet", "Manpower", "Assets" }, k => icon.name.StartsWith(k));
        host.Execute("tap Map/Pickup Area/" + icon.name);
        host.Execute("wait 0.2");
        Assert.NotNull(GameObject.Find("HUD/Flying Icon(Clone)"));
        host.Execute("wait 2");
        // After the flying icon lands, the resource, its HUD slider and its saved key all read 3,
        // and one pickup is counted.
        Assert.Equal(3, Resource(type));
        Assert.Equal(3f, GameObject.Find("HUD/" + type + " Bar/Slider").GetComponent<Slider>().value);
        Assert.Equal(3, PlayerPrefs.GetInt("Resource/" + type));
        Assert.Equal(1, PlayerPrefs.GetInt("pickedupresourcecount"));

        // Waits up to 50 s for a new DYK pickup, then reloads the map. The restored icon must keep
        // the same x and z; height is not compared.
        for (int i = 0; i < 10 && Pickup("DYK Pickup") == null; i++) host.Execute("wait 5");
        var kept = Pickup("DYK Pickup").transform.position;
        Map();
        var restored = GameObject.Find("Map/DYK Pickup(Clone)");
        Assert.NotNull(restored);
        Assert.Equal(new Vector2(kept.x, kept.z), new Vector2(restored.transform.position.x, restored.transform.position.z));

        // A second manager goes at once and brings no icons of its own.
        var second = new GameObject("Pickups");
        // The second manager gets its prefabs while inactive. Once it is active there must still
        // be exactly one DYK pickup.
        second.SetActive(false);
        var manager = second.AddComponent<PickupIconManager>();
        manager.DYKPickupIconPrefab = PickupIconManager.instance.DYKPickupIconPrefab;
        manager.resourcePickupIconsPrefab = PickupIconManager.instance.resourcePickupIconsPrefab;
        second.SetActive(true);
        host.Execute("wait 0.1");
        Assert.Single(GameObject.Find("Map").GetComponentsInChildren<PickupIcon>(), p => p.name.StartsWith("DYK Pickup"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J14_AchievementsShowTheGoalsByStateAndTheChallengeCompletesOne()
    {
        Saved(1, 3, 3, 3);
        Map();
        host.Execute("click HUD/Achievements");
        host.Execute("wait 1");
        var elements = GameObject.Find("AchievementDialog(Clone)").GetComponentsInChildren<AchievementElement>();
        // On a fresh save, goal 1 shows 0/2 bubbles with no button, and goal 2 is locked, showing
        // a superpower count of 3.
        Assert.Equal("Collected did you know bubbles: 0/2", elements[0].m_ProgressBar.GetComponentInChildren<Text>().text);
        Assert.False(elements[0].m_Button.gameObject.activeSelf);
        Assert.Equal("Locked", elements[1].m_Button.GetComponentInChildren<Text>().text);
        Assert.Equal("3", elements[1].m_SuperPowerCount.text);
        host.Execute("click AchievementDialog(Clone)/Window/Back");
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("AchievementDialog(Clone)"));

        // With these values, goal 1 offers "Start Challenge" and goal 2 shows 1/2.
        PlayerPrefs.SetInt("SDG01", 100);
        PlayerPrefs.SetInt("SDG02", 1);
        Map();
        host.Execute("click HUD/Achievements");
        host.Execute("wait 1");
        elements = GameObject.Find("AchievementDialog(Clone)").GetComponentsInChildren<AchievementElement>();
        Assert.Equal("Start Challenge", elements[0].m_Button.GetComponentInChildren<Text>().text);
        Assert.Equal("Collected did you know bubbles: 1/2", elements[1].m_ProgressBar.GetComponentInChildren<Text>().text);
        host.Execute("click AchievementDialog(Clone)/Window/Content/AchievementElement(Clone)/Button");
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("AchievementDialog(Clone)"));
        Assert.Equal("Goal 1: No poverty", TextAt("StartDialog(Clone)/Window/Title"));
        host.Execute("click StartDialog(Clone)/Window/Start");
        host.Execute("wait 2");
        // Winning the challenge sets SDG01 to 1000 and marks goal 1 completed, so its element
        // shows "Challenge completed" with the globe and without rewards.
        WinTrivia(new[] { "In the countryside", "A steady income" }, new[] { "Go to school", "Learn a trade", "Find a job", "Save money" });
        Assert.Equal(1000, PlayerPrefs.GetInt("SDG01"));
        Assert.Equal(sdg_state.completed, SDGManager.instance.list[0].state);

        host.Execute("click HUD/Achievements");
        host.Execute("wait 1");
        var done = GameObject.Find("AchievementDialog(Clone)").GetComponentsInChildren<AchievementElement>()[0];
        Assert.Equal("Challenge completed", done.m_Button.GetComponentInChildren<Text>().text);
        Assert.True(done.m_Globe.activeSelf);
        Assert.False(done.m_Rewards.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    // The tutorials are queued with the call a cutscene's tutorial step makes (TutorialCutsceneComponent); a tap on a
    // pillar bar shows the pillar tutorial.
    [Fact]
    public void J15_InfoButtonPlaysThePendingTutorialsThenReplaysThePlayedOnesAcrossRuns()
    {
        Saved(1);
        Map();
        // There is no Info button until a tutorial is queued.
        Assert.Null(GameObject.Find("HUD/Info"));
        host.Execute("click HUD/Planet Bar");
        host.Execute("wait 0.5");
        Assert.Equal("Fill the three pillars to reach the next level.", TextAt("Tutorial Pillars(Clone)/Tutorial Pillars Content(Clone)"));
        host.Execute("click Tutorial Pillars(Clone)/Tap");
        host.Execute("wait 0.5");
        // Two tutorials are queued, so the counter reads 2. Info plays the map tutorial first, and
        // the counter drops to 1.
        GameEngine.instance.add_tutorial(GameEngine.instance.tutorial_prefab_list[0]);
        GameEngine.instance.add_tutorial(GameEngine.instance.tutorial_prefab_list[1]);
        host.Execute("wait 3");
        Assert.Equal("2", TextAt("HUD/Info/Counter"));
        host.Execute("click HUD/Info");
        host.Execute("wait 0.5");
        Assert.Equal("Drag the map to look around, tap a tile to start a mission.", TextAt("Tutorial Map(Clone)/Tutorial Map Content(Clone)"));
        Assert.Equal("1", TextAt("HUD/Info/Counter"));
        host.Execute("click Tutorial Map(Clone)/Tap");
        host.Execute("wait 0.5");
        Assert.Null(GameObject.Find("Tutorial Map(Clone)"));

        // After a reload the count of 1 is kept. Info then plays Pillars and then Map, after which
        // the counter disappears; on the next run Info replays Pillars.
        Map();
        Assert.Equal("1", TextAt("HUD/Info/Counter"));
        foreach (var expected in new[] { "Tutorial Pillars", "Tutorial Map" })
        {
            host.Execute("click HUD/Info");
            host.Execute("wait 0.5");
            Assert.NotNull(GameObject.Find(expected + "(Clone)"));
            host.Execute("click " + expected + "(Clone)/Tap");
            host.Execute("wait 0.5");
        }
        Assert.Null(GameObject.Find("HUD/Info/Counter"));

        Map();
        host.Execute("click HUD/Info");
        host.Execute("wait 0.5");
        Assert.NotNull(GameObject.Find("Tutorial Pillars(Clone)"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J18_SettingsSetTheVolumesTryFacebookRollTheCreditsAndOpenRateUs()
    {
        Saved(2, 3);
        PlayerPrefs.SetInt("LifeCount", 2);
        Map();
        host.Execute("click HUD/Settings");
        host.Execute("wait 1");
        Assert.Equal("v1.0", TextAt("SettingsDialog(Clone)/Window/Version"));
        // These drags must leave the music volume at 0.75 and the saved MixerVolume at 0.2.
        host.Execute("drag SettingsDialog(Clone)/Window/Music 25,100");
        host.Execute("drag SettingsDialog(Clone)/Window/Sound -30,50");
        Assert.Equal(0.75f, PersistentAudioSettings.MusicVolume.Value, 3);
        Assert.Equal(0.2f, PlayerPrefs.GetFloat("MixerVolume"), 3);

        // Facebook login leaves the button reading "Login" and opens no loading window.
        host.Execute("click SettingsDialog(Clone)/Window/Facebook Login");
        host.Execute("wait 1");
        Assert.Equal("Login", TextAt("SettingsDialog(Clone)/Window/Facebook Login/Text"));
        Assert.Null(GameObject.Find("LoadingWindow(Clone)"));
        // Invite has no assertion of its own; it is covered only by the final Engine.Exceptions
        // check.
        host.Execute("click SettingsDialog(Clone)/Window/Invite");

        host.Execute("click SettingsDialog(Clone)/Window/Credits");
        host.Execute("wait 0.5");
        var scroll = GameObject.Find("Credits(Clone)/Scroll").GetComponent<ScrollRect>();
        // The credits must scroll down by themselves: after 3 s, the normalized position is below
        // where it started.
        float top = scroll.verticalNormalizedPosition;
        host.Execute("wait 3");
        Assert.True(scroll.verticalNormalizedPosition < top);
        host.Execute("click Credits(Clone)/Close");
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("Credits(Clone)"));

        // The confirmation has no Description; No closes it and tile 1 keeps rank 3.
        host.Execute("click SettingsDialog(Clone)/Window/Reset Progress");
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("AreYouSureDialog(Clone)/Window/Description"));
        host.Execute("click AreYouSureDialog(Clone)/Window/No");
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("AreYouSureDialog(Clone)"));
        Assert.Equal(3, PlayerPrefs.GetInt("Chapter 1/Tile 1/rank"));

        // Rate Us closes Settings. Yes, then Yes on the next page, saves GameRated as 1.
        host.Execute("click SettingsDialog(Clone)/Window/Rate Us");
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("SettingsDialog(Clone)"));
        Assert.Equal("Yes", TextAt("RateUsDialog(Clone)/Window/Button 1/Text"));
        host.Execute("click RateUsDialog(Clone)/Window/Button 1");
        host.Execute("wait 1.5");
        host.Execute("click RateUsDialog(Clone)/Window/Button 1");
        host.Execute("wait 1");
        Assert.Equal(1, PlayerPrefs.GetInt("GameRated"));

        // Reset progress, Yes: the map starts again as a new game, and a second run finds it so.
        host.Execute("click HUD/Settings");
        host.Execute("wait 1");
        host.Execute("click SettingsDialog(Clone)/Window/Reset Progress");
        host.Execute("wait 1");
        host.Execute("click AreYouSureDialog(Clone)/Window/Yes");
        // Yes restarts as a new game: a cutscene is running, lives are 5, GameRated is 0 and no
        // superpower button is left.
        host.Execute("wait 3");
        Assert.True(Cutscene.cutscene_running);
        Assert.Equal(5, LifeSystem.instance.Life);
        Assert.Equal(0, PlayerPrefs.GetInt("GameRated"));
        Assert.Null(ResourceManager.instance.SuperPowerGUI.GetComponentInChildren<Button>(true));
        // The same checks run before and after a reload: only tile 1 is unlocked, all ranks are 0,
        // the level is 1 and chapter 2 is absent.
        foreach (var restart in new[] { false, true })
        {
            if (restart) Map();
            var tiles = GameObject.Find("Map/Chapter 1").GetComponent<Chapter>().minigame_list;
            Assert.Equal(new[] { false, true, true, true }, tiles.Take(4).Select(m => m.locked));
            Assert.True(tiles.All(m => m.Rank == 0));
            Assert.Equal(1, LevelupSystem.instance.ActLevel);
            Assert.Null(GameObject.Find("Map/Chapter 2"));
        }
        Assert.Empty(Engine.Exceptions);
    }

    // J18 cheats: while cheatEnabled they refill the lives, unlock every tile and give superpower; the toggle hides them
    // and the fast-forward button.
    [Fact]
    public void CheatsWorkWhileEnabledAndTheToggleHidesThem()
    {
        Saved(1);
        PlayerPrefs.SetInt("LifeCount", 2);
        Map();
        host.Execute("click HUD/Settings");
        host.Execute("wait 1");
        // The three cheats refill lives to 5, give 10 superpower and leave tile 4 at rank 3.
        host.Execute("click SettingsDialog(Clone)/Window/Life Cheat");
        host.Execute("click SettingsDialog(Clone)/Window/Superpower Cheat");
        host.Execute("click SettingsDialog(Clone)/Window/Resources Cheat");
        host.Execute("wait 1");
        Assert.Equal(5, LifeSystem.instance.Life);
        Assert.Equal(10, Resource(WRResource.Type.SuperPower));
        Assert.Equal(3, PlayerPrefs.GetInt("Chapter 1/Tile 4/rank"));

        // The toggle turns cheatEnabled off and hides the cheat buttons and Fast Forward. The
        // reopened dialog has no toggle either.
        host.Execute("click SettingsDialog(Clone)/Window/Cheats");
        Assert.False(GameEngine.instance.cheatEnabled);
        Assert.Null(GameObject.Find("SettingsDialog(Clone)/Window/Life Cheat"));
        Assert.Null(GameObject.Find("HUD/Fast Forward"));
        host.Execute("click SettingsDialog(Clone)/Window/Close");
        host.Execute("wait 1");
        host.Execute("click HUD/Settings");
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("SettingsDialog(Clone)/Window/Cheats"));
        Assert.Null(GameObject.Find("SettingsDialog(Clone)/Window/Superpower Cheat"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J19_ShopListsTheProductsAndAPurchaseAnswersUnpaid()
    {
        Saved(1, 3);
        Map();
        host.Execute("click HUD/Shop");
        host.Execute("wait 1");
        var rows = GameObject.Find("PurchaseDialog(Clone)").GetComponentsInChildren<PurchaseElement>();
        Assert.Equal(new[] { "Handful of Superpower", "Bag of Superpower", "Box of Superpower", "Chest of Superpower", "Mountain of Superpower" },
            rows.Select(r => r.m_Title.text));
        Assert.Equal(new[] { "10", "25", "60", "130", "280" }, rows.Select(r => r.m_SuperpowerCountText.text));
        // Without a connection, buying gives the no-internet message and adds no superpower.
        host.Execute("click PurchaseDialog(Clone)/Window/Content/PurchaseElement(Clone)/Buy");
        host.Execute("wait 2");
        Assert.Equal("There is no internet connection.", TextAt("PurchaseGainedWindow(Clone)/Window/Description"));
        Assert.Equal(0, Resource(WRResource.Type.SuperPower));
        host.Execute("click PurchaseGainedWindow(Clone)/Window/Ok");
        host.Execute("click PurchaseDialog(Clone)/Window/Close");
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("PurchaseDialog(Clone)"));

        host.Execute("click HUD/More Games");
        host.Execute("wait 1");
        Assert.Equal(new[] { "Game One", "Game Two" }, GameObject.Find("MoreGamesDialog(Clone)").GetComponentsInChildren<MoreGamesRow>().Select(r => r.GetComponentInChildren<Text>().text));
        Assert.Empty(Engine.Exceptions);
    }

    // J19 rule: with a connection (the patch file downloaded; the stand-in has none) the shop asks the store. The store
    // approves the purchase (the test's own call), but the game validates its receipt, which the stand-in's validator
    // cannot verify: IAPController refuses it and the shop says "Purchase failed" with no superpower added.
    [Fact]
    public void AnApprovedPurchaseWhoseReceiptCannotBeVerifiedIsRefused()
    {
        Saved(1, 3);
        Map();
        host.Execute("click HUD/Shop");
        host.Execute("wait 1");
        // hasNetwork is set by hand and the store is told to approve this product's next purchase.
        // The purchase is still refused, and the store stays available.
        IAPController.instance.hasNetwork = true;
        UnityPurchasing.TestApproveNextPurchase("worldrescuec0t1");
        host.Execute("click PurchaseDialog(Clone)/Window/Content/PurchaseElement(Clone)/Buy");
        host.Execute("wait 2");
        Assert.Equal("Purchase failed. Please try again.", TextAt("PurchaseGainedWindow(Clone)/Window/Description"));
        Assert.Equal(0, Resource(WRResource.Type.SuperPower));
        Assert.True(IAPController.instance.isStoreAvaliable());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J20_RateUsAfterTheFirstWinTakesTheRatingThenTheTileIsDone()
    {
        Saved(1, 3);
        PlayerPrefs.SetInt("Resource/Superpower", 1);
        Map();
        // Solving tile 2 shows the rate dialog. The tile's Path appears only after the dialog is
        // answered and closed.
        Solve("Map/Chapter 1/Tile 2");
        Assert.Equal("Do you like World Rescue?", TextAt("RateUsDialog(Clone)/Window/Title"));
        host.Execute("click RateUsDialog(Clone)/Window/Button 1");
        host.Execute("wait 1.5");
        Assert.Equal("Rate us five stars!", TextAt("RateUsDialog(Clone)/Window/Description"));
        Assert.Equal("Later", TextAt("RateUsDialog(Clone)/Window/Button 3/Text"));
        Assert.Null(GameObject.Find("Map/Chapter 1/Tile 2/Path"));
        host.Execute("click RateUsDialog(Clone)/Window/Button 1");
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("RateUsDialog(Clone)"));
        Assert.Equal(1, PlayerPrefs.GetInt("GameRated"));
        Assert.NotNull(GameObject.Find("Map/Chapter 1/Tile 2/Path"));
        Assert.Empty(Engine.Exceptions);
    }

    // J20 branches: No leads to E-mail / Survey / Later (the first two mark the game rated, Later does not); the Facebook
    // offer (not logged in: the log-in offer, whose action tries the log-in) marks the player invited on its action, not
    // on Later; the recruiter window invites or closes, sets no flag, and lets the tile finish either way. It shows after
    // the first win of chapter 2's first tile, which is open from the start.
    [Fact]
    public void RateUsNoPathsFacebookLaterAndTheRecruiterSetTheirFlagsOrNone()
    {
        Saved(3, 3);
        PlayerPrefs.SetInt("Resource/Superpower", 1);
        Map();
        // GameRated is deleted before each branch. Button 3 (Later) leaves it at 0; Button 2
        // (Survey) and Button 1 (E-mail) set it to 1.
        foreach (var (button, rated) in new[] { ("Button 3", 0), ("Button 2", 1), ("Button 1", 1) })
        {
            PlayerPrefs.DeleteKey("GameRated");
            GameEngine.instance.rateUs();
            host.Execute("wait 1");
            // Button 3 on the first page is the "No" answer that leads to the comments page.
            host.Execute("click RateUsDialog(Clone)/Window/Button 3");
            host.Execute("wait 1.5");
            Assert.Equal("Send us your comments!", TextAt("RateUsDialog(Clone)/Window/Description"));
            Assert.Equal(new[] { "E-mail", "Survey", "Later" }, new[] { 1, 2, 3 }.Select(i => TextAt("RateUsDialog(Clone)/Window/Button " + i + "/Text")));
            host.Execute("click RateUsDialog(Clone)/Window/" + button);
            host.Execute("wait 1");
            Assert.Null(GameObject.Find("RateUsDialog(Clone)"));
            Assert.Equal(rated, PlayerPrefs.GetInt("GameRated"));
        }

        // FacebookInvited is not cleared between passes, so Later has to run before Action: after
        // Action, Later would read 1. Only Action logs the cancelled login.
        foreach (var (button, invited) in new[] { ("Later", 0), ("Action", 1) })
        {
            GameEngine.instance.offerFacebook();
            host.Execute("wait 1");
            Assert.Equal("Log in", TextAt("FacebookOfferingDialog(Clone)/Window/Title"));
            var said = Sounds("click FacebookOfferingDialog(Clone)/Window/" + button, "wait 3");
            Assert.Equal(invited == 1, said.Contains("User cancelled login"));
            Assert.Null(GameObject.Find("FacebookOfferingDialog(Clone)"));
            Assert.Null(GameObject.Find("LoadingWindow(Clone)"));
            Assert.Equal(invited, PlayerPrefs.GetInt("FacebookInvited"));
        }
        PlayerPrefs.DeleteKey("FacebookInvited");

        foreach (var button in new[] { "Invite", "Later" })
        {
            bool finished = false;
            // The lambda sets the local finished flag when the window reports it is done, for
            // Invite and for Later alike.
            GameEngine.instance.recruiterWindow().onFinishDelegates += () => finished = true;
            host.Execute("wait 1");
            host.Execute("click RecruiterWindow(Clone)/Window/" + button);
            host.Execute("wait 1");
            Assert.True(finished);
            Assert.Null(GameObject.Find("RecruiterWindow(Clone)"));
        }
        Assert.False(PlayerPrefs.HasKey("FacebookInvited"));

        // The first win of chapter 2's first tile brings up the recruiter window.
        Solve("Map/Chapter 2/Tile 1");
        Assert.Equal("Invite your friends to help you save the world!", TextAt("RecruiterWindow(Clone)/Window/Text"));
        Assert.Empty(Engine.Exceptions);
    }
}

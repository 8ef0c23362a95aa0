// J29 (the Shopping cart): products dragged from the shelves into the cart and back, the bars against the needs,
// the aisle scrolled, finish, reset; played with the player's commands from the map tile or loaded as
// GameEngine.startMission loads a mission.
public class ShoppingCartTests : MissionWorld
{
    /// <summary>
    /// Tray ends with a space, so appending a product name gives that element's object name, e.g.
    /// "…ShoppingCartElement Bread".
    /// </summary>
    const string Tray = "MINIGAME/Ground/Tray/ShoppingCartElement ", Cart = "MINIGAME/Cart";

    static ShoppingCartGame Game { get { return ShoppingCartGame.instance; } }
    /// <summary>
    /// Product names of the elements under the cart, in child order.
    /// </summary>
    static string[] InCart() { return Game._cart.GetComponentsInChildren<ShoppingCartElement>().Select(e => e._product._name).ToArray(); }

    // The map with chapter 1's first three tiles done, so that the Shopping tile (the fourth) is open.
    void SavedMap()
    {
        PlayerPrefs.SetInt("Chapter 1/isactive", 1);
        PlayerPrefs.SetInt("Chapter 1/cutsceneplayed", 1);
        Won(3, 3, 3);
        // Map is used, not MinigameMap: there are no taps past an opening and no exception mark,
        // so these tests check Engine.Exceptions as a whole.
        Map();
    }

    // A situation loaded the way GameEngine.startMission loads it, past its start dialog and the tutorial.
    void Mission(string situation)
    {
        SavedMap();
        StartMission("shoppingcartgame", "Chapter 1/Tile 4", situation);
        Play();
    }

    void Play()
    {
        PastTutorial("Shopping Tutorial", 20);
        host.Execute("wait 0.5");
    }

    void Buy(params string[] products)
    {
        foreach (var p in products)
        {
            // Each product is dragged on its own and given 1.5 seconds before the next drag or any
            // check.
            host.Execute("drag " + Tray + p + " " + Cart);
            host.Execute("wait 1.5");
        }
    }

    // The speech bubble's text once it is typed in.
    string Said()
    {
        host.Execute("wait 2");
        // After 2 seconds of typing, " \n" becomes "\n" before every newline turns into a space. A
        // line wrapped after a space then yields one space, not two: "little \nmoney" becomes
        // "little money".
        return TextAt("MINIGAME/Canvas/SpeechBubble_v2(Clone)/Body/Text").Replace(" \n", "\n").Replace("\n", " ");
    }

    static readonly WRResource.Type[] PillarTypes = { WRResource.Type.Planet, WRResource.Type.Manpower, WRResource.Type.Assets };
    /// <summary>
    /// Current amounts of Planet, Manpower and Assets, in that order.
    /// </summary>
    static int[] Pillars() { return PillarTypes.Select(Resource).ToArray(); }

    // The evaluation taken: what it added to the pillars since `before`.
    int[] Done(int[] before)
    {
        host.Execute("click EvalDialog(Clone)/Window/Done");
        host.Execute("wait 3");
        // Pillar amounts are compared pairwise after Done is clicked and 3 seconds pass: 19, 7, 5
        // in the won run, and all 0 when nothing is paid.
        return Pillars().Zip(before, (a, b) => a - b).ToArray();
    }

    [Fact]
    public void J29_ACartThatMeetsTheNeedsFinishesWithScoreStarsAndPillars()
    {
        SavedMap();
        StartFromTile("Chapter 1/Tile 4");
        WaitFor(() => GameObject.Find("MINIGAME/Canvas/SpeechBubble_v2(Clone)") != null, 20);
        Assert.Equal("We have a long list and little money.", Said());
        var panels = new[] { "Professor", "Customer" }.Select(p => GameObject.Find("MINIGAME/Canvas/" + p)).ToArray();
        // Each character panel renders the game's left or right character camera into a
        // RenderTexture.
        Assert.Equal(new[] { Game._leftCharacterCamera, Game._rightCharacterCamera }, panels.Select(p => p.GetComponent<CameraViewPanel>().RenderCamera.gameObject));
        Assert.All(panels, p => Assert.IsType<RenderTexture>(p.GetComponent<RawImage>().texture));
        Assert.NotNull(GameObject.Find("MINIGAME/Canvas/Hint/Text"));
        Play();
        // The hint text is gone once the tutorial is tapped away.
        Assert.Null(GameObject.Find("MINIGAME/Canvas/Hint/Text"));
        var pillars = Pillars();
        Buy("Bread", "Apples");
        Assert.Equal(2f, Game._productEnvironmentBar.value);
        Buy("Chocolate");
        // Bread, apples and chocolate leave 18 of the 30 that Reset restores below.
        Assert.Equal("18", TextAt("MINIGAME/Canvas/Money"));
        Assert.Equal(new float[] { -10, 20, 12 }, new[] { Game._healthBar, Game._energyBar, Game._luxuryBar }.Select(b => b.Value));
        // The cake can't be afforded: the cart keeps its three items and the not-enough-money
        // panel shows.
        Buy("Birthday Cake");
        Assert.Equal(new[] { "Bread", "Apples", "Chocolate" }, InCart());
        Assert.True(Game._notEnoughMoneyPanel.activeSelf);

        host.Execute("click MINIGAME/Canvas/Finish");
        Assert.Equal("Thank you", Said());
        var eval = Evaluation(20, 12);
        Assert.Contains("Score Text(Clone): Base Score: 100", eval);
        Assert.Contains("Score Text(Clone): Bonus: 120", eval);
        Assert.NotNull(GameObject.Find("EvalDialog(Clone)/Window/Success Bar/Stars/Star 2/Gold"));
        Assert.Null(GameObject.Find("EvalDialog(Clone)/Window/Success Bar/Stars/Star 3/Gold"));
        // Two gold stars go with rank 2 saved for the tile and pillars raised by 19, 7 and 5.
        Assert.Equal(new[] { 19, 7, 5 }, Done(pillars));
        Assert.Equal(2, PlayerPrefs.GetInt("Chapter 1/Tile 4/rank"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnUnmetNeedEndsWithItsMessageAndNoReward()
    {
        Mission("s1");
        var pillars = Pillars();
        Buy("Bread", "Bread");
        host.Execute("click MINIGAME/Canvas/Finish");
        // The first Finish with an unmet need only shows this message. The second goes on to an
        // evaluation with no score and no pay.
        Assert.Equal("Hmm, you have not filled up the required pillar levels. Next time work more on your Luxury pillars!", Said());
        host.Execute("click MINIGAME/Canvas/Finish");
        var eval = Evaluation(20, 12);
        Assert.DoesNotContain(eval, t => t.StartsWith("Score Text"));
        Assert.Contains("Text: Try again!", eval);
        Assert.Equal(new[] { 0, 0, 0 }, Done(pillars));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void DragsBackToTheShelvesOrNowhereResetAndScrollingKeepTheCartRight()
    {
        Mission("s1");
        Buy("Apples", "Chocolate", "Chocolate");
        Assert.Equal("0", TextAt(Tray + "Chocolate/Remaining"));
        // A chocolate dragged from the cart onto the shelves goes back to its tray. Remaining goes
        // from 0 to 1 and money from 16 to 21, so one chocolate costs 5.
        host.Execute("drag " + Cart + "/ShoppingCartElement Chocolate(Clone) 560,300");
        host.Execute("wait 1");
        Assert.Equal(new[] { "Apples", "Chocolate" }, InCart());
        Assert.Equal("1", TextAt(Tray + "Chocolate/Remaining"));
        Assert.Equal("21", TextAt("MINIGAME/Canvas/Money"));
        // A tray product dropped on empty ground is not bought.
        host.Execute("drag " + Tray + "Sausages 640,650");
        host.Execute("wait 1");
        Assert.Equal(new[] { "Apples", "Chocolate" }, InCart());
        // A cart element dropped on empty ground is removed, and money goes from 21 to 26.
        host.Execute("drag " + Cart + "/ShoppingCartElement Chocolate(Clone) 640,650");
        host.Execute("wait 3");
        Assert.Equal(new[] { "Apples" }, InCart());
        Assert.Equal("26", TextAt("MINIGAME/Canvas/Money"));

        var ground = GameObject.Find("MINIGAME/Ground").transform;
        // A short upward drag scrolls the aisle part way. Three long drags stop the ground at z =
        // -36, and the scrolling leaves the cart as it was.
        host.Execute("drag 418,400 418,330");
        host.Execute("wait 2");
        Assert.InRange(ground.position.z, -35f, -3f);
        for (int i = 0; i < 3; i++) host.Execute("drag 418,500 418,150");
        host.Execute("wait 2");
        Assert.Equal(-36f, ground.position.z);
        Assert.Equal(new[] { "Apples" }, InCart());

        // Reset empties the cart, restores the 30 and zeroes all three bars.
        host.Execute("click MINIGAME/Canvas/Reset");
        host.Execute("wait 2");
        Assert.Empty(InCart());
        Assert.Equal("30", TextAt("MINIGAME/Canvas/Money"));
        Assert.Equal(new float[] { 0, 0, 0 }, new[] { Game._healthBar, Game._energyBar, Game._luxuryBar }.Select(b => b.Value));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ADietSituationWithoutStartDialogCountsOnlyMeatsLossesAndSoundsANeedMetOnce()
    {
        Mission("s2");
        // The s2 situation has no start cutscene and no Birthday Cake on the shelves.
        Assert.True(Game.start_cutscene == null);
        Assert.Null(GameObject.Find(Tray + "Birthday Cake"));
        Buy("Sausages");
        // Meat is refused with this message, and only health takes its -10.
        Assert.Equal("We do not eat meat!", Said());
        Assert.Equal(new float[] { -10, 0, 0 }, new[] { Game._healthBar, Game._energyBar, Game._luxuryBar }.Select(b => b.Value));
        // Two breads are bought while Sounds records, and exactly one logged line plays
        // GUI/Warning.
        var sounds = Sounds("drag " + Tray + "Bread " + Cart, "wait 1.5", "drag " + Tray + "Bread " + Cart, "wait 1.5");
        Assert.Single(sounds.Split('\n'), l => l.StartsWith("sound: play GUI/Warning"));
        Assert.Empty(Engine.Exceptions);
    }
}

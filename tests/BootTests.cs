// J01 and J02: the two first scenes, each ending in the world map.
public class BootTests : World
{
    [Fact]
    public void GlobeSpinsGiftsAreCollectedAndTheMapLoads()
    {
        string hint() => TextAt("App/LoadingScreen/Hint");
        // A first host built with 1 only supplies a hint to compare against; the driven host,
        // built with 0, must show a different one.
        new Host("LuckyGlobe", 1, PrefsFile);
        var otherHint = hint();
        host = new Host("LuckyGlobe", 0, PrefsFile);
        Assert.NotEqual(otherHint, hint());
        host.Execute("drag Globe 1270,360");
        var gift = GameObject.Find("Globe/Gifts/Gift 1");
        Assert.NotNull(gift);
        host.Execute("tap Globe/Gifts/Gift 1");
        host.Execute("wait 0.1");
        Assert.False(gift);
        var globe = GameObject.Find("Globe").transform;
        // The pinches run in this order: each later one starts from the scale the previous one
        // left, and the last must shrink the globe from about 4 back to between 1 and 1.1.
        host.Execute("pinch 640,360 100 140");
        Assert.Equal(1.9f, globe.localScale.x, 2);
        host.Execute("pinch 640,360 100 600");
        Assert.InRange(globe.localScale.x, 3.9f, 4f);
        host.Execute("pinch 640,360 600 100");
        Assert.InRange(globe.localScale.x, 1f, 1.1f);
        host.Execute("wait 10");
        Assert.True(GameObject.Find("HUD/ExitScreen"));
        Assert.Matches("Loading finished\\s+music: playlist Map playlist", Sounds("click HUD/ExitScreen/Continue", "wait 4"));
        Assert.NotNull(GameEngine.instance);
        Assert.Null(GameObject.Find("Globe"));
        Assert.Null(GameObject.Find("App/LoadingScreen"));
        // On the map, Escape opens the quit menu instead of quitting.
        Assert.DoesNotContain("Application.Quit", Sounds("key Escape"));
        Assert.True(GameObject.Find("QuitMenu(Clone)"));
        host.Execute("click QuitMenu(Clone)/Window/No");
        Assert.Equal(-25.8064f, PlayerPrefs.GetFloat("Last Map Position x"), 3);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void LoaderAsksAgainWithTheLongerTextAndLoadsOnceAllowed()
    {
        // This is static state, so the finally block puts it back to 0 for later tests. With 3
        // refusals, OK is refused three times under the first text, and the fourth dialog shows
        // the longer text.
        UniAndroidPermission.Refusals = 3;
        try
        {
            var host = new Host("Loader", 0, PrefsFile);
            Text text() => GameObject.Find("PermissionsDialog(Clone)/Window/Text").GetComponent<Text>();
            for (int i = 0; i < 3; i++)
            {
                Assert.StartsWith("World Rescue needs access", text().text);
                host.Execute("click PermissionsDialog(Clone)/Window/OK");
                host.Execute("wait 1");
            }
            Assert.StartsWith("The game can not run without accepting the permissions.", text().text);
            host.Execute("click PermissionsDialog(Clone)/Window/OK");
            host.Execute("wait 0.6");
            Assert.StartsWith("Loading", GameObject.Find("Canvas/LoadingScreen/LoadingText").GetComponent<Text>().text);
            Assert.True(GameObject.Find("Canvas/LoadingScreen/Progress").GetComponent<Slider>().value > 0);
            host.Execute("wait 2");
            Assert.NotNull(GameEngine.instance);
        }
        finally { UniAndroidPermission.Refusals = 0; }
    }
}

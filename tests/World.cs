global using System;
global using System.Collections.Generic;
global using System.Linq;
global using UnityEngine;
global using UnityEngine.SceneManagement;
global using UnityEngine.UI;
global using Xunit;
using System.IO;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts a fresh headless world with its own PlayerPrefs file and a fixed seed.
public abstract class World
{
    /// <summary>
    /// Each test object gets its own save file, so no save is shared between tests.
    /// </summary>
    protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + System.Guid.NewGuid() + ".json");
    protected Host host;

    protected World()
    {
        Resources.Root = null;
        Engine.Reset(0);
        PlayerPrefs.FilePath = PrefsFile;
    }

    protected static T Make<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        // false keeps the local position, rotation and scale instead of the world ones.
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    // The world map started in the player on the save in PlayerPrefs, let run for `seconds`.
    protected void Map(float seconds = 3)
    {
        // The player reads the same file the test wrote through PlayerPrefs.
        host = new Host("world_map_test", 0, PrefsFile);
        // Invariant keeps a fractional wait as "2.5" under any culture.
        host.Execute(FormattableString.Invariant($"wait {seconds}"));
    }

    // A save: level and chapter 1 open, its first tiles done with the given ranks (the next one open).
    protected static void Saved(int level, params int[] ranks)
    {
        PlayerPrefs.SetInt("Resource/Level", level);
        PlayerPrefs.SetInt("Chapter 1/isactive", 1);
        PlayerPrefs.SetInt("Chapter 1/cutsceneplayed", 1);
        // Chapter 2 is active only from level 2 on.
        PlayerPrefs.SetInt("Chapter 2/isactive", level > 1 ? 1 : 0);
        PlayerPrefs.SetInt("Chapter 2/cutsceneplayed", 1);
        Won(ranks);
    }

    // Chapter 1's first tiles done with the given ranks, the next one open.
    protected static void Won(params int[] ranks)
    {
        // This runs one past the ranks, so the tile after the last rank is unlocked with rank 0.
        // Won(3, 3) unlocks tiles 1 to 3, with tile 3 at rank 0.
        for (int i = 0; i <= ranks.Length; i++)
        {
            PlayerPrefs.SetInt("Chapter 1/Tile " + (i + 1) + "/locked", 0);
            PlayerPrefs.SetInt("Chapter 1/Tile " + (i + 1) + "/rank", i < ranks.Length ? ranks[i] : 0);
        }
    }

    // A save with chapter 2 open (both chapters' unlock cutscenes seen) and its given tile unlocked.
    protected static void ChapterTwoOpen(string tile)
    {
        PlayerPrefs.SetInt("Resource/Level", 2);
        foreach (var chapter in new[] { "Chapter 1", "Chapter 2" })
        {
            PlayerPrefs.SetInt(chapter + "/isactive", 1);
            PlayerPrefs.SetInt(chapter + "/cutsceneplayed", 1);
        }
        PlayerPrefs.SetInt("Chapter 2/" + tile + "/locked", 0);
    }

    protected static string TextAt(string path) { return GameObject.Find(path).GetComponent<Text>().text; }
    protected static int Resource(WRResource.Type t) { return ResourceManager.instance.getResourceValue(t); }

    // Skips the evaluation's animation and claims.
    protected void Claim()
    {
        // A tap skips the evaluation's animation before the Done button is clicked.
        host.Execute("tap 640,360");
        host.Execute("wait 1");
        host.Execute("click EvalDialog(Clone)/Window/Done");
        host.Execute("wait 3");
    }

    // Solves the tile with superpower and claims the result.
    protected void Solve(string tile)
    {
        host.Execute("tap " + tile);
        host.Execute("wait 1");
        host.Execute("click StartDialog(Clone)/Window/Superpower");
        host.Execute("wait 1");
        host.Execute("click AreYouSureDialog(Clone)/Window/Yes");
        host.Execute("wait 2");
        Claim();
    }

    // What the commands made the player print (its "sound: ..." lines among it).
    protected string Sounds(params string[] commands)
    {
        var console = Console.Out;
        var sound = new StringWriter();
        Console.SetOut(sound);
        // The console is restored even when a command throws. Everything printed is returned, not
        // only the sound lines.
        try { foreach (var c in commands) host.Execute(c); }
        finally { Console.SetOut(console); }
        return sound.ToString();
    }
}

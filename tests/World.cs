using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts a fresh headless world with its own PlayerPrefs file and a fixed seed.
public abstract class World
{
    protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + System.Guid.NewGuid() + ".json");

    protected World()
    {
        Resources.Root = null;
        Engine.Reset(0);
        PlayerPrefs.FilePath = PrefsFile;
    }

    protected static T Make<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
}

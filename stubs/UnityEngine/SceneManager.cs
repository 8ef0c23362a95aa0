// Stand-in for UnityEngine.SceneManagement (headless): loading runs the scene builder that the start registered.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// Carries only its handle, with none of Unity's name, path or IsValid.
    /// </summary>
    public struct Scene
    {
        readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        public bool isLoaded { get { return handle != 0 && Engine.SceneLoaded(handle); } }
        public int handleValue { get { return handle; } }
        public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        public static int sceneCount { get { return System.Linq.Enumerable.Count(Engine.LoadedScenes()); } }

        // As in Unity, the scene is there from the next frame on.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.QueueLoad(sceneName, mode == LoadSceneMode.Additive, null); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Engine.QueueLoad(sceneName, mode == LoadSceneMode.Additive, op);
            return op;
        }

        [Obsolete("Use UnloadSceneAsync")]
        public static bool UnloadScene(string sceneName)
        {
            var s = GetSceneByName(sceneName);
            if (!s.isLoaded) return false;
            Engine.UnloadScene(s.handleValue);
            return true;
        }
        public static Scene GetSceneByName(string name)
        {
            foreach (var h in Engine.LoadedScenes()) if (Engine.SceneName(h) == name) return new Scene(h);
            return default(Scene);
        }
    }
}

// Stand-in for UnityEngine.Resources and the asset types (headless): text assets are files under src/Assets/Resources/,
// prefabs are GameObjects that the start registers under their path, art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static string root;
        static readonly string[] textExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml", "" };

        // The folder of the text assets: src/Assets/Resources, found upward from the working folder or the program.
        public static string Root
        {
            get { return root ?? (root = FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory)); }
            set { root = value; }
        }

        static string FindRoot(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
            {
                var candidate = Path.Combine(d.FullName, "src", "Assets", "Resources");
                if (Directory.Exists(candidate)) return candidate;
            }
            return null;
        }

        internal static void Reset() { prefabs.Clear(); prefabBuilders.Clear(); }

        // The start registers each prefab the scripts load; it is built, as an asset, on its first load.
        public static void RegisterPrefab(string path, Func<GameObject> build) { prefabBuilders[path] = build; prefabs.Remove(path); }

        static GameObject Prefab(string path)
        {
            GameObject go;
            if (prefabs.TryGetValue(path, out go)) return go;
            Func<GameObject> build;
            if (!prefabBuilders.TryGetValue(path, out build)) return null;
            return prefabs[path] = Engine.Asset(build);
        }

        static TextAsset Text(string path)
        {
            if (Root == null) return null;
            foreach (var ext in textExtensions)
            {
                var file = Path.Combine(Root, path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }

        public static Object Load(string path) { return (Object)Prefab(path) ?? Text(path); }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(GameObject)) return Prefab(path);
            if (type == typeof(TextAsset)) return Text(path);
            if (typeof(Component).IsAssignableFrom(type)) return Prefab(path)?.GetComponent(type);
            if (type == typeof(Object)) return Load(path);
            if (Prefab(path) != null || Text(path) != null) return null;
            // Any other type is made up as a blank instance named after the path, even where no
            // such asset exists; Unity gives null when the path holds no asset of that type.
            var art = (Object)Activator.CreateInstance(type, true);
            art.name = Path.GetFileName(path);
            return art;
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        /// <summary>
        /// Finishes at once and unloads nothing, while Unity frees unused assets over time.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] data) { this.data = data; }
        public string text
        {
            get
            {
                var s = System.Text.Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        internal void Finish() { isDone = true; progress = 1f; }
    }
}

// The start's host: builds the first scene through the registered scene builders, runs the fixed-step frame loop
// and carries out the typed commands (wait, tap, drag, pinch, click, hold, key, pause, resume, show, quit).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

public class Host
{
    public const string DefaultScene = "LuckyGlobe";

    public bool Quit { get; private set; }
    public TextWriter Out { get; set; } = Console.Out;

    // A fresh world: seed, PlayerPrefs file, the scene builders; then the first scene and its first frame.
    public Host(string firstScene = DefaultScene, int seed = 0, string prefsPath = null)
    {
        Engine.Reset(seed);
        DarkTonic.MasterAudio.MasterAudio.ResetDevice();
        if (prefsPath != null) PlayerPrefs.FilePath = prefsPath;
        Scenes.Register();
        Engine.BuildScene(firstScene, false);
        Engine.Frame();
    }

    public void Run(TextReader commands)
    {
        string line;
        while (!Quit && !Application.QuitRequested && (line = commands.ReadLine()) != null) Execute(line);
    }

    public void Execute(string line)
    {
        var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#")) return;
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "wait": Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture)); break;
            case "tap": Tap(arg); break;
            case "drag": Drag(arg); break;
            case "pinch": Pinch(arg); break;
            case "click": Click(arg); break;
            case "hold": int cut = arg.LastIndexOf(' '); Hold(arg.Substring(0, Math.Max(cut, 0)).Trim(), float.Parse(arg.Substring(cut + 1), CultureInfo.InvariantCulture)); break;
            case "key": Input.QueueKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); Flush(); break;
            case "pause": Engine.Broadcast("OnApplicationPause", true); Engine.Frame(); break;
            case "resume": Engine.Broadcast("OnApplicationPause", false); Engine.Frame(); break;
            case "show": Out.Write(Show()); break;
            case "quit": Engine.Broadcast("OnApplicationQuit", null); Quit = true; break;
            default: Out.WriteLine("unknown command: " + parts[0]); break;
        }
    }

    static GameObject Find(string path)
    {
        var go = GameObject.Find(path);
        if (go == null) Console.WriteLine("no active object at " + path);
        return go;
    }

    // The screen point of an object: its collider's centre (or its position) through the main camera.
    public static Vector2 ScreenPoint(GameObject go)
    {
        var col = go.GetComponent<Collider>();
        var world = col != null ? col.bounds.center : go.transform.position;
        var p = Camera.main.WorldToScreenPoint(world);
        return new Vector2(p.x, p.y);
    }

    static Vector2 Point(string spec)
    {
        var xy = spec.Split(',');
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            return new Vector2(x, y);
        var go = Find(spec);
        return go != null ? ScreenPoint(go) : new Vector2(float.NaN, float.NaN);
    }

    public void Tap(string path)
    {
        var p = Point(path);
        if (float.IsNaN(p.x)) return;
        Input.QueuePointer(p, TouchPhase.Began);
        Input.QueuePointer(p, TouchPhase.Ended);
        Flush();
    }

    // "FROM TO", where a path may hold spaces: the first split at which both ends are points.
    void Drag(string arg)
    {
        for (int i = arg.IndexOf(' '); i > 0; i = arg.IndexOf(' ', i + 1))
        {
            string from = arg.Substring(0, i).Trim(), to = arg.Substring(i + 1).Trim();
            if (IsPoint(from) && IsPoint(to)) { Drag(from, to); return; }
        }
        Console.WriteLine("no points to drag between in " + arg);
    }

    static bool IsPoint(string spec)
    {
        var xy = spec.Split(',');
        return xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _) || GameObject.Find(spec) != null;
    }

    // A finger from one point to the other over ten frames; pressed on a UI object, the EventSystem takes the drag.
    public void Drag(string from, string to)
    {
        var ui = UI(from);
        if (ui != null)
        {
            var target = UI(to);
            if (target == null && !IsPoint(to)) { Console.WriteLine("no point at " + to); return; }
            if (!EventSystem.Drag(ui, UIPoint(ui), target, target != null ? UIPoint(target) : Point(to), 10))
                Console.WriteLine("nothing takes a drag at " + from);
            Engine.Frame();
            return;
        }
        Vector2 a = Point(from), b = Point(to);
        if (float.IsNaN(a.x) || float.IsNaN(b.x)) return;
        Input.QueuePointer(a, TouchPhase.Began);
        for (int i = 1; i <= 10; i++) Input.QueuePointer(Vector2.Lerp(a, b, i / 10f), TouchPhase.Moved);
        Input.QueuePointer(b, TouchPhase.Ended);
        Flush();
    }

    // "X,Y FROM TO": two fingers side by side about the screen point, their distance going from FROM to TO pixels over ten frames.
    void Pinch(string arg)
    {
        var a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var c = Point(a[0]);
        if (float.IsNaN(c.x)) return;
        float from = float.Parse(a[1], CultureInfo.InvariantCulture), to = float.Parse(a[2], CultureInfo.InvariantCulture);
        var half = new Vector2(from / 2, 0);
        Input.QueuePointer(c - half, TouchPhase.Began, c + half);
        for (int i = 1; i <= 10; i++)
        {
            half = new Vector2(Mathf.Lerp(from, to, i / 10f) / 2, 0);
            Input.QueuePointer(c - half, TouchPhase.Moved, c + half);
        }
        Input.QueuePointer(c - half, TouchPhase.Ended, c + half);
        Flush();
    }

    // The object at PATH when it is on a screen-space canvas, and its screen point (through the canvas's camera).
    static GameObject UI(string spec)
    {
        var go = GameObject.Find(spec);
        var canvas = go != null ? go.GetComponentInParent<Canvas>() : null;
        return canvas != null && canvas.rootCanvas.renderMode != RenderMode.WorldSpace ? go : null;
    }

    static Vector2 UIPoint(GameObject go)
    {
        var canvas = go.GetComponentInParent<Canvas>().rootCanvas;
        var p = go.transform.position;
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay || canvas.worldCamera == null) return new Vector2(p.x, p.y);
        var s = canvas.worldCamera.WorldToScreenPoint(p);
        return new Vector2(s.x, s.y);
    }

    public void Click(string path)
    {
        var go = Find(path);
        if (go == null) return;
        if (!EventSystem.Click(go)) Console.WriteLine("nothing takes a click at " + path);
        Engine.Frame();
    }

    // A finger held on a UI object (e.g. the fast-forward button) for SECONDS of frames, then lifted.
    public void Hold(string path, float seconds)
    {
        var go = Find(path);
        if (go == null) return;
        var p = new Vector2(go.transform.position.x, go.transform.position.y);
        EventSystem.PointerOverUI = true;
        try
        {
            if (!EventSystem.PointerDown(go, p)) Console.WriteLine("nothing takes a press at " + path);
            Engine.Run(seconds);
            EventSystem.PointerUp(go, p);
        }
        finally { EventSystem.PointerOverUI = false; }
        Engine.Frame();
    }

    // Runs frames until the device has played all queued input, and one more.
    static void Flush()
    {
        while (Input.Pending) Engine.Frame();
        Engine.Frame();
    }

    // The screen: every active UI text and slider, every image that shows art, and every active object that carries one of the game's scripts.
    public static string Show()
    {
        var sb = new StringBuilder();
        foreach (var root in Engine.Roots())
            Describe(root.transform, root.name, sb);
        return sb.ToString();
    }

    // The texture a script has put on the object's renderer (a tile's stone), if any.
    static string Texture(Transform t)
    {
        var r = t.GetComponent<Renderer>();
        var tex = r != null && r.sharedMaterial != null ? r.sharedMaterial.mainTexture : null;
        return tex != null ? " texture " + tex.name : "";
    }

    static void Describe(Transform t, string path, StringBuilder sb)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var text = t.GetComponent<UnityEngine.UI.Text>();
        if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
            sb.AppendLine(path + ": \"" + text.text.Replace("\n", "\\n") + "\"");
        var slider = t.GetComponent<UnityEngine.UI.Slider>();
        if (slider != null && slider.enabled)
            sb.AppendLine(path + ": slider " + slider.value.ToString("0.##", CultureInfo.InvariantCulture) + " of " + slider.maxValue.ToString("0.##", CultureInfo.InvariantCulture));
        var image = t.GetComponent<UnityEngine.UI.Image>();
        if (image != null && image.enabled && image.overrideSprite != null)
            sb.AppendLine(path + ": image " + image.overrideSprite.name);
        var scripts = t.GetComponents<MonoBehaviour>().Where(m => m.GetType().Assembly.GetName().Name == "Game").Select(m => m.GetType().Name).ToArray();
        if (scripts.Length > 0 && text == null) sb.AppendLine(path + " [" + string.Join(", ", scripts) + "]" + Texture(t));
        foreach (Transform child in t) Describe(child, path + "/" + child.name, sb);
    }
}

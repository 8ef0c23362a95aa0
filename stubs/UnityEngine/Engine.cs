// The headless host of the Unity stand-in: object registry, lifecycle messages, the fixed-step frame loop,
// coroutines, Invoke, deferred Destroy and scene loading. The start (player/) and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Each Frame advances game time by exactly this step and runs FixedUpdate, and resumes
        /// WaitForFixedUpdate, exactly once, whereas Unity's frame time varies and its fixed step,
        /// 0.02 s by default, can run zero or several times in one frame. Example: Run(1) gives
        /// ceil(30 - 1e-4) = 30 frames of 1/30 s each.
        /// </summary>
        public const float FrameStep = 1f / 30f;

        static readonly List<GameObject> live = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly List<Action> endOfFrame = new List<Action>();
        static readonly Dictionary<int, string> scenes = new Dictionary<int, string>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        static int order, nextScene, activeScene;
        static List<MonoBehaviour> deferred;

        internal static bool BuildingAsset;
        internal static int CurrentSceneHandle;

        // Exceptions thrown by the scripts' messages: logged like Unity does, and kept for the tests.
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static int FrameCount { get; private set; }

        // Back to an empty world: no objects, no scenes, time 0, the given seed.
        public static void Reset(int seed = 0)
        {
            foreach (var g in live.Where(g => !g.destroyed && g.transform.parent == null).ToArray()) DestroyNow(g);
            live.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            sceneBuilders.Clear(); endOfFrame.Clear(); timed.Clear(); scenes.Clear(); Exceptions.Clear();
            deferred = null; mouseTarget = null; BuildingAsset = false; nextScene = 0; FrameCount = 0;
            CurrentSceneHandle = activeScene = NewScene("DontDestroyOnLoad");
            Time.Reset();
            Input.Reset();
            Random.InitState(seed);
            Resources.Reset();
            EventSystems.EventSystem.ResetState();
        }

        internal static int NextOrder() { return ++order; }

        internal static void Register(GameObject go)
        {
            if (!go.isAsset) live.Add(go);
        }

        // The root objects of every loaded scene, in the order they were made.
        public static GameObject[] Roots() { return live.Where(g => !g.destroyed && g.transform.parent == null).ToArray(); }

        internal static IEnumerable<GameObject> LiveObjects() { return live.Where(g => !g.destroyed).ToArray(); }

        // Builds a prefab: objects made inside are assets, outside every scene; no message reaches them.
        public static GameObject Asset(Func<GameObject> build)
        {
            bool was = BuildingAsset;
            BuildingAsset = true;
            try { return build(); }
            finally { BuildingAsset = was; }
        }

        // ---- scenes ----
        static int NewScene(string name) { scenes[++nextScene] = name; return nextScene; }
        internal static string SceneName(int handle) { string n; return scenes.TryGetValue(handle, out n) ? n : null; }
        internal static bool SceneLoaded(int handle) { return scenes.ContainsKey(handle); }
        internal static IEnumerable<int> LoadedScenes() { return scenes.Keys.Where(k => k != 1); }
        internal static GameObject[] RootsOf(int handle)
        {
            return live.Where(g => !g.destroyed && g.sceneHandle == handle && g.transform.parent == null).ToArray();
        }

        public static void RegisterScene(string name, Action builder) { sceneBuilders[name] = builder; }

        // Runs the builder of a scene now: its objects wake after the builder, in the order it created them.
        public static Scene BuildScene(string name, bool additive)
        {
            Action builder;
            if (!sceneBuilders.TryGetValue(name, out builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return default(Scene);
            }
            if (!additive)
            {
                foreach (var g in live.Where(g => !g.destroyed && g.transform.parent == null && !g.dontDestroy).ToArray()) DestroyNow(g);
                foreach (var h in scenes.Keys.Where(k => k != 1).ToArray()) scenes.Remove(h);
            }
            int handle = NewScene(name);
            if (!additive) activeScene = handle;
            int previous = CurrentSceneHandle;
            var outer = deferred;
            deferred = new List<MonoBehaviour>();
            CurrentSceneHandle = handle;
            try { builder(); }
            finally
            {
                CurrentSceneHandle = previous == 1 || !additive ? handle : previous;
                var toWake = deferred;
                deferred = outer;
                foreach (var mb in toWake) if (mb.go.activeInHierarchy && !mb.destroyed) Wake(mb);
            }
            return new Scene(handle);
        }

        // A load is there from the next frame on; an async one first loads in the background for AsyncLoadFrames frames
        // (progress rising to 0.9, as Unity reports it), then the scene activates.
        public const int AsyncLoadFrames = 30;

        internal static void QueueLoad(string name, bool additive, AsyncOperation op)
        {
            int frames = 0;
            Action step = null;
            step = () =>
            {
                if (op != null && ++frames < AsyncLoadFrames) { op.progress = 0.9f * frames / AsyncLoadFrames; endOfFrame.Add(step); return; }
                BuildScene(name, additive);
                if (op != null) op.Finish();
            };
            endOfFrame.Add(step);
        }

        public static void UnloadScene(int handle)
        {
            foreach (var g in RootsOf(handle)) DestroyNow(g);
            scenes.Remove(handle);
            if (activeScene == handle) activeScene = scenes.Keys.LastOrDefault(k => k != 1);
            if (CurrentSceneHandle == handle) CurrentSceneHandle = activeScene;
        }

        internal static void SetScene(GameObject go, int handle)
        {
            foreach (var g in go.SelfAndDescendants(true)) g.sceneHandle = handle;
        }

        // ---- lifecycle ----
        internal static void ComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || c.go.isAsset) return;
            behaviours.Add(mb);
            if (!c.go.activeInHierarchy) return;
            if (deferred != null) deferred.Add(mb);
            else Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabledFlag && !mb.enabledCalled && mb.go.activeInHierarchy && !mb.destroyed)
            {
                mb.enabledCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void HierarchyActiveChanged(GameObject root, bool now)
        {
            var objs = new List<GameObject>();
            Collect(root, objs);
            foreach (var g in objs)
                foreach (var c in g.components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb == null || mb.destroyed) continue;
                    if (now)
                    {
                        if (deferred != null && !mb.awoken) { if (!deferred.Contains(mb)) deferred.Add(mb); }
                        else Wake(mb);
                    }
                    else
                    {
                        if (mb.enabledCalled) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
                        StopCoroutines(mb, co => true);
                    }
                }
        }

        static void Collect(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (var c in g.transform.children.ToArray())
                if (c.gameObject.activeSelf) Collect(c.gameObject, into);
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool value)
        {
            if (value)
            {
                if (deferred != null && !mb.awoken) return;
                Wake(mb);
            }
            else if (mb.enabledCalled)
            {
                mb.enabledCalled = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                var all = g.SelfAndDescendants(true).ToList();
                if (g.activeInHierarchy)
                    foreach (var o in all)
                        foreach (var mb in o.components.OfType<MonoBehaviour>().ToArray())
                            if (mb.enabledCalled && !mb.destroyed) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
                foreach (var o in all)
                    foreach (var mb in o.components.OfType<MonoBehaviour>().ToArray())
                        if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
                foreach (var o in all)
                {
                    foreach (var c in o.components) Forget(c);
                    o.destroyed = true;
                }
                live.RemoveAll(x => x.destroyed);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform here destroys its whole GameObject, whereas Unity refuses
                // to destroy a Transform and logs an error.
                if (c is Transform) { DestroyNow(c.go); return; }
                var mb = c as MonoBehaviour;
                if (mb != null && mb.enabledCalled) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
                if (mb != null && mb.awoken) Call(mb, "OnDestroy");
                Forget(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                StopCoroutines(mb, co => true);
                invokes.RemoveAll(i => i.Target == mb);
            }
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo m;
            var key = (type, name);
            if (methodCache.TryGetValue(key, out m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                     .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            methodCache[key] = m;
            return m;
        }

        static void Call(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m != null && m.GetParameters().Length == 0) Invoke(mb, m, null);
        }

        internal static bool SendMessageTo(MonoBehaviour mb, string name, object value)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            return true;
        }

        static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(mb, args);
                // Any message that returns an IEnumerator, Update included, starts a coroutine
                // here, whereas Unity does this only for messages such as Start and reports an
                // error for a coroutine Update.
                if (r is IEnumerator e) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Report(ex.InnerException); }
        }

        internal static void Report(Exception ex)
        {
            Exceptions.Add(ex);
            Debug.LogException(ex);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.Done = true;
                return co;
            }
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var co in coroutines.Where(c => c.Owner == owner && match(c)).ToArray())
            {
                co.Done = true;
                coroutines.Remove(co);
            }
        }

        // Runs a coroutine until its next yield and files what it waits for.
        static void Step(Coroutine co)
        {
            while (!co.Done)
            {
                var top = co.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Report(ex); more = false; co.Stack.Clear(); }
                if (!more)
                {
                    if (co.Stack.Count > 0) co.Stack.Pop();
                    if (co.Stack.Count == 0) { co.Done = true; coroutines.Remove(co); return; }
                    continue;
                }
                var y = top.Current;
                co.Waiting = y;
                co.YieldFrame = FrameCount;
                if (y is WaitForSeconds w) co.WaitUntilTime = Time.time + w.seconds;
                else if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.Stack.Push(nested); continue; }
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFramePhase)
        {
            var y = co.Waiting;
            if (y is WaitForEndOfFrame) return endOfFramePhase;
            if (endOfFramePhase) return false;
            if (y is WaitForSeconds) return Time.time >= co.WaitUntilTime - 1e-5f;
            if (y is Coroutine c) return c.Done;
            if (y is CustomYieldInstruction cy) return !cy.keepWaiting;
            if (y is AsyncOperation op) return op.isDone;
            return true;
        }

        static void RunCoroutines(bool endOfFramePhase)
        {
            foreach (var co in coroutines.ToArray())
                if (!co.Done && (co.YieldFrame < FrameCount || co.Waiting is WaitForEndOfFrame) && Ready(co, endOfFramePhase))
                {
                    co.Waiting = null;
                    Step(co);
                }
        }

        // ---- timed actions of the stand-in's own components (animation events) ----
        class Timed { public float Time; public Object Owner; public Action Action; }
        static readonly List<Timed> timed = new List<Timed>();

        internal static void After(float seconds, Object owner, Action action)
        {
            timed.Add(new Timed { Time = Time.time + seconds, Owner = owner, Action = action });
        }

        static void RunTimed()
        {
            foreach (var t in timed.Where(t => Time.time >= t.Time - 1e-5f).ToArray())
            {
                timed.Remove(t);
                if (!t.Owner) continue;
                try { t.Action(); } catch (Exception ex) { Report(ex); }
            }
        }

        // ---- Invoke ----
        class InvokeEntry { public MonoBehaviour Target; public string Method; public float Time; public float Repeat; }

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { Target = mb, Method = method, Time = Time.time + delay, Repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            invokes.RemoveAll(i => i.Target == mb && (method == null || i.Method == method));
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.Where(i => Time.time >= i.Time - 1e-5f).OrderBy(i => i.Time).ToArray())
            {
                if (!invokes.Contains(i)) continue;
                if (i.Repeat > 0) i.Time += i.Repeat; else invokes.Remove(i);
                if (i.Target.destroyed) continue;
                SendMessageTo(i.Target, i.Method, null);
            }
        }

        // ---- the frame loop ----
        public static void Frame()
        {
            FrameCount++;
            Time.Advance(FrameStep);
            Input.BeginFrame();
            foreach (var mb in behaviours.ToArray())
                if (!mb.started && !mb.destroyed && mb.awoken && mb.enabledFlag && mb.go.activeInHierarchy)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            MouseMessages();
            ForEachActive("FixedUpdate");
            foreach (var co in coroutines.ToArray()) if (co.Waiting is WaitForFixedUpdate && !co.Done && co.YieldFrame < FrameCount) { co.Waiting = null; Step(co); }
            ForEachActive("Update");
            RunInvokes();
            RunTimed();
            RunCoroutines(false);
            ForEachActive("LateUpdate");
            RunCoroutines(true);
            foreach (var d in pendingDestroy.Where(d => Time.time >= d.Value - 1e-5f).ToArray())
            {
                pendingDestroy.Remove(d);
                if (d.Key) DestroyNow(d.Key);
            }
            var loads = endOfFrame.ToArray();
            endOfFrame.Clear();
            foreach (var a in loads) a();
        }

        // OnMouseDown / OnMouseDrag / OnMouseUp for the collider under the mouse, through the main camera.
        static GameObject mouseTarget;

        static GameObject UnderMouse()
        {
            var cam = Camera.main;
            if (cam == null) return null;
            var ray = cam.ScreenPointToRay(Input.mousePosition);
            GameObject best = null;
            float bestDistance = float.MaxValue;
            // Every collider of an active live object is tested whatever its layer, whereas Unity
            // skips objects on the Ignore Raycast layer for mouse messages.
            foreach (var g in LiveObjects())
                if (g.activeInHierarchy)
                    foreach (var c in g.GetComponents<Collider>())
                    {
                        RaycastHit hit;
                        if (c.Raycast(ray, out hit, cam.farClipPlane) && hit.distance < bestDistance) { bestDistance = hit.distance; best = g; }
                    }
            return best;
        }

        /// <summary>
        /// Only OnMouseDown, OnMouseDrag, OnMouseUp and OnMouseUpAsButton are sent, all for the
        /// left button, whereas Unity also sends OnMouseEnter, OnMouseOver and OnMouseExit.
        /// </summary>
        static void MouseMessages()
        {
            if (Input.GetMouseButtonDown(0))
            {
                mouseTarget = UnderMouse();
                if (mouseTarget) mouseTarget.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
            }
            else if (Input.GetMouseButton(0) && mouseTarget) mouseTarget.SendMessage("OnMouseDrag", SendMessageOptions.DontRequireReceiver);
            if (Input.GetMouseButtonUp(0) && mouseTarget)
            {
                var target = mouseTarget;
                mouseTarget = null;
                target.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
                if (UnderMouse() == target) target.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
            }
        }

        static void ForEachActive(string message)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.started && !mb.destroyed && mb.enabledFlag && mb.go.activeInHierarchy) Call(mb, message);
        }

        // Runs frames for the given game-time seconds (at least one frame).
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameStep - 1e-4));
            for (int i = 0; i < frames; i++) Frame();
        }

        // Sends an application message (OnApplicationPause, OnApplicationQuit) to every live script.
        public static void Broadcast(string message, object value)
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.go.activeInHierarchy) SendMessageTo(mb, message, value);
        }
    }
}

// Stand-in for UnityEngine.EventSystems.EventSystem (headless). The host side (Click, Drag, PointerDown/Move/Up) stands in
// for the touch input module: the start and the tests name the UI object under the pointer, and the pointer events go
// to its handlers as Unity's module sends them.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        static int checkedFrame = -1;

        // The first enabled event system; a second one that wakes later does not take over. Once a frame (and after a
        // change) the list drops systems that are no longer in the world (Engine.Reset forgets objects without destroying them).
        public static EventSystem current
        {
            get
            {
                if (systems.Count > 0 && checkedFrame != Engine.FrameCount)
                {
                    checkedFrame = Engine.FrameCount;
                    var live = new HashSet<GameObject>(Engine.LiveObjects());
                    systems.RemoveAll(s => s == null || !live.Contains(s.gameObject));
                }
                return systems.Count > 0 ? systems[0] : null;
            }
            set { if (systems.Remove(value)) systems.Insert(0, value); }
        }

        // For the host (Engine.Reset): forget the event systems and the pointer of the last world.
        internal static void ResetState()
        {
            systems.Clear();
            checkedFrame = -1;
            PointerOverUI = false;
            pointer = null; target = null; pointerDown = false;
        }

        GameObject selected;
        int selectedFrame = -1;

        protected virtual void OnEnable() { if (!systems.Contains(this)) systems.Add(this); checkedFrame = -1; }
        protected virtual void OnDisable() { systems.Remove(this); }

        // As with Unity's touch module: a press that reaches no UI object (a world press fed to Input, in a frame after the
        // selection) clears the selection, from that press on.
        public GameObject currentSelectedGameObject
        {
            get
            {
                if (selected != null && !pointerDown && Input.PressFrame > selectedFrame) selected = null;
                return selected;
            }
        }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            this.selected = selected;
            selectedFrame = Time.frameCount;
        }

        public bool IsPointerOverGameObject() { return PointerOverUI; }
        public bool IsPointerOverGameObject(int pointerId) { return PointerOverUI; }

        // What the graphic raycasters find under the event's screen point, topmost first (Unity clears the list first):
        // the UI object under the host's pointer, then every active graphic that is a raycast target, not under a
        // CanvasGroup that blocks raycasts, whose rect holds the point (a higher canvas sorting order, then a later
        // place in the hierarchy, is on top).
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (target != null)
                raycastResults.Add(new RaycastResult { gameObject = target, screenPosition = eventData.position, worldPosition = target.transform.position });
            var hits = new List<KeyValuePair<GameObject, long>>();
            long order = 0;
            foreach (var root in Engine.Roots()) GraphicsAt(root.transform, eventData.position, hits, ref order);
            hits.Sort((a, b) => b.Value.CompareTo(a.Value));
            foreach (var h in hits)
                if (h.Key != target)
                    raycastResults.Add(new RaycastResult { gameObject = h.Key, screenPosition = eventData.position, worldPosition = h.Key.transform.position });
        }

        static void GraphicsAt(Transform t, Vector2 screen, List<KeyValuePair<GameObject, long>> hits, ref long order)
        {
            if (!t.gameObject.activeInHierarchy) return;
            order++;
            var g = t.GetComponent<Graphic>();
            if (g != null && g.isActiveAndEnabled && g.raycastTarget && g.canvas != null && Hittable(t.gameObject) && Contains(g, screen))
                hits.Add(new KeyValuePair<GameObject, long>(t.gameObject, ((long)g.canvas.rootCanvas.sortingOrder << 32) + order));
            foreach (Transform c in t) GraphicsAt(c, screen, hits, ref order);
        }

        // Whether the graphic's rect, seen on the screen (an overlay canvas is in screen units), holds the point.
        static bool Contains(Graphic g, Vector2 screen)
        {
            var canvas = g.canvas.rootCanvas;
            var cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera ?? Camera.main;
            var corners = new Vector3[4];
            g.rectTransform.GetWorldCorners(corners);
            var p = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                var s = cam != null ? cam.WorldToScreenPoint(corners[i]) : corners[i];
                p[i] = new Vector2(s.x, s.y);
            }
            float sign = 0;
            for (int i = 0; i < 4; i++)
            {
                Vector2 a = p[i], b = p[(i + 1) % 4];
                float cross = (b.x - a.x) * (screen.y - a.y) - (b.y - a.y) * (screen.x - a.x);
                if (cross == 0) continue;
                if (sign == 0) sign = Mathf.Sign(cross);
                else if (Mathf.Sign(cross) != sign) return false;
            }
            return true;
        }

        // ---------------- the host side ----------------

        // True while the host's pointer is over UI: during Click, and through the frames of Drag. The host may set it.
        public static bool PointerOverUI { get; set; }

        public const float DragThreshold = 10f;
        static PointerEventData pointer;
        static GameObject target;
        static bool pointerDown;

        // A tap on a UI object between frames: down, up and click as Unity's touch module sends them (the handler is
        // looked up through the parents). Nothing happens when the object is inactive, under a CanvasGroup that blocks
        // no raycasts, or its Selectable is not interactable, or there is no enabled EventSystem. True when a handler ran.
        public static bool Click(GameObject target)
        {
            if (!Hittable(target)) return false;
            var sel = target.GetComponent<Selectable>();
            if (sel != null && !sel.IsInteractable()) return false;
            bool was = PointerOverUI;
            PointerOverUI = true;
            try
            {
                var pos = ScreenPointOf(target);
                bool handled = PointerDown(target, pos);
                return PointerUp(target, pos) | handled;
            }
            finally { PointerOverUI = was; }
        }

        // A drag with a finger: pressed on `from`, moved in `steps` steps to `to`, released there. Each step is one frame
        // (fed to Input too, as a touch), so the game's Update sees the drag: steps + 2 frames in all.
        public static bool Drag(GameObject from, Vector2 fromScreen, GameObject to, Vector2 toScreen, int steps)
        {
            if (!Hittable(from)) return false;
            steps = Math.Max(1, steps);
            bool was = PointerOverUI;
            PointerOverUI = true;
            try
            {
                Input.QueuePointer(fromScreen, TouchPhase.Began);
                Engine.Frame();
                bool handled = PointerDown(from, fromScreen);
                for (int i = 1; i <= steps; i++)
                {
                    var pos = Vector2.Lerp(fromScreen, toScreen, (float)i / steps);
                    Input.QueuePointer(pos, TouchPhase.Moved);
                    Engine.Frame();
                    handled |= PointerMove(i == steps ? to : from, pos);
                }
                Input.QueuePointer(toScreen, TouchPhase.Ended);
                Engine.Frame();
                return PointerUp(to, toScreen) | handled;
            }
            finally { PointerOverUI = was; }
        }

        // The steps of a press, for a host that drives frames and Input itself. `over` is the UI object under the pointer
        // (null for none). Each returns whether a handler ran.
        public static bool PointerDown(GameObject over, Vector2 screen)
        {
            var es = current;
            if (es == null) { Debug.LogWarning("No EventSystem: the UI gets no pointer events."); return false; }
            if (pointerDown) PointerUp(over, screen);
            over = Hittable(over) ? over : null;
            target = over;
            pointerDown = true;
            pointer = new PointerEventData(es) { position = screen, pressPosition = screen, eligibleForClick = true, clickCount = 1 };
            pointer.pointerCurrentRaycast = Raycast(over, screen);
            bool handled = Hover(pointer, over);
            var selectable = GetEventHandler<Selectable>(over);
            if (selectable != es.selected) es.SetSelectedGameObject(null, pointer);
            var press = ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(pointer));
            handled |= press != null;
            pointer.pointerPress = press ?? GetEventHandler<IPointerClickHandler>(over);
            pointer.pointerDrag = GetEventHandler<IDragHandler>(over);
            return handled;
        }

        // The pointer, still pressed, is now at `screen` over `over` (null when nothing there takes it).
        static PointerEventData MoveTo(ref GameObject over, Vector2 screen)
        {
            over = Hittable(over) ? over : null;
            target = over;
            var ed = pointer;
            ed.delta = screen - ed.position;
            ed.position = screen;
            ed.pointerCurrentRaycast = Raycast(over, screen);
            return ed;
        }

        public static bool PointerMove(GameObject over, Vector2 screen)
        {
            if (!pointerDown) return false;
            var ed = MoveTo(ref over, screen);
            bool handled = Hover(ed, over);
            if (ed.pointerDrag != null)
            {
                if (!ed.dragging && (screen - ed.pressPosition).magnitude >= DragThreshold)
                {
                    handled |= Execute<IBeginDragHandler>(ed.pointerDrag, h => h.OnBeginDrag(ed));
                    ed.dragging = true;
                }
                if (ed.dragging)
                {
                    if (ed.pointerPress != ed.pointerDrag)
                    {
                        handled |= Execute<IPointerUpHandler>(ed.pointerPress, h => h.OnPointerUp(ed));
                        ed.eligibleForClick = false;
                        ed.pointerPress = null;
                    }
                    handled |= Execute<IDragHandler>(ed.pointerDrag, h => h.OnDrag(ed));
                }
            }
            return handled;
        }

        public static bool PointerUp(GameObject over, Vector2 screen)
        {
            if (!pointerDown) return false;
            var ed = MoveTo(ref over, screen);
            try
            {
                bool handled = Execute<IPointerUpHandler>(ed.pointerPress, h => h.OnPointerUp(ed));
                var clickHandler = GetEventHandler<IPointerClickHandler>(over);
                if (ed.pointerPress != null && ed.pointerPress == clickHandler && ed.eligibleForClick)
                    handled |= Execute<IPointerClickHandler>(ed.pointerPress, h => h.OnPointerClick(ed));
                else if (ed.pointerDrag != null && ed.dragging)
                    handled |= ExecuteHierarchy<IDropHandler>(over, h => h.OnDrop(ed)) != null;
                if (ed.pointerDrag != null && ed.dragging)
                    handled |= Execute<IEndDragHandler>(ed.pointerDrag, h => h.OnEndDrag(ed));
                ed.pointerPress = null;
                ed.eligibleForClick = false;
                ed.pointerDrag = null;
                ed.dragging = false;
                handled |= Hover(ed, null);
                return handled;
            }
            finally { pointerDown = false; target = null; pointer = null; }
        }

        // Whether the pointer can reach the object: active, and no CanvasGroup above it blocks raycasts off.
        static bool Hittable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            float a; bool interactable, blocks;
            CanvasGroup.Combined(go, out a, out interactable, out blocks);
            return blocks;
        }

        static RaycastResult Raycast(GameObject over, Vector2 screen)
        {
            return new RaycastResult { gameObject = over, screenPosition = screen, worldPosition = over != null ? over.transform.position : Vector3.zero };
        }

        // A screen point for the object: its position on an overlay canvas, else through the canvas's camera.
        static Vector2 ScreenPointOf(GameObject go)
        {
            var p = go.transform.position;
            var canvas = go.GetComponentInParent<Canvas>();
            if (canvas != null) canvas = canvas.rootCanvas;
            var cam = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            if (cam == null) return new Vector2(p.x, p.y);
            var s = cam.WorldToScreenPoint(p);
            return new Vector2(s.x, s.y);
        }

        // Pointer enter / exit: exit the old object and its parents up to the one shared with the new, then enter the new.
        static bool Hover(PointerEventData ed, GameObject over)
        {
            var old = ed.pointerEnter;
            if (old == over) return false;
            GameObject common = null;
            if (old != null && over != null)
                for (var t = over.transform; t != null && common == null; t = t.parent)
                    if (old.transform.IsChildOf(t)) common = t.gameObject;
            bool handled = false;
            if (old != null)
                for (var t = old.transform; t != null && t.gameObject != common; t = t.parent)
                    handled |= Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(ed));
            ed.pointerEnter = over;
            if (over != null)
                for (var t = over.transform; t != null && t.gameObject != common; t = t.parent)
                    handled |= Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(ed));
            return handled;
        }

        // Sends to every enabled handler on the object; an exception in one is reported and the others still run.
        static bool Execute<T>(GameObject go, Action<T> send) where T : class
        {
            if (go == null) return false;
            bool any = false;
            foreach (var c in go.GetComponents<T>())
            {
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                any = true;
                try { send(c); }
                catch (Exception ex) { Engine.Report(ex); }
            }
            return any;
        }

        static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> send) where T : class
        {
            var handler = GetEventHandler<T>(go);
            if (handler != null) Execute(handler, send);
            return handler;
        }

        static GameObject GetEventHandler<T>(GameObject go) where T : class
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
                foreach (var c in t.gameObject.GetComponents<T>())
                    if (!(c is Behaviour b) || b.isActiveAndEnabled) return t.gameObject;
            return null;
        }
    }
}

// Stand-in for TouchScript's Gesture base and TouchPoint (TouchScript 8 API): gestures recognised from the touches fed into UnityEngine.Input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TouchScript
{
    public sealed class TouchPoint
    {
        public int Id { get; internal set; }
        public Vector2 Position { get; internal set; }
        public Vector2 PreviousPosition { get; internal set; }
        internal Vector2 StartPosition;
        internal float StartTime;
    }
}

namespace TouchScript.Gestures
{
    // A gesture follows the touches that began on its object. Each frame it reads Input.touches: a touch that begins
    // is hit-tested (below); its moves and its end are then reported to the gesture, also off the object.
    //
    // Hit test at a screen point (TouchScript's camera / UI / full-screen layers):
    // - the gesture's object or its children have colliders: the touch is on it when the nearest collider that the
    //   Camera.main ray hits belongs to its object or a child (a collider in front, e.g. a cutscene's tap catcher, takes it);
    // - no collider but a RectTransform (a UI element): the point lies inside its rect;
    // - neither (e.g. a pan/zoom gesture on a camera rig): a full-screen gesture, every touch is on it.
    public abstract class Gesture : MonoBehaviour
    {
        readonly List<TouchPoint> touches = new List<TouchPoint>();

        public IList<TouchPoint> ActiveTouches { get { return touches.AsReadOnly(); } }

        // Stops following the current touches (until they end, they are ignored); a begun gesture ends.
        public void Cancel()
        {
            if (touches.Count == 0) return;
            touches.Clear();
            onCancelled();
        }

        protected virtual void touchBegan(TouchPoint touch) { }
        protected virtual void touchMoved(TouchPoint touch) { }
        protected virtual void touchEnded(TouchPoint touch) { }
        protected virtual void onCancelled() { }

        void Update()
        {
            var now = Input.touches;
            foreach (var tp in touches.ToArray())
                if (!now.Any(t => t.fingerId == tp.Id)) End(tp);
            foreach (var t in now)
            {
                var tp = touches.FirstOrDefault(x => x.Id == t.fingerId);
                if (t.phase == TouchPhase.Began)
                {
                    if (tp != null) End(tp);
                    if (!Hits(t.position)) continue;
                    tp = new TouchPoint { Id = t.fingerId, Position = t.position, PreviousPosition = t.position, StartPosition = t.position, StartTime = Time.unscaledTime };
                    touches.Add(tp);
                    touchBegan(tp);
                    continue;
                }
                if (tp == null) continue;
                tp.PreviousPosition = tp.Position;
                tp.Position = t.position;
                if (tp.Position != tp.PreviousPosition) touchMoved(tp);
                if ((t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) && touches.Contains(tp)) End(tp);
            }
        }

        void End(TouchPoint tp)
        {
            touches.Remove(tp);
            touchEnded(tp);
        }

        void OnDisable() { touches.Clear(); }

        protected void Raise(EventHandler<EventArgs> handler)
        {
            if (handler == null) return;
            try { handler(this, EventArgs.Empty); }
            catch (Exception ex) { Engine.Report(ex); }
        }

        // Whether a touch at the screen point is on this gesture's object (see the rules above).
        protected bool Hits(Vector2 screen)
        {
            if (GetComponentsInChildren<Collider>(true).Length > 0)
            {
                var hit = NearestCollider(screen);
                return hit != null && hit.transform.IsChildOf(transform);
            }
            var rt = transform as RectTransform;
            return rt == null || RectHit(rt, screen);
        }

        static Collider NearestCollider(Vector2 screen)
        {
            var cam = Camera.main;
            if (cam == null) return null;
            var ray = cam.ScreenPointToRay(screen);
            Collider best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (var root in Engine.Roots())
                foreach (var c in root.GetComponentsInChildren<Collider>())
                {
                    RaycastHit h;
                    if (c.Raycast(ray, out h, cam.farClipPlane) && h.distance < bestDistance) { best = c; bestDistance = h.distance; }
                }
            return best;
        }

        // On a screen-space overlay canvas the rect is in pixels; otherwise the ray of the canvas's camera meets its plane.
        static bool RectHit(RectTransform rt, Vector2 screen)
        {
            var canvas = rt.GetComponentInParent<UnityEngine.Canvas>();
            if (canvas != null) canvas = canvas.rootCanvas;
            Vector3 world;
            if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay) world = new Vector3(screen.x, screen.y, rt.position.z);
            else
            {
                var cam = canvas != null && canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
                if (cam == null) return false;
                var ray = cam.ScreenPointToRay(screen);
                float d;
                if (!new Plane(rt.forward, rt.position).Raycast(ray, out d)) return false;
                world = ray.GetPoint(d);
            }
            var local = rt.InverseTransformPoint(world);
            return rt.rect.Contains(new Vector2(local.x, local.y));
        }

        // The world point under a screen point on the plane through the object parallel to the camera's view plane.
        protected Vector3? Project(Vector2 screen)
        {
            var cam = Camera.main;
            if (cam == null) return null;
            var ray = cam.ScreenPointToRay(screen);
            float d;
            return new Plane(cam.transform.forward, transform.position).Raycast(ray, out d) ? ray.GetPoint(d) : (Vector3?)null;
        }
    }
}

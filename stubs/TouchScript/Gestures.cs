// Stand-ins for TouchScript's TapGesture, PressGesture, ReleaseGesture and TransformGesture (TouchScript 8 API), written from the scripts' calls.
using System;
using System.Linq;
using UnityEngine;

namespace TouchScript.Gestures
{
    // Tapped: a touch that began on the object ends on it within TimeLimit seconds (unscaled time) and never moved
    // more than DistanceLimit pixels from where it began.
    public class TapGesture : Gesture
    {
        public const float TimeLimit = 0.5f, DistanceLimit = 20f;

        [field: NonSerialized] public event EventHandler<EventArgs> Tapped;

        [NonSerialized] bool failed;

        protected override void touchBegan(TouchPoint touch) { if (ActiveTouches.Count == 1) failed = false; }

        protected override void touchMoved(TouchPoint touch)
        {
            if ((touch.Position - touch.StartPosition).magnitude > DistanceLimit) failed = true;
        }

        protected override void touchEnded(TouchPoint touch)
        {
            if (ActiveTouches.Count > 0 || failed) return;
            if (Time.unscaledTime - touch.StartTime <= TimeLimit + 1e-4f && Hits(touch.Position)) Raise(Tapped);
        }

        protected override void onCancelled() { failed = true; }
    }

    // Pressed: the first touch begins on the object.
    public class PressGesture : Gesture
    {
        [field: NonSerialized] public event EventHandler<EventArgs> Pressed;

        protected override void touchBegan(TouchPoint touch) { if (ActiveTouches.Count == 1) Raise(Pressed); }
    }

    // Released: the last of the touches that began on the object ends (wherever it is); ActiveTouches is then empty.
    public class ReleaseGesture : Gesture
    {
        [field: NonSerialized] public event EventHandler<EventArgs> Released;

        protected override void touchEnded(TouchPoint touch) { if (ActiveTouches.Count == 0) Raise(Released); }
    }

    // Once one of the first two touches has moved more than ScreenThreshold pixels: TransformStarted, then Transformed
    // whenever one of them moves, with DeltaPosition the movement of its world point (with two touches, of their centre)
    // on the plane through the object parallel to the camera's view plane (the first one counts from where the touch
    // began) and DeltaScale the ratio of the new to the old distance between the two touches (1 with one touch);
    // TransformCompleted when the touches end or on Cancel. The deltas keep their last values until the next transform
    // starts. A touch that a transform gesture on a child also follows is the child's: the parent's does not begin
    // (TouchScript lets the gesture nearest the hit object begin, and fails its parents' that would compete).
    public class TransformGesture : Gesture
    {
        public const float ScreenThreshold = 5f;

        [field: NonSerialized] public event EventHandler<EventArgs> TransformStarted;
        [field: NonSerialized] public event EventHandler<EventArgs> Transformed;
        [field: NonSerialized] public event EventHandler<EventArgs> TransformCompleted;

        [NonSerialized] bool transforming;
        [NonSerialized] Vector3 deltaPosition;
        [NonSerialized] float deltaScale = 1f;

        public Vector3 DeltaPosition { get { return deltaPosition; } }
        // The same movement in the parent's space (what localPosition would move by).
        public Vector3 LocalDeltaPosition
        {
            get { return transform.parent == null ? deltaPosition : transform.parent.InverseTransformVector(deltaPosition); }
        }
        public float DeltaScale { get { return deltaScale; } }

        protected override void touchBegan(TouchPoint touch) { if (ActiveTouches.Count == 1) transforming = false; }

        protected override void touchMoved(TouchPoint touch)
        {
            if (ActiveTouches.IndexOf(touch) > 1) return;
            if (!transforming)
            {
                if ((touch.Position - touch.StartPosition).magnitude <= ScreenThreshold || ChildTakes(touch)) return;
                transforming = true;
                Measure(touch, touch.StartPosition);
                Raise(TransformStarted);
            }
            else Measure(touch, touch.PreviousPosition);
            Raise(Transformed);
        }

        // The touch went from `from` to where it is; a second touch stays where it is meanwhile.
        void Measure(TouchPoint touch, Vector2 from)
        {
            if (ActiveTouches.Count == 1)
            {
                deltaPosition = Delta(from, touch.Position);
                deltaScale = 1f;
                return;
            }
            var other = ActiveTouches[touch == ActiveTouches[0] ? 1 : 0].Position;
            deltaPosition = Delta((from + other) / 2, (touch.Position + other) / 2);
            deltaScale = (touch.Position - other).magnitude / (from - other).magnitude;
        }

        bool ChildTakes(TouchPoint touch)
        {
            foreach (var g in GetComponentsInChildren<TransformGesture>())
                if (g != this && g.ActiveTouches.Any(t => t.Id == touch.Id)) return true;
            return false;
        }

        Vector3 Delta(Vector2 from, Vector2 to)
        {
            Vector3? a = Project(from), b = Project(to);
            return a.HasValue && b.HasValue ? b.Value - a.Value : Vector3.zero;
        }

        protected override void touchEnded(TouchPoint touch) { if (ActiveTouches.Count == 0) Complete(); }

        protected override void onCancelled() { Complete(); }

        void Complete()
        {
            if (!transforming) return;
            transforming = false;
            Raise(TransformCompleted);
        }
    }
}

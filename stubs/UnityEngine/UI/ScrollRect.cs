// Stand-in for UnityEngine.UI.ScrollRect (headless), written from the scripts' calls: the normalized positions are read
// from and written to the content's place inside the viewport; velocity is kept (no inertia runs headless).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        Vector2 m_Velocity;

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }
        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        RectTransform View { get { return viewport != null ? viewport : transform as RectTransform; } }

        // The content's bounds in the viewport's space.
        void Bounds(out Vector2 contentMin, out Vector2 contentMax, out Rect view)
        {
            var v = View;
            view = v.rect;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            contentMin = new Vector2(float.MaxValue, float.MaxValue);
            contentMax = new Vector2(float.MinValue, float.MinValue);
            foreach (var c in corners)
            {
                var p = v.InverseTransformPoint(c);
                contentMin = Vector2.Min(contentMin, new Vector2(p.x, p.y));
                contentMax = Vector2.Max(contentMax, new Vector2(p.x, p.y));
            }
        }

        // 0 when the content's low edge is at the view's low edge, 1 when its high edge is at the view's high edge.
        float GetNormalized(int axis)
        {
            if (content == null) return 0f;
            Vector2 min, max; Rect view;
            Bounds(out min, out max, out view);
            float contentSize = max[axis] - min[axis], viewSize = view.size[axis], viewMin = view.min[axis];
            if (contentSize <= viewSize) return viewMin > min[axis] ? 1f : 0f;
            return (viewMin - min[axis]) / (contentSize - viewSize);
        }

        void SetNormalized(float value, int axis)
        {
            if (content == null) return;
            Vector2 min, max; Rect view;
            Bounds(out min, out max, out view);
            float hidden = (max[axis] - min[axis]) - view.size[axis];
            float newMin = view.min[axis] - value * hidden;
            float shift = newMin - min[axis];
            if (Mathf.Abs(shift) <= 0.01f) return;
            var offset = Vector3.zero;
            offset[axis] = shift;
            content.position += View.TransformVector(offset);
            onValueChanged.Invoke(normalizedPosition);
        }
    }
}

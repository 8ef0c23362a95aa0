// Stand-in for UnityEngine.UI's layout components (CanvasScaler, GridLayoutGroup, LayoutElement) (headless): they keep
// their settings; only the grid lays out its children.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        public Constraint constraint;
        public int constraintCount = 2;

        // The layout pass (Unity's runs before the canvas renders): each active child takes a cell's size and place,
        // filling the rows from the upper left corner.
        void LateUpdate()
        {
            var r = ((RectTransform)transform).rect;
            var cells = new System.Collections.Generic.List<RectTransform>();
            foreach (Transform c in transform) if (c.gameObject.activeSelf && c is RectTransform rc) cells.Add(rc);
            if (cells.Count == 0) return;
            int columns = constraint == Constraint.FixedColumnCount ? constraintCount
                : constraint == Constraint.FixedRowCount ? Mathf.CeilToInt(cells.Count / (float)constraintCount)
                : Mathf.Max(1, Mathf.FloorToInt((r.width + spacing.x) / (cellSize.x + spacing.x)));
            for (int i = 0; i < cells.Count; i++)
            {
                var c = cells[i];
                c.sizeDelta = cellSize;
                c.localPosition = new Vector3(r.x + i % columns * (cellSize.x + spacing.x) + cellSize.x * c.pivot.x,
                    r.y + r.height - i / columns * (cellSize.y + spacing.y) - cellSize.y * (1 - c.pivot.y), c.localPosition.z);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth = -1, preferredHeight = -1;
    }
}

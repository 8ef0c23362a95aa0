// Stand-in for UnityEngine.Canvas, CanvasGroup and CanvasRenderer (headless), written from the scripts' calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public int sortingOrder;
        public bool overrideSorting;
        public float planeDistance = 100f;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; }
                return root;
            }
        }

        /// <summary>
        /// Empty in this stub; in Unity this call forces layout and graphic updates on all canvases
        /// before it returns.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;

        // What the groups on the object and its parents say, as Unity combines them (stopping at ignoreParentGroups).
        internal static void Combined(GameObject go, out float alpha, out bool interactable, out bool blocksRaycasts)
        {
            alpha = 1f; interactable = true; blocksRaycasts = true;
            for (var t = go.transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.isActiveAndEnabled) continue;
                    alpha *= g.alpha;
                    interactable &= g.interactable;
                    blocksRaycasts &= g.blocksRaycasts;
                    stop |= g.ignoreParentGroups;
                }
                if (stop) break;
            }
        }
    }

    public sealed class CanvasRenderer : Component
    {
        readonly List<Material> materials = new List<Material>();
        public Mesh mesh { get; private set; }
        public int materialCount
        {
            get { return materials.Count; }
            set { while (materials.Count < value) materials.Add(null); if (materials.Count > value) materials.RemoveRange(value, materials.Count - value); }
        }
        /// <summary>
        /// Only keeps the mesh in this stub, where nothing is drawn; Unity's CanvasRenderer renders
        /// it.
        /// </summary>
        public void SetMesh(Mesh m) { mesh = m; }
        public void SetMaterial(Material m, int index) { if (index >= materials.Count) materialCount = index + 1; materials[index] = m; }
    }
}

// Stand-in for UnityEngine.GameObject (headless): components, active self / in hierarchy, tag, layer, Find, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool dontDestroy;
        internal bool isAsset;
        internal int sceneHandle;
        internal readonly int order;
        Transform tr;

        /// <summary>
        /// A plain field: any string is kept, whereas assigning a tag that is not defined in Unity
        /// throws.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// A plain field that keeps any int, whereas Unity refuses a layer outside 0 to 31 and logs
        /// an error.
        /// </summary>
        public int layer;
        public GameObject(string name) : this(name, (Type[])null) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            AddComponentInternal(typeof(Transform), true);
            Engine.Register(this);
            if (components != null) foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool raw)
        {
            base.name = name;
            order = Engine.NextOrder();
            isAsset = Engine.BuildingAsset;
            sceneHandle = Engine.CurrentSceneHandle;
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy
        {
            get { return activeSelfFlag && !isAsset && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.HierarchyActiveChanged(this, now);
        }

        internal Component AddComponentInternal(Type type, bool isTransform)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (isTransform || c is Transform)
            {
                if (tr != null) { components[0] = c; ((Transform)c).CopyFrom(tr); }
                else components.Insert(0, c);
                tr = (Transform)c;
            }
            else components.Add(c);
            return c;
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(tr)) return tr;
                return AddComponentInternal(type, true);
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = AddComponentInternal(type, false);
            Engine.ComponentAdded(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in tr.children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }

        // As Unity documents it: the object itself is always searched; its children only when active, or with includeInactive.
        IEnumerable<GameObject> Searched(bool includeInactive)
        {
            yield return this;
            foreach (var child in tr.children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (var g in Searched(includeInactive))
            {
                var c = g.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Searched(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        internal Component GetComponentAt(GameObject original, Component originalComponent)
        {
            var path = new List<int>();
            for (var t = originalComponent.transform; t != original.transform; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            var target = tr;
            foreach (var i in path) target = target.GetChild(i);
            int index = originalComponent.gameObject.components.IndexOf(originalComponent);
            return target.gameObject.components[index];
        }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !c.destroyed)
                    found |= Engine.SendMessageTo(mb, methodName, value);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var parts = name.TrimStart('/').Split('/');
            foreach (var go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                var t = go.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parent;
                    ok = t != null && t.name == parts[i];
                }
                if (ok && (!name.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }
    }
}

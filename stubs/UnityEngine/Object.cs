// Stand-in for UnityEngine.Object (headless): destroyed objects compare equal to null; Instantiate clones like a prefab.
namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        string objName;

        public string name
        {
            get { return this is Component c && c.gameObject is GameObject g ? g.name : objName; }
            set { if (this is Component c && c.gameObject is GameObject g) g.name = value; else objName = value; }
        }

        /// <summary>
        /// Shows the type name without its namespace, whereas Unity prints the full type name, such
        /// as "(UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !IsAlive(this); }

        static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if (!IsAlive(a) || !IsAlive(b)) return !IsAlive(a) && !IsAlive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return IsAlive(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { if (IsAlive(obj)) Engine.DestroyNow(obj); }
        // As Unity documents it: only a root object (with its children) is kept; it moves to the "DontDestroyOnLoad" scene.
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A non-root object is left alone silently here, whereas Unity also leaves it but logs
            // a warning.
            if (go == null || go.transform.parent != null) return;
            go.dontDestroy = true;
            Engine.SetScene(go, 1);
        }

        // Instantiate: copies the original's hierarchy, its components and their serialized field values, and points
        // references that lead into the original at the clone's own objects.
        public static Object Instantiate(Object original) { return Instantiate(original, null, false); }
        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (original is GameObject || original is Component)
            {
                var src = original as GameObject ?? ((Component)original).gameObject;
                var clone = Cloner.Clone(src, parent, instantiateInWorldSpace, null, null);
                return original is GameObject ? clone : clone.GetComponentAt(src, (Component)original);
            }
            // The copy is shallow and keeps the original's id, so both give the same hash code and
            // share any list or array they hold, whereas Unity gives each clone a new instance ID
            // and copies its serialized fields.
            var copy = (Object)original.MemberwiseClone();
            copy.destroyed = false;
            copy.objName = original.objName + "(Clone)";
            return copy;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Instantiate(original, position, rotation, null);
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var src = original as GameObject ?? ((Component)original).gameObject;
            var clone = Cloner.Clone(src, parent, true, position, rotation);
            return original is GameObject ? clone : clone.GetComponentAt(src, (Component)original);
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}

// Instantiate for the Unity stand-in: copies a hierarchy with its components and their serialized fields (public or
// [SerializeField]; values, structs, [Serializable] classes, arrays and lists), and points every reference that leads
// into the original at the clone's own object, as Unity does for prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static GameObject Clone(GameObject src, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            var map = new Dictionary<Object, Object>();
            var created = new List<GameObject>();
            int scene = parent != null ? parent.gameObject.sceneHandle : Engine.CurrentSceneHandle;
            var root = CopyTree(src, map, created, scene);
            root.name = src.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
                else if (pair.Key is RectTransform rt) CopyFields(rt, pair.Value, map);

            var t = root.transform;
            if (parent != null)
            {
                t.SetParent(parent, false);
                if (worldSpace && pos == null) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
            }
            else if (src.transform.parent != null)
            {
                t.position = src.transform.position;
                t.rotation = src.transform.rotation;
            }
            if (pos != null) { t.position = pos.Value; t.rotation = rot.Value; }

            foreach (var g in created) Engine.Register(g);
            foreach (var g in created)
                foreach (var c in g.components.ToArray())
                    if (!(c is Transform)) Engine.ComponentAdded(c);
            return root;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> created, int scene)
        {
            var g = new GameObject(src.name, true);
            g.sceneHandle = scene;
            g.tag = src.tag;
            g.layer = src.layer;
            g.activeSelfFlag = src.activeSelfFlag;
            map[src] = g;
            created.Add(g);
            foreach (var c in src.components)
            {
                if (c.destroyed) continue;
                var copy = g.AddComponentInternal(c.GetType(), c is Transform);
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                map[c] = copy;
            }
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (var child in src.transform.children)
            {
                if (child.destroyed) continue;
                var cg = CopyTree(child.gameObject, map, created, scene);
                cg.transform.parentTrInternal = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] result;
            if (fieldCache.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(Transform) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    bool own = t.Assembly == stubs;
                    if (own || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // For components whose types come from this stub assembly, every field that is not
            // readonly is copied, private ones and delegates included, whereas Unity copies only
            // the serialized state of its built-in components.
            bool own = from.GetType().Assembly == stubs;
            foreach (var f in Fields(from.GetType()))
            {
                object value;
                if (TryCopy(f.GetValue(from), f.FieldType, map, 0, own, out value)) f.SetValue(to, value);
            }
        }

        static bool Serializable(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.IsValueType || t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, int depth, bool own, out object result)
        {
            result = value;
            // A null reference field stays null in the clone here, whereas Unity's serializer
            // cannot keep null in a plain [Serializable] class field and gives the clone a new
            // default instance.
            if (value == null) return own || Serializable(type);
            if (value is Object o) { Object m; if (map.TryGetValue(o, out m)) result = m; return true; }
            var vt = value.GetType();
            if (vt.IsPrimitive || vt.IsEnum || value is string) return true;
            if (value is Delegate) return own;
            if (depth > 10) return false;
            if (value is Array arr)
            {
                var et = vt.GetElementType();
                if (!own && !Serializable(et)) return false;
                var copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) { object e; TryCopy(arr.GetValue(i), et, map, depth + 1, own, out e); copy.SetValue(e, i); }
                result = copy;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = vt.GetGenericArguments()[0];
                if (!own && !Serializable(et)) return false;
                var copy = (IList)Activator.CreateInstance(vt);
                foreach (var item in (IList)value) { object e; TryCopy(item, et, map, depth + 1, own, out e); copy.Add(e); }
                result = copy;
                return true;
            }
            if (vt.IsValueType)
            {
                // Structs from the System namespace are copied as they are, so a DateTime field
                // keeps its value, whereas Unity does not serialize DateTime and the clone keeps
                // its own initial value.
                if (vt.Assembly == stubs || vt.Namespace == "System") return true;
                return DeepCopy(value, vt, map, depth, out result);
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && vt.Assembly != typeof(object).Assembly)
                return DeepCopy(value, vt, map, depth, out result);
            return own;
        }

        static bool DeepCopy(object value, Type vt, Dictionary<Object, Object> map, int depth, out object result)
        {
            var copy = vt.IsValueType ? value : Activator.CreateInstance(vt, true);
            bool own = vt.Assembly == stubs;
            foreach (var f in vt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.IsInitOnly && !vt.IsValueType) continue;
                if (!own && !vt.IsValueType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                object e;
                if (TryCopy(f.GetValue(value), f.FieldType, map, depth + 1, own, out e)) f.SetValue(copy, e);
            }
            result = copy;
            return true;
        }
    }
}

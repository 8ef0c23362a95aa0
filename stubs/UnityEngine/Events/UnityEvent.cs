// Stand-in for UnityEngine.Events (UnityAction, UnityEvent) (headless): runtime listeners plus persistent calls that a scene sets up.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A call set up in the scene (the inspector's list): a method on an object, found by name, called with the event's
    // arguments or with a fixed argument. Instantiate points its target at the clone's own object, as Unity does.
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool hasArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not copied by Instantiate (readonly: the clone gets its own empty list), as in Unity;
        // the persistent calls are (internal, so that the copy of a derived event sees the field).
        readonly List<Delegate> calls = new List<Delegate>();
        internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void AddCall(Delegate d) { if (d != null) calls.Add(d); }
        protected void RemoveCall(Delegate d) { int i = calls.LastIndexOf(d); if (i >= 0) calls.RemoveAt(i); }
        public void RemoveAllListeners() { calls.Clear(); }

        // The scene side: what the inspector would hold.
        public void AddPersistentListener(Object target, string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }
        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = true });
        }

        // Persistent calls first, then runtime listeners, each over a copy so a listener may change the list.
        protected void InvokeAll(object[] args)
        {
            foreach (var p in m_PersistentCalls.ToArray()) CallPersistent(p, args);
            foreach (var d in calls.ToArray())
                try { d.DynamicInvoke(args); }
                catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
        }

        static void CallPersistent(PersistentCall p, object[] args)
        {
            if (!p.target || string.IsNullOrEmpty(p.methodName)) return;
            object receiver = p.target;
            if (p.target is GameObject go && go.GetType().GetMethod(p.methodName) == null)
            {
                foreach (var c in go.GetComponents<Component>())
                    if (FindMethod(c.GetType(), p.methodName, p.hasArgument ? 1 : args.Length) != null) { receiver = c; break; }
            }
            var m = FindMethod(receiver.GetType(), p.methodName, p.hasArgument ? 1 : args.Length)
                 ?? FindMethod(receiver.GetType(), p.methodName, 0);
            if (m == null) { Debug.LogError("Missing method " + p.methodName + " on " + p.target.name); return; }
            var a = m.GetParameters().Length == 0 ? null : p.hasArgument ? new[] { p.argument } : args;
            try { m.Invoke(receiver, a); }
            catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
        }

        static MethodInfo FindMethod(Type t, string name, int parameters)
        {
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.Name == name && m.GetParameters().Length == parameters) return m;
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { InvokeAll(new object[0]); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }); }
    }
}

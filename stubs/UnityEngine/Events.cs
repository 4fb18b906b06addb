// Stand-in for the Unity engine's UnityEngine.Events: events with runtime listeners and persistent
// (scene-wired) listeners; a clone keeps the persistent ones, re-pointed, as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<(object target, MethodInfo method, object[] args)> persistent = new List<(object, MethodInfo, object[])>();

        /// <summary>Wires a listener as a scene would: the target's public method, by name, with the
        /// event's own arguments or with fixed ones.</summary>
        public void AddPersistentListener(object target, string methodName, params object[] args)
            => persistent.Add((target, target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), args));

        internal UnityEventBase CloneWith(Func<object, object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var (t, m, a) in persistent) copy.persistent.Add((remap(t), m, a));
            return copy;
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (var (t, m, fixedArgs) in persistent.ToArray())
            {
                if (t is Object o && !o) continue;
                try { m.Invoke(t, m.GetParameters().Length == 0 ? null : fixedArgs.Length > 0 ? fixedArgs : args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
        /// <summary>
        /// A listener's exception is logged and later listeners still run in this stub; in Unity
        /// the exception leaves Invoke and skips them.
        /// </summary>
        protected static void Run(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (var c in calls.ToArray()) Run(() => c());
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg)
        {
            InvokePersistent(new object[] { arg });
            foreach (var c in calls.ToArray()) Run(() => c(arg));
        }
    }
}

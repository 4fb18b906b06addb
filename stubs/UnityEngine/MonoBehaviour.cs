// Stand-in for the Unity engine's MonoBehaviour: messages by reflection, coroutines and Invoke timers
// that the frame loop in Engine.cs runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<(string method, float time)> invokes = new List<(string, float)>();

        /// <summary>
        /// The coroutine starts here even when the GameObject is inactive; Unity logs an error and
        /// does not start it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(routine);
            coroutines.Add(co);
            Engine.Advance(this, co);
            return co;
        }
        public Coroutine StartCoroutine(string methodName)
        {
            var m = Messages.Find(GetType(), methodName);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine) => routine.done = true;

        /// <summary>
        /// A method name that does not exist is dropped without a message when its time comes here;
        /// Unity logs an error that the method couldn't be called.
        /// </summary>
        public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time));
        public void CancelInvoke() => invokes.Clear();
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal bool done;
        internal Coroutine(IEnumerator routine) { stack.Push(routine); }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until = -1;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool allowSceneActivation = true;
        public bool isDone { get; internal set; }
    }

    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return cache[(type, name)] = m;
        }

        public static void Send(object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb && name == "Start") mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}

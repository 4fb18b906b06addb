// Stand-in for the Unity engine's player loop: the scene roots, held-back Awake while a scene or a
// clone is built, the frame (Start, Update, coroutines, Invoke, tweens, LateUpdate, destroy queue,
// scene swap) and the build list. The console host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<GameObject> persistent = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly List<(AsyncOperation op, int index)> loads = new List<(AsyncOperation, int)>();
        static int buildDepth;

        /// <summary>Script execution order by type (lower first), as the project settings would set it.</summary>
        public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();
        /// <summary>Exceptions thrown by the game's scripts (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        /// <summary>While true, new GameObjects are assets (prefab templates): in no scene, never awoken.</summary>
        public static bool MakingAsset;
        public static int ActiveSceneIndex { get; private set; } = -1;
        static Action TweenUpdate, TweenClear;
        internal static void OnTweenUpdate(Action update, Action clear) { TweenUpdate = update; TweenClear = clear; }

        public static void AddScene(string name, Action build) => scenes.Add((name, build));
        public static int SceneCount => scenes.Count;
        public static string SceneName(int index) => index >= 0 && index < scenes.Count ? scenes[index].name : "";
        public static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);

        /// <summary>Builds a prefab template: its objects belong to no scene and are never awoken.</summary>
        public static GameObject Asset(Func<GameObject> make)
        {
            bool was = MakingAsset;
            MakingAsset = true;
            try { return make(); } finally { MakingAsset = was; }
        }

        /// <summary>Runs a build (a scene, a clone): Awake and OnEnable wait until it is complete.</summary>
        public static void Build(Action build)
        {
            buildDepth++;
            try { build(); }
            finally
            {
                if (--buildDepth == 0)
                {
                    var list = Ordered(pendingAwake);
                    pendingAwake.Clear();
                    foreach (var mb in list) Awaken(mb);
                }
            }
        }

        public static void Reset()
        {
            foreach (var go in roots.Concat(persistent).ToList()) DestroyNow(go);
            roots.Clear(); persistent.Clear(); behaviours.Clear(); pendingAwake.Clear(); destroyQueue.Clear(); loads.Clear();
            scenes.Clear(); ExecutionOrder.Clear(); Errors.Clear();
            TweenClear?.Invoke();
            ActiveSceneIndex = -1;
            Time.Reset();
            Input.EndFrame();
        }

        /// <summary>Loads a scene of the build list at once (the host's start).</summary>
        public static void LoadNow(int index)
        {
            foreach (var go in roots.ToList()) DestroyNow(go);
            roots.Clear();
            ActiveSceneIndex = index;
            Build(scenes[index].build);
        }

        /// <summary>
        /// The frame here never sends FixedUpdate, which Unity calls on its fixed timestep
        /// alongside Update, so code that moves or reacts in FixedUpdate does not run under this
        /// loop.
        /// </summary>
        public static void Step(float dt)
        {
            Time.Advance(dt);
            foreach (var mb in Ordered(behaviours))
                if (Runs(mb) && !mb.started) { mb.started = true; Messages.Send(mb, "Start"); }
            foreach (var mb in Ordered(behaviours)) if (Runs(mb) && mb.started) Messages.Send(mb, "Update");
            foreach (var mb in behaviours.ToArray()) RunCoroutines(mb, false);
            foreach (var mb in behaviours.ToArray()) RunInvokes(mb);
            TweenUpdate?.Invoke();
            foreach (var mb in Ordered(behaviours)) if (Runs(mb) && mb.started) Messages.Send(mb, "LateUpdate");
            foreach (var mb in behaviours.ToArray()) RunCoroutines(mb, true);
            foreach (var d in destroyQueue.Where(d => d.time <= Time.time).ToList())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
            foreach (var load in loads.ToList())
            {
                if (!load.op.allowSceneActivation) continue;
                loads.Remove(load);
                LoadNow(load.index);
                load.op.isDone = true;
            }
            Input.EndFrame();
        }

        static bool Runs(MonoBehaviour mb) => !mb.destroyed && mb.awoken && mb.enabled && mb.owner.activeInHierarchy;
        /// <summary>
        /// OrderBy is a stable sort, so behaviours whose types share an execution order (0 when a
        /// type has no entry) run in the order they were registered; Unity makes no promise about
        /// that order.
        /// </summary>
        static List<MonoBehaviour> Ordered(List<MonoBehaviour> list)
            => list.OrderBy(mb => ExecutionOrder.TryGetValue(mb.GetType(), out var o) ? o : 0).ToList();

        internal static AsyncOperation QueueLoad(int index)
        {
            // An index outside the build list throws here; Unity's LoadSceneAsync logs an error
            // and returns null instead.
            if (index < 0 || index >= scenes.Count) throw new ArgumentException("Scene " + index + " is not in the build list");
            var op = new AsyncOperation();
            loads.RemoveAll(l => l.op.allowSceneActivation);
            loads.Add((op, index));
            return op;
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            var stack = new Stack<Transform>(roots.Concat(persistent).Where(g => !g.destroyed).Select(g => g.tf).Reverse());
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t.owner.destroyed) continue;
                yield return t.owner;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }
        public static IEnumerable<GameObject> Roots => roots.Concat(persistent).Where(g => !g.destroyed).ToList();

        internal static void AddRoot(GameObject go) { if (!roots.Contains(go) && !persistent.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { roots.Remove(go); persistent.Remove(go); }
        internal static void MarkPersistent(GameObject go)
        {
            if (roots.Remove(go)) persistent.Add(go);
        }

        internal static void Register(MonoBehaviour mb)
        {
            if (mb.owner.isAsset) return;
            behaviours.Add(mb);
            if (buildDepth > 0) pendingAwake.Add(mb);
            else Awaken(mb);
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.awoken || mb.owner.isAsset || !mb.owner.activeInHierarchy) return;
            mb.awoken = true;
            Messages.Send(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.owner.activeInHierarchy) Messages.Send(mb, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (var mb in Subtree(go).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
            {
                if (now)
                {
                    if (!mb.awoken) { if (buildDepth == 0) Awaken(mb); else if (!pendingAwake.Contains(mb)) pendingAwake.Add(mb); }
                    else if (mb.enabled) Messages.Send(mb, "OnEnable");
                }
                else
                {
                    foreach (var co in mb.coroutines) co.done = true;
                    if (mb.awoken && mb.enabled) Messages.Send(mb, "OnDisable");
                }
            }
        }

        static IEnumerable<GameObject> Subtree(GameObject go, bool all = false)
        {
            yield return go;
            foreach (var c in go.tf.children.ToList())
                if (all || c.owner.activeFlag)
                    foreach (var g in Subtree(c.owner, all)) yield return g;
        }

        internal static void QueueDestroy(Object obj, float time) => destroyQueue.Add((obj, time));

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                var all = Subtree(go, true).ToList();
                var mbs = all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
                if (active) foreach (var mb in mbs) if (mb.awoken && mb.enabled && mb.owner.activeInHierarchy) Messages.Send(mb, "OnDisable");
                foreach (var mb in mbs) if (mb.awoken) Messages.Send(mb, "OnDestroy");
                foreach (var g in all)
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                }
                foreach (var mb in mbs) behaviours.Remove(mb);
                var p = go.tf.parentTransform;
                if (p != null) p.children.Remove(go.tf); else RemoveRoot(go);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform here destroys its whole GameObject; Unity refuses to
                // destroy a Transform component and logs an error instead.
                if (c is Transform) { DestroyNow(c.owner); return; }
                if (c is MonoBehaviour mb)
                {
                    if (mb.awoken && mb.enabled && mb.owner.activeInHierarchy) Messages.Send(mb, "OnDisable");
                    if (mb.awoken) Messages.Send(mb, "OnDestroy");
                    behaviours.Remove(mb);
                }
                c.owner.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        internal static void Advance(MonoBehaviour mb, Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; break; }
                var e = co.stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.done = true; break; }
                if (!moved) { co.stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) w.until = Time.time + w.seconds;
                co.waitingFor = y ?? (object)Time.frameCount;
                break;
            }
        }

        static void RunCoroutines(MonoBehaviour mb, bool endOfFrame)
        {
            if (mb.coroutines.Count == 0) return;
            foreach (var co in mb.coroutines.ToList())
            {
                if (co.done || mb.destroyed || !mb.owner.activeInHierarchy) continue;
                bool ready = co.waitingFor switch
                {
                    WaitForEndOfFrame _ => endOfFrame,
                    _ when endOfFrame => false,
                    int frame => Time.frameCount > frame,
                    WaitForSeconds w => Time.time >= w.until,
                    Coroutine other => other.done,
                    AsyncOperation op => op.isDone,
                    _ => true
                };
                if (ready) Advance(mb, co);
            }
            mb.coroutines.RemoveAll(c => c.done);
        }

        static void RunInvokes(MonoBehaviour mb)
        {
            if (mb.invokes.Count == 0) return;
            var due = mb.invokes.Where(i => i.time <= Time.time).ToList();
            foreach (var i in due)
            {
                if (mb.destroyed) return;
                mb.invokes.Remove(i);
                Messages.Send(mb, i.method);
            }
        }
    }
}

// Stand-in for DOTween (namespace DG.Tweening): tweens and sequences advance each frame with
// Time.deltaTime and really set the values they animate (linear; the ease is stored), with delay,
// loops, From(), callbacks, intervals, Kill(complete), pause and play.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InBack, OutBack, InBounce, OutBounce, OutExpo }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true, playing = true, killed, nested;
        internal TweenCallback onComplete;

        internal float Total => loops < 0 ? float.PositiveInfinity : delay + duration * loops;
        internal bool Complete => elapsed >= Total;

        /// <summary>Moves the tween to a time on its own timeline and applies the value there.</summary>
        internal abstract void Goto(float time);
        internal abstract void Reset();

        internal void Advance(float dt)
        {
            if (killed || !playing || Complete) return;
            Goto(elapsed + dt);
            if (Complete)
            {
                onComplete?.Invoke();
                if (autoKill && !nested) killed = true;
            }
        }

        internal void DoKill(bool complete)
        {
            if (killed) return;
            if (complete && loops >= 0 && !Complete)
            {
                Goto(Total);
                onComplete?.Invoke();
            }
            killed = true;
        }
    }

    public sealed class Tweener : Tween
    {
        readonly Func<object> getter;
        readonly Action<object> setter;
        readonly Func<object, object, float, object> lerp;
        object start, end;
        readonly object endValue;
        bool captured;
        int lastLoop;

        internal Tweener(object target, Func<object> getter, Action<object> setter, object endValue, float duration,
            Func<object, object, float, object> lerp)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            DOTween.Add(this);
        }

        internal void MakeFrom()
        {
            start = endValue;
            end = getter();
            captured = true;
            setter(start);
        }

        internal override void Reset() { elapsed = 0; }

        internal override void Goto(float time)
        {
            elapsed = Math.Min(time, Total);
            if (elapsed < delay) return;
            if (!captured) { start = getter(); end = endValue; captured = true; }
            float local = elapsed - delay;
            int loop = duration <= 0 ? Math.Max(0, loops - 1) : (int)(local / duration);
            if (loops >= 0) loop = Math.Min(loop, loops - 1);
            float t = duration <= 0 ? 1 : Math.Min(1, (local - loop * duration) / duration);
            if (loops >= 0 && Complete) t = 1;
            if (loopType == LoopType.Incremental && loop != lastLoop)
            {
                for (int i = lastLoop; i < loop; i++) { var step = end; end = lerp(start, end, 2); start = step; }
                lastLoop = loop;
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1 - t;
            setter(lerp(start, end, t));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        readonly List<(float at, TweenCallback call)> callbacks = new List<(float, TweenCallback)>();
        float lastStart;
        bool started;

        internal Sequence() { DOTween.Add(this); }

        bool Locked => started || killed;
        internal override void Reset()
        {
            elapsed = 0;
            runPos = -1;
            foreach (var (_, t) in items) t.Reset();
        }

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Join(Tween t)
        {
            if (Locked || t == null) return this;
            float at = lastStart;
            Insert(at, t);
            lastStart = at;
            return this;
        }
        public Sequence Insert(float atPosition, Tween t)
        {
            if (Locked || t == null || t.nested) return this;
            t.nested = true;
            DOTween.Remove(t);
            items.Add((atPosition, t));
            lastStart = atPosition;
            duration = Math.Max(duration, atPosition + (t.loops < 0 ? t.delay + t.duration : t.Total));
            return this;
        }
        public Sequence AppendCallback(TweenCallback callback)
        {
            if (!Locked) callbacks.Add((duration, callback));
            return this;
        }
        public Sequence AppendInterval(float interval)
        {
            if (!Locked) duration += interval;
            return this;
        }
        public Sequence PrependInterval(float interval)
        {
            if (Locked) return this;
            for (int i = 0; i < items.Count; i++) items[i] = (items[i].at + interval, items[i].tween);
            for (int i = 0; i < callbacks.Count; i++) callbacks[i] = (callbacks[i].at + interval, callbacks[i].call);
            duration += interval;
            return this;
        }

        internal override void Goto(float time)
        {
            started = true;
            float before = elapsed;
            elapsed = Math.Min(time, Total);
            if (elapsed < delay) return;
            float local = elapsed - delay, prev = Math.Max(0, before - delay);
            int loop = duration <= 0 ? 0 : (int)(local / duration), prevLoop = duration <= 0 ? 0 : (int)(prev / duration);
            if (loops >= 0) { loop = Math.Min(loop, loops - 1); prevLoop = Math.Min(prevLoop, loops - 1); }
            for (; prevLoop < loop; prevLoop++)
            {
                RunTo(duration);
                foreach (var (_, t) in items) t.Reset();
                runPos = -1;
            }
            RunTo(Math.Min(duration, local - loop * duration));
        }

        void RunTo(float t)
        {
            foreach (var (at, tween) in items.ToList())
            {
                if (tween.killed || t < at) continue;
                bool wasComplete = tween.Complete;
                tween.Goto(t - at);
                if (!wasComplete && tween.Complete) tween.onComplete?.Invoke();
            }
            float from = runPos;
            runPos = t;
            foreach (var (at, call) in callbacks.ToList()) if (at > from && at <= t) call();
        }
        float runPos = -1;
    }

    public static class DOTween
    {
        static readonly List<Tween> active = new List<Tween>();
        internal static void Add(Tween t)
        {
            Engine.OnTweenUpdate(Update, active.Clear);
            active.Add(t);
        }
        internal static void Remove(Tween t) => active.Remove(t);

        static void Update()
        {
            foreach (var t in active.ToList())
            {
                if (t.target is UnityEngine.Object o && !o) { t.killed = true; continue; }
                // Safe mode: an error in a tween or its callback is logged and the tween dropped.
                try { t.Advance(Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); t.killed = true; }
            }
            active.RemoveAll(t => t.killed);
        }

        public static Sequence Sequence() => new Sequence();
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            var list = active.Where(t => !t.killed && Equals(t.target, targetOrId)).ToList();
            foreach (var t in list) t.DoKill(complete);
            return list.Count;
        }
        /// <summary>
        /// In this stub this kills nothing and returns 0, unlike DOTween, which kills the tweens
        /// that have both this target and this id.
        /// </summary>
        public static int Kill(object target, object id, bool complete = false) => 0;
        public static bool IsTweening(object targetOrId) => targetOrId != null && active.Any(t => !t.killed && t.playing && !t.Complete && Equals(t.target, targetOrId));
        internal static IEnumerable<Tween> Of(object target) => active.Where(t => !t.killed && Equals(t.target, target)).ToList();
    }
}

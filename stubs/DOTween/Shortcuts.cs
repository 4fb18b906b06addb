// Stand-in for DOTween's shortcuts and tween settings (namespace DG.Tweening): DOScale, DOMove,
// DOFade, DOColor, DOText, shakes (which end where they started), DOPath, and SetEase, SetLoops,
// SetDelay, From, OnComplete, Play, Pause, Kill.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static Tweener From(this Tweener t) { t.MakeFrom(); return t; }

        public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
        public static void Restart(this Tween t) { t.Reset(); t.playing = true; }
        public static void Kill(this Tween t, bool complete = false) => t.DoKill(complete);
        public static bool IsPlaying(this Tween t) => !t.killed && t.playing && !t.Complete;
    }

    public static class ShortcutExtensions
    {
        static object Lerp(object a, object b, float t) => a switch
        {
            float x => x + ((float)b - x) * t,
            Vector3 v => Vector3.LerpUnclamped(v, (Vector3)b, t),
            Vector2 v => (Vector2)Vector3.LerpUnclamped(v, (Vector2)b, t),
            Color c => new Color(c.r + (((Color)b).r - c.r) * t, c.g + (((Color)b).g - c.g) * t, c.b + (((Color)b).b - c.b) * t, c.a + (((Color)b).a - c.a) * t),
            string s => Reveal(s, (string)b, t),
            _ => t < 1 ? a : b
        };
        static string Reveal(string from, string to, float t)
        {
            int n = (int)Math.Round(Math.Clamp(t, 0, 1) * to.Length);
            return to.Substring(0, n) + (from.Length > n ? from.Substring(n) : "");
        }

        static Tweener To<T>(object target, Func<T> get, Action<T> set, T end, float duration)
            => new Tweener(target, () => get(), v => set((T)v), end, duration, Lerp);

        public static Tweener DOScale(this Transform t, Vector3 end, float duration) => To(t, () => t.localScale, v => t.localScale = v, end, duration);
        public static Tweener DOScale(this Transform t, float end, float duration) => t.DOScale(new Vector3(end, end, end), duration);
        public static Tweener DOMove(this Transform t, Vector3 end, float duration) => To(t, () => t.position, v => t.position = v, end, duration);
        public static Tweener DOMoveX(this Transform t, float end, float duration) => To(t, () => t.position.x, v => t.position = new Vector3(v, t.position.y, t.position.z), end, duration);
        public static Tweener DOMoveY(this Transform t, float end, float duration) => To(t, () => t.position.y, v => t.position = new Vector3(t.position.x, v, t.position.z), end, duration);
        public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration) => To(t, () => t.localPosition, v => t.localPosition = v, end, duration);
        public static Tweener DOLocalMoveX(this Transform t, float end, float duration) => To(t, () => t.localPosition.x, v => t.localPosition = new Vector3(v, t.localPosition.y, t.localPosition.z), end, duration);
        public static Tweener DOLocalMoveY(this Transform t, float end, float duration) => To(t, () => t.localPosition.y, v => t.localPosition = new Vector3(t.localPosition.x, v, t.localPosition.z), end, duration);
        /// <summary>
        /// The mode argument is ignored here: the local Euler angles are interpolated component by
        /// component, so a turn from 350 to 10 goes back through 180. DOTween's RotateMode.Fast
        /// would take the shortest way instead.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast)
            => To(t, () => t.localEulerAngles, v => t.localEulerAngles = v, end, duration);
        public static Tweener DOSizeDelta(this RectTransform t, Vector2 end, float duration) => To(t, () => t.sizeDelta, v => t.sizeDelta = v, end, duration);

        /// <summary>
        /// The randomness and fadeOut arguments are ignored. The shake is a fixed sine on the z
        /// angle, strength × sin(p·vibrato·π) × (1−p). It always fades and ends on the start value.
        /// DOTween shakes in random directions instead.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform t, float duration, float strength = 90, int vibrato = 10, float randomness = 90, bool fadeOut = true)
            => Shake(t, () => t.localEulerAngles, v => t.localEulerAngles = v, new Vector3(0, 0, strength), duration, vibrato);
        public static Tweener DOShakeScale(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true)
            => Shake(t, () => t.localScale, v => t.localScale = v, new Vector3(strength, strength, strength), duration, vibrato);
        static Tweener Shake(Transform t, Func<Vector3> get, Action<Vector3> set, Vector3 strength, float duration, int vibrato)
        {
            var origin = get();
            return To<float>(t, () => 0f, p => set(p >= 1 ? origin : origin + strength * (Mathf.Sin(p * vibrato * Mathf.PI) * (1 - p))), 1f, duration);
        }

        /// <summary>
        /// The pathType, pathMode and resolution arguments are ignored. The path always runs in
        /// straight lines from the current position through each point, with equal time per
        /// segment. For example, three segments take a third of the duration each, whatever their
        /// lengths. DOTween moves along the path at a steady speed.
        /// </summary>
        public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            Vector3[] points = null;
            return To<float>(t, () => 0f, p =>
            {
                points ??= new[] { t.position }.Concat(path).ToArray();
                float f = Math.Clamp(p, 0, 1) * (points.Length - 1);
                int i = Math.Min((int)f, points.Length - 2);
                t.position = Vector3.LerpUnclamped(points[i], points[i + 1], f - i);
            }, 1f, duration);
        }

        public static Tweener DOFade(this Graphic g, float end, float duration)
            => To(g, () => g.color.a, a => g.color = new Color(g.color.r, g.color.g, g.color.b, a), end, duration);
        public static Tweener DOFade(this SpriteRenderer r, float end, float duration)
            => To(r, () => r.color.a, a => r.color = new Color(r.color.r, r.color.g, r.color.b, a), end, duration);
        public static Tweener DOFade(this CanvasGroup g, float end, float duration) => To(g, () => g.alpha, a => g.alpha = a, end, duration);
        public static Tweener DOColor(this SpriteRenderer r, Color end, float duration) => To(r, () => r.color, c => r.color = c, end, duration);
        public static Tweener DOText(this Text text, string end, float duration) => To(text, () => text.text, s => text.text = s, end, duration);
        public static Tweener DOFade(this Material m, float end, string property, float duration)
            => To(m, () => m.GetColor(property).a, a => { var c = m.GetColor(property); m.SetColor(property, new Color(c.r, c.g, c.b, a)); }, end, duration);
        public static Tweener DOColor(this Material m, Color end, float duration) => To(m, () => m.color, c => m.color = c, end, duration);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
        public static void DOPause(this Component target) { foreach (var t in DOTween.Of(target)) t.playing = false; }
        public static void DOPlay(this Component target) { foreach (var t in DOTween.Of(target)) t.playing = true; }
        public static bool DOIsTweening(this Component target) => DOTween.IsTweening(target);
        public static bool IsTweening(this Component target) => DOTween.IsTweening(target);
    }
}

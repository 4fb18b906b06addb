// Stand-in for the Unity engine's built-in components: renderers, colliders, camera, canvas, audio,
// animation and particles as plain data holders (no drawing); audio play state advances with time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material("Default-Material");
        public int sortingOrder;
        public string sortingLayerName = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        /// <summary>
        /// These bounds are centred on the transform, with a size equal to its lossy scale,
        /// ignoring the sprite. Unity sizes a sprite renderer's bounds from the sprite itself.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.Scale(transform.lossyScale, Vector3.one));
    }

    public class MeshRenderer : Renderer { }

    public class SpriteMask : Renderer
    {
        public int frontSortingOrder, backSortingOrder;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < Math.Min(points.Length, positions.Length); i++) points[i] = positions[i];
        }
    }

    public class Collider : Component { }
    public class BoxCollider : Collider { }
    public class Collider2D : Component { }
    public class BoxCollider2D : Collider2D { }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsOfType<Camera>()) if (c.tag == "MainCamera") return c;
                return null;
            }
        }
        float UnitsPerPixel => 2f * orthographicSize / Math.Max(1, Screen.height);
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var s = WorldToScreenPoint(p);
            return new Vector3(s.x / Math.Max(1, Screen.width), s.y / Math.Max(1, Screen.height), s.z);
        }
        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(p), Vector3.forward);
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        float started = -1, pausedAt = -1;
        public bool isPlaying => clip != null && started >= 0 && pausedAt < 0 && (loop || Time.unscaledTime - started < clip.length);
        public float time
        {
            get => started < 0 || clip == null ? 0 : ((pausedAt >= 0 ? pausedAt : Time.unscaledTime) - started) % Math.Max(clip.length, 1e-3f);
            set { if (started >= 0) started = Time.unscaledTime - value; }
        }
        public void Play() { started = Time.unscaledTime; pausedAt = -1; }
        public void Stop() { started = -1; pausedAt = -1; }
        public void Pause() { if (isPlaying) pausedAt = Time.unscaledTime; }
        public void UnPause()
        {
            if (pausedAt < 0) return;
            started += Time.unscaledTime - pausedAt;
            pausedAt = -1;
        }
        /// <summary>
        /// PlayOneShot does nothing in this stub, so no state changes. Unity plays the clip over
        /// the source.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) { }
    }

    public class Animator : Behaviour { }

    public class AnimationState
    {
        public float speed = 1f;
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public string playing;
        public AnimationState this[string clip] => states.TryGetValue(clip, out var s) ? s : states[clip] = new AnimationState();
        /// <summary>
        /// This Play always returns true, even for a clip name never set up. Unity's Animation.Play
        /// returns false when the clip cannot be played.
        /// </summary>
        public bool Play(string clip) { playing = clip; return true; }
    }

    public class ParticleSystem : Component
    {
        bool playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;
    }
}

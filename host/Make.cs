// The host's scene-building helpers: objects, components, serialized fields set by name (through
// reflection where private, as the scene file would), and blank named placeholders for art and
// sound that can't be had.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Make
    {
        /// <summary>
        /// Instance fields of any visibility; the walks below add DeclaredOnly and look at each
        /// class in the chain on its own, which is how private fields declared by a base class are
        /// reached.
        /// </summary>
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static GameObject Go(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            // The parent is set with worldPositionStays false, so the new object keeps its default
            // local position, rotation and scale under the parent.
            if (parent != null) go.transform.SetParent(parent, false);
            if (!active) go.SetActive(false);
            return go;
        }

        public static GameObject Go(string name, Transform parent, Vector3 localPosition)
        {
            var go = Go(name, parent);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>Adds a component and sets its serialized fields by name.</summary>
        public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
        {
            var c = go.AddComponent<T>();
            // Fields are set one pair at a time in the order given, so if two pairs name the same
            // field, the later one wins.
            foreach (var (field, value) in fields) Set(c, field, value);
            return c;
        }

        public static void Set(object target, string field, object value)
        {
            // The walk starts at the runtime type and goes up, so if a subclass and a base class
            // both declare a field of this name, the subclass's field is the one set.
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                // Copies an array whose own type differs from the field's into a new array of the
                // field's element type; for example, an object[] holding Sprites becomes a
                // Sprite[] for a Sprite[] field, and Array.Copy throws if an element does not fit.
                if (value != null && f.FieldType.IsArray && value is Array a && a.GetType() != f.FieldType)
                {
                    var arr = Array.CreateInstance(f.FieldType.GetElementType(), a.Length);
                    Array.Copy(a, arr, a.Length);
                    value = arr;
                }
                f.SetValue(target, value);
                return;
            }
            // Reached only when no class from the runtime type up to object declares a field of
            // this name.
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        public static T Get<T>(object target, string field)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
                // The first declaring class found wins, as in Set; the cast to T throws if the
                // stored value is not a T.
                if (f != null) return (T)f.GetValue(target);
            }
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        /// <summary>Gives every empty Sprite, AudioClip and Texture field a blank named placeholder.</summary>
        public static void Placeholders(object target, int arrayLength = 4)
        {
            // The walk stops at the first class from the engine's own assembly (the one holding
            // GameObject), so only fields declared by game classes get placeholders.
            for (var t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    var type = f.FieldType;
                    // Only null fields are filled, so a value already set (for example by Add just
                    // before) is kept; each placeholder is named after its field.
                    if (type == typeof(Sprite) && f.GetValue(target) == null) f.SetValue(target, new Sprite(f.Name));
                    else if (type == typeof(AudioClip) && f.GetValue(target) == null) f.SetValue(target, new AudioClip(f.Name));
                    else if (type == typeof(Sprite[]) && f.GetValue(target) == null)
                        f.SetValue(target, Named(arrayLength, i => new Sprite(f.Name + i)));
                    else if (type == typeof(AudioClip[]) && f.GetValue(target) == null)
                        f.SetValue(target, Named(arrayLength, i => new AudioClip(f.Name + i)));
                }
        }

        static T[] Named<T>(int n, Func<int, T> make)
        {
            var arr = new T[n];
            for (int i = 0; i < n; i++) arr[i] = make(i);
            return arr;
        }

        public static Image Image(GameObject go, string sprite = null)
        {
            var img = go.AddComponent<Image>();
            // A new Sprite is made on each call and named after the argument, so show prints that
            // name.
            if (sprite != null) img.sprite = new Sprite(sprite);
            return img;
        }

        public static Text Text(string name, Transform parent, string text = "")
        {
            var t = Go(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        public static Button Button(string name, Transform parent, Component target = null, string method = null)
        {
            var go = Go(name, parent);
            // The button's image sprite takes the button's own name.
            Image(go, name);
            var b = go.AddComponent<Button>();
            // A persistent listener is added only when a target is given; the method name is
            // passed through as given.
            if (target != null) b.onClick.AddPersistentListener(target, method);
            return b;
        }

        /// <summary>A prefab template: in no scene, never awoken, cloned by Instantiate.</summary>
        public static GameObject Prefab(string name, Action<GameObject> fill)
            => Engine.Asset(() =>
            {
                var go = new GameObject(name);
                // fill runs on the new object before it is returned, so the template already holds
                // all its children and components when Engine.Asset receives it.
                fill(go);
                return go;
            });
    }
}

// Stand-in for the Unity engine's Instantiate: clones a GameObject hierarchy with its components,
// copies what Unity would serialize (references inside the clone re-pointed at the clones), then
// lets the clones wake up as one build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engineAssembly = typeof(Cloner).Assembly;

        public static T Clone<T>(T original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation = null) where T : Object
        {
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null) return (T)original.ShallowCopy();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = null;
            Engine.Build(() =>
            {
                bool wasAsset = Engine.MakingAsset;
                Engine.MakingAsset = false;
                try
                {
                    var made = new List<(Component from, Component to)>();
                    clone = CloneTree(sourceGo, null, map, made);
                    clone.name = sourceGo.name + "(Clone)";
                    foreach (var (from, to) in made) CopyFields(from, to, from.GetType(), map);
                    var world = sourceGo.transform.position;
                    clone.transform.SetParent(parent, false);
                    if (position.HasValue) clone.transform.position = position.Value;
                    else if (worldSpace) clone.transform.position = world;
                    if (rotation.HasValue) clone.transform.rotation = rotation.Value;
                }
                finally { Engine.MakingAsset = wasAsset; }
            });
            return original is GameObject ? (T)(object)clone : (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> made)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.activeFlag = src.activeFlag;
            map[src] = go;
            if (parent != null) go.transform.SetParent(parent, false);
            map[src.transform] = go.transform;
            made.Add((src.transform, go.transform));
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = go;
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                map[c] = copy;
                made.Add((c, copy));
            }
            foreach (var child in src.transform.children) CloneTree(child.gameObject, go.transform, map, made);
            foreach (var (from, to) in made)
                if (to.owner == go && !(to is Transform))
                {
                    go.components.Add(to);
                    if (to is MonoBehaviour mb) Engine.Register(mb);
                }
            return go;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == engineAssembly;
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engineType && (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serializable(f.FieldType))) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return t.Assembly == engineAssembly || t.IsDefined(typeof(SerializableAttribute));
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            // Nested lists, and arrays of lists, pass this check and are copied. Unity does not
            // serialize nested collections and leaves such fields out of the copy.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return v;
                case UnityEventBase e: return e.CloneWith(x => x is Object o2 && map.TryGetValue(o2, out var m2) ? m2 : x);
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, map));
                    return copy;
            }
            var type = v.GetType();
            if (type.IsValueType || typeof(Delegate).IsAssignableFrom(type)) return v;
            if (!type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != engineAssembly) return v;
            var clone = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, clone, type, map);
            return clone;
        }
    }
}

// Stand-in for the Unity engine's JsonUtility: public and [SerializeField] fields, arrays, lists,
// nested classes and enums as numbers, read and written through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static IEnumerable<FieldInfo> Fields(Type t)
            => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        /// <summary>
        /// Any type is read here, top-level arrays and primitives included; Unity's FromJson only
        /// fills a plain class or struct and does not accept a top-level array.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            using var doc = JsonDocument.Parse(json);
            return Read(doc.RootElement, type);
        }

        static object Read(JsonElement e, Type t)
        {
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ToString();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t);
            if (t.IsArray)
            {
                var items = e.EnumerateArray().Select(x => Read(x, t.GetElementType())).ToArray();
                var arr = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in e.EnumerateArray()) list.Add(Read(x, t.GetGenericArguments()[0]));
                return list;
            }
            var obj = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t);
            foreach (var f in Fields(t))
                if (e.TryGetProperty(f.Name, out var v)) f.SetValue(obj, Read(v, f.FieldType));
            return obj;
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        /// <summary>
        /// A null obj fails at GetType() here, while Unity's ToJson returns an empty string for
        /// null.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                Write(w, obj, obj.GetType());
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        static void Write(Utf8JsonWriter w, object v, Type t)
        {
            switch (v)
            {
                case null when t == typeof(string): w.WriteStringValue(""); return;
                case null when t.IsArray || typeof(IList).IsAssignableFrom(t): w.WriteStartArray(); w.WriteEndArray(); return;
                case null: w.WriteNullValue(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); return;
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                case IList list:
                    w.WriteStartArray();
                    var elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    foreach (var x in list) Write(w, x, elem);
                    w.WriteEndArray();
                    return;
            }
            if (t.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            w.WriteStartObject();
            foreach (var f in Fields(t))
            {
                w.WritePropertyName(f.Name);
                Write(w, f.GetValue(v), f.FieldType);
            }
            w.WriteEndObject();
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): JsonUtility over the fields Unity serializes; Object fields as Resources paths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(w, obj, 0, true);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            // Unity's FromJson refuses every UnityEngine.Object type, ScriptableObject included,
            // but this stub refuses only the others and builds a new ScriptableObject from the
            // JSON.
            if (typeof(Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            // Unity accepts only a JSON object at the top, but this stub also reads a top-level
            // JSON array when the target type is an array or a list.
            if (doc.RootElement.ValueKind != JsonValueKind.Object && Serial.ElementType(type) == null)
                throw new ArgumentException("JSON must represent an object type.");
            return Read(doc.RootElement, type, null, 0, true);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrWhiteSpace(json) || objectToOverwrite == null) return;
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            Read(doc.RootElement, objectToOverwrite.GetType(), objectToOverwrite, 0, true);
        }

        // A ScriptableObject's JSON may name its concrete class in "$type".
        internal static Type DeclaredType(string json)
        {
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            if (doc.RootElement.ValueKind != JsonValueKind.Object || !doc.RootElement.TryGetProperty("$type", out var t)) return null;
            var name = t.GetString();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var found = asm.GetType(name) ?? asm.GetTypes().FirstOrDefault(x => x.Name == name);
                if (found != null) return found;
            }
            return null;
        }

        static void Write(Utf8JsonWriter w, object v, int depth, bool top = false)
        {
            switch (top ? null : v)
            {
                case null when !top: w.WriteNullValue(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum e: w.WriteNumberValue(Convert.ToInt64(e)); return;
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                case char c: w.WriteNumberValue(c); return;
                case ulong ul: w.WriteNumberValue(ul); return;
                // Unity writes an Object reference as an object holding its instance ID, but this
                // stub writes the object's resourcePath as a string, or null when the object is
                // destroyed or has no path, and Read loads that string back with Resources.Load.
                case Object o: if (o && o.resourcePath != null) w.WriteStringValue(o.resourcePath); else w.WriteNullValue(); return;
                case IConvertible n when v.GetType().IsPrimitive: w.WriteNumberValue(n.ToInt64(CultureInfo.InvariantCulture)); return;
                case IList l:
                    w.WriteStartArray();
                    foreach (var item in l) Write(w, item, depth + 1);
                    w.WriteEndArray();
                    return;
            }
            (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            if (depth <= 10)
                foreach (var f in Serial.Fields(v.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    Write(w, f.GetValue(v), depth + 1);
                }
            w.WriteEndObject();
        }

        static object Read(JsonElement e, Type type, object existing, int depth, bool top = false)
        {
            try
            {
                if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.GetRawText();
                if (type == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
                if (type.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString(), true) : Enum.ToObject(type, e.GetInt64());
                if (type.IsPrimitive && type != typeof(float) && type != typeof(double) && type != typeof(char) && e.ValueKind == JsonValueKind.Number && e.TryGetInt64(out var whole))
                    return Convert.ChangeType(whole, type, CultureInfo.InvariantCulture);
                if (type.IsPrimitive || type == typeof(decimal))
                    return Convert.ChangeType(e.ValueKind == JsonValueKind.String ? e.GetString() : (object)e.GetDouble(), type, CultureInfo.InvariantCulture);
                if (typeof(Object).IsAssignableFrom(type) && !top)
                    return e.ValueKind == JsonValueKind.String ? Resources.Load(e.GetString(), type) : null;
                var elem = Serial.ElementType(type);
                if (elem != null)
                {
                    // A list at the top is a plain object to Unity: what ToJson wrote for it ("{}") reads back as an empty list.
                    if (e.ValueKind != JsonValueKind.Array) return existing ?? (top && !type.IsArray ? Activator.CreateInstance(type) : null);
                    var items = e.EnumerateArray().Select(x => Read(x, elem, null, depth + 1)).ToList();
                    if (type.IsArray) { var a = Array.CreateInstance(elem, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var x in items) list.Add(x);
                    return list;
                }
                if (e.ValueKind != JsonValueKind.Object || depth > 10) return existing;
                var obj = existing ?? (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
                    ? (type.IsValueType ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type)) : Activator.CreateInstance(type, true));
                foreach (var f in Serial.Fields(type))
                    if (e.TryGetProperty(f.Name, out var fe))
                        f.SetValue(obj, Read(fe, f.FieldType, f.GetValue(obj), depth + 1));
                (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                return obj;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is OverflowException || ex is ArgumentException)
            {
                return existing ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
            }
        }
    }
}

// Stand-in for Unity's JsonUtility and ISerializationCallbackReceiver, following Unity's rules:
// public fields and non-public [SerializeField] fields (not static, readonly, [NonSerialized] or
// properties) of primitive types, string, enums (as numbers), [Serializable] classes/structs and
// arrays/List<T> of those, written base class first in declaration order; null strings are
// written as "", null nested objects as default ones, null arrays as []; fields missing from the
// JSON keep their values. OnBeforeSerialize/OnAfterDeserialize are called on nested objects too.
#pragma warning disable SYSLIB0050 // the Serializable/NonSerialized marks are what Unity reads
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        const int MaxNullDepth = 10;
        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        // ---- writing ------------------------------------------------------------------------------

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (!IsComposite(type) && !(obj is Object)) return "{}";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions
            {
                Indented = prettyPrint,
                IndentSize = 4,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            }))
            {
                WriteObject(w, obj, type, 0);
            }
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
        {
            if (obj is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
            w.WriteStartObject();
            foreach (var f in FieldsOf(type))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (t == typeof(float)) { var f = (float)v; if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteNumberValue(0); return; }
            if (t == typeof(double)) { var d = (double)v; if (double.IsFinite(d)) w.WriteNumberValue(d); else w.WriteNumberValue(0); return; }
            if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
            if (t == typeof(char)) { w.WriteNumberValue((int)(char)v); return; }
            if (t.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", Object.IsAlive((Object)v) ? ((Object)v).GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            var elem = ElementType(t);
            if (elem != null)
            {
                w.WriteStartArray();
                if (v != null)
                    foreach (var item in (IEnumerable)v) WriteValue(w, item, elem, depth);
                w.WriteEndArray();
                return;
            }
            if (v == null)
            {
                if (depth > MaxNullDepth || t.IsAbstract) { w.WriteStartObject(); w.WriteEndObject(); return; }
                v = CreateInstance(t);
            }
            WriteObject(w, v, t, depth);
        }

        // ---- reading ------------------------------------------------------------------------------

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type) || !IsComposite(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var target = CreateInstance(type);
            return Populate(json, target, type);
        }

        static object Populate(string json, object target, Type type)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                return ReadObject(doc.RootElement, target, type);
            }
        }

        static object ReadObject(JsonElement node, object target, Type type)
        {
            var props = new Dictionary<string, JsonElement>();
            foreach (var p in node.EnumerateObject()) props[p.Name] = p.Value;
            foreach (var f in FieldsOf(type))
            {
                if (!props.TryGetValue(f.Name, out var n)) continue;
                if (TryRead(n, f.FieldType, f.GetValue(target), out var v)) f.SetValue(target, v);
            }
            if (target is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            return target;
        }

        /// <summary>Converts a JSON value to the field type; false keeps the field as it is.</summary>
        static bool TryRead(JsonElement n, Type t, object existing, out object value)
        {
            value = null;
            var kind = n.ValueKind;
            if (kind == JsonValueKind.Null || kind == JsonValueKind.Undefined) return false;

            if (t == typeof(string))
            {
                if (kind == JsonValueKind.String) value = n.GetString();
                else if (kind == JsonValueKind.Number || kind == JsonValueKind.True || kind == JsonValueKind.False) value = n.GetRawText();
                else return false;
                return true;
            }
            if (t == typeof(bool))
            {
                if (kind == JsonValueKind.True || kind == JsonValueKind.False) value = kind == JsonValueKind.True;
                else if (kind == JsonValueKind.Number) value = n.GetDouble() != 0;
                else if (kind == JsonValueKind.String && bool.TryParse(n.GetString(), out var b)) value = b;
                else return false;
                return true;
            }
            if (t.IsEnum)
            {
                if (kind == JsonValueKind.String)
                {
                    var s = n.GetString();
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var el)) { value = Enum.ToObject(t, el); return true; }
                    try { value = Enum.Parse(t, s, true); return true; } catch (ArgumentException) { return false; }
                }
                if (!TryNumber(n, out var d)) return false;
                value = Enum.ToObject(t, (long)d);
                return true;
            }
            if (t.IsPrimitive)
            {
                if (!TryNumber(n, out var d)) return false;
                try
                {
                    if (t == typeof(float)) value = (float)d;
                    else if (t == typeof(double)) value = d;
                    else if (t == typeof(char)) value = (char)(long)d;
                    else if (t == typeof(long) && n.ValueKind == JsonValueKind.Number && n.TryGetInt64(out var l)) value = l;
                    else if (t == typeof(ulong) && n.ValueKind == JsonValueKind.Number && n.TryGetUInt64(out var ul)) value = ul;
                    else value = Convert.ChangeType(Math.Truncate(d), t, CultureInfo.InvariantCulture);
                }
                catch (OverflowException) { return false; }
                return true;
            }
            if (typeof(Object).IsAssignableFrom(t)) return false;   // object references are not restored

            var elem = ElementType(t);
            if (elem != null)
            {
                if (kind != JsonValueKind.Array) return false;
                var items = new List<object>();
                foreach (var item in n.EnumerateArray())
                    items.Add(TryRead(item, elem, null, out var iv) ? iv : DefaultOf(elem));
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(elem, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    value = arr;
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var item in items) list.Add(item);
                    value = list;
                }
                return true;
            }
            if (kind != JsonValueKind.Object || t.IsAbstract) return false;
            value = ReadObject(n, existing ?? CreateInstance(t), t);
            return true;
        }

        static bool TryNumber(JsonElement n, out double d)
        {
            d = 0;
            if (n.ValueKind == JsonValueKind.Number) return double.TryParse(n.GetRawText(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            if (n.ValueKind == JsonValueKind.True) { d = 1; return true; }
            if (n.ValueKind == JsonValueKind.False) { d = 0; return true; }
            if (n.ValueKind == JsonValueKind.String) return double.TryParse(n.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            return false;
        }

        // ---- type rules ---------------------------------------------------------------------------

        /// <summary>The serialized fields: base class first, each class in declaration order.</summary>
        static FieldInfo[] FieldsOf(Type type) => s_fields.GetOrAdd(type, t =>
        {
            var chain = new List<Type>();
            for (var cur = t; cur != null && cur != typeof(object) && cur != typeof(ValueType); cur = cur.BaseType) chain.Insert(0, cur);
            var list = new List<FieldInfo>();
            foreach (var cur in chain)
            {
                foreach (var f in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    // Auto-property backing fields are skipped here even when marked [field:
                    // SerializeField]. Unity serializes those under their compiler-given names.
                    if (f.IsDefined(typeof(CompilerGeneratedAttribute), false)) continue;
                    if (!IsSupported(f.FieldType, true)) continue;
                    list.Add(f);
                }
            }
            return list.ToArray();
        });

        static bool IsSupported(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            var elem = ElementType(t);
            if (elem != null) return allowCollection && IsSupported(elem, false);
            return IsComposite(t);
        }

        /// <summary>A [Serializable] class or struct of the game's (or the stand-ins') own.</summary>
        static bool IsComposite(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsArray || t.IsInterface || t.IsPointer) return false;
            if (t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (typeof(Object).IsAssignableFrom(t)) return false;
            var ns = t.Namespace;
            if (ns != null && (ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal))) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : (t == typeof(string) ? "" : null);

        static object CreateInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }
    }
}

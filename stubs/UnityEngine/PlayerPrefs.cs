// Stand-in for Unity's PlayerPrefs: int/float/string values kept in "PlayerPrefs.json" under
// Application.persistentDataPath, read on first use and written on every Set/Delete and on Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        public const string FileName = "PlayerPrefs.json";

        static readonly object s_lock = new object();
        static Dictionary<string, object> s_values;   // int, float or string
        static string s_loadedFrom;

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);

        public static int GetInt(string key, int defaultValue = 0) => Get(key) is int i ? i : defaultValue;

        public static void DeleteAll()
        {
            lock (s_lock)
            {
                Values().Clear();
                Write();
            }
        }

        public static void Save()
        {
            lock (s_lock) Write();
        }

        /// <summary>Drops the values in memory so the next call reads the file again (EngineLoop.Reset).</summary>
        internal static void Forget()
        {
            lock (s_lock)
            {
                s_values = null;
                s_loadedFrom = null;
            }
        }

        static object Get(string key)
        {
            lock (s_lock) return key != null && Values().TryGetValue(key, out var v) ? v : null;
        }

        static void Set(string key, object value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (s_lock)
            {
                Values()[key] = value;
                // Every Set writes the file at once here, unlike Unity, which keeps changes in
                // memory until Save or application quit.
                Write();
            }
        }

        static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        static Dictionary<string, object> Values()
        {
            var path = FilePath;
            if (s_values != null && s_loadedFrom == path) return s_values;
            s_values = new Dictionary<string, object>();
            s_loadedFrom = path;
            if (!File.Exists(path)) return s_values;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    if (p.Value.ValueKind != JsonValueKind.Object) continue;
                    foreach (var tv in p.Value.EnumerateObject())
                    {
                        if (tv.Name == "int" && tv.Value.TryGetInt32(out int i)) s_values[p.Name] = i;
                        else if (tv.Name == "float" && tv.Value.ValueKind == JsonValueKind.Number) s_values[p.Name] = (float)tv.Value.GetDouble();
                        else if (tv.Name == "string" && tv.Value.ValueKind == JsonValueKind.String) s_values[p.Name] = tv.Value.GetString();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
            }
            return s_values;
        }

        static void Write()
        {
            var path = FilePath;
            var values = Values();
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                w.WriteStartObject();
                foreach (var kv in values)
                {
                    w.WriteStartObject(kv.Key);
                    switch (kv.Value)
                    {
                        case int i: w.WriteNumber("int", i); break;
                        case float f:
                            if (float.IsFinite(f)) w.WriteNumber("float", f); else w.WriteNumber("float", 0);
                            break;
                        default: w.WriteString("string", (string)kv.Value); break;
                    }
                    w.WriteEndObject();
                }
                w.WriteEndObject();
            }
            var tmp = path + ".tmp";
            File.WriteAllBytes(tmp, ms.ToArray());
            File.Move(tmp, path, true);
        }
    }
}

// Stand-in for Unity's AssetBundle. The game opens Application.persistentDataPath + "/AssetBundles/<name>.unity3d"
// (after File.Exists); here such a file is a small plain-text placeholder that says which assets it holds.
// Every asset is blank (nothing is drawn or played) and carries only what the file says of it.
//
// Placeholder bundle format (UTF-8 JSON; an empty file means {"assets":[{"name":"*"}]}):
//   {
//     "name": "char/abc",                     optional; default = the path under .../AssetBundles/ without extension
//     "assets": [
//       { "name": "Controller", "type": "RuntimeAnimatorController",
//         "default": "Idle",                   optional default state (default "Idle")
//         "clips": [ {"name": "Attack", "length": 0.8}, {"name": "Die", "length": 1.2} ],
//         "states": {                           events per state; a state is either a list of events or an object
//           "Attack": [ {"event": "AttackSound", "time": 0.1}, {"event": "AttackFire", "time": 0.4} ],
//           "Play":   { "clip": "Play", "loop": false, "exit": "", "events": [ {"event": "SetDamage", "time": 0.2, "int": 1} ] }
//         },                                    event argument: "int" | "float" | "string" (or "param"), optional
//                                               "loop": true/false, "exit": state entered at the clip's end ("" = hold)
//         "ints": { "iState": ["Idle","Move","Attack","Damage","Die","Clear","Skill","Stun"] },   optional (this is the default)
//         "triggers": { "trgPlay": "Play" } },   optional: the state a trigger enters (default: the state of that name)
//       { "name": "charicon_atlas", "type": "GameObject", "components": ["UIAtlas"] },   components added by type name
//       { "name": "Attack", "type": "AudioClip", "length": 0.5 },   other keys set same-named public fields/properties
//       { "name": "*", "type": "Sprite" },       "*" = any name asked for exists (the asset takes the asked name)
//       { "name": "*" }                          no "type" (or "*") = any type
//     ]
//   }
// "type" is a class name (short or full; any UnityEngine.Object subclass of any loaded assembly, e.g.
// SkeletonDataAsset, IntroloopAudio); it matches LoadAsset<T> when it is T or derives from T. Names are
// matched case-insensitively; an exact name wins over "*". Each asset is made once per bundle (same
// object on every load) and Unload(true) destroys them. A file that is not JSON is a bundle with no assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        sealed class Entry
        {
            public string name;
            public string type;
            public JsonElement json;
        }

        static readonly Dictionary<string, AssetBundle> s_open = new Dictionary<string, AssetBundle>(StringComparer.Ordinal);
        readonly List<Entry> _entries = new List<Entry>();
        readonly Dictionary<string, Object> _made = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        string _path;

        /// <summary>Null when the file is missing, or when the same file is already open (as Unity does).</summary>
        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);

        /// <summary>
        /// Here crc and offset are ignored. Unity checks the bundle's CRC when crc is nonzero and
        /// starts reading the file at offset, but this stub always reads the whole file from the
        /// start as placeholder text.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            string full = Path.GetFullPath(path);
            lock (s_open)
            {
                if (s_open.ContainsKey(full))
                {
                    Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
            }
            var b = new AssetBundle { _path = full };
            b.name = DefaultName(path);
            string text;
            try { text = File.ReadAllText(path); }
            catch (Exception) { return null; }
            b.Parse(text);
            lock (s_open) s_open[full] = b;
            return b;
        }

        static string DefaultName(string path)
        {
            string p = path.Replace('\\', '/');
            int i = p.LastIndexOf("/AssetBundles/", StringComparison.OrdinalIgnoreCase);
            string rel = i >= 0 ? p.Substring(i + "/AssetBundles/".Length) : Path.GetFileName(p);
            string ext = Path.GetExtension(rel);
            return ext.Length > 0 ? rel.Substring(0, rel.Length - ext.Length) : rel;
        }

        void Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                _entries.Add(new Entry { name = "*", type = "*" });
                return;
            }
            try
            {
                using var doc = JsonDocument.Parse(text, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
                var root = doc.RootElement.Clone();
                if (root.ValueKind != JsonValueKind.Object) return;
                if (root.TryGetProperty("name", out var n) && n.ValueKind == JsonValueKind.String) name = n.GetString();
                if (root.TryGetProperty("assets", out var assets) && assets.ValueKind == JsonValueKind.Array)
                    foreach (var a in assets.EnumerateArray())
                    {
                        if (a.ValueKind != JsonValueKind.Object) continue;
                        _entries.Add(new Entry
                        {
                            name = a.TryGetProperty("name", out var an) && an.ValueKind == JsonValueKind.String ? an.GetString() : "*",
                            type = a.TryGetProperty("type", out var at) && at.ValueKind == JsonValueKind.String ? at.GetString() : "*",
                            json = a,
                        });
                    }
            }
            catch (JsonException)
            {
                Debug.LogWarning("AssetBundle '" + name + "': not a placeholder bundle file; it holds no assets.");
            }
        }

        // ---- loading ------------------------------------------------------------------------------

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        public Object LoadAsset(string name, Type type)
        {
            if (name == null || _path == null) return null;
            var e = Find(name, type, out Type made);
            if (e == null) return null;
            string shortName = ShortName(name);
            string key = made.FullName + "|" + (e.name == "*" ? shortName : e.name);
            if (_made.TryGetValue(key, out var o) && o != null) return o;
            o = Make(e, made, e.name == "*" ? shortName : e.name);
            if (o != null) _made[key] = o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return o;
        }

        /// <summary>
        /// Unity returns the main asset together with all its sub-assets, such as the sprites
        /// inside a texture. This stub returns only the one asset LoadAsset finds, or an empty
        /// array.
        /// </summary>
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object
        {
            var a = LoadAsset<T>(name);
            return a != null ? new[] { a } : new T[0];
        }

        /// <summary>
        /// As in the generic overload, sub-assets are not listed: the result holds at most the
        /// single asset LoadAsset returns.
        /// </summary>
        public Object[] LoadAssetWithSubAssets(string name, Type type)
        {
            var a = LoadAsset(name, type);
            return a != null ? new[] { a } : new Object[0];
        }

        /// <summary>The named assets as Unity lists them: lower-case paths ("assets/&lt;name&gt;").</summary>
        public string[] GetAllAssetNames()
        {
            var list = new List<string>();
            foreach (var e in _entries)
                if (e.name != "*") list.Add("assets/" + e.name.ToLowerInvariant());
            return list.ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var o in _made.Values)
                {
                    if (o is GameObject) DestroyImmediate(o, true);
                    else if (o != null) o._destroyed = true;
                }
            }
            _made.Clear();
            if (_path != null) lock (s_open) s_open.Remove(_path);
            _path = null;
            _destroyed = true;  // as in Unity, the unloaded bundle itself compares equal to null
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            AssetBundle[] all;
            lock (s_open) all = new List<AssetBundle>(s_open.Values).ToArray();
            foreach (var b in all) b.Unload(unloadAllObjects);
        }

        static string ShortName(string name)
        {
            string n = Path.GetFileName(name.Replace('\\', '/'));
            string ext = Path.GetExtension(n);
            return ext.Length > 0 && name.Contains("/") ? n.Substring(0, n.Length - ext.Length) : n;
        }

        Entry Find(string name, Type want, out Type made)
        {
            made = null;
            string shortName = ShortName(name);
            Entry any = null; Type anyType = null;
            foreach (var e in _entries)
            {
                var t = Matches(e.type, want);
                if (t == null) continue;
                if (e.name == "*") { if (any == null) { any = e; anyType = t; } continue; }
                if (string.Equals(e.name, name, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(ShortName(e.name), shortName, StringComparison.OrdinalIgnoreCase))
                {
                    made = t;
                    return e;
                }
            }
            made = anyType;
            return any;
        }

        /// <summary>The type to make for an entry of type <paramref name="typeName"/> asked for as <paramref name="want"/>, or null.</summary>
        static Type Matches(string typeName, Type want)
        {
            if (typeName == null || typeName == "*")
            {
                if (want.IsAbstract || want == typeof(Object)) return null;
                return want;
            }
            var t = ResolveType(typeName);
            if (t == null) return null;
            if (want.IsAssignableFrom(t)) return t;
            if (typeof(Component).IsAssignableFrom(want) && t == typeof(GameObject)) return typeof(GameObject);
            return null;
        }

        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        internal static Type ResolveType(string typeName)
        {
            lock (s_types)
            {
                if (s_types.TryGetValue(typeName, out var t)) return t;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                    foreach (var c in types)
                        if (c != null && (c.FullName == typeName || c.Name == typeName) && typeof(Object).IsAssignableFrom(c))
                        { t = c; break; }
                    if (t != null) break;
                }
                if (t != null) s_types[typeName] = t;
                return t;
            }
        }

        static Object Make(Entry e, Type type, string assetName)
        {
            Object o;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(assetName, true);    // a prefab asset: not live, no messages
                if (type != typeof(GameObject)) go.AddComponent(type);
                if (e.json.ValueKind == JsonValueKind.Object && e.json.TryGetProperty("components", out var comps) && comps.ValueKind == JsonValueKind.Array)
                    foreach (var c in comps.EnumerateArray())
                    {
                        var ct = c.ValueKind == JsonValueKind.String ? ResolveType(c.GetString()) : null;
                        if (ct != null && typeof(Component).IsAssignableFrom(ct) && go.GetComponent(ct) == null) go.AddComponent(ct);
                        else if (ct == null) Debug.LogWarning("AssetBundle: unknown component type " + c);
                    }
                o = go;
            }
            else
            {
                try { o = (Object)Activator.CreateInstance(type, true); }
                catch (Exception ex) { Debug.LogError("AssetBundle: cannot make a " + type.Name + ": " + ex.Message); return null; }
                o.name = assetName;
            }
            if (e.json.ValueKind == JsonValueKind.Object)
            {
                if (o is RuntimeAnimatorController ctl) ReadController(ctl, e.json);
                ApplyFields(o, e.json);
            }
            return o;
        }

        static readonly HashSet<string> s_reserved = new HashSet<string> { "name", "type", "components", "states", "clips", "ints", "triggers", "default" };

        static void ApplyFields(Object o, JsonElement json)
        {
            var type = o.GetType();
            foreach (var p in json.EnumerateObject())
            {
                if (s_reserved.Contains(p.Name)) continue;
                var prop = type.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance);
                var field = type.GetField(p.Name, BindingFlags.Public | BindingFlags.Instance);
                Type target = prop != null && prop.CanWrite ? prop.PropertyType : field?.FieldType;
                if (target == null) continue;
                object v = p.Value.ValueKind switch
                {
                    JsonValueKind.Number when target == typeof(float) => (object)(float)p.Value.GetDouble(),
                    JsonValueKind.Number when target == typeof(int) => p.Value.GetInt32(),
                    JsonValueKind.Number when target == typeof(double) => p.Value.GetDouble(),
                    JsonValueKind.String when target == typeof(string) => p.Value.GetString(),
                    JsonValueKind.True or JsonValueKind.False when target == typeof(bool) => p.Value.GetBoolean(),
                    _ => null,
                };
                if (v == null) continue;
                if (prop != null && prop.CanWrite) prop.SetValue(o, v); else field.SetValue(o, v);
            }
        }

        static void ReadController(RuntimeAnimatorController ctl, JsonElement json)
        {
            if (json.TryGetProperty("default", out var d) && d.ValueKind == JsonValueKind.String) ctl.defaultState = d.GetString();
            if (json.TryGetProperty("clips", out var clips) && clips.ValueKind == JsonValueKind.Array)
                foreach (var c in clips.EnumerateArray())
                    if (c.TryGetProperty("name", out var cn) && cn.ValueKind == JsonValueKind.String)
                        ctl.SetClip(cn.GetString(), c.TryGetProperty("length", out var cl) && cl.ValueKind == JsonValueKind.Number ? (float)cl.GetDouble() : 1f);
            if (json.TryGetProperty("ints", out var ints) && ints.ValueKind == JsonValueKind.Object)
                foreach (var p in ints.EnumerateObject())
                    if (p.Value.ValueKind == JsonValueKind.Array)
                    {
                        var names = new List<string>();
                        foreach (var s in p.Value.EnumerateArray()) names.Add(s.ValueKind == JsonValueKind.String ? s.GetString() : null);
                        ctl.SetIntStates(p.Name, names.ToArray());
                    }
            if (json.TryGetProperty("triggers", out var trig) && trig.ValueKind == JsonValueKind.Object)
                foreach (var p in trig.EnumerateObject())
                    if (p.Value.ValueKind == JsonValueKind.String) ctl.SetTriggerState(p.Name, p.Value.GetString());
            if (json.TryGetProperty("states", out var states) && states.ValueKind == JsonValueKind.Object)
                foreach (var p in states.EnumerateObject())
                {
                    var st = ctl.State(p.Name);
                    JsonElement events = p.Value;
                    if (p.Value.ValueKind == JsonValueKind.Object)
                    {
                        var v = p.Value;
                        if (v.TryGetProperty("clip", out var c) && c.ValueKind == JsonValueKind.String) st.clip = c.GetString();
                        if (v.TryGetProperty("loop", out var l) && (l.ValueKind == JsonValueKind.True || l.ValueKind == JsonValueKind.False)) st.loop = l.GetBoolean();
                        if (v.TryGetProperty("exit", out var x)) st.exit = x.ValueKind == JsonValueKind.String ? x.GetString() : "";
                        if (v.TryGetProperty("length", out var len) && len.ValueKind == JsonValueKind.Number) ctl.SetClip(st.clip ?? st.name, (float)len.GetDouble());
                        if (!v.TryGetProperty("events", out events)) continue;
                    }
                    if (events.ValueKind != JsonValueKind.Array) continue;
                    foreach (var ev in events.EnumerateArray())
                    {
                        if (ev.ValueKind == JsonValueKind.String) { st.events.Add(new AnimatorEventData(ev.GetString(), 0f)); continue; }
                        if (!ev.TryGetProperty("event", out var fn) && !ev.TryGetProperty("function", out fn)) continue;
                        float time = ev.TryGetProperty("time", out var tm) && tm.ValueKind == JsonValueKind.Number ? (float)tm.GetDouble() : 0f;
                        object arg = null;
                        if (ev.TryGetProperty("int", out var ai) && ai.ValueKind == JsonValueKind.Number) arg = ai.GetInt32();
                        else if (ev.TryGetProperty("float", out var af) && af.ValueKind == JsonValueKind.Number) arg = (float)af.GetDouble();
                        else if (ev.TryGetProperty("string", out var ast) && ast.ValueKind == JsonValueKind.String) arg = ast.GetString();
                        else if (ev.TryGetProperty("param", out var ap))
                            arg = ap.ValueKind == JsonValueKind.String ? ap.GetString()
                                : ap.ValueKind == JsonValueKind.Number ? (ap.TryGetInt32(out var pi) ? pi : (object)(float)ap.GetDouble()) : null;
                        st.events.Add(new AnimatorEventData(fn.GetString(), time, arg));
                    }
                }
        }
    }
}

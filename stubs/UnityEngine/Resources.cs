// Stand-in for Unity's Resources and TextAsset: Load reads files from the folder named by the
// setting GAME_RESOURCES_PATH (default: the "Resources" folder beside the program). "Xml/CharData"
// matches Xml/CharData with any extension or none; only TextAssets can be loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_Bytes;
        string m_Text;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; }

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_Bytes = bytes;
        }

        /// <summary>UTF-8 text, without a byte order mark.</summary>
        public string text
        {
            get
            {
                if (m_Text == null)
                {
                    var b = m_Bytes ?? Array.Empty<byte>();
                    int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                    m_Text = Encoding.UTF8.GetString(b, skip, b.Length - skip);
                }
                return m_Text;
            }
        }

        public byte[] bytes => m_Bytes ??= Encoding.UTF8.GetBytes(m_Text ?? "");

        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly Dictionary<string, TextAsset> s_cache = new Dictionary<string, TextAsset>();
        static readonly object s_lock = new object();

        /// <summary>GAME_RESOURCES_PATH, or AppContext.BaseDirectory/Resources.</summary>
        public static string RootPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
                return string.IsNullOrEmpty(p) ? Path.Combine(AppContext.BaseDirectory, "Resources") : p;
            }
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        /// <summary>The TextAsset for the file, or null if there is none (or another type is asked for).</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            // A type that a TextAsset cannot be assigned to gives null here, unlike Unity, which
            // also loads sprites, prefabs and other assets.
            if (path == null || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            var file = FindFile(RootPath, path);
            if (file == null) return null;
            lock (s_lock)
            {
                if (s_cache.TryGetValue(file, out var cached) && cached) return cached;
                var asset = new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
                s_cache[file] = asset;
                return asset;
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Finishes at once and frees nothing, not even the cache, whereas Unity unloads assets
            // nothing refers to.
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        internal static void Forget()
        {
            lock (s_lock) s_cache.Clear();
        }

        /// <summary>root/dir/name (exact, then any extension), ignoring case if nothing matches exactly.</summary>
        static string FindFile(string root, string path)
        {
            var parts = path.Replace('\\', '/').Trim('/').Split('/');
            if (parts.Length == 0 || parts[parts.Length - 1].Length == 0) return null;
            string dir = root;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!Directory.Exists(dir)) return null;
                var exact = Path.Combine(dir, parts[i]);
                if (Directory.Exists(exact)) { dir = exact; continue; }
                string found = null;
                foreach (var d in Directory.GetDirectories(dir))
                    if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) { found = d; break; }
                if (found == null) return null;
                dir = found;
            }
            if (!Directory.Exists(dir)) return null;
            var name = parts[parts.Length - 1];
            var files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var ignoreCase in new[] { false, true })
            {
                var cmp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                foreach (var f in files)
                {
                    var fn = Path.GetFileName(f);
                    if (fn.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                    if (string.Equals(fn, name, cmp) || string.Equals(Path.GetFileNameWithoutExtension(fn), name, cmp))
                        return f;
                }
            }
            return null;
        }
    }
}

// What changed on screen between two looks: each visible UILabel whose text changed, each scene
// object shown or hidden, and the labels of a popup or toast that opened, as "Owner/field: text".
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Host
{
    public sealed class ScreenWatch
    {
        readonly SceneBuilder scene;
        Dictionary<UILabel, string> texts = new Dictionary<UILabel, string>();
        Dictionary<GameObject, bool> shown = new Dictionary<GameObject, bool>();

        public ScreenWatch(SceneBuilder scene) { this.scene = scene; Snapshot(); }

        /// <summary>Remembers the current screen.</summary>
        public void Snapshot()
        {
            texts = new Dictionary<UILabel, string>();
            foreach (var l in Labels()) texts[l] = l.text;
            shown = scene.Bound.Keys.Where(g => g).ToDictionary(g => g, g => g.activeSelf);
        }

        static IEnumerable<UILabel> Labels() =>
            EngineLoop.AllGameObjects.SelectMany(g => g.GetComponents<UILabel>());

        /// <summary>The changes since the last look (one line each), then remembers the screen.</summary>
        public List<string> Diff()
        {
            var lines = new List<string>();
            var opened = new List<GameObject>();
            foreach (var kv in shown)
            {
                var go = kv.Key;
                if (!go || go.activeSelf == kv.Value) continue;
                lines.Add(Name(go) + ": " + (go.activeSelf ? "shown" : "hidden"));
                if (go.activeSelf && IsPopup(go)) opened.Add(go);
            }
            foreach (var l in Labels())
            {
                if (!l.gameObject.activeInHierarchy) continue;
                texts.TryGetValue(l, out var before);
                bool inOpened = opened.Any(p => l.transform.IsChildOf(p.transform));
                if (before != l.text || (inOpened && !string.IsNullOrEmpty(l.text)))
                    lines.Add(Name(l.gameObject) + ": " + OneLine(l.text));
            }
            Snapshot();
            return lines;
        }

        static bool IsPopup(GameObject go) =>
            go.name.Contains("Popup") || go.name.Contains("Toast") || go.name.Contains("popup")
            || go.GetComponents<MonoBehaviour>().Any(m => m.GetType().Name.Contains("Popup") || m.GetType().Name == "IVPp1Button");

        /// <summary>"Owner/field" for a scene object, else its path in the hierarchy.</summary>
        public string Name(GameObject go)
        {
            if (scene.Bound.TryGetValue(go, out var n)) return n;
            var sb = new StringBuilder(go.name);
            for (var t = go.transform.parent; t != null; t = t.parent)
            {
                if (scene.Bound.TryGetValue(t.gameObject, out var pn)) return pn + "/" + sb;
                sb.Insert(0, t.gameObject.name + "/");
            }
            return sb.ToString();
        }

        static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace("\n", "\\n");
    }
}

// What changed on screen between two looks: each visible UILabel whose text changed, each scene
// object shown or hidden (or first seen shown), and the labels of a popup or toast that opened, as "Owner/field: text".
using System.Collections.Generic;
using System.Linq;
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
        public void Snapshot(List<GameObject> objects = null)
        {
            texts = new Dictionary<UILabel, string>();
            foreach (var l in Labels()) texts[l] = l.text;
            shown = (objects ?? Objects().ToList()).ToDictionary(g => g, g => g.activeSelf);
        }

        IEnumerable<GameObject> Objects() => scene.Bound.Keys.Concat(RowObjects()).Where(g => g).Distinct();

        /// <summary>The objects that list rows (the game's components in a UITable, UIGrid or UIReuseGrid) hold in
        /// their serialized fields, as the managers' fields hold theirs.</summary>
        static IEnumerable<GameObject> RowObjects() =>
            EngineLoop.AllGameObjects.Where(g => g.transform.parent is Transform t && (t.GetComponent<UITable>() || t.GetComponent<UIGrid>() || t.GetComponent<UIReuseGrid>()))
                .SelectMany(g => g.GetComponents<MonoBehaviour>()).Where(m => m.GetType().Assembly == typeof(DataMgr).Assembly)
                .SelectMany(m => SceneBuilder.SerializedFields(m.GetType()).SelectMany(f => Held(f.GetValue(m))).Where(g => g && g != m.gameObject && g.transform.IsChildOf(m.transform)));

        static IEnumerable<GameObject> Held(object v) =>
            v is GameObject g ? new[] { g } : v is Component c && c ? new[] { c.gameObject } : v is System.Array a ? a.Cast<object>().SelectMany(Held) : Enumerable.Empty<GameObject>();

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
                lines.Add(scene.Name(go) + ": " + (go.activeSelf ? "shown" : "hidden"));
                if (go.activeSelf && IsPopup(go)) opened.Add(go);
            }
            var now = Objects().ToList();
            foreach (var go in now.Where(g => !shown.ContainsKey(g) && g.activeInHierarchy && !g.GetComponent<UILabel>()))
                lines.Add(scene.Name(go) + ": shown"); // a label first seen prints its text below
            foreach (var l in Labels())
            {
                if (!l.gameObject.activeInHierarchy) continue;
                texts.TryGetValue(l, out var before);
                bool inOpened = opened.Any(p => l.transform.IsChildOf(p.transform));
                if (before != l.text || (inOpened && !string.IsNullOrEmpty(l.text)))
                    lines.Add(scene.Name(l.gameObject) + ": " + OneLine(l.text));
            }
            Snapshot(now);
            return lines;
        }

        static bool IsPopup(GameObject go) =>
            go.name.Contains("Popup") || go.name.Contains("Toast") || go.name.Contains("popup")
            || go.GetComponents<MonoBehaviour>().Any(m => m.GetType().Name.Contains("Popup") || m.GetType().Name == "IVPp1Button");

        static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace("\n", "\\n");
    }
}

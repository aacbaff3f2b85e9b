// Stand-in for Unity's rendering types: Camera, Renderer (SpriteRenderer, MeshRenderer), MeshFilter, Mesh,
// Material, Sprite, Light, GUIText. Nothing is drawn: each keeps what is written
// and reads it back. Camera's viewport/world conversions are the identity.
namespace UnityEngine
{
    public class Material : Object
    {
        public Material() { }
        public Material(Material source) { if (source != null) { color = source.color; } }
        public Color color { get; set; } = Color.white;
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        Material _material, _shared;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        /// <summary>This renderer's own material (a copy of the shared one, made on first use).</summary>
        public Material material
        {
            get => _material ??= new Material(sharedMaterial) { name = (sharedMaterial?.name ?? "Default") + " (Instance)" };
            set => _material = value;
        }

        public Material sharedMaterial
        {
            get => _shared ??= new Material { name = "Default" };
            set => _shared = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    /// <summary>The legacy on-screen text (only SimpleSQL's demo script writes it).</summary>
    public class GUIText : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class Camera : Behaviour
    {
        /// <summary>The enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in FindObjectsOfType<Camera>())
                {
                    if (!c.enabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    first ??= c;
                }
                return first;
            }
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToViewportPoint(Vector3 position) => position;
    }
}

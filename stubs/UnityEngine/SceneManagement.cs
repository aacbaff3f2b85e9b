// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene) and the UnityEngine.UI namespace. The game
// only imports them; there is one scene (built by the host), so LoadScene only records the name asked for.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => true;
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        static Scene s_active = new Scene { name = "Game", buildIndex = 0 };
        /// <summary>The last scene LoadScene was asked for (nothing is loaded).</summary>
        public static string lastRequestedScene { get; private set; }
        public static int sceneCount => 1;
        public static Scene GetActiveScene() => s_active;
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => lastRequestedScene = sceneName;
        public static void LoadScene(int sceneBuildIndex) => lastRequestedScene = sceneBuildIndex.ToString();
    }
}

namespace UnityEngine.UI
{
    // Nothing of Unity's UI is used; this keeps the namespace the game imports.
    internal static class NamespaceAnchor { }
}

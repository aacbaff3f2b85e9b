// Stand-in for the UnityEngine.SceneManagement and UnityEngine.UI namespaces. The game only imports them;
// there is one scene (built by the host), and nothing of SceneManager is called.
namespace UnityEngine.SceneManagement
{
    // Nothing of scene management is used; this keeps the namespace the game imports.
    internal static class NamespaceAnchor { }
}

namespace UnityEngine.UI
{
    // Nothing of Unity's UI is used; this keeps the namespace the game imports.
    internal static class NamespaceAnchor { }
}

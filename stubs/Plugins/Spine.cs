// Stands in for spine-unity (namespace Spine.Unity): SkeletonDataAsset and the SkeletonRenderer /
// SkeletonAnimator components. Nothing is drawn or animated; the components only keep their data asset.
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>A skeleton's data (loaded from asset bundles as "&lt;name&gt;_SkeletonData"); only its name matters.</summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        public SkeletonDataAsset() { }

        /// <summary>Drops the loaded skeleton data; nothing is loaded here.</summary>
        public void Clear() { }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }

        /// <summary>Rebuilds the skeleton from skeletonDataAsset; nothing to build here.</summary>
        public virtual void Initialize(bool overwrite) { }
    }

    /// <summary>Spine skeleton driven by a Unity Animator on the same object.</summary>
    public class SkeletonAnimator : SkeletonRenderer
    {
    }
}

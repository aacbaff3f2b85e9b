// Stand-in for Unity's ScriptableObject: a data asset (plug-in assets such as Spine's SkeletonDataAsset
// derive from it); CreateInstance makes a blank one.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
        public static ScriptableObject CreateInstance(string className) => CreateInstance(AssetBundle.ResolveType(className));
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}

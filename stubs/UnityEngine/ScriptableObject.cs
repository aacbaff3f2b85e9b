// Stand-in for Unity's ScriptableObject: a data asset (plug-in assets such as Spine's SkeletonDataAsset
// derive from it).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}

// Stands in for CielaSpike Thread Ninja (coroutines that hop between a worker thread and Unity's thread).
// Here StartCoroutineAsync runs the routine on the player loop like StartCoroutine, and the
// Ninja.JumpBack / Ninja.JumpToUnity markers yield null (one frame), so everything stays on the main thread.
using System.Collections;
using UnityEngine;

namespace CielaSpike
{
    public static class Ninja
    {
        /// <summary>Marker: "continue on a worker thread". Here: wait one frame.</summary>
        public static readonly object JumpBack = null;
        /// <summary>Marker: "continue on Unity's thread". Here: wait one frame.</summary>
        public static readonly object JumpToUnity = null;
    }

    public static class ThreadNinjaMonoBehaviourExtensions
    {
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine)
        {
            return behaviour.StartCoroutine(routine);
        }
    }
}

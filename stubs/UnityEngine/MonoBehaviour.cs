// Stand-in for Unity's MonoBehaviour: coroutines (run by Coroutines.cs) and Invoke-by-name
// (run by EngineLoop, Loop.cs) on top of Behaviour.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // ---- coroutines ---------------------------------------------------------------------------

        /// <summary>Runs the routine at once up to its first yield; null (with an error logged) if the
        /// GameObject is inactive, as in Unity.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (_destroyed || _gameObject == null || !_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineScheduler.Start(this, routine, false);
        }

        public void StopAllCoroutines() => CoroutineScheduler.StopAll(this);

        // ---- Invoke -------------------------------------------------------------------------------

        /// <summary>Calls the parameterless method (any visibility, most-derived override) after
        /// <paramref name="time"/> seconds of game time.</summary>
        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName ?? "");
    }
}

// Stands in for BezierSolution's BezierWalkerWithTime (moves an object along a spline over travelTime seconds).
// No movement: it keeps travelTime and NormalizedT.
using UnityEngine;

namespace BezierSolution
{
    public class BezierWalkerWithTime : MonoBehaviour
    {
        /// <summary>Seconds for one trip along the spline (an inspector value in the scene).</summary>
        public float travelTime = 5f;
        /// <summary>Position along the spline, 0..1.</summary>
        public float NormalizedT { get; set; }
    }
}

// Stand-in for Unity's colliders and CharacterController. No physics: a collider's bounds are centred
// on its transform's position (plus its center offset) with the size it keeps, so a Bounds.Contains test
// follows the object; CharacterController.Move adds the motion to transform.position.
using System;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, CollidedSides = 1, Above = 2, CollidedAbove = 2, Below = 4, CollidedBelow = 4 }

    public class Collider : Component
    {
        /// <summary>Offset of the bounds' centre from the transform's position.</summary>
        public Vector3 center { get; set; } = Vector3.zero;

        /// <summary>Size of the bounds (world units; stand-in's own knob, the scene sets it).</summary>
        public Vector3 size { get; set; } = Vector3.one;

        public Bounds bounds
            => new Bounds((transform != null ? transform.position : Vector3.zero) + center, size);
    }

    public class BoxCollider : Collider { }

    public class CharacterController : Collider
    {
        /// <summary>Moves the transform by <paramref name="motion"/>; nothing collides here.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (transform == null) return CollisionFlags.None;
            transform.position = transform.position + motion;
            return CollisionFlags.None;
        }
    }
}

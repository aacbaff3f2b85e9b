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
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>Offset of the bounds' centre from the transform's position.</summary>
        public Vector3 center { get; set; } = Vector3.zero;

        /// <summary>Size of the bounds (world units; stand-in's own knob, the scene sets it).</summary>
        public Vector3 size { get; set; } = Vector3.one;

        public Bounds bounds
            => new Bounds((transform != null ? transform.position : Vector3.zero) + center, size);
    }

    public class BoxCollider : Collider { }

    public class SphereCollider : Collider
    {
        public float radius { get => size.x / 2f; set => size = new Vector3(value * 2f, value * 2f, value * 2f); }
    }

    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
    }

    public class CharacterController : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public bool detectCollisions { get; set; } = true;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags => CollisionFlags.None;

        /// <summary>Moves the transform by <paramref name="motion"/>; nothing collides here.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (transform == null) return CollisionFlags.None;
            transform.position = transform.position + motion;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? motion * (1f / dt) : Vector3.zero;
            return CollisionFlags.None;
        }

        public bool SimpleMove(Vector3 speed)
        {
            Move(speed * Time.deltaTime);
            return true;
        }
    }
}

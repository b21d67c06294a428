// Stand-in for Unity's 2D physics: bodies, colliders and joints hold their settings; nothing is simulated. Written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float mass = 1;
        public bool isKinematic;
        public bool simulated = true;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic || !simulated || mass <= 0) return;
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1 : Time.fixedDeltaTime);
        }
        /// <summary>
        /// The position is ignored, so no torque or angular velocity results, unlike Unity, where a
        /// force off the centre of mass also turns the body.
        /// </summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) => AddForce(force, mode);
    }

    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }
    public class CircleCollider2D : Collider2D { public float radius = 0.5f; }

    public struct JointMotor2D { public float motorSpeed, maxMotorTorque; }
    public struct JointSuspension2D { public float dampingRatio, frequency, angle; }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public bool enableCollision;
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor, connectedAnchor;
    }

    public class WheelJoint2D : AnchoredJoint2D
    {
        public JointMotor2D motor = new JointMotor2D { maxMotorTorque = 10000 };
        public bool useMotor;
        public JointSuspension2D suspension = new JointSuspension2D { dampingRatio = 0.7f, frequency = 2, angle = 90 };
    }

    public class DistanceJoint2D : AnchoredJoint2D
    {
        public float distance = 1;
        public bool autoConfigureDistance = true, maxDistanceOnly;
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
    }

    public class Collision2D
    {
        public Collider2D collider, otherCollider;
        public ContactPoint2D[] contacts;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        internal Vector2? screen;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; screen = null; }
    }

    public static class LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5, ["Environment"] = 8, ["Destroyed Details"] = 9 };
        public static int NameToLayer(string name) => layers.TryGetValue(name, out int l) ? l : -1;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Always returns a hit with no collider, whatever the arguments, unlike Unity, which casts
        /// against the scene's colliders.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5) => default;
        /// <summary>
        /// Always empty, unlike Unity, which returns every collider the circle sweeps through.
        /// </summary>
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction) => Array.Empty<RaycastHit2D>();

        /// <summary>Hits for the colliders the host put under this frame's touch at the ray's screen point.</summary>
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray)
        {
            var list = new List<RaycastHit2D>();
            foreach (var c in Input.Under(ray.screen))
                if (c) list.Add(new RaycastHit2D { collider = c });
            return list.ToArray();
        }
    }
}

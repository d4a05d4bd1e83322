// Stand-in for the engine's physics value types (UnityEngine): ForceMode, constraints, interpolation, RaycastHit, Collision, ContactPoint.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
    }

    public enum RigidbodyInterpolation { None = 0, Interpolate = 1 }

    public struct RaycastHit
    {
        internal Collider hitCollider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => hitCollider;
        public Rigidbody rigidbody => hitCollider != null ? hitCollider.attachedRigidbody : null;
        // The body's transform when the collider belongs to a Rigidbody, else the collider's own.
        public Transform transform
        {
            get
            {
                if (hitCollider == null) return null;
                Rigidbody body = hitCollider.attachedRigidbody;
                return body != null ? body.transform : hitCollider.transform;
            }
        }
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point, Vector3 normal) { this.point = point; this.normal = normal; }
        public Vector3 point { get; }
        // Points from the other collider towards the one that receives the message.
        public Vector3 normal { get; }
    }

    // What the receiving side learns about the other side of a contact.
    public class Collision
    {
        readonly Collider other;

        internal Collision(Collider other, Vector3 relativeVelocity, ContactPoint[] contacts)
        {
            this.other = other;
            this.relativeVelocity = relativeVelocity;
            this.contacts = contacts;
        }

        public Vector3 relativeVelocity { get; }
        public ContactPoint[] contacts { get; }
        public Rigidbody rigidbody => other.attachedRigidbody;
        public Transform transform => rigidbody != null ? rigidbody.transform : other.transform;
    }
}

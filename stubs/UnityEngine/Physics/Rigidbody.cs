// Stand-in for the engine's Rigidbody and FixedJoint (UnityEngine): motion state that Physics.Simulate integrates each fixed step.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;

        /// <summary>
        /// A fixed cap here, whereas Unity exposes the limit as the settable maxAngularVelocity.
        /// </summary>
        const float MaxAngularVelocity = 7f;

        // Gathered by AddForce/AddTorque and applied at the next step: rates (per second) and instant changes.
        Vector3 acceleration, velocityChange, angularAcceleration, angularVelocityChange;

        /// <summary>
        /// Reads and writes the transform at once, whereas Unity moves the transform to a newly set
        /// Rigidbody.position only after the next physics step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }

        float Mass => Math.Max(mass, 1e-7f);

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: acceleration += force / Mass; break;
                case ForceMode.Acceleration: acceleration += force; break;
                case ForceMode.Impulse: velocityChange += force / Mass; break;
                case ForceMode.VelocityChange: velocityChange += force; break;
            }
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: angularAcceleration += DivideByInertia(torque); break;
                case ForceMode.Acceleration: angularAcceleration += torque; break;
                case ForceMode.Impulse: angularVelocityChange += DivideByInertia(torque); break;
                case ForceMode.VelocityChange: angularVelocityChange += torque; break;
            }
        }

        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);

        // Pushes away from the explosion, fading linearly to nothing at the radius (a radius of 0 gives the full force anywhere).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 away = position - explosionPosition;
            float distance = away.magnitude;
            if (explosionRadius > 0f && distance >= explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 dir = distance > 1e-6f ? away / distance : Vector3.up;
            // Unity's AddExplosionForce also takes an upwards modifier and a force mode; this push
            // is always ForceMode.Force, pointing away from the explosion's centre.
            AddForce(dir * (explosionForce * scale), ForceMode.Force);
        }

        // Inertia of a solid box of this mass filling the bounds of the body's colliders (1,1,1 without colliders).
        Vector3 DivideByInertia(Vector3 torque)
        {
            Bounds b = default;
            bool any = false;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c.attachedRigidbody != this || !c.GetShape(out Shape s)) continue;
                if (!any) b = s.Bounds; else b.Encapsulate(s.Bounds);
                any = true;
            }
            Vector3 inertia = Vector3.one;
            if (any)
            {
                Vector3 z = b.size;
                float k = Mass / 12f;
                // Unity computes the inertia tensor and its rotation from the colliders' shapes;
                // here it is a box around their bounds, on the body's axes.
                inertia = new Vector3(k * (z.y * z.y + z.z * z.z), k * (z.x * z.x + z.z * z.z), k * (z.x * z.x + z.y * z.y));
            }
            return new Vector3(torque.x / Math.Max(inertia.x, 1e-4f), torque.y / Math.Max(inertia.y, 1e-4f), torque.z / Math.Max(inertia.z, 1e-4f));
        }

        // Gathered forces, gravity and drag change the velocities; constraints zero the frozen axes.
        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                velocity += acceleration * dt + velocityChange;
                if (useGravity) velocity += Physics.gravity * dt;
                velocity *= 1f / (1f + drag * dt);
                angularVelocity += angularAcceleration * dt + angularVelocityChange;
                angularVelocity *= 1f / (1f + angularDrag * dt);
                if (angularVelocity.magnitude > MaxAngularVelocity) angularVelocity = angularVelocity.normalized * MaxAngularVelocity;
                velocity = Freeze(velocity, RigidbodyConstraints.FreezePositionX);
                angularVelocity = Freeze(angularVelocity, RigidbodyConstraints.FreezeRotationX);
            }
            acceleration = velocityChange = angularAcceleration = angularVelocityChange = Vector3.zero;
        }

        Vector3 Freeze(Vector3 v, RigidbodyConstraints xFlag)
        {
            int x = (int)xFlag;
            int c = (int)constraints;
            return new Vector3((c & x) != 0 ? 0f : v.x, (c & (x << 1)) != 0 ? 0f : v.y, (c & (x << 2)) != 0 ? 0f : v.z);
        }

        internal void Move(float dt)
        {
            if (isKinematic) return;
            Transform t = transform;
            t.position += velocity * dt;
            float speed = angularVelocity.magnitude;
            if (speed > 1e-7f)
                t.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity / speed) * t.rotation;
        }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        Rigidbody heldBody;
        Vector3 heldPosition;
        Quaternion heldRotation;

        // Shares the motion of the two bodies before they move: by mass when both are free, else the held one
        // takes the motion of the kinematic one.
        internal void ShareMotion()
        {
            Rigidbody a = GetComponent<Rigidbody>(), b = connectedBody;
            if (a == null || b == null) return;
            if (!ReferenceEquals(heldBody, b))
            {
                heldBody = b;
                Quaternion inv = Quaternion.Inverse(a.transform.rotation);
                heldPosition = inv * (b.transform.position - a.transform.position);
                heldRotation = inv * b.transform.rotation;
            }
            if (a.isKinematic || b.isKinematic) return;
            float ma = Math.Max(a.mass, 1e-7f), mb = Math.Max(b.mass, 1e-7f);
            a.velocity = b.velocity = (a.velocity * ma + b.velocity * mb) / (ma + mb);
            a.angularVelocity = b.angularVelocity = (a.angularVelocity * ma + b.angularVelocity * mb) / (ma + mb);
        }

        // After moving, the connected body is put back at the pose it had when joined (or this body at its pose
        // against a kinematic connected body).
        internal void Hold()
        {
            Rigidbody a = GetComponent<Rigidbody>(), b = connectedBody;
            if (a == null || b == null || !ReferenceEquals(heldBody, b)) return;
            Transform ta = a.transform, tb = b.transform;
            if (b.isKinematic && !a.isKinematic)
            {
                ta.rotation = tb.rotation * Quaternion.Inverse(heldRotation);
                ta.position = tb.position - ta.rotation * heldPosition;
            }
            else if (!b.isKinematic)
            {
                tb.position = ta.position + ta.rotation * heldPosition;
                tb.rotation = ta.rotation * heldRotation;
            }
        }
    }

    /// <summary>
    /// Unity solves a FixedJoint as a physics constraint that can break under breakForce or
    /// breakTorque; this one averages the two bodies' momentum and snaps the held pose back.
    /// </summary>
    public class FixedJoint : Joint
    {
    }
}

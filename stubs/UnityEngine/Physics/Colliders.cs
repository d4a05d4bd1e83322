// Stand-in for the engine's colliders (UnityEngine): Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider, CharacterController as plain shapes.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // The world-space shape; false when the collider has nothing to test (a mesh collider without vertices).
        internal virtual bool GetShape(out Shape shape) { shape = default; return false; }

        internal bool Takes(int layerMask) =>
            enabled && gameObject != null && gameObject.activeInHierarchy && (layerMask & (1 << gameObject.layer)) != 0;

        internal static Vector3 ScaledAbs(Vector3 v, Vector3 scale) =>
            new Vector3(Math.Abs(v.x * scale.x), Math.Abs(v.y * scale.y), Math.Abs(v.z * scale.z));

        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));

        // A capsule along one local axis, tested as the box that holds it.
        internal static Shape Capsule(Transform t, Vector3 center, float radius, float height, int direction)
        {
            // Unity tests the rounded capsule itself. So near the capsule's ends and edges, this
            // box reports overlaps and hits that Unity would miss.
            Vector3 half = new Vector3(radius, radius, radius);
            half[direction] = Math.Max(height * 0.5f, radius);
            return Shape.Box(t.TransformPoint(center), t.rotation, ScaledAbs(half, t.lossyScale));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool GetShape(out Shape shape)
        {
            Transform t = transform;
            shape = Shape.Box(t.TransformPoint(center), t.rotation, ScaledAbs(size * 0.5f, t.lossyScale));
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool GetShape(out Shape shape)
        {
            Transform t = transform;
            shape = Shape.Sphere(t.TransformPoint(center), Math.Abs(radius) * MaxAbs(t.lossyScale));
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override bool GetShape(out Shape shape)
        {
            shape = Capsule(transform, center, radius, height, direction);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        /// <summary>
        /// This stub never reads this flag: a mesh collider is always tested as its vertex box.
        /// Unity tests the mesh's triangles instead, or their convex hull when this flag is set.
        /// </summary>
        public bool convex;
        Mesh mesh;

        // Added beside a MeshFilter, the collider takes the filter's mesh, as the engine does.
        public MeshCollider()
        {
            MeshFilter filter = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
            if (filter != null) mesh = filter.sharedMesh;
        }

        public Mesh sharedMesh { get => mesh; set => mesh = value; }

        // Tested as the box of the mesh's vertices, turned and scaled with the transform.
        internal override bool GetShape(out Shape shape)
        {
            shape = default;
            if (mesh == null || mesh.vertexCount == 0) return false;
            Transform t = transform;
            Bounds b = mesh.bounds;
            shape = Shape.Box(t.TransformPoint(b.center), t.rotation, ScaledAbs(b.extents, t.lossyScale));
            return true;
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        // Moves by the motion as given; only a downward step into a solid collider (a floor) is held back,
        // so the controller stands on it. Nothing else blocks it.
        public void Move(Vector3 motion)
        {
            // Unity's Move returns CollisionFlags, honours slope and step limits and slides along
            // whatever blocks it in any direction. This stub returns nothing. When the moved shape
            // overlaps any solid collider, it undoes only the downward part, so touching a wall
            // while falling also stops the fall.
            if (!enabled || !gameObject.activeInHierarchy) return;
            transform.position += motion;
            if (motion.y < 0 && GetShape(out Shape self) && OnSolid(self)) transform.position -= new Vector3(0, motion.y, 0);
        }

        bool OnSolid(Shape self)
        {
            foreach (Object o in FindObjectsOfType(typeof(Collider)))
            {
                Collider c = (Collider)o;
                // Every layer is accepted through ~0, so layer collision settings that Unity would
                // apply to the controller play no part here.
                if (!c.isTrigger && !c.transform.IsChildOf(transform) && c.Takes(~0) && c.GetShape(out Shape s) && s.OverlapsBox(self.center, self.rotation, self.half)) return true;
            }
            return false;
        }

        internal override bool GetShape(out Shape shape)
        {
            shape = Capsule(transform, center, radius, height, 1);
            return true;
        }
    }

    // A world-space box (centre, rotation, half extents) or sphere (centre, radius).
    internal struct Shape
    {
        public bool isSphere;
        public Vector3 center;
        public Quaternion rotation;
        public Vector3 half;
        public float radius;

        public static Shape Box(Vector3 center, Quaternion rotation, Vector3 half) =>
            new Shape { center = center, rotation = rotation, half = half };

        public static Shape Sphere(Vector3 center, float radius) =>
            new Shape { isSphere = true, center = center, rotation = Quaternion.identity, radius = radius };

        Vector3 ToLocal(Vector3 p) => Quaternion.Inverse(rotation) * (p - center);

        public Bounds Bounds
        {
            get
            {
                if (isSphere) return new Bounds(center, Vector3.one * (radius * 2f));
                Vector3 ax = rotation * new Vector3(half.x, 0f, 0f);
                Vector3 ay = rotation * new Vector3(0f, half.y, 0f);
                Vector3 az = rotation * new Vector3(0f, 0f, half.z);
                Vector3 ext = new Vector3(
                    Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                    Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                    Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(center, ext * 2f);
            }
        }

        public Vector3 ClosestPoint(Vector3 p)
        {
            if (isSphere)
            {
                Vector3 d = p - center;
                return d.sqrMagnitude <= radius * radius ? p : center + d.normalized * radius;
            }
            Vector3 l = ToLocal(p);
            l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
            return center + rotation * l;
        }

        public bool OverlapsSphere(Vector3 c, float r) => (ClosestPoint(c) - c).sqrMagnitude <= r * r;

        public bool Overlaps(Shape other) =>
            other.isSphere ? OverlapsSphere(other.center, other.radius) : OverlapsBox(other.center, other.rotation, other.half);

        // Separating-axis test of two boxes (a sphere against a box uses its closest point).
        public bool OverlapsBox(Vector3 c, Quaternion r, Vector3 h)
        {
            if (isSphere) return Box(c, r, h).OverlapsSphere(center, radius);
            Vector3[] a = { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
            Vector3[] b = { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
            Vector3 between = c - center;
            for (int i = 0; i < 15; i++)
            {
                Vector3 axis = i < 3 ? a[i] : i < 6 ? b[i - 3] : Vector3.Cross(a[(i - 6) / 3], b[(i - 6) % 3]);
                if (axis.sqrMagnitude < 1e-6f) continue;
                float ra = 0f, rb = 0f;
                for (int k = 0; k < 3; k++)
                {
                    ra += Math.Abs(Vector3.Dot(a[k], axis)) * half[k];
                    rb += Math.Abs(Vector3.Dot(b[k], axis)) * h[k];
                }
                if (Math.Abs(Vector3.Dot(between, axis)) > ra + rb) return false;
            }
            return true;
        }

        // Distance along the (unit) direction to where the ray, or a sphere of radius grow swept along it,
        // first touches the shape. A ray that starts inside or on it (or touching, for a swept sphere) finds nothing.
        public bool Cast(Vector3 origin, Vector3 dir, float grow, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (isSphere)
            {
                float rr = radius + grow;
                Vector3 m = origin - center;
                float b = Vector3.Dot(m, dir), c = Vector3.Dot(m, m) - rr * rr;
                if (c <= 0f || b > 0f) return false;
                float disc = b * b - c;
                if (disc < 0f) return false;
                distance = -b - (float)Math.Sqrt(disc);
                normal = (origin + dir * distance - center).normalized;
                return true;
            }
            Vector3 o = ToLocal(origin);
            Vector3 d = Quaternion.Inverse(rotation) * dir;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int entryAxis = -1;
            for (int i = 0; i < 3; i++)
            {
                float h = half[i] + grow;
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (Math.Abs(o[i]) > h) return false;
                    continue;
                }
                float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tMin) { tMin = t1; entryAxis = i; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (entryAxis < 0 || tMin <= 0f) return false;
            Vector3 n = Vector3.zero;
            n[entryAxis] = d[entryAxis] > 0f ? -1f : 1f;
            normal = rotation * n;
            distance = tMin;
            return true;
        }
    }
}

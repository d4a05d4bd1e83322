// Stand-in for the engine's Physics (UnityEngine): plain geometric queries against collider shapes, and the fixed step
// that moves rigidbodies and sends trigger and collision messages (no collision response).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        const int AllLayers = -1;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// These overloads take no QueryTriggerInteraction argument, so trigger colliders are
        /// always hit; Unity's overloads let the caller choose whether triggers count.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Cast(origin, direction, 0f, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits.OrderBy(h => h.distance).First() : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, 0f, maxDistance, layerMask).ToArray();

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, Math.Max(radius, 0f), maxDistance, layerMask).ToArray();

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            Shapes(layerMask).Where(p => p.shape.OverlapsSphere(position, radius)).Select(p => p.collider).ToArray();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) =>
            Shapes(layerMask).Any(p => p.shape.OverlapsSphere(position, radius));

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers) =>
            Shapes(layerMask).Where(p => p.shape.OverlapsBox(center, orientation, halfExtents)).Select(p => p.collider).ToArray();

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers) =>
            Shapes(layerMask).Any(p => p.shape.OverlapsBox(center, orientation, halfExtents));

        // Enabled colliders with a shape, on active objects in the mask's layers (triggers included, as the engine's default).
        static IEnumerable<(Collider collider, Shape shape)> Shapes(int layerMask)
        {
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
            {
                Collider c = (Collider)o;
                if (c.Takes(layerMask) && c.GetShape(out Shape s)) yield return (c, s);
            }
        }

        // Every collider the ray (radius 0) or swept sphere meets within maxDistance, unsorted. A swept sphere that
        // already overlaps a collider at its start reports it at distance 0 with point zero, as the engine does.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            float length = direction.magnitude;
            if (length < 1e-9f || maxDistance < 0f) return hits;
            Vector3 dir = direction / length;
            foreach (var (c, s) in Shapes(layerMask))
            {
                if (radius > 0f && s.OverlapsSphere(origin, radius))
                {
                    hits.Add(new RaycastHit { hitCollider = c, point = Vector3.zero, normal = -dir, distance = 0f });
                    continue;
                }
                if (!s.Cast(origin, dir, radius, out float distance, out Vector3 normal) || distance > maxDistance) continue;
                Vector3 at = origin + dir * distance;
                hits.Add(new RaycastHit { hitCollider = c, point = radius > 0f ? s.ClosestPoint(at) : at, normal = normal, distance = distance });
            }
            return hits;
        }

        // One fixed step, called by the frame loop: forces and velocities move the bodies, joints hold their bodies,
        // then overlaps that began, lasted or ended send their messages.
        public static void Simulate(float step)
        {
            Rigidbody[] bodies = Object.FindObjectsOfType<Rigidbody>();
            Joint[] joints = Object.FindObjectsOfType<Joint>();
            foreach (Rigidbody b in bodies) b.Integrate(step);
            foreach (Joint j in joints) j.ShareMotion();
            foreach (Rigidbody b in bodies) b.Move(step);
            foreach (Joint j in joints) j.Hold();
            SendContacts();
        }

        sealed class Touch
        {
            public Collider a, b;
            public bool trigger;
        }

        static Dictionary<(int, int), Touch> touching = new Dictionary<(int, int), Touch>();

        struct Entry
        {
            public Collider collider;
            public Shape shape;
            public Bounds box;
            public Rigidbody body;
            public bool moves;
        }

        // The engine's rule: triggers report when one side is a trigger and one side has a Rigidbody (or is a
        // CharacterController); solid colliders report collisions when one side has a non-kinematic Rigidbody.
        static void SendContacts()
        {
            var entries = new List<Entry>();
            foreach (var (c, s) in Shapes(AllLayers))
            {
                Rigidbody body = c.attachedRigidbody;
                entries.Add(new Entry { collider = c, shape = s, box = s.Bounds, body = body, moves = body != null || c is CharacterController });
            }

            var now = new Dictionary<(int, int), Touch>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                if (!a.moves) continue;
                for (int j = 0; j < entries.Count; j++)
                {
                    Entry b = entries[j];
                    if (j == i || (b.moves && j < i)) continue;
                    if (a.body != null && ReferenceEquals(a.body, b.body)) continue;
                    bool trigger = a.collider.isTrigger || b.collider.isTrigger;
                    if (!trigger && !IsDynamic(a.body) && !IsDynamic(b.body)) continue;
                    if (!a.box.Intersects(b.box) || !a.shape.Overlaps(b.shape)) continue;
                    int ia = a.collider.GetInstanceID(), ib = b.collider.GetInstanceID();
                    var key = ia < ib ? (ia, ib) : (ib, ia);
                    now[key] = new Touch { a = a.collider, b = b.collider, trigger = trigger };
                }
            }

            Dictionary<(int, int), Touch> before = touching;
            touching = now;
            foreach (var pair in now)
            {
                bool stays = before.TryGetValue(pair.Key, out Touch old) && old.trigger == pair.Value.trigger;
                Report(pair.Value, stays ? "Stay" : "Enter");
            }
            foreach (var pair in before)
            {
                Touch t = pair.Value;
                if (!now.ContainsKey(pair.Key) && IsLive(t.a) && IsLive(t.b)) Report(t, "Exit");
            }
        }

        static bool IsDynamic(Rigidbody body) => body != null && !body.isKinematic;

        static bool IsLive(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        static void Report(Touch t, string phase)
        {
            if (t.trigger)
            {
                Send(t.a, "OnTrigger" + phase, t.b);
                Send(t.b, "OnTrigger" + phase, t.a);
            }
            else
            {
                if (IsLive(t.a) && IsLive(t.b)) Send(t.a, "OnCollision" + phase, MakeCollision(t.a, t.b, phase != "Exit"));
                if (IsLive(t.a) && IsLive(t.b)) Send(t.b, "OnCollision" + phase, MakeCollision(t.b, t.a, phase != "Exit"));
            }
        }

        // To the collider's object, and to its Rigidbody's object when that is another one.
        static void Send(Collider self, string message, object argument)
        {
            if (!IsLive(self)) return;
            GameObject go = self.gameObject;
            Rigidbody body = self.attachedRigidbody;
            go.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != go && body.gameObject.activeInHierarchy)
                body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
        }

        // One contact between the two shapes, its normal pointing from the other collider towards self.
        static Collision MakeCollision(Collider self, Collider other, bool withContact)
        {
            Rigidbody mine = self.attachedRigidbody, theirs = other.attachedRigidbody;
            Vector3 relative = (mine != null ? mine.velocity : Vector3.zero) - (theirs != null ? theirs.velocity : Vector3.zero);
            var contacts = new ContactPoint[0];
            if (withContact && self.GetShape(out Shape s) && other.GetShape(out Shape o))
            {
                Vector3 onOther = o.ClosestPoint(s.center);
                Vector3 point = (onOther + s.ClosestPoint(onOther)) * 0.5f;
                Vector3 normal = (s.center - o.center).normalized;
                if (normal == Vector3.zero) normal = Vector3.up;
                contacts = new[] { new ContactPoint(point, normal) };
            }
            return new Collision(other, relative, contacts);
        }
    }
}

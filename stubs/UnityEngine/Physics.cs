// Stand-in for UnityEngine (the Unity engine): colliders, rigidbodies and the Physics queries. No forces are
// simulated and no collision pushes bodies apart: each physics step moves a rigidbody by its velocity and sends the
// trigger and collision messages of the overlapping pairs; the overlap and cast queries are computed against the
// sphere and box colliders of the active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Collide }

    public enum RigidbodyInterpolation { None, Interpolate }
    public enum CollisionDetectionMode { Discrete, ContinuousDynamic }

    [Flags]
    public enum RigidbodyConstraints { FreezePositionY = 4, FreezeRotation = 112 }

    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new();
        public Collider() { lock (s_All) s_All.Add(this); }
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public LayerMask excludeLayers { get; set; }
        public Bounds bounds
        {
            get
            {
                var (c, r) = BoundingSphere();
                return new Bounds(c, Vector3.one * (2 * r));
            }
        }
        internal static float MaxScale(Transform t) { var s = t.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); }
        internal virtual (Vector3, float) BoundingSphere() => (transform.position, 0);
        public virtual Vector3 ClosestPoint(Vector3 p) => transform.position;
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override (Vector3, float) BoundingSphere() => (transform.TransformPoint(center), radius * MaxScale(transform));
        public override Vector3 ClosestPoint(Vector3 p)
        {
            var (c, r) = BoundingSphere();
            var d = p - c;
            return d.magnitude <= r ? p : c + d.normalized * r;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override (Vector3, float) BoundingSphere() => (transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale).magnitude / 2);
        public override Vector3 ClosestPoint(Vector3 p)
        {
            var l = transform.InverseTransformPoint(p) - center;
            var h = size / 2;
            l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            return transform.TransformPoint(l + center);
        }
    }

    public sealed class MeshCollider : Collider
    {
    }

    public class Collider2D : Behaviour
    {
    }

    public sealed class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> s_All = new();
        public Rigidbody() { lock (s_All) s_All.Add(this); }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Vector3 velocity { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public void MovePosition(Vector3 p) => transform.position = p;
        public void Sleep() => velocity = Vector3.zero;
    }

    // The other collider of a pair in contact.
    public class Collision
    {
        public Collider collider { get; internal set; }
    }

    public class Collision2D
    {
    }

    public class ControllerColliderHit
    {
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public const int AllLayers = -1;
        const bool queriesHitTriggers = true;

        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            Collider[] all;
            lock (Collider.s_All) { Collider.s_All.RemoveAll(c => c.m_Destroyed); all = Collider.s_All.ToArray(); }
            var triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (var c in all)
                if (c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger))
                    yield return c;
        }

        static float Gap(Collider c, Vector3 p, float r) => (c.ClosestPoint(p) - p).magnitude - r;

        static HashSet<(Collider, Collider)> s_Touching = new();

        // As Unity's physics step: each rigidbody moves by its velocity (the frozen axes kept), then the overlapping
        // pairs of colliders where one has a Rigidbody (on its object or a parent; the colliders of one body do not
        // touch each other) get their messages: a pair with a trigger gets OnTriggerEnter when they start to overlap,
        // OnTriggerStay while they do and OnTriggerExit when they part; two solid colliders get OnCollisionEnter/Stay/
        // Exit with a Collision that names the other collider. The message goes to every MonoBehaviour of both
        // objects, enabled or not.
        internal static void Step()
        {
            Rigidbody[] bodies;
            lock (Rigidbody.s_All) { Rigidbody.s_All.RemoveAll(b => b.m_Destroyed); bodies = Rigidbody.s_All.ToArray(); }
            foreach (var b in bodies)
                if (b.gameObject.activeInHierarchy && b.velocity != Vector3.zero)
                {
                    var move = b.velocity * Time.fixedDeltaTime;
                    if ((b.constraints & RigidbodyConstraints.FreezePositionY) != 0) move.y = 0;
                    b.position += move;
                }
            var all = new List<(Collider c, Vector3 p, float r, Rigidbody body)>();
            foreach (var c in Candidates(AllLayers, QueryTriggerInteraction.Collide))
            {
                var (p, r) = c.BoundingSphere();
                all.Add((c, p, r, c.GetComponentInParent<Rigidbody>()));
            }
            var touching = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    var (a, b) = (all[i], all[j]);
                    if (a.body == null && b.body == null || a.body == b.body || a.c.gameObject == b.c.gameObject) continue;
                    if ((a.p - b.p).magnitude > a.r + b.r) continue;
                    if (a.r <= b.r ? Gap(b.c, a.p, a.r) <= 0 : Gap(a.c, b.p, b.r) <= 0) touching.Add((a.c, b.c));
                }
            foreach (var pair in touching) Send(pair, s_Touching.Contains(pair) ? "Stay" : "Enter");
            foreach (var pair in s_Touching)
                if (!touching.Contains(pair) && !pair.Item1.m_Destroyed && !pair.Item2.m_Destroyed) Send(pair, "Exit");
            s_Touching = touching;
        }

        static void Send((Collider a, Collider b) pair, string phase)
        {
            var trigger = pair.a.isTrigger || pair.b.isTrigger;
            var message = (trigger ? "OnTrigger" : "OnCollision") + phase;
            object Other(Collider c) => trigger ? c : new Collision { collider = c };
            foreach (var m in pair.a.GetComponents<MonoBehaviour>()) if (!pair.b.m_Destroyed) EngineLoop.SendMessage(m, message, Other(pair.b));
            foreach (var m in pair.b.GetComponents<MonoBehaviour>()) if (!pair.a.m_Destroyed) EngineLoop.SendMessage(m, message, Other(pair.a));
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var c in Candidates(layerMask, q))
            {
                if (n >= results.Length) break;
                if (Gap(c, position, radius) <= 0) results[n++] = c;
            }
            return n;
        }

        // First contact of a sphere swept along a ray; colliders it overlaps at the start are not hit, as in Unity.
        static bool Cast(Collider c, Vector3 o, Vector3 dir, float radius, float max, out RaycastHit hit)
        {
            hit = default;
            var (bc, br) = c.BoundingSphere();
            var tc = Mathf.Clamp(Vector3.Dot(bc - o, dir), 0, max);
            if ((o + dir * tc - bc).magnitude > br + radius + 1e-4f) return false;
            if (Gap(c, o, radius) <= 0) return false;
            // The gap to a convex shape along a line is convex: find its minimum, then the first crossing.
            float lo = 0, hi = max;
            for (int i = 0; i < 60 && hi - lo > 1e-5f; i++)
            {
                var m1 = lo + (hi - lo) / 3; var m2 = hi - (hi - lo) / 3;
                if (Gap(c, o + dir * m1, radius) <= Gap(c, o + dir * m2, radius)) hi = m2; else lo = m1;
            }
            var tMin = (lo + hi) / 2;
            if (Gap(c, o + dir * tMin, radius) > 1e-4f) return false;
            float a = 0, b = tMin;
            for (int i = 0; i < 40; i++)
            {
                var m = (a + b) / 2;
                if (Gap(c, o + dir * m, radius) > 0) a = m; else b = m;
            }
            var center = o + dir * b;
            var point = c.ClosestPoint(center);
            var n = center - point;
            hit = new RaycastHit { point = point, normal = n.sqrMagnitude > 1e-12f ? n.normalized : -dir, distance = b, collider = c };
            return true;
        }

        static List<RaycastHit> CastAll(Vector3 o, Vector3 direction, float radius, float max, int layerMask, QueryTriggerInteraction q)
        {
            var l = new List<RaycastHit>();
            var dir = direction.normalized;
            if (dir == Vector3.zero) return l;
            if (float.IsInfinity(max)) max = 1e5f;
            foreach (var c in Candidates(layerMask, q)) if (Cast(c, o, dir, radius, max, out var h)) l.Add(h);
            l.Sort((x, y) => x.distance.CompareTo(y.distance));
            return l;
        }

        static bool First(List<RaycastHit> l, out RaycastHit hit) { hit = l.Count > 0 ? l[0] : default; return l.Count > 0; }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            First(CastAll(origin, direction, 0, maxDistance, layerMask, q), out hitInfo);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            First(CastAll(origin, direction, radius, maxDistance, layerMask, q), out hitInfo);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var l = CastAll(origin, direction, radius, maxDistance, layerMask, q);
            var n = Math.Min(l.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = l[i];
            return n;
        }
    }
}

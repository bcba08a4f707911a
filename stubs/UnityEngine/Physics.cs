// Stand-in for UnityEngine (the engine): physics of a flat world. The ground is the solid plane
// y = 0 (layer World.GroundLayer); colliders are spheres and capsules (segment + radius).
// Rigidbodies move by velocity under gravity and rest on the ground.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Serializable]
    public struct LayerMask
    {
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
    }

    public struct Ray
    {
        Vector3 o, d;
        public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
        public Vector3 origin { get => o; set => o = value; }
        public Vector3 direction { get => d; set => d = value.normalized; }
        public override string ToString() => $"Origin: {o}, Dir: {d}";
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal float Scale { get { Vector3 s = transform.lossyScale; return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        // Segment (a..b) and radius that describe this collider in world space.
        internal virtual void Shape(out Vector3 a, out Vector3 b, out float r) { a = b = transform.position; r = 0f; }
        // The lowest point's height below the transform, for resting on the ground.
        internal float Bottom { get { Shape(out Vector3 a, out Vector3 b, out float r); return transform.position.y - (Math.Min(a.y, b.y) - r); } }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        internal override void Shape(out Vector3 a, out Vector3 b, out float r) { a = b = transform.TransformPoint(center); r = radius * Scale; }
    }

    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
        public int direction { get; set; } = 1;
        internal override void Shape(out Vector3 a, out Vector3 b, out float r)
        {
            r = radius * Scale;
            Vector3 axis = (direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up) * Math.Max(0f, height / 2f - radius);
            a = transform.TransformPoint(center - axis);
            b = transform.TransformPoint(center + axis);
        }
    }

    // The ground plane y = 0.
    internal class GroundCollider : Collider { }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        /// <summary>
        /// Setting this moves the transform at once; the engine updates the transform only after
        /// its next physics step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Moves the transform at once, where the engine moves the body during its next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
        public void AddForce(Vector3 f) => AddForce(f, ForceMode.Force);
        /// <summary>
        /// Velocity changes at once by the per-step amount for the mode, where the engine gathers
        /// forces and applies them in its next physics step.
        /// </summary>
        public void AddForce(Vector3 f, ForceMode mode)
        {
            if (isKinematic) return;
            float m = Math.Max(mass, 1e-6f), dt = Time.fixedDeltaTime;
            velocity += mode == ForceMode.Force ? f * (dt / m) : mode == ForceMode.Impulse ? f / m : mode == ForceMode.Acceleration ? f * dt : f;
        }

        internal void Step(float dt)
        {
            if (isKinematic) return;
            if (useGravity) velocity += Physics.gravity * dt;
            Vector3 p = transform.position + velocity * dt;
            Collider c = detectCollisions ? GetComponentsInChildren<Collider>().FirstOrDefault(x => x.enabled && !x.isTrigger) : null;
            if (c != null)
            {
                float bottom = c.Bottom;
                if (p.y - bottom < 0f) { p.y = bottom; if (velocity.y < 0f) velocity = new Vector3(velocity.x, 0f, velocity.z); }
            }
            transform.position = p;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Defaults to -30 on y here, where the engine's default gravity is -9.81.
        /// </summary>
        public static Vector3 gravity { get; set; } = new Vector3(0f, -30f, 0f);
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;
        static GameObject ground;

        internal static void ResetStatics() { gravity = new Vector3(0f, -30f, 0f); ground = null; }

        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in World.FindAll<Rigidbody>()) rb.Step(dt);
        }

        static Collider Ground()
        {
            if (ground == null)
            {
                ground = new GameObject("Ground") { layer = World.GroundLayer };
                World.MarkAsPrefab(ground);
                ground.AddComponent<GroundCollider>();
            }
            return ground.GetComponent<Collider>();
        }

        static IEnumerable<Collider> Candidates(int mask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal;
            if ((mask & (1 << World.GroundLayer)) != 0) yield return Ground();
            foreach (Collider c in World.FindAll<Collider>())
                if (c.enabled && (mask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)) yield return c;
        }

        // Sphere of radius rad swept along the ray against one collider.
        static bool Cast(Collider c, Vector3 o, Vector3 d, float rad, float max, out RaycastHit hit)
        {
            hit = default;
            if (c is GroundCollider)
            {
                if (o.y - rad < 0f) { hit = new RaycastHit { point = new Vector3(o.x, 0f, o.z), normal = Vector3.up, distance = 0f, collider = c }; return true; }
                if (d.y >= 0f) return false;
                float t = (o.y - rad) / -d.y;
                if (t > max) return false;
                Vector3 p = o + d * t;
                hit = new RaycastHit { point = new Vector3(p.x, 0f, p.z), normal = Vector3.up, distance = t, collider = c };
                return true;
            }
            c.Shape(out Vector3 a, out Vector3 b, out float r);
            r += rad;
            // As in the engine, a cast does not see a collider that its start already lies inside.
            if ((ClosestOnSegment(a, b, o) - o).sqrMagnitude < r * r) return false;
            // March along the ray to the closest approach with the segment, then solve for the entry.
            float best = float.MaxValue, bt = 0f;
            const int n = 16;
            for (int i = 0; i <= n; i++)
            {
                Vector3 s = Vector3.Lerp(a, b, i / (float)n);
                float t = Math.Max(0f, Math.Min(max, Vector3.Dot(s - o, d)));
                float dist = (o + d * t - s).sqrMagnitude;
                if (dist < best) { best = dist; bt = t; }
            }
            Vector3 q = ClosestOnSegment(a, b, o + d * bt);
            Vector3 oc = o - q;
            float bq = Vector3.Dot(oc, d), cq = oc.sqrMagnitude - r * r, disc = bq * bq - cq;
            if (disc < 0f) return false;
            float enter = Math.Max(0f, -bq - (float)Math.Sqrt(disc));
            if (enter > max) return false;
            Vector3 at = o + d * enter;
            Vector3 normal = (at - ClosestOnSegment(a, b, at)).normalized;
            hit = new RaycastHit { point = at - normal * rad, normal = normal, distance = enter, collider = c };
            return true;
        }

        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            return l < 1e-9f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        static List<RaycastHit> CastAll(Vector3 o, Vector3 d, float rad, float max, int mask, QueryTriggerInteraction q)
        {
            d = d.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(mask, q))
                if (Cast(c, o, d, rad, max, out RaycastHit h)) hits.Add(h);
            return hits.OrderBy(h => h.distance).ToList();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = CastAll(origin, direction, 0f, maxDistance, layerMask, q).FirstOrDefault();
            return hitInfo.collider != null;
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => CastAll(ray.origin, ray.direction, 0f, maxDistance, layerMask, q).ToArray();
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = CastAll(ray.origin, ray.direction, radius, maxDistance, layerMask, q).FirstOrDefault();
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, q))
            {
                if (c is GroundCollider) { if (position.y - radius <= 0f) result.Add(c); continue; }
                c.Shape(out Vector3 a, out Vector3 b, out float r);
                if ((ClosestOnSegment(a, b, position) - position).magnitude <= r + radius) result.Add(c);
            }
            return result.ToArray();
        }
    }
}

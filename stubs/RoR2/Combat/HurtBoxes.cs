// Stand-in for the game (RoR2): hurt boxes (the colliders on a body's model that attacks hit),
// hit boxes (the boxes of a melee swing) and the bullseye search that finds targets.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye = true;
        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;
        internal Collider collider => GetComponent<Collider>();

        void Awake()
        {
            if (!healthComponent) healthComponent = GetComponentInParent<HealthComponent>();
        }

        // The collider as a segment a..b with radius r (a point without a collider).
        internal void Shape(out Vector3 a, out Vector3 b, out float r)
        {
            Collider c = collider;
            if (c) c.Shape(out a, out b, out r);
            else { a = b = transform.position; r = 0f; }
        }

        // Distance from point p to the surface (0 inside).
        internal float DistanceTo(Vector3 p)
        {
            Shape(out Vector3 a, out Vector3 b, out float r);
            return Mathf.Max(0f, (StandIn.Geometry.Closest(a, b, p) - p).magnitude - r);
        }

        public struct EntityEqualityComparer : IEqualityComparer<HurtBox>
        {
            public bool Equals(HurtBox x, HurtBox y) => x?.healthComponent == y?.healthComponent;
            public int GetHashCode(HurtBox h) => h && h.healthComponent ? h.healthComponent.GetHashCode() : 0;
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes;
        int deactivators;

        // While above zero the group's hurt boxes are inactive, so nothing can hit the body.
        public int hurtBoxesDeactivatorCounter
        {
            get => deactivators;
            set
            {
                bool was = deactivators <= 0;
                deactivators = value;
                bool on = deactivators <= 0;
                if (was == on) return;
                foreach (HurtBox h in hurtBoxes ?? GetComponentsInChildren<HurtBox>())
                    if (h) h.gameObject.SetActive(on);
            }
        }
    }

    // A box the size of its transform's scale.
    public class HitBox : MonoBehaviour
    {
        internal bool Touches(HurtBox h)
        {
            h.Shape(out Vector3 a, out Vector3 b, out float r);
            Vector3 half = transform.lossyScale * 0.5f;
            for (int i = 0; i <= 8; i++)
            {
                Vector3 p = Vector3.Lerp(a, b, i / 8f);
                Vector3 l = transform.InverseTransformDirection(p - transform.position);
                Vector3 q = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
                if ((l - q).magnitude <= r) return true;
            }
            return false;
        }
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes;
    }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle }

        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public Vector3 searchOrigin, searchDirection;
        public SortMode sortMode = SortMode.Distance;
        public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        List<HurtBox> candidates = new List<HurtBox>();

        public void RefreshCandidates()
        {
            var found = new List<(HurtBox h, float d, float a)>();
            foreach (HurtBox h in StandIn.Hits.AllHurtBoxes())
            {
                if (!h.isBullseye || !teamMaskFilter.HasTeam(h.teamIndex)) continue;
                Vector3 to = h.transform.position - searchOrigin;
                float d = to.magnitude;
                float a = searchDirection == Vector3.zero || d < 1e-4f ? 0f : Vector3.Angle(searchDirection, to);
                if (d > maxDistanceFilter || a > maxAngleFilter) continue;
                if (filterByLoS && Physics.Raycast(searchOrigin, to, out RaycastHit hit, d, LayerIndex.world.mask) && hit.distance < d - 0.5f) continue;
                found.Add((h, d, a));
            }
            IEnumerable<(HurtBox h, float d, float a)> sorted = sortMode == SortMode.Distance ? found.OrderBy(x => x.d)
                : sortMode == SortMode.Angle ? found.OrderBy(x => x.a).ThenBy(x => x.d) : (IEnumerable<(HurtBox, float, float)>)found;
            candidates = sorted.Select(x => x.h).ToList();
        }

        public void FilterOutGameObject(GameObject go) => candidates.RemoveAll(h => h.healthComponent.gameObject == go);

        public IEnumerable<HurtBox> GetResults() => candidates.Where(h => h).ToList();
    }
}

namespace StandIn
{
    internal static class Geometry
    {
        internal static Vector3 Closest(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            return l < 1e-9f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        // Closest approach of the ray o + d t (0 <= t <= len) to segment a..b: distance and t.
        internal static float RayToSegment(Vector3 o, Vector3 d, float len, Vector3 a, Vector3 b, out float t)
        {
            float best = float.MaxValue; t = 0f;
            for (int i = 0; i <= 8; i++)
            {
                Vector3 s = Vector3.Lerp(a, b, i / 8f);
                float ti = Mathf.Clamp(Vector3.Dot(s - o, d), 0f, len);
                float dist = (o + d * ti - s).magnitude;
                if (dist < best) { best = dist; t = ti; }
            }
            return best;
        }
    }
}

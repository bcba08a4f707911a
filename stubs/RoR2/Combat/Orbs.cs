// Stand-in for the game (RoR2.Orbs): orbs travel from their origin to a target hurt box at their
// speed and act on arrival; the damage orbs hit the target, lightning bounces on to the next one.
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

namespace RoR2.Orbs
{
    public class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public float duration;
        internal float age;

        public virtual void Begin() { }
        public virtual void OnArrival() { }
    }

    public class GenericDamageOrb : Orb
    {
        public float damageValue, procCoefficient = 1f, speed = 60f;
        public GameObject attacker;
        public TeamIndex teamIndex;
        public bool isCrit;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;

        public override void Begin() => duration = target ? (target.transform.position - origin).magnitude / Mathf.Max(speed, 1e-3f) : 0f;

        public override void OnArrival()
        {
            if (!target || !target.healthComponent) return;
            EventLog.Add("orb", $"{Hits.Name(attacker)} {GetType().Name} arrives at {target.healthComponent.gameObject.name} dmg {Hits.N(damageValue)} {damageType}");
            Hits.Deal(target.healthComponent, new DamageInfo
            {
                attacker = attacker, damage = damageValue, crit = isCrit, procCoefficient = procCoefficient,
                damageType = damageType, damageColorIndex = damageColorIndex, position = target.transform.position,
            });
        }
    }

    public class HuntressArrowOrb : GenericDamageOrb { }

    public class LightningOrb : GenericDamageOrb
    {
        public enum LightningType { MageLightning }

        public LightningType lightningType;
        public int bouncesRemaining;
        public List<HealthComponent> bouncedObjects;
        public float range = 20f, damageCoefficientPerBounce = 1f;

        public LightningOrb() => speed = 100f;

        public override void OnArrival()
        {
            base.OnArrival();
            if (bouncesRemaining <= 0 || !target) return;
            bouncedObjects?.Add(target.healthComponent);
            HurtBox next = PickNextTarget(target.transform.position);
            if (!next) return;
            var orb = (LightningOrb)MemberwiseClone();
            orb.origin = target.transform.position;
            orb.target = next;
            orb.bouncesRemaining--;
            orb.damageValue *= damageCoefficientPerBounce;
            OrbManager.instance.AddOrb(orb);
        }

        // The nearest enemy within range that this chain has not hit yet.
        public HurtBox PickNextTarget(Vector3 position)
        {
            var search = new BullseyeSearch
            {
                searchOrigin = position, teamMaskFilter = TeamMask.GetUnprotectedTeams(teamIndex), filterByLoS = false,
                sortMode = BullseyeSearch.SortMode.Distance, maxDistanceFilter = range,
            };
            search.RefreshCandidates();
            if (attacker) search.FilterOutGameObject(attacker);
            return search.GetResults().FirstOrDefault(h => bouncedObjects == null || !bouncedObjects.Contains(h.healthComponent));
        }
    }

    // Ticks the orbs in flight; lives on a scene object made on first use.
    public class OrbManager : MonoBehaviour
    {
        static OrbManager inst;
        readonly List<Orb> orbs = new List<Orb>();

        public static OrbManager instance => inst ? inst : (inst = new GameObject("OrbManager").AddComponent<OrbManager>());
        internal static void ResetStatics() => inst = null;

        public void AddOrb(Orb orb)
        {
            orb.Begin();
            orb.age = 0f;
            orbs.Add(orb);
        }

        void FixedUpdate()
        {
            foreach (Orb orb in orbs.ToArray())
            {
                orb.age += Time.fixedDeltaTime;
                if (orb.age < orb.duration) continue;
                orbs.Remove(orb);
                orb.OnArrival();
            }
        }
    }
}

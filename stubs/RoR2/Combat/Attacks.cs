// Stand-in for the game (RoR2): the three attacks. A blast hits every body within its radius, a
// bullet every body along its ray (or the first), an overlap every body in a melee swing's hit
// boxes once; each hit goes through the victim's HealthComponent.
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

namespace RoR2
{
    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public struct Result { public int hitCount; }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public bool crit, canRejectForce = true;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public EffectIndex impactEffect = EffectIndex.Invalid;

        public Result Fire()
        {
            // The nearest hurt box of each body within the radius.
            var nearest = new Dictionary<HealthComponent, (HurtBox h, float d)>();
            foreach (HurtBox h in Hits.AllHurtBoxes())
            {
                float d = h.DistanceTo(position);
                if (d > radius || !Hits.MayHit(h.healthComponent, attacker, teamIndex, attackerFiltering)) continue;
                if (!nearest.TryGetValue(h.healthComponent, out var n) || d < n.d) nearest[h.healthComponent] = (h, d);
            }
            EventLog.Add("attack", $"{Hits.Name(attacker)} blast r {Hits.N(radius)} dmg {Hits.N(baseDamage)} force {Hits.N(baseForce)} {damageType} at {Hits.V(position)} hits {nearest.Count}");
            foreach (var (h, d) in nearest.Values.ToList())
            {
                float f = falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(d / radius)
                    : falloffModel == FalloffModel.SweetSpot ? (d < radius * 0.25f ? 1f : 0.5f) : 1f;
                Vector3 at = h.transform.position;
                Vector3 dir = (at - position).normalized;
                Hits.Deal(h.healthComponent, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * f, crit = crit, position = at,
                    force = dir * (baseForce * f) + bonusForce, procCoefficient = procCoefficient, procChainMask = procChainMask,
                    damageType = damageType, damageColorIndex = damageColorIndex, canRejectForce = canRejectForce,
                });
                if (impactEffect != EffectIndex.Invalid) EffectManager.SpawnEffect(EffectCatalog.Prefab(impactEffect), new EffectData { origin = at }, true);
            }
            return new Result { hitCount = nearest.Count };
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, _aimVector;
        public float _maxDistance = 200f, minSpread, maxSpread, damage, procCoefficient = 1f, force, radius;
        public uint bulletCount = 1;
        public string muzzleName;
        public bool isCrit, smartCollision, sniper, HitEffectNormal = true;
        public DamageType damageType;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public LayerMask stopperMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;

        public Vector3 aimVector { get => _aimVector; set => _aimVector = value.normalized; }
        public float maxDistance { get => _maxDistance; set => _maxDistance = Mathf.Max(value, 0f); }

        /// <summary>
        /// Fire never spawns tracerEffectPrefab or hitEffectPrefab in this stub, unlike the game's
        /// BulletAttack, which draws a tracer for each bullet and spawns the hit effect where a
        /// bullet lands. muzzleName, smartCollision, sniper and HitEffectNormal are also never read
        /// here.
        /// </summary>
        public void Fire()
        {
            TeamIndex team = owner ? TeamComponent.GetObjectTeam(owner) : TeamIndex.None;
            bool pierce = (stopperMask & LayerIndex.entityPrecise.mask) == 0;
            int hits = 0;
            for (int i = 0; i < bulletCount; i++)
            {
                Vector3 dir = Spread(_aimVector.normalized);
                float len = _maxDistance;
                if (Physics.Raycast(origin, dir, out RaycastHit wall, len, LayerIndex.world.mask)) len = wall.distance;
                // Bodies along the ray, nearest first; the first only unless the bullet pierces.
                var along = new List<(HurtBox h, float t)>();
                foreach (HurtBox h in Hits.AllHurtBoxes())
                {
                    if (owner && h.healthComponent.gameObject == owner) continue;
                    if (!FriendlyFireManager.ShouldSplashHitProceed(h.healthComponent, team)) continue;
                    h.Shape(out Vector3 a, out Vector3 b, out float r);
                    if (Geometry.RayToSegment(origin, dir, len, a, b, out float t) <= r + radius) along.Add((h, t));
                }
                var done = new HashSet<HealthComponent>();
                foreach (var (h, t) in along.OrderBy(x => x.t))
                {
                    if (!done.Add(h.healthComponent)) continue;
                    float f = falloffModel == FalloffModel.DefaultBullet ? 0.5f + 0.5f * Mathf.Clamp01((60f - t) / 35f)
                        : falloffModel == FalloffModel.Buckshot ? 0.25f + 0.75f * Mathf.Clamp01((25f - t) / 18f) : 1f;
                    Hits.Deal(h.healthComponent, new DamageInfo
                    {
                        attacker = owner, inflictor = weapon, damage = damage * f, crit = isCrit, position = origin + dir * t,
                        force = dir * (force * f), procCoefficient = procCoefficient, damageType = damageType,
                    });
                    hits++;
                    if (!pierce) break;
                }
            }
            EventLog.Add("attack", $"{Hits.Name(owner)} bullet x{bulletCount} dmg {Hits.N(damage)} range {Hits.N(_maxDistance)} spread {Hits.N(maxSpread)} {damageType} hits {hits}");
        }

        // A random direction between minSpread and maxSpread degrees off the aim.
        Vector3 Spread(Vector3 dir)
        {
            if (maxSpread <= 0f) return dir;
            Vector3 side = Vector3.Cross(dir, Vector3.up);
            if (side.sqrMagnitude < 1e-6f) side = Vector3.right;
            float angle = Random.Range(minSpread, maxSpread), roll = Random.Range(0f, 360f);
            return Quaternion.AngleAxis(roll, dir) * (Quaternion.AngleAxis(angle, side.normalized) * dir);
        }
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering = AttackerFiltering.NeverHitSelf;
        public HitBoxGroup hitBoxGroup;
        public float damage, procCoefficient = 1f, pushAwayForce;
        public Vector3 forceVector;
        public bool isCrit;
        public DamageType damageType;
        readonly List<HealthComponent> ignored = new List<HealthComponent>();
        bool logged;

        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup) return false;
            var boxes = (hitBoxGroup.hitBoxes ?? new HitBox[0]).Where(b => b && b.gameObject.activeInHierarchy).ToList();
            var hit = new List<HurtBox>();
            foreach (HurtBox h in Hits.AllHurtBoxes())
                if (!ignored.Contains(h.healthComponent) && !hit.Any(x => x.healthComponent == h.healthComponent)
                    && Hits.MayHit(h.healthComponent, attacker, teamIndex, attackerFiltering) && boxes.Any(b => b.Touches(h)))
                    hit.Add(h);
            if (!logged || hit.Count > 0)
                EventLog.Add("attack", $"{Hits.Name(attacker)} overlap {hitBoxGroup.groupName} dmg {Hits.N(damage)} {damageType} hits {hit.Count}");
            logged = true;
            // hitEffectPrefab is never spawned in this stub, unlike the game's OverlapAttack,
            // which spawns it at each hurt box it hits.
            foreach (HurtBox h in hit)
            {
                ignored.Add(h.healthComponent);
                hitResults?.Add(h);
                Vector3 at = h.transform.position;
                Vector3 away = attacker ? (at - attacker.transform.position).normalized : Vector3.zero;
                Hits.Deal(h.healthComponent, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, position = at,
                    force = forceVector + away * pushAwayForce, procCoefficient = procCoefficient, damageType = damageType,
                });
            }
            return hit.Count > 0;
        }

        public void ResetIgnoredHealthComponents() => ignored.Clear();
    }

    // A blast that goes off maxTimer seconds after the object appears.
    public class DelayBlast : MonoBehaviour
    {
        public Vector3 position;
        public GameObject attacker, explosionEffect, delayEffect;
        public float baseDamage, baseForce, radius, procCoefficient, maxTimer;
        public BlastAttack.FalloffModel falloffModel;
        public DamageType damageType;
        float timer;

        void Start()
        {
            if (delayEffect) EffectManager.SpawnEffect(delayEffect, new EffectData { origin = position, scale = radius }, true);
        }

        void FixedUpdate()
        {
            timer += Time.fixedDeltaTime;
            if (timer < maxTimer) return;
            if (explosionEffect) EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = position, scale = radius }, true);
            new BlastAttack
            {
                attacker = attacker, inflictor = gameObject, position = position, baseDamage = baseDamage, baseForce = baseForce,
                radius = radius, procCoefficient = procCoefficient, falloffModel = falloffModel, damageType = damageType,
                teamIndex = attacker ? TeamComponent.GetObjectTeam(attacker) : TeamIndex.None,
            }.Fire();
            Destroy(gameObject);
        }
    }
}

// Stand-in for the game (RoR2): projectiles. The manager instantiates a projectile prefab for an
// owner; it flies forward (ProjectileSimple), and ProjectileImpactExplosion blows it up on impact
// with the ground or a body, or at the end of its lifetime.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;
using UnityEngine;

namespace RoR2
{
    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public static class InstanceTracker
    {
        static readonly Dictionary<Type, IList> lists = new Dictionary<Type, IList>();

        public static List<T> GetInstancesList<T>()
        {
            if (!lists.TryGetValue(typeof(T), out IList l)) lists[typeof(T)] = l = new List<T>();
            return (List<T>)l;
        }

        internal static void Add<T>(T item) => GetInstancesList<T>().Add(item);
        internal static void Remove<T>(T item) => GetInstancesList<T>().Remove(item);
        internal static void ResetStatics() => lists.Clear();
    }
}

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        float fuse, speed;
        bool useFuse, useSpeed;
        public float fuseOverride { get => fuse; set { fuse = value; useFuse = true; } }
        public float speedOverride { get => speed; set { speed = value; useSpeed = value >= 0f; } }
        internal bool UseFuse => useFuse;
        internal bool UseSpeed => useSpeed;
    }

    public class ProjectileManager
    {
        static ProjectileManager inst;
        public static ProjectileManager instance => inst ?? (inst = new ProjectileManager());
        internal static void ResetStatics() => inst = null;

        /// <summary>
        /// `target` is accepted but never used. The game passes it on to the projectile as its
        /// homing target.
        /// </summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
            => FireProjectile(new FireProjectileInfo { projectilePrefab = prefab, position = position, rotation = rotation, owner = owner, damage = damage, force = force, crit = crit, damageColorIndex = damageColorIndex, speedOverride = speedOverride });

        public void FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return;
            GameObject go = UnityEngine.Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            var controller = go.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = info.owner;
                controller.teamFilter.teamIndex = info.owner ? TeamComponent.GetObjectTeam(info.owner) : TeamIndex.None;
            }
            var pd = go.GetComponent<ProjectileDamage>();
            if (pd) { pd.damage = info.damage; pd.force = info.force; pd.crit = info.crit; pd.damageColorIndex = info.damageColorIndex; }
            var simple = go.GetComponent<ProjectileSimple>();
            if (simple && info.UseSpeed) simple.desiredForwardSpeed = info.speedOverride;
            var pie = go.GetComponent<ProjectileImpactExplosion>();
            if (pie && info.UseFuse) pie.lifetime = info.fuseOverride;
            EventLog.Add("projectile", $"{Hits.Name(info.owner)} fires {info.projectilePrefab.name} dmg {Hits.N(info.damage)} at {Hits.V(info.position)}");
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public TeamFilter teamFilter;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public bool cannotBeDeleted;
        public new Rigidbody rigidbody;
        Vector3 last;

        void Awake()
        {
            teamFilter = GetComponent<TeamFilter>() ?? gameObject.AddComponent<TeamFilter>();
            rigidbody = GetComponent<Rigidbody>();
        }

        void Start() => last = transform.position;

        void OnEnable() => InstanceTracker.Add(this);
        void OnDisable() => InstanceTracker.Remove(this);

        // Looks along the way travelled since the last tick for the ground or an enemy's hurt box.
        void FixedUpdate()
        {
            // The game finds impacts through physics collision callbacks on the projectile. Here,
            // instead, each tick casts along the path the projectile has travelled.
            Vector3 now = transform.position, step = now - last;
            Vector3 from = last;
            last = now;
            var impact = GetComponent<ProjectileImpactExplosion>();
            if (!impact || step.sqrMagnitude < 1e-8f) return;
            float r = 0.25f;
            Collider own = GetComponent<Collider>();
            if (own) own.Shape(out _, out _, out r);
            Vector3 dir = step.normalized;
            float len = step.magnitude + 0.02f, best = float.MaxValue;
            HurtBox victim = null;
            if (Physics.SphereCast(new Ray(from, dir), r, out RaycastHit ground, len, LayerIndex.world.mask)) best = ground.distance;
            TeamIndex team = teamFilter ? teamFilter.teamIndex : TeamIndex.None;
            foreach (HurtBox h in Hits.AllHurtBoxes())
            {
                if (owner && h.healthComponent.gameObject == owner || !FriendlyFireManager.ShouldSplashHitProceed(h.healthComponent, team)) continue;
                h.Shape(out Vector3 a, out Vector3 b, out float hr);
                if (Geometry.RayToSegment(from, dir, len, a, b, out float t) <= hr + r && t < best) { best = t; victim = h; }
            }
            if (best > len) return;
            transform.position = from + dir * best;
            impact.OnProjectileImpact(victim);
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
    }

    // Flies forward at desiredForwardSpeed (through its rigidbody if it has one); gone after lifetime.
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed, lifetime = 5f;
        float age;

        void Start()
        {
            var rb = GetComponent<Rigidbody>();
            if (rb) rb.velocity = transform.forward * desiredForwardSpeed;
        }

        void FixedUpdate()
        {
            if (!GetComponent<Rigidbody>()) transform.position += transform.forward * (desiredForwardSpeed * Time.fixedDeltaTime);
            age += Time.fixedDeltaTime;
            if (age >= lifetime) Destroy(gameObject);
        }
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public bool alive = true, canRejectForce = true, destroyOnEnemy = true, destroyOnWorld;
        public float blastRadius, blastDamageCoefficient = 1f, blastProcCoefficient = 1f, lifetime = 5f, lifetimeAfterImpact;
        public Vector3 bonusBlastForce;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public ProjectileDamage projectileDamage;
        public ProjectileController projectileController;
        public GameObject childrenProjectilePrefab, impactEffect;
        public int childrenCount;
        public float childrenDamageCoefficient;
        float stopwatch, afterImpact;
        bool impacted;

        void Awake()
        {
            projectileDamage = GetComponent<ProjectileDamage>();
            projectileController = GetComponent<ProjectileController>();
        }

        internal void OnProjectileImpact(HurtBox victim)
        {
            if (impacted || !alive || !(victim ? destroyOnEnemy : destroyOnWorld)) return;
            impacted = true;
            EventLog.Add("projectile", $"{gameObject.name} hits {(victim ? victim.healthComponent.gameObject.name : "the ground")} at {Hits.V(transform.position)}");
            var rb = GetComponent<Rigidbody>();
            if (rb) { rb.velocity = Vector3.zero; rb.isKinematic = true; }
            var simple = GetComponent<ProjectileSimple>();
            if (simple) simple.enabled = false;
        }

        void FixedUpdate() => global::On.RoR2.Projectile.ProjectileImpactExplosion.Invoke_FixedUpdate(this, self => self.Tick());

        void Tick()
        {
            if (!alive) return;
            stopwatch += Time.fixedDeltaTime;
            if (impacted) afterImpact += Time.fixedDeltaTime;
            if (impacted ? afterImpact >= lifetimeAfterImpact : stopwatch >= lifetime) Detonate();
        }

        void Detonate()
        {
            alive = false;
            GameObject owner = projectileController ? projectileController.owner : null;
            float damage = projectileDamage ? projectileDamage.damage : 0f;
            EventLog.Add("projectile", $"{gameObject.name} explodes r {Hits.N(blastRadius)} at {Hits.V(transform.position)}");
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            new BlastAttack
            {
                position = transform.position, radius = blastRadius, attacker = owner, inflictor = gameObject,
                teamIndex = projectileController ? projectileController.teamFilter.teamIndex : TeamIndex.None,
                baseDamage = damage * blastDamageCoefficient, baseForce = (projectileDamage ? projectileDamage.force : 0f) * blastDamageCoefficient,
                bonusForce = bonusBlastForce, crit = projectileDamage && projectileDamage.crit, falloffModel = falloffModel, canRejectForce = canRejectForce,
                procCoefficient = (projectileController ? projectileController.procCoefficient : 1f) * blastProcCoefficient,
                damageType = projectileDamage ? projectileDamage.damageType : DamageType.Generic,
            }.Fire();
            for (int i = 0; i < childrenCount && childrenProjectilePrefab; i++)
                ProjectileManager.instance.FireProjectile(childrenProjectilePrefab, transform.position + Vector3.up, Quaternion.Euler(-90f + UnityEngine.Random.Range(-30f, 30f), UnityEngine.Random.Range(0f, 360f), 0f),
                    owner, damage * childrenDamageCoefficient, 0f, projectileDamage && projectileDamage.crit);
            Destroy(gameObject);
        }
    }
}

// Stand-in for the game (RoR2): effects, sounds and small helpers. Effects and sounds have nothing
// to show here, so they are recorded in the event log.
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    public static class EffectManager
    {
        /// <summary>
        /// Nothing is instantiated and `transmit` is ignored: the effect only goes to the event
        /// log. The game spawns the prefab and can send it to the other clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            EventLog.Add("effect", $"{effectPrefab.name} at {Hits.V(effectData.origin)} scale {Hits.N(effectData.scale)}");
        }

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!effectPrefab || !obj) return;
            ModelLocator locator = obj.GetComponent<ModelLocator>();
            ChildLocator children = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ChildLocator>() : null;
            if (!children || !children.FindChild(muzzleName)) return;
            EventLog.Add("effect", $"{obj.name} muzzle flash {effectPrefab.name} at {muzzleName}");
        }
    }

    public static class EffectCatalog
    {
        static readonly List<GameObject> prefabs = new List<GameObject>();

        /// <summary>
        /// Any prefab gets an index the first time it is asked about. The game's catalog is built
        /// from content at load and gives Invalid for a prefab it does not know.
        /// </summary>
        public static EffectIndex FindEffectIndexFromPrefab(GameObject prefab)
        {
            if (!prefab) return EffectIndex.Invalid;
            if (!prefabs.Contains(prefab)) prefabs.Add(prefab);
            return (EffectIndex)prefabs.IndexOf(prefab);
        }

        internal static GameObject Prefab(EffectIndex index) => index >= 0 && (int)index < prefabs.Count ? prefabs[(int)index] : null;
        internal static void ResetStatics() => prefabs.Clear();
    }

    public static class Util
    {
        /// <summary>
        /// A fixed 1 comes back for any sound that is not empty. The game posts the event to its
        /// sound engine and returns that engine's playing ID.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString)) return 0;
            EventLog.Add("sound", $"{Hits.Name(gameObject)} {soundString}");
            return 1;
        }

        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat)
        {
            if (string.IsNullOrEmpty(soundString)) return 0;
            EventLog.Add("sound", $"{Hits.Name(gameObject)} {soundString} rate {Hits.N(attackSpeedStat)}");
            return 1;
        }

        /// <summary>
        /// The master argument is ignored. In the game, the master's luck rerolls the chance in its
        /// favour or against it.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster master = null) =>
            percentChance > 0f && Random.value * 100f < percentChance;

        public static Vector3 GetCorePosition(GameObject gameObject)
        {
            CharacterBody body = gameObject ? gameObject.GetComponent<CharacterBody>() : null;
            return body ? body.corePosition : gameObject.transform.position;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > 1e-12f ? Quaternion.LookRotation(forward) : Quaternion.identity;

        public static bool IsValid(this HurtBox hurtBox) => hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive;

        // A ray cast that passes through the casting body's own colliders.
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            foreach (RaycastHit hit in Physics.RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction))
            {
                HurtBox h = hit.collider.GetComponent<HurtBox>();
                if (h && h.healthComponent && h.healthComponent.gameObject == bodyObject || Below(hit.collider.transform, bodyObject.transform)) continue;
                hitInfo = hit;
                return true;
            }
            hitInfo = default;
            return false;
        }

        static bool Below(Transform t, Transform root)
        {
            for (; t; t = t.parent) if (t == root) return true;
            return false;
        }

        // Removes debuffs, buffs, cooldown buffs, dots and enemy projectiles nearby as asked.
        public static void CleanseBody(CharacterBody body, bool removeDebuffs, bool removeBuffs, bool removeCooldownBuffs, bool removeDots, bool removeStun, bool removeNearbyProjectiles)
        {
            for (int i = 0; i < BuffCatalog.buffCount; i++)
            {
                BuffDef def = BuffCatalog.GetBuffDef((BuffIndex)i);
                if (!(def.isDebuff ? removeDebuffs : def.isCooldown ? removeCooldownBuffs : removeBuffs)) continue;
                body.ClearTimedBuffs(def.buffIndex);
                while (body.GetBuffCount(def) > 0) body.RemoveBuff(def);
            }
            DotController dots = body.GetComponent<DotController>();
            if (removeDots && dots) dots.Clear();
            if (!removeNearbyProjectiles) return;
            TeamIndex team = TeamComponent.GetObjectTeam(body.gameObject);
            foreach (Projectile.ProjectileController p in InstanceTracker.GetInstancesList<Projectile.ProjectileController>().ToList())
                if (!p.cannotBeDeleted && p.teamFilter.teamIndex != team && (p.transform.position - body.corePosition).sqrMagnitude < 36f)
                {
                    EventLog.Add("projectile", $"{body.gameObject.name} cleanses {p.gameObject.name}");
                    Object.Destroy(p.gameObject);
                }
        }
    }

    // Effect prefabs: the length their particles play for (nothing plays here).
    public class ScaleParticleSystemDuration : MonoBehaviour
    {
        public float initialDuration = 1f, newDuration = 1f;
    }

    // A material overlay on a character model for `duration` seconds.
    public class TemporaryOverlay : MonoBehaviour
    {
        public float duration;
        public bool animateShaderAlpha, destroyComponentOnEnd;
        public AnimationCurve alphaCurve;
        public Material originalMaterial;
        CharacterModel model;
        float stopwatch;

        /// <summary>
        /// The model is only stored here. The game adds the overlay to the model's list of
        /// temporary overlays, so that its material is drawn on the model.
        /// </summary>
        public void AddToCharacerModel(CharacterModel characterModel) => model = characterModel;

        void Update()
        {
            stopwatch += Time.deltaTime;
            if (stopwatch >= duration && destroyComponentOnEnd) Destroy(this);
        }
    }
}

namespace RoR2.UI
{
    public static class CrosshairUtils
    {
        public enum OverridePriority { Skill }

        // The crosshair a body shows is the latest live override.
        public class OverrideRequest : System.IDisposable
        {
            internal CharacterBody body;
            internal GameObject prefab;
            public void Dispose() => active.Remove(this);
        }

        internal static readonly List<OverrideRequest> active = new List<OverrideRequest>();
        internal static void ResetStatics() => active.Clear();

        /// <summary>
        /// The priority is ignored, so the request added last wins. The game ranks the overrides on
        /// a body by their priority.
        /// </summary>
        public static OverrideRequest RequestOverrideForBody(CharacterBody body, GameObject crosshairPrefab, OverridePriority priority)
        {
            var request = new OverrideRequest { body = body, prefab = crosshairPrefab };
            active.Add(request);
            return request;
        }
    }
}

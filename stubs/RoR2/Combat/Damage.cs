// Stand-in for the game (RoR2): damage types, damage info, team masks, layers and the on-hit
// effects of damage types (stun, shock, ignite, shred, bonus to low health).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        /// <summary>
        /// These flag values are this stub's own. The game's DamageType has many more flags
        /// (NonLethal is 1 there), so numbers taken from the game mean other types here.
        /// </summary>
        Generic = 0, Stun1s = 1, BonusToLowHealth = 2, Shock5s = 4, IgniteOnHit = 8, Shred = 16,
        BypassOneShotProtection = 32, AOE = 64, PoisonOnHit = 128, BlightOnHit = 256,
    }

    public enum DamageColorIndex { Default }

    public enum AttackerFiltering { Default, AlwaysHitSelf, NeverHitSelf }

    public enum EffectIndex { Invalid = -1 }

    /// <summary>
    /// An empty struct here. In the game it records which proc effects have already fired in a
    /// chain, so that items do not trigger one another without end.
    /// </summary>
    public struct ProcChainMask { }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1f;
        public bool crit, rejected, canRejectForce;
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public ProcChainMask procChainMask;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
    }

    // Acrid's passive picks the damage type his attacks carry.
    public class CrocoDamageTypeController : MonoBehaviour
    {
        public GenericSkill passiveSkillSlot;
        public Skills.SkillDef poisonSkillDef, blightSkillDef;

        public DamageType GetDamageType()
        {
            Skills.SkillDef def = passiveSkillSlot ? passiveSkillSlot.skillDef : null;
            return !def ? DamageType.Generic : def == poisonSkillDef ? DamageType.PoisonOnHit : def == blightSkillDef ? DamageType.BlightOnHit : DamageType.Generic;
        }
    }

    public struct TeamMask
    {
        int bits;
        public static TeamMask all => new TeamMask { bits = ~0 };
        public static TeamMask GetUnprotectedTeams(TeamIndex team) => new TeamMask { bits = ~(1 << (int)team) };
        internal bool HasTeam(TeamIndex team) => (int)team < 0 || (bits & (1 << (int)team)) != 0;
    }

    public static class FriendlyFireManager
    {
        /// <summary>
        /// Only the teams are compared here. The game also lets the hit through when its friendly
        /// fire mode is on.
        /// </summary>
        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeam) =>
            (int)attackerTeam < 0 || TeamComponent.GetObjectTeam(victim.gameObject) != attackerTeam;
    }

    public static class Trajectory
    {
        public static float CalculateInitialYSpeedForHeight(float height, float gravity) => Mathf.Sqrt(height * -2f * gravity);
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public LayerMask collisionMask => intVal == world.intVal ? (1 << world.intVal) | (1 << defaultLayer.intVal) | (1 << entityPrecise.intVal) : (1 << world.intVal) | mask;
        public static readonly LayerIndex defaultLayer = new LayerIndex { intVal = 0 };
        public static readonly LayerIndex world = new LayerIndex { intVal = StandIn.World.GroundLayer };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 16 };
    }
}

namespace StandIn
{
    using RoR2;

    // What the game does when a hit lands: damage through the victim's HealthComponent, then the
    // on-hit effects of the damage type.
    internal static class Hits
    {
        internal static string N(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);
        internal static string V(Vector3 v) => $"({N(v.x)}, {N(v.y)}, {N(v.z)})";
        internal static string Name(UnityEngine.Object o) => o ? o.name : "none";

        // Team rule shared by blasts and overlaps; the attacker itself follows the filtering.
        internal static bool MayHit(HealthComponent hc, GameObject attacker, TeamIndex team, AttackerFiltering filtering)
        {
            if (!hc || !hc.alive) return false;
            if (attacker && hc.gameObject == attacker)
                return filtering == AttackerFiltering.AlwaysHitSelf || filtering == AttackerFiltering.Default && FriendlyFireManager.ShouldSplashHitProceed(hc, team);
            return FriendlyFireManager.ShouldSplashHitProceed(hc, team);
        }

        // Hurt boxes that can be hit: active, of a living body, collider enabled.
        internal static IEnumerable<HurtBox> AllHurtBoxes() =>
            World.FindAll<HurtBox>().Where(h => h.healthComponent && h.healthComponent.alive && (!h.collider || h.collider.enabled));

        internal static void Deal(HealthComponent victim, DamageInfo info)
        {
            if (!victim || !victim.alive) return;
            if ((info.damageType & DamageType.BonusToLowHealth) != 0)
                info.damage *= Mathf.Lerp(3f, 1f, victim.combinedHealthFraction);
            victim.TakeDamage(info);
            if (info.rejected || victim.godMode || !victim.alive) return;
            if (info.force != Vector3.zero) victim.TakeDamageForce(info.force, true, false);
            GameObject go = victim.gameObject;
            DamageType t = info.damageType;
            if ((t & DamageType.Stun1s) != 0) SetStateOnHurt.SetStunOnObject(go, 1f);
            if ((t & DamageType.Shock5s) != 0) SetStateOnHurt.SetStunOnObject(go, 5f);
            if (info.procCoefficient > 0f)
                foreach (var (flag, dotIndex) in new[] { (DamageType.IgniteOnHit, DotController.DotIndex.Burn), (DamageType.PoisonOnHit, DotController.DotIndex.Poison), (DamageType.BlightOnHit, DotController.DotIndex.Blight) })
                    if ((t & flag) != 0)
                    {
                        var dot = new InflictDotInfo { attackerObject = info.attacker, victimObject = go, dotIndex = dotIndex, damageMultiplier = 1f };
                        if (dotIndex == DotController.DotIndex.Burn) dot.totalDamage = 0.5f * info.damage;
                        DotController.InflictDot(ref dot);
                    }
            if ((t & DamageType.Shred) != 0 && victim.body) victim.body.AddTimedBuff(RoR2Content.Buffs.Pulverized, 8f);
        }
    }
}

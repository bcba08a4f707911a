/*
 * Fires one large area-damage fireball from the aim origin at speed 120. Its radius, damage
 * multiplier and the state's length all come from config. It plays the barrage gesture timed to
 * that length, and the authority ends the state once the length elapses. The length is not scaled
 * by attack speed.
 */
using EntityStates;
using RoR2;
using UnityEngine.AddressableAssets;
using UnityEngine;
using RoR2.Projectile;

namespace RandomSkills.MyEntityStates
{
    public class Ronket : BaseSkillState
    {
        /// <summary>
        /// The prefab this skill fires. It must be assigned before the state first runs, because
        /// OnEnter edits and fires it directly.
        /// </summary>
        public static GameObject projectilePrefab;
        private float duration;
        private Animator modelAnimator;
        private Transform modelTransform;
        public override void OnEnter()
        {
            base.OnEnter();
            characterBody.SetSpreadBloom(0.2f, false);
            duration = Main.RonketDuration.Value;
            modelAnimator = GetModelAnimator();
            modelTransform = GetModelTransform();
            PlayCrossfade("Gesture, Additive", "FireBarrage", "FireBarrage.playbackRate", duration, 0.2f);
            PlayCrossfade("Gesture, Override", "FireBarrage", "FireBarrage.playbackRate", duration, 0.2f);
            if (base.characterBody)
            {
                base.characterBody.SetAimTimer(2f);
            }
            Ray aimRay = base.GetAimRay();
            // Edits Ronket's own copy of the monster fireball, made when the plug-in loads, so the
            // monsters' fireball keeps its radius and damage type.
            GameObject prefab = projectilePrefab;
            prefab.GetComponent<ProjectileImpactExplosion>().blastRadius = Main.RonketRadius.Value;
            // A bonus force of 20 straight up is added to the blast's push on what it hits.
            prefab.GetComponent<ProjectileImpactExplosion>().bonusBlastForce = Vector3.up * 20;
            // The AOE flag is OR-ed in, so setting it on every entry has no further effect.
            prefab.GetComponent<ProjectileDamage>().damageType |= DamageType.AOE;
            if (base.isAuthority)
            {
                // Damage is the damage stat times the configured multiplier, for example 12 times
                // 5 gives 60 before crits.
                ProjectileManager.instance.FireProjectile(prefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, damageStat * Main.RonketDamage.Value, EntityStates.LemurianBruiserMonster.FireMegaFireball.force, Util.CheckRoll(critStat, base.characterBody.master), DamageColorIndex.Default, null, 120f);
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if(fixedAge >= duration && base.isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }
        public override void OnExit()
        {
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}

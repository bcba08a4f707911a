/*
 * Fires one large fireball from the right muzzle toward the aim direction at speed 60. It deals 1
 * times the damage stat and ignites what it hits. OnEnter sets the blast radius, upward push and
 * ignite flag on the fireball prefab before firing. The state ends on the authority after 0.2
 * seconds divided by attack speed.
 */
using EntityStates;
using RoR2;
using UnityEngine.AddressableAssets;
using UnityEngine;
using RoR2.Projectile;

namespace RandomSkills.MyEntityStates
{
    public class Ronekt : BaseSkillState
    {
        private float duration;
        private ChildLocator childLocator;
        public override void OnEnter()
        {
            base.OnEnter();
            characterBody.SetSpreadBloom(0.2f, false);
            duration = 0.2f / this.attackSpeedStat;
            PlayAnimation("Gesture Additive, Right", "FirePistol, Right");
            base.characterBody.SetAimTimer(2f);
            Ray aimRay = base.GetAimRay();
            Transform modelTransform = base.GetModelTransform();
            // The muzzle is found through the model's child locator, so the model needs one with a
            // MuzzleRight child.
            childLocator = modelTransform.GetComponent<ChildLocator>();
            Transform muzzleTransform = childLocator.FindChild("MuzzleRight");
            GameObject prefab = EntityStates.LemurianBruiserMonster.FireMegaFireball.projectilePrefab;
            prefab.GetComponent<ProjectileImpactExplosion>().blastRadius = 10;
            prefab.GetComponent<ProjectileImpactExplosion>().bonusBlastForce = Vector3.up * 20;
            // OR-ing the flag leaves it set, so repeated entries change nothing further.
            prefab.GetComponent<ProjectileDamage>().damageType |= DamageType.IgniteOnHit;
            if (base.isAuthority)
            {
                // The projectile starts at the muzzle but travels along the aim ray's direction.
                ProjectileManager.instance.FireProjectile(prefab, muzzleTransform.position, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, damageStat*1f, EntityStates.LemurianBruiserMonster.FireMegaFireball.force, Util.CheckRoll(critStat, base.characterBody.master), DamageColorIndex.Default, null, 60f);
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.fixedAge >= duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
                return;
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

/*
 * Throws one grenade projectile that explodes on impact in a 30-unit radius and spawns an enlarged
 * acid pool. OnEnter writes these explosion settings onto the loaded grenade and acid prefabs each
 * time it runs. The authority then fires the grenade for 30 times the damage stat at speed 30. The
 * state ends after a fixed 0.4 seconds.
 */
using EntityStates;
using RoR2;
using UnityEngine.AddressableAssets;
using UnityEngine;
using RoR2.Projectile;

namespace RandomSkills.MyEntityStates
{
    public class Nuke : BaseSkillState
    {
        private float duration;
        private Animator modelAnimator;
        private Transform modelTransform;
        public override void OnEnter()
        {
            base.OnEnter();
            characterBody.SetSpreadBloom(0.2f, false);
            // The length is fixed and not divided by attack speed.
            duration = 0.4f;
            modelAnimator = GetModelAnimator();
            modelTransform = GetModelTransform();
            PlayCrossfade("Gesture, Additive", "FireBarrage", "FireBarrage.playbackRate", duration, 0.2f);
            PlayCrossfade("Gesture, Override", "FireBarrage", "FireBarrage.playbackRate", duration, 0.2f);
            if (base.characterBody)
            {
                base.characterBody.SetAimTimer(2f);
            }
            Ray aimRay = base.GetAimRay();
            GameObject prefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoGrenadeProjectile.prefab").WaitForCompletion();
            GameObject acidPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Croco/CrocoLeapAcid.prefab").WaitForCompletion();
            // A scale of 3 on every axis makes each spawned pool three times the prefab's stored
            // size.
            acidPrefab.transform.localScale = new Vector3(3, 3, 3);
            // One child projectile, the acid, is spawned with a damage coefficient of 1, so it
            // gets the grenade's full damage.
            prefab.GetComponent<ProjectileImpactExplosion>().childrenCount = 1;
            prefab.GetComponent<ProjectileImpactExplosion>().childrenDamageCoefficient = 1;
            prefab.GetComponent<ProjectileImpactExplosion>().childrenProjectilePrefab = acidPrefab;
            // A zero lifetime after impact makes the grenade detonate on the impact itself.
            prefab.GetComponent<ProjectileImpactExplosion>().lifetimeAfterImpact = 0;
            prefab.GetComponent<ProjectileImpactExplosion>().blastRadius = 30;
            if (base.isAuthority)
            {
                // The trailing 30 overrides the projectile's speed.
                ProjectileManager.instance.FireProjectile(prefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, damageStat*30, EntityStates.LemurianBruiserMonster.FireMegaFireball.force, Util.CheckRoll(critStat, base.characterBody.master), DamageColorIndex.Default, null, 30f);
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

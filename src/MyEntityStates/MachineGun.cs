/*
 * Runs a held primary that fires one left-pistol bullet on entry, then another every 0.05 seconds
 * divided by attack speed while the button stays down. Each shot adds spread bloom, and the
 * bullet's spread is six times the current bloom angle, so the cone widens as firing continues.
 * Releasing the button ends the state on the next tick it is seen up.
 */
using EntityStates;
using EntityStates.Bandit2.Weapon;
using EntityStates.Commando.CommandoWeapon;
using EntityStates.Croco;
using EntityStates.Loader;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using static RoR2.DamageType;
using UnityEngine.Networking;
using UnityEngine.Events;
using RoR2.Orbs;

namespace RandomSkills.MyEntityStates
{
    public class MachineGun : BaseSkillState
    {
        private float duration;
        private Animator modelAnimator;
        private Transform modelTransform;
        private Ray aimRay;
        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 1 this is 0.05 seconds, or twenty shots a second; at speed 2 it is
            // forty.
            duration = 0.05f / this.attackSpeedStat;
            aimRay = base.GetAimRay();
            base.StartAimMode(aimRay, 3f, false);
            PlayAnimation("Gesture Additive, Left", "FirePistol, Left");
            FireBullet("MuzzleLeft");
        }
        private void FireBullet(string muzzleName)
        {
            // Re-reading the aim ray keeps each bullet on the current aim.
            aimRay = base.GetAimRay();
            Util.PlaySound(EntityStates.Commando.CommandoWeapon.FirePistol2.firePistolSoundString, base.gameObject);
            if (EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab, base.gameObject, muzzleName, false);
            }
            base.AddRecoil(-0.4f * EntityStates.Commando.CommandoWeapon.FirePistol2.recoilAmplitude, -0.8f * EntityStates.Commando.CommandoWeapon.FirePistol2.recoilAmplitude, -0.3f * EntityStates.Commando.CommandoWeapon.FirePistol2.recoilAmplitude, 0.3f * EntityStates.Commando.CommandoWeapon.FirePistol2.recoilAmplitude);
            base.characterBody.AddSpreadBloom(EntityStates.Commando.CommandoWeapon.FirePistol2.spreadBloomValue * 10f);
            // Sound, flash, recoil and bloom run on each peer; only the authority fires the
            // bullet.
            if (base.isAuthority)
            {
                // Each bullet deals half the damage stat with a 0.4 proc coefficient, fired only
                // from the left muzzle.
                new BulletAttack
                {
                    owner = base.gameObject,
                    weapon = base.gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    minSpread = 0f,
                    maxSpread = base.characterBody.spreadBloomAngle * 6f,
                    damage = 0.5f * this.damageStat,
                    procCoefficient = 0.4f,
                    force = EntityStates.Commando.CommandoWeapon.FirePistol2.force,
                    tracerEffectPrefab = EntityStates.Commando.CommandoWeapon.FirePistol2.tracerEffectPrefab,
                    muzzleName = muzzleName,
                    hitEffectPrefab = EntityStates.Commando.CommandoWeapon.FirePistol2.hitEffectPrefab,
                    isCrit = Util.CheckRoll(critStat, characterBody.master),
                    radius = 1f,
                    smartCollision = true
                }.Fire();
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (inputBank.skill1.down && fixedAge >= duration)
            {
                // Resetting fixedAge makes it time only the gap since the last shot.
                fixedAge = 0f;
                duration = 0.05f / this.attackSpeedStat;
                aimRay = base.GetAimRay();
                base.StartAimMode(aimRay, 3f, false);
                PlayAnimation("Gesture Additive, Left", "FirePistol, Left");
                FireBullet("MuzzleLeft");
            }
            // This exit has no interval or authority condition, so the state leaves as soon as the
            // button is up.
            if(!inputBank.skill1.down)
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

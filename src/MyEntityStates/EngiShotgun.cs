/*
 * Runs a held primary that fires six-pellet, short-range buckshot volleys, swapping between the
 * left and right cannon each volley. Volleys come every quarter second divided by attack speed.
 * FixedUpdate drives firing with its own timer while the button is held, and FireBullet flips the
 * side flag, fires, then refreshes the aim, recoil and bloom. The authority ends the state once
 * the button is up and one interval has passed since entry.
 */
using EntityStates;
using EntityStates.EngiTurret.EngiTurretWeapon;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using static RoR2.DamageType;

namespace RandomSkills.MyEntityStates
{
    public class EngiShotgun : BaseSkillState
    {
        /// <summary>
        /// Time since the last volley. It starts at zero, so the first volley comes one full
        /// interval after entry rather than on entry.
        /// </summary>
        public float timer = 0f;
        private float duration;
        /// <summary>
        /// Cannon for the next volley. FireBullet flips it before firing, so volleys alternate.
        /// </summary>
        public bool left = true;
        private Ray aimRay;
        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 1 the interval is 0.25 seconds, or four volleys a second; at speed 2
            // it is 0.125 seconds.
            duration = 0.25f / this.attackSpeedStat;
            aimRay = base.GetAimRay();
            base.StartAimMode(aimRay, 3, false);
        }
        private void FireBullet()
        {
            if (left)
            {
                left = false;
                PlayCrossfade("Gesture Left Cannon, Additive", "FireGrenadeLeft" , 0.1f);
                aimRay = base.GetAimRay();
                if (base.isAuthority)
                {
                    // Each of six pellets deals 0.4 times the damage stat. Buckshot falloff lowers
                    // damage with distance, hits are capped at 40 units, and pellets scatter up to
                    // 10 degrees off the aim.
                    new BulletAttack
                    {
                        owner = gameObject,
                        weapon = gameObject,
                        origin = this.aimRay.origin,
                        aimVector = this.aimRay.direction,
                        muzzleName = "MuzzleLeft",
                        minSpread = 0f,
                        maxSpread = 10f,
                        damage = 0.4f * this.damageStat,
                        procCoefficient = 0.6f,
                        force = 0f,
                        isCrit = Util.CheckRoll(critStat, base.characterBody.master),
                        radius = 0.5f,
                        smartCollision = true,
                        maxDistance = 40f,
                        falloffModel = BulletAttack.FalloffModel.Buckshot,
                        bulletCount = 6,
                        tracerEffectPrefab = FireGauss.tracerEffectPrefab,
                        hitEffectPrefab = FireGauss.hitEffectPrefab
                    }.Fire();
                }
                if (FireGauss.effectPrefab)
                {
                    EffectManager.SimpleMuzzleFlash(FireGauss.effectPrefab, base.gameObject, "MuzzleLeft", false);
                }
            }
            else
            {
                left = true;
                PlayCrossfade("Gesture Right Cannon, Additive", "FireGrenadeRight", 0.1f);
                aimRay = base.GetAimRay();
                if (base.isAuthority)
                {
                    new BulletAttack
                    {
                        owner = gameObject,
                        weapon = gameObject,
                        origin = this.aimRay.origin,
                        aimVector = this.aimRay.direction,
                        muzzleName = "MuzzleRight",
                        minSpread = 0f,
                        maxSpread = 10f,
                        damage = 0.4f * this.damageStat,
                        procCoefficient = 0.6f,
                        force = 0f,
                        isCrit = Util.CheckRoll(critStat, base.characterBody.master),
                        radius = 0.5f,
                        smartCollision = true,
                        maxDistance = 40f,
                        falloffModel = BulletAttack.FalloffModel.Buckshot,
                        bulletCount = 6,
                        tracerEffectPrefab = FireGauss.tracerEffectPrefab,
                        hitEffectPrefab = FireGauss.hitEffectPrefab
                    }.Fire();
                }
                if (FireGauss.effectPrefab)
                {
                    EffectManager.SimpleMuzzleFlash(FireGauss.effectPrefab, base.gameObject, "MuzzleRight", false);
                }
            }
            // Recomputed after each volley, so an attack speed change applies to the next
            // interval.
            duration = 0.25f / this.attackSpeedStat;
            base.StartAimMode(aimRay, 3f, false);
            base.AddRecoil(-2f * EntityStates.Engi.EngiWeapon.FireGrenades.recoilAmplitude, -4f * EntityStates.Engi.EngiWeapon.FireGrenades.recoilAmplitude, -2f * EntityStates.Engi.EngiWeapon.FireGrenades.recoilAmplitude, 2f * EntityStates.Engi.EngiWeapon.FireGrenades.recoilAmplitude);
            this.characterBody.AddSpreadBloom(EntityStates.Engi.EngiWeapon.ChargeGrenades.minBonusBloom);
            Util.PlaySound(FireGauss.attackSoundString, base.gameObject);

        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            timer += Time.fixedDeltaTime;
            if(base.inputBank.skill1.down)
            {
                if (timer >= duration)
                {
                    FireBullet();
                    // The timer resets to zero rather than subtracting the interval, so time past
                    // the threshold is dropped each volley.
                    timer = 0;
                }
            }
            // fixedAge is never reset here, so after the first interval this only waits for the
            // button to be released.
            if (base.fixedAge >= this.duration && base.isAuthority && !base.inputBank.skill1.down)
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

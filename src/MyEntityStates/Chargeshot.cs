/*
 * Runs a held primary that fires small pistol shots, alternating between the left and right muzzle
 * at a rate set by config and attack speed. It also times how long the button stays down. Once
 * that time reaches the charge threshold, a ready cue plays, and releasing afterwards fires two
 * full-damage bullets and ends the state. Releasing earlier just ends it once the current shot
 * interval is up. The pistol counter, seeded by the stepped skill definition, picks the muzzle by
 * parity, and fixedAge is reset after each shot so it measures only the current interval.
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
using UnityEngine.AddressableAssets;

namespace RandomSkills.MyEntityStates
{
    public class Chargeshot : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Seconds the button has been held toward the charge. It is kept apart from fixedAge
        /// because fixedAge is reset after every small shot.
        /// </summary>
        private float charge = 0f;
        /// <summary>
        /// Interval between small shots. With a fire rate of 4 and attack speed 2, it is 1 / 4 / 2
        /// = 0.125 seconds.
        /// </summary>
        private float duration;
        private Animator modelAnimator;
        private Transform modelTransform;
        /// <summary>
        /// Shot counter: even values fire from the left muzzle and odd values from the right.
        /// </summary>
        private int pistol;
        private Ray aimRay;
        /// <summary>
        /// Set once the threshold is reached. It stops further charging and arms the big shot for
        /// release.
        /// </summary>
        private bool hasCharged;
        /// <summary>
        /// The stepped skill definition calls this before the state enters, setting the starting
        /// step so successive activations can begin on alternating pistols.
        /// </summary>
        void SteppedSkillDef.IStepSetter.SetStep(int i)
        {
            pistol = i;
        }
        public override void OnEnter()
        {
            base.OnEnter();
            duration = 1f/Main.ChargeShotSmallFirerate.Value / this.attackSpeedStat;
            aimRay = base.GetAimRay();
            base.StartAimMode(aimRay, 3f, false);
            // The first small shot fires at once on entry; later ones come from FixedUpdate.
            if (pistol % 2 == 0)
            {
                PlayAnimation("Gesture Additive, Left", "FirePistol, Left");
                FireBullet("MuzzleLeft");
            }
            else
            {
                PlayAnimation("Gesture Additive, Right", "FirePistol, Right");
                FireBullet("MuzzleRight");
            }
        }
        private void FireBullet(string muzzleName)
        {
            // The ray is re-read so each shot follows the current aim rather than the aim stored
            // at entry.
            aimRay = base.GetAimRay();
            Util.PlaySound(EntityStates.Commando.CommandoWeapon.FirePistol2.firePistolSoundString, base.gameObject);
            if (EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab, base.gameObject, muzzleName, false);
            }
            base.AddRecoil(-0.4f * EntityStates.Commando.CommandoWeapon.FirePistol2.recoilAmplitude, -0.8f * EntityStates.Commando.CommandoWeapon.FirePistol2.recoilAmplitude, -0.3f * EntityStates.Commando.CommandoWeapon.FirePistol2.recoilAmplitude, 0.3f * EntityStates.Commando.CommandoWeapon.FirePistol2.recoilAmplitude);
            // Bloom grows with every shot, and the bullet's max spread is three times the current
            // bloom angle, so sustained fire widens the cone.
            base.characterBody.AddSpreadBloom(EntityStates.Commando.CommandoWeapon.FirePistol2.spreadBloomValue*10f);
            // Sound, flash, recoil and bloom run on each peer, but only the authority fires the
            // bullet.
            if (base.isAuthority)
            {
                new BulletAttack
                {
                    owner = base.gameObject,
                    weapon = base.gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    minSpread = 0f,
                    maxSpread = base.characterBody.spreadBloomAngle * 3f,
                    damage = Main.ChargeShotSmallDamage.Value * this.damageStat,
                    procCoefficient = 0.4f,
                    force = EntityStates.Commando.CommandoWeapon.FirePistol2.force,
                    tracerEffectPrefab = EntityStates.Commando.CommandoWeapon.FirePistol2.tracerEffectPrefab,
                    muzzleName = muzzleName,
                    hitEffectPrefab = EntityStates.Commando.CommandoWeapon.FirePistol2.hitEffectPrefab,
                    isCrit = Util.CheckRoll(critStat, characterBody.master),
                    radius = 0.1f,
                    smartCollision = true
                }.Fire();
            }
        }
        private void FireChargedShot()
        {
            this.aimRay = base.GetAimRay();
            // Both gesture layers play the same clip, timed to the current small-shot interval.
            PlayAnimation("Gesture, Additive", "FireFMJ", "FireFMJ.playbackRate", duration);
            PlayAnimation("Gesture, Override", "FireFMJ", "FireFMJ.playbackRate", duration);
            if (base.isAuthority)
            {
                Util.PlaySound("Play_huntress_R_snipe_shoot", base.gameObject);
                // The big bullets share one aim ray and have no spread. The world-only stopper
                // mask stops them only on terrain, so they carry through bodies in the line, and
                // with no falloff they keep full damage at any range.
                new BulletAttack
                {
                    owner = base.gameObject,
                    weapon = base.gameObject,
                    origin = this.aimRay.origin,
                    aimVector = this.aimRay.direction,
                    minSpread = 0f,
                    maxSpread = 0f,
                    damage = Main.ChargeShotBigDamage.Value * this.damageStat,
                    force = EntityStates.Commando.CommandoWeapon.FirePistol2.force,
                    tracerEffectPrefab = Addressables.LoadAsset<GameObject>("RoR2/Base/Huntress/TracerHuntressSnipe.prefab").WaitForCompletion(),
                    muzzleName = "MuzzleLeft",
                    hitEffectPrefab = Addressables.LoadAsset<GameObject>("RoR2/Base/Commando/HitsparkCommandoShotgun.prefab").WaitForCompletion(),
                    isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
                    radius = 1f,
                    smartCollision = true,
                    stopperMask = LayerIndex.world.collisionMask,
                    falloffModel = BulletAttack.FalloffModel.None
                }.Fire();
                // Fire the other pistol
                Util.PlaySound("Play_huntress_R_snipe_shoot", base.gameObject);
                // This matches the first bullet except for the muzzle and its own crit roll, so
                // the two bullets can crit independently.
                new BulletAttack
                {
                    owner = base.gameObject,
                    weapon = base.gameObject,
                    origin = this.aimRay.origin,
                    aimVector = this.aimRay.direction,
                    minSpread = 0f,
                    maxSpread = 0f,
                    damage = Main.ChargeShotBigDamage.Value * this.damageStat,
                    force = EntityStates.Commando.CommandoWeapon.FirePistol2.force,
                    tracerEffectPrefab = Addressables.LoadAsset<GameObject>("RoR2/Base/Huntress/TracerHuntressSnipe.prefab").WaitForCompletion(),
                    muzzleName = "MuzzleRight",
                    hitEffectPrefab = Addressables.LoadAsset<GameObject>("RoR2/Base/Commando/HitsparkCommandoShotgun.prefab").WaitForCompletion(),
                    isCrit = Util.CheckRoll(critStat, base.characterBody.master),
                    radius = 1f,
                    smartCollision = true,
                    stopperMask = LayerIndex.world.collisionMask,
                    falloffModel = BulletAttack.FalloffModel.None
                }.Fire();
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (inputBank.skill1.down && !hasCharged)
            {
                // The threshold shrinks with attack speed: a charge time of 1 second at attack
                // speed 2 completes after 0.5 seconds held. The tick that meets it only sets the
                // flag and adds no time.
                if (charge >= Main.ChargeShotBigChargeTime.Value / attackSpeedStat)
                {
                    Util.PlaySound("Play_bandit2_R_alt_kill", gameObject);
                    EffectManager.SimpleMuzzleFlash(Addressables.LoadAsset<GameObject>("RoR2/Base/Commando/HitsparkCommandoShotgun.prefab").WaitForCompletion(), base.gameObject, "MuzzleLeft", false);
                    EffectManager.SimpleMuzzleFlash(Addressables.LoadAsset<GameObject>("RoR2/Base/Commando/HitsparkCommandoShotgun.prefab").WaitForCompletion(), base.gameObject, "MuzzleRight", false);
                    hasCharged = true;
                }
                else
                {
                    // Charge advances by one physics step per tick while held and not yet
                    // complete.
                    charge += Time.fixedDeltaTime;
                }
            }
            if (inputBank.skill1.down && fixedAge >= duration)
            {
                // Resetting fixedAge makes it time only the current interval, which the release
                // checks below also read.
                fixedAge = 0f;
                // The interval is recomputed each shot, so an attack speed change mid-hold applies
                // to the next shot.
                duration = 1f / Main.ChargeShotSmallFirerate.Value / attackSpeedStat;
                aimRay = base.GetAimRay();
                // Incrementing before the parity check makes consecutive shots swap muzzles.
                pistol++;
                base.StartAimMode(aimRay, 3f, false);
                if (pistol % 2 == 0)
                {
                    PlayAnimation("Gesture Additive, Left", "FirePistol, Left");
                    FireBullet("MuzzleLeft");
                }
                else
                {
                    PlayAnimation("Gesture Additive, Right", "FirePistol, Right");
                    FireBullet("MuzzleRight");
                }
            }
            // Releasing before full charge leaves hasCharged false, so the big shot does not fire
            // for this press, and the state ends once the current small shot's interval is up.
            if(!inputBank.skill1.down && hasCharged)
            {
                // The charged shot fires on the release tick without waiting for the small-shot
                // interval to finish.
                FireChargedShot();
                outer.SetNextStateToMain();
            }
            else if (!inputBank.skill1.down && fixedAge >= duration)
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

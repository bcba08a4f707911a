/*
 * Runs a two-phase revolver skill. First it charges while the body is slowed and the camera sits
 * over the shoulder; then a primary or secondary press releases the charge as a string of bullets.
 * Charge rises by 0.5 per physics tick up to 60, with a reload cue every 10. The shot count is
 * charge over 10, and each bullet deals the damage stat times charge over 10. OnEnter sets up the
 * slow, camera request and pistol layer, and OnExit undoes each of them.
 */
using EntityStates;
using RoR2;
using UnityEngine.AddressableAssets;
using UnityEngine;
using RoR2.Projectile;
using EntityStates.Bandit2.Weapon;
using static RoR2.DamageType;
using static RoR2.CameraTargetParams;

namespace RandomSkills.MyEntityStates
{
    class HighNoon : BaseState
    {
        public override void OnEnter()
        {
            charging = true;
            animator = GetModelAnimator();
            // The request is kept so OnExit can dispose it and return the camera to its normal aim
            // type.
            this.aimRequest = cameraTargetParams.RequestAimType(AimType.OverTheShoulder);
            base.OnEnter();
            PlayAnimation("Gesture, Additive", "MainToSide", "MainToSide.playbackRate", this.enterduration);
            if (animator)
                {
                    bodySideWeaponLayerIndex = animator.GetLayerIndex("Body, SideWeapon");
                    animator.SetLayerWeight(bodySideWeaponLayerIndex, 1f);
                }
                base.characterBody.SetAimTimer(2f);
            base.OnEnter();
            Transform spinningPistolFX = base.FindModelChild("SpinningPistolFX");
            if (spinningPistolFX)
            {
                spinningPistolFX.gameObject.SetActive(true);
            }
            // Paired with the RemoveBuff in OnExit, so the slow lasts for the state's lifetime.
            base.characterBody.AddBuff(RoR2Content.Buffs.Slow50);
        }
        private float timerShoot = 0f;
        /// <summary>
        /// Minimum seconds between bullets once charging ends.
        /// </summary>
        private float betweenShots = 0.15f;
        private Ray aimRay;
        private RoR2.CameraTargetParams.AimRequest aimRequest;
        private float charge;
        /// <summary>
        /// Shots still owed. As a float, a charge of 25 gives 2.5, and firing continues while it is
        /// above zero: 2.5, 1.5, 0.5, then -0.5, which is three bullets.
        /// </summary>
        private float shots;
        private bool charging;
        /// <summary>
        /// Set when the secondary released the charge. Bullets then fire automatically every
        /// betweenShots instead of needing a new primary press each.
        /// </summary>
        private bool fanTheHammer = false;
        private Animator animator;
        private int bodySideWeaponLayerIndex;
        private float enterduration = 0.3f;
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            timerShoot += Time.fixedDeltaTime;
            if (charging)
            {
                if (base.inputBank.skill1.justPressed || base.inputBank.skill2.justPressed)
                {
                    charging = false;
                    // Shots come from the charge reached before this tick: a full 60 gives 6, and
                    // the first fires at once, leaving 5.
                    shots = charge / 10f;
                    if (base.inputBank.skill2.justPressed)
                    {
                        fanTheHammer = true;
                    }
                    Transform spinningPistolFX = base.FindModelChild("SpinningPistolFX");
                    if (spinningPistolFX)
                    {
                        spinningPistolFX.gameObject.SetActive(false);
                    }
                    this.PlayAnimation("Gesture, Additive", "FireSideWeapon", "FireSideWeapon.playbackRate", this.betweenShots);
                    base.characterBody.SetAimTimer(2f);
                    Util.PlaySound("Play_bandit2_R_fire", base.gameObject);
                    this.FireBullet();
                    this.timerShoot = 0f;
                    shots--;
                }
                // This block still runs on the release tick, after the first shot. A charge below
                // 60 therefore gains one more 0.5 step, which later bullets' damage uses.
                if (charge < 60f)
                {
                    charge += 0.5f;
                    // Steps of 0.5 are exact in floating point, so the remainder reaches zero at
                    // 10, 20 and so on. The cue plays six times across the 120 ticks to full
                    // charge.
                    if (charge % 10 == 0)
                    {
                        base.characterBody.SetAimTimer(2f);
                        Util.PlayAttackSpeedSound(Reload.enterSoundString, base.gameObject, Reload.enterSoundPitch);
                        EffectManager.SimpleMuzzleFlash(Reload.reloadEffectPrefab, base.gameObject, Reload.reloadEffectMuzzleString, false);
                    }
                    // Full charge plays a distinct sound and flash on the tick it is reached.
                    if (charge == 60f)
                    {
                        Util.PlaySound("Play_bandit2_R_alt_kill", base.gameObject);
                        EffectManager.SimpleMuzzleFlash(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/Railgunner/MuzzleflashRailgun.prefab").WaitForCompletion(), base.gameObject, Reload.reloadEffectMuzzleString, false);
                    }
                }
            }
            else
            {
                if ((fanTheHammer || base.inputBank.skill1.justPressed) && timerShoot >= betweenShots && shots > 0)
                {
                    this.PlayAnimation("Gesture, Additive", "FireSideWeapon", "FireSideWeapon.playbackRate", this.betweenShots);
                    base.characterBody.SetAimTimer(2f);
                    Util.PlaySound("Play_bandit2_R_fire", base.gameObject);
                    this.FireBullet();
                    this.timerShoot = 0f;
                    shots--;
                }
                // Only the authority ends the state, once no shots remain.
                if (base.isAuthority && shots <= 0)
                {
                    this.outer.SetNextStateToMain();
                    return;
                }
            }
        }
        public void FireBullet()
        {
            this.aimRay = base.GetAimRay();
            string muzzleName = "MuzzlePistol";
            // Damage scales with charge: at 60 each bullet deals 6 times the damage stat. A press
            // on the very first tick, before any charge, fires one zero-damage bullet, and the
            // state then ends.
            BulletAttack bulletAttack = new BulletAttack
            {
                owner = gameObject,
                weapon = gameObject,
                origin = aimRay.origin,
                aimVector = aimRay.direction,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1,
                damage = damageStat * charge / 10f,
                force = 0f,
                falloffModel = BulletAttack.FalloffModel.None,
                tracerEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Bandit2/TracerBanditPistol.prefab").WaitForCompletion(),
                muzzleName = muzzleName,
                hitEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Bandit2/HitsparkBandit2Pistol.prefab").WaitForCompletion(),
                isCrit = base.RollCrit(),
                HitEffectNormal = false,
                radius = 1f,
                damageType = DamageType.BypassOneShotProtection,
                smartCollision = true,
                maxDistance = 200f
            };
            bulletAttack.Fire();
        }
        public override void OnExit()
        {
            // Restores the side weapon layer weight that OnEnter set to 1.
            if (animator)
            {
                animator.SetLayerWeight(bodySideWeaponLayerIndex, 0f);
            }
            this.PlayAnimation("Gesture, Additive", "SideToMain");
            if (this.aimRequest != null)
            {
                this.aimRequest.Dispose();
            }
            base.characterBody.RemoveBuff(RoR2Content.Buffs.Slow50);
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // With Pain as the minimum, ordinary skill-priority states cannot cut the charge or
            // the volley short.
            return InterruptPriority.Pain;
        }
    }
}

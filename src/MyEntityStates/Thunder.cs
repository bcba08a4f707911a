/*
 * Aims a ground-targeted lightning strike. While the state runs, an area indicator and crosshair
 * follow the aimed world point, and on release the authority fires a shocking blast there plus
 * five damage-free delayed lightning visuals. Timing, sounds, crosshairs and the slope limit are
 * taken from the Mage PrepWall state, and the indicator from Huntress ArrowRain. Update keeps
 * goodPlacement current every frame, and FixedUpdate waits for the minimum time and for the
 * utility key to be released. OnExit acts on the last goodPlacement, firing on a valid spot and
 * refunding the utility stock otherwise.
 */
using EntityStates;
using EntityStates.Huntress;
using EntityStates.Mage;
using EntityStates.Mage.Weapon;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace RandomSkills.MyEntityStates
{
    public class THUNDER : BaseSkillState
    {
        public static float baseDuration;
        public static GameObject areaIndicatorPrefab;
        public static GameObject projectilePrefab;
        public static float damageCoefficient;
        public static GameObject muzzleflashEffect;
        public static GameObject goodCrosshairPrefab;
        public static GameObject badCrosshairPrefab;
        public static string prepWallSoundString;
        public static float maxDistance;
        public static string fireSoundString;
        public static float maxSlopeAngle;
        private float duration;
        private float stopwatch;
        /// <summary>
        /// Written by UpdateAreaIndicator and read in OnExit to choose between firing and
        /// refunding.
        /// </summary>
        private bool goodPlacement;
        private GameObject areaIndicatorInstance;
        /// <summary>
        /// Kept between frames so the crosshair is swapped only when placement changes, and
        /// disposed in OnExit.
        /// </summary>
        private CrosshairUtils.OverrideRequest crosshairOverrideRequest;
        public override void OnEnter()
        {
            base.OnEnter();
            // The minimum hold time is PrepWall's base duration divided by attack speed.
            duration = PrepWall.baseDuration / attackSpeedStat;
            base.characterBody.SetAimTimer(duration + 2f);
            EffectManager.SimpleMuzzleFlash(FlyUpState.muzzleflashEffect, base.gameObject, "MuzzleLeft", true);
            EffectManager.SimpleMuzzleFlash(FlyUpState.muzzleflashEffect, base.gameObject, "MuzzleRight", true);
            base.PlayAnimation("Gesture, Additive", "PrepWall", "PrepWall.playbackRate", duration);
            Util.PlaySound(PrepWall.prepWallSoundString, base.gameObject);
            areaIndicatorInstance = Object.Instantiate(ArrowRain.areaIndicatorPrefab);
            // Scales the indicator uniformly to ArrowRain's radius, which is separate from the
            // THUNDERRange blast radius.
            areaIndicatorInstance.transform.localScale = new Vector3(ArrowRain.arrowRainRadius, ArrowRain.arrowRainRadius, ArrowRain.arrowRainRadius);
            UpdateAreaIndicator();
        }
        private void UpdateAreaIndicator()
        {
            // Remembers the previous result so the crosshair is re-requested only on a change.
            bool hadGoodPlacement = goodPlacement;
            goodPlacement = false;
            areaIndicatorInstance.SetActive(true);
            if (areaIndicatorInstance)
            {
                float range = PrepWall.maxDistance;
                float extraRaycastDistance = 0f;
                Ray aimRay = GetAimRay();
                // Casts against world geometry up to PrepWall.maxDistance, plus any extra distance
                // the camera rig adds to the aim ray. A miss leaves goodPlacement false.
                if (Physics.Raycast(CameraRigController.ModifyAimRayIfApplicable(aimRay, base.gameObject, out extraRaycastDistance), out var raycastHit, range + extraRaycastDistance, LayerIndex.world.mask))
                {
                    areaIndicatorInstance.transform.position = raycastHit.point;
                    areaIndicatorInstance.transform.up = raycastHit.normal;
                    areaIndicatorInstance.transform.forward = -aimRay.direction;
                    // Placement is good only when the surface normal is less than maxSlopeAngle
                    // from straight up, so walls and steep slopes fail.
                    goodPlacement = Vector3.Angle(Vector3.up, raycastHit.normal) < PrepWall.maxSlopeAngle;
                }
                if (hadGoodPlacement != goodPlacement || crosshairOverrideRequest == null)
                {
                    // The old override is disposed before the new one is requested, so only one
                    // override is held at a time.
                    crosshairOverrideRequest?.Dispose();
                    GameObject crosshairOverridePrefab = (goodPlacement ? PrepWall.goodCrosshairPrefab : PrepWall.badCrosshairPrefab);
                    crosshairOverrideRequest = CrosshairUtils.RequestOverrideForBody(base.characterBody, crosshairOverridePrefab, CrosshairUtils.OverridePriority.Skill);
                }
            }
            // The indicator is hidden whenever placement is bad.
            areaIndicatorInstance.SetActive(goodPlacement);
        }
        public override void Update()
        {
            base.Update();
            UpdateAreaIndicator();
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            stopwatch += Time.fixedDeltaTime;
            // Leaving needs both the minimum time and the utility key (skill3) released, so
            // holding the key keeps the player aiming.
            if (stopwatch >= duration && !base.inputBank.skill3.down && base.isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }
        public override void OnExit()
        {
            // While the machine is being destroyed, neither firing nor refunding happens, but the
            // indicator and crosshair are still cleaned up below.
            if (!outer.destroying)
            {
                if (goodPlacement)
                {
                    PlayAnimation("Gesture, Additive", "FireWall");
                    Util.PlaySound(PrepWall.fireSoundString, base.gameObject);
                    if (areaIndicatorInstance && base.isAuthority)
                    {
                        EffectManager.SimpleMuzzleFlash(FlyUpState.muzzleflashEffect, base.gameObject, "MuzzleLeft", true);
                        EffectManager.SimpleMuzzleFlash(FlyUpState.muzzleflashEffect, base.gameObject, "MuzzleRight", true);
                        Vector3 position = areaIndicatorInstance.transform.position;
                        bool isCrit = Util.CheckRoll(critStat, base.characterBody.master);
                        // A no-falloff blast of damageStat times THUNDERDamage over THUNDERRange.
                        // It shocks for 5 s and never hits the caster.
                        new BlastAttack
                        {
                            attacker = base.gameObject,
                            baseDamage = damageStat * Main.THUNDERDamage.Value,
                            baseForce = 1000f,
                            crit = RollCrit(),
                            damageType = DamageType.Shock5s | DamageType.AOE,
                            falloffModel = BlastAttack.FalloffModel.None,
                            procCoefficient = 1f,
                            radius = Main.THUNDERRange.Value,
                            position = position,
                            attackerFiltering = AttackerFiltering.NeverHitSelf,
                            teamIndex = teamComponent.teamIndex
                        }.Fire();
                        // Five extra strikes land at integer offsets from -10 to 9 on each
                        // horizontal axis. They deal no damage and no force and only show a
                        // lightning impact after 0 to 0.3 s.
                        for (int i = 0; i < 5; i++)
                        {
                            Vector3 strikePosition = position + (Vector3.left * Random.Range(-10, 10)) + (Vector3.forward * Random.Range(-10, 10));
                            GameObject delayBlastObject = Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/GenericDelayBlast"), strikePosition, Quaternion.identity);
                            delayBlastObject.transform.localScale = new Vector3(10, 10, 10);
                            DelayBlast delayBlast = delayBlastObject.GetComponent<DelayBlast>();
                            delayBlast.position = strikePosition;
                            delayBlast.baseDamage = 0;
                            delayBlast.baseForce = 0;
                            delayBlast.attacker = base.gameObject;
                            delayBlast.radius = 5;
                            delayBlast.procCoefficient = 0;
                            delayBlast.maxTimer = Random.Range(0f, 0.3f);
                            delayBlast.falloffModel = BlastAttack.FalloffModel.None;
                            delayBlast.damageType = DamageType.AOE;
                            delayBlast.explosionEffect = LegacyResourcesAPI.Load<GameObject>("prefabs/effects/impacteffects/LightningStrikeImpact");
                            delayBlast.delayEffect = LegacyResourcesAPI.Load<GameObject>("");
                        }
                    }
                }
                else
                {
                    // A bad spot refunds the utility charge spent on this cast.
                    base.skillLocator.utility.AddOneStock();
                    PlayCrossfade("Gesture, Additive", "BufferEmpty", 0.2f);
                }
            }
            // Cleanup runs on every exit path, including when the machine is destroyed.
            Destroy(areaIndicatorInstance.gameObject);
            crosshairOverrideRequest?.Dispose();
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // With Pain as the minimum, ordinary skill states cannot cut the aiming short.
            return InterruptPriority.Pain;
        }
    }
}

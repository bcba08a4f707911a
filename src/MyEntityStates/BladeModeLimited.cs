/*
 * Runs a bounded version of the cutting stance. Input handling, random swing animation, sound and
 * slash effect match the open-ended stance. Each cut's bullet uses configured damage and range,
 * and the state ends after a configured number of cuts or a configured time limit. FixedUpdate
 * does the swing work inline and then calls fireBullet, which fires and decrements the remaining
 * cut count. Deflect enters this state after striking a target. OnExit releases the camera request
 * and destroys the last slash effect.
 */
using System;
using EntityStates;
using RoR2;
using R2API.Networking.Interfaces;
using R2API.Networking;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Skills;
using UnityEngine.AddressableAssets;

namespace RandomSkills.MyEntityStates
{
    class BladeModeLimited : BaseState
    {
        float maxCooldown = 0.1f;
        Ray aimRay;
        CameraTargetParams.AimRequest aimRequest;
        float cooldown;
        Animator animator;
        GameObject swingEffectInstance;
        /// <summary>
        /// The cut budget is read from config when the state object is created and drops by one per
        /// fireBullet. It is a float, so 2.5 allows three cuts: 2.5, 1.5 and 0.5 all pass before it
        /// reaches -0.5.
        /// </summary>
        float cuts = Main.ParryBMCuts.Value;

        public override void OnEnter()
        {
            animator = GetModelAnimator();
            aimRequest = cameraTargetParams.RequestAimType(CameraTargetParams.AimType.OverTheShoulder);

            base.OnEnter();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            cooldown += Time.fixedDeltaTime;
            // Only a fresh press counts, and only once at least maxCooldown seconds have passed
            // since the last cut.
            if (inputBank.skill1.justPressed && cooldown >= maxCooldown)
            {
                // Stored in the field because fireBullet reads the same ray after the swing has
                // been set up.
                aimRay = GetAimRay();
                base.characterDirection.forward = aimRay.direction;
                cooldown = 0f;

                // Gives 1, 2 or 3 because the upper bound is excluded. A 1 falls to default.
                int rand = UnityEngine.Random.RandomRangeInt(1, 4);
                bool isMoving = animator.GetBool("isMoving");
                bool isGrounded = animator.GetBool("isGrounded");
                switch (rand)
                {
                    case 2:
                        // Picks the full-body layer when standing on the ground, otherwise the two
                        // gesture layers.
                        if (!isMoving && isGrounded) PlayCrossfade("FullBody, Override", "GroundLight2", "GroundLight.playbackRate", maxCooldown, 0.05f);
                        else
                        {
                            PlayCrossfade("Gesture, Additive", "GroundLight2", "GroundLight.playbackRate", maxCooldown, 0.05f);
                            PlayCrossfade("Gesture, Override", "GroundLight2", "GroundLight.playbackRate", maxCooldown, 0.05f);
                        }
                        Util.PlaySound(EntityStates.Merc.Weapon.GroundLight2.slash1Sound, base.gameObject);
                        Transform groundLight2 = FindModelChild("GroundLight2");
                        if (groundLight2)
                        {
                            swingEffectInstance = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/MercSwordSlash.prefab").WaitForCompletion(), groundLight2);
                            ScaleParticleSystemDuration durationScaler2 = swingEffectInstance.GetComponent<ScaleParticleSystemDuration>();
                            if (durationScaler2)
                            {
                                // Keeps the slash effect at its authored length.
                                durationScaler2.newDuration = durationScaler2.initialDuration;
                            }
                        }
                        break;
                    case 3:
                        if (!isMoving && isGrounded) PlayCrossfade("FullBody, Override", "GroundLight3", "GroundLight.playbackRate", maxCooldown, 0.05f);
                        else
                        {
                            PlayCrossfade("Gesture, Additive", "GroundLight3", "GroundLight.playbackRate", maxCooldown, 0.05f);
                            PlayCrossfade("Gesture, Override", "GroundLight3", "GroundLight.playbackRate", maxCooldown, 0.05f);
                        }
                        Util.PlaySound(EntityStates.Merc.Weapon.GroundLight2.slash3Sound, base.gameObject);
                        Transform groundLight3 = FindModelChild("GroundLight3");
                        if (groundLight3)
                        {
                            // The third swing uses the combo finisher effect.
                            swingEffectInstance = UnityEngine.Object.Instantiate(EntityStates.Merc.Weapon.GroundLight2.comboFinisherSwingEffectPrefab, groundLight3);
                            ScaleParticleSystemDuration durationScaler3 = swingEffectInstance.GetComponent<ScaleParticleSystemDuration>();
                            if (durationScaler3)
                            {
                                durationScaler3.newDuration = durationScaler3.initialDuration;
                            }
                        }
                        break;
                    default:
                        if (!isMoving && isGrounded) PlayCrossfade("FullBody, Override", "GroundLight1", "GroundLight.playbackRate", maxCooldown, 0.05f);
                        else
                        {
                            PlayCrossfade("Gesture, Additive", "GroundLight1", "GroundLight.playbackRate", maxCooldown, 0.05f);
                            PlayCrossfade("Gesture, Override", "GroundLight1", "GroundLight.playbackRate", maxCooldown, 0.05f);
                        }
                        Util.PlaySound(EntityStates.Merc.Weapon.GroundLight2.slash1Sound, base.gameObject);
                        Transform groundLight1 = FindModelChild("GroundLight1");
                        if (groundLight1)
                        {
                            swingEffectInstance = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/MercSwordSlash.prefab").WaitForCompletion(), groundLight1);
                            ScaleParticleSystemDuration durationScaler1 = swingEffectInstance.GetComponent<ScaleParticleSystemDuration>();
                            if (durationScaler1)
                            {
                                durationScaler1.newDuration = durationScaler1.initialDuration;
                            }
                        }
                        break;
                }

                // Called after the swing setup, so the cut count drops once per accepted press.
                fireBullet();
            }

            // && binds tighter than ||, so this reads as (authority and no cuts left) or time
            // limit reached. With a budget of 3, the state leaves on the same tick as the third
            // cut, because cuts is checked right after fireBullet.
            if (base.isAuthority && cuts <= 0 || base.fixedAge >= Main.ParryBMDuration.Value)
            {
                // Leaving runs OnExit, which clears the camera request and the last effect.
                outer.SetNextStateToMain();
            }
        }

        public void fireBullet()
        {
            new BulletAttack
            {
                owner = base.gameObject,
                weapon = base.gameObject,
                origin = aimRay.origin,
                aimVector = aimRay.direction,
                bulletCount = 1u,
                procCoefficient = 1f,
                damage = base.characterBody.damage * Main.ParryBMDamage.Value,
                force = 3f,
                falloffModel = global::RoR2.BulletAttack.FalloffModel.DefaultBullet,
                isCrit = RollCrit(),
                HitEffectNormal = false,
                stopperMask = LayerIndex.world.mask,
                smartCollision = true,
                maxDistance = Main.ParryBMRange.Value,
                sniper = true,
                radius = 0.5f
            }.Fire();
            // Counted wherever this method runs, but the exit on an empty budget is taken only
            // with authority.
            cuts--;
        }

        public override void OnExit()
        {
            if (this.aimRequest != null)
            {
                this.aimRequest.Dispose();
            }
            if (swingEffectInstance)
            {
                Destroy(swingEffectInstance);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Pain ranks above PrioritySkill, so fewer kinds of interrupt can end this stance
            // early than the open-ended one.
            return InterruptPriority.Pain;
        }

    }
}

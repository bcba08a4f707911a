/*
 * Runs an open-ended cutting stance. Each fresh press of the primary skill input, at least 0.1 s
 * after the last one, turns the body to the aim, plays one of three random sword swings with its
 * sound and slash effect, and fires one short, wide bullet along the aim ray. OnEnter caches the
 * animator and asks for an over-the-shoulder camera. FixedUpdate keeps the timer and calls
 * fireBullet. OnExit releases the camera request and destroys the last slash effect. Nothing in
 * this class sets a next state, so the stance lasts until the state machine is sent elsewhere or
 * interrupted.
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
    class BladeMode : BaseState
    {
        /// <summary>
        /// Minimum seconds between cuts. It is also passed as the crossfade duration, so each swing
        /// animation is fitted to roughly the same span.
        /// </summary>
        float maxCooldown = 0.1f;
        Ray aimRay;
        CameraTargetParams.AimRequest aimRequest;
        /// <summary>
        /// Seconds since the last cut. It starts at 0, so the first cut is also held back until 0.1
        /// s after entering.
        /// </summary>
        float cooldown;
        Animator animator;
        /// <summary>
        /// Holds only the most recent slash effect. Each cut overwrites it, so OnExit destroys just
        /// that one.
        /// </summary>
        GameObject swingEffectInstance;

        public override void OnEnter()
        {
            animator = GetModelAnimator();
            // The handle is kept so OnExit can dispose it and drop this state's camera request.
            aimRequest = cameraTargetParams.RequestAimType(CameraTargetParams.AimType.OverTheShoulder);

            base.OnEnter();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            cooldown += Time.fixedDeltaTime;
            // justPressed is true only on the tick the input goes down, so holding the button
            // gives a single cut. With a 0.02 s fixed step, the timer reaches 0.1 after five
            // ticks.
            if (inputBank.skill1.justPressed && cooldown >= maxCooldown)
                fireBullet();
        }

        public void fireBullet()
        {
            // The ray is captured once here and reused by the bullet below, so the body's facing
            // and the shot share one direction.
            aimRay = GetAimRay();
            base.characterDirection.forward = aimRay.direction;
            cooldown = 0f;

            // Unity's integer range excludes the upper bound, so rand is 1, 2 or 3. A 1 falls to
            // default and plays the first swing.
            int rand = UnityEngine.Random.RandomRangeInt(1, 4);
            bool isMoving = animator.GetBool("isMoving");
            bool isGrounded = animator.GetBool("isGrounded");
            switch (rand)
            {
                case 2:
                    // Standing still on the ground plays the swing on the full-body layer.
                    // Otherwise it goes to the two gesture layers, leaving the rest of the body's
                    // animation to run.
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
                            // Setting the new duration to the initial one keeps the effect at its
                            // authored length rather than a scaled one.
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
                        // The third swing uses the combo finisher effect instead of the plain
                        // slash prefab used by the other two.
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

            // Fires one bullet with radius 0.5 and range 10, stopped only by world geometry.
            // Damage is the body's damage times 1, and crit is rolled per cut.
            new BulletAttack
            {
                owner = base.gameObject,
                weapon = base.gameObject,
                origin = aimRay.origin,
                aimVector = aimRay.direction,
                bulletCount = 1u,
                procCoefficient = 1f,
                damage = base.characterBody.damage * 1f,
                force = 3f,
                falloffModel = global::RoR2.BulletAttack.FalloffModel.DefaultBullet,
                isCrit = RollCrit(),
                HitEffectNormal = false,
                stopperMask = LayerIndex.world.mask,
                smartCollision = true,
                maxDistance = 10,
                sniper = true,
                radius = 0.5f
            }.Fire();
        }

        public override void OnExit()
        {
            if (this.aimRequest != null)
            {
                // Disposing the request removes this state's over-the-shoulder aim from the
                // camera.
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
            // While the stance runs, only interrupts of PrioritySkill or higher can replace it.
            return InterruptPriority.PrioritySkill;
        }

    }
}

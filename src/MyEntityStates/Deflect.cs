/*
 * Runs a short parry window. While it lasts, the server makes the body invincible, enemy
 * projectiles within range are turned along the aim and taken over, and the first enemy found
 * within range and 60 degrees of the aim is pushed into the Stuck state. A hit stops the body,
 * slows its animator and restarts the timer. When the window ends, the body goes into
 * BladeModeLimited after a hit, or back to the main state without one. OnExit removes the buff and
 * restores animator speed.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using R2API.Networking.Interfaces;
using R2API.Networking;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Skills;
using System.Linq;
using UnityEngine.AddressableAssets;
using RoR2.Projectile;

namespace RandomSkills.MyEntityStates
{
    class Deflect : BaseState
    {
        Animator animator;
        /// <summary>
        /// Window length at attack speed 1. OnEnter divides it by attack speed, so attack speed 2
        /// gives 0.25 s.
        /// </summary>
        float baseDuration = 0.5f;
        float duration;
        /// <summary>
        /// Set once a target is struck. It stops both the projectile scan and the target search for
        /// the rest of the state.
        /// </summary>
        bool hasHit;
        HurtBox hurtbox;
        
        public override void OnEnter()
        {
            animator = GetModelAnimator();

            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            if (NetworkServer.active)
            {
                // The buff is added only on the server, matching the server-only removal in
                // OnExit.
                base.characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
            bool isMoving = animator.GetBool("isMoving");
            bool isGrounded = animator.GetBool("isGrounded");
            // The swing crossfades over the whole window, so one swing fills it.
            if (!isMoving && isGrounded) PlayCrossfade("FullBody, Override", "GroundLight3", "GroundLight.playbackRate", duration, 0.05f);
            else
            {
                PlayCrossfade("Gesture, Additive", "GroundLight3", "GroundLight.playbackRate", duration, 0.05f);
                PlayCrossfade("Gesture, Override", "GroundLight3", "GroundLight.playbackRate", duration, 0.05f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Runs every tick until a hit, so projectiles that come into range later in the window
            // are caught as well.
            if (!hasHit)
            {
                List<ProjectileController> instances = InstanceTracker.GetInstancesList<ProjectileController>();
                Ray aimRay = GetAimRay();
                for (int i = 0; i < instances.Count; i++)
                {
                    ProjectileController projectileController = instances[i];
                    // ParryRange is a plain distance here, as in the BullseyeSearch below.
                    if (projectileController.cannotBeDeleted || projectileController.teamFilter.teamIndex == characterBody.master.teamIndex || (projectileController.transform.position - characterBody.corePosition).magnitude >= Main.ParryRange.Value) continue;
                    if (projectileController.rigidbody)
                    {
                        float magnitude = projectileController.rigidbody.velocity.magnitude;
                        // Keeps the projectile's speed but points it along the aim. A speed of 20
                        // with aim (0,0,1) gives velocity (0,0,20).
                        projectileController.rigidbody.velocity = new Vector3(aimRay.direction.x * magnitude, aimRay.direction.y * magnitude, aimRay.direction.z * magnitude);
                    }
                    projectileController.owner = characterBody.gameObject;
                    // After this, the team check above skips the projectile on later ticks, so
                    // each one is redirected only once.
                    projectileController.teamFilter.teamIndex = characterBody.master.teamIndex;
                    EffectManager.SpawnEffect(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/ImpactMercAssaulter.prefab").WaitForCompletion(), new EffectData
                    {
                        origin = projectileController.transform.position
                    }, true);
                }

                BullseyeSearch bullseyeSearch = new BullseyeSearch();
                // Candidates are hurt boxes on any team not protected from this body's team.
                bullseyeSearch.teamMaskFilter = TeamMask.GetUnprotectedTeams(base.teamComponent.teamIndex);
                bullseyeSearch.filterByLoS = true;
                bullseyeSearch.searchOrigin = aimRay.origin;
                bullseyeSearch.searchDirection = aimRay.direction;
                bullseyeSearch.sortMode = BullseyeSearch.SortMode.Angle;
                bullseyeSearch.maxDistanceFilter = Main.ParryRange.Value;
                // Only targets within 60 degrees of the aim are kept. Sorting by angle makes the
                // first result the one nearest the crosshair.
                bullseyeSearch.maxAngleFilter = 60;
                bullseyeSearch.RefreshCandidates();
                bullseyeSearch.FilterOutGameObject(base.gameObject);
                hurtbox = bullseyeSearch.GetResults().FirstOrDefault<HurtBox>();
                if (hurtbox)
                {
                    Vector3 pos = hurtbox.healthComponent.body.corePosition;
                    EffectManager.SpawnEffect(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/ImpactMercAssaulter.prefab").WaitForCompletion(), new EffectData
                    {
                        origin = pos
                    }, true);

                    Util.PlaySound(EntityStates.Merc.Weapon.GroundLight2.slash3Sound, base.gameObject);
                    Stuck stuck = new Stuck();
                    // The target's first state machine gets Stuck at Pain priority. A state whose
                    // minimum interrupt priority is above Pain is not replaced.
                    hurtbox.healthComponent.body.gameObject.GetComponent<EntityStateMachine>().SetInterruptState(stuck, InterruptPriority.Pain);
                    if (characterMotor)
                    {
                        characterMotor.velocity = Vector3.zero;
                    }
                    if (animator)
                    {
                        // Slows the animator to a tenth for the freeze. OnExit sets it back to 1.
                        animator.speed = 0.1f;
                    }
                    // Resetting the age restarts the full duration from the hit, so the freeze
                    // lasts one more window before leaving.
                    fixedAge = 0;
                    hasHit = true;
                }
            }

            if (hasHit)
            {
                if (characterMotor)
                {
                    // Zeroed every tick after a hit, so the body holds still for the rest of the
                    // state.
                    characterMotor.velocity = Vector3.zero;
                }
            }

            // Only the authority chooses the next state.
            if (fixedAge >= duration && isAuthority)
            {
                if (hasHit)
                {
                    outer.SetNextState(new BladeModeLimited());
                }
                else
                {
                    outer.SetNextStateToMain();
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if (NetworkServer.active)
            {
                base.characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            }

            if (animator)
            {
                animator.speed = 1f;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Pain keeps lower-priority interrupts from ending the parry window.
            return InterruptPriority.Pain;
        }
    }
}

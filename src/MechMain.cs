/*
 * Turns the body into a large mech form for as long as this main state runs. OnEnter swaps in a
 * Merc model at four times scale under a new model base. It also raises the camera, sets heavy
 * mass, stomping footsteps and glowing overlays, and overrides the primary and secondary skills.
 * OnExit resets the footsteps, scale, camera, mass, animator speed, skill overrides and overlays.
 * While the form is active the animator plays at half speed, jump works as timed flight, and
 * pressing the fourth skill returns to the main state.
 */
using RoR2;
using RoR2.Skills;
using System;
using R2API;
using EntityStates;
using UnityEngine;
using RoR2.ExpansionManagement;
using RoR2.Navigation;
using static RoR2.SurvivorMannequins.SurvivorMannequinSlotController;
using RoR2.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using RoR2.Artifacts;
using RoR2.Orbs;
using RoR2.Items;
using RoR2.Audio;
using RoR2.Projectile;
using EntityStates.Loader;
using RoR2.WwiseUtils;

namespace RandomSkills
{
    internal class MechMain : GenericCharacterMain
    {
        private Transform modelTransform;

        private FootstepHandler footstepHandler;

        private CameraTargetParams.AimRequest aimRequest;

        private Animator animator;

        /// <summary>
        /// Seconds of lift used since the body last touched the ground; flight is allowed while
        /// this stays below 3 per base jump.
        /// </summary>
        private float flightTimer = 0;
        private TemporaryOverlay temporaryOverlay2;
        private TemporaryOverlay temporaryOverlay;
        private GenericSkill primarySkillSlot;
        private GenericSkill secondarySkillSlot;
        /// <summary>
        /// Raises the ideal camera position by 8 units through a params override (priority 0.1,
        /// blended in over 0.2 s) and pushes an Aura aim request. Disposing the returned request
        /// runs the callback, which removes the request and blends the override out over 0.4 s, so
        /// one Dispose in OnExit undoes both.
        /// </summary>
        public CameraTargetParams.AimRequest AimRequest()
        {
            CharacterCameraParamsData paramsData = base.cameraTargetParams.cameraParams.data;
            paramsData.idealLocalCameraPos.value += new Vector3(0f, 8f, 0f);
            CameraTargetParams.CameraParamsOverrideHandle overrideHandle = base.cameraTargetParams.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest
            {
                cameraParamsData = paramsData,
                priority = 0.1f
            }, 0.2f);
            CameraTargetParams.AimRequest aimRequest = new(CameraTargetParams.AimType.Aura, delegate (CameraTargetParams.AimRequest aimRequest)
            {
                base.cameraTargetParams.RemoveRequest(aimRequest);
                base.cameraTargetParams.RemoveParamsOverride(overrideHandle, 0.4f);
            });
            base.cameraTargetParams.aimRequestStack.Add(aimRequest);
            return aimRequest;
        }
        public override void OnEnter()
        {
            // The model is rebuilt before base.OnEnter so the base state picks up the new Merc
            // model through the updated modelLocator. The old model base is destroyed, and a new
            // empty base is parented to the body at its position and rotation.
            Destroy(base.modelLocator.modelBaseTransform.gameObject);
            GameObject modelBase = new GameObject("Model Base");
            modelBase.transform.SetParent(gameObject.transform);
            modelBase.transform.SetPositionAndRotation(transform.position, transform.rotation);
            GameObject modelNew = UnityEngine.Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/MercBody").GetComponent<ModelLocator>().modelTransform.gameObject, modelBase.transform.position, modelBase.transform.rotation, modelBase.transform);
            base.modelLocator.modelTransform = modelNew.transform;
            base.modelLocator.modelBaseTransform = modelNew.transform;
            // The new base is what characterDirection turns, so turning the body rotates the
            // swapped model.
            base.characterDirection.targetTransform = modelBase.transform;
            base.OnEnter();
            modelTransform = base.GetModelTransform();
            // The instantiated copy comes from the Merc prefab, so its CharacterModel and
            // AimAnimator are pointed here at this body's CharacterBody, input bank and direction.
            modelTransform.gameObject.GetComponent<CharacterModel>().body = base.characterBody;
            modelTransform.gameObject.GetComponent<AimAnimator>().inputBank = base.inputBank;
            modelTransform.gameObject.GetComponent<AimAnimator>().directionComponent = base.characterDirection;
            footstepHandler = modelTransform.gameObject.GetComponent<FootstepHandler>();
            // Sets heavier footstep sounds and dust for the mech; OnExit puts back the standard
            // player footstep and dust.
            footstepHandler.baseFootstepString = "Play_moonBrother_step";
            footstepHandler.footstepDustPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Brother/BrotherFootstepDust.prefab").WaitForCompletion();
            aimRequest = AimRequest();
            animator = GetModelAnimator();
            // Mass and model scale are raised here; OnExit sets them to 100 and 1.
            base.characterMotor.mass = 1000;
            modelTransform.localScale = new Vector3(4, 4, 4);
            EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/omnieffect/omniexplosionvfxroboballdeath"), new EffectData
            {
                origin = base.characterBody.corePosition,
                scale = 20
            }, true);
            // The primary and secondary slots are overridden at Contextual priority, with this
            // state as the source. OnExit passes the same source, skill and priority to
            // UnsetSkillOverride to remove them. If the skillLocator or a slot is missing, that
            // slot is left untouched.
            primarySkillSlot = skillLocator ? skillLocator.primary : null;
            if (primarySkillSlot)
            {
                primarySkillSlot.SetSkillOverride(this, Main.CommandoMechM1, GenericSkill.SkillOverridePriority.Contextual);
            }
            secondarySkillSlot = skillLocator ? skillLocator.secondary : null;
            if (secondarySkillSlot)
            {
                secondarySkillSlot.SetSkillOverride(this, Main.CommandoMechM2, GenericSkill.SkillOverridePriority.Contextual);
            }
            temporaryOverlay = modelTransform.gameObject.AddComponent<TemporaryOverlay>();
            // Both glow overlays last 1,000,000 s, which keeps them for the whole form, and OnExit
            // destroys them directly.
            temporaryOverlay.duration = 1000000f;
            temporaryOverlay.animateShaderAlpha = true;
            temporaryOverlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            temporaryOverlay.destroyComponentOnEnd = true;
            temporaryOverlay.originalMaterial = LegacyResourcesAPI.Load<Material>("Materials/matHuntressFlashBright");
            temporaryOverlay.AddToCharacerModel(modelTransform.GetComponent<CharacterModel>());
            temporaryOverlay2 = modelTransform.gameObject.AddComponent<TemporaryOverlay>();
            temporaryOverlay2.duration = 1000000f;
            temporaryOverlay2.animateShaderAlpha = true;
            temporaryOverlay2.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            temporaryOverlay2.destroyComponentOnEnd = true;
            temporaryOverlay2.originalMaterial = LegacyResourcesAPI.Load<Material>("Materials/matHuntressFlashExpanded");
            temporaryOverlay2.AddToCharacerModel(modelTransform.GetComponent<CharacterModel>());
        }

        public override void OnExit()
        {
            base.OnExit();
            footstepHandler.baseFootstepString = "Play_player_footstep";
            footstepHandler.footstepDustPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/GenericFootstepDust.prefab").WaitForCompletion();
            EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/omnieffect/omniexplosionvfxroboballdeath"), new EffectData
            {
                origin = base.characterBody.corePosition,
                scale = 20
            }, true);
            modelTransform.localScale = new Vector3(1, 1, 1);
            // Dispose runs the removal callback built in AimRequest, which restores the camera.
            aimRequest?.Dispose();
            if (animator)
            {
                animator.speed = 1f;
            }
            base.characterMotor.mass = 100;
            if (primarySkillSlot)
            {
                primarySkillSlot.UnsetSkillOverride(this, Main.CommandoMechM1, GenericSkill.SkillOverridePriority.Contextual);
            }
            if (secondarySkillSlot)
            {
                secondarySkillSlot.UnsetSkillOverride(this, Main.CommandoMechM2, GenericSkill.SkillOverridePriority.Contextual);
            }
            Destroy(temporaryOverlay);
            Destroy(temporaryOverlay2);
        }

        public override void FixedUpdate()
        {
            // Animator speed is set to half on every tick, before base.FixedUpdate, and only
            // OnExit sets it back to 1.
            if (animator)
            {
                animator.speed = 0.5f;
            }
            base.FixedUpdate();
            // Pressing the fourth skill ends the mech form by switching to the main state, which
            // runs OnExit.
            if (base.inputBank.skill4.justPressed)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void ProcessJump()
        {
            // This method never calls base.ProcessJump, so holding jump gives powered lift instead
            // of a normal jump.
            if (hasCharacterMotor && base.characterBody)
            {
                if (base.characterMotor.isGrounded)
                {
                    // Landing refills the flight time. The timer only advances while jump is held,
                    // so short bursts add up until the body touches the ground.
                    flightTimer = 0;
                }
                if (base.inputBank.jump.down)
                {
                    // The lift budget is 3 s with baseJumpCount 1 and 6 s with 2. During lift,
                    // vertical speed is held at 0.4 * jumpPower, for example 6 units/s with
                    // jumpPower 15. The horizontal term is scaled by zero, so only y changes.
                    if (flightTimer < 3 * base.characterBody.baseJumpCount)
                    {
                        Vector3 moveVector = base.characterMotor.moveDirection;
                        moveVector.y = 0f;
                        float magnitude = moveVector.magnitude;
                        if (magnitude > 0f)
                        {
                            moveVector /= magnitude;
                        }
                        Vector3 liftVector = moveVector * base.characterBody.moveSpeed * 0f;
                        liftVector.y = base.characterBody.jumpPower * 0.4f;
                        base.characterMotor.Motor.ForceUnground();
                        base.characterMotor.velocity += liftVector;
                        base.characterMotor.velocity.y = liftVector.y;
                        flightTimer += Time.fixedDeltaTime;
                    }
                    else if (base.characterMotor.velocity.y < base.characterBody.jumpPower * -0.7f)
                    {
                        // Once the budget is spent, holding jump caps the descent: with jumpPower
                        // 15, a fall faster than 10.5 units/s is set to 4.5 units/s.
                        Vector3 moveVector = base.characterMotor.moveDirection;
                        moveVector.y = 0f;
                        float magnitude = moveVector.magnitude;
                        if (magnitude > 0f)
                        {
                            moveVector /= magnitude;
                        }
                        Vector3 fallVector = moveVector * base.characterBody.moveSpeed * 0f;
                        fallVector.y = base.characterBody.jumpPower * -0.3f;
                        base.characterMotor.Motor.ForceUnground();
                        base.characterMotor.velocity += fallVector;
                        base.characterMotor.velocity.y = fallVector.y;
                    }
                }
            }
        }
    }
}

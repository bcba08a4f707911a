/*
 * Gives the body a glide on its main state. A grounded jump works normally and starts a 0.5 s
 * delay. Once that delay runs out in the air, holding jump starts a glide whose speed rises when
 * aiming down and drops when aiming up, and releasing jump ends it with a forward boost.
 * EnterGlide and ExitGlide pair up the sound loop, the overlay and the feather effects, and OnExit
 * runs ExitGlide if the state is left mid-glide.
 */
using RoR2;
using UnityEngine;
using RoR2.Skills;
using UnityEngine.Networking;
using R2API;
using EntityStates.Loader;
using EntityStates.Croco;
using UnityEngine.AddressableAssets;
using EntityStates;

namespace RandomSkills
{
    class Glide : GenericCharacterMain
    {
        /// <summary>
        /// Glide speed along the aim direction; it is set when a glide starts and held at 5 or more
        /// while gliding.
        /// </summary>
        private float speed = 0f;

        private bool isGliding = false;

        /// <summary>
        /// Seconds left before a glide may start. A ground jump sets it to 0.5 and ExitGlide sets
        /// it to 3, and it counts down only while airborne and not gliding.
        /// </summary>
        private float glideCooldown = 0f;

        private Transform modelTransform;

        private TemporaryOverlay temporaryOverlay;

        public override void OnEnter()
        {
            base.OnEnter();
            // Fall damage is ignored for as long as the body runs this state.
            base.characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            characterBody.baseJumpCount = 1;
            modelTransform = base.GetModelTransform();
        }

        public override void ProcessJump()
        {
            if (base.characterMotor.isGrounded)
            {
                glideCooldown = 0.5f;
                if (isGliding)
                {
                    ExitGlide();
                }
                base.ProcessJump();
            }
            else if (hasCharacterMotor && base.characterBody)
            {
                if (isGliding)
                {
                    if (base.inputBank.jump.down)
                    {
                        // Speed changes by -(40 * aim y + 3) per second. Aiming level loses 3/s,
                        // aiming halfway down (y = -0.5) gains 17/s, and aiming halfway up (y =
                        // 0.5) loses 23/s.
                        speed -= (40 * GetAimRay().direction.y + 3) * Time.fixedDeltaTime;
                        base.characterMotor.velocity = GetAimRay().direction * speed;
                        // At the floor of 5 the body drifts along the aim at 5 units/s with an
                        // extra drop of 6 * fixedDeltaTime on y. The drop does not pile up,
                        // because the velocity is rebuilt from the aim on every call.
                        if (speed <= 5)
                        {
                            characterMotor.velocity = GetAimRay().direction * 5;
                            characterMotor.velocity.y -= 6 * Time.fixedDeltaTime;
                            speed = 5;
                        }
                    }
                    else
                    {
                        ExitGlide();
                    }
                }
                else
                {
                    glideCooldown -= Time.fixedDeltaTime;
                    if (base.inputBank.jump.down && glideCooldown <= 0)
                    {
                        EnterGlide();
                    }
                }
            }
        }

        private void ExitGlide()
        {
            // Ending a glide in the air launches the body along the aim at glide speed plus 20; a
            // grounded exit skips this boost.
            if (!isGrounded)
            {
                base.characterMotor.velocity = GetAimRay().direction * (speed + 20);
            }
            isGliding = false;
            // After a glide ends the next one waits 3 s, unless a landing and jump reset the wait
            // to 0.5.
            glideCooldown = 3;
            EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/FeatherEffect"), new EffectData
            {
                origin = base.characterBody.footPosition
            }, true);
            Util.PlaySound(BaseLeap.soundLoopStopEvent, base.gameObject);
            EntityState.Destroy(temporaryOverlay);
            PlayAnimation("FullBody, Override", "EvisLoopExit");
        }

        private void EnterGlide()
        {
            isGliding = true;
            // The glide starts 20 faster than the current motion: falling at 10 units/s gives
            // speed 30.
            speed = characterMotor.velocity.magnitude + 20;
            EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/FeatherEffect"), new EffectData
            {
                origin = base.characterBody.footPosition
            }, true);
            Util.PlaySound(BaseLeap.leapSoundString, base.gameObject);
            Util.PlaySound(BaseLeap.soundLoopStartEvent, base.gameObject);
            base.PlayCrossfade("FullBody, Override", "AssaulterLoop", 0.1f);
            temporaryOverlay = modelTransform.gameObject.AddComponent<TemporaryOverlay>();
            // The overlay lasts 1000 s, and ExitGlide destroys it when the glide ends.
            temporaryOverlay.duration = 1000f;
            temporaryOverlay.animateShaderAlpha = true;
            temporaryOverlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            temporaryOverlay.destroyComponentOnEnd = true;
            temporaryOverlay.originalMaterial = LegacyResourcesAPI.Load<Material>("Materials/matMercEnergized");
            temporaryOverlay.AddToCharacerModel(modelTransform.GetComponent<CharacterModel>());
        }

        private void Stomp()
        {
            EffectManager.SpawnEffect(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/FallBoots/BootShockwave.prefab").WaitForCompletion(), new EffectData
            {
                origin = base.characterBody.footPosition,
                scale = speed * 2
            }, false);
            // Blast size and damage scale with glide speed. At speed 10 the radius is 20 and the
            // base damage is 20 times the body's damage, and the shockwave effect uses the same
            // scale.
            new BlastAttack
            {
                baseDamage = base.characterBody.damage * 2 * speed,
                radius = speed * 2,
                baseForce = 3000,
                bonusForce = Vector3.up * 1000,
                position = base.characterBody.footPosition,
                attacker = base.gameObject,
                procCoefficient = 1,
                damageType = DamageType.Stun1s | DamageType.BonusToLowHealth,
                teamIndex = characterBody.teamComponent.teamIndex,
                inflictor = base.gameObject,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
            isGliding = false;
            EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/FeatherEffect"), new EffectData
            {
                origin = base.characterBody.footPosition
            }, true);
        }

        public override void OnExit()
        {
            // Leaving the state mid-glide still stops the sound loop, removes the overlay and
            // plays the exit animation.
            if (isGliding)
            {
                ExitGlide();
            }
            base.OnExit();
        }
    }
}

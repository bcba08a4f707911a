/*
 * Turns a held jump into a hover for the character's main state: in the air, holding jump caps the
 * fall speed and shows the sprint jet effects. OnEnter takes the first three
 * SprintEffectController components on the model. UpdateAnimationParameters forces their loop
 * objects on while hovering and hands them back to the controllers otherwise. ProcessJump allows
 * only ground jumps and applies the fall cap.
 */
using System.Linq;
using RoR2;
using EntityStates;
using EntityStates.Croco;
using RoR2.Skills;
using UnityEngine;
using EntityStates.Scrap;
using RoR2.CharacterAI;
using EntityStates.Huntress;
using UnityEngine.AddressableAssets;
using EntityStates.Treebot.TreebotFruit;
using EntityStates.Jellyfish.JellyNova;
using UnityEngine.Networking;
using EntityStates.BrotherMonster;
using RoR2.ExpansionManagement;
using RoR2.Audio;
using R2API;
using RoR2.UI;
using RoR2.Navigation;
using static RoR2.SurvivorMannequins.SurvivorMannequinSlotController;
using UnityEngine.ResourceManagement.AsyncOperations;
using RoR2.Networking;

namespace RandomSkills
{
    public class EngiJetpack : GenericCharacterMain
    {
        /// <summary>
        /// OnEnter fills these three from indexes 0, 1 and 2 of the model's SprintEffectController
        /// list, and ElementAtOrDefault gives null for an index past the end, so the model needs at
        /// least three such components.
        /// </summary>
        public SprintEffectController JetpackSound;
        public SprintEffectController Jetpack1;
        public SprintEffectController Jetpack2;

        public override void OnEnter()
        {
            base.OnEnter();

            JetpackSound = base.modelLocator.modelTransform.gameObject.GetComponents<SprintEffectController>().ToList().ElementAtOrDefault(0);
            Jetpack1 = base.modelLocator.modelTransform.gameObject.GetComponents<SprintEffectController>().ToList().ElementAtOrDefault(1);
            Jetpack2 = base.modelLocator.modelTransform.gameObject.GetComponents<SprintEffectController>().ToList().ElementAtOrDefault(2);
        }

        public override void UpdateAnimationParameters()
        {
            base.UpdateAnimationParameters();
            if (!base.isGrounded && base.inputBank.jump.down)
            {
                // While hovering, the animator is told the body is grounded and sprinting, so the
                // sprint pose plays in mid air; upSpeed follows vertical velocity with 0.1 s
                // damping.
                base.modelAnimator.SetFloat(AnimationParameters.upSpeed, base.estimatedVelocity.y, 0.1f, Time.deltaTime);
                base.modelAnimator.SetBool(AnimationParameters.isGrounded, value: true);
                base.modelAnimator.SetBool(AnimationParameters.isSprinting, value: true);
                if (!JetpackSound.loopRootObject.active)
                {
                    // Each loop object is switched on once, and its controller is disabled
                    // straight after, so that controller's own updates stop running while jump is
                    // held.
                    JetpackSound.loopRootObject.SetActive(true);
                    JetpackSound.enabled = false;
                }
                if (!Jetpack1.loopRootObject.active)
                {
                    Jetpack1.loopRootObject.SetActive(true);
                    Jetpack1.enabled = false;
                }
                if (!Jetpack2.loopRootObject.active)
                {
                    Jetpack2.loopRootObject.SetActive(true);
                    Jetpack2.enabled = false;
                }
            }
            else
            {
                // Outside the hover the controllers are enabled again and manage their loop
                // objects themselves.
                JetpackSound.enabled = true;
                Jetpack1.enabled = true;
                Jetpack2.enabled = true;
            }
        }

        public override void ProcessJump()
        {
            // Only a grounded jump reaches the base jump logic, so there are no air jumps; holding
            // jump in the air slows the fall instead.
            if (base.isGrounded)
            {
                base.ProcessJump();
            }
            if (hasCharacterMotor && base.characterBody)
            {
                if (base.inputBank.jump.down)
                {
                    // Fall cap: with jumpPower 15, a fall faster than 3 units/s (velocity.y below
                    // -3) is set to exactly -4.5. The horizontal part of fallVector is scaled by
                    // zero, so the addition changes only y, which the next line then overwrites,
                    // and horizontal speed is kept.
                    if (base.characterMotor.velocity.y < base.characterBody.jumpPower * -0.2f)
                    {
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

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}

/*
 * Freeze state that lasts ParryStunDuration seconds. On entry it plays the body's bark sound,
 * slows the model animator to a tenth of its speed, stops sprinting and zeroes movement. Each tick
 * it keeps velocity at zero and time at half speed. OnExit restores the animator speed and the
 * time scale.
 */
using UnityEngine;
using RoR2;
using EntityStates;

using UnityEngine.AddressableAssets;

namespace RandomSkills.MyEntityStates
{
    internal class Stuck : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (base.sfxLocator && base.sfxLocator.barkSound != "")
            {
                    Util.PlaySound(base.sfxLocator.barkSound, base.gameObject);
            }

            this.animator = base.GetModelAnimator();
            if (this.animator)
            {
                this.animator.speed = 0.1f;
            }

            if ( base.characterBody)
            {
                base.characterBody.isSprinting = false;
            }

            if (base.characterDirection)
            {
                // Facing is held at the current forward direction, so the body does not turn while
                // it is stuck.
                base.characterDirection.moveVector = base.characterDirection.forward;
            }

            if (base.rigidbodyMotor)
            {
                base.rigidbodyMotor.moveVector = new Vector3(0,0,0);
            }

            if (base.characterMotor)
            {
                base.characterMotor.velocity = new Vector3(0, 0, 0);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Time.timeScale is global, so the whole game runs at half speed while this state is
            // active. The value is set again on every tick.
            Time.timeScale = 0.5f;
            if (base.characterMotor)
            {
                base.characterMotor.velocity = new Vector3(0, 0, 0);
            }
            
            // Only the authority ends the state, once fixedAge reaches the duration.
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
            }

        }

        public override void OnExit()
        {
            if (this.animator)
            {
                this.animator.speed = 1f;
            }

            base.OnExit();
            // The time scale is reset after base.OnExit, to 1 and not to any earlier value.
            Time.timeScale = 1f;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only states at Pain priority or above can interrupt this one.
            return InterruptPriority.Pain;
        }

        /// <summary>
        /// The duration is read from config when each state object is created.
        /// </summary>
        public float duration = Main.ParryStunDuration.Value;

        private Animator animator;
    }
}

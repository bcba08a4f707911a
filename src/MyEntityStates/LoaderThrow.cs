/*
 * Throws whatever LoaderGrab passed in through baby, then waits out a short swing before returning
 * to the main state. On entry, the held object is unparented, its isBaby marker is removed, and it
 * gets an isProjectile owned by the thrower. Its velocity is set along the aim ray, either at the
 * configured speed or scaled by its mass when the mass option is on.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;
using R2API.Networking;
using EntityStates;

namespace RandomSkills.MyEntityStates
{
    public class LoaderThrow : BaseState
    {
        private float baseDuration = 0.5f;
        private float duration;
        /// <summary>
        /// Set by LoaderGrab before this state starts. If it is null, the state only plays the
        /// swing.
        /// </summary>
        public GameObject baby;

        public override void OnEnter()
        {
            base.OnEnter();
            this.duration = this.baseDuration / this.attackSpeedStat;
            base.PlayCrossfade("Gesture, Additive", "SwingFistRight", "SwingFist.playbackRate", duration, 0.1f);
            base.PlayCrossfade("Gesture, Override", "SwingFistRight", "SwingFist.playbackRate", this.duration, 0.1f);
            Util.PlaySound("Play_loader_m1_swing", base.gameObject);
            if (baby)
            {
                // Currently holding a baby in your hand!
                baby.transform.parent = null;
                baby.GetComponent<isBaby>().enabled = false;
                EntityState.Destroy(baby.GetComponent<isBaby>());
                // The projectile component records the thrower as its owner.
                isProjectile newProj = baby.AddComponent<isProjectile>();
                newProj.owner = base.characterBody.gameObject;
                if (Main.ThrowAffectedByMass.Value)
                {
                    CharacterMotor motor = baby.GetComponent<CharacterMotor>();
                    if (motor)
                    {
                        // Mass comes from the thrown body's motor. For mass 100 the factor is 1
                        // - 1/2 = 0.5; for mass 50 it is 0.
                        motor.velocity = base.GetAimRay().direction * Main.ThrowSpeed.Value *  (1 - (1/(motor.mass /50)));
                    }
                    // Rigidbody targets keep at least half the speed. Mass 100 gives the full
                    // ThrowSpeed, mass 200 gives 0.75 of it, and mass 50 gives 1.5 of it.
                    RigidbodyMotor rigidbodyMotor = baby.GetComponent<RigidbodyMotor>();
                    if (rigidbodyMotor)
                    {
                        rigidbodyMotor.rigid.velocity = base.GetAimRay().direction * (Main.ThrowSpeed.Value/2 + (Main.ThrowSpeed.Value / 2) * (1 / (rigidbodyMotor.rigid.mass / 100)));
                    }
                }
                else
                {
                    CharacterMotor motor = baby.GetComponent<CharacterMotor>();
                    if (motor)
                    {
                        // Without the mass option, every thrown body gets the same configured
                        // speed along the aim ray.
                        motor.velocity = base.GetAimRay().direction * Main.ThrowSpeed.Value;
                    }
                    RigidbodyMotor rigidbodyMotor = baby.GetComponent<RigidbodyMotor>();
                    if (rigidbodyMotor)
                    {
                        rigidbodyMotor.rigid.velocity = base.GetAimRay().direction * Main.ThrowSpeed.Value;
                    }
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority ends the state once the attack-speed-scaled duration has passed.
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
                return;
            }
        }
    }
}

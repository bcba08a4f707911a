/*
 * Replaces the main state's jump handling with timed thrust. While jump is held, the body is
 * lifted at jump power and pushed along its move direction until flightTimer reaches the body's
 * baseJumpCount, read as seconds. After that, holding jump only limits how fast the body falls.
 * Landing resets the timer, and a model child named JetOn is shown while jump is held and hidden
 * otherwise.
 */
using RoR2;
using UnityEngine;

namespace RandomSkills
{
    public class JetpackReal : EntityStates.GenericCharacterMain
    {
        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void ProcessJump()
        {
            // Without a motor or body, all jump handling is skipped, including the JetOn toggle.
            if (hasCharacterMotor && base.characterBody)
            {

                if (base.characterMotor.isGrounded)
                {
                    // Touching the ground refills the whole thrust budget.
                    flightTimer = 0;
                }

                Transform JetObj = base.FindModelChild("JetOn");

                if (base.inputBank.jump.down)
                {
                    // With baseJumpCount 2 and a 0.02 s tick, thrust lasts 100 ticks.
                    if (flightTimer < base.characterBody.baseJumpCount)
                    {
                        Vector3 pushVec = base.characterMotor.moveDirection;
                        pushVec.y = 0;
                        float mag = pushVec.magnitude;
                        // Normalizing makes the push independent of stick tilt. A zero vector is
                        // left as it is, which avoids dividing by zero.
                        if (mag > 0) pushVec /= mag;

                        Vector3 veloc = pushVec * (base.characterBody.moveSpeed * 0.1f );
                        veloc.y = base.characterBody.jumpPower * 1f;

                        // Ungrounding makes the motor treat the body as airborne this tick, so the
                        // lift is not cancelled by ground handling.
                        base.characterMotor.Motor.ForceUnground();

                        // The horizontal part builds up each tick while vertical speed is
                        // overwritten, so the climb holds at jumpPower instead of speeding up.
                        base.characterMotor.velocity += veloc;
                        base.characterMotor.velocity.y = veloc.y;

                        flightTimer += Time.fixedDeltaTime;
                    }
                    else
                    {
                        // Once the budget is spent, a fall faster than half jump power is clamped
                        // to 0.3 of it. For example, with jumpPower 15, anything below -7.5
                        // becomes -4.5.
                        if (base.characterMotor.velocity.y < base.characterBody.jumpPower * -0.5f)
                        {
                            Vector3 pushVec = base.characterMotor.moveDirection;
                            pushVec.y = 0;
                            float mag = pushVec.magnitude;
                            if (mag > 0) pushVec /= mag;

                            Vector3 veloc = pushVec * (base.characterBody.moveSpeed * 0);
                            veloc.y = base.characterBody.jumpPower * -0.3f ;


                            base.characterMotor.Motor.ForceUnground();

                            base.characterMotor.velocity += veloc;
                            base.characterMotor.velocity.y = veloc.y;
                        }
                    }

                    if (JetObj)
                    {
                        JetObj.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (JetObj)
                    {
                        JetObj.gameObject.SetActive(false);
                    }
                }
                
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        /// <summary>
        /// Seconds of thrust used since the body was last grounded.
        /// </summary>
        private float flightTimer = 0;
    }
}

/*
 * Held beam skill state that pulls nearby bodies toward a point in front of the aim and damages
 * along a short beam. OnEnter attaches a laser effect to the pistol muzzle. Each tick while
 * primary is held, FixedUpdate moves the beam end to the aim hit within 10 m. Every duration
 * seconds, the server pulls non-boss bodies within 10 m of a point up to 9 m out, and then
 * FireBullet fires a short hitscan. Releasing primary returns to main, and OnExit removes the beam
 * effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using EntityStates;
using UnityEngine.AddressableAssets;

namespace RandomSkills.MyEntityStates
{
    public class VacuumLaser : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            // Example: at attack speed 1.4 the duration is 0.14 / 1.4 = 0.1 s, which gives about
            // ten pulses per second.
            this.duration = 0.14f / this.attackSpeedStat;
            this.aimRay = base.GetAimRay();
            base.StartAimMode(this.aimRay, 3f, false);
            
            this.PlayAnimation("Gesture, Override", "FirePistol");
            this.modelTransform = base.GetModelTransform();
            if (this.modelTransform)
            {
                ChildLocator childLocator = this.modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    // The effect is parented to the MuzzlePistol child so it follows the hand.
                    // FixedUpdate moves its LaserEnd child.
                    this.laserEffectInstance = UnityEngine.Object.Instantiate<GameObject>(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/LaserEngiTurret.prefab").WaitForCompletion(), childLocator.FindChild("MuzzlePistol").position, childLocator.FindChild("MuzzlePistol").rotation, childLocator.FindChild("MuzzlePistol"));
                    this.laserEffectInstanceEndTransform = laserEffectInstance.GetComponent<ChildLocator>().FindChild("LaserEnd");
                }
            }
        }

        private void FireBullet()
        {
            this.aimRay = base.GetAimRay();
            string muzzleName = "MuzzlePistol";
            if (base.isAuthority)
            {
                // Only the authority fires the bullet. It has zero spread, 0.7 × damage, 0.4 proc
                // and a radius of 1, reaches 10 m and is stopped by world geometry.
                new BulletAttack
                {
                    owner = base.gameObject,
                    weapon = base.gameObject,
                    origin = this.aimRay.origin,
                    aimVector = this.aimRay.direction,
                    muzzleName = muzzleName,
                    minSpread = 0f,
                    maxSpread = 0f,
                    damage = 0.7f * this.damageStat,
                    procCoefficient = 0.4f,
                    force = 0f,
                    isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
                    radius = 1f,
                    smartCollision = true,
                    maxDistance = 10f,
                    stopperMask = LayerIndex.world.collisionMask
                }.Fire();
            }
            // The duration is recomputed after each shot, so attack speed changes made during a
            // hold apply to the next interval.
            this.duration = 0.14f / this.attackSpeedStat;
            base.StartAimMode(this.aimRay, 3f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            timer += Time.fixedDeltaTime;
            if (this.inputBank.skill1.down)
            {
                RaycastHit raycastHit;
                // The beam end stops at the first world or entity hit within 10 m. Otherwise it
                // sits 10 m along the aim.
                if (Util.CharacterRaycast(base.gameObject, base.GetAimRay(), out raycastHit, 10f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.UseGlobal))
                {
                    this.laserEffectInstanceEndTransform.position = raycastHit.point;
                }
                else
                {
                    this.laserEffectInstanceEndTransform.position = base.GetAimRay().direction * 10f + base.GetAimRay().origin;
                }

                if (timer >= duration)
                {
                    Vector3 pullPoint;
                    RaycastHit pullHit;
                    // The pull point checks world geometry only, out to 9 m, so it lands on walls
                    // or just inside the 10 m beam length.
                    if (Util.CharacterRaycast(base.gameObject, base.GetAimRay(), out pullHit, 9f, LayerIndex.world.mask, QueryTriggerInteraction.UseGlobal))
                    {
                        pullPoint = pullHit.point;
                    }
                    else
                    {
                        pullPoint = base.GetAimRay().direction * 9f + base.GetAimRay().origin;
                    }
                    // The pull force is applied only on the server. Clients only update the beam
                    // and fire the bullet.
                    if (NetworkServer.active)
                    {
                        BullseyeSearch bullseyeSearch = new BullseyeSearch();
                        bullseyeSearch.teamMaskFilter = TeamMask.all;
                        // A 1000° angle limit is wider than any cone, so the search has no
                        // direction. It only keeps targets within 10 m of the pull point, on any
                        // team and without line of sight.
                        bullseyeSearch.maxAngleFilter = 1000f;
                        bullseyeSearch.maxDistanceFilter = 10;
                        bullseyeSearch.searchOrigin = pullPoint;
                        bullseyeSearch.sortMode = BullseyeSearch.SortMode.Distance;
                        bullseyeSearch.filterByLoS = false;
                        bullseyeSearch.RefreshCandidates();
                        bullseyeSearch.FilterOutGameObject(base.gameObject);
                        // Invalid hurtboxes are dropped, and only one hurtbox per entity is kept,
                        // so each body is pulled at most once per pulse.
                        IEnumerable<HurtBox> hurtBoxes = bullseyeSearch.GetResults().Where(Util.IsValid).Distinct(default(HurtBox.EntityEqualityComparer));
                        TeamIndex team = base.GetTeam();
                        foreach (HurtBox hurtBox in hurtBoxes)
                        {
                            // FriendlyFireManager decides whether bodies on the caster's own team
                            // are affected.
                            if (FriendlyFireManager.ShouldSplashHitProceed(hurtBox.healthComponent, team))
                            {
                                CharacterBody body = hurtBox.healthComponent.body;
                                if (body && !body.isBoss)
                                {


                                    Debug.Log("body name = " + body.name);

                                    Vector3 toBody = hurtBox.transform.position - pullPoint;

                                    float magnitude = toBody.magnitude;
                                    Vector3 normalized = toBody / magnitude;
                                    // A body with neither a motor nor a rigidbody uses a mass of
                                    // 1. The existing velocity is zeroed so the pull starts from
                                    // rest.
                                    float mass = 1f;
                                    if (body.characterMotor)
                                    {
                                        Debug.Log("found motor");
                                        mass = body.characterMotor.mass;
                                        body.characterMotor.velocity *= 0f;
                                    }
                                    else if (body.rigidbody)
                                    {
                                        Debug.Log("found rigid motor");
                                        mass = body.rigidbody.mass;
                                        body.rigidbody.velocity *= 0f;
                                    }
                                    Debug.Log("triggering recalc stats");
                                    // Stats are recalculated first so that body.acceleration is
                                    // current.
                                    body.RecalculateStats();
                                    
                                    Debug.Log("getting acceleration");
                                    float acceleration = body.acceleration;

                                    Debug.Log("calculating force");
                                    Vector3 pullVelocity = normalized;

                                    // Mathf.Abs(0 - magnitude) is just the distance, and Sign(0 -
                                    // magnitude) is -1 for any distance above zero. The speed is
                                    // therefore negated, and the velocity points from the body
                                    // back toward pullPoint. CalculateInitialYSpeedForHeight
                                    // treats the distance as a height and the body's acceleration
                                    // as the deceleration.
                                    float pullSpeed =
                                        Trajectory.CalculateInitialYSpeedForHeight(
                                            Mathf.Abs(0f - magnitude), -acceleration) * Mathf.Sign(0f - magnitude);
                                    pullVelocity *= pullSpeed;

                                    Debug.Log("applying force");
                                    // The wanted velocity is scaled by the body's mass before it
                                    // is applied as a force.
                                    hurtBox.healthComponent.TakeDamageForce(pullVelocity * mass, true, true);
                                    Debug.Log("Done.");

                                }
                            }
                        }
                    }
                    // The bullet fires after the pull in the same tick, and the timer restarts the
                    // interval.
                    FireBullet();
                    timer = 0f;
                }
            }

            // The exit check uses the latest computed interval. Only the authority ends the state
            // once primary is released.
            if (base.fixedAge >= this.duration  && base.isAuthority && !base.inputBank.skill1.down)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {

            base.OnExit();
            if (this.laserEffectInstance)
            {
                UnityEngine.Object.Destroy(this.laserEffectInstance);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
        /// <summary>
        /// Seconds since the last pulse and shot.
        /// </summary>
        public float timer = 0f;
        private float duration;

        private Animator modelAnimator;

        private Transform modelTransform;

        private Ray aimRay;

        private GameObject laserEffectInstance;
        private Transform laserEffectInstanceEndTransform;
    }
}

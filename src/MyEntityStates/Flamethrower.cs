using System;
using EntityStates.Toolbot;
using RoR2;
using EntityStates;
using UnityEngine.Networking;
using UnityEngine;
using EntityStates.Merc.Weapon;
using System.Linq;
using UnityEngine.AddressableAssets;
using EntityStates.Huntress;
using EntityStates.Mage.Weapon;

namespace RandomSkills.MyEntityStates
{
    /// <summary>
    /// Flamethrower held on primary. It fires fast short-range igniting shots, builds up Overheat
    /// on its user, and once Overheat is at 10 or more it burns the user.
    /// </summary>
    public class Flamethrower : BaseToolbotPrimarySkillState
    {
        public override string baseMuzzleName
        {
            get
            {
                return BaseNailgunState.muzzleName;
            }
        }

        private float charge = 0f;

        // Declare duration as float
        private float duration;
        private Animator modelAnimator;

        // Declare modelTransform as Transform
        private Transform modelTransform;
        // Declare aimRay as Ray
        private Ray aimRay;

        // Declare flamethrowerTransform as Transform
        private Transform flamethrowerTransform;

        /// <summary>
        /// Starts at 10 so the effect spawns on the first held frame.
        /// </summary>
        public float fireReset = 10f;

        private bool hasCharged;

        private float fireTimer;

        private ChildLocator childLocator;

        // Override the OnEnter method
        public override void OnEnter()
        {
            // Call the OnEnter method of the base class
            base.OnEnter();
            // Set the duration to the inverse of the attack speed
            this.duration = 1f / this.attackSpeedStat;
            // Set the aimRay to the base aim ray
            this.aimRay = base.GetAimRay();
            // Start the aim mode with the aim ray, a parameter of 3f, and false as the parameters
            base.StartAimMode(this.aimRay, 3f, false);
            // Set the modelTransform to the modelTransform of the modelLocator of the component
            this.modelTransform = base.GetComponent<ModelLocator>().modelTransform;
            childLocator = modelTransform.GetComponent<ChildLocator>();
        }

        // Define the FireBullet function
        private void FireBullet()
        {
            // Below 10 stacks, each shot has a 40% chance to add a 3 s Overheat stack. At 10 or
            // more, every shot burns the user for 5% of max health and still adds a stack, so
            // holding the trigger keeps the self-damage going.
            float overheatCount = base.characterBody.GetBuffCount(RoR2Content.Buffs.Overheat);
            if (overheatCount < 10)
            {
                if (Util.CheckRoll(40))
                {
                    base.characterBody.AddTimedBuff(RoR2Content.Buffs.Overheat, 3f);
                }
            }
            else
            {
                InflictDotInfo inflictDotInfo = new InflictDotInfo
                {
                    attackerObject = base.gameObject,
                    victimObject = base.gameObject,
                    totalDamage = (base.characterBody.maxHealth * 0.05f),
                    damageMultiplier = 3f,
                    dotIndex = DotController.DotIndex.Burn
                };
                DotController.InflictDot(ref inflictDotInfo);
                base.characterBody.AddTimedBuff(RoR2Content.Buffs.Overheat, 3f);
            }

            base.StartAimMode(this.aimRay, 3f, false);
            if (!base.isInDualWield)
            {
                PlayAnimation("Gesture, Additive", "FireNailgun");
            }

            this.aimRay = base.GetAimRay();
            if (base.isAuthority)
            {
                new BulletAttack
                {
                    owner = base.gameObject,
                    weapon = base.gameObject,
                    origin = this.aimRay.origin,
                    aimVector = this.aimRay.direction,
                    minSpread = 0f,
                    maxSpread = 0f,
                    damage = (0.6f * this.damageStat) * (1f + Mathf.Min(10, overheatCount) * 0.1f),
                    procCoefficient = 0.2f,
                    force = 0f,
                    muzzleName = "MuzzleNailgun",
                    hitEffectPrefab = EntityStates.Mage.Weapon.Flamethrower.impactEffectPrefab,
                    isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
                    radius = 1f,
                    smartCollision = true,
                    damageType = DamageType.IgniteOnHit,
                    stopperMask = LayerIndex.world.collisionMask,
                    maxDistance = 20f,
                }.Fire();
            }
            
        }

        // Define the FixedUpdate function
        public override void FixedUpdate()
        {
            // Call the FixedUpdate function of the base class
            base.FixedUpdate();

            // The button must be held for about 0.1 s before firing starts, so a quick tap fires
            // nothing.
            if (inputBank.skill1.down && !hasCharged)
            {
                if (charge >= 0.1f)
                {
                    hasCharged = true;
                }
                else
                {
                    charge += Time.fixedDeltaTime;
                }
            }

            fireReset += Time.fixedDeltaTime;

            if (inputBank.skill1.down && hasCharged)
            {
                fireTimer += Time.fixedDeltaTime;

                // The flame visual is rebuilt every 3 s while held. The old one is destroyed first
                // so only one exists at a time.
                if (fireReset >= 3f)
                {
                    fireReset = 0f;

                    if (flamethrowerTransform)
                    {
                        Destroy(flamethrowerTransform.gameObject);
                    }
                    Transform location = childLocator.FindChild("MuzzleNailgun");
                    flamethrowerTransform = UnityEngine.Object.Instantiate<GameObject>(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Drones/DroneFlamethrowerEffect.prefab").WaitForCompletion(), location).transform;
                    flamethrowerTransform.forward = base.GetAimRay().direction;
                    Util.PlaySound("Play_lemurianBruiser_m2_shoot", base.gameObject);
                }
            }
            // A shot fires about every duration/9 seconds. For example, 1 attack speed gives about
            // 9 shots per second, and 2 gives about 18.
            if (inputBank.skill1.down && hasCharged && fireTimer > (duration / 9f))
            {
                fireTimer = 0f;
                FireBullet();
            }
            // Check if this instance is the authority
            if (base.isAuthority)
            {
                // Check if the input is no longer down
                if (!base.inputBank.skill1.down)
                {
                    // Set the next state to the main state
                    this.outer.SetNextStateToMain();
                    return;
                }
            }
        }
        // Override the OnExit method
        public override void OnExit()
        {
            base.OnExit();
            if (flamethrowerTransform)
            {
                Destroy(flamethrowerTransform.gameObject);
            }
            // Play the Play_lemurianBruiser_m2_end sound
            Util.PlaySound("Play_lemurianBruiser_m2_end", base.gameObject);
        }

        // Override the GetMinimumInterruptPriority method
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Return InterruptPriority.Skill
            return InterruptPriority.Skill;
        }
    }
}

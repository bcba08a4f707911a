/*
 * Runs a spinning area attack that borrows the Huntress glaive-throw timing, sound, hop and hand
 * charge effect. OnEnter sets a spin budget from config times attack speed and attaches the charge
 * effect. Each FixedUpdate fades a lift force and spends one spin whenever the animator's fire
 * curve is positive. When the duration runs out on the authority, any unspent spins fire in a
 * single frame before returning to the main state. Each spin is DoASpin: slash effects rotated by
 * the remaining count, plus one blast around the body.
 */
using UnityEngine;
using EntityStates;
using EntityStates.Huntress.HuntressWeapon;
using RoR2;
using RoR2.Orbs;

namespace RandomSkills.MyEntityStates
{
    class LaserScythe : BaseSkillState
    {
        public float maxSpin;
        private Animator animator;

        public float baseDuration = 1f;

        private GameObject chargeEffect;

        private Transform modelTransform;

        private ChildLocator childLocator;

        private float duration;

        private float stopwatch;

        public override void OnEnter()
        {
            base.OnEnter();
            stopwatch = 0f;
            // Float budget, counted down once per spin. With a hit count of 5 and an attack speed
            // of 1.5, it is 7.5.
            maxSpin = Main.ScytheHitCount.Value * attackSpeedStat;
            // Uses the glaive's fixed base duration, not scaled by attack speed, so attack speed
            // adds spins but does not shorten the state.
            duration = ThrowGlaive.baseDuration;
            modelTransform = GetModelTransform();
            animator = GetModelAnimator();
            Util.PlayAttackSpeedSound(ThrowGlaive.attackSoundString, gameObject, attackSpeedStat);
            if (base.characterMotor && ThrowGlaive.smallHopStrength != 0f)
            {
                base.characterMotor.velocity.y = ThrowGlaive.smallHopStrength;
            }
            PlayAnimation("FullBody, Override", "ThrowGlaive", "ThrowGlaive.playbackRate", duration);
            if (modelTransform)
            {
                childLocator = modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    Transform handTransform = childLocator.FindChild("HandR");
                    if (handTransform && ThrowGlaive.chargePrefab)
                    {
                        chargeEffect = GameObject.Instantiate(ThrowGlaive.chargePrefab, handTransform.position, handTransform.rotation);
                        // Parenting to the hand makes the charge effect follow the throwing
                        // animation until the first spin or OnExit destroys it.
                        chargeEffect.transform.parent = handTransform;
                    }
                }
            }
            if (base.characterBody)
            {
                base.characterBody.SetAimTimer(duration);
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            stopwatch += Time.fixedDeltaTime;
            // The added lift shrinks linearly to zero at the end of the duration. At half the
            // duration it is half of antigravityStrength per second.
            base.characterMotor.velocity.y += ThrowGlaive.antigravityStrength * Time.fixedDeltaTime * (1f - stopwatch / duration);
            // Spins once per physics step for as long as the animation's fire curve stays
            // positive, until the budget reaches zero. The final branch is reached only while this
            // condition is false.
            if (animator.GetFloat("ThrowGlaive.fire") > 0f && maxSpin>0f)
            {
                if (chargeEffect)
                {
                    Destroy(chargeEffect);
                }
                DoASpin();
                Util.PlaySound("Play_merc_m2_uppercut", gameObject);
                maxSpin --;
            }
            else if (stopwatch >= duration && base.isAuthority)
            {
                // Spends the leftover budget at once. Because maxSpin is a float, a remainder of
                // 2.5 still runs i = 0, 1 and 2, so three spins fire.
                for(int i = 0;i<maxSpin; i++)
                {
                    DoASpin();
                }
                outer.SetNextStateToMain();
            }
        }
        private void DoASpin()
        {
            // Only the authority spins out the transmitted slashes and the blast.
            if (!base.isAuthority) return;
            // The yaw steps by 36 degrees for each spin used, since maxSpin falls by one per spin
            // (5 gives 180, 4 gives 144). Small random offsets jitter every axis.
            EffectManager.SpawnEffect(Resources.Load<GameObject>("prefabs/effects/MercSwordSlashWhirlwind"), new EffectData
            {
                origin = base.characterBody.corePosition,
                scale = 7.5f,
                rotation = Quaternion.Euler(90 + Random.RandomRangeInt(-5, 5), (maxSpin * 36) + Random.RandomRangeInt(-5, 5), Random.RandomRangeInt(-5, 5))
            }, transmit: true);
            // Two uppercut slashes on opposite sides, 180 degrees apart in yaw, around the same
            // stepping angle.
            for(int i =0;i<2;i++)
            {
                EffectManager.SpawnEffect(Resources.Load<GameObject>("prefabs/effects/mercsworduppercutslash"), new EffectData
                {
                    origin = base.characterBody.corePosition,
                    scale = 7.5f,
                    rotation = Quaternion.Euler(-90, (maxSpin * 36) + i * 180, 0)
                }, transmit: true);
            }
            // Falloff None deals full damage anywhere in the configured radius. The blast never
            // hits the caster, and the caster's team index sets which targets it can damage.
            new BlastAttack
            {
                attacker = base.characterBody.gameObject,
                baseDamage = base.characterBody.damage * Main.ScytheDamage.Value,
                crit = RollCrit(),
                damageType = DamageType.AOE,
                falloffModel = BlastAttack.FalloffModel.None,
                procCoefficient = 1f,
                radius = Main.ScytheRange.Value,
                position = base.characterBody.corePosition,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                teamIndex = base.characterBody.teamComponent.teamIndex
            }.Fire();
        }
        public override void OnExit()
        {
            base.OnExit();
            if (chargeEffect)
            {
                Destroy(chargeEffect);
            }
            // Plays a light impact on the model's Impact layer when the state ends, but only if
            // the animator has such a layer.
            int layerIndex = animator.GetLayerIndex("Impact");
            if (layerIndex >= 0)
            {
                animator.SetLayerWeight(layerIndex, 1.5f);
                animator.PlayInFixedTime("LightImpact", layerIndex, 0f);
            }
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

}

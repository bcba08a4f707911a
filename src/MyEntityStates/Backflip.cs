/*
 * Launches the body backward and upward away from where it aims and shows a burst effect in front
 * of the chest. On the authority it also fires one area blast at that spot. OnEnter does all of
 * this; FixedUpdate only hands control back to the main state after half a second.
 */
using System;
using EntityStates;
using RoR2;
using UnityEngine;

namespace RandomSkills.MyEntityStates
{
    internal class BackFlip : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            base.PlayAnimation("FullBody, Override", "FireArrowRain");
            var aimDirection = GetAimRay().direction;
            // Velocity is replaced, not added to. Aiming level gives 15 units per second backward
            // and 30 upward. Aiming straight down gives 15 up plus 30 up, which is 45 straight up.
            Vector3 amount = -aimDirection * 15f + Vector3.up * 30f;
            base.characterMotor.velocity = amount;
            for (int i = 0; i < 1; i++)
            {
                // Passing true transmits the effect to other peers as well as showing it locally.
                // Its rotation is a 90 degree pitch plus random whole-degree offsets on each axis.
                EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/omnieffect/omniexplosionvfxroboballdeath"), new EffectData
                {
                    origin = base.characterBody.corePosition + GetAimRay().direction * 2f,
                    scale = 10f,
                    rotation = Quaternion.Euler(90 + UnityEngine.Random.RandomRangeInt(-90, 90), UnityEngine.Random.RandomRangeInt(-90, 90), UnityEngine.Random.RandomRangeInt(-90, 90))
                }, true);
            }
            // Only the authority fires the blast, so it hits once however many peers run this
            // state; NeverHitSelf keeps it from hurting the caster.
            if (base.isAuthority)
            {
                new BlastAttack()
                {
                    attacker = base.characterBody.gameObject,
                    baseDamage = base.characterBody.damage * Main.PhaserDamage.Value,
                    crit = RollCrit(),
                    damageType = RoR2.DamageType.BypassOneShotProtection,
                    falloffModel = BlastAttack.FalloffModel.None,
                    procCoefficient = 1f,
                    radius = 10,
                    position = base.characterBody.corePosition + GetAimRay().direction * 2f,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    teamIndex = characterBody.teamComponent.teamIndex
                }.Fire();
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The exit has no authority check, so each peer running the state leaves it after 0.5
            // seconds of fixed time.
            if (base.fixedAge >= 0.5f)
            {
                this.outer.SetNextStateToMain();
                return;
            }
        }
        public override void OnExit()
        {
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}

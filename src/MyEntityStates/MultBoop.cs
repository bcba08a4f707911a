/*
 * Charge-and-release skill state. While the secondary button is held, charge grows each tick and a
 * ready sound plays once it is full. Releasing the button returns to the main state, and OnExit
 * then fires a burst at the aim origin. The burst is a shockwave effect, an authority-side blast
 * that stuns and ignites, and a server-side cleanse of the caster, and it scales with charge.
 */
using System.Linq;
using UnityEngine;
using RoR2;
using EntityStates;
using EntityStates.Toolbot;

using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RandomSkills.MyEntityStates
{
    public class MultBoop : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            this.aimRay = base.GetAimRay();
            base.StartAimMode(this.aimRay, 2f, false);
            Util.PlaySound(AimStunDrone.enterSoundString, base.gameObject);
            base.PlayAnimation("Gesture, Additive", "PrepBomb", "PrepBomb.playbackRate", 0.2f);
            this.PlayAnimation("Stance, Override", "PutAwayGun");
        }

        private void FireBoop()
        {
            // The aim ray is read again here because the caster may have turned since OnEnter.
            this.aimRay = base.GetAimRay();
            base.PlayAnimation("Gesture, Additive", "FireBomb", "FireBomb.playbackRate", 0.4f);
            EffectManager.SpawnEffect(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/FallBoots/BootShockwave.prefab").WaitForCompletion(), new EffectData
            {
                origin = this.aimRay.origin,
                scale = this.charge * 20f
            }, false);

            if (base.isAuthority)
            {
                new BlastAttack
                {
                    // Example: at charge 0.5 the blast deals 1× body damage, with radius max(10,
                    // 10) = 10, base force 1500 and upward bonus 500. At charge 1 it deals 2×
                    // damage, with radius 20, base force 3000 and upward bonus 1000. Any charge up
                    // to 0.5 gets the radius floor of 10.
                    baseDamage = base.characterBody.damage * 2f * this.charge,
                    radius = Mathf.Max(10,this.charge * 20f),
                    baseForce = this.charge * 3000f,
                    bonusForce = Vector3.up * 1000 * this.charge,
                    position = this.aimRay.origin,
                    attacker = base.gameObject,
                    procCoefficient = 1f,
                    damageType = (DamageType.Stun1s | DamageType.IgniteOnHit),
                    teamIndex = base.characterBody.teamComponent.teamIndex,
                    inflictor = base.gameObject,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
            }

            if (NetworkServer.active)
            {
                // Cleansing changes buffs, so the server runs it, after the blast, on the caster
                // only, every time the state exits.
                Util.CleanseBody(base.characterBody, true, false, true, true, true, true);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!this.hasCharged)
            {
                // Charge rises by one fixed step per tick until it reaches 1. The last step can
                // overshoot, so charge ends at or just above 1, and that caps all the burst
                // scaling.
                if (this.charge >= 1f)
                {
                    Util.PlaySound("Play_bandit2_R_alt_kill", base.gameObject);
                    this.hasCharged = true;
                }
                else
                {
                    this.charge += Time.fixedDeltaTime;
                }
            }
            // The 0.3 s minimum stops a quick tap from ending the state at once. Only the
            // authority reads input and requests the exit.
            if (base.fixedAge >= 0.3f && base.isAuthority && !base.inputBank.skill2.down)
            {
                
                    this.outer.SetNextStateToMain();
            }

        }

        public override void OnExit()
        {
            // Firing in OnExit means the burst goes off however the state ends, including an
            // interrupt, with whatever charge had built up.
            FireBoop();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        private float charge = 0f;
        /// <summary>
        /// This flag makes the ready sound play only once.
        /// </summary>
        private bool hasCharged = false;
        private Animator modelAnimator;

        private Transform modelTransform;

        private Ray aimRay;
    }
}

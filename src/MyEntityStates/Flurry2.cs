using EntityStates;
using RoR2;
using UnityEngine;

namespace RandomSkills.MyEntityStates
{
    /// <summary>
    /// Splinter Bolt: held primary of the Huntress. Fires volleys of close range bolts at the
    /// tracked target; the spread grows with the fraction of the target's health that is missing.
    /// </summary>
    public class Flurry2 : BaseSkillState
    {
        /// <summary>
        /// Timer is separate from fixedAge; the first volley waits a full interval after entering.
        /// </summary>
        public float timer = 0f;
        private float duration;
        private Ray aimRay;
        private HuntressTracker huntressTracker;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = 1f / (Main.SplinterFirerate.Value * this.attackSpeedStat);
            huntressTracker = GetComponent<HuntressTracker>();
            aimRay = base.GetAimRay();
            base.StartAimMode(aimRay, 3f, false);
        }

        private void FireVolley()
        {
            HurtBox target = huntressTracker ? huntressTracker.GetTrackingTarget() : null;
            if (!target || !target.healthComponent)
            {
                return;
            }
            aimRay = base.GetAimRay();
            float missingFraction = 1f - target.healthComponent.combinedHealthFraction;
            if (base.isAuthority)
            {
                new BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = aimRay.origin,
                    aimVector = (target.transform.position - aimRay.origin).normalized,
                    minSpread = 0f,
                    maxSpread = Main.SplinterSpread.Value * missingFraction,
                    damage = Main.SplinterDamage.Value * this.damageStat,
                    procCoefficient = 1f,
                    force = 0f,
                    isCrit = Util.CheckRoll(critStat, base.characterBody.master),
                    radius = 0.5f,
                    smartCollision = true,
                    maxDistance = Main.SplinterRange.Value,
                    bulletCount = (uint)Main.SplinterCount.Value
                }.Fire();
            }
            // Refreshing duration picks up attack speed changes between volleys.
            duration = 1f / (Main.SplinterFirerate.Value * this.attackSpeedStat);
            base.StartAimMode(aimRay, 3f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            timer += Time.fixedDeltaTime;
            if (base.inputBank.skill1.down && timer >= duration)
            {
                FireVolley();
                timer = 0f;
            }
            if (base.fixedAge >= this.duration && base.isAuthority && !base.inputBank.skill1.down)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}

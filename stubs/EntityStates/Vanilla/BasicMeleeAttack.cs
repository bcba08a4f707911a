// Stand-in for the game (RoR2's EntityStates): the melee base state. A swing lasts baseDuration /
// attack speed; each authority tick fires one OverlapAttack over the model's named hit box group,
// and a hit freezes the body (and the state's age) for hitPauseDuration.
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class BasicMeleeAttack : BaseState
    {
        public float baseDuration = 1f, damageCoefficient = 1f, procCoefficient = 1f, hitPauseDuration;
        public string hitBoxGroupName, swingEffectMuzzleString;
        public GameObject hitEffectPrefab, swingEffectPrefab;
        protected float duration;
        protected Animator animator;
        protected OverlapAttack overlapAttack;
        protected GameObject swingEffectInstance;
        readonly List<HurtBox> hitResults = new List<HurtBox>();
        bool swingBegun, inHitPause;
        float hitPauseTimer;
        Vector3 storedHitPauseVelocity;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            PlayAnimation();
            if (!isAuthority) return;
            HitBoxGroup group = null;
            Transform model = GetModelTransform();
            if (model)
                foreach (HitBoxGroup g in model.GetComponents<HitBoxGroup>())
                    if (g.groupName == hitBoxGroupName) group = g;
            overlapAttack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                hitEffectPrefab = hitEffectPrefab,
                hitBoxGroup = group,
                isCrit = RollCrit(),
            };
            AuthorityModifyOverlapAttack(overlapAttack);
        }

        public virtual void PlayAnimation() { }

        public virtual void AuthorityModifyOverlapAttack(OverlapAttack overlapAttack) { }

        public virtual void OnMeleeHitAuthority() { }

        public virtual void BeginMeleeAttackEffect()
        {
            if (swingBegun) return;
            swingBegun = true;
            Transform muzzle = string.IsNullOrEmpty(swingEffectMuzzleString) ? null : FindModelChild(swingEffectMuzzleString);
            if (swingEffectPrefab && muzzle)
            {
                swingEffectInstance = Object.Instantiate(swingEffectPrefab, muzzle);
                StandIn.EventLog.Add("effect", $"{gameObject.name} swing {swingEffectPrefab.name} at {swingEffectMuzzleString}");
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            if (inHitPause)
            {
                fixedAge -= Time.fixedDeltaTime;
                if (characterMotor) characterMotor.velocity = Vector3.zero;
                hitPauseTimer -= Time.fixedDeltaTime;
                if (hitPauseTimer <= 0f) AuthorityExitHitPause();
                return;
            }
            BeginMeleeAttackEffect();
            hitResults.Clear();
            // The attack fires on every tick of the swing outside hit pause, unlike the game,
            // whose melee state fires only while the animator's hit-box-active parameter is
            // raised.
            if (overlapAttack != null && overlapAttack.Fire(hitResults))
            {
                AuthorityTriggerHitPause();
                OnMeleeHitAuthority();
            }
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }

        void AuthorityTriggerHitPause()
        {
            if (hitPauseDuration <= 0f) return;
            if (characterMotor) { storedHitPauseVelocity += characterMotor.velocity; characterMotor.velocity = Vector3.zero; }
            if (animator) animator.speed = 0f;
            hitPauseTimer = hitPauseDuration;
            inHitPause = true;
        }

        protected void AuthorityExitHitPause()
        {
            if (!inHitPause) return;
            inHitPause = false;
            hitPauseTimer = 0f;
            if (characterMotor) characterMotor.velocity = storedHitPauseVelocity;
            storedHitPauseVelocity = Vector3.zero;
            if (animator) animator.speed = 1f;
        }

        public override void OnExit()
        {
            AuthorityExitHitPause();
            base.OnExit();
        }
    }
}

/*
 * Runs a flaming melee swing built on the game's basic melee attack, with two variants chosen by
 * the step from a stepped skill: step 0 is a ground whirlwind, any other step an uppercut, and the
 * exit animation follows the same choice. OnEnter fills the attack values from config before the
 * base state builds the attack, then walks a fixed bone chain in the model and attaches two flame
 * effects along it. On a timer set by the configured hits per second, FixedUpdate rebuilds the
 * flames and clears the attack's hit list so the same targets can be struck again. Hits ignite,
 * and the step is sent over the network as one byte.
 */
using System;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;

namespace RandomSkills.MyEntityStates
{
    public class DragonsTooth : BasicMeleeAttack, SteppedSkillDef.IStepSetter
    {

        /// <summary>
        /// Set through the stepped-skill interface before entry. 0 selects the whirlwind; any other
        /// value selects the uppercut.
        /// </summary>
        public int step;
        void SteppedSkillDef.IStepSetter.SetStep(int i) => this.step = i;

        public static string slash1Sound = "Play_merc_sword_swing";

        public static string slash3Sound = "Play_merc_m1_hard_swing";

        public static float recoilAmplitude;

        public static float baseDurationBeforeInterruptable;

        public float bloom;

        private string animationStateName;

        private float durationBeforeInterruptable;

        /// <summary>
        /// Seconds since the flames and the hit list were last reset.
        /// </summary>
        float resetTimer;

        /// <summary>
        /// A chain of model bones: each one after length1 is the first child of the one before. The
        /// first and last give the flame direction.
        /// </summary>
        Transform length1;
        Transform length2;
        Transform length3;
        Transform length4;

        GameObject flamePrefab;
        GameObject fire1;
        GameObject fire2;

        public override void OnEnter()
        {
            // Each value below is set before base.OnEnter, which reads them when it computes the
            // duration and builds the overlap attack.
            resetTimer = 0f;
            animator = base.GetModelAnimator();
            swingEffectPrefab = EntityStates.Merc.WhirlwindBase.swingEffectPrefab;
            hitPauseDuration = Main.ToothHitpauseDuration.Value;
            damageCoefficient = Main.ToothDamage.Value;
            hitEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LemurianBruiser/OmniExplosionVFXLemurianBruiserFireballImpact.prefab").WaitForCompletion();
            bloom = EntityStates.Merc.Weapon.GroundLight2.comboFinisherBloom;
            hitBoxGroupName = "SwordLarge";
            baseDuration = Main.ToothDuration.Value;
            procCoefficient = 1f;

            base.OnEnter();
            base.characterDirection.forward = base.GetAimRay().direction;
            // Scales the interruptible delay by attack speed. A base of 0.5 at attack speed 2
            // would give 0.25 s.
            durationBeforeInterruptable = (EntityStates.Merc.Weapon.GroundLight2.baseDurationBeforeInterruptable / base.attackSpeedStat);

            GameObject model = (base.characterBody.gameObject.GetComponent<ModelLocator>().modelTransform).gameObject;
            // Fixed child indices into the model hierarchy. A model with a different layout throws
            // or picks other bones, so this path must match the model.
            length1 = model.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(3).GetChild(0).GetChild(4).GetChild(0).GetChild(4);
            length2 = length1.GetChild(0);
            length3 = length2.GetChild(0);
            length4 = length3.GetChild(0);

            flamePrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Lemurian/FlamebreathEffect.prefab").WaitForCompletion();
            // Points from the first bone to the last so the flames run along the chain.
            Quaternion bladeRotation = Util.QuaternionSafeLookRotation((length4.transform.position - length1.transform.position).normalized);
            fire1 = UnityEngine.Object.Instantiate(flamePrefab, length1.position, bladeRotation, length1);
            // Both flames are parented to length1, so they move with that bone as it animates.
            fire2 = UnityEngine.Object.Instantiate(flamePrefab, length2.position, bladeRotation, length1);
        }

        public override void AuthorityModifyOverlapAttack(OverlapAttack overlapAttack)
        {
            base.AuthorityModifyOverlapAttack(overlapAttack);
            // Replaces the base damage type, so each hit of this attack ignites.
            overlapAttack.damageType = DamageType.IgniteOnHit;
        }

        public override void FixedUpdate()
        {
            resetTimer += Time.fixedDeltaTime;
            // Four hits per second resets every 0.25 s.
            if (resetTimer >= 1f / Main.ToothHitsPerSec.Value)
            {
                // The old flames are destroyed and rebuilt with the bones' current direction.
                Destroy(fire1);
                Destroy(fire2);
                Quaternion bladeRotation = Util.QuaternionSafeLookRotation((length4.transform.position - length1.transform.position).normalized);
                fire1 = UnityEngine.Object.Instantiate(flamePrefab, length1.position, bladeRotation, length1);
                fire2 = UnityEngine.Object.Instantiate(flamePrefab, length2.position, bladeRotation, length1);

                // Clearing the ignored list lets the overlap attack damage targets it already hit,
                // which produces the repeated hits.
                overlapAttack.ResetIgnoredHealthComponents();

                resetTimer = 0;
            }

            // The base runs after the reset, so this tick's attack already sees the cleared list.
            base.FixedUpdate();
        }

        public override void OnExit()
        {
            Destroy(fire1);
            Destroy(fire2);
            base.OnExit();
            // The exit animation matches the variant played in PlayAnimation.
            if (step == 0)
            {
                PlayAnimation("Impact", "LightImpact");
                return;
            }
            PlayAnimation("FullBody, Override", "UppercutExit");
        }

        public override void PlayAnimation()
        {
            if (step == 0)
            {
                PlayCrossfade("FullBody, Override", "WhirlwindGround", "Whirlwind.playbackRate", duration, 0.1f);
            }
            else
            {
                PlayCrossfade("FullBody, Override", "Uppercut", "Uppercut.playbackRate", duration, 0.1f);
            }
            // One hard swing sound plays per attack.
            Util.PlayAttackSpeedSound(EntityStates.Merc.Weapon.GroundLight2.slash3Sound, base.gameObject, 0);
        }

        public override void OnMeleeHitAuthority()
        {
            base.OnMeleeHitAuthority();
            // Each hit the authority registers adds the combo-finisher bloom.
            base.characterBody.AddSpreadBloom(bloom);
        }

        public override void BeginMeleeAttackEffect()
        {
            swingEffectMuzzleString = this.animationStateName;
            // AddRecoil takes vertical min and max, then horizontal min and max. An amplitude of 1
            // gives vertical -0.1 to 0.1 and horizontal -1 to 1.
            base.AddRecoil(-0.1f * EntityStates.Merc.Weapon.GroundLight2.recoilAmplitude, 0.1f * EntityStates.Merc.Weapon.GroundLight2.recoilAmplitude, -1f * EntityStates.Merc.Weapon.GroundLight2.recoilAmplitude, 1f * EntityStates.Merc.Weapon.GroundLight2.recoilAmplitude);
            base.BeginMeleeAttackEffect();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The step is sent as one byte so the remote copy plays the same variant. Values above
            // 255 would wrap.
            writer.Write((byte)this.step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.step = reader.ReadByte();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before the delay, only PrioritySkill or higher interrupts. After it, Skill-level
            // interrupts are enough.
            if (base.fixedAge >= this.durationBeforeInterruptable)
            {
                return InterruptPriority.Skill;
            }
            return InterruptPriority.PrioritySkill;
        }

    }
}

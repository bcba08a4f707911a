/*
 * Plays a sword combo on top of BasicMeleeAttack, in which two step numbers read from Main's
 * settings change what a step does. The finisher step swings harder with the large hitbox and
 * Shred damage, and every other step is a light slash. The teleport step never swings and never
 * calls the base melee methods: it hides the model, turns off its hurtboxes and drives root motion
 * toward the nearest enemy in front, or along the aim when none is found. It ends on touching an
 * enemy or after blinkDuration, and OnExit then undoes the hiding and plays flash overlays. The
 * step is synced as one byte so every peer takes the same branch.
 */
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.UI;
using RoR2.HudOverlay;
using RoR2.Orbs;
using RoR2.Projectile;
using static RoR2.GenericPickupController;
using EntityStates.Merc.Weapon;
using UnityEngine.AddressableAssets;
using Vector3 = UnityEngine.Vector3;

namespace RandomSkills.MyEntityStates
{
    public class Tanto : BasicMeleeAttack, SteppedSkillDef.IStepSetter
    {
        private string beginSoundString = "Play_huntress_shift_start";

        private string endSoundString = "Play_huntress_shift_end";

        /// <summary>
        /// Length of the teleport in seconds; with a target, FixedUpdate scales each tick's
        /// movement by 1/blinkDuration so the full offset is covered in about this time.
        /// </summary>
        private float blinkDuration = 0.05f;

        /// <summary>
        /// Multiplier on the body's move speed for a teleport without a target.
        /// </summary>
        private float speedCoefficient = 20f;

        private Transform modelTransform;

        /// <summary>
        /// Kept so OnExit decrements the same counters OnEnter raised; a missing component is
        /// skipped on both sides.
        /// </summary>
        private CharacterModel characterModel;
        private HurtBoxGroup hurtboxGroup;

        /// <summary>
        /// Either the full offset to the target, equal to heading, or the unit aim direction;
        /// FixedUpdate tells the two cases apart by comparing it with heading.
        /// </summary>
        private Vector3 blinkVector = Vector3.zero;

        /// <summary>
        /// The teleport path skips base.FixedUpdate, so it times itself with this field.
        /// </summary>
        private float stopwatch;

        private Vector3 heading;

        /// <summary>
        /// Called by the stepped skill before OnEnter; isComboFinisher and isTeleport both depend
        /// on the step it sets.
        /// </summary>
        void SteppedSkillDef.IStepSetter.SetStep(int i)
        {
            this.step = i;
        }

        public override void OnEnter()
        {
            // Set on every path, including the teleport one that returns early.
            this.hitEffectPrefab = EntityStates.Merc.Evis.hitEffectPrefab;
            if (isComboFinisher)
            {
                this.swingEffectPrefab = GroundLight2.comboFinisherSwingEffectPrefab;
                this.hitPauseDuration = 0.1f;
                // Finisher damage and duration come from Main's setting values rather than from
                // this class.
                this.damageCoefficient = Main.TantoFinisherDamageCoeff.Value;
                this.bloom = GroundLight2.comboFinisherBloom;
                this.hitBoxGroupName = "SwordLarge";
                this.baseDuration = Main.TantoFinisherDuration.Value;
            }
            else
            {
                // The teleport step returns before base.OnEnter, so no swing, hitbox or interrupt
                // window is set up for it; FixedUpdate and OnExit likewise bypass the base state
                // for this step.
                if (isTeleport)
                {
                    Util.PlaySound(beginSoundString, base.gameObject);

                    modelTransform = base.GetModelTransform();
                    if (modelTransform)
                    {
                        characterModel = modelTransform.GetComponent<CharacterModel>();
                        hurtboxGroup = modelTransform.GetComponent<HurtBoxGroup>();
                    }
                    if (characterModel)
                    {
                        // Raising the model's invisibility count and the hurtbox deactivator
                        // counter hides the character and makes it unhittable while the teleport
                        // runs; OnExit must lower both by exactly one to keep them balanced.
                        characterModel.invisibilityCount++;
                    }
                    if (hurtboxGroup)
                    {
                        hurtboxGroup.hurtBoxesDeactivatorCounter++;
                    }

                    blinkVector = GetBlinkVector();

                    // One blink effect at the starting point, facing blinkVector; OnExit spawns
                    // another where the teleport ends.
                    CreateBlinkEffect(Util.GetCorePosition(base.gameObject));

                    return;
                }
                // Light slashes have no hit pause, and OnMeleeHitAuthority also exits any pause at
                // once for them.
                this.hitPauseDuration = 0f;
                this.damageCoefficient = Main.TantoDefaultDamageCoeff.Value;
                this.hitBoxGroupName = "Sword";
                this.swingEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/MercSwordSlash.prefab").WaitForCompletion();
                this.baseDuration = Main.TantoDefaultDuration.Value;
            }

            

            base.OnEnter();
            base.characterDirection.forward = base.GetAimRay().direction;
            // Divided by attack speed, so at attack speed 2 a 0.4 s window becomes 0.2 s.
            this.durationBeforeInterruptable = (this.isComboFinisher ? GroundLight2.comboFinisherBaseDurationBeforeInterruptable : GroundLight2.baseDurationBeforeInterruptable) / this.attackSpeedStat;
        }

        /// <summary>
        /// Searches enemy teams in line of sight within 20 units and 90° of the aim, sorted by
        /// angle, taking the closest-to-aim hurtbox; the character's own object is filtered out.
        /// </summary>
        private Vector3 GetBlinkVector()
        {
            BullseyeSearch bullseyeSearch = new BullseyeSearch();
            bullseyeSearch.teamMaskFilter = TeamMask.GetUnprotectedTeams(teamComponent.teamIndex);
            bullseyeSearch.filterByLoS = true;
            bullseyeSearch.searchOrigin = GetAimRay().origin;
            bullseyeSearch.searchDirection = GetAimRay().direction;
            bullseyeSearch.sortMode = BullseyeSearch.SortMode.Angle;
            bullseyeSearch.maxDistanceFilter = 20;
            bullseyeSearch.maxAngleFilter = 90f;
            bullseyeSearch.RefreshCandidates();
            bullseyeSearch.FilterOutGameObject(base.gameObject);
            HurtBox hurtBox = bullseyeSearch.GetResults().FirstOrDefault();

            if (hurtBox)
            {
                // Clears current velocity so only the teleport's root motion moves the character.
                base.characterMotor.velocity = Vector3.zero;


                // Not normalised: heading is the whole offset to the target, so FixedUpdate can
                // cover exactly that distance.
                heading = hurtBox.gameObject.transform.position - base.gameObject.transform.position;
                blinkVector = this.heading;
                return blinkVector;
            }
            else
            {
                // No target: a unit direction, and heading stays zero, so FixedUpdate takes its
                // speed-based branch.
                return GetAimRay().direction;
            }
        }

        private void CreateBlinkEffect(Vector3 origin)
        {
            EffectData effectData = new EffectData();
            effectData.rotation = Util.QuaternionSafeLookRotation(blinkVector);
            effectData.origin = origin;
            EffectManager.SpawnEffect(EntityStates.Huntress.BlinkState.blinkPrefab, effectData, false);
        }

        /// <summary>
        /// During the teleport, each tick zeroes velocity and adds root motion. Touching an enemy
        /// ends the state on whichever peer detects it, while the timeout ends it only on the
        /// authority.
        /// </summary>
        public override void FixedUpdate()
        {
            if (isTeleport)
            {
                stopwatch += Time.fixedDeltaTime;
                if (base.characterMotor && base.characterDirection)
                {

                    if (this.blinkVector == this.heading)
                    {
                        base.characterMotor.velocity = Vector3.zero;
                        // Target case: offset × tick / blinkDuration per tick. For a 10-unit
                        // offset at a 0.02 s tick that is 4 units per tick, reaching the target in
                        // about 0.05 s.
                        base.characterMotor.rootMotion += this.blinkVector * Time.fixedDeltaTime * (1f / this.blinkDuration);
                    }
                    else
                    {
                        base.characterMotor.velocity = Vector3.zero;
                        // No-target case: moveSpeed × 20 × tick. At move speed 7 and a 0.02 s tick
                        // that is 2.8 units per tick along the aim.
                        base.characterMotor.rootMotion += this.blinkVector * (base.characterBody.moveSpeed * this.speedCoefficient * Time.fixedDeltaTime);
                    }

                    // Probes a sphere 1.5 units wider than the body on the precise entity layer;
                    // any hurtbox that belongs to another health component on a different team
                    // ends the teleport at once.
                    Collider[] colliders = Physics.OverlapSphere(base.transform.position, base.characterBody.radius + 1.5f, LayerIndex.entityPrecise.mask);
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        HurtBox nearbyHurtBox = colliders[i].GetComponent<HurtBox>();
                        if (nearbyHurtBox && nearbyHurtBox.healthComponent != base.healthComponent && nearbyHurtBox.teamIndex != GetTeam())
                        {
                            base.outer.SetNextStateToMain();
                            return;
                        }
                    }

                    // Timeout once stopwatch reaches blinkDuration, decided only by the authority.
                    if (stopwatch >= blinkDuration && base.isAuthority)
                    {
                        base.outer.SetNextStateToMain();
                    }
                }
            }
            else base.FixedUpdate();

        }

        /// <summary>
        /// Teleport exits skip base.OnExit, matching an OnEnter that never ran the base setup;
        /// other steps go straight to the base.
        /// </summary>
        public override void OnExit()
        {
            if (isTeleport)
            {
                // Sound, end effect and overlays are skipped while the state machine is being
                // destroyed, but the counters below are still restored.
                if (!outer.destroying)
                {
                    Util.PlaySound(endSoundString, base.gameObject);

                    CreateBlinkEffect(Util.GetCorePosition(base.gameObject));

                    modelTransform = GetModelTransform();
                    if (modelTransform)
                    {
                        // Two flash overlays whose alpha eases from 1 to 0 over 0.6 s and 0.7 s;
                        // each removes its own component when done.
                        TemporaryOverlay temporaryOverlay = modelTransform.gameObject.AddComponent<TemporaryOverlay>();
                        temporaryOverlay.duration = 0.6f;
                        temporaryOverlay.animateShaderAlpha = true;
                        temporaryOverlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
                        temporaryOverlay.destroyComponentOnEnd = true;
                        temporaryOverlay.originalMaterial = Resources.Load<Material>("Materials/matHuntressFlashBright");
                        temporaryOverlay.AddToCharacerModel(modelTransform.GetComponent<CharacterModel>());
                        TemporaryOverlay temporaryOverlay2 = modelTransform.gameObject.AddComponent<TemporaryOverlay>();
                        temporaryOverlay2.duration = 0.7f;
                        temporaryOverlay2.animateShaderAlpha = true;
                        temporaryOverlay2.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
                        temporaryOverlay2.destroyComponentOnEnd = true;
                        temporaryOverlay2.originalMaterial = Resources.Load<Material>("Materials/matHuntressFlashExpanded");
                        temporaryOverlay2.AddToCharacerModel(modelTransform.GetComponent<CharacterModel>());

                    }
                }
                // Undoes the increments from OnEnter, bringing the model back into view and its
                // hurtboxes back on.
                if (characterModel)
                {
                    characterModel.invisibilityCount--;
                }
                if (hurtboxGroup)
                {
                    hurtboxGroup.hurtBoxesDeactivatorCounter--;
                }
            }
            else base.OnExit();
        }

        /// <summary>
        /// The finisher uses the heavy third swing; other steps alternate by parity, even steps
        /// "GroundLight1" and odd steps "GroundLight2", so step 3 plays GroundLight2. Every step
        /// produces a name and a sound.
        /// </summary>
        public override void PlayAnimation()
        {
            this.animationStateName = "";
            string swingSound = null;

            if (isComboFinisher)
            {
                this.animationStateName = "GroundLight3";
                swingSound = GroundLight2.slash3Sound;
            }
            else
            {
                if (step % 2 == 0)
                {
                    this.animationStateName = "GroundLight1";
                    swingSound = GroundLight2.slash1Sound;
                }
                else
                {
                    this.animationStateName = "GroundLight2";
                    swingSound = GroundLight2.slash1Sound;
                }
            }

            bool isMoving = this.animator.GetBool("isMoving");
            bool isGrounded = this.animator.GetBool("isGrounded");
            // Standing still on the ground uses the full-body layer; otherwise only the gesture
            // layers, keeping the lower body on the movement animation.
            if (!isMoving && isGrounded)
            {
                base.PlayCrossfade("FullBody, Override", this.animationStateName, "GroundLight.playbackRate", this.duration, 0.05f);
            }
            else
            {
                base.PlayCrossfade("Gesture, Additive", this.animationStateName, "GroundLight.playbackRate", this.duration, 0.05f);
                base.PlayCrossfade("Gesture, Override", this.animationStateName, "GroundLight.playbackRate", this.duration, 0.05f);
            }
            Util.PlaySound(swingSound, base.gameObject);
        }

        public override void OnMeleeHitAuthority()
        {
            base.OnMeleeHitAuthority();
            // Light slashes leave hit pause right away; the finisher keeps its 0.1 s pause.
            if (!isComboFinisher)
            {
                AuthorityExitHitPause();
            }
            base.characterBody.AddSpreadBloom(this.bloom);
        }

        public override void AuthorityModifyOverlapAttack(OverlapAttack overlapAttack)
        {
            if (this.isComboFinisher)
            {
                // Finisher hits apply Shred; other swings are Generic, and all use proc
                // coefficient 1.
                overlapAttack.damageType = DamageType.Shred;
            }
            else
            {
                overlapAttack.damageType = DamageType.Generic;
            }
            overlapAttack.procCoefficient = 1f;
            base.AuthorityModifyOverlapAttack(overlapAttack);
        }

        public override void BeginMeleeAttackEffect()
        {
            // The animation state name is also the muzzle the swing effect spawns at.
            swingEffectMuzzleString = animationStateName;
            base.AddRecoil(-0.1f * GroundLight2.recoilAmplitude, 0.1f * GroundLight2.recoilAmplitude, -1f * GroundLight2.recoilAmplitude, 1f * GroundLight2.recoilAmplitude);
            base.BeginMeleeAttackEffect();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Sent as one byte, so only steps 0–255 round-trip.
            writer.Write((byte)this.step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.step = reader.ReadByte();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before durationBeforeInterruptable only PrioritySkill or higher may interrupt;
            // afterwards ordinary skills may. This is never reached for teleport steps, where the
            // field stays 0.
            if (base.fixedAge >= this.durationBeforeInterruptable)
            {
                return InterruptPriority.Skill;
            }
            return InterruptPriority.PrioritySkill;
        }

        private bool isComboFinisher
        {
            get
            {
                // Compared against Main's finisher step setting each time it is read.
                return this.step == Main.TantoFinisherStep.Value;
            }
        }

        private bool isTeleport
        {
            get
            {
                // When the teleport and finisher settings name the same step, the finisher wins
                // and that step swings normally.
                return this.step == Main.TantoTeleStep.Value && !isComboFinisher;
            }
        }

        [SerializeField]
        public float bloom;

        public static GameObject comboFinisherSwingEffectPrefab;

        public static float comboFinisherBloom;

        public static float comboFinisherBaseDurationBeforeInterruptable;

        public static float comboFinisherBaseDuration = 1f;

        public static float comboFinisherhitPauseDuration = 0.1f;

        public static float comboFinisherDamageCoefficient = 1f;

        public static string slash1Sound = "Play_merc_sword_swing";

        public static string slash3Sound = "Play_merc_m1_hard_swing";

        private float durationBeforeInterruptable;

        private HurtBox hurtBox;

        private bool hasBlinked;

        public static float recoilAmplitude;

        private string animationStateName;

        public static float baseDurationBeforeInterruptable;

        /// <summary>
        /// Set by SetStep or by OnDeserialize; every branch in this state reads it.
        /// </summary>
        public int step;
    }
}

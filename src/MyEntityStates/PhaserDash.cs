/*
 * Performs an invisible, untouchable Huntress-style dash that ends in a BackFlip. OnEnter raises
 * the model's invisibility and hurtbox-deactivation counters, picks a blink vector and spawns a
 * blink effect. The vector points at a tracked or searched target, or along the aim. FixedUpdate
 * drives root motion along that vector and switches to BackFlip on contact with an enemy hurtbox
 * or when the configured duration ends. OnExit plays the end sound and flash overlays unless the
 * state machine is being destroyed, and always lowers both counters.
 */
using EntityStates;
using EntityStates.Huntress;
using RoR2;
using System.Linq;
using UnityEngine;

namespace RandomSkills.MyEntityStates
{
    class PhaserDash : BaseSkillState
    {
        private string beginSoundString = "Play_huntress_shift_start";

        private string endSoundString = "Play_huntress_shift_end";

        /// <summary>
        /// Read from config when the state object is created.
        /// </summary>
        private float duration = Main.PhaserDuration.Value;

        private float speedCoefficient = 5f;

        private Transform modelTransform;

        private CharacterModel characterModel;

        private HurtBoxGroup hurtboxGroup;

        private Vector3 blinkVector = Vector3.zero;

        private float stopwatch;

        private Vector3 heading;

        private HuntressTracker huntressTracker;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound(beginSoundString, base.gameObject);
            modelTransform = GetModelTransform();
            if (modelTransform)
            {
                characterModel = modelTransform.GetComponent<CharacterModel>();
                hurtboxGroup = modelTransform.GetComponent<HurtBoxGroup>();
            }
            if (characterModel)
            {
                // The invisibility and hurtbox counters are increments, not flags, so they stack
                // with other effects. OnExit lowers each by exactly one.
                characterModel.invisibilityCount++;
            }
            if (hurtboxGroup)
            {
                hurtboxGroup.hurtBoxesDeactivatorCounter++;
            }
            blinkVector = GetBlinkVector();
            CreateBlinkEffect(Util.GetCorePosition(base.gameObject));
        }
        /// <summary>
        /// Returns the offset to a target when one is found; otherwise it returns the aim
        /// direction. FixedUpdate tells the two cases apart by comparing the result with heading.
        /// </summary>
        protected virtual Vector3 GetBlinkVector()
        {
            BullseyeSearch bullseyeSearch = new BullseyeSearch();
            bullseyeSearch.teamMaskFilter = TeamMask.GetUnprotectedTeams(base.teamComponent.teamIndex);
            bullseyeSearch.filterByLoS = true;
            bullseyeSearch.searchOrigin = GetAimRay().origin;
            bullseyeSearch.searchDirection = GetAimRay().direction;
            bullseyeSearch.sortMode = BullseyeSearch.SortMode.Angle;
            bullseyeSearch.maxDistanceFilter = 60f;
            bullseyeSearch.maxAngleFilter = 90f;
            bullseyeSearch.RefreshCandidates();
            bullseyeSearch.FilterOutGameObject(gameObject);
            // Finds the enemy nearest the aim, by angle, within 60 units and 90 degrees, in line
            // of sight.
            HurtBox hurtBox =  bullseyeSearch.GetResults().FirstOrDefault();
            huntressTracker = GetComponent<HuntressTracker>();
            if (huntressTracker)
            {
                // When the body has a HuntressTracker, its current target replaces the search
                // result, even if it has none.
                hurtBox = huntressTracker.GetTrackingTarget();
            }
            if (hurtBox)
            {
                // Set velocity to nothing, so you don't move where the blinkvector isn't.
                base.characterMotor.velocity = Vector3.zero;
                Vector3 target = hurtBox.gameObject.transform.position;
                Vector3 my = base.gameObject.transform.position;
                // A full offset from this body to the target, not a unit vector, so its length
                // sets how far the dash travels.
                heading = target - my;
                blinkVector = heading;
                return blinkVector;
            }
            return base.inputBank.aimDirection;
        }
        private void CreateBlinkEffect(Vector3 origin)
        {
            EffectData effectData = new EffectData();
            effectData.rotation = Util.QuaternionSafeLookRotation(blinkVector);
            effectData.origin = origin;
            EffectManager.SpawnEffect(BlinkState.blinkPrefab, effectData, transmit: false);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            stopwatch += Time.fixedDeltaTime;
            if (base.characterMotor && base.characterDirection)
            {
                // The target case: the offset is spread over the duration, so the body covers the
                // whole distance in that time. For example, 20 units over 0.5 seconds is 40 units
                // per second.
                if(blinkVector == heading)
                {
                    base.characterMotor.velocity = Vector3.zero;
                    base.characterMotor.rootMotion += blinkVector * Time.fixedDeltaTime * (1f / duration);
                }
                else
                {
                    base.characterMotor.velocity = Vector3.zero;
                    // The no-target case: a unit aim direction moving at five times move speed,
                    // for the full duration.
                    base.characterMotor.rootMotion += blinkVector * (moveSpeedStat * speedCoefficient * Time.fixedDeltaTime);
                }
                // Looks for hurtboxes within the body radius plus 2.5 units. The first one that
                // belongs to another health component and another team ends the dash early with a
                // BackFlip.
                Collider[] colliders = Physics.OverlapSphere(transform.position, base.characterBody.radius + 2.5f, LayerIndex.entityPrecise.mask);
                for (int i = 0; i < colliders.Length; i++)
                {
                    HurtBox hurtBox = colliders[i].GetComponent<HurtBox>();
                    if (!hurtBox || !(hurtBox.healthComponent != base.healthComponent) || !(hurtBox.teamIndex != GetTeam()))
                    {
                        continue;
                    }
                    BackFlip nextState = new BackFlip();
                    outer.SetNextState(nextState);
                    return;
                }
                // Only the authority ends the dash when time runs out. The contact check above has
                // no such guard.
                if (stopwatch >= duration && base.isAuthority)
                {
                    BackFlip nextState2 = new BackFlip();
                    outer.SetNextState(nextState2);
                }
            }
        }
        public override void OnExit()
        {
            // Visuals are skipped during teardown, but the counters below are always restored so
            // the model cannot stay invisible or untouchable.
            if (!outer.destroying)
            {
                Util.PlaySound(endSoundString, base.gameObject);
                CreateBlinkEffect(Util.GetCorePosition(base.gameObject));
                modelTransform = GetModelTransform();
                if (modelTransform)
                {
                    // Two overlays with different flash materials fade from full to zero alpha
                    // over 0.6 and 0.7 seconds. Each removes itself when it ends.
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
            if (characterModel)
            {
                characterModel.invisibilityCount--;
            }
            if (hurtboxGroup)
            {
                hurtboxGroup.hurtBoxesDeactivatorCounter--;
            }
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}

// Stand-in for the game (RoR2's EntityStates): the base entity states that state machines run.
// EntityState gives access to the body's components; BaseState caches the body's stats on enter;
// GenericCharacterMain moves the body from its input bank, jumps and activates the held skills.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public SerializableEntityStateType(Type stateType) { _stateType = stateType; }
        Type _stateType;
        public Type stateType { get => _stateType; set => _stateType = value; }
        public override string ToString() => _stateType?.FullName ?? "(none)";
    }

    public static class EntityStateCatalog
    {
        /// <summary>
        /// The new state gets no field values from entity state configurations here, unlike the
        /// game's catalog, which fills configured fields after creating the state.
        /// </summary>
        public static EntityState InstantiateState(SerializableEntityStateType type) =>
            type.stateType == null ? null : (EntityState)Activator.CreateInstance(type.stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// Every state counts as the authority here, so authority-only branches always run; in the
        /// game isAuthority follows the body's network authority.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        public HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        public InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        public CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        public SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        public ModelLocator modelLocator => outer.GetComponent<ModelLocator>();
        public TeamComponent teamComponent => outer.GetComponent<TeamComponent>();
        public Rigidbody rigidbody => outer.GetComponent<Rigidbody>();
        public RigidbodyMotor rigidbodyMotor => outer.GetComponent<RigidbodyMotor>();
        public SfxLocator sfxLocator => outer.GetComponent<SfxLocator>();
        public CameraTargetParams cameraTargetParams => outer.GetComponent<CameraTargetParams>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public T GetComponent<T>() => outer.GetComponent<T>();
        public TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
        public static void Destroy(Object obj) => Object.Destroy(obj);

        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        public Animator GetModelAnimator() { Transform t = GetModelTransform(); return t ? t.GetComponent<Animator>() : null; }
        public ChildLocator GetModelChildLocator() { Transform t = GetModelTransform(); return t ? t.GetComponent<ChildLocator>() : null; }
        public Transform FindModelChild(string childName) { ChildLocator c = GetModelChildLocator(); return c ? c.FindChild(childName) : null; }

        // Animations have nothing to show here: the model's animator is told which state plays on
        // the layer (with the playback-rate parameter fitting the duration) and an "anim" event is logged.
        public void PlayAnimation(string layerName, string animationStateName) => Play(layerName, animationStateName, null, 0f, -1f);
        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration) => Play(layerName, animationStateName, playbackRateParam, duration, -1f);
        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration) => Play(layerName, animationStateName, null, 0f, crossfadeDuration);
        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) => Play(layerName, animationStateName, playbackRateParam, duration, crossfadeDuration);

        void Play(string layer, string anim, string rateParam, float duration, float crossfade)
        {
            Animator animator = GetModelAnimator();
            if (animator)
            {
                int index = animator.GetLayerIndex(layer);
                // Here the rate is 1 / duration, as if every clip lasted one second; the game sets
                // it to the clip's real length divided by the duration.
                if (rateParam != null) animator.SetFloat(rateParam, duration > 0f ? 1f / duration : 1f);
                if (crossfade >= 0f) animator.CrossFadeInFixedTime(anim, crossfade, index);
                else animator.PlayInFixedTime(anim, index, 0f);
            }
            StandIn.EventLog.Add("anim", $"{gameObject.name} {layer}: {anim}" + (rateParam != null ? $" ({StandIn.Hits.N(duration)}s)" : ""));
        }
    }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (!body) return;
            attackSpeedStat = body.attackSpeed;
            damageStat = body.damage;
            critStat = body.crit;
            moveSpeedStat = body.moveSpeed;
        }

        protected bool isGrounded => characterMotor && characterMotor.isGrounded;

        public Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);

        public bool RollCrit() => characterBody && characterBody.RollCrit();

        protected void StartAimMode(float duration = 2f, bool snap = false) => StartAimMode(GetAimRay(), duration, snap);

        protected void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
            if (characterDirection && aimRay.direction != Vector3.zero)
            {
                if (snap) characterDirection.forward = aimRay.direction;
                characterDirection.moveVector = aimRay.direction;
            }
            if (characterBody) characterBody.SetAimTimer(duration);
        }

        // Recoil moves the camera, which has nothing to show here.
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
    }

    public interface ISkillState
    {
        GenericSkill activatorSkillSlot { get; set; }
    }

    public class BaseSkillState : BaseState, ISkillState
    {
        public GenericSkill activatorSkillSlot { get; set; }
    }

    public static class AnimationParameters
    {
        public static readonly int isMoving = Animator.StringToHash("isMoving");
        public static readonly int isGrounded = Animator.StringToHash("isGrounded");
        public static readonly int isSprinting = Animator.StringToHash("isSprinting");
        public static readonly int upSpeed = Animator.StringToHash("upSpeed");
    }

    public class BaseCharacterMain : BaseState
    {
        protected Animator modelAnimator;
        protected Vector3 estimatedVelocity;
        protected bool hasCharacterMotor, hasCharacterBody, hasCharacterDirection, hasInputBank;
        Vector3 previousPosition;

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
            hasCharacterMotor = characterMotor;
            hasCharacterBody = characterBody;
            hasCharacterDirection = characterDirection;
            hasInputBank = inputBank;
            previousPosition = transform.position;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            estimatedVelocity = (transform.position - previousPosition) / Time.fixedDeltaTime;
            previousPosition = transform.position;
        }

        public override void Update()
        {
            base.Update();
            if (modelAnimator) UpdateAnimationParameters();
        }

        public virtual void UpdateAnimationParameters()
        {
            Vector3 flat = estimatedVelocity; flat.y = 0f;
            modelAnimator.SetBool(AnimationParameters.isMoving, flat.sqrMagnitude > 0.01f);
            modelAnimator.SetBool(AnimationParameters.isGrounded, isGrounded);
            modelAnimator.SetBool(AnimationParameters.isSprinting, hasCharacterBody && characterBody.isSprinting);
            modelAnimator.SetFloat(AnimationParameters.upSpeed, estimatedVelocity.y);
        }
    }

    /// <summary>The main state of a character: moves from input, jumps, and runs held skills.</summary>
    public class GenericCharacterMain : BaseCharacterMain
    {
        protected Vector3 moveVector;
        protected bool jumpInputReceived, sprintInputReceived;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            GatherInputs();
            HandleMovements();
            PerformInputs();
        }

        void GatherInputs()
        {
            if (!hasInputBank) return;
            moveVector = inputBank.moveVector;
            jumpInputReceived = inputBank.jump.justPressed;
            sprintInputReceived = inputBank.sprint.down;
        }

        public virtual void HandleMovements()
        {
            if (hasCharacterMotor) characterMotor.moveDirection = moveVector;
            if (hasCharacterDirection)
                characterDirection.moveVector = characterBody && characterBody.aimTimer > 0f && hasInputBank ? inputBank.aimDirection : moveVector;
            if (hasCharacterBody)
            {
                bool forward = characterBody.bodyFlags.HasFlag(CharacterBody.BodyFlags.SprintAnyDirection) || !hasInputBank
                    || Vector3.Dot(moveVector, new Vector3(inputBank.aimDirection.x, 0f, inputBank.aimDirection.z).normalized) > 0.3f;
                characterBody.isSprinting = sprintInputReceived && moveVector.sqrMagnitude > 0.01f && forward;
            }
            ProcessJump();
        }

        public virtual void ProcessJump()
        {
            if (!hasCharacterMotor || !jumpInputReceived || !characterBody) return;
            if (characterMotor.jumpCount >= characterBody.maxJumpCount) return;
            float bonus = characterMotor.jumpCount >= characterBody.baseJumpCount ? 1.5f : 1f;
            Vector3 v = moveVector; v.y = 0f;
            v = v.normalized * characterBody.moveSpeed * bonus;
            v.y = characterBody.jumpPower * bonus;
            characterMotor.Motor.ForceUnground();
            characterMotor.velocity = v;
            characterMotor.jumpCount++;
            StandIn.EventLog.Add("anim", $"{gameObject.name} jump {characterMotor.jumpCount}");
        }

        void PerformInputs()
        {
            if (!hasInputBank || !skillLocator) return;
            HandleSkill(skillLocator.primary, ref inputBank.skill1);
            HandleSkill(skillLocator.secondary, ref inputBank.skill2);
            HandleSkill(skillLocator.utility, ref inputBank.skill3);
            HandleSkill(skillLocator.special, ref inputBank.skill4);
        }

        static void HandleSkill(GenericSkill slot, ref InputBankTest.ButtonState button)
        {
            if (!button.down || !slot || !slot.skillDef) return;
            if (slot.skillDef.mustKeyPress && button.hasPressBeenClaimed) return;
            if (slot.ExecuteIfReady()) button.hasPressBeenClaimed = true;
        }
    }

    public class Idle : EntityState { }

    /// <summary>Set by SetStateOnHurt: the body can do nothing until the stun runs out.</summary>
    public class StunState : BaseState
    {
        public float stunDuration = 0.35f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody) characterBody.isSprinting = false;
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

}

// Stand-in for the game (RoR2): skill slots and skill defs. A GenericSkill holds the SkillDef chosen in
// the loadout (OnAssigned when set, OnUnassigned when replaced or destroyed), counts stock and
// recharge, and activates the def's state on its named state machine at the def's interrupt priority.
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;

        [System.Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }
    }

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily _skillFamily;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef defaultSkillDef => _skillFamily ? _skillFamily.defaultSkillDef : null;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; private set; }
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public EntityStateMachine stateMachine { get; private set; }
        public int stock;
        public float rechargeStopwatch;

        /// <summary>
        /// maxStock and finalRechargeInterval are only the def's base values here; the game's
        /// GenericSkill adds the body's bonus stock to the maximum and scales the interval by the
        /// body's cooldown reduction.
        /// </summary>
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public float finalRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;

        public enum SkillOverridePriority { Default, Loadout, Upgrade, Contextual, Replacement, Network }
        readonly List<(object source, SkillDef def, SkillOverridePriority priority)> overrides = new List<(object, SkillDef, SkillOverridePriority)>();

        void Awake()
        {
            if (!baseSkill) SetBaseSkill(defaultSkillDef);
        }

        void OnDestroy()
        {
            if (skillDef) skillDef.OnUnassigned(this);
            skillDef = null;
        }

        void FixedUpdate()
        {
            if (skillDef) skillDef.OnFixedUpdate(this);
        }

        /// <summary>Sets the loadout's skill for this slot (the host does this before the body starts).</summary>
        public void SetBaseSkill(SkillDef newSkillDef)
        {
            baseSkill = newSkillDef;
            Refresh();
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.Add((source, skillDef, priority));
            Refresh();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.Remove((source, skillDef, priority));
            Refresh();
        }

        void Refresh()
        {
            SkillDef target = baseSkill;
            SkillOverridePriority best = SkillOverridePriority.Default;
            foreach (var o in overrides)
                if (o.priority >= best) { best = o.priority; target = o.def; }
            if (target == skillDef) return;
            if (skillDef) skillDef.OnUnassigned(this);
            skillInstanceData = null;
            skillDef = target;
            if (!skillDef) return;
            stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            skillInstanceData = skillDef.OnAssigned(this);
            stock = maxStock;
            rechargeStopwatch = 0f;
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);
        public bool CanExecute() => skillDef && skillDef.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }

        public void AddOneStock()
        {
            stock = Mathf.Min(stock + 1, maxStock);
            StandIn.EventLog.Add("skill", $"{gameObject.name} {skillName}: one stock added ({stock} stock)");
        }

        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) return;
            if (!skillDef.beginSkillCooldownOnSkillEnd || !IsActivationStateActive()) rechargeStopwatch += dt;
            if (rechargeStopwatch < finalRechargeInterval) return;
            stock = Mathf.Min(stock + skillDef.rechargeStock, maxStock);
            rechargeStopwatch = stock >= maxStock ? 0f : rechargeStopwatch - finalRechargeInterval;
        }

        internal bool IsActivationStateActive() =>
            stateMachine && stateMachine.state != null && stateMachine.state.GetType() == skillDef.activationState.stateType;
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool beginSkillCooldownOnSkillEnd, cancelSprintingOnActivation = true, canceledFromSprinting, isCombatSkill = true, mustKeyPress;

        public class BaseSkillInstanceData { }

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual void OnUnassigned(GenericSkill skillSlot) { }

        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        public virtual bool CanExecute(GenericSkill skillSlot) =>
            IsReady(skillSlot) && skillSlot.stateMachine && !skillSlot.stateMachine.HasPendingState()
            && skillSlot.stateMachine.CanInterruptState(interruptPriority);

        public virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = EntityStateCatalog.InstantiateState(activationState);
            if (state is ISkillState skillState) skillState.activatorSkillSlot = skillSlot;
            return state;
        }

        /// <summary>
        /// isCombatSkill is never read here; in the game an activation is also reported to the
        /// body, and for a combat skill that resets the body's out-of-combat timer.
        /// </summary>
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            CharacterBody body = skillSlot.characterBody;
            if (cancelSprintingOnActivation && body) body.isSprinting = false;
            skillSlot.stock -= stockToConsume;
            StandIn.EventLog.Add("skill", $"{skillSlot.gameObject.name} {skillSlot.skillName}: {Language.GetString(skillNameToken)} -> {activationState} ({skillSlot.stock} stock left)");
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot)
        {
            skillSlot.RunRecharge(Time.fixedDeltaTime);
            CharacterBody body = skillSlot.characterBody;
            if (canceledFromSprinting && body && body.isSprinting && skillSlot.IsActivationStateActive())
                skillSlot.stateMachine.SetNextStateToMain();
        }
    }

    public class SkillFamily : ScriptableObject
    {
        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public SkillDef defaultSkillDef => variants.Length > defaultVariantIndex ? variants[defaultVariantIndex].skillDef : null;

        [System.Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public string unlockableName;
            public ViewablesCatalog.Node viewableNode;
        }
    }

    /// <summary>Each activation passes the current step to the new state, then advances it; the
    /// combo resets after stepGraceDuration seconds in which the skill could have been used.</summary>
    public class SteppedSkillDef : SkillDef
    {
        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public interface IStepSetter { void SetStep(int i); }

        public class InstanceData : BaseSkillInstanceData { public int step; public float stepResetTimer; }

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();

        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter) setter.SetStep(((InstanceData)skillSlot.skillInstanceData).step);
            return state;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            InstanceData data = (InstanceData)skillSlot.skillInstanceData;
            data.step = (data.step + 1) % Mathf.Max(1, stepCount);
        }

        public override void OnFixedUpdate(GenericSkill skillSlot)
        {
            base.OnFixedUpdate(skillSlot);
            InstanceData data = (InstanceData)skillSlot.skillInstanceData;
            data.stepResetTimer = skillSlot.CanExecute() ? data.stepResetTimer + Time.fixedDeltaTime : 0f;
            if (data.stepResetTimer > stepGraceDuration) data.step = 0;
        }
    }

    /// <summary>Ready only while the body's HuntressTracker has a target.</summary>
    public class HuntressTrackingSkillDef : SkillDef
    {
        public class InstanceData : BaseSkillInstanceData { public HuntressTracker huntressTracker; }

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) =>
            new InstanceData { huntressTracker = skillSlot.GetComponent<HuntressTracker>() };

        static bool HasTarget(GenericSkill skillSlot) =>
            skillSlot.skillInstanceData is InstanceData data && data.huntressTracker && data.huntressTracker.GetTrackingTarget();

        public override bool IsReady(GenericSkill skillSlot) => base.IsReady(skillSlot) && HasTarget(skillSlot);
        public override bool CanExecute(GenericSkill skillSlot) => HasTarget(skillSlot) && base.CanExecute(skillSlot);
    }

    public class ToolbotWeaponSkillDef : SkillDef
    {
        public string stanceName, entrySound, entryAnimState, enterGestureAnimState, exitAnimState, exitGestureAnimState;
        public int animatorWeaponIndex;
        public GameObject crosshairPrefab;
        public AnimationCurve crosshairSpreadCurve;
    }
}

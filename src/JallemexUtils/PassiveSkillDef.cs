using EntityStates;
using RoR2;
using RoR2.Skills;

namespace RandomSkills.JallemexUtils
{
    /// <summary>
    /// A skill def for a passive row. While it is assigned, the body's state machines named in
    /// stateMachineDefaults start in initalState and return to mainState; once unassigned they
    /// go back to the default states.
    /// </summary>
    public class PassiveSkillDef : SkillDef
    {
        public StateMachineDefaults[] stateMachineDefaults;

        public class StateMachineDefaults
        {
            public string machineName;
            public SerializableEntityStateType initalState;
            public SerializableEntityStateType mainState;
            public SerializableEntityStateType defaultInitalState;
            public SerializableEntityStateType defaultMainState;
        }

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            SetStates(skillSlot, true);
            return base.OnAssigned(skillSlot);
        }

        public override void OnUnassigned(GenericSkill skillSlot)
        {
            SetStates(skillSlot, false);
            base.OnUnassigned(skillSlot);
        }

        private void SetStates(GenericSkill skillSlot, bool assigned)
        {
            foreach (EntityStateMachine machine in skillSlot.GetComponents<EntityStateMachine>())
            {
                foreach (StateMachineDefaults defaults in stateMachineDefaults)
                {
                    if (machine.customName == defaults.machineName)
                    {
                        machine.initialStateType = assigned ? defaults.initalState : defaults.defaultInitalState;
                        machine.mainStateType = assigned ? defaults.mainState : defaults.defaultMainState;
                    }
                }
            }
        }
    }
}

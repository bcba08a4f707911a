// Stand-in for the game (RoR2): the entity state machine. It enters its initial state at Start,
// switches to a pending next state at the start of each fixed step, drives the state's
// FixedUpdate/Update and lets a new state interrupt only at or above the current state's minimum
// interrupt priority. Every change is logged as a "state" event.
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }
        public bool destroying { get; private set; }

        public static EntityStateMachine FindByCustomName(GameObject obj, string customName)
        {
            foreach (EntityStateMachine m in obj.GetComponents<EntityStateMachine>())
                if (m.customName == customName) return m;
            return null;
        }

        void Start()
        {
            if (state == null && nextState == null)
                SetState(EntityStateCatalog.InstantiateState(initialStateType) ?? new Idle());
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update() => state?.Update();

        void OnDestroy()
        {
            destroying = true;
            state?.OnExit();
        }

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            StandIn.EventLog.Add("state", $"{gameObject.name} {customName} -> {newState.GetType().FullName}");
            state?.OnExit();
            state = newState;
            newState.OnEnter();
        }

        public void SetNextState(EntityState newState)
        {
            newState.outer = this;
            nextState = newState;
        }

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType) ?? new Idle());

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState current = nextState ?? state;
            return current == null || current.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newState);
            return true;
        }

        public bool HasPendingState() => nextState != null;
    }
}

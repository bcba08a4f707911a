// Stand-in for the game (RoR2): the Huntress tracker (ten times a second it searches for the enemy
// nearest the aim, through the On.RoR2.HuntressTracker hook, and shows its indicator there) and
// SetStateOnHurt, which stuns a body by putting its main state machine in StunState and idling the rest.
using System.Linq;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class Indicator
    {
        public readonly GameObject owner;
        public GameObject visualizerPrefab, visualizerInstance;
        public Transform targetTransform;
        bool _active;

        public Indicator(GameObject owner, GameObject visualizerPrefab)
        {
            this.owner = owner;
            this.visualizerPrefab = visualizerPrefab;
        }

        public bool active
        {
            get => _active;
            set
            {
                _active = value;
                if (value && !visualizerInstance && visualizerPrefab) visualizerInstance = Object.Instantiate(visualizerPrefab);
                if (!value && visualizerInstance) { Object.Destroy(visualizerInstance); visualizerInstance = null; }
                UpdateVisualizer();
            }
        }

        internal void UpdateVisualizer()
        {
            if (!visualizerInstance) return;
            visualizerInstance.SetActive(targetTransform);
            if (targetTransform) visualizerInstance.transform.position = targetTransform.position;
        }
    }

    public class HuntressTracker : MonoBehaviour
    {
        public float maxTrackingDistance = 60f, maxTrackingAngle = 30f, trackerUpdateFrequency = 10f;
        public CharacterBody characterBody;
        public TeamComponent teamComponent;
        public InputBankTest inputBank;
        public HurtBox trackingTarget;
        public Indicator indicator;
        public BullseyeSearch search = new BullseyeSearch();
        float trackerUpdateStopwatch;

        void Awake()
        {
            search = new BullseyeSearch();
            characterBody = GetComponent<CharacterBody>();
            teamComponent = GetComponent<TeamComponent>();
            inputBank = GetComponent<InputBankTest>();
            indicator = new Indicator(gameObject, LegacyResourcesAPI.Load<GameObject>("Prefabs/HuntressTrackingIndicator"));
        }

        void OnEnable() { if (indicator != null) indicator.active = true; }
        void OnDisable() { if (indicator != null) indicator.active = false; }

        public HurtBox GetTrackingTarget() => trackingTarget;

        void FixedUpdate()
        {
            trackerUpdateStopwatch += Time.fixedDeltaTime;
            if (trackerUpdateStopwatch < 1f / trackerUpdateFrequency) return;
            trackerUpdateStopwatch -= 1f / trackerUpdateFrequency;
            SearchForTarget(inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward));
            indicator.targetTransform = trackingTarget ? trackingTarget.transform : null;
            indicator.UpdateVisualizer();
        }

        void SearchForTarget(Ray aimRay) =>
            On.RoR2.HuntressTracker.Invoke_SearchForTarget(this, aimRay, (self, ray) => self.OrigSearchForTarget(ray));

        void OrigSearchForTarget(Ray aimRay)
        {
            search.teamMaskFilter = TeamMask.GetUnprotectedTeams(teamComponent.teamIndex);
            search.filterByLoS = true;
            search.searchOrigin = aimRay.origin;
            search.searchDirection = aimRay.direction;
            search.sortMode = BullseyeSearch.SortMode.Angle;
            search.maxDistanceFilter = maxTrackingDistance;
            search.maxAngleFilter = maxTrackingAngle;
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            trackingTarget = search.GetResults().FirstOrDefault();
        }
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeHitStunned = true, canBeStunned = true, canBeFrozen = true;

        public static void SetStunOnObject(GameObject target, float duration)
        {
            SetStateOnHurt component = target ? target.GetComponent<SetStateOnHurt>() : null;
            if (component) component.SetStun(duration);
        }

        public void SetStun(float duration)
        {
            if (!canBeStunned || !targetStateMachine) return;
            if (!targetStateMachine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Frozen)) return;
            foreach (EntityStateMachine machine in idleStateMachine)
                if (machine) machine.SetNextState(new Idle());
        }
    }
}

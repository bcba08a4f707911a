// Stand-in for the game (RoR2): the character body with its stats (recalculated every fixed step from
// the base and per-level values and the buffs), buffs and timed buffs, teams, its master and the
// master's inventory. Start and FixedUpdate run through the On.RoR2.CharacterBody hooks.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex { None = -1 }

    public class CharacterBody : MonoBehaviour
    {
        [System.Flags]
        public enum BodyFlags : uint { None = 0, IgnoreFallDamage = 1, SprintAnyDirection = 16 }

        public BodyFlags bodyFlags;
        public bool isChampion, isPlayerControlled;
        // A body is a boss when its master is (the teleporter boss).
        public bool isBoss => master && master.isBoss;
        public string baseNameToken;
        public Transform aimOriginTransform;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f, baseRegen = 1f, levelRegen = 0.2f, baseMaxShield, levelMaxShield;
        public float baseMoveSpeed = 7f, levelMoveSpeed, baseAcceleration = 80f, baseJumpPower = 15f, levelJumpPower;
        public float baseDamage = 12f, levelDamage = 2.4f, baseAttackSpeed = 1f, levelAttackSpeed, baseCrit = 1f, levelCrit, baseArmor, levelArmor;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public float level = 1f;

        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float maxShield { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float armor { get; private set; }
        public bool isSprinting;
        public float spreadBloomAngle { get; private set; }
        public float aimTimer { get; private set; }

        // The game's BodyCatalog gives each body prefab an index; here it is derived from the body name.
        static readonly Dictionary<string, int> bodyIndices = new Dictionary<string, int>();
        BodyIndex _bodyIndex = BodyIndex.None;
        public BodyIndex bodyIndex
        {
            get
            {
                if (_bodyIndex != BodyIndex.None) return _bodyIndex;
                string key = name.Replace("(Clone)", "").Trim();
                if (!bodyIndices.TryGetValue(key, out int i)) bodyIndices[key] = i = bodyIndices.Count;
                return (BodyIndex)i;
            }
            set => _bodyIndex = value;
        }
        internal static void ResetStatics() => bodyIndices.Clear();

        public GameObject masterObject;
        public CharacterMaster master => masterObject ? masterObject.GetComponent<CharacterMaster>() : null;
        public Inventory inventory => master ? master.inventory : null;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();

        /// <summary>The body's collider radius (its capsule), and the height of its centre above its feet.</summary>
        public float radius { get { Collider c = BodyCollider(); return c is CapsuleCollider cap ? cap.radius : c is SphereCollider s ? s.radius : 0.5f; } }
        internal float footOffset { get { Collider c = BodyCollider(); return c ? c.Bottom : 1f; } }
        Collider BodyCollider()
        {
            foreach (Collider c in GetComponents<Collider>()) if (!c.isTrigger) return c;
            return null;
        }

        public Vector3 corePosition
        {
            get
            {
                Collider c = BodyCollider();
                return c is CapsuleCollider cap ? cap.transform.TransformPoint(cap.center) : c is SphereCollider s ? s.transform.TransformPoint(s.center) : transform.position;
            }
        }
        public Vector3 footPosition => transform.position + Vector3.down * footOffset;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : transform.position + Vector3.up * (footOffset * 0.6f);

        readonly Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();
        readonly List<(BuffIndex buff, float timer)> timedBuffs = new List<(BuffIndex, float)>();

        void Awake()
        {
            // When a body has no master, this stub makes a master object for it in Awake, so
            // master and inventory resolve from then on; the game does not create a master for a
            // body by itself.
            if (!masterObject)
            {
                masterObject = new GameObject(name.Replace("(Clone)", "") + "Master");
                masterObject.AddComponent<CharacterMaster>().bodyInstanceObject = gameObject;
            }
            RecalculateStats();
            HealthComponent hc = healthComponent;
            if (hc) hc.InitHealth();
        }

        void OnDestroy()
        {
            if (masterObject && masterObject.GetComponent<CharacterMaster>().bodyInstanceObject == gameObject) Destroy(masterObject);
        }

        void Start() => On.RoR2.CharacterBody.Invoke_Start(this, self => self.OrigStart());
        void OrigStart() => RecalculateStats();

        void FixedUpdate() => On.RoR2.CharacterBody.Invoke_FixedUpdate(this, self => self.OrigFixedUpdate());

        void OrigFixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                var t = timedBuffs[i];
                t.timer -= dt;
                if (t.timer > 0f) { timedBuffs[i] = t; continue; }
                timedBuffs.RemoveAt(i);
                RemoveBuff(t.buff);
            }
            aimTimer = Mathf.Max(0f, aimTimer - dt);
            spreadBloomAngle = Mathf.Max(0f, spreadBloomAngle - 45f * dt);
            RecalculateStats();
        }

        public void RecalculateStats()
        {
            float lvl = level - 1f;
            float oldMax = maxHealth;
            // Only level scaling and the three buffs below feed these stats here; unlike the game,
            // items in the inventory and any other buffs change no stat.
            maxHealth = baseMaxHealth + levelMaxHealth * lvl;
            maxShield = baseMaxShield + levelMaxShield * lvl;
            regen = baseRegen + levelRegen * lvl;
            jumpPower = baseJumpPower + levelJumpPower * lvl;
            maxJumpCount = baseJumpCount;
            damage = baseDamage + levelDamage * lvl;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * lvl;
            crit = baseCrit + levelCrit * lvl;
            armor = baseArmor + levelArmor * lvl;
            float slow = 0f;
            if (HasBuff(RoR2Content.Buffs.Slow50)) slow += 0.5f;
            if (HasBuff(RoR2Content.Buffs.Cripple)) { slow += 0.5f; armor -= 20f; }
            if (HasBuff(RoR2Content.Buffs.Pulverized)) armor -= 20f;
            float baseSpeed = baseMoveSpeed + levelMoveSpeed * lvl;
            moveSpeed = baseSpeed / (1f + slow) * (isSprinting ? sprintingSpeedMultiplier : 1f);
            acceleration = baseMoveSpeed > 0f ? baseAcceleration * moveSpeed / baseMoveSpeed : baseAcceleration;
            HealthComponent hc = healthComponent;
            if (!hc || !hc.alive) return;
            if (oldMax > 0f && maxHealth > oldMax) hc.health += maxHealth - oldMax;
            else if (hc.health > maxHealth) hc.health = maxHealth;
            if (hc.shield > maxShield) hc.shield = maxShield;
        }

        public bool RollCrit() => Util.CheckRoll(crit, master);
        public void SetAimTimer(float duration) => aimTimer = duration;
        public void AddSpreadBloom(float value) => spreadBloomAngle = Mathf.Min(spreadBloomAngle + value, 30f);
        public void SetSpreadBloom(float value, bool canOnlyIncreaseBloom = true)
        {
            if (!canOnlyIncreaseBloom || value > spreadBloomAngle) spreadBloomAngle = value;
        }

        public int GetBuffCount(BuffIndex buffType) => buffs.TryGetValue(buffType, out int n) ? n : 0;
        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;
        public bool HasBuff(BuffIndex buffType) => GetBuffCount(buffType) > 0;
        public bool HasBuff(BuffDef buffDef) => buffDef && HasBuff(buffDef.buffIndex);
        public void AddBuff(BuffDef buffDef) { if (buffDef) AddBuff(buffDef.buffIndex); }
        public void RemoveBuff(BuffDef buffDef) { if (buffDef) RemoveBuff(buffDef.buffIndex); }

        public void AddBuff(BuffIndex buffType)
        {
            BuffDef def = BuffCatalog.GetBuffDef(buffType);
            int n = GetBuffCount(buffType);
            buffs[buffType] = def && !def.canStack && n > 0 ? n : n + 1;
            StandIn.EventLog.Add("buff", $"{name} +{BuffName(buffType)} ({buffs[buffType]})");
            RecalculateStats();
        }

        public void RemoveBuff(BuffIndex buffType)
        {
            int n = GetBuffCount(buffType);
            if (n <= 0) return;
            buffs[buffType] = n - 1;
            StandIn.EventLog.Add("buff", $"{name} -{BuffName(buffType)} ({n - 1})");
            RecalculateStats();
        }

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef) return;
            BuffIndex index = buffDef.buffIndex;
            if (!buffDef.canStack && HasBuff(index))
            {
                for (int i = 0; i < timedBuffs.Count; i++)
                    if (timedBuffs[i].buff == index) timedBuffs[i] = (index, Mathf.Max(timedBuffs[i].timer, duration));
                return;
            }
            timedBuffs.Add((index, duration));
            AddBuff(index);
        }

        /// <summary>Removes every timed stack of the buff (and those stacks' counts).</summary>
        public void ClearTimedBuffs(BuffIndex buffType)
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
                if (timedBuffs[i].buff == buffType) { timedBuffs.RemoveAt(i); RemoveBuff(buffType); }
        }

        static string BuffName(BuffIndex index) { BuffDef def = BuffCatalog.GetBuffDef(index); return def ? def.name : index.ToString(); }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyInstanceObject;
        public bool isBoss;
        /// <summary>
        /// Unlike the game, reading inventory here adds an Inventory component to the master when
        /// it has none.
        /// </summary>
        public Inventory inventory => GetComponent<Inventory>() ?? gameObject.AddComponent<Inventory>();
        /// <summary>
        /// The team is read from the body's TeamComponent, and is None when there is no body; the
        /// game keeps a team index on the master itself.
        /// </summary>
        public TeamIndex teamIndex => bodyInstanceObject && bodyInstanceObject.GetComponent<TeamComponent>() ? bodyInstanceObject.GetComponent<TeamComponent>().teamIndex : TeamIndex.None;
    }

    public enum ItemIndex { None = -1 }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
    }

    public class Inventory : MonoBehaviour
    {
        public int[] itemStacks = new int[1];
        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();

        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            if ((int)itemIndex < 0 || count <= 0) return;
            if ((int)itemIndex >= itemStacks.Length) System.Array.Resize(ref itemStacks, (int)itemIndex + 1);
            if (itemStacks[(int)itemIndex] == 0) itemAcquisitionOrder.Add(itemIndex);
            itemStacks[(int)itemIndex] += count;
        }

        public int GetItemCount(ItemIndex itemIndex) =>
            (int)itemIndex >= 0 && (int)itemIndex < itemStacks.Length ? itemStacks[(int)itemIndex] : 0;

        public void ResetItem(ItemIndex itemIndex)
        {
            if ((int)itemIndex < 0 || (int)itemIndex >= itemStacks.Length) return;
            itemStacks[(int)itemIndex] = 0;
            itemAcquisitionOrder.Remove(itemIndex);
        }

        public void CopyItemsFrom(Inventory other)
        {
            itemStacks = (int[])other.itemStacks.Clone();
            itemAcquisitionOrder.Clear();
            itemAcquisitionOrder.AddRange(other.itemAcquisitionOrder);
        }
    }

    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player = 1, Monster = 2 }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent t = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return t ? t.teamIndex : TeamIndex.None;
        }
    }
}

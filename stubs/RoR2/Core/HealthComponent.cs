// Stand-in for the game (RoR2): a body's health and shield. TakeDamage applies crits and armour,
// takes shield first, logs a "damage" event and kills the body at zero (its state machines go idle).
// God mode and the HiddenInvincibility buff reject damage. Regeneration runs every fixed step.
using EntityStates;
using UnityEngine;
using static StandIn.Hits;

namespace RoR2
{
    public class HealthComponent : MonoBehaviour
    {
        public float health, shield;
        public bool godMode;
        bool initialized;

        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : 100f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;

        void Awake() => InitHealth();

        internal void InitHealth()
        {
            CharacterBody b = body;
            if (initialized || !b) return;
            initialized = true;
            b.RecalculateStats();
            health = fullHealth;
            shield = fullShield;
        }

        void FixedUpdate()
        {
            CharacterBody b = body;
            if (alive && b && b.regen > 0f && health < fullHealth)
                health = Mathf.Min(fullHealth, health + b.regen * Time.fixedDeltaTime);
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive || damageInfo == null) return;
            string attacker = damageInfo.attacker ? damageInfo.attacker.name : "world";
            CharacterBody b = body;
            if (godMode || b && b.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                damageInfo.rejected = true;
                StandIn.EventLog.Add("damage", $"{name} rejected {N(damageInfo.damage)} ({damageInfo.damageType}) from {attacker}");
                return;
            }
            float amount = damageInfo.damage;
            if (damageInfo.crit) amount *= 2f;
            float armor = b ? b.armor : 0f;
            amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            float toShield = Mathf.Min(shield, amount);
            shield -= toShield;
            health -= amount - toShield;
            bool killed = health <= 0f;
            if (killed) health = 0f;
            StandIn.EventLog.Add("damage", $"{name} took {N(amount)} ({damageInfo.damageType}{(damageInfo.crit ? ", crit" : "")}) from {attacker}, health {N(combinedHealth)}/{N(fullCombinedHealth)}{(killed ? ", killed" : "")}");
            // On death this stub only puts every state machine on the object into Idle. The game
            // instead sends the body into its death state and runs its kill handling.
            if (killed)
                foreach (EntityStateMachine machine in GetComponents<EntityStateMachine>()) machine.SetState(new Idle());
        }

        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            CharacterBody b = body;
            if (b && b.characterMotor) b.characterMotor.ApplyForce(force, alwaysApply, disableAirControlUntilCollision);
            else if (b && b.rigidbody) b.rigidbody.AddForce(force, ForceMode.Impulse);
        }
    }
}

/*
 * Passive states that apply one of two stat setups and then leave at once. OnEnter stores the
 * subclass's passiveIndex in a MercPassiveIndex component on the body and requests the main state.
 * OnExit reads that component back to choose which setup to apply.
 */
using UnityEngine;
using RoR2;
using EntityStates;

using UnityEngine.AddressableAssets;

namespace RandomSkills.MyEntityStates.Passives
{
    public class BasePassive : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            // One component per body: a later entry sets the index on the same one OnExit reads.
            MercPassiveIndex mPI = base.gameObject.GetComponent<MercPassiveIndex>();
            if (!mPI) mPI = base.gameObject.AddComponent<MercPassiveIndex>();
            mPI.passiveIndex = this.passiveIndex;
            // Asking for main here means the stats are applied almost straight away, through
            // OnExit.
            this.outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            MercPassiveIndex mPI = base.gameObject.GetComponent<MercPassiveIndex>();
            // Index 1 gives one base jump, 50 base crit and the crit-conversion item. Every other
            // value, including 0, gives two jumps, sprinting in any direction and 100 base
            // acceleration.
            switch (mPI.passiveIndex)
            {
                case 1:
                    base.characterBody.baseJumpCount = 1;
                    base.characterBody.baseCrit = 50f;
                    // One ConvertCritChanceToCritDamage item, however often this passive is
                    // applied.
                    if (base.characterBody.inventory.GetItemCount(RoR2.DLC1Content.Items.ConvertCritChanceToCritDamage.itemIndex) == 0)
                    {
                        base.characterBody.inventory.GiveItem(RoR2.DLC1Content.Items.ConvertCritChanceToCritDamage.itemIndex, 1);
                    }
                    break;
                default:
                    base.characterBody.baseJumpCount = 2;
                    base.characterBody.bodyFlags |= CharacterBody.BodyFlags.SprintAnyDirection;
                    base.characterBody.baseAcceleration = 100f;
                    break;
            }

            base.OnExit();
        }

        /// <summary>
        /// Subclasses set this before they call base.OnEnter.
        /// </summary>
        public int passiveIndex = 0;
    }
}

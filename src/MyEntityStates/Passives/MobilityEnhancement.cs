/*
 * Selects the default mobility setup by setting index 0 before BasePassive.OnEnter stores it.
 */
using UnityEngine;
using RoR2;
using EntityStates;

using UnityEngine.AddressableAssets;

namespace RandomSkills.MyEntityStates.Passives
{
    class MobilityEnhancement : BasePassive
    {
        public override void OnEnter()
        {
            this.passiveIndex = 0;
            base.OnEnter();
        }

    }
}

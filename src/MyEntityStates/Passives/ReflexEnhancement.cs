/*
 * Selects setup 1, the crit setup, by setting the index before BasePassive.OnEnter stores it.
 */
using UnityEngine;
using RoR2;
using EntityStates;

using UnityEngine.AddressableAssets;

namespace RandomSkills.MyEntityStates.Passives
{
    class ReflexEnhancement : BasePassive
    {
        public override void OnEnter()
        {
            this.passiveIndex = 1;
            base.OnEnter();
        }
    }
}

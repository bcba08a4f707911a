/*
 * Scales the body's base attack speed, move speed and armor with the fraction of combined health
 * lost, recalculated every physics tick once that fraction reaches 0.2.
 */
using System;
using UnityEngine;
using RoR2;
using Object = UnityEngine.Object;

namespace RandomSkills
{
    class BerserkController : MonoBehaviour
    {
		private void OnEnable() {
			this.characterBody = base.gameObject.GetComponent<CharacterBody>();
			this.healthComponent = characterBody.healthComponent;
		}
		private void FixedUpdate() {
			// Example: half health gives x = 0.5, so attack speed 1.175, move speed 7.125 and
			// armor 37.5.
			float x = (healthComponent.fullCombinedHealth - healthComponent.combinedHealth) / healthComponent.fullCombinedHealth;
			characterBody.baseAttackSpeed = (x >= 0.2f) ? (0.8f + 1.25f * (x - 0.2f)) : 0.8f;
			characterBody.baseMoveSpeed = (x >= 0.2f) ? (6f + 3.75f * (x - 0.2f)) : 6f;
			characterBody.baseArmor = (x >= 0.2f) ? (0f + 125f * (x - 0.2f)) : 0f;
		}
		private CharacterBody characterBody;
		private HealthComponent healthComponent;
	}
}

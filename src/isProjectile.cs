/*
 * Turns the body into a thrown hazard for three seconds. While enabled it ignores fall damage and
 * has god mode. Every 0.07 s the server fires a shock blast around it, credited to owner, dealing
 * the owner's damage times Main.ThrowDamage. After three seconds of physics ticks the component
 * disables and destroys itself.
 */
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RandomSkills
{
    class isProjectile : MonoBehaviour
    {
		private void OnEnable() {
			this.rigidbody = base.gameObject.GetComponent<Rigidbody>();
			this.characterBody = base.gameObject.GetComponent<CharacterBody>();
			if (this.characterBody) {
				// These are saved before being overwritten so OnDisable does not strip settings
				// the body already had.
				this.ignoredFallDamage = (this.characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0;
				this.hadGodMode = this.characterBody.healthComponent.godMode;
				this.characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
				this.characterBody.healthComponent.godMode = true;
			}
		}
		private void OnDisable() {
			if (this.characterBody) {
				// The flag and god mode go back to what the body had before OnEnable.
				if (!this.ignoredFallDamage) this.characterBody.bodyFlags -= CharacterBody.BodyFlags.IgnoreFallDamage;
				this.characterBody.healthComponent.godMode = this.hadGodMode;
			}
		}
		private void FixedUpdate() {
			this.fixedAge += Time.fixedDeltaTime;
			this.timer += Time.fixedDeltaTime;
			// timer starts at 1, so the first tick already passes 0.07 and a blast fires at once.
			// After that, with a 0.02 s tick, one fires every fourth tick.
			if (this.timer > 0.07) {
				this.timer = 0f;
				// Every peer runs this component; only the server fires the blasts.
				if (this.owner && NetworkServer.active) {
					// The radius is the thrown body's own radius plus 8. owner must have a
					// CharacterBody, which supplies crit, damage and master.
					BlastAttack blastAttack = new BlastAttack {
						radius = this.characterBody.radius + 8f,
						procCoefficient = 1f,
						position = Util.GetCorePosition(base.gameObject),
						attacker = this.owner,
						crit = Util.CheckRoll(this.owner.GetComponent<CharacterBody>().crit, this.owner.GetComponent<CharacterBody>().master),
						baseDamage = this.owner.GetComponent<CharacterBody>().damage * Main.ThrowDamage.Value,
						falloffModel = BlastAttack.FalloffModel.None,
						baseForce = 1000f,
						teamIndex = TeamComponent.GetObjectTeam(this.owner),
						damageType = DamageType.Shock5s,
						impactEffect = EffectCatalog.FindEffectIndexFromPrefab(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Loader/OmniImpactVFXLoaderLightning.prefab").WaitForCompletion()),
						attackerFiltering = AttackerFiltering.NeverHitSelf
					};
					blastAttack.Fire();
					Debug.Log(blastAttack.baseDamage);
				}
			}
			// Disabling first runs OnDisable immediately, so the body's settings are restored
			// before Destroy removes the component at the end of the frame.
			if (this.fixedAge >= 3f) {
				base.enabled = false;
				UnityEngine.Object.Destroy(this);
			}
		}
		public GameObject owner;
		private float timer = 1f;
		private float fixedAge = 0f;
		private CharacterBody characterBody;
		private Rigidbody rigidbody;
		private bool ignoredFallDamage;
		private bool hadGodMode;
	}
}

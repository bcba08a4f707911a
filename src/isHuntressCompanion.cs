/*
 * Makes the body a companion that orbits its parent. On enable it turns off rigidbody collision
 * detection, removes regeneration, grants HiddenInvincibility and adds an energized overlay to its
 * model. Each physics tick it steers toward a point circling the parent, faces the owner's forward
 * direction and fires at crippled enemies. Once a second it replaces its items with a copy of the
 * owner's inventory. When owner is null, facing and inventory copying are skipped.
 */
using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace RandomSkills
{
    class isHuntressCompanion : MonoBehaviour
    {
		private void OnEnable() {
			this.rigidbody = base.gameObject.GetComponent<Rigidbody>();
			if (this.rigidbody) {
				this.rigidbody.detectCollisions = false;
			}
			this.characterBody = base.gameObject.GetComponent<CharacterBody>();
			// The body must have a ModelLocator. modelTransform itself may be null, which skips
			// the overlay.
			this.modelTransform = base.gameObject.GetComponent<ModelLocator>().modelTransform;
			this.rigidDirection = base.gameObject.GetComponent<RigidbodyDirection>();
			this.rigidMotor = base.gameObject.GetComponent<RigidbodyMotor>();
			// Zeroing both the base and per-level regen stops health recovery at every level.
			this.characterBody.baseRegen = 0f;
			this.characterBody.levelRegen = 0f;
			this.characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
			if (this.modelTransform) {
				TemporaryOverlay temporaryOverlay = this.modelTransform.gameObject.AddComponent<TemporaryOverlay>();
				// Over 10000 s, alpha follows the ease-in-out curve from 1 to 0, and the component
				// is destroyed when it ends.
				temporaryOverlay.duration = 10000f;
				temporaryOverlay.animateShaderAlpha = true;
				temporaryOverlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
				temporaryOverlay.destroyComponentOnEnd = true;
				temporaryOverlay.originalMaterial = LegacyResourcesAPI.Load<Material>("Materials/matMercEnergized");
				temporaryOverlay.AddToCharacerModel(this.modelTransform.GetComponent<CharacterModel>());
			}
		}
		private void OnDisable() {
			if (this.rigidbody) {
				this.rigidbody.detectCollisions = true;
			}
		}
		private void FixedUpdate() {
			if (this.rigidbody) {
				// The orbit angle grows 90 degrees per second, one full circle every 4 s, at
				// distanceH out from the parent and distanceV above it.
				this.timeTracker += Time.fixedDeltaTime;
				Quaternion rotation = Quaternion.AngleAxis(this.timeTracker * 90f, Vector3.up);
				Vector3 orbitPoint = base.transform.parent.position + rotation * Vector3.forward * this.distanceH + Vector3.up * this.distanceV;
				Vector3 position = base.gameObject.transform.position;
				// This assumes a RigidbodyMotor whenever a Rigidbody exists. Root motion covers
				// twice the gap per second, so the body eases toward the moving point: a 10-unit
				// gap at a 0.02 s tick moves it 0.4 units.
				this.rigidMotor.rootMotion += (orbitPoint - position) * Time.fixedDeltaTime * 2f;
			}
			if (this.rigidDirection && this.owner) {
				// The owner must have a CharacterDirection, whose forward vector becomes the
				// companion's aim.
				this.rigidDirection.aimDirection = this.owner.GetComponent<CharacterDirection>().forward;
			}
			this.TryToFire();
			this.UpdateInventory();
		}
		private void TryToFire() {
			this.fireTimer += Time.fixedDeltaTime;
			// The fire interval is 1/attackSpeed seconds, so at attack speed 2 a volley is tried
			// every 0.5 s. The timer resets whether or not anything is shot.
			if (this.fireTimer >= 1f / this.characterBody.attackSpeed) {
				this.fireTimer = 0f;
				BullseyeSearch bullseyeSearch = new BullseyeSearch();
				// The search finds enemies in line of sight within 60 units and 90 degrees of the
				// companion's aim, sorted by angle, excluding the companion itself.
				bullseyeSearch.teamMaskFilter = TeamMask.GetUnprotectedTeams(this.characterBody.teamComponent.teamIndex);
				bullseyeSearch.filterByLoS = true;
				bullseyeSearch.searchOrigin = this.characterBody.inputBank.GetAimRay().origin;
				bullseyeSearch.searchDirection = this.characterBody.inputBank.GetAimRay().direction;
				bullseyeSearch.sortMode = BullseyeSearch.SortMode.Angle;
				bullseyeSearch.maxDistanceFilter = 60f;
				bullseyeSearch.maxAngleFilter = 90f;
				bullseyeSearch.RefreshCandidates();
				bullseyeSearch.FilterOutGameObject(this.characterBody.gameObject);
				// Invalid hurtboxes are dropped and duplicates per entity removed, so each enemy
				// is considered once per volley.
				List<HurtBox> targets = (from v in bullseyeSearch.GetResults()
									  where v.IsValid()
									  select v).Distinct<HurtBox>(default(HurtBox.EntityEqualityComparer)).ToList<HurtBox>();
				for (int i = 0; i < targets.Count; i++) {
					// Only crippled targets are shot, and each shot removes one Cripple stack from
					// the target.
					if (targets[i].healthComponent.body.HasBuff(RoR2Content.Buffs.Cripple)) {
						// A zero-spread bullet aimed along the normalized vector from the
						// companion's position to the target's transform position.
						new BulletAttack {
							falloffModel = BulletAttack.FalloffModel.None,
							damage = 1f * this.characterBody.damage,
							isCrit = this.characterBody.RollCrit(),
							minSpread = 0f,
							maxSpread = 0f,
							owner = this.characterBody.gameObject,
							procCoefficient = 0.2f,
							tracerEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Huntress/TracerHuntressSnipe.prefab").WaitForCompletion(),
							_maxDistance = 60f,
							bulletCount = 1U,
							damageType = DamageType.Generic,
							force = 0f,
							origin = this.characterBody.transform.position,
							_aimVector = (targets[i].gameObject.transform.position - this.characterBody.transform.position) / (targets[i].gameObject.transform.position - this.characterBody.transform.position).magnitude
						}.Fire();
						Util.PlaySound("Play_huntress_R_snipe_shoot", this.characterBody.gameObject);
						targets[i].healthComponent.body.RemoveBuff(RoR2Content.Buffs.Cripple);
					}
				}
			}
		}
		private void UpdateInventory() {
			this.inventoryTimer += Time.fixedDeltaTime;
			if (this.inventoryTimer >= 1f) {
				this.inventoryTimer = 0f;
				if (this.owner) {
					CharacterBody ownerBody = this.owner.GetComponent<CharacterBody>();
					if (ownerBody && ownerBody.inventory) {
						// Each held item is reset and removed from the acquisition order before
						// CopyItemsFrom runs, so the copy starts from an empty inventory.
						int[] itemStacks = this.characterBody.inventory.itemStacks;
						for (int i = 0; i < itemStacks.Length; i++) {
							if (itemStacks[i] > 0) {
								this.characterBody.inventory.itemAcquisitionOrder.Remove((ItemIndex)i);
								this.characterBody.inventory.ResetItem((ItemIndex)i);
							}
						}
						this.characterBody.inventory.CopyItemsFrom(ownerBody.inventory);
					}
				}
			}
		}
		/// <summary>
		/// Orbit radius and height above the parent, in world units.
		/// </summary>
		public float distanceH = 7f;
		public float distanceV = 5f;
		private float fireTimer = 0f;
		private float inventoryTimer = 0f;
		private CharacterBody characterBody;
		private Transform modelTransform;
		private RigidbodyDirection rigidDirection;
		private Rigidbody rigidbody;
		private RigidbodyMotor rigidMotor;
		public GameObject owner;
		private float timeTracker;
	}
}

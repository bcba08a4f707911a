/*
 * Pins the body to its parent transform each physics tick, through its CharacterMotor (raised by
 * the body radius) or its RigidbodyMotor. While enabled, the rigidbody does not detect collisions,
 * and the body ignores fall damage and has god mode; OnDisable undoes these.
 */
using KinematicCharacterController;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace RandomSkills
{
    class isBaby : MonoBehaviour
    {
		private void OnEnable() {
			this.rigidbody = base.gameObject.GetComponent<Rigidbody>();
			if (this.rigidbody) {
				this.rigidbody.detectCollisions = false;
			}
			this.characterMotor = base.gameObject.GetComponent<CharacterMotor>();
			this.characterBody = base.gameObject.GetComponent<CharacterBody>();
			if (this.characterBody) {
				// Both values are saved before being overwritten. Without them, disabling would
				// clear settings the body already had.
				this.ignoredFallDamage = (this.characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0;
				this.hadGodMode = this.characterBody.healthComponent.godMode;
				this.characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
				this.characterBody.healthComponent.godMode = true;
			}
			this.rigidMotor = base.gameObject.GetComponent<RigidbodyMotor>();
		}
		private void OnDisable() {
			if (this.rigidbody) {
				this.rigidbody.detectCollisions = true;
			}
			if (this.characterBody) {
				// The flag and god mode go back to what the body had before OnEnable.
				if (!this.ignoredFallDamage) this.characterBody.bodyFlags -= CharacterBody.BodyFlags.IgnoreFallDamage;
				this.characterBody.healthComponent.godMode = this.hadGodMode;
			}
		}
		private void FixedUpdate() {
			if (this.characterMotor) {
				// A parent transform is required. The motor is teleported, and the true argument
				// skips interpolation. Offsetting by radius keeps the body above the parent's
				// origin.
				this.characterMotor.Motor.SetPositionAndRotation(base.gameObject.transform.parent.position + Vector3.up * this.characterBody.radius, base.gameObject.transform.parent.rotation, true);
			}
			if (this.rigidMotor) {
				// Rigidbody-driven bodies are moved to the parent position with no radius offset.
				this.rigidMotor.rigid.MovePosition(base.gameObject.transform.parent.position);
			}
		}
		private CharacterMotor characterMotor;
		private CharacterBody characterBody;
		private Rigidbody rigidbody;
		private RigidbodyMotor rigidMotor;
		private bool ignoredFallDamage;
		private bool hadGodMode;
    }
}

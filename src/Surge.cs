/*
 * Mage flight state driven by FlyUpState's values. On entry it plays the fly-up sound, effects and
 * animation, zeroes velocity and, on the server, fires a shock blast at blastPosition. Each tick
 * it moves the body along the current aim direction with vertical velocity held at zero. The
 * authority also fires a one-bounce lightning orb at a nearby target; each hit sets the state's
 * age back by 0.5 s, which lengthens the flight, and fires a weaker shock blast. The state ends
 * once its age reaches FlyUpState.duration.
 */
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Networking;
using EntityStates.Mage;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;
using System.Linq;

namespace RandomSkills
{
    class Surge : MageCharacterMain
    {
		public override void OnEnter() {
			base.OnEnter();
			Util.PlaySound(EntityStates.Mage.FlyUpState.beginSoundString, base.gameObject);
			this.modelTransform = base.GetModelTransform();
			// flyVector is captured before CreateBlinkEffect because that method uses it to orient
			// the effect.
			this.flyVector = base.GetAimRay().direction;
			this.CreateBlinkEffect(RoR2.Util.GetCorePosition(base.gameObject));
			base.PlayCrossfade("Body", "FlyUp", "FlyUp.playbackRate", EntityStates.Mage.FlyUpState.duration, 0.1f);
			base.characterMotor.Motor.ForceUnground();
			base.characterMotor.velocity = Vector3.zero;
			EffectManager.SimpleMuzzleFlash(EntityStates.Mage.FlyUpState.muzzleflashEffect, base.gameObject, "MuzzleLeft", false);
			EffectManager.SimpleMuzzleFlash(EntityStates.Mage.FlyUpState.muzzleflashEffect, base.gameObject, "MuzzleRight", false);
			// blastPosition is written only on the authority. OnSerialize and OnDeserialize carry
			// it to other instances of this state.
			if (base.isAuthority) {
				this.blastPosition = base.characterBody.corePosition;
			}
			if (NetworkServer.active) {
				// The entry blast deals the full blastAttackDamageCoefficient times the body's
				// damage, with no falloff across the radius, and never hits the caster.
				new BlastAttack {
					radius = EntityStates.Mage.FlyUpState.blastAttackRadius,
					procCoefficient = EntityStates.Mage.FlyUpState.blastAttackProcCoefficient,
					position = this.blastPosition,
					attacker = base.gameObject,
					crit = Util.CheckRoll(base.characterBody.crit, base.characterBody.master),
					baseDamage = base.characterBody.damage * EntityStates.Mage.FlyUpState.blastAttackDamageCoefficient,
					falloffModel = BlastAttack.FalloffModel.None,
					baseForce = EntityStates.Mage.FlyUpState.blastAttackForce,
					teamIndex = TeamComponent.GetObjectTeam(base.gameObject),
					damageType = DamageType.Shock5s,
					attackerFiltering = AttackerFiltering.NeverHitSelf
				}.Fire();
			}
		}
		/// <summary>
		/// blastPosition is written after the base state's data, so OnDeserialize must read it in
		/// the same order.
		/// </summary>
		public override void OnSerialize(NetworkWriter writer) {
			base.OnSerialize(writer);
			writer.Write(this.blastPosition);
		}
		public override void OnDeserialize(NetworkReader reader) {
			base.OnDeserialize(reader);
			this.blastPosition = reader.ReadVector3();
		}
		public override void HandleMovements() {
			base.HandleMovements();
			// This root motion is added on top of base movement. Speed comes from FlyUpState's
			// curve, sampled at the fraction of duration elapsed; because fixedAge can be pushed
			// back, the sample point moves back as well.
			base.characterMotor.rootMotion += this.flyVector * (this.moveSpeedStat * EntityStates.Mage.FlyUpState.speedCoefficientCurve.Evaluate(base.fixedAge / EntityStates.Mage.FlyUpState.duration) * Time.fixedDeltaTime);
			// Zeroing vertical velocity every tick stops gravity from building up, so height
			// changes only through flyVector's vertical part.
			base.characterMotor.velocity.y = 0f;
		}
		/// <summary>
		/// Spawns the blink effect at origin, facing along flyVector.
		/// </summary>
		private void CreateBlinkEffect(Vector3 origin) {
			RoR2.EffectData effectData = new RoR2.EffectData();
			effectData.rotation = Util.QuaternionSafeLookRotation(this.flyVector);
			effectData.origin = origin;
			EffectManager.SpawnEffect(EntityStates.Mage.FlyUpState.blinkPrefab, effectData, false);
		}
		public override void FixedUpdate() {
			this.timer += Time.fixedDeltaTime;
			// The authority tries to fire at most every 0.4 seconds; the timer resets only when a
			// target is found, so it retries every tick until one is.
			if (this.timer > 0.4 && base.isAuthority) {
				// The orb deals the body's damage with one bounce, and its range is 15 around the
				// body's transform position.
				LightningOrb lightningOrb = new LightningOrb();
				lightningOrb.origin = base.characterBody.corePosition;
				lightningOrb.damageValue = base.characterBody.damage * 1f;
				lightningOrb.isCrit = base.RollCrit();
				lightningOrb.bouncesRemaining = 1;
				lightningOrb.teamIndex = base.characterBody.teamComponent.teamIndex;
				lightningOrb.attacker = base.characterBody.gameObject;
				lightningOrb.procCoefficient = 1;
				lightningOrb.bouncedObjects = new List<HealthComponent>();
				lightningOrb.lightningType = LightningOrb.LightningType.MageLightning;
				lightningOrb.damageColorIndex = DamageColorIndex.Default;
				lightningOrb.range = 15;
				HurtBox hurtBox = lightningOrb.PickNextTarget(base.transform.position);
				if (hurtBox) {
					lightningOrb.target = hurtBox;
					OrbManager.instance.AddOrb(lightningOrb);
					// Each hit sets the age back 0.5 s, with a floor of 0.1. An age of 1.2 becomes
					// 0.7, and an age of 0.3 becomes 0.1.
					base.fixedAge = Mathf.Max(base.fixedAge - 0.5f, 0.1f);
					RoR2.EffectManager.SimpleMuzzleFlash(EntityStates.Mage.FlyUpState.muzzleflashEffect, base.gameObject, "MuzzleLeft", false);
					RoR2.EffectManager.SimpleMuzzleFlash(EntityStates.Mage.FlyUpState.muzzleflashEffect, base.gameObject, "MuzzleRight", false);
					RoR2.EffectData effectData = new RoR2.EffectData();
					effectData.rotation = RoR2.Util.QuaternionSafeLookRotation(this.flyVector);
					effectData.origin = Util.GetCorePosition(base.gameObject);
					RoR2.EffectManager.SpawnEffect(EntityStates.Mage.FlyUpState.blinkPrefab, effectData, false);
					// The per-hit blast reuses the entry blast's radius and force at one tenth of
					// its damage, centred on the body's current core position.
					new BlastAttack {
						radius = EntityStates.Mage.FlyUpState.blastAttackRadius,
						procCoefficient = EntityStates.Mage.FlyUpState.blastAttackProcCoefficient,
						position = Util.GetCorePosition(base.gameObject),
						attacker = base.gameObject,
						crit = Util.CheckRoll(base.characterBody.crit, base.characterBody.master),
						baseDamage = base.characterBody.damage * EntityStates.Mage.FlyUpState.blastAttackDamageCoefficient / 10,
						falloffModel = BlastAttack.FalloffModel.None,
						baseForce = EntityStates.Mage.FlyUpState.blastAttackForce,
						teamIndex = TeamComponent.GetObjectTeam(base.gameObject),
						damageType = DamageType.Shock5s,
						attackerFiltering = AttackerFiltering.NeverHitSelf
					}.Fire();
					this.timer = 0f;
				}
			}
			// Aim is read again every tick, so the flight steers with the camera. The new
			// direction feeds later movement and effect rotation.
			this.flyVector = base.GetAimRay().direction;
			base.FixedUpdate();
			// Only the authority ends the state. With no hits, the flight lasts
			// FlyUpState.duration seconds of age.
			if (base.fixedAge >= EntityStates.Mage.FlyUpState.duration && base.isAuthority) {
				this.outer.SetNextStateToMain();
			}
		}
		public override void OnExit() {
			// The end sound is skipped when the state machine is being destroyed.
			if (!this.outer.destroying) {
				Util.PlaySound(EntityStates.Mage.FlyUpState.endSoundString, base.gameObject);
			}
			base.OnExit();
		}
		/// <summary>
		/// Aim direction that drives movement and effect rotation.
		/// </summary>
		private Vector3 flyVector = Vector3.zero;
		/// <summary>
		/// Seconds since the last orb fired. It starts at zero, so the first shot can come after
		/// 0.4 s.
		/// </summary>
		private float timer = 0f;
		private Transform modelTransform;
		private CharacterModel characterModel;
		private HurtBoxGroup hurtboxGroup;
		private Vector3 blastPosition;
		public static GameObject blinkPrefab = EntityStates.Mage.FlyUpState.blinkPrefab;
		public static float duration = 1.66f;
		public static string beginSoundString = "Play_mage_R_lightningBlast";
		public static string endSoundString = "";
		public static AnimationCurve speedCoefficientCurve = EntityStates.Mage.FlyUpState.speedCoefficientCurve;
		public static GameObject muzzleflashEffect = EntityStates.Mage.FlyUpState.muzzleflashEffect;
		public static float blastAttackRadius = 14f;
		public static float blastAttackDamageCoefficient = 1f;
		public static float blastAttackProcCoefficient = 1f;
		public static float blastAttackForce = 1100f;
	}

}

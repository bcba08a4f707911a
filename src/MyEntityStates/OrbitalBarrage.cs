/*
 * Aimed barrage skill state. On entry it sets the aim pose, muzzle effect and loop sound, and it
 * spawns an area indicator that UpdateAreaIndicator moves each tick to where the aim ray hits
 * within BarrageRange. While primary is held, a projectile drops near the indicator at the
 * configured rate until a shot budget, scaled by attack speed, is used up. The state then waits
 * out the exit duration before it returns to main. OnExit stops the sounds and destroys the muzzle
 * effect and the indicator.
 */
using System;

using UnityEngine;
using RoR2;
using RoR2.Projectile;
using EntityStates;
using EntityStates.Captain.Weapon;
using EntityStates.Huntress;

using UnityEngine.AddressableAssets;

namespace RandomSkills.MyEntityStates
{
    class OrbitalBarrage : BaseState
	{
		private float exitDuration
		{
			get
			{
				// Higher attack speed shortens the wait. At attack speed 2 the wait is half of
				// SetupAirstrike.baseExitDuration.
				return SetupAirstrike.baseExitDuration / this.attackSpeedStat;
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// fireCount is a float. Example: with BarrageCount 5 and attack speed 1.3 the budget
			// is 6.5, which counts down 6.5, 5.5 … 0.5, -0.5, so seven shots fire.
			this.fireCount = Main.BarrageCount.Value * this.attackSpeedStat;
			this.modelAnimator = base.GetModelAnimator();
			if (this.modelAnimator)
			{
				this.modelAnimator.SetBool("PrepAirstrike", true);
			}
			base.PlayCrossfade("Gesture, Override", "PrepAirstrike", 0.1f);
			base.PlayCrossfade("Gesture, Additive", "PrepAirstrike", 0.1f);
			Transform effectMuzzle = base.FindModelChild(SetupAirstrike.effectMuzzleString);
			if (effectMuzzle)
			{
				this.effectMuzzleInstance = UnityEngine.Object.Instantiate<GameObject>(SetupAirstrike.effectMuzzlePrefab, effectMuzzle);
			}
			Util.PlaySound(SetupAirstrike.enterSoundString, base.gameObject);
			Util.PlaySound("Play_captain_shift_active_loop", base.gameObject);

			this.areaIndicatorInstance = UnityEngine.Object.Instantiate<GameObject>(ArrowRain.areaIndicatorPrefab);
			this.areaIndicatorInstance.transform.localScale = new Vector3(ArrowRain.arrowRainRadius, ArrowRain.arrowRainRadius, ArrowRain.arrowRainRadius);
		this.UpdateAreaIndicator();
		}

		private void UpdateAreaIndicator()
		{
			bool hadGoodPlacement = this.goodPlacement;
			this.goodPlacement = false;
			this.areaIndicatorInstance.SetActive(true);
			if (this.areaIndicatorInstance)
			{
				float maxDistance = Main.BarrageRange.Value;
				float extraRaycastDistance = 0f;
				Ray aimRay = base.GetAimRay();
				RaycastHit raycastHit;
				// The ray is adjusted for the camera rig, and the extra distance it reports is
				// added to the range. The ray can hit world geometry or precise entity hitboxes.
				if (Physics.Raycast(CameraRigController.ModifyAimRayIfApplicable(aimRay, base.gameObject, out extraRaycastDistance), out raycastHit, maxDistance + extraRaycastDistance, LayerIndex.entityPrecise.mask | LayerIndex.world.mask))
				{
					this.areaIndicatorInstance.transform.position = raycastHit.point;
					this.areaIndicatorInstance.transform.up = raycastHit.normal;
					this.areaIndicatorInstance.transform.forward = -aimRay.direction;
					this.goodPlacement = (Vector3.Angle(Vector3.up, raycastHit.normal) < 1000f);
				}
			}
			// On a miss, goodPlacement stays false and the indicator is hidden. It keeps its last
			// position, though, and fire still aims there.
			this.areaIndicatorInstance.SetActive(this.goodPlacement);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// A shot needs more than BarrageRate seconds of cooldown. With a rate of 0.25 and 0.02
			// s ticks, that is about 13 ticks between shots.
			fireCooldown += Time.fixedDeltaTime;
			this.UpdateAreaIndicator();
			if (this.characterDirection)
			{
				this.characterDirection.moveVector = base.GetAimRay().direction;
			}
			// Once beginExit is set, no more shots fire, even if primary is still held.
			if (base.inputBank.skill1.down && this.fireCooldown > Main.BarrageRate.Value && !beginExit)
			{
				this.fire();
				this.fireCount -= 1;
				this.fireCooldown = 0f;
			}

			if (fireCount <= 0)
			{
				beginExit = true;
			}

			if (beginExit)
			{
				this.timerSinceComplete += Time.fixedDeltaTime;
				if (this.timerSinceComplete > this.exitDuration)
				{
					this.outer.SetNextStateToMain();
				}
			}
		}

		private void fire()
        {
			GameObject airstrikePrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Captain/CaptainAirstrikeProjectile1.prefab").WaitForCompletion();
			// Each projectile starts at the indicator position, offset by a random amount of up to
			// BarrageRandomRange along the world X and Z axes, and faces straight down. It deals
			// damageStat × BarrageDamage with force 300 and rolls crit separately for each shot.
			// The prefab is loaded with a blocking wait on every shot.
			ProjectileManager.instance.FireProjectile(airstrikePrefab, this.areaIndicatorInstance.transform.position + Vector3.left * UnityEngine.Random.Range(-1 * Main.BarrageRandomRange.Value,Main.BarrageRandomRange.Value) + Vector3.forward * UnityEngine.Random.Range(-1 * Main.BarrageRandomRange.Value, Main.BarrageRandomRange.Value), Util.QuaternionSafeLookRotation(Vector3.down), base.gameObject, damageStat * Main.BarrageDamage.Value, 300f, Util.CheckRoll(this.critStat, base.characterBody.master), DamageColorIndex.Default, null, 0f);

		}

		public override void OnExit()
		{
			Util.PlaySound(SetupAirstrike.exitSoundString, base.gameObject);
			Util.PlaySound("Stop_captain_shift_active_loop", base.gameObject);
			if (this.effectMuzzleInstance)
			{
				EntityState.Destroy(this.effectMuzzleInstance);
			}
			if (this.modelAnimator)
			{
				this.modelAnimator.SetBool("PrepAirstrike", false);
			}
			EntityState.Destroy(this.areaIndicatorInstance.gameObject);
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}

		private GameObject effectMuzzleInstance;

		private Animator modelAnimator;

		private float timerSinceComplete = 0f;
		private bool beginExit = false;
		private GameObject areaIndicatorInstance;
		private bool goodPlacement;
		private float fireCooldown = 0f;
		private float fireCount = 0;
	}
}

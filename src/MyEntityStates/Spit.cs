/*
 * Fires lightning orbs from the mouth muzzle at every enemy the authority finds in a cone ahead,
 * one orb per target with no bounces. OnEnter does all the work: every instance plays the spit
 * animation, sound, recoil and muzzle flash, then the authority runs a bullseye search and queues
 * the orbs. FixedUpdate only ends the state once duration has passed.
 */
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
namespace RandomSkills.MyEntityStates
{
    /// <summary>
    /// Fires a lightning laser at all enemies in a cone.
    /// </summary>
    public class Spit : BaseState
    {
        private float duration;
        /// <summary>
        /// Optional. When present, it supplies the damage type for every orb; otherwise orbs use
        /// Generic.
        /// </summary>
        private CrocoDamageTypeController crocoDamageTypeController;
        public override void OnEnter()
        {
            base.OnEnter();
            crocoDamageTypeController = GetComponent<CrocoDamageTypeController>();
            // Attack speed 2 gives 0.5 / 2 = 0.25 s, and aim mode is held 2 s past that.
            duration = 0.5f / attackSpeedStat;
            StartAimMode(duration + 2f, false);
            string muzzleName = "MouthMuzzle";
            PlayAnimation("Gesture, Mouth", "FireSpit", "FireSpit.playbackRate", duration);
            // Plays the shoot sound three times in the same frame.
            for (int i = 0; i < 3; i++)
            {
                Util.PlaySound("Play_acrid_m2_shoot", gameObject);
            }
            AddRecoil(-1f, -1.5f, -0.25f, 0.25f);
            characterBody.AddSpreadBloom(0.3f);
            EffectManager.SimpleMuzzleFlash(Addressables.LoadAsset<GameObject>("RoR2/Base/Croco/MuzzleflashCroco.prefab").WaitForCompletion(), gameObject, muzzleName, false);
            if (isAuthority)
            {
                // The cone is SpitRange long and SpitAngle wide. Results are sorted by angle and
                // limited to line of sight and to teams unprotected from ours, and the caster is
                // filtered out afterwards.
                BullseyeSearch search = new BullseyeSearch
                {
                    teamMaskFilter = TeamMask.GetUnprotectedTeams(teamComponent.teamIndex),
                    filterByLoS = true,
                    searchOrigin = GetAimRay().origin,
                    searchDirection = GetAimRay().direction,
                    sortMode = BullseyeSearch.SortMode.Angle,
                    maxDistanceFilter = Main.SpitRange.Value,
                    maxAngleFilter = Main.SpitAngle.Value
                };
                search.RefreshCandidates();
                search.FilterOutGameObject(gameObject);
                List<HurtBox> targets = search.GetResults().ToList();
                for (int i = 0; i < targets.Count; i++)
                {
                    // Each orb carries the full SpitDamage coefficient and rolls crit on its own.
                    // Zero bounces and a zero per-bounce coefficient keep it on its single target.
                    LightningOrb lightningOrb = new LightningOrb
                    {
                        lightningType = LightningOrb.LightningType.MageLightning,
                        damageValue = characterBody.damage * Main.SpitDamage.Value,
                        isCrit = Util.CheckRoll(characterBody.crit, characterBody.master),
                        teamIndex = TeamComponent.GetObjectTeam(gameObject),
                        attacker = gameObject,
                        procCoefficient = Main.SpitProcCoeff.Value,
                        bouncesRemaining = 0,
                        speed = 200f,
                        bouncedObjects = new List<HealthComponent>(),
                        range = Main.SpitRange.Value,
                        damageCoefficientPerBounce = 0f
                    };
                    lightningOrb.damageType = (crocoDamageTypeController ? crocoDamageTypeController.GetDamageType() : DamageType.Generic);
                    // With i below Count an element always exists. The Unity truthiness check
                    // still skips a hurt box whose object is gone.
                    HurtBox hurtBox = targets.ElementAtOrDefault(i);
                    if (hurtBox)
                    {
                        // The muzzle is looked up again for each target, and every orb starts from
                        // its current position.
                        Transform muzzleTransform = GetModelTransform().GetComponent<ChildLocator>().FindChild(muzzleName);
                        lightningOrb.origin = muzzleTransform.position;
                        lightningOrb.target = hurtBox;
                        OrbManager.instance.AddOrb(lightningOrb);
                    }
                }
            }
        }
        public override void OnExit()
        {
            base.OnExit();
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority returns to the main state after duration.
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}

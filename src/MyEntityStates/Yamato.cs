/*
 * Runs a two-phase special on top of GenericCharacterMain, so normal character control keeps
 * running underneath. A wind-up of half the duration ends when the authority flips startUp and
 * restarts fixedAge. The second phase scatters slash effects around the character every time timer
 * passes 0.03 s. Once fixedAge reaches the full duration, the authority bursts 40 impact effects,
 * fires one large blast, plays the finishing swing and returns to the main state.
 */
using System;
using EntityStates.Toolbot;
using RoR2;
using EntityStates;
using UnityEngine.Networking;
using UnityEngine;
using EntityStates.Merc.Weapon;
using UnityEngine.AddressableAssets;
using EntityStates.Huntress;

namespace RandomSkills.MyEntityStates
{
    class Yamato : GenericCharacterMain
    {
        Animator animator;
        /// <summary>
        /// Gives a 1 s wind-up (duration / 2), then a 2 s second phase, because fixedAge restarts
        /// between them: about 3 s in total.
        /// </summary>
        private float baseDuration = 2f;

        /// <summary>
        /// Only the authority clears this, so other peers stay in the wind-up branch.
        /// </summary>
        private bool startUp = true;

        private float duration;

        private GameObject cameraEffect;

        /// <summary>
        /// Runs from the first tick, during the wind-up too, so the first scatter burst happens on
        /// the first tick after the wind-up ends.
        /// </summary>
        private float timer = 0f;

        public override void OnEnter()
        {
            // Captured before base.OnEnter; FixedUpdate and OnExit both use it.
            this.animator = base.GetModelAnimator();
            this.duration = this.baseDuration;
            base.OnEnter();
            Util.PlaySound(EntityStates.Merc.Weapon.GroundLight2.slash3Sound, base.gameObject);
            // A child found by a fixed index path inside another body's prefab, attached to this
            // character as a visual on every peer. OnExit destroys it.
            cameraEffect = UnityEngine.Object.Instantiate<GameObject>(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/ElectricWorm/ElectricWormBody.prefab").WaitForCompletion().transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(4).gameObject, base.characterBody.transform);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            timer += Time.fixedDeltaTime;
            if (startUp)
            {
                if (base.fixedAge >= (duration / 2) && base.isAuthority)
                {
                    startUp = false;
                    // Restarts the clock so the final check below counts the full duration from
                    // the end of the wind-up.
                    base.fixedAge = 0f;
                }
            }
            else
            {
                // Each trigger spawns three Evis hit effects at random integer offsets of up to
                // about 60 units horizontally and 10 vertically around the body's core.
                if (timer >= 0.03)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        timer = 0f;
                        EffectManager.SpawnEffect(EntityStates.Merc.Evis.hitEffectPrefab, new EffectData
                        {
                            origin = base.characterBody.corePosition + new Vector3(UnityEngine.Random.Range(60, -60), UnityEngine.Random.Range(10, -10), UnityEngine.Random.Range(60, -60)),
                        }, true);
                    }
                }

                if (base.fixedAge >= (duration) && base.isAuthority)
                {
                    
                    // Forty impact effects at random offsets in the same box, with a slash sound
                    // for each.
                    for (int i = 0; i < 40; i++)
                    {
                        EffectManager.SpawnEffect(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/ImpactMercAssaulter.prefab").WaitForCompletion(), new EffectData
                        {
                            origin = base.characterBody.corePosition + new Vector3(UnityEngine.Random.Range(60, -60), UnityEngine.Random.Range(10, -10), UnityEngine.Random.Range(60, -60)),
                            scale = 3f,
                        }, true);
                        Util.PlaySound(EntityStates.Merc.Weapon.GroundLight2.slash3Sound, base.gameObject);
                    }
                    // One blast of 10× the body's damage in a 200-unit radius with no falloff, so
                    // every enemy in range takes full Shred damage; the attacker itself is never
                    // hit.
                    new BlastAttack
                    {
                        attacker = base.characterBody.gameObject,
                        baseDamage = (base.characterBody.damage * 10),
                        crit = base.RollCrit(),
                        damageType = DamageType.Shred,
                        falloffModel = BlastAttack.FalloffModel.None,
                        procCoefficient = 1f,
                        radius = 200f,
                        position = base.characterBody.corePosition,
                        attackerFiltering = AttackerFiltering.NeverHitSelf,
                        teamIndex = base.characterBody.teamComponent.teamIndex,
                        impactEffect = EffectCatalog.FindEffectIndexFromPrefab(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/ImpactMercAssaulter.prefab").WaitForCompletion())
                    }.Fire();
                    bool isMoving = this.animator.GetBool("isMoving");
                    bool isGrounded = this.animator.GetBool("isGrounded");
                    // Full-body swing when standing on the ground, otherwise the gesture layers,
                    // played at a fifth of the duration.
                    if (!isMoving && isGrounded)
                    {
                        this.PlayCrossfade("FullBody, Override", "GroundLight3", "GroundLight.playbackRate", duration / 5, 0.05f);
                    }
                    else
                    {
                        this.PlayCrossfade("Gesture, Additive", "GroundLight3", "GroundLight.playbackRate", duration / 5, 0.05f);
                        this.PlayCrossfade("Gesture, Override", "GroundLight3", "GroundLight.playbackRate", duration / 5, 0.05f);
                    }
                    // Ends the state right after the blast.
                    outer.SetNextStateToMain();
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Destroy(cameraEffect);
            if (this.animator)
            {
                // Puts the animator back to normal playback speed whenever the state ends, and
                // only when the animator still exists.
                this.animator.speed = 1f;
            }
        }

        /// <summary>
        /// Only Pain priority or higher can interrupt this state.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Pain;
        }
    }
}

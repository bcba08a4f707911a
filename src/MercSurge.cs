/*
 * Launches the body straight up in a short surge, with a stunning blast at the start. The timing,
 * speed curve, effects and blast values come from FlyUpState's static fields. OnEnter stops the
 * body and fires the blast on the server at blastPosition, which the authority records and
 * OnSerialize and OnDeserialize carry to other instances. HandleMovements then pushes the body
 * upward each tick, and FixedUpdate returns to the main state on the authority once
 * FlyUpState.duration has passed.
 */
using RoR2;
using EntityStates;
using EntityStates.Mage;
using RoR2.Skills;
using UnityEngine;
using EntityStates.Scrap;
using RoR2.CharacterAI;
using EntityStates.Huntress;
using UnityEngine.AddressableAssets;
using EntityStates.Treebot.TreebotFruit;
using EntityStates.Jellyfish.JellyNova;
using UnityEngine.Networking;
using EntityStates.BrotherMonster;
using RoR2.ExpansionManagement;
using RoR2.Audio;
using R2API;
using RoR2.UI;
using RoR2.Navigation;
using static RoR2.SurvivorMannequins.SurvivorMannequinSlotController;
using UnityEngine.ResourceManagement.AsyncOperations;
using RoR2.Networking;

namespace RandomSkills
{
    internal class MercSurge : GenericCharacterMain
    {
        public static GameObject blinkPrefab = FlyUpState.blinkPrefab;

        public static float duration = 1.66f;

        public static string beginSoundString = "Play_mage_R_lightningBlast";

        public static string endSoundString = "";

        public static AnimationCurve speedCoefficientCurve = FlyUpState.speedCoefficientCurve;

        public static GameObject muzzleflashEffect = FlyUpState.muzzleflashEffect;

        public static float blastAttackRadius = 14f;

        public static float blastAttackDamageCoefficient = 1f;

        public static float blastAttackProcCoefficient = 1f;

        public static float blastAttackForce = 1100f;

        private Vector3 flyVector = Vector3.zero;

        private Transform modelTransform;

        private CharacterModel characterModel;

        private HurtBoxGroup hurtboxGroup;

        /// <summary>
        /// The body's core position when the surge began. It is set on the authority and sent with
        /// the serialized state.
        /// </summary>
        private Vector3 blastPosition;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound(FlyUpState.beginSoundString, base.gameObject);
            modelTransform = GetModelTransform();
            flyVector = Vector3.up;
            CreateBlinkEffect(Util.GetCorePosition(base.gameObject));
            base.characterMotor.Motor.ForceUnground();
            // Velocity is zeroed so any earlier fall or momentum does not carry into the surge.
            base.characterMotor.velocity = Vector3.zero;
            if (base.isAuthority)
            {
                blastPosition = base.characterBody.corePosition;
            }
            if (NetworkServer.active)
            {
                // The blast has no falloff, rolls a crit from the body's crit chance, stuns for 1
                // s and never hits the attacker.
                new BlastAttack
                {
                    radius = FlyUpState.blastAttackRadius,
                    procCoefficient = FlyUpState.blastAttackProcCoefficient,
                    position = blastPosition,
                    attacker = base.gameObject,
                    crit = Util.CheckRoll(base.characterBody.crit, base.characterBody.master),
                    baseDamage = base.characterBody.damage * FlyUpState.blastAttackDamageCoefficient,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseForce = FlyUpState.blastAttackForce,
                    teamIndex = TeamComponent.GetObjectTeam(base.gameObject),
                    damageType = DamageType.Stun1s,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
            }
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(blastPosition);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            blastPosition = reader.ReadVector3();
        }

        public override void HandleMovements()
        {
            base.HandleMovements();
            // Upward motion is added as root motion, scaled by the speed curve at fixedAge /
            // duration. For example, a move speed of 7 and a curve value of 2 give 14 units/s, or
            // 0.28 units in a 0.02 s tick. Vertical velocity is zeroed every step, so gravity does
            // not build up and the rise comes only from the curve.
            base.characterMotor.rootMotion += flyVector * (moveSpeedStat * FlyUpState.speedCoefficientCurve.Evaluate(base.fixedAge / FlyUpState.duration) * Time.fixedDeltaTime);
            base.characterMotor.velocity.y = 0;
        }

        private void CreateBlinkEffect(Vector3 origin)
        {
            EffectData effectData = new EffectData();
            effectData.rotation = Util.QuaternionSafeLookRotation(flyVector);
            effectData.origin = origin;
            // With transmit set to false, the blink effect is spawned only on this instance.
            EffectManager.SpawnEffect(FlyUpState.blinkPrefab, effectData, transmit: false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority ends the surge once its time is up.
            if (base.fixedAge >= FlyUpState.duration && base.isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // The end sound is skipped when the state machine itself is being destroyed.
            if (!outer.destroying)
            {
                Util.PlaySound(FlyUpState.endSoundString, base.gameObject);
            }
            base.OnExit();
        }
    }
}

/*
 * Runs a three-step sword combo on top of BasicMeleeAttack, with the current step (0, 1 or 2)
 * choosing the hitbox group, swing effect, animation, sound and damage type. SteppedSkillDef hands
 * the step in through SetStep before OnEnter, and OnEnter sets the per-step fields before calling
 * base.OnEnter so the base melee state builds its attack from them. Only step 2, the finisher,
 * also places a row of delayed fist projectiles on the ground ahead of the character. The step
 * travels to other peers as one byte through OnSerialize and OnDeserialize, so every peer plays
 * the same swing.
 */
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.UI;
using RoR2.HudOverlay;
using RoR2.Orbs;
using RoR2.Projectile;
using static RoR2.GenericPickupController;
using EntityStates.Merc.Weapon;
using UnityEngine.AddressableAssets;
using Vector3 = UnityEngine.Vector3;

namespace RandomSkills.MyEntityStates
{
    public class GunBlade : BasicMeleeAttack, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Called by the stepped skill before OnEnter, so the step is already known when OnEnter
        /// picks its settings; the switch there handles only 0, 1 and 2.
        /// </summary>
        void SteppedSkillDef.IStepSetter.SetStep(int i)
        {
            this.step = i;
        }

        public override void OnEnter()
        {
            // Steps 0 and 1 share identical settings; step 2 swaps to the larger "SwordLarge"
            // hitbox group and the finisher swing effect. A step outside 0–2 matches no case and
            // leaves these fields as they were.
            switch (this.step)
            {
                case 0:
                    this.hitPauseDuration = 0.05f;
                    this.damageCoefficient = 1f;
                    this.hitBoxGroupName = "Sword";
                    this.swingEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/MercSwordSlash.prefab").WaitForCompletion();
                    this.baseDuration = 0.3f;
                    this.hasFired = false;
                    break;
                case 1:
                    this.hitPauseDuration = 0.05f;
                    this.damageCoefficient = 1f;
                    this.hitBoxGroupName = "Sword";
                    this.swingEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/MercSwordSlash.prefab").WaitForCompletion();
                    this.baseDuration = 0.3f;
                    this.hasFired = false;
                    break;
                case 2:
                    this.hitPauseDuration = 0.05f;
                    this.damageCoefficient = 1f;
                    this.hitBoxGroupName = "SwordLarge";
                    this.swingEffectPrefab = GroundLight2.comboFinisherSwingEffectPrefab;
                    this.baseDuration = 0.3f;
                    this.hasFired = false;
                    break;
            }

            GameObject parent = base.characterBody.gameObject.GetComponent<ModelLocator>().modelTransform.gameObject;
            length1 = parent.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(3).GetChild(0).GetChild(4).GetChild(0).GetChild(4);
            length2 = length1.GetChild(0);
            length3 = length2.GetChild(0);
            length4 = length3.GetChild(0);

            // Step 2, the finisher, also sends ground strikes out; only the authority fires them.
            if (isComboFinisher && base.isAuthority)
            {
                // Seven probes, i = 1..7, each starting 5·i units ahead along the aim and 1 unit
                // up, then cast 200 units straight down onto world geometry; a probe that finds no
                // ground spawns nothing. For example, i = 3 probes 15 units ahead and, if it hits,
                // places a projectile there with a 0.45 s fuse.
                for (int i = 1; i < 8; i++)
                {
                    RaycastHit hit;
                    if (Physics.Raycast(new Ray(base.transform.position + base.GetAimRay().direction * i * 5f + Vector3.up * 1f, Vector3.down), out hit, 200f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        Vector3 position = hit.point;
                        FireProjectileInfo fireProjectileInfo = default(FireProjectileInfo);
                        fireProjectileInfo.projectilePrefab = Resources.Load<GameObject>("prefabs/projectiles/TitanPreFistProjectile");
                        fireProjectileInfo.position = position;
                        fireProjectileInfo.rotation = Quaternion.identity;
                        fireProjectileInfo.owner = base.gameObject;
                        // Twice the body's damage stat per projectile, independent of the swing's
                        // own damageCoefficient.
                        fireProjectileInfo.damage = base.characterBody.damage * 2f;
                        fireProjectileInfo.force = 100f;
                        fireProjectileInfo.crit = base.characterBody.RollCrit();
                        // Fuses grow by 0.15 s per probe (0.15 s nearest, 1.05 s farthest), so the
                        // strikes go off one after another outward from the character.
                        fireProjectileInfo.fuseOverride = i * 0.15f;
                        // This later assignment replaces the identity rotation set above, so each
                        // projectile faces along the aim.
                        fireProjectileInfo.rotation = Quaternion.LookRotation(base.GetAimRay().direction);
                        ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                    }
                }
            }

            // Runs only after the per-step fields are set, because the base state reads
            // baseDuration, hitBoxGroupName and the swing effect while it sets up the swing.
            base.OnEnter();
            base.characterDirection.forward = base.GetAimRay().direction;
            // Divided by attack speed, so faster attacks open the interrupt window sooner; a base
            // window of 0.4 s at attack speed 2 becomes 0.2 s. The finisher uses its own, separate
            // base window.
            this.durationBeforeInterruptable = (this.isComboFinisher ? GroundLight2.comboFinisherBaseDurationBeforeInterruptable : GroundLight2.baseDurationBeforeInterruptable) / this.attackSpeedStat;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!hasFired)
            {
                Ray aimRay = GetAimRay();

                search = new BullseyeSearch();
                search.teamMaskFilter = TeamMask.GetUnprotectedTeams(teamComponent.teamIndex);
                search.filterByLoS = true;
                search.searchOrigin = aimRay.origin;
                search.searchDirection = aimRay.direction;
                search.sortMode = BullseyeSearch.SortMode.Angle;
                search.maxDistanceFilter = 80f;
                search.maxAngleFilter = 1f;
                search.RefreshCandidates();
                search.FilterOutGameObject(base.gameObject);
                HurtBox hurtBox = search.GetResults().FirstOrDefault<HurtBox>();

                if (hurtBox)
                {
                    HealthComponent hc = hurtBox.healthComponent;
                }
                hasFired = true;
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        /// <summary>
        /// Picks the animation state and sound from the step; a step outside 0–2 leaves the state
        /// name empty, hasSwing false and the sound null, so no crossfade is played.
        /// </summary>
        public override void PlayAnimation()
        {
            this.animationStateName = "";
            string swingSound = null;
            bool hasSwing = false;
            switch (this.step)
            {
                case 0:
                    this.animationStateName = "GroundLight1";
                    swingSound = GroundLight2.slash1Sound;
                    hasSwing = true;
                    break;
                case 1:
                    this.animationStateName = "GroundLight2";
                    swingSound = GroundLight2.slash1Sound;
                    hasSwing = true;
                    break;
                case 2:
                    this.animationStateName = "GroundLight3";
                    swingSound = GroundLight2.slash3Sound;
                    hasSwing = true;
                    break;
            }
            bool isMoving = this.animator.GetBool("isMoving");
            bool isGrounded = this.animator.GetBool("isGrounded");
            if (hasSwing)
            {
                // Standing still on the ground plays the swing on the full-body layer; otherwise
                // the swing goes only to the gesture layers, leaving the lower body to the
                // movement animation.
                if (!isMoving && isGrounded)
                {
                    base.PlayCrossfade("FullBody, Override", animationStateName, "GroundLight.playbackRate", duration, 0.05f);
                }
                else
                {
                    base.PlayCrossfade("Gesture, Additive", animationStateName, "GroundLight.playbackRate", duration, 0.05f);
                    base.PlayCrossfade("Gesture, Override", animationStateName, "GroundLight.playbackRate", duration, 0.05f);
                }
            }
            Util.PlaySound(swingSound, base.gameObject);
        }

        public override void OnMeleeHitAuthority()
        {
            base.OnMeleeHitAuthority();
            // Each authority-side hit widens the crosshair spread by the serialized bloom value.
            base.characterBody.AddSpreadBloom(this.bloom);
        }

        public override void AuthorityModifyOverlapAttack(OverlapAttack overlapAttack)
        {
            // The finisher deals BonusToLowHealth damage; steps 0 and 1 deal Generic damage. Every
            // step uses proc coefficient 1.
            if (isComboFinisher)
            {
                overlapAttack.damageType = DamageType.BonusToLowHealth;
            }
            else
            {
                overlapAttack.damageType = DamageType.Generic;
            }
            overlapAttack.procCoefficient = 1f;
            base.AuthorityModifyOverlapAttack(overlapAttack);
        }

        public override void BeginMeleeAttackEffect()
        {
            // The animation state name doubles as the muzzle name, so the swing effect spawns at
            // the model child named after the current swing, such as "GroundLight1".
            swingEffectMuzzleString = animationStateName;
            // Recoil scaled from GroundLight2's amplitude: horizontal between −0.1 and 0.1 of it,
            // vertical between −1 and 1 of it.
            base.AddRecoil(-0.1f * GroundLight2.recoilAmplitude, 0.1f * GroundLight2.recoilAmplitude, -1f * GroundLight2.recoilAmplitude, 1f * GroundLight2.recoilAmplitude);
            base.BeginMeleeAttackEffect();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The step is sent as a single byte, so only values 0–255 survive the trip; the cast
            // would turn 256 into 0.
            writer.Write((byte)this.step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.step = reader.ReadByte();
        }

        /// <summary>
        /// Until durationBeforeInterruptable has passed, only PrioritySkill or higher can cut the
        /// swing; after that, ordinary skills can too.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            if (base.fixedAge >= this.durationBeforeInterruptable)
            {
                return InterruptPriority.Skill;
            }
            return InterruptPriority.PrioritySkill;
        }

        private bool isComboFinisher
        {
            get
            {
                return this.step == 2;
            }
        }

        /// <summary>
        /// Spread bloom added on each authority hit, read in OnMeleeHitAuthority.
        /// </summary>
        [SerializeField]
        public float bloom;

        public static GameObject comboFinisherSwingEffectPrefab;

        public static float comboFinisherBloom;

        public static float comboFinisherBaseDurationBeforeInterruptable;

        public static float comboFinisherBaseDuration = 1f;

        public static float comboFinisherhitPauseDuration = 0.1f;

        public static float comboFinisherDamageCoefficient = 1f;

        public static string slash1Sound = "Play_merc_sword_swing";

        public static string slash3Sound = "Play_merc_m1_hard_swing";

        private float durationBeforeInterruptable;

        private bool hasBlinked;

        private bool hasFired;

        private HurtBox hurtBox;

        private BullseyeSearch search;

        private Transform length1;

        private Transform length2;

        private Transform length3;

        private Transform length4;

        public static float recoilAmplitude;

        private string animationStateName;

        public static float baseDurationBeforeInterruptable;

        /// <summary>
        /// Set by SetStep and overwritten from the network in OnDeserialize; isComboFinisher and
        /// both switch statements read it.
        /// </summary>
        public int step;
    }
}

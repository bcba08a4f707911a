/*
 * Runs one step of a three-step primary combo chosen by the stepped skill. Steps 0 and 1 fire a
 * hitscan gauntlet blast from the right or left muzzle, and step 2 is a finisher that drops a row
 * of delayed fist projectiles along the aim direction. SetStep must run before OnEnter, because
 * OnEnter reads step to pick the duration, the muzzle and whether the gauntlet may still fire. The
 * gauntlet fires from PlayAnimation at high attack speed, or from FixedUpdate once the animator's
 * fire curve rises above zero, and hasFired keeps it to one shot per state. The step reaches other
 * clients through OnSerialize and OnDeserialize.
 */
using EntityStates;
using EntityStates.GolemMonster;
using EntityStates.Mage.Weapon;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RandomSkills.MyEntityStates
{
    /// <summary>
    /// Implements IStepSetter so the stepped skill can hand in the combo index before the state
    /// enters.
    /// </summary>
    public class EarthM1 : BaseState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Length in seconds at attack speed 1. OnEnter sets it per step, and it is divided by
        /// attackSpeedStat into duration.
        /// </summary>
        private float baseDuration;

        /// <summary>
        /// Keeps FireGauntlet to one run per state. The finisher starts with it true, so
        /// FixedUpdate never fires the gauntlet on that step.
        /// </summary>
        private bool hasFired;

        private Transform muzzleTransform;

        private FireFireBolt.Gauntlet gauntlet;

        /// <summary>
        /// Combo index 0, 1 or 2, set through SetStep and synced as a single byte.
        /// </summary>
        public int step;
        /// <summary>
        /// Compared against fixedAge in GetMinimumInterruptPriority. This class assigns it no
        /// value, so it keeps its default of 0.
        /// </summary>
        private float durationBeforeInterruptable;
        private Animator animator;
        private float duration;
        private ChildLocator childLocator;

        private bool isComboFinisher
        {
            get
            {
                return this.step == 2;
            }
        }

        void SteppedSkillDef.IStepSetter.SetStep(int i)
        {
            this.step = i;
        }
        public override void OnEnter()
        {
            this.animator = base.GetModelAnimator();
            if (animator)
            {
                childLocator = animator.GetComponent<ChildLocator>();
            }
            // Steps 0 and 1 alternate right and left hands at 0.4 s each. Step 2 takes 0.7 s and
            // sets no muzzle.
            switch (this.step)
            {
                case 0:
                    this.baseDuration = 0.4f;
                    this.hasFired = false;
                    this.muzzleTransform = this.childLocator.FindChild("MuzzleRight");
                    break;
                case 1:
                    this.baseDuration = 0.4f;
                    this.hasFired = false;
                    this.muzzleTransform = this.childLocator.FindChild("MuzzleLeft");
                    break;
                case 2:
                    this.baseDuration = 0.7f;
                    this.hasFired = true;
                    break;
            }
            // Only the authority fires the fists.
            if (this.isComboFinisher && base.isAuthority)
            {
                // i starts at 1, so an EyeFistCount of 4 gives three fists, placed 5, 10 and 15
                // units along the aim direction. Each spot is found by casting down up to 200
                // units from 1 unit above that point, and spots with no world below are skipped.
                // Fuses grow by 0.15 s per step (0.15, 0.3, 0.45), so the fists land outward in
                // sequence.
                for (int i = 1; i < Main.EyeFistCount.Value; i++)
                {
                    RaycastHit r;
                    if (Physics.Raycast(new Ray(transform.position + GetAimRay().direction * i * 5 + Vector3.up * 1, Vector3.down), out r, 200, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        Vector3 position = r.point;
                        FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                        {
                            projectilePrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Titan/TitanPreFistProjectile.prefab").WaitForCompletion(),
                            position = position,
                            rotation = Quaternion.identity,
                            owner = base.characterBody.gameObject,
                            damage = base.characterBody.damage * Main.EyeFistDamage.Value,
                            force = 100,
                            crit = base.characterBody.RollCrit(),
                            fuseOverride = i * 0.15f,
                        };
                        ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                    }
                }
            }
            // duration is derived after base.OnEnter. For example, step 0 at attack speed 2 gives
            // 0.4 / 2 = 0.2 s.
            base.OnEnter();
            this.duration = this.baseDuration / this.attackSpeedStat;
            // PlayAnimation must come after duration is set, because it passes duration as the
            // clip length and may fire the gauntlet at once.
            this.PlayAnimation();
            base.characterDirection.forward = base.GetAimRay().direction;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Below the alternate-animation attack speed, the shot waits for the animator's
            // FireGauntlet.fire curve to turn positive, and hasFired blocks a second shot.
            if (animator.GetFloat("FireGauntlet.fire") > 0f && !this.hasFired)
            {
                this.FireGauntlet();
            }
            // Only the authority returns the machine to its main state once duration has passed.
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
                return;
            }
        }
        public override void OnExit()
        {
            // The finisher plays its FireWall gesture on exit, following the PrepWall gesture that
            // PlayAnimation started.
            if (this.isComboFinisher)
            {
                this.PlayAnimation("Gesture, Additive", "FireWall");
            }
            base.OnExit();
        }
        public void PlayAnimation()
        {
            // Below FireFireBolt's attack speed threshold, steps 0 and 1 crossfade a cast gesture,
            // clear both hand layers and leave the shot to FixedUpdate. At or above the threshold
            // they play the hand-specific gauntlet clip and fire immediately.
            switch (this.step)
            {
                case 0:
                    if (this.attackSpeedStat < FireFireBolt.attackSpeedAltAnimationThreshold)
                    {
                        base.PlayCrossfade("Gesture, Additive", "Cast1Right", "FireGauntlet.playbackRate", this.duration, 0.1f);
                        this.PlayAnimation("Gesture Left, Additive", "Empty");
                        this.PlayAnimation("Gesture Right, Additive", "Empty");
                    }
                    else
                    {
                        base.PlayAnimation("Gesture Right, Additive", "FireGauntletRight", "FireGauntlet.playbackRate", this.duration);
                        base.PlayAnimation("Gesture, Additive", "HoldGauntletsUp", "FireGauntlet.playbackRate", this.duration);
                        this.FireGauntlet();
                    }
                    break;
                case 1:
                    if (this.attackSpeedStat < FireFireBolt.attackSpeedAltAnimationThreshold)
                    {
                        base.PlayCrossfade("Gesture, Additive", "Cast1Left", "FireGauntlet.playbackRate", this.duration, 0.1f);
                        this.PlayAnimation("Gesture Left, Additive", "Empty");
                        this.PlayAnimation("Gesture Right, Additive", "Empty");
                    }
                    else
                    {
                        base.PlayAnimation("Gesture Left, Additive", "FireGauntletLeft", "FireGauntlet.playbackRate", this.duration);
                        base.PlayAnimation("Gesture, Additive", "HoldGauntletsUp", "FireGauntlet.playbackRate", this.duration);
                        this.FireGauntlet();
                    }
                    break;
                case 2:
                    // The finisher only plays PrepWall scaled to duration, because its damage came
                    // from the fists in OnEnter.
                    base.PlayAnimation("Gesture, Additive", "PrepWall", "PrepWall.playbackRate", this.duration);
                    return;
            }
        }
        private void FireGauntlet()
        {
            Util.PlaySound(FireLaser.attackSoundString, base.gameObject);
            // The target is chosen in order: first, the best-angled enemy in line of sight within
            // 80 units and 1 degree of the aim. Failing that, the first world, default or
            // entityPrecise hit along the aim. Otherwise, the point 80 units out.
            float maxDistance = 80f;
            Ray aimRay = base.GetAimRay();
            Vector3 impactPoint = aimRay.origin + aimRay.direction * maxDistance;
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetUnprotectedTeams(base.teamComponent.teamIndex),
                filterByLoS = true,
                searchOrigin = aimRay.origin,
                searchDirection = aimRay.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = 80f,
                maxAngleFilter = 1f
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(base.gameObject);
            if (search.GetResults().FirstOrDefault())
            {
                impactPoint = search.GetResults().FirstOrDefault().healthComponent.body.transform.position;
            }
            else
            {
                RaycastHit raycastHit;
                if (Physics.Raycast(aimRay, out raycastHit, maxDistance, LayerIndex.world.mask | LayerIndex.defaultLayer.mask | LayerIndex.entityPrecise.mask))
                {
                    impactPoint = raycastHit.point;
                }
            }
            // This is a small 2 unit blast with no falloff, fired by the authority only. Both
            // forces are small fractions of FireLaser.force.
            if (base.isAuthority)
            {
                new BlastAttack
                {
                    // Damage is damageStat times the EyeLaserDamage setting, so 12 damage with a
                    // setting of 2 deals 24 in the 2 unit radius.
                    attacker = base.gameObject,
                    inflictor = base.gameObject,
                    teamIndex = TeamComponent.GetObjectTeam(base.gameObject),
                    baseDamage = this.damageStat * Main.EyeLaserDamage.Value,
                    baseForce = FireLaser.force * 0.02f,
                    position = impactPoint,
                    radius = 2f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    bonusForce = FireLaser.force * 0.01f * aimRay.direction
                }.Fire();
            }
            // The tracer, muzzle and hit effects are all spawned only when the tracer prefab
            // exists. They are drawn from the muzzle chosen in OnEnter to impactPoint.
            GameObject tracerEffectPrefab = FireLaser.tracerEffectPrefab;
            if (FireLaser.tracerEffectPrefab)
            {
                EffectData effectData = new EffectData
                {
                    origin = impactPoint,
                    start = this.muzzleTransform.position
                };
                EffectManager.SpawnEffect(tracerEffectPrefab, effectData, true);
                EffectManager.SpawnEffect(FireLaser.effectPrefab, effectData, true);
                EffectManager.SpawnEffect(FireLaser.hitEffectPrefab, effectData, true);
            }
            // This is set last, so the FixedUpdate check sees it on every later tick.
            this.hasFired = true;
        }
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The step is sent as one byte, which covers the three combo steps.
            writer.Write((byte)this.step);
        }
        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.step = reader.ReadByte();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // While fixedAge is below durationBeforeInterruptable, only PrioritySkill or higher
            // can interrupt. After that, Skill is enough.
            if (fixedAge >= durationBeforeInterruptable)
            {
                return InterruptPriority.Skill;
            }
            return InterruptPriority.PrioritySkill;
        }
    }
}

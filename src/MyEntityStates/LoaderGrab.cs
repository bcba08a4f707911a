/*
 * Lets Loader grab an enemy during a short fist-swing state and hand it to LoaderThrow. Each
 * physics step before a hit, a line-of-sight search looks in front of the aim for unprotected
 * teams within the configured throw range. The first accepted target is stunned, tagged with
 * isBaby and parented to the swinging hand. When the duration ends on the authority, the held
 * object moves to LoaderThrow through its baby field, or the state returns to main if nothing was
 * caught.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;

namespace RandomSkills.MyEntityStates
{
    internal class LoaderGrab: BaseState
    {
        private float baseDuration = 0.5f;
        private float duration;
        private bool hasHit = false;
        private HurtBox hurtbox;
        GameObject baby;

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed shortens the swing. With an attack speed of 2, the duration is 0.25
            // seconds.
            this.duration = this.baseDuration / this.attackSpeedStat;
            base.PlayCrossfade("Gesture, Additive", "SwingFistRight", "SwingFist.playbackRate", duration, 0.1f);
            base.PlayCrossfade("Gesture, Override", "SwingFistRight", "SwingFist.playbackRate", this.duration, 0.1f);
            Util.PlaySound("Play_loader_m1_swing", base.gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Searches on every physics step until a target is caught, so an enemy that enters
            // view mid-swing can still be grabbed.
            if (hasHit == false)
            {
                Ray aimRay = base.GetAimRay();
                BullseyeSearch search = new BullseyeSearch();
                search.teamMaskFilter = TeamMask.GetUnprotectedTeams(this.teamComponent.teamIndex);
                search.filterByLoS = true;
                search.searchOrigin = aimRay.origin;
                search.searchDirection = aimRay.direction;
                // Angle sorting puts the candidate nearest to the crosshair first. The loop takes
                // the first one that passes the boss check.
                search.sortMode = BullseyeSearch.SortMode.Angle;
                search.maxDistanceFilter = Main.ThrowRange.Value;
                search.maxAngleFilter = 90f;
                search.RefreshCandidates();
                search.FilterOutGameObject(base.gameObject);
                for(int i = 0;i< search.GetResults().ToList().Count();i++)
                {
                    hurtbox = search.GetResults().ElementAtOrDefault(i);
                    if ((hurtbox && Main.ThrowBosses.Value) || !hurtbox.healthComponent.body.isBoss)
                    {
                        baby = hurtbox.healthComponent.gameObject;
                        SetStateOnHurt.SetStunOnObject(baby, 3f);
                        baby.AddComponent<isBaby>();
                        // Parenting to the SwingRight child carries the stunned body along with
                        // the fist animation until it is released.
                        baby.transform.parent= GetModelTransform().GetComponent<ChildLocator>().FindChild("SwingRight");
                        hasHit = true;
                        break;
                    }
                }
                
            }
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                if (hasHit)
                {
                    LoaderThrow thrown = new LoaderThrow();
                    thrown.baby = baby;
                    // Clearing the local reference hands ownership to LoaderThrow, so OnExit here
                    // does not detach or untag the enemy.
                    baby = null;
                    outer.SetNextState(thrown);
                }
                else
                {
                    this.outer.SetNextStateToMain();
                    return;
                }
            }
        }
        public override void OnExit()
        {
            // An enemy still held here was not handed to LoaderThrow: the grab was cut short.
            if (baby)
            {
                baby.transform.parent = null;
                // Disables the component first because Unity's Destroy takes effect only at the
                // end of the frame.
                baby.GetComponent<isBaby>().enabled = false;
                Destroy(baby.GetComponent<isBaby>());
            }
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}

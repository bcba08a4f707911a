// Stand-in for the game (RoR2's EntityStates.Mage): Artificer's main state with its hover, and the
// Artificer states whose values and effects other skills reuse.
using UnityEngine;

namespace EntityStates.Mage
{
    // Holding jump while falling slows the fall to a hover and lights the "JetOn" model child.
    public class MageCharacterMain : GenericCharacterMain
    {
        const float HoverVelocity = -1f, HoverAcceleration = 60f;
        bool jetOn;

        public override void ProcessJump()
        {
            base.ProcessJump();
            if (!hasCharacterMotor || !inputBank || !isAuthority) return;
            bool on = inputBank.jump.down && !characterMotor.isGrounded && characterMotor.velocity.y < 0f;
            // The game does not slow the fall here: it moves the "Jet" state machine into its
            // JetpackOn state, which does the slowing and shows JetOn.
            if (on) characterMotor.velocity.y = Mathf.MoveTowards(characterMotor.velocity.y, HoverVelocity, HoverAcceleration * Time.fixedDeltaTime);
            SetJet(on);
        }

        void SetJet(bool on)
        {
            if (on == jetOn) return;
            jetOn = on;
            Transform jet = FindModelChild("JetOn");
            if (jet) jet.gameObject.SetActive(on);
        }

        public override void OnExit()
        {
            SetJet(false);
            base.OnExit();
        }
    }

    /// <summary>
    /// Empty here. The game's Ion Surge state launches the body upward and sets off a blast with
    /// these values.
    /// </summary>
    public class FlyUpState : MageCharacterMain
    {
        public static GameObject blinkPrefab => VanillaAssets.Load("RoR2/Base/Mage/MageBlinkEffect.prefab");
        public static GameObject muzzleflashEffect => VanillaAssets.Load("RoR2/Base/Mage/MuzzleflashMageLightningLarge.prefab");
        public static float duration = 0.4f;
        public static AnimationCurve speedCoefficientCurve = AnimationCurve.EaseInOut(0f, 8f, 1f, 0f);
        public static string beginSoundString = "Play_mage_R_start", endSoundString = "Play_mage_R_end";
        public static float blastAttackRadius = 8f, blastAttackDamageCoefficient = 8f, blastAttackProcCoefficient = 1f, blastAttackForce = 2000f;
    }
}

namespace EntityStates.Mage.Weapon
{
    public class PrepWall : BaseState
    {
        public static float baseDuration = 0.5f, maxDistance = 600f, maxSlopeAngle = 70f;
        public static string prepWallSoundString = "Play_mage_shift_start", fireSoundString = "Play_mage_shift_wall_build";
        public static GameObject goodCrosshairPrefab => VanillaAssets.Load("RoR2/Base/UI/SimpleDotCrosshair.prefab");
        public static GameObject badCrosshairPrefab => VanillaAssets.Load("RoR2/Base/UI/BadCrosshair.prefab");
    }

    public class FireFireBolt : BaseState
    {
        public enum Gauntlet { Left, Right }
        public static float attackSpeedAltAnimationThreshold = 3f;
    }

    public class Flamethrower : BaseState
    {
        public static GameObject impactEffectPrefab => VanillaAssets.Load("RoR2/Base/Mage/MissileExplosionVFX.prefab");
    }
}

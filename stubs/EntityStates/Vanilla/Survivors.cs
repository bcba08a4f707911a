// Stand-in for the game (RoR2's survivor EntityStates): the vanilla states whose values, sounds and
// effect prefabs the plug-in's skills reuse, and MUL-T's primary base state.
using UnityEngine;

namespace EntityStates.Merc
{
    /// <summary>
    /// None of the state classes in this file runs any logic of its own, so entering one does
    /// nothing. The game's states play out their skills.
    /// </summary>
    public class Evis : BaseState
    {
        public static GameObject hitEffectPrefab => VanillaAssets.Load("RoR2/Base/Merc/OmniImpactVFXSlashMerc.prefab");
    }

    public class WhirlwindBase : BaseState
    {
        public static GameObject swingEffectPrefab => VanillaAssets.Load("RoR2/Base/Merc/MercSwordSlashWhirlwind.prefab");
    }
}

namespace EntityStates.Merc.Weapon
{
    public class GroundLight2 : BasicMeleeAttack
    {
        public static GameObject comboFinisherSwingEffectPrefab => VanillaAssets.Load("RoR2/Base/Merc/MercSwordFinisherSlash.prefab");
        /// <summary>
        /// These are fixed starting values. The game assigns entity state statics like these from
        /// its state configuration assets when content loads.
        /// </summary>
        public static float baseDurationBeforeInterruptable = 0.35f, comboFinisherBaseDurationBeforeInterruptable = 0.5f;
        public static float comboFinisherBloom = 0.5f, recoilAmplitude = 1f;
        public static string slash1Sound = "Play_merc_sword_swing", slash3Sound = "Play_merc_m1_hard_swing";
    }
}

namespace EntityStates.Huntress
{
    public class BlinkState : BaseState
    {
        public static GameObject blinkPrefab => VanillaAssets.Load("RoR2/Base/Huntress/HuntressBlinkEffect.prefab");
    }

    public class ArrowRain : BaseState
    {
        public static GameObject areaIndicatorPrefab => VanillaAssets.Load("RoR2/Base/Huntress/HuntressArrowRainIndicator.prefab");
        public static float arrowRainRadius = 7.5f;
    }
}

namespace EntityStates.Huntress.HuntressWeapon
{
    public class ThrowGlaive : BaseState
    {
        public static float baseDuration = 1f, smallHopStrength = 5f, antigravityStrength = 30f;
        public static string attackSoundString = "Play_huntress_m2_throw";
        public static GameObject chargePrefab => VanillaAssets.Load("RoR2/Base/Huntress/ChargeGlaive.prefab");
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    public class FirePistol2 : BaseState
    {
        public static string firePistolSoundString = "Play_commando_M1";
        public static float force = 150f, recoilAmplitude = 1.5f, spreadBloomValue = 0.3f;
        public static GameObject muzzleEffectPrefab => VanillaAssets.Load("RoR2/Base/Commando/MuzzleflashCommando.prefab");
        public static GameObject hitEffectPrefab => VanillaAssets.Load("RoR2/Base/Commando/HitsparkCommando.prefab");
        public static GameObject tracerEffectPrefab => VanillaAssets.Load("RoR2/Base/Commando/TracerCommandoDefault.prefab");
    }
}

namespace EntityStates.Engi.EngiWeapon
{
    public class ChargeGrenades : BaseState
    {
        public static float minBonusBloom = 0.5f;
    }

    public class FireGrenades : BaseState
    {
        public static float recoilAmplitude = 1f;
    }
}

namespace EntityStates.EngiTurret.EngiTurretWeapon
{
    public class FireGauss : BaseState
    {
        public static string attackSoundString = "Play_engi_R_turret_shot";
        public static GameObject effectPrefab => VanillaAssets.Load("RoR2/Base/Engi/MuzzleflashEngiTurret.prefab");
        public static GameObject hitEffectPrefab => VanillaAssets.Load("RoR2/Base/Engi/ImpactEngiTurret.prefab");
        public static GameObject tracerEffectPrefab => VanillaAssets.Load("RoR2/Base/Engi/TracerEngiTurret.prefab");
    }
}

namespace EntityStates.Toolbot
{
    public class AimStunDrone : BaseState
    {
        public static string enterSoundString = "Play_MULT_m2_aim";
    }

    public class BaseNailgunState : BaseToolbotPrimarySkillState
    {
        public static string muzzleName = "MuzzleNailgun";
    }

    // MUL-T's primary skill states; isInDualWield is set only when both hands run one (never here).
    public abstract class BaseToolbotPrimarySkillState : BaseSkillState
    {
        public virtual string baseMuzzleName => "Muzzle";
        public bool isInDualWield { get; set; }
    }
}

namespace EntityStates.Croco
{
    public class BaseLeap : BaseState
    {
        public static string leapSoundString = "Play_acrid_shift_leap";
        public static string soundLoopStartEvent = "Play_acrid_shift_fly_loop", soundLoopStopEvent = "Stop_acrid_shift_fly_loop";
    }
}

namespace EntityStates.Bandit2.Weapon
{
    public class Reload : BaseState
    {
        public static string enterSoundString = "Play_bandit2_m1_reload_bullet", reloadEffectMuzzleString = "MuzzlePistol";
        public static float enterSoundPitch = 1f;
        public static GameObject reloadEffectPrefab => VanillaAssets.Load("RoR2/Base/Bandit2/Bandit2ReloadEffect.prefab");
    }
}

namespace EntityStates.Captain.Weapon
{
    public class SetupAirstrike : BaseState
    {
        public static float baseExitDuration = 0.5f;
        public static string effectMuzzleString = "MuzzleGun";
        public static string enterSoundString = "Play_captain_shift_start", exitSoundString = "Play_captain_shift_end";
        public static GameObject effectMuzzlePrefab => VanillaAssets.Load("RoR2/Base/Captain/CaptainAirstrikeMuzzleEffect.prefab");
    }
}

namespace EntityStates.Loader
{
    // Only named by `using` in the plug-in.
    internal class Placeholder { }
}

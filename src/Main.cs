/*
 * Registers extra skill variants and passive choices on the game's survivor bodies, and installs
 * hooks that restyle the Merc body, steer tracking skills, move the camera and add a push to
 * impact explosions. Awake binds every config entry first, because the Add methods copy those
 * values into the skill defs they build. Most Add methods fill a QuickSkillDef and pass it to a
 * helper that creates the skill def, registers its text tokens and appends it to the slot's skill
 * family. The passive setups run last, after all skills are appended, and move each slot's family
 * onto the next GenericSkill component.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using BepInEx;
using BepInEx.Configuration;
using MonoMod.Cil;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using EntityStates;
using System.Runtime.CompilerServices;
using On;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using RandomSkills.MyEntityStates;
using RandomSkills.JallemexUtils;

namespace RandomSkills
{
    /// <summary>
    /// Declares a BepInEx plugin with R2API as a hard dependency, so this plugin loads only when
    /// R2API is present and loads after it. The LanguageAPI submodule is requested because every
    /// skill helper below registers its name and description text through LanguageAPI.Add.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency("LanguageAPI")]
    public class Main : BaseUnityPlugin
    {
        //Mod Version
        public const string PluginGUID = "ZendaVo." + PluginName;
        public const string PluginAuthor = "ZendaVo";
        public const string PluginName = "RandomSkills";
        public const string PluginVersion = "1.2.9";


        /// <summary>
        /// Every ConfigEntry property here starts null and is filled by ConfigStuff, so reading
        /// .Value before Awake has run would throw. Most values are copied into skill defs and
        /// description strings once, at registration; only the places that read .Value at run time,
        /// such as the hooks in Awake, see later edits. GayMerc decides whether the colour-cycling
        /// hook is installed at all, and WhiteMerc whether the white textures are loaded and the
        /// body material swapped.
        /// </summary>
        public static ConfigEntry<bool> GayMerc { get; set; }
        public static ConfigEntry<bool> WhiteMerc { get; set; }
        //Ronket
        public static ConfigEntry<float> RonketCooldown { get; set; }
        public static ConfigEntry<float> RonketDuration { get; set; }
        public static ConfigEntry<float> RonketDamage { get; set; }
        /// <summary>
        /// Read once in AddRonket and passed as the cancelSprint flag of the Ronket skill def, so
        /// activating Ronket stops sprinting only when this is on.
        /// </summary>
        public static ConfigEntry<bool> RonketCancelSprint { get; set; }
        /// <summary>
        /// Unlike most entries, this one is read on every impact explosion by
        /// ProjectileImpactExplosion_FixedUpdate, where it multiplies the push of the extra blast;
        /// the current value is used each time.
        /// </summary>
        public static ConfigEntry<float> RonketKnockbackCoeff { get; set; }
        public static ConfigEntry<float> RonketRadius { get; set; }

        //Tanto
        public static ConfigEntry<float> TantoStepCount { get; set; }
        /// <summary>
        /// Step count and grace are both floats in the config. AddTanto casts the count to int, so
        /// 6.9 gives six steps, while the grace duration goes to the stepped skill def unchanged.
        /// </summary>
        public static ConfigEntry<float> TantoStepGraceDuration { get; set; }
        public static ConfigEntry<float> TantoTeleStep { get; set; }
        public static ConfigEntry<float> TantoFinisherStep { get; set; }
        public static ConfigEntry<float> TantoDefaultDamageCoeff { get; set; }
        /// <summary>
        /// Also read by the CharacterBody.Start hook: with Tanto equipped, the first chest child's
        /// y scale is set to this value and the second child's y scale to TantoFinisherRange.
        /// </summary>
        public static ConfigEntry<float> TantoDefaultRange { get; set; }
        public static ConfigEntry<float> TantoDefaultDuration { get; set; }
        public static ConfigEntry<float> TantoFinisherDamageCoeff { get; set; }
        public static ConfigEntry<float> TantoFinisherRange { get; set; }
        public static ConfigEntry<float> TantoFinisherDuration { get; set; }

        //Dragonstooth
        public static ConfigEntry<float> ToothDamage { get; set; }
        public static ConfigEntry<float> ToothHitsPerSec { get; set; }
        public static ConfigEntry<float> ToothHitpauseDuration { get; set; }
        public static ConfigEntry<float> ToothDuration { get; set; }
        /// <summary>
        /// The CharacterBody.Start hook sets the y scale of both chest children to this value when
        /// Dragon's Tooth is the equipped primary, so with the default 20 they are stretched twenty
        /// times on y.
        /// </summary>
        public static ConfigEntry<float> ToothRange { get; set; }

        //Parry
        public static ConfigEntry<float> ParryCooldown { get; set; }
        public static ConfigEntry<float> ParryRange { get; set; }
        public static ConfigEntry<float> ParryStunDuration { get; set; }
        public static ConfigEntry<float> ParryBMDuration { get; set; }
        public static ConfigEntry<float> ParryBMCuts { get; set; }
        public static ConfigEntry<float> ParryBMRange { get; set; }
        public static ConfigEntry<float> ParryBMDamage { get; set; }

        //Thunder
        public static ConfigEntry<float> THUNDERCooldown { get; set; }
        public static ConfigEntry<float> THUNDERDamage { get; set; }
        public static ConfigEntry<float> THUNDERRange { get; set; }

        //Barrage
        public static ConfigEntry<float> BarrageCooldown { get; set; }
        public static ConfigEntry<float> BarrageDamage { get; set; }
        public static ConfigEntry<float> BarrageCount { get; set; }
        public static ConfigEntry<float> BarrageRate { get; set; }
        public static ConfigEntry<float> BarrageRange { get; set; }
        public static ConfigEntry<float> BarrageRandomRange { get; set; }

        //Splinter Bolt
        public static ConfigEntry<bool> SplinterYes { get; set; }
        public static ConfigEntry<float> SplinterFirerate { get; set; }
        public static ConfigEntry<float> SplinterDamage { get; set; }
        /// <summary>
        /// When SplinterYes is on, Awake's tracker hook uses SplinterRange and SplinterAngle
        /// instead of its 60 metre and 30 degree defaults for a Huntress whose primary is the def
        /// at variant index 2.
        /// </summary>
        public static ConfigEntry<float> SplinterRange { get; set; }
        public static ConfigEntry<float> SplinterAngle { get; set; }
        public static ConfigEntry<float> SplinterCount { get; set; }
        public static ConfigEntry<float> SplinterSpread { get; set; }

        //Scythe
        public static ConfigEntry<float> ScytheCooldown { get; set; }
        public static ConfigEntry<float> ScytheRange { get; set; }
        public static ConfigEntry<float> ScytheDamage { get; set; }
        public static ConfigEntry<float> ScytheHitCount { get; set; }

        //Phase
        public static ConfigEntry<float> PhaserCooldown { get; set; }
        /// <summary>
        /// Stock counts are floats here but AddPhase casts them to int, so a max stock of 2.5 gives
        /// 2 charges and a recharge stock of 0.9 gives 0.
        /// </summary>
        public static ConfigEntry<float> PhaserMaxStock { get; set; }
        public static ConfigEntry<float> PhaserStockPerCd { get; set; }
        public static ConfigEntry<float> PhaserDamage { get; set; }
        public static ConfigEntry<float> PhaserTargetingRange { get; set; }
        public static ConfigEntry<float> PhaserTargetingAngle { get; set; }
        public static ConfigEntry<float> PhaserSpeedCoeff { get; set; }
        public static ConfigEntry<float> PhaserDuration { get; set; }

        //eye
        public static ConfigEntry<float> EyeCooldown { get; set; }
        /// <summary>
        /// Cooldown and the two stock values feed the stepped Golem's Eye def on the Arti body; in
        /// this class the damage values only fill its description text.
        /// </summary>
        public static ConfigEntry<float> EyeMaxStock { get; set; }
        public static ConfigEntry<float> EyeRechargeStock { get; set; }
        public static ConfigEntry<float> EyeLaserDamage { get; set; }
        public static ConfigEntry<float> EyeFistDamage { get; set; }
        public static ConfigEntry<float> EyeFistCount { get; set; }

        //spit
        public static ConfigEntry<float> SpitCooldown { get; set; }
        public static ConfigEntry<float> SpitDamage { get; set; }
        public static ConfigEntry<float> SpitProcCoeff { get; set; }
        /// <summary>
        /// Read on each tracker search, together with SpitAngle, when an Acrid body's secondary is
        /// the def at variant index 2.
        /// </summary>
        public static ConfigEntry<float> SpitRange { get; set; }
        public static ConfigEntry<float> SpitAngle { get; set; }

        //charge shot
        public static ConfigEntry<float> ChargeShotSmallDamage { get; set; }
        public static ConfigEntry<float> ChargeShotSmallFirerate { get; set; }
        public static ConfigEntry<float> ChargeShotBigDamage { get; set; }
        public static ConfigEntry<float> ChargeShotBigChargeTime { get; set; }

        //throw
        public static ConfigEntry<float> ThrowDamage { get; set; }
        public static ConfigEntry<float> ThrowCooldown { get; set; }
        public static ConfigEntry<float> ThrowRange { get; set; }
        public static ConfigEntry<float> ThrowSpeed { get; set; }
        public static ConfigEntry<bool> ThrowAffectedByMass { get; set; }
        public static ConfigEntry<bool> ThrowBosses { get; set; }

        /// <summary>
        /// Each prefab is loaded once, when the class's static fields initialise, before Awake
        /// runs. Every Add method finds its target slot through these objects, and the passive
        /// setups change their SkillLocator and components, so those changes carry over to every
        /// body spawned from these prefabs.
        /// </summary>
        public static GameObject Mando = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/CommandoBody");
        public static GameObject Huntress = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/HuntressBody");
        public static GameObject Mult = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/ToolbotBody");
        public static GameObject Bandit = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/Bandit2Body");
        public static GameObject Merc = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/MercBody");
        public static GameObject Arti = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/MageBody");
        public static GameObject Rex = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/TreebotBody");
        public static GameObject Acrid = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/CrocoBody");
        public static GameObject Loader = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/LoaderBody");
        public static GameObject Engi = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/EngiBody");
        public static GameObject Cap = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/CaptainBody");
        public static GameObject Heretic = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/HereticBody");
        public static GameObject Fiend = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/VoidSurvivorBody");
        public static GameObject Railer = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/RailgunnerBody");

        /// <summary>
        /// Sword material the Start and SkinDef.Apply hooks put on a Merc model's second renderer
        /// entry. Awake first points it at the white-sword copy; each Merc start then sets it back
        /// to that copy or, with Dragon's Tooth equipped, to the magma worm copy, and the latest
        /// start wins.
        /// </summary>
        public static Material matSword;
        /// <summary>
        /// Copy of the Merc body material. It replaces the first renderer entry's material only
        /// when WhiteMerc is on, and only then is the white diffuse texture loaded into it.
        /// </summary>
        public static Material matMerc;

        public SkillFamily mercPassive;

        public static SkillDef CommandoMechM2;
        public static SkillDef CommandoMechM1;

        /// <summary>
        /// Binds each entry to the plugin's config file under the given section and key, creating
        /// it with the shown default when absent and reading the saved value otherwise. Every
        /// description is empty. It must run before anything reads a ConfigEntry, which is why
        /// Awake calls it first.
        /// </summary>
        public void ConfigStuff()
        {
            RonketCooldown = Config.Bind("Ronket", "Cooldown", 9f, "");
            RonketDuration = Config.Bind("Ronket", "Animation Duration", 0.5f, "");
            RonketDamage = Config.Bind("Ronket", "Damage Coefficient", 10f, "");
            RonketCancelSprint = Config.Bind("Ronket", "Cancel sprint on activation", false, "");
            RonketKnockbackCoeff = Config.Bind("Ronket", "Self knockback coefficient", 4f, "");
            RonketRadius = Config.Bind("Ronket", "Blast radius", 20f, "");

            TantoStepCount = Config.Bind("Tanto", "Amount of total steps", 6f, "");
            TantoStepGraceDuration = Config.Bind("Tanto", "Step grace duration in seconds", 1f, "");
            // The key text gives the range: step indices run from 0 to step count minus 1, so with
            // the default six steps the teleport at 0 is the first step and the finisher at 5 the
            // last.
            TantoTeleStep = Config.Bind("Tanto", "Which step is the teleport, starts at 0, ends at max-1", 0f, "");
            TantoFinisherStep = Config.Bind("Tanto", "Which step is the finisher, starts at 0, ends at max-1", 5f, "");
            TantoDefaultDamageCoeff = Config.Bind("Tanto", "Damage coeff for default swings", .5f, "");
            TantoDefaultRange = Config.Bind("Tanto", "Range for default swings", 5f, "");
            TantoDefaultDuration = Config.Bind("Tanto", "Duration for default swings", 0.1f, "");
            TantoFinisherDamageCoeff = Config.Bind("Tanto", "Damage coeff for finisher", 2f, "");
            TantoFinisherRange = Config.Bind("Tanto", "Range for finisher", 7f, "");
            TantoFinisherDuration = Config.Bind("Tanto", "Duration for finisher", 1f, "");

            ToothDamage = Config.Bind("Dragons Tooth", "Damage coeff per hit", 1f, "");
            ToothHitsPerSec = Config.Bind("Dragons Tooth", "Hits per second", 3f, "");
            ToothHitpauseDuration = Config.Bind("Dragons Tooth", "Hitpause duration", 0.1f, "");
            ToothDuration = Config.Bind("Dragons Tooth", "Animation duration", 1.5f, "");
            ToothRange = Config.Bind("Dragons Tooth", "Range", 20f, "");

            ParryCooldown = Config.Bind("Parry", "Cooldown", 8f, "");
            ParryRange = Config.Bind("Parry", "Range", 15f, "");
            ParryStunDuration = Config.Bind("Parry", "Stun duration", 3f, "");
            ParryBMDuration = Config.Bind("Parry", "Blade Mode duration", 3f, "");
            ParryBMCuts = Config.Bind("Parry", "Blade Mode max cuts", 20f, "");
            ParryBMRange = Config.Bind("Parry", "Blade Mode cut range", 10f, "");
            ParryBMDamage = Config.Bind("Parry", "Blade Mode cut damage", 1f, "");

            //Thunder
            THUNDERCooldown = Config.Bind("Thunder", "Cooldown", 12f, "");
            THUNDERDamage = Config.Bind("Thunder", "Damage", 3f, "");
            THUNDERRange = Config.Bind("Thunder", "Radius", 20f, "");

            //Barrage
            BarrageCooldown = Config.Bind("Barrage", "Cooldown", 10f, "");
            BarrageDamage = Config.Bind("Barrage", "Damage", 1f, "");
            BarrageCount = Config.Bind("Barrage", "Amount", 30f, "");
            BarrageRate = Config.Bind("Barrage", "Firerate", 0.1f, "");
            BarrageRange = Config.Bind("Barrage", "Range", 50f, "");
            BarrageRandomRange = Config.Bind("Barrage", "Max random range offset in meters", 10f, "");

            //Splinter Bolt
            SplinterYes = Config.Bind("Splinter Bolt", "Replace Flurry with Splinter Bolt", true, "");
            SplinterDamage = Config.Bind("Splinter Bolt", "Damage", .2f, "");
            SplinterFirerate = Config.Bind("Splinter Bolt", "Firerate", 10f, "");
            SplinterCount = Config.Bind("Splinter Bolt", "Projectile count", 4f, "");
            SplinterRange = Config.Bind("Splinter Bolt", "Range", 30f, "");
            SplinterAngle = Config.Bind("Splinter Bolt", "Angle", 90f, "");
            SplinterSpread = Config.Bind("Splinter Bolt", "Max spread", 20f, "");

            //Scythe
            ScytheCooldown = Config.Bind("Laser Scythe", "Cooldown", 7f, "");
            ScytheDamage = Config.Bind("Laser Scythe", "Damage", 1f, "");
            ScytheRange = Config.Bind("Laser Scythe", "Range", 7f, "");
            ScytheHitCount = Config.Bind("Laser Scythe", "Count", 10f, "");

            //Phase
            PhaserCooldown = Config.Bind("Phaser", "Cooldown", 12f, "");
            PhaserMaxStock = Config.Bind("Phaser", "Max Stock", 3f, "");
            PhaserStockPerCd = Config.Bind("Phaser", "Recharge Stock", 3f, "");
            PhaserDamage = Config.Bind("Phaser", "Damage", 3f, "");
            PhaserDuration = Config.Bind("Phaser", "Duration", .1f, "");

            //eye
            EyeCooldown = Config.Bind("Golems Eye", "Cooldown", 1.25f, "");
            EyeMaxStock = Config.Bind("Golems Eye", "Max stock", 3f, "");
            EyeRechargeStock = Config.Bind("Golems Eye", "Recharge stock", 1f, "");
            EyeLaserDamage = Config.Bind("Golems Eye", "Laser Damage", 3f, "");
            EyeFistDamage = Config.Bind("Golems Eye", "First Damage", 4f, "");
            EyeFistCount = Config.Bind("Golems Eye", "First Count", 8f, "");

            // The Spit cooldown is copied into the skill def at registration and the damage into
            // the description, while range and angle are read afresh on every tracker search.
            SpitCooldown = Config.Bind("Spit", "Cooldown", 2f, "");
            SpitDamage = Config.Bind("Spit", "Damage", 1f, "");
            SpitProcCoeff = Config.Bind("Spit", "Proc Coeff", .4f, "");
            SpitAngle = Config.Bind("Spit", "Angle", 90f, "");
            SpitRange = Config.Bind("Spit", "Range", 20f, "");

            ChargeShotSmallDamage = Config.Bind("Charge Shot", "Damage", .4f, "");
            ChargeShotSmallFirerate = Config.Bind("Charge Shot", "Firerate", 10f, "");
            ChargeShotBigDamage = Config.Bind("Charge Shot", "Charged Damage", 1f, "");
            ChargeShotBigChargeTime = Config.Bind("Charge Shot", "Charge Time", .5f, "");

            ThrowCooldown = Config.Bind("Throw", "Cooldown", 5f, "");
            ThrowDamage = Config.Bind("Throw", "Projectile Damage", 1f, "");
            ThrowSpeed = Config.Bind("Throw", "Speed", 100f, "");
            ThrowRange = Config.Bind("Throw", "Grab Range", 10f, "");
            ThrowAffectedByMass = Config.Bind("Throw", "Mass affects velocity", true, "");
            ThrowBosses = Config.Bind("Throw", "Can throw bosses", false, "");

            // Both default to off. With both off, Awake installs no colour-cycling hook and the
            // body material keeps its texture, but the Start hook still swaps in the sword copies
            // and sets the sword colours.
            GayMerc = Config.Bind("Zecret", "Gay Merc", false, "");
            WhiteMerc = Config.Bind("Zecret", "White Merc", false, "");
        }



        /// <summary>
        /// Order matters here. ConfigStuff fills the entries the Add methods read. AddTanto runs
        /// before AddTooth, so on the Merc primary family Tanto takes the lower new index and
        /// Dragon's Tooth the next, which the Start hook expects at variants[1] and variants[2].
        /// The passive setups run after every Add call, so the Add helpers read skillLocator slots
        /// before those are reassigned.
        /// </summary>
        public void Awake()
        {
            ConfigStuff();
            AddMultBoop();
            AddMultFlamethrower();
            AddTanto();
            AddDeflect();
            AddMercSurge();
            AddMercYamato();
            AddTooth();
            AddRonket();
            AddChargeShot();
            AddBarrage();
            AddScythe();
            AddPhase();
            AddSplinter();
            AddTHUNDER();
            AddEarthM1();
            AddSurge2();
            AddHighNoon();
            AddSpit();
            AddThrow();
            AddEngiShotgun();
            AddEngiSurge();
            AddRailerVacuumBullet();
            AddMandoMech();
            // Installed only when GayMerc is on at start-up. The locals below are captured by the
            // lambda, so one timer, one channel selector and one set of channel values are shared
            // by every Merc body that ticks.
            if (GayMerc.Value)
            {
                // The switch handles 1, 2 and 3, one per channel of the Color32 built below: 1
                // drives red, 2 green and 3 blue.
                int colorSelector = UnityEngine.Random.RandomRangeInt(1, 4);
                float timer = 0f;
                float color1 = 0f;
                float color2 = 0f;
                float color3 = 0f;
                bool invert1 = false;
                bool invert2 = false;
                bool invert3 = false;
                // Runs after the game's own update for every body, but only models whose name
                // starts with mdlMerc are touched. The timer counts calls rather than time per
                // body, so two Mercs advance the colour twice as fast as one.
                On.RoR2.CharacterBody.FixedUpdate += (orig, self) =>
                {
                    orig(self);
                    if (self.gameObject.GetComponent<ModelLocator>())
                    {
                        var gameObject = self.gameObject.GetComponent<ModelLocator>().modelTransform.gameObject;
                        if (gameObject.name.StartsWith("mdlMerc"))
                        {
                            if (gameObject)
                            {
                                // Only every second call changes a channel: the first call sets
                                // timer to 1, the second to 2, which resets it to 0 and steps the
                                // chosen channel.
                                timer++;
                                if (timer >= 2f)
                                {
                                    timer = 0f;
                                    switch (colorSelector)
                                    {
                                        case 1:
                                            // Steps the chosen channel by 10 in its current
                                            // direction. Rising from 0 it reads 10, 20 and so on
                                            // to 250, then 260; at 260 the test below flips the
                                            // direction and picks a new channel at random, which
                                            // may be the same one.
                                            color1 += invert1 ? -10 : 10;
                                            if (color1 >= 255f)
                                            {
                                                invert1 = true;
                                                colorSelector = UnityEngine.Random.RandomRangeInt(1, 4);
                                            }
                                            // The low end mirrors the top: falling from 260 the
                                            // channel reaches 0 after 26 steps, flips back to
                                            // rising and a new channel is picked.
                                            if (color1 <= 0f)
                                            {
                                                invert1 = false;
                                                colorSelector = UnityEngine.Random.RandomRangeInt(1, 4);
                                            }
                                            break;
                                        case 2:
                                            color2 += invert2 ? -10 : 10;
                                            if (color2 >= 255f)
                                            {
                                                invert2 = true;
                                                colorSelector = UnityEngine.Random.RandomRangeInt(1, 4);
                                            }
                                            if (color2 <= 0f)
                                            {
                                                invert2 = false;
                                                colorSelector = UnityEngine.Random.RandomRangeInt(1, 4);
                                            }
                                            break;
                                        case 3:
                                            color3 += invert3 ? -10 : 10;
                                            if (color3 >= 255f)
                                            {
                                                invert3 = true;
                                                colorSelector = UnityEngine.Random.RandomRangeInt(1, 4);
                                            }
                                            if (color3 <= 0f)
                                            {
                                                invert3 = false;
                                                colorSelector = UnityEngine.Random.RandomRangeInt(1, 4);
                                            }
                                            break;
                                    }
                                    CharacterModel characterModel = gameObject.GetComponent<CharacterModel>();
                                    // Only the first renderer entry is checked for a material;
                                    // when it has one, the loop sets the emission colour on every
                                    // entry's default material.
                                    if (characterModel.baseRendererInfos[0].defaultMaterial)
                                    {
                                        for (int i = 0; i < characterModel.baseRendererInfos.Length; i++)
                                        {
                                            // A channel can stand at 260 after the top step, so
                                            // each value is clamped to 0..255 before the byte
                                            // cast, which keeps the cast within range; alpha stays
                                            // fully opaque.
                                            characterModel.baseRendererInfos[i].defaultMaterial.SetColor("_EmColor",
                                                new Color32((byte)Mathf.Max(Mathf.Min(255, color1), 0),
                                                (byte)Mathf.Max(Mathf.Min(255, color2), 0),
                                                (byte)Mathf.Max(Mathf.Min(255, color3), 0),
                                                255));
                                        }
                                    }

                                }
                            }
                        }
                    }
                };
            }

            // Replaces the tracker's target search entirely: orig is never called, so this body
            // decides the team filter, range and angle for every HuntressTracker, including the
            // one AddSpit puts on Acrid. The target becomes the hurtbox with the smallest angle
            // from the aim ray that passes every filter, or null when none does.
            On.RoR2.HuntressTracker.SearchForTarget += delegate (On.RoR2.HuntressTracker.orig_SearchForTarget orig, HuntressTracker self, Ray aimRay)
            {
                // For an Acrid tracker the indicator's sprites are recoloured, a mostly
                // transparent green, on each search. The child indices follow the indicator's
                // fixed hierarchy, so a visualizer with a different layout would make these
                // lookups fail.
                if (self.characterBody.bodyIndex == Acrid.GetComponent<CharacterBody>().bodyIndex)
                {
                    Color32 color = new Color32(64, 255, 0, 73);
                    self.indicator.visualizerInstance.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().color = color;
                    self.indicator.visualizerInstance.transform.GetChild(1).GetChild(0).GetChild(0).gameObject.GetComponent<SpriteRenderer>().color = color;
                    self.indicator.visualizerInstance.transform.GetChild(1).GetChild(1).GetChild(0).gameObject.GetComponent<SpriteRenderer>().color = color;
                    self.indicator.visualizerInstance.transform.GetChild(1).GetChild(2).GetChild(0).gameObject.GetComponent<SpriteRenderer>().color = color;
                    self.indicator.visualizerInstance.transform.GetChild(2).gameObject.GetComponent<SpriteRenderer>().color = color;
                }

                // Defaults for every tracker: only teams GetUnprotectedTeams returns for the
                // tracker's own team, line of sight required, candidates sorted by angle, within
                // 60 metres and 30 degrees. The two blocks below replace range and angle only for
                // a Huntress primary or Acrid secondary at variant index 2.
                self.search.teamMaskFilter = TeamMask.GetUnprotectedTeams(self.teamComponent.teamIndex);
                self.search.filterByLoS = true;
                self.search.searchOrigin = aimRay.origin;
                self.search.searchDirection = aimRay.direction;
                self.search.sortMode = BullseyeSearch.SortMode.Angle;
                self.search.maxDistanceFilter = 60f;
                self.search.maxAngleFilter = 30f;
                if (SplinterYes.Value)
                {
                    if (self.characterBody.bodyIndex == Huntress.GetComponent<CharacterBody>().bodyIndex)
                    {
                        // Expects the added Splinter Bolt at index 2 of the Huntress primary
                        // family. The check compares skill defs, so whichever def sits at that
                        // index gets the Splinter range and angle, and every other primary keeps
                        // the defaults.
                        if (self.characterBody.skillLocator.primary.skillDef == self.characterBody.skillLocator.primary.skillFamily.variants[2].skillDef)
                        {
                            self.search.maxDistanceFilter = SplinterRange.Value;
                            self.search.maxAngleFilter = SplinterAngle.Value;
                        }
                    }
                }
                if (self.characterBody.bodyIndex == Acrid.GetComponent<CharacterBody>().bodyIndex)
                {
                    // The same index-2 test for the Acrid secondary family, where Spit is
                    // expected; unlike the Huntress case it does not depend on SplinterYes.
                    if (self.characterBody.skillLocator.secondary.skillDef == self.characterBody.skillLocator.secondary.skillFamily.variants[2].skillDef)
                    {
                        self.search.maxDistanceFilter = SpitRange.Value;
                        self.search.maxAngleFilter = SpitAngle.Value;
                    }
                }
                // Candidates are gathered first, then the tracker's own object is removed so a
                // body never targets itself, and the first result in angle order becomes the
                // tracking target.
                self.search.RefreshCandidates();
                self.search.FilterOutGameObject(self.gameObject);
                self.trackingTarget = self.search.GetResults().FirstOrDefault<HurtBox>();
            };

            // Takes a copy of the material on the skinned mesh renderer at child path 0, 0, 1 of
            // the Merc prefab, so setting the white texture on it later does not alter that
            // renderer's own material.
            matMerc = UnityEngine.Object.Instantiate<Material>(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/MercBody").transform.GetChild(0).GetChild(0).GetChild(1).gameObject.GetComponent<SkinnedMeshRenderer>().material);
            matMerc.name = "matMercWhite";

            if (WhiteMerc.Value)
            {
                // The 2048 by 2048 DXT5 size given here is only a starting point: LoadImage
                // replaces it with the size and format of the embedded image it decodes.
                var texture = new Texture2D(2048, 2048, TextureFormat.DXT5, false);
                texture.LoadImage(Properties.Resources.texMercWhite2Diffuse, false);
                texture.filterMode = FilterMode.Bilinear;
                texture.name = "texMercWhiteDiffuse";
                matMerc.mainTexture = texture;
            }

            // swordColor is a local captured by both hooks below. Each Merc start sets it (orange
            // with Dragon's Tooth, cyan otherwise), and skin applications use the latest value.
            Color32 swordColor = new Color32(0, 255, 255, 255);
            // Copy of the material at child path 0, 0, 2 of the Merc prefab, named for the white
            // sword. The white sword texture is loaded into it only when WhiteMerc is on;
            // otherwise it keeps the copied texture and only its emission colour changes.
            matSword = UnityEngine.Object.Instantiate<Material>(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/MercBody").transform.GetChild(0).GetChild(0).GetChild(2).gameObject.GetComponent<SkinnedMeshRenderer>().material);
            matSword.name = "matMercWhiteSword";

            if (WhiteMerc.Value)
            {
                var swordTexture = new Texture2D(256, 512, TextureFormat.DXT5, false);
                swordTexture.LoadImage(Properties.Resources.TexMercWhite2SwordDiffuse, false);
                swordTexture.filterMode = FilterMode.Bilinear;
                swordTexture.name = "texMercWhiteSwordDiffuse";
                matSword.mainTexture = swordTexture;
            }
            // The sword material above, and an own copy of the magma worm one for Dragon's Tooth:
            // each Merc start gives its sword one of the two, so no shared asset is recoloured.
            Material mercSword = matSword;
            // WaitForCompletion blocks Awake until the magma worm material has loaded, so the copy
            // exists before any Merc can start.
            Material dragonSword = UnityEngine.Object.Instantiate<Material>(Addressables.LoadAssetAsync<Material>("RoR2/Base/MagmaWorm/matMagmaWorm.mat").WaitForCompletion());

            // Runs after the body's own Start. For a Merc model it walks a fixed path of child
            // indices from the model down to the chest and sword, checks the equipped primary,
            // rescales parts, picks the sword material and colour, and writes them into the
            // CharacterModel's base light and renderer infos and the PreDashEffect children. Each
            // transform along the path is tested before use, and a failed test leaves the rest of
            // this hook undone.
            On.RoR2.CharacterBody.Start += delegate (On.RoR2.CharacterBody.orig_Start orig, CharacterBody self)
            {
                orig.Invoke(self);
                if (self.gameObject.GetComponent<ModelLocator>())
                {
                    var gameObject = self.gameObject.GetComponent<ModelLocator>().modelTransform.gameObject;
                    if (gameObject.name.StartsWith("mdlMerc"))
                    {
                        // Each Merc that starts sets the shared static back to the sword made
                        // above. Hooks that run later use the most recent one.
                        matSword = mercSword;
                        if (gameObject)
                        {
                            CharacterModel characterModel = gameObject.GetComponent<CharacterModel>();
                            ChildLocator childLocator = gameObject.GetComponent<ChildLocator>();
                            if (childLocator)
                            {
                                Transform modelBase = gameObject.transform.GetChild(0);
                                if (modelBase)
                                {
                                    Transform c2 = modelBase.transform.GetChild(2);
                                    if (c2)
                                    {
                                        Transform controller = c2.transform.GetChild(0);
                                        if (modelBase)
                                        {
                                            Transform skeleton = controller.transform.GetChild(3);
                                            if (skeleton)
                                            {
                                                Transform pelvis = skeleton.transform.GetChild(0);
                                                if (pelvis)
                                                {
                                                    Transform stomach = pelvis.transform.GetChild(4);
                                                    if (stomach)
                                                    {
                                                        Transform chest = stomach.transform.GetChild(0);
                                                        if (chest)
                                                        {
                                                            // armL and armR are chest children 0 and 1. Only the
                                                            // Tanto and Dragon's Tooth branches change their
                                                            // scale; the default branch leaves them as they are.
                                                            Transform armL = chest.transform.GetChild(0);
                                                            Transform armR = chest.transform.GetChild(1);

                                                            Transform swordBase = chest.transform.GetChild(4);
                                                            if (swordBase)
                                                            {
                                                                Transform sword = swordBase.transform.GetChild(0);
                                                                if (sword)
                                                                {
                                                                    Transform hilt = sword.transform.GetChild(0);
                                                                    if (hilt)
                                                                    {
                                                                        Transform blade = hilt.transform.GetChild(0);
                                                                        if (blade)
                                                                        {
                                                                            Transform bladeEnd = blade.transform.GetChild(0);
                                                                            if (bladeEnd)
                                                                            {
                                                                                if (self)
                                                                                {
                                                                                    if (self.skillLocator)
                                                                                    {
                                                                                        SkillLocator skillLocator = self.skillLocator;
                                                                                        // Reset on every Merc start, so a body without
                                                                                        // Dragon's Tooth does not take the orange left by an
                                                                                        // earlier Merc that had it.
                                                                                        swordColor = new Color32(0, 255, 255, 255);
                                                                                        // The equipped primary is compared with fixed family
                                                                                        // indices: 1 for Tanto and 2 for Dragon's Tooth,
                                                                                        // matching the order AddTanto and AddTooth append
                                                                                        // them in Awake. A primary at any other index takes
                                                                                        // the default branch.
                                                                                        bool Tanto = skillLocator.primary.skillDef == skillLocator.primary.skillFamily.variants[1].skillDef;
                                                                                        bool Dragon = skillLocator.primary.skillDef == skillLocator.primary.skillFamily.variants[2].skillDef;
                                                                                        if (Tanto)
                                                                                        {
                                                                                            // Tanto: the arm children's y scale comes from the
                                                                                            // two range settings, so with the defaults 5 and 7
                                                                                            // they are stretched 5 and 7 times on y and 7 times
                                                                                            // on x and z. The sword and hilt are halved on y,
                                                                                            // the blade doubled, and model children 6, 7 and 8
                                                                                            // shrink to half size.
                                                                                            armL.localScale = new Vector3(7f, Main.TantoDefaultRange.Value, 7f);
                                                                                            armR.localScale = new Vector3(7f, Main.TantoFinisherRange.Value, 7f);
                                                                                            sword.localScale = new Vector3(1f, .5f, .9f);
                                                                                            hilt.localScale = new Vector3(1f, .5f, .9f);
                                                                                            blade.localScale = new Vector3(1f, 2f, 1.1f);

                                                                                            gameObject.transform.GetChild(6).GetChild(0).GetChild(0).localScale = new Vector3(.5f, .5f, .5f);
                                                                                            gameObject.transform.GetChild(7).GetChild(0).GetChild(0).localScale = new Vector3(.5f, .5f, .5f);
                                                                                            gameObject.transform.GetChild(8).GetChild(0).GetChild(0).localScale = new Vector3(.5f, .5f, .5f);
                                                                                        }
                                                                                        else if (Dragon)
                                                                                        {
                                                                                            swordColor = new Color32(255, 128, 0, 255);
                                                                                            // The sword takes the copy of the magma worm
                                                                                            // material, tinted orange, which the renderer
                                                                                            // assignment below uses.
                                                                                            matSword = dragonSword;
                                                                                            matSword.SetColor("_EmColor", swordColor);
                                                                                            // Dragon's Tooth: both arm children take ToothRange
                                                                                            // on y (20 by default) and 3 on x and z. The sword
                                                                                            // is tripled on y, the blade cut to a quarter, and
                                                                                            // model children 6, 7 and 8 doubled in size.
                                                                                            armL.localScale = new Vector3(3f, Main.ToothRange.Value, 3f);
                                                                                            armR.localScale = new Vector3(3f, Main.ToothRange.Value, 3f);
                                                                                            sword.localScale = new Vector3(1f, 3f, 1.1f);
                                                                                            hilt.localScale = new Vector3(1f, 1f, 1.1f);
                                                                                            blade.localScale = new Vector3(1f, .25f, 1.1f);
                                                                                            gameObject.transform.GetChild(6).GetChild(0).GetChild(0).localScale = new Vector3(2f, 2f, 2f);
                                                                                            gameObject.transform.GetChild(7).GetChild(0).GetChild(0).localScale = new Vector3(2f, 2f, 2f);
                                                                                            gameObject.transform.GetChild(8).GetChild(0).GetChild(0).localScale = new Vector3(2f, 2f, 2f);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // Other primaries restore sword, hilt and blade
                                                                                            // scales; the arm children and model children 6 to 8
                                                                                            // are not touched in this branch.
                                                                                            sword.localScale = new Vector3(1f, 1f, 1f);
                                                                                            hilt.localScale = new Vector3(1f, 0.8f, 1f);
                                                                                            blade.localScale = new Vector3(1f, 1f, 1f);
                                                                                        }

                                                                                        // Both sword lights take swordColor. This is orange
                                                                                        // after a Dragon branch and cyan otherwise.
                                                                                        characterModel.baseLightInfos[0].defaultColor = swordColor;
                                                                                        characterModel.baseLightInfos[1].defaultColor = swordColor;

                                                                                        // The body material is swapped for the white copy
                                                                                        // only with WhiteMerc. The sword renderer entry
                                                                                        // always takes matSword, which at this point is the
                                                                                        // white-sword copy or, for Dragon's Tooth, the magma
                                                                                        // worm copy.
                                                                                        if (WhiteMerc.Value)
                                                                                        {
                                                                                            characterModel.baseRendererInfos[0].defaultMaterial = matMerc;
                                                                                        }

                                                                                        characterModel.baseRendererInfos[1].defaultMaterial = matSword;

                                                                                        // The first four children of PreDashEffect take the
                                                                                        // sword colour: children 0, 2 and 3 as particle
                                                                                        // start colours and child 1 as a light colour. The
                                                                                        // dash effect therefore turns orange with Dragon's
                                                                                        // Tooth and cyan otherwise.
                                                                                        Transform preDash = childLocator.FindChild("PreDashEffect");
                                                                                        preDash.GetChild(0).GetComponent<ParticleSystem>().startColor = swordColor;
                                                                                        preDash.GetChild(1).GetComponent<Light>().color = swordColor;
                                                                                        preDash.GetChild(2).GetComponent<ParticleSystem>().startColor = swordColor;
                                                                                        preDash.GetChild(3).GetComponent<ParticleSystem>().startColor = swordColor;
                                                                                        // Any other sword glows this blue; the Dragon's
                                                                                        // Tooth one keeps its orange tint.
                                                                                        if (!Dragon) matSword.SetColor("_EmColor", new Color32(0, 128, 255, 255));
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };
            // Runs after the skin's own Apply and rewrites the same light, renderer and PreDash
            // values the Start hook sets, so they hold after any skin application. It uses
            // swordColor and matSword as the latest Merc start left them; before any Merc has
            // started these are cyan and the white-sword copy. Part scales are not changed here.
            On.RoR2.SkinDef.Apply += delegate (On.RoR2.SkinDef.orig_Apply orig, SkinDef self, GameObject modelObject)
            {
                orig.Invoke(self, modelObject);
                if (modelObject.name.StartsWith("mdlMerc"))
                {
                    if (modelObject)
                    {
                        CharacterModel characterModel = modelObject.GetComponent<CharacterModel>();
                        characterModel.baseLightInfos[0].defaultColor = swordColor;
                        characterModel.baseLightInfos[1].defaultColor = swordColor;

                        if (WhiteMerc.Value)
                        {
                            characterModel.baseRendererInfos[0].defaultMaterial = matMerc;
                        }

                        characterModel.baseRendererInfos[1].defaultMaterial = matSword;

                        // The PreDash colours are set only when the model has a ChildLocator; the
                        // lights and renderer materials above are set either way.
                        ChildLocator childLocator = modelObject.GetComponent<ChildLocator>();
                        if (childLocator)
                        {
                            Transform preDash = childLocator.FindChild("PreDashEffect");
                            preDash.GetChild(0).GetComponent<ParticleSystem>().startColor = swordColor;
                            preDash.GetChild(1).GetComponent<Light>().color = swordColor;
                            preDash.GetChild(2).GetComponent<ParticleSystem>().startColor = swordColor;
                            preDash.GetChild(3).GetComponent<ParticleSystem>().startColor = swordColor;
                        }
                    }
                }
            };


            // Replaces the handling of two aim types. For first-person and over-the-shoulder aim
            // the body's camera data is taken, its ideal local position is offset, and that data
            // is pushed as an override with priority 0.1 that blends in over 0.2 seconds. Every
            // other aim type goes to the game's own method unchanged.
            On.RoR2.CameraTargetParams.RequestAimType += delegate (On.RoR2.CameraTargetParams.orig_RequestAimType orig, CameraTargetParams self, CameraTargetParams.AimType aimType)
            {
                if (aimType == CameraTargetParams.AimType.FirstPerson)
                {
                    CharacterCameraParamsData characterCameraParamsData = self.cameraParams.data;
                    // First-person offset: 2 down and 10 forward. An ideal position of (0, 0,
                    // -10), for example, becomes (0, -2, 0).
                    characterCameraParamsData.idealLocalCameraPos.value += new Vector3(0f, -2f, 10f);
                    CameraTargetParams.CameraParamsOverrideHandle overrideHandle = self.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest
                    {
                        cameraParamsData = characterCameraParamsData,
                        priority = .1f
                    }, 0.2f);
                    // The override handle is captured so the request's callback removes exactly
                    // the override this request added, blending it out over 0.2 seconds, along
                    // with the request itself.
                    CameraTargetParams.AimRequest result = new CameraTargetParams.AimRequest(aimType, delegate (CameraTargetParams.AimRequest aimRequest)
                    {
                        self.RemoveRequest(aimRequest);
                        self.RemoveParamsOverride(overrideHandle, 0.2f);
                    });
                    // Added to aimRequestStack here because orig is not called for this aim type;
                    // the caller receives the request in place of the one orig would have made.
                    self.aimRequestStack.Add(result);
                    return result;
                }
                if (aimType == CameraTargetParams.AimType.OverTheShoulder)
                {
                    CharacterCameraParamsData characterCameraParamsData = self.cameraParams.data;
                    // Over-the-shoulder offset: 1 to the side, 1.5 down and 5 forward. An ideal
                    // position of (0, 0, -10) becomes (1, -1.5, -5).
                    characterCameraParamsData.idealLocalCameraPos.value += new Vector3(1f, -1.5f, 5f);
                    CameraTargetParams.CameraParamsOverrideHandle overrideHandle = self.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest
                    {
                        cameraParamsData = characterCameraParamsData,
                        priority = .1f
                    }, 0.2f);
                    CameraTargetParams.AimRequest result = new CameraTargetParams.AimRequest(aimType, delegate (CameraTargetParams.AimRequest aimRequest)
                    {
                        self.RemoveRequest(aimRequest);
                        self.RemoveParamsOverride(overrideHandle, 0.2f);
                    });
                    self.aimRequestStack.Add(result);
                    return result;
                }
                else
                {
                    // Any aim type other than the two above keeps the game's own behaviour.
                    return orig.Invoke(self, aimType);
                }
            };

            // Passive families come last: each call rewires that body's SkillLocator slots and
            // moves its families between components, while the Add methods above looked slots up
            // through the same SkillLocator.
            AddArtiPassives();
            AddEngiPassives();
            AddMercPassives();
            AddMandoPassives();
        }

        /// <summary>
        /// One QuickSkillDef is reused for all four Engi slots. Each AddBasicSkill call copies its
        /// current fields into a new skill def and a new icon, so changing slot, name and icon
        /// afterwards affects only the next call. The result is four MercSurge variants, one per
        /// slot, sharing cooldown and description.
        /// </summary>
        private void AddEngiSurge()
        {
            QuickSkillDef EngiSurge = new QuickSkillDef
            {
                character = Engi,
                slot = QuickSkillDef.Slot.Primary,
                skillState = new SerializableEntityStateType(typeof(MercSurge)),
                cooldown = 8f,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.Surge4,
                name = "Ion Surge 4",
                desc = "<style=cIsDamage>Stunning</style>. Burst into the sky, dealing <style=cIsDamage>800% damage</style>.",
                keyWords = new string[]
                {
                }
            };
            // PrioritySkill on the Body machine: sprinting stops on activation, sprinting cancels
            // the skill, and the cooldown starts only when the state ends.
            AddBasicSkill(EngiSurge, InterruptPriority.PrioritySkill, "Body", true, true, true, isCombat: true);
            EngiSurge.slot = QuickSkillDef.Slot.Secondary;
            EngiSurge.name = "Ion Surge 5";
            EngiSurge.rByte = Properties.Resources.Surge5;
            AddBasicSkill(EngiSurge, InterruptPriority.PrioritySkill, "Body", true, true, true, isCombat: true);
            EngiSurge.slot = QuickSkillDef.Slot.Utility;
            EngiSurge.name = "Ion Surge 6";
            EngiSurge.rByte = Properties.Resources.Surge6;
            AddBasicSkill(EngiSurge, InterruptPriority.PrioritySkill, "Body", true, true, true, isCombat: true);
            EngiSurge.slot = QuickSkillDef.Slot.Special;
            EngiSurge.name = "Ion Surge 7";
            EngiSurge.rByte = Properties.Resources.Surge7;
            AddBasicSkill(EngiSurge, InterruptPriority.PrioritySkill, "Body", true, true, true, isCombat: true);
        }

        /// <summary>
        /// Gives Engi a passive choice by shifting slots. The component that held the primary
        /// becomes the passive slot, each slot's family moves to the next component, and a new
        /// GenericSkill added to the prefab holds the special family. The families are read before
        /// the shift and assigned after it, so no family is lost when its component changes role.
        /// </summary>
        private void AddEngiPassives()
        {
            GameObject gameObject = Engi;
            SkillLocator skillLocator = gameObject.GetComponent<SkillLocator>();
            // Turns off the built-in passive entry; the variants of the new passive family take
            // its place.
            skillLocator.passiveSkill.enabled = false;

            GenericSkill primary = skillLocator.primary;
            GenericSkill secondary = skillLocator.secondary;
            GenericSkill utility = skillLocator.utility;
            GenericSkill special = skillLocator.special;

            SkillFamily passiveFamily = ScriptableObject.CreateInstance<SkillFamily>();

            SkillFamily primaryFamily = primary.skillFamily;
            SkillFamily secondaryFamily = secondary.skillFamily;
            SkillFamily utilityFamily = utility.skillFamily;
            SkillFamily specialFamily = special.skillFamily;

            // Keeps the old primary component for reuse as the passive slot; after the
            // reassignment at the end it holds passiveFamily.
            GenericSkill hurtPassive = primary;

            primary = secondary;
            secondary = utility;
            utility = special;
            // The added component becomes the special slot, the old special component becomes
            // utility, the old utility becomes secondary and the old secondary becomes primary.
            special = gameObject.AddComponent<GenericSkill>();

            skillLocator.primary = primary;
            skillLocator.secondary = secondary;
            skillLocator.utility = utility;
            skillLocator.special = special;

            PassiveSkillDef passive = ScriptableObject.CreateInstance<PassiveSkillDef>();
            PassiveSkillDef defaultPassive = ScriptableObject.CreateInstance<PassiveSkillDef>();

            defaultPassive.skillNameToken = "I forgor";
            defaultPassive.skillDescriptionToken = "";
            defaultPassive.icon = null;

            // Each StateMachineDefaults entry names the Body machine and the states it uses when
            // this passive is chosen, with GenericCharacterMain as the default for both. The
            // default variant sets GenericCharacterMain for the initial and main state.
            defaultPassive.stateMachineDefaults = new PassiveSkillDef.StateMachineDefaults[]
            {
                new PassiveSkillDef.StateMachineDefaults
                {
                    machineName = "Body",
                    initalState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                    mainState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                    defaultInitalState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                    defaultMainState = new SerializableEntityStateType(typeof(GenericCharacterMain))
                }
            };
            passive.skillNameToken = "Artificer's jetpack";
            passive.skillDescriptionToken = "Engineer stole artificer's jetpack at 3am (gone sexual)";
            passive.icon = CreateSprite(Properties.Resources.EngiSuit);
            // The jetpack variant sets EngiJetpack as both the initial and main state of the Body
            // machine, keeping GenericCharacterMain as the defaults.
            passive.stateMachineDefaults = new PassiveSkillDef.StateMachineDefaults[]
            {
                new PassiveSkillDef.StateMachineDefaults
                {
                    machineName = "Body",
                    initalState = new SerializableEntityStateType(typeof(EngiJetpack)),
                    mainState = new SerializableEntityStateType(typeof(EngiJetpack)),
                    defaultInitalState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                    defaultMainState = new SerializableEntityStateType(typeof(GenericCharacterMain))
                }
            };

            // Variant 0 is defaultPassive and variant 1 the jetpack. The viewable node names only
            // label the two entries.
            passiveFamily.variants = new SkillFamily.Variant[2]
            {
                    new SkillFamily.Variant
                    {
                        skillDef = defaultPassive,
                        unlockableName = "",
                        viewableNode = new ViewablesCatalog.Node("Skill1", false, null)
                    },
                    new SkillFamily.Variant
                    {
                        skillDef = passive,
                        viewableNode = new ViewablesCatalog.Node("Skill2", false, null)
                    }
            };

            // Trims the hurt handler's idle state machine list to its first entry.
            SetStateOnHurt setStateOnHurt = gameObject.GetComponent<SetStateOnHurt>();
            Array.Resize<EntityStateMachine>(ref setStateOnHurt.idleStateMachine, 1);

            // Families go to their new components last: the old primary component now offers the
            // passives, and each other component takes the family of the slot it now fills.
            hurtPassive._skillFamily = passiveFamily;
            primary._skillFamily = primaryFamily;
            secondary._skillFamily = secondaryFamily;
            utility._skillFamily = utilityFamily;
            special._skillFamily = specialFamily;
        }

        private void AddMandoMech()
        {
        }

        /// <summary>
        /// Same slot shift as AddEngiPassives, with the built-in passive replaced by a two-variant
        /// family whose second entry is Blood for blood.
        /// </summary>
        private void AddMandoPassives()
        {
            GameObject gameObject = Mando;
            SkillLocator skillLocator = gameObject.GetComponent<SkillLocator>();
            skillLocator.passiveSkill.enabled = false;

            GenericSkill primary = skillLocator.primary;
            GenericSkill secondary = skillLocator.secondary;
            GenericSkill utility = skillLocator.utility;
            GenericSkill special = skillLocator.special;

            SkillFamily passiveFamily = ScriptableObject.CreateInstance<SkillFamily>();

            SkillFamily primaryFamily = primary.skillFamily;
            SkillFamily secondaryFamily = secondary.skillFamily;
            SkillFamily utilityFamily = utility.skillFamily;
            SkillFamily specialFamily = special.skillFamily;

            GenericSkill hurtPassive = primary;

            primary = secondary;
            secondary = utility;
            utility = special;
            special = gameObject.AddComponent<GenericSkill>();

            skillLocator.primary = primary;
            skillLocator.secondary = secondary;
            skillLocator.utility = utility;
            skillLocator.special = special;

            PassiveSkillDef passive = ScriptableObject.CreateInstance<PassiveSkillDef>();
            PassiveSkillDef defaultPassive = ScriptableObject.CreateInstance<PassiveSkillDef>();

            defaultPassive.skillNameToken = "Jack of all trades";
            defaultPassive.skillDescriptionToken = "absolutely nothing special";
            defaultPassive.icon = CreateSprite(Properties.Resources.sup);

            defaultPassive.stateMachineDefaults = new PassiveSkillDef.StateMachineDefaults[]
            {
                    new PassiveSkillDef.StateMachineDefaults
                    {
                        machineName = "Body",
                        initalState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                        mainState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                        defaultInitalState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                        defaultMainState = new SerializableEntityStateType(typeof(GenericCharacterMain))
                    }
            };
            passive.skillNameToken = "Blood for blood";
            passive.skillDescriptionToken = "slower speed while hp is high, but faster while hp is low";
            passive.icon = CreateSprite(Properties.Resources.Blood);
            // Unlike the other passive variants in this class, only the initial state is
            // Blood_for_blood; the main state stays GenericCharacterMain.
            passive.stateMachineDefaults = new PassiveSkillDef.StateMachineDefaults[]
            {
                    new PassiveSkillDef.StateMachineDefaults
                    {
                        machineName = "Body",
                        initalState = new SerializableEntityStateType(typeof(Blood_for_blood)),
                        mainState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                        defaultInitalState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                        defaultMainState = new SerializableEntityStateType(typeof(GenericCharacterMain))
                    }
            };

            passiveFamily.variants = new SkillFamily.Variant[2]
            {
                    new SkillFamily.Variant
                    {
                        skillDef = defaultPassive,
                        unlockableName = "",
                        viewableNode = new ViewablesCatalog.Node("envSuit", false, null)
                    },
                    new SkillFamily.Variant
                    {
                        skillDef = passive,
                        viewableNode = new ViewablesCatalog.Node("vltrSuit", false, null)
                    }
            };

            SetStateOnHurt setStateOnHurt = gameObject.GetComponent<SetStateOnHurt>();
            Array.Resize<EntityStateMachine>(ref setStateOnHurt.idleStateMachine, 1);

            hurtPassive._skillFamily = passiveFamily;
            primary._skillFamily = primaryFamily;
            secondary._skillFamily = secondaryFamily;
            utility._skillFamily = utilityFamily;
            special._skillFamily = specialFamily;
        }

        /// <summary>
        /// Appends MercSurge to the Merc special family with an 8 second cooldown. The long
        /// description is a single literal split by string concatenation with embedded line breaks
        /// and is registered as that skill's description text.
        /// </summary>
        private void AddMercSurge()
        {
            QuickSkillDef MercSurge = new QuickSkillDef
            {
                character = Merc,
                slot = QuickSkillDef.Slot.Special,
                skillState = new SerializableEntityStateType(typeof(MercSurge)),
                cooldown = 8f,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.Surge3,
                name = "Ion Surge 3 - Dawn of the Dinosaurs",
                desc = "Ellie is pregnant, making Manny excited and overprotective, desperate to make life perfect and safe for both Ellie and their upcoming child, not wanting them to meet the same fate as his previous wife and child. However, this causes him to become distant and negligent of Diego, who debates whether he should leave the herd because he thinks that he's losing his edge as a hunter and isn't meant for the family life, and Sid, who begins to wish for a family of his own and adopts three apparently lost eggs that he finds in an icy cave, naming them Eggbert, Shelly and Yoko. Manny tells him to put them back, but Sid ignores him and looks after the eggs, which hatch into baby Tyrannosaurus rex the next morning. Because Sid is literally the first thing the Baby Dinos see, they think he is their real mother and follow him everywhere he goes. Meanwhile, while looking for his beloved acorn, Scrat meets a female flying saber-tooth squirrel named Scratte, whom he falls in love with. But when he finds Scratte storing an acorn for the winter season, he gets greedy and steals it from her. Scratte then starts to cry making Scrat give back the acorn, but due to his obsession with acorns, refuses to let go. While doing so, he accidentally throws her off the cliff. He jumps to save her, but she tricks him and steals back the acorn while he falls from the cliff. The two continuously fight each other for the acorn afterwards. \r\n " +
                "Although Sid tries his best to raise the three dinosaurs, their rambunctious behavior scares away all the younger animals and ruins the playground Manny built for his child, angering Manny.Not long after, a female Tyrannosaurus, known as Momma Dino, whose eggs Sid stole, returns.When Sid refuses to return the babies, she carries both Sid and her young underground, with Diego in pursuit.Manny, Ellie, Crash and Eddie follow as well and discover that the icy cave leads to a vast subterranean jungle populated by dinosaurs thought to be extinct.There, they meet a deranged, quick-witted, one - eyed weasel named Buck when saves them from a crowd of angry, carnivorous dinosaurs surrounding them.\r\n " +
                "Buck reveals that he has been living in this jungle for quite some time and is hunting down Rudy, a huge fearsome, ill - tempered and hostile albino Baryonyx feared by the inhabitants of the jungle, intending to avenge the eye he lost to him years prior during an ill - fated encounter.He agrees to lead The Herd through the jungle's perils to Lava Falls, where the Momma Dino has taken Sid and her babies. In the meantime, Scrat and Scratte continue their battle for the acorn back, but during one of their fights, Scrat saves Scratte from falling into a river of lava, causing them to fall in love with each other and forget about the acorn as Scratte tries to fly away with Scrat's acorn.Meanwhile, Momma tries to eat Sid, but her babies protect him, still thinking he is their mother. Afterwards, she and Sid try to outdo each other in feeding the offspring, as Sid prefers a vegetarian diet while she wants them to follow their carnivorous instincts; Sid loses this contest but Momma slowly warms up to Sid after realizing how much he genuinely loves the babies as his own, and welcomes him into her family, as he is the closest thing her children have to a father.The next day, however, Sid is separated from the Tyrannosaurus family and is attacked by Rudy.He is knocked onto a loose rock slab that is floating on a river of lava and about to plummet over the falls.\r\n " +
                "As the herd moves toward the lava falls, Ellie suddenly goes into labor and a pack of Guanlong attack them, causing a rock slide that separates her from Manny and Diego.While Manny makes his way up to her, Diego assists in the delivery and fends off further attacks.Meanwhile, Buck takes Crash and Eddie to rescue Sid. Just as he goes over the falls, the trio swoops in on a commandeered Harpactognathus, narrowly saving Sid's life. The Baby Dinos are saddened when they see Sid being carried away by the Harpactognathus, along with Momma, who has grown fond of Sid. Manny reaches Ellie just in time to hear the cry of a newborn baby girl. The couple agree to name the baby Peaches. Sid is happy to reunite with his friends, but gets sad at the fact that he never had a chance to say goodbye to the Baby Dinos. Scrat and Scratte have some romantic moments together, both forgeting about the acorn.\r\n " +
                "Before they can leave the jungle, they are ambushed by Rudy. Working together, Manny, Sid, Diego, and Buck manage to trap Rudy by ensnaring him in vines.However, he quickly breaks free and resumes his onslaught. The herd is saved by the timely arrival of Momma, who charges at Rudy and knocks him off a cliff where he falls to his presumed death.Sid then says goodbye to his children, realizing that the jungle is where they belong, while Momma acknowledges him as their real father, even though they are not blood related. Having realized that Momma is their real mother, the Baby Dinos follow her as she leaves, but not before hugging their adopted father as a final goodbye. Buck, now without a purpose in life since Rudy is gone, decides to join The Herd and live on the surface. However, a distant roar tells him that Rudy is still alive. Because of this he changes his mind and sends The Herd home, blocking off the path to the underground jungle by severing the vines supporting a skeleton bridge that causes a cave-in at the same time. Manny and Ellie welcome Peaches into their frozen world and Manny admits to Sid that he was a good father to the baby dinosaurs. Diego decides to remain with the herd, while Buck stays underground, happily battling with Rudy.Meanwhile Scrat and Scratte decide to live in the jungle together.Unfortunately, Scrat's greed for his precious acorn overcomes his newfound romance with Scratte, along with getting tired of her bossy ways, and he ultimately chooses the acorn over her. The two battle once more for the acorn, which results in Scrat being accidentally launched back to the surface while Scratte falls back in the dinosaur world after Scrat uses her own trick from the beginning against her, making it her new home. Scrat taunts her about the acorn, but once again loses it after a large piece of ice knocks it out of his hands, much to his frustration.",
                keyWords = new string[]
                {
                }
            };
            // Same settings as the Engi surge variants: PrioritySkill on the Body machine, sprint
            // cancelled on activation, cancelled by sprinting, cooldown from state end.
            AddBasicSkill(MercSurge, InterruptPriority.PrioritySkill, "Body", true, true, true, isCombat: true);
        }

        /// <summary>
        /// An Engi primary with no cooldown on the Weapon machine, interruptible by any state. It
        /// stops sprinting on activation but is not cancelled by sprinting.
        /// </summary>
        private void AddEngiShotgun()
        {
            QuickSkillDef EngiShotgun = new QuickSkillDef
            {
                character = Engi,
                slot = QuickSkillDef.Slot.Primary,
                skillState = new SerializableEntityStateType(typeof(EngiShotgun)),
                cooldown = 0f,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.AutoShotgun,
                name = "Auto Shotgun",
                desc = "Rapidly fire a shotgun shells for <style=cIsDamage>6x40% damage</style>.",
                keyWords = new string[]
                {
                }
            };
            AddBasicSkill(EngiShotgun, InterruptPriority.Any, "Weapon", true, true, false, isCombat: true);
        }

        /// <summary>
        /// A Railgunner primary with the same settings as the Engi shotgun: no cooldown, Weapon
        /// machine, interruptible by any state.
        /// </summary>
        private void AddRailerVacuumBullet()
        {
            QuickSkillDef VacuumBullet = new QuickSkillDef
            {
                character = Railer,
                slot = QuickSkillDef.Slot.Primary,
                skillState = new SerializableEntityStateType(typeof(VacuumLaser)),
                cooldown = 0f,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.VacuumLaser,
                name = "Vaccum Laser",
                desc = "Fire a laser for <style=cIsDamage>500% damage per second</style> that <style=cIsUtility>drags enemies into it's epicenter</style>.",
                keyWords = new string[]
                {
                }
            };
            AddBasicSkill(VacuumBullet, InterruptPriority.Any, "Weapon", true, true, false, isCombat: true);
        }

        /// <summary>
        /// A Merc special on the Body machine with a 60 second cooldown that starts when the state
        /// ends; sprinting stops on activation but does not cancel it.
        /// </summary>
        private void AddMercYamato()
        {
            QuickSkillDef Yamato = new QuickSkillDef
            {
                character = Merc,
                slot = QuickSkillDef.Slot.Special,
                skillState = new SerializableEntityStateType(typeof(Yamato)),
                cooldown = 60f,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.vergil,
                name = "Judgement Cut End",
                desc = "Slow time, after a brief delay deal <style=cIsDamage>1000% damage</style> to every enemy and expose them",
                keyWords = new string[]
                {
                }
            };
            AddBasicSkill(Yamato, InterruptPriority.PrioritySkill, "Body", true, true, false, isCombat: true);
        }

        /// <summary>
        /// No character or slot is set: AddMultPrimary ignores both and always targets the Mult
        /// body's primary family.
        /// </summary>
        private void AddMultFlamethrower()
        {
            QuickSkillDef Flamethrower = new QuickSkillDef
            {
                skillState = new SerializableEntityStateType(typeof(Flamethrower)),
                cooldown = 0f,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.Flamethrower,
                name = "Weldingtorch",
                desc = "Burn enemies in front, dealing up to <style=cIsDamage>1200% damage per second</style> as heat increases. <style=cDeath>Prone to overheating!</style>",
                keyWords = new string[]
                {
                }
            };
            AddMultPrimary(Flamethrower, InterruptPriority.Any, "Weapon", true, true, false, isCombat: true);
        }

        /// <summary>
        /// Mult secondary with a 6 second cooldown at Skill priority on the Weapon machine.
        /// </summary>
        private void AddMultBoop()
        {
            QuickSkillDef boop = new QuickSkillDef
            {
                character = Mult,
                slot = QuickSkillDef.Slot.Secondary,
                skillState = new SerializableEntityStateType(typeof(MultBoop)),
                cooldown = 6f,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.boop,
                name = "Heatvent",
                desc = "Chargte up to <style=cIsutility>Stun</style> enemies around you while <style=cIsutility>cleansing your negative effects</style>.",
                keyWords = new string[]
                {
                }
            };
            AddBasicSkill(boop, InterruptPriority.Skill, "Weapon", true, true, false, isCombat: true);
        }

        /// <summary>
        /// Same slot shift as AddEngiPassives, offering the built-in Merc passive and a glide
        /// variant.
        /// </summary>
        private void AddMercPassives()
        {
            GameObject gameObject = Merc;
            SkillLocator skillLocator = gameObject.GetComponent<SkillLocator>();
            skillLocator.passiveSkill.enabled = false;

            GenericSkill primary = skillLocator.primary;
            GenericSkill secondary = skillLocator.secondary;
            GenericSkill utility = skillLocator.utility;
            GenericSkill special = skillLocator.special;

            SkillFamily passiveFamily = ScriptableObject.CreateInstance<SkillFamily>();

            SkillFamily primaryFamily = primary.skillFamily;
            SkillFamily secondaryFamily = secondary.skillFamily;
            SkillFamily utilityFamily = utility.skillFamily;
            SkillFamily specialFamily = special.skillFamily;

            GenericSkill hurtPassive = primary;

            primary = secondary;
            secondary = utility;
            utility = special;
            special = gameObject.AddComponent<GenericSkill>();

            skillLocator.primary = primary;
            skillLocator.secondary = secondary;
            skillLocator.utility = utility;
            skillLocator.special = special;

            PassiveSkillDef defaultPassive = ScriptableObject.CreateInstance<PassiveSkillDef>();
            // The default variant copies the built-in passive's name, description and icon, so the
            // loadout lists the original passive as the first choice even though its own entry is
            // turned off above.
            defaultPassive.skillNameToken = skillLocator.passiveSkill.skillNameToken;
            defaultPassive.skillDescriptionToken = skillLocator.passiveSkill.skillDescriptionToken;
            defaultPassive.icon = skillLocator.passiveSkill.icon;
            defaultPassive.stateMachineDefaults = new PassiveSkillDef.StateMachineDefaults[]
            {
                    new PassiveSkillDef.StateMachineDefaults
                    {
                        machineName = "Body",
                        initalState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                        mainState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                        defaultInitalState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                        defaultMainState = new SerializableEntityStateType(typeof(GenericCharacterMain))
                    }
            };

            // The glide variant sets Glide as both the initial and main state of the Body machine.
            PassiveSkillDef glidePassive = ScriptableObject.CreateInstance<PassiveSkillDef>();
            glidePassive.skillNameToken = "VLTR Suit";
            glidePassive.skillDescriptionToken = "funny glide";
            glidePassive.icon = CreateSprite(Properties.Resources.VLTRSuit);
            glidePassive.stateMachineDefaults = new PassiveSkillDef.StateMachineDefaults[]
            {
                    new PassiveSkillDef.StateMachineDefaults
                    {
                        machineName = "Body",
                        initalState = new SerializableEntityStateType(typeof(Glide)),
                        mainState = new SerializableEntityStateType(typeof(Glide)),
                        defaultInitalState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                        defaultMainState = new SerializableEntityStateType(typeof(GenericCharacterMain))
                    }
            };

            passiveFamily.variants = new SkillFamily.Variant[2]
            {
                    new SkillFamily.Variant
                    {
                        skillDef = defaultPassive,
                        unlockableName = "",
                        viewableNode = new ViewablesCatalog.Node("envSuit", false, null)
                    },
                    new SkillFamily.Variant
                    {
                        skillDef = glidePassive,
                        viewableNode = new ViewablesCatalog.Node("vltrSuit", false, null)
                    }
            };

            SetStateOnHurt setStateOnHurt = gameObject.GetComponent<SetStateOnHurt>();
            Array.Resize<EntityStateMachine>(ref setStateOnHurt.idleStateMachine, 1);

            hurtPassive._skillFamily = passiveFamily;
            primary._skillFamily = primaryFamily;
            secondary._skillFamily = secondaryFamily;
            utility._skillFamily = utilityFamily;
            special._skillFamily = specialFamily;
        }

        /// <summary>
        /// Same slot shift for Arti. The default variant copies the built-in passive's text and
        /// icon, and the second runs JetpackReal on the Body machine.
        /// </summary>
        private void AddArtiPassives()
        {
            GameObject gameObject = Arti;
            SkillLocator skillLocator = gameObject.GetComponent<SkillLocator>();
            skillLocator.passiveSkill.enabled = false;

            GenericSkill primary = skillLocator.primary;
            GenericSkill secondary = skillLocator.secondary;
            GenericSkill utility = skillLocator.utility;
            GenericSkill special = skillLocator.special;

            SkillFamily passiveFamily = ScriptableObject.CreateInstance<SkillFamily>();

            SkillFamily primaryFamily = primary.skillFamily;
            SkillFamily secondaryFamily = secondary.skillFamily;
            SkillFamily utilityFamily = utility.skillFamily;
            SkillFamily specialFamily = special.skillFamily;

            GenericSkill hurtPassive = primary;

            primary = secondary;
            secondary = utility;
            utility = special;
            special = gameObject.AddComponent<GenericSkill>();

            skillLocator.primary = primary;
            skillLocator.secondary = secondary;
            skillLocator.utility = utility;
            skillLocator.special = special;

            PassiveSkillDef passive = ScriptableObject.CreateInstance<PassiveSkillDef>();
            PassiveSkillDef defaultPassive = ScriptableObject.CreateInstance<PassiveSkillDef>();

            defaultPassive.skillNameToken = skillLocator.passiveSkill.skillNameToken;
            defaultPassive.skillDescriptionToken = skillLocator.passiveSkill.skillDescriptionToken;
            defaultPassive.icon = skillLocator.passiveSkill.icon;
            // Arti's default variant sets MageCharacterMain as both initial and main state, where
            // the other bodies' defaults use GenericCharacterMain.
            defaultPassive.stateMachineDefaults = new PassiveSkillDef.StateMachineDefaults[]
            {
                    new PassiveSkillDef.StateMachineDefaults
                    {
                        machineName = "Body",
                        initalState = new SerializableEntityStateType(typeof(EntityStates.Mage.MageCharacterMain)),
                        mainState = new SerializableEntityStateType(typeof(EntityStates.Mage.MageCharacterMain)),
                        defaultInitalState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                        defaultMainState = new SerializableEntityStateType(typeof(GenericCharacterMain))
                    }
            };
            passive.skillNameToken = "VLTR Suit";
            passive.skillDescriptionToken = "funny glide";
            passive.icon = CreateSprite(Properties.Resources.VLTRSuit);
            passive.stateMachineDefaults = new PassiveSkillDef.StateMachineDefaults[]
            {
                    new PassiveSkillDef.StateMachineDefaults
                    {
                        machineName = "Body",
                        initalState = new SerializableEntityStateType(typeof(JetpackReal)),
                        mainState = new SerializableEntityStateType(typeof(JetpackReal)),
                        defaultInitalState = new SerializableEntityStateType(typeof(GenericCharacterMain)),
                        defaultMainState = new SerializableEntityStateType(typeof(GenericCharacterMain))
                    }
            };

            passiveFamily.variants = new SkillFamily.Variant[2]
            {
                    new SkillFamily.Variant
                    {
                        skillDef = defaultPassive,
                        unlockableName = "",
                        viewableNode = new ViewablesCatalog.Node("envSuit", false, null)
                    },
                    new SkillFamily.Variant
                    {
                        skillDef = passive,
                        viewableNode = new ViewablesCatalog.Node("vltrSuit", false, null)
                    }
            };

            SetStateOnHurt setStateOnHurt = gameObject.GetComponent<SetStateOnHurt>();
            Array.Resize<EntityStateMachine>(ref setStateOnHurt.idleStateMachine, 1);

            hurtPassive._skillFamily = passiveFamily;
            primary._skillFamily = primaryFamily;
            secondary._skillFamily = secondaryFamily;
            utility._skillFamily = utilityFamily;
            special._skillFamily = specialFamily;
        }

        /// <summary>
        /// The keyword token adds the Slayer keyword entry to this skill's tooltip; a 6 second
        /// cooldown on the Weapon machine at PrioritySkill.
        /// </summary>
        private void AddHighNoon()
        {
            QuickSkillDef HighNoon = new QuickSkillDef
            {
                character = Bandit,
                slot = QuickSkillDef.Slot.Special,
                skillState = new SerializableEntityStateType(typeof(HighNoon)),
                cooldown = 6f,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.HighNoon,
                name = "12 O'Clock",
                desc = "<style=cIsDamage>Slayer</style>. Carefully aim your revolver, charging up to 6 shots for up to <style=cIsDamage>600% damage</style> each.",
                keyWords = new string[]
                {
                    "KEYWORD_SLAYER"
                }
            };
            AddBasicSkill(HighNoon, InterruptPriority.PrioritySkill, "Weapon", true, true, false, isCombat: true);
        }

        /// <summary>
        /// An Arti special using the Surge state on the Body machine, with the same sprint and
        /// cooldown flags as the other surge variants.
        /// </summary>
        private void AddSurge2()
        {
            QuickSkillDef Surge2 = new QuickSkillDef
            {
                character = Arti,
                slot = QuickSkillDef.Slot.Special,
                skillState = new SerializableEntityStateType(typeof(Surge)),
                cooldown = 8f,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.Surge2,
                name = "Surge 2: Electric Boogaloo",
                desc = "<style=cIsDamage>Stunning</style>. Burst forward, dealing <style=cIsDamage>800% damage</style>. Zap nearby enemies for <style=cIsDamage>80% damage</style> while flying to recover speed.",
                keyWords = new string[]
                {
                }
            };
            AddBasicSkill(Surge2, InterruptPriority.PrioritySkill, "Body", true, true, true, isCombat: true);
        }

        /// <summary>
        /// Cooldown and stocks come from the Golem's Eye config, cast to int where needed, so a max
        /// stock of 3.9 gives 3. Three steps with 1 second of grace; the description multiplies
        /// each damage coefficient by 100, so the defaults 3 and 4 read 300% and 400%.
        /// </summary>
        private void AddEarthM1()
        {
            QuickSteppedSkillDef EarthM1 = new QuickSteppedSkillDef
            {
                character = Arti,
                slot = QuickSkillDef.Slot.Primary,
                skillState = new SerializableEntityStateType(typeof(EarthM1)),
                cooldown = EyeCooldown.Value,
                maxStock = (int)EyeMaxStock.Value,
                rechargeStock = (int)EyeRechargeStock.Value,
                stepCount = 3,
                stepGrace = 1f,
                rByte = Properties.Resources.GolemsEye,
                name = "Golem's Eye",
                desc = "Cast a deadly laser for <style=cIsDamage>" + EyeLaserDamage.Value * 100f + "% damage</style>. Every third incantation instead calls forth earthen fists from the ground for <style=cIsDamage>" + EyeFistDamage.Value * 100f + "% damage</style>, knocking enemies into the skies.",
                keyWords = new string[]
                {
                }
            };
            // cancelSprint is false here, so casting Golem's Eye does not stop sprinting.
            AddSteppedSkill(EarthM1, InterruptPriority.Any, "Weapon", true, false, false, isCombat: true);
        }

        /// <summary>
        /// ParryCooldown is copied into the def when this runs, so later config edits change
        /// nothing until the next start. Parry runs on the Weapon machine and does not stop
        /// sprinting.
        /// </summary>
        public static void AddDeflect()
        {
            QuickSkillDef Deflect = new QuickSkillDef
            {
                character = Merc,
                slot = QuickSkillDef.Slot.Utility,
                skillState = new SerializableEntityStateType(typeof(Deflect)),
                cooldown = ParryCooldown.Value,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.Parry,
                name = "Parry",
                desc = "<style=cIsUtility>Deflect</style> all incoming projectiles while invulnerable. When hitting an enemy directly <style=cIsUtility>stun</style> them and enter <style=cIsDamage>Blade Mode</style>",
                keyWords = new string[]
                {
                }
            };
            AddBasicSkill(Deflect, InterruptPriority.PrioritySkill, "Weapon", true, false, false, isCombat: true);
        }

        /// <summary>
        /// A two-step Commando primary with 1 second of grace. With the defaults the description
        /// reads 40% for the quick shot and 100% for the charged shot.
        /// </summary>
        private void AddChargeShot()
        {
            QuickSteppedSkillDef ChargeShot = new QuickSteppedSkillDef
            {
                character = Mando,
                slot = QuickSkillDef.Slot.Primary,
                skillState = new SerializableEntityStateType(typeof(Chargeshot)),
                cooldown = 0f,
                maxStock = 1,
                rechargeStock = 1,
                stepCount = 2,
                stepGrace = 1f,
                rByte = Properties.Resources.ChargedShot,
                name = "Charge Shot",
                desc = "Quickly fire inaccurate shots for <style=cIsDamage>" + ChargeShotSmallDamage.Value * 100f + "% damage</style> or <style=cIsUtility>charge up two piercing shots</style> for <style=cIsDamage>" + ChargeShotBigDamage.Value * 100f + "% damage</style> each.",
                keyWords = new string[]
                {
                }
            };
            AddSteppedSkill(ChargeShot, InterruptPriority.Any, "Weapon", true, true, false, isCombat: true);
        }

        /// <summary>
        /// Loader secondary with ThrowCooldown copied in at registration; it stops sprinting on
        /// activation.
        /// </summary>
        private void AddThrow()
        {
            QuickSkillDef Throw = new QuickSkillDef
            {
                character = Loader,
                slot = QuickSkillDef.Slot.Secondary,
                skillState = new SerializableEntityStateType(typeof(LoaderGrab)),
                cooldown = ThrowCooldown.Value,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.LoaderGrab,
                name = "Throw",
                desc = "<style=cIsDamage>Grab</style> an enemy, infuse it with lightning and <style=cIsUtility>throw it</style>.",
                keyWords = new string[]
                {
                }
            };
            AddBasicSkill(Throw, InterruptPriority.Skill, "Weapon", true, true, false, isCombat: true);
        }

        /// <summary>
        /// Registers Spit as a tracking skill on Acrid's Mouth machine. The description multiplies
        /// SpitDamage by 100, so the default 1 reads 100%.
        /// </summary>
        private void AddSpit()
        {
            QuickSkillDef Spit = new QuickSkillDef
            {
                character = Acrid,
                slot = QuickSkillDef.Slot.Secondary,
                skillState = new SerializableEntityStateType(typeof(Spit)),
                cooldown = SpitCooldown.Value,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.Spit,
                name = "Spit",
                desc = "<style=cIsHealing>Poisonous</style>. Spit homing globs of poison at enemies dealing <style=cIsDamage>" + SpitDamage.Value * 100f + "% damage each</style>.",
                keyWords = new string[]
                {
                    "KEYWORD_AGILE"
                }
            };
            AddTrackingSkill(Spit, InterruptPriority.Skill, "Mouth", true, false, false, isCombat: true);
            // Puts a HuntressTracker on the Acrid prefab, so each Acrid spawned from it carries a
            // tracker whose searches Awake's hook configures.
            Acrid.AddComponent<HuntressTracker>();

        }

        /// <summary>
        /// A Huntress primary built as a tracking skill. The description multiplies SplinterDamage
        /// by 100, so the default 0.2 reads 20%.
        /// </summary>
        private static void AddSplinter()
        {
            QuickSkillDef Splinter = new QuickSkillDef
            {
                character = Huntress,
                slot = QuickSkillDef.Slot.Primary,
                skillState = new SerializableEntityStateType(typeof(Flurry2)),
                cooldown = 0f,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.NotFlurry,
                name = "Splinter Bolt",
                desc = "<style=cIsUtility>Agile</style>. Rapidly fire close range bolts, dealing <style=cIsDamage>" + SplinterDamage.Value * 100f + "% damage</style> each, becoming less accurate the more hp your target is missing.",
                keyWords = new string[]
                {
                    "KEYWORD_AGILE"
                }
            };
            AddTrackingSkill(Splinter, InterruptPriority.Any, "Weapon", true, false, false, isCombat: true);
        }

        /// <summary>
        /// Max and recharge stock come from floats cast to int. With the defaults 3 and 3, each 12
        /// second recharge restores all three charges at once.
        /// </summary>
        private static void AddPhase()
        {
            QuickSkillDef Dash = new QuickSkillDef
            {
                character = Huntress,
                slot = QuickSkillDef.Slot.Special,
                skillState = new SerializableEntityStateType(typeof(PhaserDash)),
                cooldown = PhaserCooldown.Value,
                maxStock = (int)PhaserMaxStock.Value,
                rechargeStock = (int)PhaserStockPerCd.Value,
                rByte = Properties.Resources.Phase,
                name = "Phase",
                desc = "<style=cIsUtility>Agile</style>. <style=cIsDamage>Slayer</style>. <style=cIsUtility>Teleport</style> a medium distance targeting an enemy, dealing <style=cIsDamage>" + PhaserDamage.Value * 100f + "% damage</style> on arrival and <style=cIsUtility>knocking yourself into the air</style>.",
                keyWords = new string[]
                {
                    "KEYWORD_SLAYER",
                    "KEYWORD_AGILE",
                }
            };
            AddTrackingSkill(Dash, InterruptPriority.PrioritySkill, "Body", true, false, false, true);
        }

        /// <summary>
        /// The description joins the hit count and damage: with the defaults 10 and 1 it reads
        /// 10x100%.
        /// </summary>
        private static void AddScythe()
        {
            QuickSkillDef Scythe = new QuickSkillDef
            {
                character = Huntress,
                slot = QuickSkillDef.Slot.Secondary,
                skillState = new SerializableEntityStateType(typeof(LaserScythe)),
                cooldown = ScytheCooldown.Value,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.LaserScythe,
                name = "Laser Scythe",
                desc = "<style=cIsUtility>Agile</style>. <style=cIsDamage>Slayer</style>. Rapidly spin wielding a scythe, dealing <style=cIsDamage>" + ScytheHitCount.Value + "x" + ScytheDamage.Value * 100f + "% damage</style>.",
                keyWords = new string[]
                {
                    "KEYWORD_SLAYER",
                    "KEYWORD_AGILE",
                }
            };
            AddAgileCombatSkill(Scythe);
        }

        /// <summary>
        /// Steps and grace come from the Tanto config. The description joins count, default and
        /// finisher damage: with the defaults it reads 6x50% + 200% damage.
        /// </summary>
        public static void AddTanto()
        {
            QuickSteppedSkillDef Tanto = new QuickSteppedSkillDef
            {
                character = Merc,
                slot = QuickSkillDef.Slot.Primary,
                skillState = new SerializableEntityStateType(typeof(Tanto)),
                cooldown = 0f,
                maxStock = 1,
                rechargeStock = 1,
                stepCount = (int)TantoStepCount.Value,
                stepGrace = TantoStepGraceDuration.Value,
                rByte = Properties.Resources.Tanto,
                name = "Tanto",
                desc = "<style=cIsUtility>Agile</style>. <style=cIsUtility>Teleport</style> a short distance and unleash a quick combo for <style=cIsDamage>" + TantoStepCount.Value + "x" + TantoDefaultDamageCoeff.Value * 100f + "% + " + TantoFinisherDamageCoeff.Value * 100f + "% damage</style>.",
                keyWords = new string[]
                {
                    "KEYWORD_AGILE"
                }
            };
            AddSteppedSkill(Tanto, InterruptPriority.Any, "Weapon", true, false, false, isCombat: true);
        }

        /// <summary>
        /// Two steps with 1 second of grace. Awake calls this after AddTanto, so Dragon's Tooth
        /// lands one index after Tanto in the Merc primary family.
        /// </summary>
        public static void AddTooth()
        {
            QuickSteppedSkillDef Tooth = new QuickSteppedSkillDef
            {
                character = Merc,
                slot = QuickSkillDef.Slot.Primary,
                skillState = new SerializableEntityStateType(typeof(DragonsTooth)),
                cooldown = 0f,
                maxStock = 1,
                rechargeStock = 1,
                stepCount = 2,
                stepGrace = 1f,
                rByte = Properties.Resources.DragonsTooth,
                name = "Dragon's Tooth",
                desc = "<style=cIsUtility>Agile</style>. <style=cIsDamage>Ignite</style> your greatsword and swing it, continuously dealing <style=cIsDamage>100% damage</style> and <style=cIsDamage>setting enemies ablaze</style>.",
                keyWords = new string[]
                {
                        "KEYWORD_AGILE"
                }
            };
            AddSteppedSkill(Tooth, InterruptPriority.Any, "Weapon", true, false, false, isCombat: true);
        }

        private static void AddRonket()
        {
            // Ronket fires its own copy of the monster fireball, added to the game's projectiles.
            MyEntityStates.Ronket.projectilePrefab = PrefabAPI.InstantiateClone(EntityStates.LemurianBruiserMonster.FireMegaFireball.projectilePrefab, "RonketProjectile");
            // Registering the clone with ContentAddition adds it to the game's projectile content,
            // alongside the other projectiles.
            ContentAddition.AddProjectile(MyEntityStates.Ronket.projectilePrefab);
            QuickSkillDef Ronket = new QuickSkillDef
            {
                character = Mando,
                slot = QuickSkillDef.Slot.Special,
                skillState = new SerializableEntityStateType(typeof(Ronket)),
                cooldown = RonketCooldown.Value,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.Ronket,
                name = "Ronket",
                desc = "Fire Ronket",
                keyWords = new string[]
                {
                }
            };
            // The sprint flag comes from config, and isCombat is false here, unlike most skills in
            // this class.
            AddBasicSkill(Ronket, InterruptPriority.Skill, "Weapon", true, RonketCancelSprint.Value, false, isCombat: false);
            // The hook is installed once, here, and runs for every impact-explosion projectile,
            // not only Ronket's.
            On.RoR2.Projectile.ProjectileImpactExplosion.FixedUpdate += ProjectileImpactExplosion_FixedUpdate;
        }

        /// <summary>
        /// An Arti utility whose cooldown and damage come from config. The description multiplies
        /// THUNDERDamage by 100, so the default 3 reads 300%.
        /// </summary>
        private static void AddTHUNDER()
        {
            QuickSkillDef THUNDER = new QuickSkillDef
            {
                character = Arti,
                slot = QuickSkillDef.Slot.Utility,
                skillState = new SerializableEntityStateType(typeof(THUNDER)),
                cooldown = THUNDERCooldown.Value,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.THUNDER,
                name = "Thunder",
                desc = "Call down lightning in an area, <style=cIsDamage>shocking</style> nearby enemies and dealing <style=cIsDamage>" + THUNDERDamage.Value * 100f + "% damage</style>",
                keyWords = new string[]
                {
                    "KEYWORD_SHOCKING"
                }
            };
            AddGenericCombatSkill(THUNDER);
        }

        /// <summary>
        /// Captain utility; the description prints BarrageCount as is and BarrageDamage times 100,
        /// so the defaults read 30 probes and 100% damage each.
        /// </summary>
        private static void AddBarrage()
        {
            QuickSkillDef Barrage = new QuickSkillDef
            {
                character = Cap,
                slot = QuickSkillDef.Slot.Utility,
                skillState = new SerializableEntityStateType(typeof(OrbitalBarrage)),
                cooldown = BarrageCooldown.Value,
                maxStock = 1,
                rechargeStock = 1,
                rByte = Properties.Resources.Barrage,
                name = "Barrage",
                desc = "Request up to <style=cIsDamage>" + BarrageCount.Value + "</style> Orbital Probes to bombard an area for <style=cIsDamage>" + BarrageDamage.Value * 100f + "% damage</style> each",
                keyWords = new string[]
                {
                }
            };
            AddGenericCombatSkill(Barrage);
        }

        /// <summary>
        /// Weapon machine at Skill priority, sprint neither stopped on activation nor cancelling
        /// the skill, and not a combat skill. THUNDER and Barrage go through here.
        /// </summary>
        public static void AddGenericCombatSkill(QuickSkillDef quickSkillDef)
        {
            AddBasicSkill(quickSkillDef, InterruptPriority.Skill, "Weapon", true, false, false, isCombat: false);
        }

        /// <summary>
        /// Body machine at Skill priority, stopping sprint on activation, marked as a combat skill.
        /// </summary>
        public static void AddGenericMovementSkill(QuickSkillDef quickSkillDef)
        {
            AddBasicSkill(quickSkillDef, InterruptPriority.Skill, "Body", true, true, false, isCombat: true);
        }

        /// <summary>
        /// Same flags as AddGenericCombatSkill except isCombat is true; Laser Scythe goes through
        /// here.
        /// </summary>
        public static void AddAgileCombatSkill(QuickSkillDef quickSkillDef)
        {
            AddBasicSkill(quickSkillDef, InterruptPriority.Skill, "Weapon", true, false, false, isCombat: true);
        }

        /// <summary>
        /// Resolves the slot component from the QuickSkillDef's character and slot, then hands
        /// every field to the private overload.
        /// </summary>
        public static void AddTrackingSkill(QuickSkillDef quickSkillDef, InterruptPriority interruptPriority, string stateMachine, bool beginCooldownOnEnd, bool cancelSprint, bool canceledFromSprint, bool isCombat)
        {
            GenericSkill slot;
            switch (quickSkillDef.slot)
            {
                // A slot value other than the four named ones falls through to the primary slot,
                // the same as Primary.
                default:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().primary;
                    break;
                case QuickSkillDef.Slot.Primary:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().primary;
                    break;
                case QuickSkillDef.Slot.Secondary:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().secondary;
                    break;
                case QuickSkillDef.Slot.Utility:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().utility;
                    break;
                case QuickSkillDef.Slot.Special:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().special;
                    break;
            }
            AddTrackingSkill(quickSkillDef.skillState, interruptPriority, stateMachine, quickSkillDef.cooldown, quickSkillDef.maxStock, quickSkillDef.rechargeStock, beginCooldownOnEnd, cancelSprint, canceledFromSprint, isCombat, quickSkillDef.keyWords, quickSkillDef.rByte, slot, quickSkillDef.name, quickSkillDef.desc);
        }

        /// <summary>
        /// Builds a HuntressTrackingSkillDef, the def type used with the HuntressTracker that
        /// Awake's hook configures, copies the settings in, then names and appends it the same way
        /// AddBasicSkill does.
        /// </summary>
        private static void AddTrackingSkill(SerializableEntityStateType skillState, InterruptPriority interruptPriority, string stateMachine, float cooldown, int maxStock, int rechargeStock, bool beginCooldownOnEnd, bool cancelSprint, bool canceledFromSprint, bool isCombat, string[] keyWords, byte[] rByte, GenericSkill slot, string name, string desc)
        {
            HuntressTrackingSkillDef skillDef = ScriptableObject.CreateInstance<HuntressTrackingSkillDef>();
            skillDef.activationState = skillState;
            skillDef.interruptPriority = interruptPriority;
            skillDef.activationStateMachineName = stateMachine;
            skillDef.baseRechargeInterval = cooldown;
            skillDef.baseMaxStock = maxStock;
            skillDef.rechargeStock = rechargeStock;
            skillDef.beginSkillCooldownOnSkillEnd = beginCooldownOnEnd;
            skillDef.cancelSprintingOnActivation = cancelSprint;
            skillDef.canceledFromSprinting = canceledFromSprint;
            skillDef.isCombatSkill = isCombat;
            skillDef.keywordTokens = keyWords;
            skillDef.icon = CreateSprite(rByte);
            SkillFamily skillFamily = slot.skillFamily;
            // The count is taken before the array grows, so it is both the index the new variant
            // lands at and the number in its tokens; see AddBasicSkill for an example.
            int variants = skillFamily.variants.Length;
            string bodyName = slot.gameObject.name.ToUpper();
            string slotName = slot.skillName.ToUpper();
            skillDef.skillName = $"{bodyName}_{slotName}_SAVAGEALT{variants}_NAME";
            skillDef.skillNameToken = $"{bodyName}_{slotName}_SAVAGEALT{variants}_NAME";
            skillDef.skillDescriptionToken = $"{bodyName}_{slotName}_SAVAGEALT{variants}_DESCRIPTION";
            LanguageAPI.Add(skillDef.skillNameToken, name);
            LanguageAPI.Add(skillDef.skillDescriptionToken, desc);
            // Growing by one keeps the existing variants at their indices, and the new entry goes
            // into the last place.
            Array.Resize<SkillFamily.Variant>(ref skillFamily.variants, variants + 1);
            skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = skillDef,
                viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
            };
        }

        /// <summary>
        /// Same slot lookup as AddTrackingSkill, then passes the step count and grace along with
        /// the other fields.
        /// </summary>
        public static void AddSteppedSkill(QuickSteppedSkillDef quickSkillDef, InterruptPriority interruptPriority, string stateMachine, bool beginCooldownOnEnd, bool cancelSprint, bool canceledFromSprint, bool isCombat)
        {
            GenericSkill slot;
            switch (quickSkillDef.slot)
            {
                default:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().primary;
                    break;
                case QuickSkillDef.Slot.Primary:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().primary;
                    break;
                case QuickSkillDef.Slot.Secondary:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().secondary;
                    break;
                case QuickSkillDef.Slot.Utility:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().utility;
                    break;
                case QuickSkillDef.Slot.Special:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().special;
                    break;
            }
            AddSteppedSkill(quickSkillDef.skillState, interruptPriority, stateMachine, quickSkillDef.cooldown, quickSkillDef.maxStock, quickSkillDef.rechargeStock, quickSkillDef.stepCount, quickSkillDef.stepGrace, beginCooldownOnEnd, cancelSprint, canceledFromSprint, isCombat, quickSkillDef.keyWords, quickSkillDef.rByte, slot, quickSkillDef.name, quickSkillDef.desc);
        }

        /// <summary>
        /// Builds a SteppedSkillDef; the step count and grace duration are its only settings beyond
        /// those AddBasicSkill copies. Naming and appending follow AddBasicSkill.
        /// </summary>
        private static void AddSteppedSkill(SerializableEntityStateType skillState, InterruptPriority interruptPriority, string stateMachine, float cooldown, int maxStock, int rechargeStock, int stepCount, float stepGrace, bool beginCooldownOnEnd, bool cancelSprint, bool canceledFromSprint, bool isCombat, string[] keyWords, byte[] rByte, GenericSkill slot, string name, string desc)
        {
            SteppedSkillDef skillDef = ScriptableObject.CreateInstance<SteppedSkillDef>();
            skillDef.activationState = skillState;
            skillDef.interruptPriority = interruptPriority;
            skillDef.activationStateMachineName = stateMachine;
            skillDef.baseRechargeInterval = cooldown;
            skillDef.baseMaxStock = maxStock;
            skillDef.rechargeStock = rechargeStock;
            skillDef.stepCount = stepCount;
            skillDef.stepGraceDuration = stepGrace;
            skillDef.beginSkillCooldownOnSkillEnd = beginCooldownOnEnd;
            skillDef.cancelSprintingOnActivation = cancelSprint;
            skillDef.canceledFromSprinting = canceledFromSprint;
            skillDef.isCombatSkill = isCombat;
            skillDef.keywordTokens = keyWords;
            skillDef.icon = CreateSprite(rByte);
            SkillFamily skillFamily = slot.skillFamily;
            int variants = skillFamily.variants.Length;
            string bodyName = slot.gameObject.name.ToUpper();
            string slotName = slot.skillName.ToUpper();
            skillDef.skillName = $"{bodyName}_{slotName}_SAVAGEALT{variants}_NAME";
            skillDef.skillNameToken = $"{bodyName}_{slotName}_SAVAGEALT{variants}_NAME";
            skillDef.skillDescriptionToken = $"{bodyName}_{slotName}_SAVAGEALT{variants}_DESCRIPTION";
            LanguageAPI.Add(skillDef.skillNameToken, name);
            LanguageAPI.Add(skillDef.skillDescriptionToken, desc);
            Array.Resize<SkillFamily.Variant>(ref skillFamily.variants, variants + 1);
            skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = skillDef,
                viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
            };
        }

        /// <summary>
        /// The QuickSkillDef's character and slot are not passed on, because the private overload
        /// always uses the Mult primary.
        /// </summary>
        public static void AddMultPrimary(QuickSkillDef quickSkillDef, InterruptPriority interruptPriority, string stateMachine, bool beginCooldownOnEnd, bool cancelSprint, bool canceledFromSprint, bool isCombat)
        {
            AddMultPrimary(quickSkillDef.skillState, interruptPriority, stateMachine, quickSkillDef.cooldown, quickSkillDef.maxStock, quickSkillDef.rechargeStock, beginCooldownOnEnd, cancelSprint, canceledFromSprint, isCombat, quickSkillDef.keyWords, quickSkillDef.rByte, quickSkillDef.name, quickSkillDef.desc);
        }

        /// <summary>
        /// Builds a ToolbotWeaponSkillDef that takes its stance, entry sound, animation states,
        /// weapon index and crosshair from the nailgun primary asset, so it fits the Mult weapon
        /// setup, then appends it to two families on the Mult body.
        /// </summary>
        private static void AddMultPrimary(SerializableEntityStateType skillState, InterruptPriority interruptPriority, string stateMachine, float cooldown, int maxStock, int rechargeStock, bool beginCooldownOnEnd, bool cancelSprint, bool canceledFromSprint, bool isCombat, string[] keyWords, byte[] rByte, string name, string desc)
        {
            ToolbotWeaponSkillDef skillDef = ScriptableObject.CreateInstance<ToolbotWeaponSkillDef>();
            // WaitForCompletion blocks until the nailgun asset has loaded, since its fields are
            // read right after.
            ToolbotWeaponSkillDef m1 = Addressables.LoadAssetAsync<ToolbotWeaponSkillDef>("RoR2/Base/Toolbot/ToolbotBodyFireNailgun.asset").WaitForCompletion();
            skillDef.stanceName = m1.stanceName;
            skillDef.entrySound = m1.entrySound;
            skillDef.entryAnimState = m1.entryAnimState;
            skillDef.enterGestureAnimState = m1.enterGestureAnimState;
            skillDef.exitAnimState = m1.exitAnimState;
            skillDef.exitGestureAnimState = m1.exitGestureAnimState;
            skillDef.animatorWeaponIndex = m1.animatorWeaponIndex;
            skillDef.crosshairPrefab = m1.crosshairPrefab;
            skillDef.crosshairSpreadCurve = m1.crosshairSpreadCurve;
            skillDef.activationState = skillState;
            skillDef.interruptPriority = interruptPriority;
            skillDef.activationStateMachineName = stateMachine;
            skillDef.baseRechargeInterval = cooldown;
            skillDef.baseMaxStock = maxStock;
            skillDef.rechargeStock = rechargeStock;
            skillDef.beginSkillCooldownOnSkillEnd = beginCooldownOnEnd;
            skillDef.cancelSprintingOnActivation = cancelSprint;
            skillDef.canceledFromSprinting = canceledFromSprint;
            skillDef.isCombatSkill = isCombat;
            skillDef.keywordTokens = keyWords;
            skillDef.icon = CreateSprite(rByte);
            // Names the def from the Mult primary component and appends it there first, exactly as
            // AddBasicSkill does.
            GenericSkill primary = Mult.GetComponent<SkillLocator>().primary;
            SkillFamily skillFamily = primary.skillFamily;
            int variants = skillFamily.variants.Length;
            string bodyName = primary.gameObject.name.ToUpper();
            string slotName = primary.skillName.ToUpper();
            skillDef.skillName = $"{bodyName}_{slotName}_SAVAGEALT{variants}_NAME";
            skillDef.skillNameToken = $"{bodyName}_{slotName}_SAVAGEALT{variants}_NAME";
            skillDef.skillDescriptionToken = $"{bodyName}_{slotName}_SAVAGEALT{variants}_DESCRIPTION";
            LanguageAPI.Add(skillDef.skillNameToken, name);
            LanguageAPI.Add(skillDef.skillDescriptionToken, desc);
            Array.Resize<SkillFamily.Variant>(ref skillFamily.variants, variants + 1);
            skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = skillDef,
                viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
            };
            // The same def also goes to the family of the second GenericSkill component on the
            // Mult body. That array is resized to variants + 1, the primary family's earlier count
            // plus one, and the def is placed in its last entry.
            skillFamily = Mult.GetComponent<SkillLocator>().GetComponents<GenericSkill>().ElementAtOrDefault(1).skillFamily;
            Array.Resize<SkillFamily.Variant>(ref skillFamily.variants, variants + 1);
            skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = skillDef,
                viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
            };
        }

        /// <summary>
        /// Resolves the slot component from the QuickSkillDef's character and slot, then hands
        /// every field to the private overload that does the work.
        /// </summary>
        public static void AddBasicSkill(QuickSkillDef quickSkillDef, InterruptPriority interruptPriority, string stateMachine, bool beginCooldownOnEnd, bool cancelSprint, bool canceledFromSprint, bool isCombat)
        {
            GenericSkill slot;
            switch (quickSkillDef.slot)
            {
                default:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().primary;
                    break;
                case QuickSkillDef.Slot.Primary:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().primary;
                    break;
                case QuickSkillDef.Slot.Secondary:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().secondary;
                    break;
                case QuickSkillDef.Slot.Utility:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().utility;
                    break;
                case QuickSkillDef.Slot.Special:
                    slot = quickSkillDef.character.GetComponent<SkillLocator>().special;
                    break;
            }
            AddBasicSkill(quickSkillDef.skillState, interruptPriority, stateMachine, quickSkillDef.cooldown, quickSkillDef.maxStock, quickSkillDef.rechargeStock, beginCooldownOnEnd, cancelSprint, canceledFromSprint, isCombat, quickSkillDef.keyWords, quickSkillDef.rByte, slot, quickSkillDef.name, quickSkillDef.desc);
        }

        /// <summary>
        /// Builds a plain SkillDef without adding it to any family and without registering text:
        /// the given name and description are stored directly as the token strings.
        /// </summary>
        public static SkillDef MakeBasicSkill(QuickSkillDef quickSkillDef, InterruptPriority interruptPriority, string stateMachine, bool beginCooldownOnEnd, bool cancelSprint, bool canceledFromSprint, bool isCombat)
        {
            return MakeBasicSkill(quickSkillDef.skillState, interruptPriority, stateMachine, quickSkillDef.cooldown, quickSkillDef.maxStock, quickSkillDef.rechargeStock, beginCooldownOnEnd, cancelSprint, canceledFromSprint, isCombat, quickSkillDef.keyWords, quickSkillDef.rByte, quickSkillDef.name, quickSkillDef.desc);
        }

        private static SkillDef MakeBasicSkill(SerializableEntityStateType skillState, InterruptPriority interruptPriority, string stateMachine, float cooldown, int maxStock, int rechargeStock, bool beginCooldownOnEnd, bool cancelSprint, bool canceledFromSprint, bool isCombat, string[] keyWords, byte[] rByte, string name, string desc)
        {
            SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skillDef.activationState = skillState;
            skillDef.interruptPriority = interruptPriority;
            skillDef.activationStateMachineName = stateMachine;
            skillDef.baseRechargeInterval = cooldown;
            skillDef.baseMaxStock = maxStock;
            skillDef.rechargeStock = rechargeStock;
            skillDef.beginSkillCooldownOnSkillEnd = beginCooldownOnEnd;
            skillDef.cancelSprintingOnActivation = cancelSprint;
            skillDef.canceledFromSprinting = canceledFromSprint;
            skillDef.isCombatSkill = isCombat;
            skillDef.keywordTokens = keyWords;
            skillDef.icon = CreateSprite(rByte);
            skillDef.skillName = name;
            skillDef.skillNameToken = name;
            skillDef.skillDescriptionToken = desc;
            return skillDef;
        }

        /// <summary>
        /// Creates a SkillDef, copies every setting, decodes the icon, then names the def from the
        /// slot and appends it to the slot's family as its newest variant.
        /// </summary>
        private static void AddBasicSkill(SerializableEntityStateType skillState, InterruptPriority interruptPriority, string stateMachine, float cooldown, int maxStock, int rechargeStock, bool beginCooldownOnEnd, bool cancelSprint, bool canceledFromSprint, bool isCombat, string[] keyWords, byte[] rByte, GenericSkill slot, string name, string desc)
        {
            SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skillDef.activationState = skillState;
            skillDef.interruptPriority = interruptPriority;
            skillDef.activationStateMachineName = stateMachine;
            skillDef.baseRechargeInterval = cooldown;
            skillDef.baseMaxStock = maxStock;
            skillDef.rechargeStock = rechargeStock;
            skillDef.beginSkillCooldownOnSkillEnd = beginCooldownOnEnd;
            skillDef.cancelSprintingOnActivation = cancelSprint;
            skillDef.canceledFromSprinting = canceledFromSprint;
            skillDef.isCombatSkill = isCombat;
            skillDef.keywordTokens = keyWords;
            skillDef.icon = CreateSprite(rByte);
            SkillFamily skillFamily = slot.skillFamily;
            // The count before the append is the new variant's index and the number in its tokens.
            // Example: a family with two variants, on an object named MercBody whose slot
            // component has skillName Foo, gets index 2 and the tokens
            // MERCBODY_FOO_SAVAGEALT2_NAME and MERCBODY_FOO_SAVAGEALT2_DESCRIPTION.
            int variants = skillFamily.variants.Length;
            string bodyName = slot.gameObject.name.ToUpper();
            string slotName = slot.skillName.ToUpper();
            skillDef.skillName = $"{bodyName}_{slotName}_SAVAGEALT{variants}_NAME";
            skillDef.skillNameToken = $"{bodyName}_{slotName}_SAVAGEALT{variants}_NAME";
            skillDef.skillDescriptionToken = $"{bodyName}_{slotName}_SAVAGEALT{variants}_DESCRIPTION";
            // LanguageAPI.Add maps each token to the text passed in, so the loadout shows the
            // QuickSkillDef's name and desc under those tokens.
            LanguageAPI.Add(skillDef.skillNameToken, name);
            LanguageAPI.Add(skillDef.skillDescriptionToken, desc);
            Array.Resize<SkillFamily.Variant>(ref skillFamily.variants, variants + 1);
            skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = skillDef,
                viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
            };
        }

        /// <summary>
        /// Throws on null bytes before any texture is created.
        /// </summary>
        public static Sprite CreateSprite(byte[] resourceBytes)
        {
            if (resourceBytes == null)
            {
                throw new ArgumentNullException("resourceBytes");
            }
            // The 128 by 128 size is replaced by the image's own size when LoadImage decodes the
            // bytes.
            Texture2D texture2D = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            texture2D.LoadImage(resourceBytes, false);
            // The rect is read from the texture after loading, so the sprite covers the whole
            // decoded image; the pivot (0, 0) is its bottom-left corner.
            return Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), new Vector2(0f, 0f));
        }

        /// <summary>
        /// Runs the explosion's own update first. Then, once the projectile is no longer alive and
        /// its damage type is exactly AOE, with no other flags, it fires a second blast that deals
        /// no damage and only pushes, including the attacker's own body.
        /// </summary>
        private static void ProjectileImpactExplosion_FixedUpdate(On.RoR2.Projectile.ProjectileImpactExplosion.orig_FixedUpdate orig, RoR2.Projectile.ProjectileImpactExplosion self)
        {
            orig(self);
            if (!self.alive && self.projectileDamage.damageType == DamageType.AOE)
            {
                BlastAttack blastAttack = new BlastAttack();
                blastAttack.position = self.transform.position;
                blastAttack.baseDamage = 0f;
                // The push is the projectile's scaled force times Ronket's self knockback setting.
                // For example, force 1000 with blast coefficient 1 and the default 4 gives 4000.
                blastAttack.baseForce = self.projectileDamage.force * self.blastDamageCoefficient * RonketKnockbackCoeff.Value;
                blastAttack.radius = self.blastRadius;
                // attacker is null when the projectile has no owner; the blast still fires, with
                // only the projectile as inflictor.
                blastAttack.attacker = (self.projectileController.owner ? self.projectileController.owner.gameObject : null);
                blastAttack.inflictor = self.gameObject;
                blastAttack.teamIndex = self.projectileController.teamFilter.teamIndex;
                blastAttack.crit = self.projectileDamage.crit;
                blastAttack.procChainMask = self.projectileController.procChainMask;
                // The proc coefficient follows the explosion's: for example a controller value of
                // 1 and a blast value of 0.5 give 0.5.
                blastAttack.procCoefficient = self.projectileController.procCoefficient * self.blastProcCoefficient;
                blastAttack.bonusForce = self.bonusBlastForce;
                blastAttack.falloffModel = self.falloffModel;
                blastAttack.damageColorIndex = self.projectileDamage.damageColorIndex;
                blastAttack.damageType = self.projectileDamage.damageType;
                // AlwaysHitSelf lets the blast reach its own owner too, which is what gives the
                // shooter self knockback from the push above.
                blastAttack.attackerFiltering = AttackerFiltering.AlwaysHitSelf;
                blastAttack.canRejectForce = self.canRejectForce;
                blastAttack.Fire();
            }
        }
    }
}

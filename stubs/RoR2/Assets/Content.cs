// Stand-in for the game's content (host data): the effect, projectile, material, skill-def and
// other assets the game's states and the plug-in load by key.
using System;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace StandIn
{
    public static partial class Assets
    {
        // Effects: nothing to show, an object with a particle system that the effect log names.
        static readonly string[] Effects =
        {
            "FeatherEffect", "Bandit2ReloadEffect", "HitsparkBandit2Pistol", "TracerBanditPistol", "BrotherFootstepDust",
            "CaptainAirstrikeMuzzleEffect", "HitsparkCommando", "HitsparkCommandoShotgun", "MuzzleflashCommando",
            "TracerCommandoDefault", "GenericFootstepDust", "MuzzleflashCroco", "DroneFlamethrowerEffect", "ImpactEngiTurret",
            "MuzzleflashEngiTurret", "TracerEngiTurret", "BootShockwave", "ExplosionGolem", "MuzzleflashGolem", "TracerGolem",
            "ChargeGlaive", "HuntressBlinkEffect", "TracerHuntressSnipe", "FlamebreathEffect",
            "OmniExplosionVFXLemurianBruiserFireballImpact", "OmniImpactVFXLoaderLightning", "MageBlinkEffect",
            "MissileExplosionVFX", "MuzzleflashMageLightningLarge", "ImpactMercAssaulter", "OmniImpactVFXSlashMerc",
            "MuzzleflashRailgun", "LightningStrikeImpact", "OmniExplosionVFXRoboBallDeath", "BadCrosshair",
            "SimpleDotCrosshair", "ToolbotGrenadeLauncherCrosshair", "HuntressArrowRainIndicator",
        };
        static readonly string[] Slashes = { "MercSwordSlash", "MercSwordFinisherSlash", "MercSwordSlashWhirlwind", "MercSwordUppercutSlash" };

        static void Define()
        {
            DefineBodies();
            foreach (string n in Effects) Add(n, () => Effect(null));
            foreach (string n in Slashes) Add(n, () =>
            {
                GameObject g = Effect(null);
                var s = g.AddComponent<ScaleParticleSystemDuration>();
                s.initialDuration = 0.5f;
                s.newDuration = 0.5f;
                return g;
            });
            Add("LaserEngiTurret", () =>
            {
                GameObject g = Effect(null);
                var end = Child(g.transform, "LaserEnd", new Vector3(0f, 0f, 10f));
                g.AddComponent<LineRenderer>();
                g.AddComponent<ChildLocator>().transformPairs = new[] { new ChildLocator.NameTransformPair { name = "LaserEnd", transform = end } };
                return g;
            });

            // Projectiles.
            Add("LemurianBigFireball", () => Projectile(60f, 5f, 9f, true));
            Add("CommandoGrenadeProjectile", () => Projectile(40f, 3f, 11f, true));
            Add("CrocoLeapAcid", () => Projectile(0f, 6f, 3f, false));
            Add("CaptainAirstrikeProjectile1", () => Projectile(0f, 1.5f, 8f, false));
            Add("TitanPreFistProjectile", () => Projectile(0f, 0.6f, 6f, false));
            Add("GenericDelayBlast", () =>
            {
                var g = new GameObject();
                g.AddComponent<DelayBlast>();
                return g;
            });

            // Materials.
            Add("matHuntressFlashBright", () => Mat("", new Color(0.4f, 0.8f, 1f)));
            Add("matHuntressFlashExpanded", () => Mat("", new Color(0.4f, 0.8f, 1f, 0.5f)));
            Add("matMercEnergized", () => Mat("", new Color(0f, 0.6f, 1f)));
            Add("matMagmaWorm", () =>
            {
                Material m = Mat("", new Color(0.3f, 0.1f, 0.05f));
                m.SetColor("_EmColor", new Color(1f, 0.4f, 0f));
                return m;
            });

            // MUL-T's stock nailgun def (the plug-in copies its stance, animation and crosshair).
            Add("ToolbotBodyFireNailgun", () =>
            {
                ToolbotWeaponSkillDef d = NewToolbotDef("Nailgun", "Toolbot.FireNailgun");
                d.name = "ToolbotBodyFireNailgun";
                return d;
            });

            Add("ccpStandard", () =>
            {
                var p = ScriptableObject.CreateInstance<CharacterCameraParams>();
                p.data.idealLocalCameraPos = new BlendableVector3(new Vector3(0f, 0f, -12f));
                p.data.pivotVerticalOffset = new BlendableFloat(1.6f);
                p.data.fov = new BlendableFloat(60f);
                return p;
            });

            // The tracking indicator: a centre sprite, three corner arms (each with a sprite) and an
            // outer sprite, the layout the plug-in's tracker hook walks.
            Add("HuntressTrackingIndicator", () =>
            {
                var g = new GameObject();
                Child(g.transform, "Center").gameObject.AddComponent<SpriteRenderer>();
                Transform arms = Child(g.transform, "Arms");
                foreach (string n in new[] { "Arm1", "Arm2", "Arm3" })
                    Child(Child(arms, n), "Sprite").gameObject.AddComponent<SpriteRenderer>();
                Child(g.transform, "Outer").gameObject.AddComponent<SpriteRenderer>();
                return g;
            });

            // The Overloading Worm, for the electric effect under its head (child path 0/0/0/0/4).
            Add("ElectricWormBody", () =>
            {
                var g = new GameObject();
                Transform head = Child(Child(Child(Child(g.transform, "ModelBase"), "mdlMagmaWorm"), "WormArmature"), "Head");
                Kids(head, "Jaw", "Neck", "EyeL", "EyeR");
                Transform fx = Child(head, "ElectricityEffect");
                fx.gameObject.AddComponent<ParticleSystem>();
                fx.gameObject.AddComponent<Light>().color = new Color(0.3f, 0.6f, 1f);
                g.AddComponent<CharacterBody>().baseNameToken = "ELECTRICWORM_BODY_NAME";
                return g;
            });
        }

        static GameObject Effect(string name)
        {
            var g = new GameObject(name ?? "Effect");
            g.AddComponent<ParticleSystem>();
            return g;
        }

        // A projectile: it flies at `speed` (0 = stays put) and explodes on impact or after `lifetime`.
        static GameObject Projectile(float speed, float lifetime, float radius, bool impact)
        {
            var g = new GameObject();
            g.AddComponent<SphereCollider>().radius = 0.5f;
            g.AddComponent<Rigidbody>().useGravity = false;
            g.AddComponent<ProjectileController>().procCoefficient = 1f;
            g.AddComponent<ProjectileDamage>();
            var s = g.AddComponent<ProjectileSimple>();
            s.desiredForwardSpeed = speed;
            s.lifetime = lifetime + 1f;
            var e = g.AddComponent<ProjectileImpactExplosion>();
            e.lifetime = lifetime;
            e.blastRadius = radius;
            e.blastDamageCoefficient = 1f;
            e.blastProcCoefficient = 1f;
            e.falloffModel = BlastAttack.FalloffModel.None;
            e.destroyOnEnemy = impact;
            e.destroyOnWorld = impact;
            e.impactEffect = Load<GameObject>("OmniExplosionVFXLemurianBruiserFireballImpact");
            return g;
        }
    }
}

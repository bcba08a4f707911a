// Stand-in for the game's content (host data): the survivor and monster body prefabs, built by one
// builder from the tables below. Family sizes follow the game's stock skill rows (new skills land
// at fixed indices after them); model children are what the game's states and the plug-in look up.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace StandIn
{
    public static partial class Assets
    {
        internal class BodyRow
        {
            public string name, mdl, prefix, display, main, children, passive;
            public float hp, dmg, armor, speed = 7f;
            public string[][] slots;   // slot name, then variants "Name|State|flags"
            public Action<GameObject, Transform> extra;
        }

        // Variant flags: B body machine, M mouth machine, W2 second weapon machine, number = cooldown,
        // sN stepped (N steps), t tracking, w MUL-T weapon, x no activation state (a passive row).
        internal static readonly BodyRow[] Survivors =
        {
            new BodyRow { name = "CommandoBody", mdl = "mdlCommando", prefix = "COMMANDO", display = "Commando", hp = 110, dmg = 12,
                children = "MuzzleLeft MuzzleRight Head Chest", slots = new[] {
                new[] { "Primary", "Double Tap|Commando.CommandoWeapon.FirePistol2|s2" },
                new[] { "Secondary", "Phase Round|Commando.CommandoWeapon.FireFMJ|3", "Phase Blast|Commando.CommandoWeapon.FireShotgunBlast|3" },
                new[] { "Utility", "Tactical Dive|Commando.DodgeState|B 4", "Tactical Slide|Commando.SlideState|B 4" },
                new[] { "Special", "Suppressive Fire|Commando.CommandoWeapon.FireBarrage|9", "Frag Grenade|Commando.CommandoWeapon.ThrowGrenade|5" } } },
            new BodyRow { name = "HuntressBody", mdl = "mdlHuntress", prefix = "HUNTRESS", display = "Huntress", hp = 90, dmg = 12,
                children = "Muzzle HandR HandL BowBase Head Chest", slots = new[] {
                new[] { "Primary", "Strafe|Huntress.HuntressWeapon.FireSeekingArrow|t", "Flurry|Huntress.HuntressWeapon.FireFlurrySeekingArrow|t" },
                new[] { "Secondary", "Laser Glaive|Huntress.HuntressWeapon.ThrowGlaive|t 7" },
                new[] { "Utility", "Blink|Huntress.BlinkState|B 7", "Phase Blink|Huntress.MiniBlinkState|B 2" },
                new[] { "Special", "Arrow Rain|Huntress.ArrowRain|B 12", "Ballista|Huntress.AimArrowSnipe|B 12" } },
                // The glaive throw's clip releases the glaive (its "fire" curve) 40-50% into the throw.
                extra = (b, m) => { b.AddComponent<HuntressTracker>(); m.GetComponent<Animator>().curves["ThrowGlaive"] = ("ThrowGlaive.fire", "ThrowGlaive.playbackRate", 0.4f, 0.5f); } },
            new BodyRow { name = "ToolbotBody", mdl = "mdlToolbot", prefix = "TOOLBOT", display = "MUL-T", hp = 200, dmg = 14, armor = 20,
                children = "MuzzleNailgun MuzzleSpear MuzzleGrenade MuzzleBuzzsaw Head Chest", slots = new[] {
                new[] { "Primary", "Auto-Nailgun|Toolbot.FireNailgun|w", "Rebar Puncher|Toolbot.FireSpear|w", "Scrap Launcher|Toolbot.FireGrenadeLauncher|w", "Power-Saw|Toolbot.FireBuzzsaw|w" },
                new[] { "PrimaryAlt", "Auto-Nailgun|Toolbot.FireNailgun|w", "Rebar Puncher|Toolbot.FireSpear|w", "Scrap Launcher|Toolbot.FireGrenadeLauncher|w", "Power-Saw|Toolbot.FireBuzzsaw|w" },
                new[] { "Secondary", "Blast Canister|Toolbot.AimStunDrone|6" },
                new[] { "Utility", "Transport Mode|Toolbot.ToolbotDash|B 8" },
                new[] { "Special", "Retool|Toolbot.ToolbotStanceSwap|W2 0.5", "Power Mode|Toolbot.ToolbotDualWield|W2 0.5" } } },
            new BodyRow { name = "Bandit2Body", mdl = "mdlBandit2", prefix = "BANDIT2", display = "Bandit", hp = 110, dmg = 12,
                children = "MuzzleShotgun MuzzlePistol SpinningPistolFX Head Chest", slots = new[] {
                new[] { "Primary", "Burst|Bandit2.Weapon.FireShotgun2|s1", "Blast|Bandit2.Weapon.Bandit2FireRifle|s1" },
                new[] { "Secondary", "Serrated Dagger|Bandit2.Weapon.SlashBlade|4", "Serrated Shiv|Bandit2.Weapon.Bandit2FireShiv|4" },
                new[] { "Utility", "Smoke Bomb|Bandit2.ThrowSmokebomb|B 6" },
                new[] { "Special", "Lights Out|Bandit2.Weapon.PrepLightsOut|4", "Desperado|Bandit2.Weapon.PrepSidearmSkullRevolver|4" } } },
            new BodyRow { name = "MercBody", mdl = "mdlMerc", prefix = "MERC", display = "Mercenary", hp = 110, dmg = 12, armor = 20,
                passive = "Cybernetic Enhancements", children = "Head Chest HandR PreDashEffect GroundLight1 GroundLight2 GroundLight3", slots = new[] {
                new[] { "Primary", "Laser Sword|Merc.Weapon.GroundLight2|s3" },
                new[] { "Secondary", "Whirlwind|Merc.WhirlwindGround|B 2.5", "Rising Thunder|Merc.Uppercut|B 2.5" },
                new[] { "Utility", "Blinding Assault|Merc.Assaulter2|B 8", "Focused Assault|Merc.FocusedAssaultDash|B 8" },
                new[] { "Special", "Eviscerate|Merc.EvisDash|B 6", "Slicing Winds|Merc.Weapon.ThrowEvisProjectile|6" } },
                extra = MercSkin },
            new BodyRow { name = "MageBody", mdl = "mdlMage", prefix = "MAGE", display = "Artificer", hp = 110, dmg = 12,
                main = "Mage.MageCharacterMain", passive = "ENV Suit", children = "MuzzleLeft MuzzleRight JetOn Head Chest", slots = new[] {
                new[] { "Primary", "Flame Bolt|Mage.Weapon.FireFireBolt|s2 1.3", "Plasma Bolt|Mage.Weapon.FireLightningBolt|s2 1.3" },
                new[] { "Secondary", "Charged Nano-Bomb|Mage.Weapon.ChargeNovabomb|5", "Cast Nano-Spear|Mage.Weapon.ChargeIcebomb|5" },
                new[] { "Utility", "Snapfreeze|Mage.Weapon.PrepWall|12" },
                new[] { "Special", "Flamethrower|Mage.Weapon.Flamethrower|5", "Ion Surge|Mage.FlyUpState|B 8" } },
                extra = (b, m) => { m.GetComponent<ChildLocator>().FindChild("JetOn").gameObject.SetActive(false);
                    foreach (string c in new[] { "Cast1Left", "Cast1Right" }) m.GetComponent<Animator>().curves[c] = ("FireGauntlet.fire", "FireGauntlet.playbackRate", 0.3f, 1f); } },
            new BodyRow { name = "TreebotBody", mdl = "mdlTreebot", prefix = "TREEBOT", display = "REX", hp = 200, dmg = 12, armor = 20,
                children = "MuzzleSyringe MuzzleFlower Head Chest", slots = new[] {
                new[] { "Primary", "DIRECTIVE: Inject|Treebot.Weapon.FireSyringe" },
                new[] { "Secondary", "Drill|Treebot.Weapon.AimMortar2|B 0.5", "Bramble Volley|Treebot.Weapon.AimMortarRain|B 0.5" },
                new[] { "Utility", "DIRECTIVE: Disperse|Treebot.Weapon.FireSonicBoom|5" },
                new[] { "Special", "Tangling Growth|Treebot.Weapon.AimFlower|12", "DIRECTIVE: Harvest|Treebot.TreebotFireFruitSeed|6" } } },
            new BodyRow { name = "CrocoBody", mdl = "mdlCroco", prefix = "CROCO", display = "Acrid", hp = 160, dmg = 15, armor = 20,
                children = "MouthMuzzle Head Chest", slots = new[] {
                new[] { "Passive", "Poison||x", "Blight||x" },
                new[] { "Primary", "Vicious Wounds|Croco.Slash|s3" },
                new[] { "Secondary", "Neurotoxin|Croco.FireSpit|M 2", "Ravenous Bite|Croco.Bite|M 2" },
                new[] { "Utility", "Caustic Leap|Croco.Leap|B 6", "Frenzied Leap|Croco.ChainableLeap|B 6" },
                new[] { "Special", "Epidemic|Croco.FireDiseaseProjectile|M 10" } },
                extra = (b, m) => { var c = b.AddComponent<CrocoDamageTypeController>(); c.passiveSkillSlot = b.GetComponents<GenericSkill>()[0];
                    var v = c.passiveSkillSlot.skillFamily.variants; c.poisonSkillDef = v[0].skillDef; c.blightSkillDef = v[1].skillDef; } },
            new BodyRow { name = "LoaderBody", mdl = "mdlLoader", prefix = "LOADER", display = "Loader", hp = 160, dmg = 12, armor = 20,
                children = "SwingLeft SwingRight MuzzleLeft MuzzleRight Head Chest", slots = new[] {
                new[] { "Primary", "Knuckleboom|Loader.SwingComboFist|s3" },
                new[] { "Secondary", "Grapple Fist|Loader.FireHook|5", "Spiked Fist|Loader.FireYankHook|5" },
                new[] { "Utility", "Charged Gauntlet|Loader.BaseChargeFist|B 5", "Thunder Gauntlet|Loader.ChargeZapFist|B 5" },
                new[] { "Special", "M551 Pylon|Loader.ThrowPylon|20", "Thunderslam|Loader.PreGroundSlam|B 8" } } },
            new BodyRow { name = "EngiBody", mdl = "mdlEngi", prefix = "ENGI", display = "Engineer", hp = 130, dmg = 14,
                passive = "Engineering", children = "MuzzleLeft MuzzleRight MuzzleCenter Head Chest", slots = new[] {
                new[] { "Primary", "Bouncing Grenades|Engi.EngiWeapon.ChargeGrenades" },
                new[] { "Secondary", "Pressure Mines|Engi.EngiWeapon.FireMines|8", "Spider Mines|Engi.EngiWeapon.FireSpiderMine|8" },
                new[] { "Utility", "Bubble Shield|Engi.EngiWeapon.FireBubbleShield|25", "Thermal Harpoons|Engi.EngiMissilePainter.Paint|8" },
                new[] { "Special", "TR12 Gauss Auto-Turret|Engi.EngiWeapon.PlaceTurret|30", "TR58 Carbonizer Turret|Engi.EngiWeapon.PlaceWalkerTurret|30" } },
                extra = EngiModel },
            new BodyRow { name = "CaptainBody", mdl = "mdlCaptain", prefix = "CAPTAIN", display = "Captain", hp = 110, dmg = 12,
                children = "MuzzleGun HandL HandR Head Chest", slots = new[] {
                new[] { "Primary", "Vulcan Shotgun|Captain.Weapon.ChargeCaptainShotgun" },
                new[] { "Secondary", "Power Tazer|Captain.Weapon.FireTazer|6" },
                new[] { "Utility", "Orbital Probe|Captain.Weapon.SetupAirstrike|11", "OGM-72 'DIABLO' Strike|Captain.Weapon.SetupAirstrikeAlt|40" },
                new[] { "Special", "Orbital Supply Beacon|Captain.Weapon.SetupSupplyDrop" } } },
            new BodyRow { name = "HereticBody", mdl = "mdlHeretic", prefix = "HERETIC", display = "Heretic", hp = 440, dmg = 18, armor = 20, speed = 10,
                children = "Head Chest", slots = new[] {
                new[] { "Primary", "Hooks of Heresy|GlobalSkills.LunarNeedle.FireLunarNeedle" },
                new[] { "Secondary", "Slicing Maelstrom|GlobalSkills.LunarDetonator.Detonate|5" },
                new[] { "Utility", "Shadowfade|GhostUtilitySkillState|B 8" },
                new[] { "Special", "Ruin|GlobalSkills.LunarDetonator.Detonate|8" } } },
            new BodyRow { name = "VoidSurvivorBody", mdl = "mdlVoidSurvivor", prefix = "VOIDSURVIVOR", display = "Void Fiend", hp = 110, dmg = 12,
                children = "MuzzleHandBeam MuzzleHand Head Chest", slots = new[] {
                new[] { "Primary", "Drown|VoidSurvivor.Weapon.FireHandBeam" },
                new[] { "Secondary", "Flood|VoidSurvivor.Weapon.ChargeMegaBlaster|4" },
                new[] { "Utility", "Trespass|VoidSurvivor.VoidBlinkBase|B 5" },
                new[] { "Special", "Suppress|VoidSurvivor.Weapon.CrushCorruption|3" } } },
            new BodyRow { name = "RailgunnerBody", mdl = "mdlRailGunner", prefix = "RAILGUNNER", display = "Railgunner", hp = 110, dmg = 12,
                children = "MuzzlePistol MuzzleSniper Head Chest", slots = new[] {
                new[] { "Primary", "XQR Smart Round System|Railgunner.Weapon.FirePistol" },
                new[] { "Secondary", "M99 Sniper|Railgunner.Scope.WindUpScopeHeavy", "HH44 Marksman|Railgunner.Scope.WindUpScopeLight" },
                new[] { "Utility", "Concussion Device|Railgunner.Weapon.FireMineConcussive|6", "Polar Field Device|Railgunner.Weapon.FireMineBlinding|12" },
                new[] { "Special", "Supercharge|Railgunner.Reload.Boosted|10", "Cryocharge|Railgunner.Reload.Boosted|10" } } },
        };

        /// <summary>
        /// Each monster gets only one Primary slot, while the game's Lemurian and Stone Titan carry
        /// more skills than that.
        /// </summary>
        internal static readonly BodyRow[] Monsters =
        {
            new BodyRow { name = "LemurianBody", mdl = "mdlLemurian", prefix = "LEMURIAN", display = "Lemurian", hp = 80, dmg = 11,
                children = "MuzzleMouth Head Chest", slots = new[] { new[] { "Primary", "Fireball|LemurianMonster.ChargeFireball|1" } } },
            new BodyRow { name = "BeetleBody", mdl = "mdlBeetle", prefix = "BEETLE", display = "Beetle", hp = 80, dmg = 12, speed = 6,
                children = "Head Chest", slots = new[] { new[] { "Primary", "Headbutt|BeetleMonster.HeadbuttState|2" } } },
            new BodyRow { name = "TitanBody", mdl = "mdlTitan", prefix = "TITAN", display = "Stone Titan", hp = 2100, dmg = 40, armor = 20, speed = 5,
                children = "MuzzleLaser Head Chest", slots = new[] { new[] { "Primary", "Fist|TitanMonster.FireFist|5" } } },
        };

        static readonly string[] AnimatorLayers = { "Base Layer", "Body", "Gesture, Additive", "Gesture, Override", "FullBody, Override",
            "Gesture Left, Additive", "Gesture Right, Additive", "Gesture Additive, Left", "Gesture Additive, Right",
            "Gesture Left Cannon, Additive", "Gesture Right Cannon, Additive", "Gesture, Mouth", "Stance, Override", "Impact", "Body, SideWeapon" };

        static void DefineBodies()
        {
            foreach (BodyRow r in Survivors) Add(r.name, () => BuildBody(r, true));
            foreach (BodyRow r in Monsters) Add(r.name, () => BuildBody(r, false));
        }

        static GameObject BuildBody(BodyRow r, bool survivor)
        {
            var body = new GameObject(r.name);
            Transform modelBase = Child(body.transform, "ModelBase");
            Child(body.transform, "AimOrigin", new Vector3(0f, 1.4f, 0f));
            Transform model = Child(modelBase, r.mdl);

            // The model: armature, meshes, named children, hurt box.
            var renderers = new List<CharacterModel.RendererInfo>();
            var lights = new List<CharacterModel.LightInfo>();
            if (r.name == "MercBody") MercBones(model, renderers, lights);
            else
            {
                // Every body except the Mercenary gets one grey skinned mesh and an empty
                // armature. For mdlCommando, Substring(3) gives CommandoArmature, CommandoMesh and
                // matCommando. The game's models are full rigs with their own materials.
                Child(model, r.mdl.Substring(3) + "Armature");
                var smr = Child(model, r.mdl.Substring(3) + "Mesh").gameObject.AddComponent<SkinnedMeshRenderer>();
                smr.sharedMaterial = Mat("mat" + r.mdl.Substring(3), Color.gray);
                renderers.Add(new CharacterModel.RendererInfo { renderer = smr, defaultMaterial = smr.sharedMaterial });
            }
            var pairs = new List<ChildLocator.NameTransformPair>();
            int k = 0;
            // A named child that the model does not already hold is made directly under it, at a
            // made-up spot that alternates left and right. For Commando, MuzzleLeft goes to x
            // -0.3, MuzzleRight to +0.3, Head to -0.3 and Chest to +0.3. The game's children sit
            // on the rig's bones.
            foreach (string c in r.children.Split(' '))
                pairs.Add(new ChildLocator.NameTransformPair { name = c, transform = Deep(model, c) ?? Child(model, c, new Vector3((k++ % 2 == 0 ? -0.3f : 0.3f), 1.3f, 0.5f)) });
            model.gameObject.AddComponent<Animator>().layerNames.AddRange(AnimatorLayers);
            var locator = model.gameObject.AddComponent<ChildLocator>();
            locator.transformPairs = pairs.ToArray();

            // Body components, in the game's order (the first state machine is "Body").
            var direction = body.AddComponent<CharacterDirection>();
            var motor = body.AddComponent<CharacterMotor>();
            var bank = body.AddComponent<InputBankTest>();
            var cb = body.AddComponent<CharacterBody>();
            var team = body.AddComponent<TeamComponent>();
            var health = body.AddComponent<HealthComponent>();
            var capsule = body.AddComponent<CapsuleCollider>();
            // Size, mass and champion status follow health here, not each prefab as in the game.
            // Only the Stone Titan (2100) reaches 1000, so it alone gets the 2.5 by 8 capsule,
            // mass 1000 and the champion flag, and it is the only monster that cannot be
            // hit-stunned.
            capsule.radius = r.hp >= 1000 ? 2.5f : 0.5f;
            capsule.height = r.hp >= 1000 ? 8f : 1.8f;
            capsule.center = new Vector3(0f, capsule.height / 2f, 0f);
            motor.mass = r.hp >= 1000 ? 1000f : 100f;
            var rb = body.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.mass = motor.mass;
            direction.targetTransform = modelBase;
            team.teamIndex = survivor ? TeamIndex.Player : TeamIndex.Monster;
            cb.baseNameToken = r.prefix + "_BODY_NAME";
            cb.baseMaxHealth = r.hp; cb.levelMaxHealth = r.hp * 0.3f;
            cb.baseRegen = survivor ? 1f : 0.6f; cb.levelRegen = 0.2f;
            cb.baseDamage = r.dmg; cb.levelDamage = r.dmg * 0.2f;
            cb.baseArmor = r.armor;
            cb.baseMoveSpeed = r.speed; cb.baseAcceleration = 80f;
            cb.baseJumpPower = 15f; cb.baseJumpCount = 1;
            cb.baseAttackSpeed = 1f; cb.baseCrit = 1f;
            cb.sprintingSpeedMultiplier = 1.45f;
            cb.aimOriginTransform = body.transform.Find("AimOrigin");
            cb.isChampion = r.hp >= 1000;
            if (survivor)
            {
                var cam = body.AddComponent<CameraTargetParams>();
                cam.cameraParams = Load<CharacterCameraParams>("ccpStandard");
            }

            var ml = body.AddComponent<ModelLocator>();
            ml.modelTransform = model;
            ml.modelBaseTransform = modelBase;

            var machines = new List<EntityStateMachine>();
            EntityStateMachine Machine(string name)
            {
                var m = machines.FirstOrDefault(x => x.customName == name);
                if (m) return m;
                m = body.AddComponent<EntityStateMachine>();
                m.customName = name;
                Type idle = name == "Body" ? StateType(r.main ?? "GenericCharacterMain", name) : typeof(Idle);
                m.initialStateType = new SerializableEntityStateType(idle);
                m.mainStateType = new SerializableEntityStateType(idle);
                machines.Add(m);
                return m;
            }
            Machine("Body"); Machine("Weapon");
            if (survivor && r.name == "MageBody") Machine("Jet");

            // Skills: one GenericSkill per row, in row order, each with its family of stock variants.
            var skills = new List<GenericSkill>();
            foreach (string[] row in r.slots)
            {
                var family = ScriptableObject.CreateInstance<SkillFamily>();
                // Every variant is offered with an empty unlockable name and a def with no icon,
                // so every alternate skill is open here. In the game, several alternates must be
                // unlocked first.
                family.name = r.name + row[0] + "Family";
                // MUL-T's second weapon slot offers the same weapon defs as the first.
                if (row[0] == "PrimaryAlt") family.variants = (SkillFamily.Variant[])skills[0].skillFamily.variants.Clone();
                else family.variants = row.Skip(1).Select((v, i) => new SkillFamily.Variant
                {
                    skillDef = VanillaSkill(r, row[0], i, v, Machine),
                    unlockableName = "",
                    viewableNode = new ViewablesCatalog.Node(row[0] + i, false, null),
                }).ToArray();
                var gs = body.AddComponent<GenericSkill>();
                gs.skillName = row[0];
                gs._skillFamily = family;
                skills.Add(gs);
            }
            var sl = body.AddComponent<SkillLocator>();
            GenericSkill Slot(string s) => skills.FirstOrDefault(x => x.skillName == s);
            sl.primary = Slot("Primary"); sl.secondary = Slot("Secondary"); sl.utility = Slot("Utility"); sl.special = Slot("Special");
            // The passive icon is left null, unlike the game's, and only the Mercenary, Artificer
            // and Engineer rows name a passive.
            sl.passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = r.passive != null,
                skillNameToken = r.prefix + "_PASSIVE_NAME",
                skillDescriptionToken = r.prefix + "_PASSIVE_DESCRIPTION",
                icon = null,
            };

            var hurt = body.AddComponent<SetStateOnHurt>();
            hurt.targetStateMachine = machines[0];
            hurt.idleStateMachine = machines.Skip(1).ToArray();
            hurt.canBeHitStunned = !survivor && r.hp < 1000;
            hurt.canBeStunned = true;
            hurt.canBeFrozen = true;

            // Hurt box and character model on the model.
            Transform hb = Child(model, "MainHurtBox", new Vector3(0f, capsule.height / 2f, 0f));
            hb.gameObject.layer = LayerIndex.entityPrecise.intVal; // hurt boxes sit on the entityPrecise layer
            var hcol = hb.gameObject.AddComponent<CapsuleCollider>();
            hcol.radius = capsule.radius; hcol.height = capsule.height;
            var hurtBox = hb.gameObject.AddComponent<HurtBox>();
            var hbg = model.gameObject.AddComponent<HurtBoxGroup>();
            hurtBox.healthComponent = health;
            hurtBox.hurtBoxGroup = hbg;
            hurtBox.isBullseye = true;
            hbg.hurtBoxes = new[] { hurtBox };
            var cm = model.gameObject.AddComponent<CharacterModel>();
            cm.body = cb;
            cm.baseRendererInfos = renderers.ToArray();
            cm.baseLightInfos = lights.ToArray();

            r.extra?.Invoke(body, model);
            Language.AddToken(r.prefix + "_BODY_NAME", r.display);
            if (r.passive != null) Language.AddToken(r.prefix + "_PASSIVE_NAME", r.passive);
            return body;
        }

        static SkillDef VanillaSkill(BodyRow r, string slot, int index, string spec, Func<string, EntityStateMachine> machine)
        {
            string[] p = spec.Split('|');
            string[] flags = p.Length > 2 ? p[2].Split(' ') : new string[0];
            bool F(string f) => flags.Contains(f);
            int steps = flags.Where(f => f.Length > 1 && f[0] == 's').Select(f => int.Parse(f.Substring(1))).FirstOrDefault();
            float cd = flags.Where(f => f.Length > 0 && (char.IsDigit(f[0]) || f[0] == '.')).Select(float.Parse).FirstOrDefault();
            SkillDef d;
            // Only MUL-T's first Primary variant, Auto-Nailgun, loads the game's def asset. The
            // other weapons get new defs from NewToolbotDef, and the PrimaryAlt slot reuses these
            // same def objects.
            if (F("w"))
                d = slot == "Primary" && index == 0 ? Load<ToolbotWeaponSkillDef>("ToolbotBodyFireNailgun") : NewToolbotDef(p[0], p[1]);
            else if (F("t")) d = ScriptableObject.CreateInstance<HuntressTrackingSkillDef>();
            else if (steps > 0) { var s = ScriptableObject.CreateInstance<SteppedSkillDef>(); s.stepCount = steps; s.stepGraceDuration = 0.1f; d = s; }
            else d = ScriptableObject.CreateInstance<SkillDef>();
            string machineName = F("B") ? "Body" : F("M") ? "Mouth" : F("W2") ? "Weapon2" : "Weapon";
            string token = r.prefix + "_" + slot.ToUpperInvariant() + (index > 0 ? "_ALT" + index : "");
            d.skillName = r.name + slot + index;
            if (!F("w") || index > 0) d.name = p[0];
            d.skillNameToken = token + "_NAME";
            d.skillDescriptionToken = token + "_DESCRIPTION";
            Language.AddToken(d.skillNameToken, p[0]);
            if (!F("x"))
            {
                machine(machineName);
                d.activationStateMachineName = machineName;
                d.activationState = new SerializableEntityStateType(StateType(p[1], machineName));
            }
            d.interruptPriority = machineName == "Body" ? InterruptPriority.PrioritySkill : InterruptPriority.Skill;
            d.baseRechargeInterval = cd;
            // Every def made here holds one stock, while some game skills hold more, such as Flame
            // Bolt's four charges.
            d.baseMaxStock = 1;
            d.rechargeStock = 1;
            d.stockToConsume = 1;
            d.requiredStock = 1;
            d.isCombatSkill = machineName != "Body";
            d.cancelSprintingOnActivation = machineName != "Body";
            d.canceledFromSprinting = false;
            d.beginSkillCooldownOnSkillEnd = false;
            d.mustKeyPress = false;
            return d;
        }

        static ToolbotWeaponSkillDef NewToolbotDef(string name, string state)
        {
            var d = ScriptableObject.CreateInstance<ToolbotWeaponSkillDef>();
            d.stanceName = name.Replace("-", "").Replace(" ", "");
            d.entrySound = "Play_MULT_swap_weapon";
            d.entryAnimState = "EnterNailgun";
            d.enterGestureAnimState = "EnterNailgunGesture";
            d.exitAnimState = "ExitNailgun";
            d.exitGestureAnimState = "ExitNailgunGesture";
            d.animatorWeaponIndex = 0;
            // Every MUL-T def built here reuses the nailgun's animator states, weapon index 0 and
            // one crosshair. In the game, each weapon has its own.
            d.crosshairPrefab = Load<GameObject>("ToolbotGrenadeLauncherCrosshair");
            d.crosshairSpreadCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            d.activationStateMachineName = "Weapon";
            d.activationState = new SerializableEntityStateType(StateType(state, "Weapon"));
            return d;
        }

        // The Merc model: the plug-in walks it by fixed child indices (armature, body mesh, sword
        // mesh, then the three sword hit box holders at 6-8, each holder/pivot/box).
        static void MercBones(Transform model, List<CharacterModel.RendererInfo> renderers, List<CharacterModel.LightInfo> lights)
        {
            Transform armature = Child(model, "MercArmature");
            Transform root = Kids(armature, "IKHandL", "IKHandR", "ROOT")[2];
            Transform bas = Child(root, "base");
            Transform skeleton = Kids(bas, "IKFootL", "IKFootR", "IKElbow", "Skeleton")[3];
            Transform pelvis = Child(skeleton, "pelvis", new Vector3(0f, 1f, 0f));
            Transform stomach = Kids(pelvis, "thigh.l", "thigh.r", "tail", "belt", "stomach")[4];
            Transform chest = Child(stomach, "chest", new Vector3(0f, 0.4f, 0f));
            Transform[] c = Kids(chest, "upper_arm.l", "upper_arm.r", "neck", "clavicle", "SwordBase");
            Transform sword = Child(c[4], "Sword"), hilt = Child(sword, "SwordHilt"), blade = Child(hilt, "SwordBlade");
            Child(blade, "SwordTip", new Vector3(0f, 1.2f, 0f));
            Child(c[1], "HandR", new Vector3(0f, -0.5f, 0.2f));
            foreach (string n in new[] { "MercMesh", "MercSwordMesh" })
            {
                var smr = Child(model, n).gameObject.AddComponent<SkinnedMeshRenderer>();
                smr.sharedMaterial = n == "MercMesh" ? Mat("matMerc", Color.white) : Mat("matMercSword", new Color(0f, 1f, 1f));
                renderers.Add(new CharacterModel.RendererInfo { renderer = smr, defaultMaterial = smr.sharedMaterial });
            }
            Transform pre = Child(model, "PreDashEffect", new Vector3(0f, 1f, 0f));
            Child(pre, "Sparks").gameObject.AddComponent<ParticleSystem>();
            Child(pre, "Point Light").gameObject.AddComponent<Light>().color = Color.cyan;
            Child(pre, "Flash").gameObject.AddComponent<ParticleSystem>();
            Child(pre, "Ring").gameObject.AddComponent<ParticleSystem>();
            pre.gameObject.SetActive(false);
            Kids(model, "GroundLight1", "GroundLight2");
            var groups = new[] { ("Sword", 3f), ("SwordLarge", 5f), ("GroundLight3", 4f) };
            foreach (var (group, size) in groups)
            {
                Transform holder = Child(model, group == "GroundLight3" ? "GroundLight3" : group + "HitBoxes");
                Transform pivot = Child(holder, "Pivot", new Vector3(0f, 1f, size / 2f));
                pivot.localScale = new Vector3(size, size, size);
                Transform box = Child(pivot, "HitBox" + group);
                var hit = box.gameObject.AddComponent<HitBox>();
                if (group == "GroundLight3") continue;
                var g = model.gameObject.AddComponent<HitBoxGroup>();
                g.groupName = group;
                g.hitBoxes = new[] { hit };
            }
            foreach (string n in new[] { "SwordLight1", "SwordLight2" })
            {
                var l = Child(c[4], n).gameObject.AddComponent<Light>();
                l.color = Color.cyan;
                lights.Add(new CharacterModel.LightInfo { light = l, defaultColor = l.color });
            }
        }

        // The Mercenary double-jumps, and its model applies its default skin (the model's own
        // materials and sword light colours) at spawn.
        static void MercSkin(GameObject body, Transform model)
        {
            body.GetComponent<CharacterBody>().baseJumpCount = 2;
            var cm = model.GetComponent<CharacterModel>();
            var skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = "skinMercDefault";
            skin.rootObject = model.gameObject;
            skin.rendererInfos = (CharacterModel.RendererInfo[])cm.baseRendererInfos.Clone();
            skin.lightReplacements = cm.baseLightInfos.Select(l => new SkinDef.LightReplacement { light = l.light, color = l.defaultColor }).ToArray();
            // Only the default skin is listed, while the game's Mercenary offers further skins.
            model.gameObject.AddComponent<ModelSkinController>().skins = new[] { skin };
        }

        // Engineer: three SprintEffectControllers on the model (the game's jetpack flames), each
        // with its own loop root that starts off.
        static void EngiModel(GameObject body, Transform model)
        {
            var cb = body.GetComponent<CharacterBody>();
            foreach (string n in new[] { "SprintLoopSound", "JetFlameL", "JetFlameR" })
            {
                Transform loop = Child(model, n, new Vector3(0f, 1.2f, -0.4f));
                var ps = loop.gameObject.AddComponent<ParticleSystem>();
                loop.gameObject.SetActive(false);
                var s = model.gameObject.AddComponent<SprintEffectController>();
                s.loopRootObject = loop.gameObject;
                s.loopSystems = new[] { ps };
                s.characterBody = cb;
            }
        }

        static Transform Deep(Transform t, string name)
        {
            foreach (Transform c in t)
            {
                if (c.name == name) return c;
                Transform f = Deep(c, name);
                if (f != null) return f;
            }
            return null;
        }
    }
}

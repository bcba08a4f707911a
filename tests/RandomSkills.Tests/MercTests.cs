using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RandomSkills.MyEntityStates;
using RoR2;
using RoR2.Projectile;
using StandIn;
using UnityEngine;
using Xunit;

namespace RandomSkills.Tests
{
    public class MercTests : StageTest
    {
        /// <summary>
        /// Hides StageTest's Log(kind, text) by taking a single argument and returns only the
        /// texts, in logged order.
        /// </summary>
        static List<string> Log(string kind) => EventLog.OfKind(kind).Select(e => e.text).ToList();
        /// <summary>
        /// The time of the first event of that kind whose text contains the fragment; First throws
        /// if there is none.
        /// </summary>
        static float Time(string kind, string text) => EventLog.OfKind(kind).First(e => e.text.Contains(text)).time;
        static EntityState State(CharacterBody b, string machine) => EntityStateMachine.FindByCustomName(b.gameObject, machine).state;
        static Transform Model(CharacterBody b) => b.modelLocator.modelTransform;
        /// <summary>
        /// Walks a transform and every descendant depth-first, because enumerating a Transform
        /// yields its direct children.
        /// </summary>
        static IEnumerable<Transform> All(Transform t) => new[] { t }.Concat(t.Cast<Transform>().SelectMany(All));
        /// <summary>
        /// Follows fixed child indexes from the model root down to the chest, so any change in the
        /// model's hierarchy makes it pick a different transform or throw.
        /// </summary>
        static Transform Chest(Transform model) => model.GetChild(0).GetChild(2).GetChild(0).GetChild(3).GetChild(0).GetChild(4).GetChild(0);
        /// <summary>
        /// Uses the implicit Color-to-Color32 conversion, so colours are compared as bytes without
        /// float error.
        /// </summary>
        static Color32 C(Color c) => c;

        [Fact]
        public void TantoBlinksSwingsAndFinishesWithTheConfiguredSteps()
        {
            // Three steps, with the finisher at step 2, so step 1 is the plain swing and step 0 is
            // the blink.
            Host.Load("[Tanto]\nAmount of total steps = 3\nWhich step is the finisher, starts at 0, ends at max-1 = 2\n");
            CharacterBody merc = Stage.Spawn("MercBody", "Tanto");
            CharacterBody lemurian = Stage.SpawnEnemies("LemurianBody", 1, 4f, 1000f)[0];
            Stage.Hold("primary", 0f, 1.36f);
            Stage.Run(0.06f);
            // Step 0 blinks at the enemy and stops on contact, before its 0.05 s are up.
            Assert.True(Time("state", "Weapon -> EntityStates.Idle") < 0.05f);
            // Stopped between 2 and 4 m along +z, in front of the Lemurian at 4 m.
            Assert.InRange(merc.transform.position.z, 2f, 4f);
            Assert.Equal(0, Model(merc).GetComponent<CharacterModel>().invisibilityCount);
            Assert.Equal(0, Model(merc).GetComponent<HurtBoxGroup>().hurtBoxesDeactivatorCounter);

            Stage.Run(1.6f);
            // 0.5 and 2 x damage 12; the finisher (step 2 of 3) shreds; then step 0 blinks again.
            Assert.Equal(new[] { "overlap Sword dmg 6 Generic hits 1", "overlap SwordLarge dmg 24 Shred hits 1" },
                Log("attack").Select(t => t.Substring(t.IndexOf("overlap"))));
            Assert.True(lemurian.HasBuff(RoR2Content.Buffs.Pulverized));
            // Two blink sounds, one from the first step 0 and one from step 0 after the finisher.
            Assert.Equal(2, Log("sound").Count(t => t.EndsWith("Play_huntress_shift_start")));
        }

        [Fact]
        public void TantoStepThatIsBothBlinkAndFinisherSwingsTheFinisher()
        {
            // With the finisher set to step 0, that step swings instead of blinking.
            Host.Load("[Tanto]\nAmount of total steps = 3\nWhich step is the finisher, starts at 0, ends at max-1 = 0\n");
            CharacterBody merc = Stage.Spawn("MercBody", "Tanto");
            Stage.SpawnEnemies("LemurianBody", 1, 4f, 1000f);
            Stage.Hold("primary", 0f, 0.05f);
            Stage.Run(1.3f);

            // A 0.05 s tap gives one swing, and it is the finisher.
            Assert.EndsWith("overlap SwordLarge dmg 24 Shred hits 1", Log("attack").Single());
            Assert.DoesNotContain(Log("sound"), t => t.EndsWith("Play_huntress_shift_start"));
            Assert.IsType<Idle>(State(merc, "Weapon"));
        }

        [Fact]
        public void DragonsToothIgnitesAgainEveryThirdOfASecondWithFlamesOnTheBlade()
        {
            Host.Load();
            CharacterBody merc = Stage.Spawn("MercBody", "Dragon's Tooth");
            CharacterBody lemurian = Stage.SpawnEnemies("LemurianBody", 1, 4f, 1000f)[0];
            Stage.Hold("primary", 0f, 0.1f);
            Stage.Run(1f);
            // Three igniting swings in one second, one for each third of a second.
            Assert.Equal(3, Log("attack").Count(t => t.EndsWith("overlap SwordLarge dmg 12 IgniteOnHit hits 1")));
            Assert.True(lemurian.HasBuff(RoR2Content.Buffs.OnFire));
            List<Transform> flames = All(Model(merc)).Where(t => t.name == "FlamebreathEffect(Clone)").ToList();
            // Two flame effects, both parented to the sword base.
            Assert.Equal(2, flames.Count);
            Assert.All(flames, f => Assert.Equal("SwordBase", f.parent.name));

            Stage.Run(2f);
            Assert.IsType<Idle>(State(merc, "Weapon"));
            // Once the skill ends, every flame instance is gone from the model.
            Assert.DoesNotContain(All(Model(merc)), t => t.name == "FlamebreathEffect(Clone)");
        }

        [Fact]
        public void ParryTurnsProjectilesStunsTheEnemyAndCutsUntilTheCutsRunOut()
        {
            Host.Load("[Parry]\nBlade Mode max cuts = 2\n");
            CharacterBody merc = Stage.Spawn("MercBody", "Parry");
            CharacterBody lemurian = Stage.SpawnEnemies("LemurianBody", 1, 6f, 1000f)[0];
            // The fireball starts 10 m ahead and flies back toward the Mercenary at the origin.
            ProjectileManager.instance.FireProjectile(StandIn.Assets.Load<GameObject>("LemurianBigFireball"), new Vector3(0f, 1f, 10f),
                Quaternion.LookRotation(Vector3.back), lemurian.gameObject, 10f, 0f, false);
            Stage.Hold("utility", 0f, 0.1f);
            // Three short primary presses come after the parry; the cut limit of 2 decides how
            // many of them cut.
            foreach (float t in new[] { 0.7f, 0.9f, 1.1f }) Stage.Hold("primary", t, t + 0.04f);
            Stage.Run(0.02f);
            // The fireball 10 m away now flies along the aim, the Mercenary's.
            ProjectileController fireball = InstanceTracker.GetInstancesList<ProjectileController>().Single();
            // The fireball's speed is kept, now along +z, the Mercenary's aim.
            Assert.Equal(new Vector3(0f, 0f, 60f), fireball.rigidbody.velocity);
            Assert.Equal(merc.gameObject, fireball.owner);
            Assert.Equal(TeamIndex.Player, fireball.teamFilter.teamIndex);
            Assert.True(merc.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.IsType<Stuck>(State(lemurian, "Body"));
            // The parry halves the game speed.
            Assert.Equal(0.5f, UnityEngine.Time.timeScale);

            Stage.Run(1.2f);
            // Blade Mode begins no earlier than the end of the 0.5 s parry window.
            Assert.True(Time("state", "Weapon -> RandomSkills.MyEntityStates.BladeModeLimited") >= 0.5f);
            // One cut of 1 x damage out to 10 m per press; it ends on the second, long before its 3 s.
            Assert.Equal(new[] { "x1 dmg 12 range 10 spread 0 Generic hits 1", "x1 dmg 12 range 10 spread 0 Generic hits 1" },
                Log("attack").Where(t => t.Contains(" bullet ")).Select(t => t.Substring(t.IndexOf(" x1") + 1)));
            // The last return to Idle lands between 0.9 and 0.95 s, right after the second cut.
            Assert.InRange(EventLog.OfKind("state").Last(e => e.text == "MercBody(Clone) Weapon -> EntityStates.Idle").time, 0.9f, 0.95f);
        }

        [Fact]
        public void ParryWindowShortensWithAttackSpeed()
        {
            Host.Load();
            SpawnAtAttackSpeed("MercBody", "Parry", 2f);
            Stage.Hold("utility", 0f, 0.05f);
            Stage.Run(0.5f);
            // Nothing to parry: the 0.5 s window at attack speed 2 ends after 0.25 s.
            Assert.Equal(0.26f, WeaponIdleAgain(), 2);
        }

        [Fact]
        public void IonSurge3StunsAroundAndRisesAlongTheFlyUpCurve()
        {
            Host.Load();
            CharacterBody merc = Stage.Spawn("MercBody", "Ion Surge 3 - Dawn of the Dinosaurs");
            List<CharacterBody> lemurians = Stage.SpawnEnemies("LemurianBody", 2, 6f, 1000f);
            Stage.Hold("special", 0f, 0.1f);
            Stage.Run(0.04f);
            // One blast of 8 x damage 12 centred on the Mercenary, stunning both Lemurians.
            Assert.Equal("MercBody(Clone) blast r 8 dmg 96 force 2000 Stun1s at (0, 0.9, 0) hits 2", Log("attack").Single());
            Assert.All(lemurians, l => Assert.IsType<StunState>(State(l, "Body")));

            float peak = 0f, rise = 0f;
            // 25 ticks of 0.02 s, keeping the highest height reached.
            for (int i = 0; i < 25; i++) { Stage.Run(0.02f); peak = Mathf.Max(peak, merc.transform.position.y); }
            // moveSpeed 7 x the curve over 0.4 s, less what gravity takes before each tick's reset.
            for (int k = 1; k <= 20; k++) rise += 7f * EntityStates.Mage.FlyUpState.speedCoefficientCurve.Evaluate(k / 20f) * 0.02f;
            // The bounds allow up to 0.4 m lost to gravity and 0.1 m over the summed rise.
            Assert.InRange(peak, rise - 0.4f, rise + 0.1f);
            Assert.IsType<GenericCharacterMain>(State(merc, "Body"));
        }

        [Fact]
        public void JudgementCutEndBlastsEveryEnemyAfterItsWindUp()
        {
            Host.Load();
            CharacterBody merc = Stage.Spawn("MercBody", "Judgement Cut End");
            // Placed 150 m away, beyond any usual reach but inside the 200 m blast.
            List<CharacterBody> lemurians = Stage.SpawnEnemies("LemurianBody", 2, 150f, 1000f);
            Stage.Hold("special", 0f, 0.1f);
            Stage.Run(3f);
            // Nothing is released during the first 3 s, while the electricity effect is attached.
            Assert.Empty(Log("attack"));
            Assert.Contains(merc.transform.Cast<Transform>(), t => t.name == "ElectricityEffect(Clone)");

            Stage.Run(0.1f);
            // 1 s of wind-up and 2 s, then 10 x damage 12 out to 200 m.
            Assert.Equal("MercBody(Clone) blast r 200 dmg 120 force 0 Shred at (0, 0.9, 0) hits 2", Log("attack").Single());
            Assert.All(lemurians, l => Assert.True(l.HasBuff(RoR2Content.Buffs.Pulverized)));
            Assert.IsType<GenericCharacterMain>(State(merc, "Body"));
            // The electricity effect is removed when the blast fires.
            Assert.DoesNotContain(merc.transform.Cast<Transform>(), t => t.name == "ElectricityEffect(Clone)");
        }

        [Fact]
        public void VltrSuitGlidesAfterHalfASecondAndLaunchesOnRelease()
        {
            Host.Load();
            CharacterBody merc = Stage.Spawn("MercBody", "VLTR Suit");
            Stage.Hold("jump", 0f, 1.2f);
            Stage.Run(1.18f);
            // The glide animation starts half a second into the jump hold.
            Assert.Equal(0.5f, Time("anim", "AssaulterLoop"), 3);
            float glide = merc.characterMotor.velocity.z;
            Assert.InRange(glide, 16f, 19f);   // about 20 at the start, less 3 a second aimed level
            Stage.Run(0.04f);
            // After release the speed is the glide speed, less the 0.06 slowdown it loses while
            // still gliding, plus the 20 launch.
            Assert.Equal(glide - 0.06f + 20f, merc.characterMotor.velocity.z, 2);
            // Only one jump is left while the suit is equipped.
            Assert.Equal(1, merc.maxJumpCount);

            // From 60 m up it lands far above the 35 m/s where fall damage starts, and takes none.
            Stage.Run(2f);
            merc.transform.position = new Vector3(0f, 60f, 0f);
            Stage.Run(3f);
            // The fourth space-separated field of the last motor event must exceed 40.
            Assert.True(float.Parse(Log("motor").Last().Split(' ')[3], System.Globalization.CultureInfo.InvariantCulture) > 40f);
            Assert.Empty(Log("damage"));
        }

        [Fact]
        public void LooksAtStartFollowThePrimaryAndTheSkinAppliedAtSpawnKeepsThem()
        {
            // Turns on the White Merc switch before anything spawns.
            Host.Load("[Zecret]\nWhite Merc = true\n");
            Color32 cyan = new Color32(0, 255, 255, 255), orange = new Color32(255, 128, 0, 255);
            Stage.Spawn("MercBody", "Tanto");
            Stage.Run(0.02f);
            Transform model = Model(Stage.Player), chest = Chest(model);
            // With Tanto as the primary, the chest pieces are rescaled at start.
            Assert.Equal(new Vector3(7f, 5f, 7f), chest.GetChild(0).localScale);
            Assert.Equal(new Vector3(7f, 7f, 7f), chest.GetChild(1).localScale);
            Assert.Equal(new Vector3(1f, 0.5f, 0.9f), chest.GetChild(4).GetChild(0).localScale);
            Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), model.GetChild(7).GetChild(0).GetChild(0).localScale);

            // The default skin, applied after the body's start, brings its cyan lights and sword
            // material; the skin hook puts the Dragon's Tooth looks back.
            Stage.Spawn("MercBody", "Dragon's Tooth");
            Stage.Run(0.02f);
            model = Model(Stage.Player);
            CharacterModel cm = model.GetComponent<CharacterModel>();
            Assert.Equal(new Vector3(2f, 2f, 2f), model.GetChild(6).GetChild(0).GetChild(0).localScale);
            Assert.All(cm.baseLightInfos, l => Assert.Equal(orange, C(l.defaultColor)));
            Assert.Equal(orange, C(model.GetComponent<ChildLocator>().FindChild("PreDashEffect").GetChild(1).GetComponent<Light>().color));
            // A width of 1 marks the material's texture as the embedded one-pixel image.
            Assert.Equal(1, cm.baseRendererInfos[0].defaultMaterial.mainTexture.width);  // the embedded image
            Assert.EndsWith("skin skinMercDefault: materials matMercWhite, matMagmaWorm(Clone); lights (255, 128, 0), (255, 128, 0)", Log("skin").Last());

            // With no skill given, the default looks come back: cyan lights and an unscaled chest
            // piece.
            Stage.Spawn("MercBody");
            Stage.Run(0.02f);
            model = Model(Stage.Player);
            Assert.All(model.GetComponent<CharacterModel>().baseLightInfos, l => Assert.Equal(cyan, C(l.defaultColor)));
            Assert.Equal(Vector3.one, Chest(model).GetChild(4).GetChild(0).localScale);
            Assert.EndsWith("lights (0, 255, 255), (0, 255, 255)", Log("skin").Last());
        }

        [Fact]
        public void GayMercStepsOneChannelEverySecondTickAndReachesBlue()
        {
            Host.Load("[Zecret]\nGay Merc = true\n");
            Material body = Model(Stage.Spawn("MercBody")).GetComponent<CharacterModel>().baseRendererInfos[0].defaultMaterial;
            Stage.Run(0.08f);
            Color32 c = body.GetColor("_EmColor");
            // Sorting the channels ignores which one moved; after 0.08 s exactly one channel has
            // reached 20.
            Assert.Equal(new[] { 0, 0, 20 }, new[] { (int)c.r, c.g, c.b }.OrderBy(x => x));
            // Caps the wait at 1500 runs of 0.02 s, so a colour that never turns blue fails the
            // next assert instead of looping forever.
            for (int i = 0; i < 1500 && C(body.GetColor("_EmColor")).b == 0; i++) Stage.Run(0.02f);
            Assert.True(C(body.GetColor("_EmColor")).b > 0);
        }
    }
}

using System.Globalization;
using System.Linq;
using EntityStates;
using RandomSkills.MyEntityStates;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;
using FlyUp = EntityStates.Mage.FlyUpState;

namespace RandomSkills.Tests
{
    // Artificer, Engineer and Railgunner's Vacuum Laser, each played from the loadout.
    public class ArtiEngiRailerTests : StageTest
    {
        /// <summary>
        /// Formats with at most two decimals and the invariant culture, so expected strings match
        /// the log on any locale: 2.5 gives "2.5", 3.0 gives "3", 1.234 gives "1.23".
        /// </summary>
        static string N(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);
        /// <summary>
        /// Finds a machine by its custom name, such as "Body" or "Weapon".
        /// </summary>
        static EntityStateMachine Machine(CharacterBody b, string name) => EntityStateMachine.FindByCustomName(b.gameObject, name);

        [Fact]
        public void ThunderStrikesTheAimedGroundWithFiveHarmlessBlastsAround()
        {
            Host.Load();
            CharacterBody mage = Stage.Spawn("MageBody", "Thunder");
            Stage.SpawnEnemies("LemurianBody", 1, 10f, 1000f);
            Stage.AimAtGround(10f);
            Stage.Hold("utility", 0f, 0.3f);
            Stage.Run(1.5f);

            Assert.Single(Log("attack", $"blast r {N(Main.THUNDERRange.Value)} dmg {N(mage.damage * Main.THUNDERDamage.Value)} force 1000 Shock5s, AOE at (0, 0, 10) hits 1"));
            // The five side blasts are matched by prefix only, so their positions are not checked,
            // just their count.
            Assert.Equal(5, Log("attack", "blast r 5 dmg 0 force 0 AOE").Length);
            // The strike spent the only utility stock.
            Assert.Equal(0, mage.skillLocator.utility.stock);
        }

        [Fact]
        public void ThunderAimedAtTheSkyRefundsTheUtilityStock()
        {
            Host.Load();
            CharacterBody mage = Stage.Spawn("MageBody", "Thunder");
            Stage.AimUp();
            Stage.Hold("utility", 0f, 0.3f);
            Stage.Run(1f);

            // The activation log still reads 0 stock left; the refund comes after it.
            Assert.Single(Log("skill", "Thunder -> RandomSkills.MyEntityStates.THUNDER (0 stock left)"));
            Assert.Empty(EventLog.OfKind("attack"));
            // The stock is back, and no attack of any kind was logged.
            Assert.Equal(1, mage.skillLocator.utility.stock);
        }

        [Fact]
        public void GolemsEyeFiresTwoLasersAtTheTargetThenTheFists()
        {
            // First Count 4 gives three fists, one fewer than the count.
            Host.Load("[Golems Eye]\nFirst Count = 4\n");
            CharacterBody mage = Stage.Spawn("MageBody", "Golem's Eye");
            CharacterBody lemurian = Stage.SpawnEnemies("LemurianBody", 1, 10f, 1000f)[0];
            Stage.AimAt(lemurian);
            Stage.Hold("primary", 0f, 1f);
            Stage.Run(2f);

            // Steps 0 and 1: a 2 m blast on the body under the crosshair.
            Assert.Equal(2, Log("attack", $"blast r 2 dmg {N(mage.damage * Main.EyeLaserDamage.Value)} force {N(EntityStates.GolemMonster.FireLaser.force * 0.02f)} Generic at (0, 0, 10) hits 1").Length);
            // Step 2: First Count - 1 fists, 5 m apart, fuses 0.15 s apart.
            LoggedEvent[] fists = Log("projectile", $"fires TitanPreFistProjectile dmg {N(mage.damage * Main.EyeFistDamage.Value)}");
            // The z coordinate is the last token of the log text, with its closing bracket
            // trimmed.
            float[] z = fists.Select(e => float.Parse(e.text.Split(' ').Last().TrimEnd(')'), CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(3, z.Length);
            // Fist i lands at 5(i+1) m, allowed up to 0.05 short: 4.95 to 5, 9.95 to 10, 14.95 to
            // 15.
            for (int i = 0; i < 3; i++) Assert.InRange(z[i], 5f * (i + 1) - 0.05f, 5f * (i + 1));
            float[] booms = Log("projectile", "TitanPreFistProjectile(Clone) explodes").Select(e => e.time).ToArray();
            Assert.Equal(3, booms.Length);
            // Three fuses 0.15 s apart put the third blast 0.3 s after the first, within 0.02.
            Assert.InRange(booms[2] - booms[0], 0.28f, 0.32f);
            Assert.Equal(0, mage.skillLocator.primary.stock);
        }

        [Fact]
        public void GolemsEyeStepShortensWithAttackSpeed()
        {
            Host.Load();
            SpawnAtAttackSpeed("MageBody", "Golem's Eye", 2f);
            Stage.Hold("primary", 0f, 0.05f);
            Stage.Run(0.5f);
            // Step 0's 0.4 s at attack speed 2.
            Assert.Equal(0.22f, WeaponIdleAgain(), 2);
        }

        [Fact]
        public void Surge2BlastsThenZapsNearbyEnemiesAndFliesLonger()
        {
            Host.Load();
            CharacterBody mage = Stage.Spawn("MageBody", "Surge 2: Electric Boogaloo");
            Stage.SpawnEnemies("LemurianBody", 1, 12f, 1000f);
            Stage.Hold("special", 0f, 0.1f);
            Stage.Run(2f);

            float dmg = mage.damage * FlyUp.blastAttackDamageCoefficient;
            Assert.Single(Log("attack", $"blast r {N(FlyUp.blastAttackRadius)} dmg {N(dmg)} force {N(FlyUp.blastAttackForce)} Shock5s at (0, 0.9, 0)"));
            Assert.NotEmpty(Log("orb", $"LightningOrb arrives at LemurianBody(Clone) dmg {N(mage.damage)}"));
            // The zap blast deals a tenth of the lift-off blast's damage.
            Assert.NotEmpty(Log("attack", $"dmg {N(dmg / 10f)} force {N(FlyUp.blastAttackForce)} Shock5s"));
            LoggedEvent[] states = Log("state", "MageBody(Clone) Body");
            // Flight runs from entering the Surge state to the body machine's last state change.
            float flight = states.Last().time - states.Single(e => e.text.EndsWith("RandomSkills.Surge")).time;
            Assert.True(flight > FlyUp.duration + 0.2f, "flight " + flight);
            Assert.True(mage.transform.position.z > 5f);
        }

        [Fact]
        public void VltrSuitLiftsForTheJumpCountInSecondsThenHoldsTheFall()
        {
            Host.Load();
            CharacterBody mage = Stage.Spawn("MageBody", "VLTR Suit");
            GameObject jet = mage.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("JetOn").gameObject;
            Stage.Hold("jump", 0f, 2.5f);
            Stage.Run(0.5f);
            Assert.IsType<JetpackReal>(Machine(mage, "Body").state);
            // While lifting, vertical speed equals jump power to three places.
            Assert.Equal(mage.jumpPower, mage.characterMotor.velocity.y, 3);
            Assert.True(jet.activeSelf);

            Stage.Run(1.5f);  // the 1 s budget (base jump count 1) is spent: the fall is held
            // A held fall sinks no faster than half the jump power (less 0.61 slack) and no slower
            // than 0.3 of it.
            Assert.InRange(mage.characterMotor.velocity.y, -mage.jumpPower * 0.5f - 0.61f, -mage.jumpPower * 0.3f);
            Stage.Run(1f);
            Assert.False(jet.activeSelf);
            Stage.Run(4f);    // landed: a new hold lifts again
            Stage.Hold("jump", 0f, 0.2f);
            Stage.Run(0.1f);
            Assert.Equal(mage.jumpPower, mage.characterMotor.velocity.y, 3);
        }

        [Fact]
        public void AutoShotgunFiresSixPelletsFromEachCannonInTurn()
        {
            Host.Load();
            CharacterBody engi = Stage.Spawn("EngiBody", "Auto Shotgun");
            Stage.SpawnEnemies("LemurianBody", 1, 10f, 1000f);
            Stage.Hold("primary", 0f, 0.6f);
            Stage.Run(1f);

            Assert.Single(Log("state", "Weapon -> RandomSkills.MyEntityStates.EngiShotgun"));
            LoggedEvent[] shots = Log("attack", $"bullet x6 dmg {N(engi.damage * 0.4f)} range 40");
            Assert.Equal(2, shots.Length);
            Assert.InRange(shots[1].time - shots[0].time, 0.25f, 0.27f);
            // The two shots come from the left cannon first, then the right.
            Assert.Equal(new[] { "MuzzleLeft", "MuzzleRight" }, Log("effect", "muzzle flash").Select(e => e.text.Split(' ').Last()));
        }

        [Fact]
        public void IonSurge4To7SitInTheFourRowsAndSurgeUp()
        {
            Host.Load();
            CharacterBody engi = Stage.Spawn("EngiBody", "Ion Surge 4");
            SkillLocator rows = engi.skillLocator;
            // Each row's newest variant is the one named, taken from the last entry of every skill
            // family.
            var names = new[] { rows.primary, rows.secondary, rows.utility, rows.special }
                .Select(r => r.skillFamily.variants.Select(v => Language.GetString(v.skillDef.skillNameToken)).Last());
            Assert.Equal(new[] { "Ion Surge 4", "Ion Surge 5", "Ion Surge 6", "Ion Surge 7" }, names);
            Stage.SpawnEnemies("LemurianBody", 1, 5f, 1000f);
            Stage.Hold("primary", 0f, 0.1f);
            Stage.Run(0.3f);

            Assert.IsType<MercSurge>(Machine(engi, "Body").state);
            // Within 0.3 s the Engineer has risen above 2 m.
            Assert.True(engi.transform.position.y > 2f);
            float dmg = engi.damage * FlyUp.blastAttackDamageCoefficient;
            // Unlike Surge 2, this blast stuns for 1 s instead of shocking.
            Assert.Single(Log("attack", $"blast r {N(FlyUp.blastAttackRadius)} dmg {N(dmg)} force {N(FlyUp.blastAttackForce)} Stun1s at (0, 0.9, 0) hits 1"));
        }

        [Fact]
        public void ArtificersJetpackHoldsTheFallAndShowsTheSprintLoops()
        {
            Host.Load();
            CharacterBody engi = Stage.Spawn("EngiBody", "Artificer's jetpack");
            SprintEffectController[] loops = engi.modelLocator.modelTransform.GetComponents<SprintEffectController>();
            Stage.Hold("jump", 0f, 2f);
            Stage.Run(0.9f);  // past the jump's apex, falling with jump held

            Assert.IsType<EngiJetpack>(Machine(engi, "Body").state);
            Assert.InRange(engi.characterMotor.velocity.y, -engi.jumpPower * 0.3f - 0.61f, -engi.jumpPower * 0.3f);
            // While the jetpack runs, the loops are shown and the controllers are off, so they
            // cannot hide them.
            Assert.All(loops, l => Assert.True(l.loopRootObject.activeSelf && !l.enabled));
            Stage.Run(2f);    // landed, jump released: the controllers take the loops back
            Assert.All(loops, l => Assert.True(!l.loopRootObject.activeSelf && l.enabled));
        }

        [Fact]
        public void VacuumLaserHitsAndPullsNonBossBodiesToTheBeamPoint()
        {
            Host.Load();
            CharacterBody railer = Stage.Spawn("RailgunnerBody", "Vaccum Laser");
            CharacterBody lemurian = Stage.SpawnEnemies("LemurianBody", 1, 12f, 1000f)[0];
            CharacterBody boss = Stage.SpawnEnemies("LemurianBody", 1, 14f, 1000f, boss: true)[0];
            Stage.Hold("primary", 0f, 0.5f);
            Stage.Run(1f);

            // Three 10 m bullets come out in the half-second hold.
            LoggedEvent[] shots = Log("attack", $"bullet x1 dmg {N(railer.damage * 0.7f)} range 10");
            Assert.Equal(3, shots.Length);
            // The first bullet need not hit; at least one later one must.
            Assert.True(shots.Skip(1).Any(e => e.text.EndsWith("hits 1")));
            // The lemurian starts at 12 m and must end between 8 and 10 m; the boss at 14 m must
            // not move.
            Assert.InRange(lemurian.transform.position.z, 8f, 10f);
            Assert.Equal(14f, boss.transform.position.z, 3);
        }
    }
}

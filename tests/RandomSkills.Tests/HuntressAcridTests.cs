using System.Linq;
using EntityStates;
using RandomSkills.MyEntityStates;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

namespace RandomSkills.Tests
{
    public class HuntressAcridTests : StageTest
    {
        /// <summary>
        /// Takes the first state event whose text contains the machine and state, so a state
        /// entered twice reports its first entry; if it never appears, First throws and the test
        /// fails.
        /// </summary>
        static float Entered(string machineAndState) =>
            EventLog.OfKind("state").First(e => e.text.Contains(machineAndState)).time;

        /// <summary>
        /// Reads the position that ends an event text, e.g. "... at (0, 0.9, 12.5) hits 1" gives
        /// (0, 0.9, 12.5).
        /// </summary>
        static Vector3 At(LoggedEvent e)
        {
            string v = e.text.Substring(e.text.IndexOf(" at (") + 5);
            // The text between " at (" and the next ')' is split on commas; the spaces after the
            // commas are accepted because float.Parse allows leading white space, and
            // InvariantCulture keeps '.' as the decimal point.
            float[] f = v.Substring(0, v.IndexOf(')')).Split(',').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(f[0], f[1], f[2]);
        }

        [Fact]
        public void LaserScytheBlastsOnceATickWhileTheGlaiveFiresAndTheRestAtTheEnd()
        {
            Host.Load();
            CharacterBody huntress = Stage.Spawn("HuntressBody", "Laser Scythe");
            // Two Lemurians stand close enough to be hit, and the one at 10 m checks that the
            // scythe's radius stops short of it.
            Stage.SpawnEnemies("LemurianBody", 2, 5f, 1000f);
            CharacterBody far = Stage.SpawnEnemies("LemurianBody", 1, 10f, 1000f)[0];
            Stage.Hold("secondary", 0f, 0.05f);
            Stage.Run(1.2f);

            float start = Entered("Weapon -> " + typeof(LaserScythe).FullName);
            // Built with the same "0.##" format as the log, so a config value with more decimals
            // still matches its rounded text.
            string blast = $"blast r {Main.ScytheRange.Value:0.##} dmg {Main.ScytheDamage.Value * huntress.damage:0.##} force 0 AOE ";
            var blasts = EventLog.OfKind("attack").Where(e => e.text.Contains(blast)).ToList();
            // The int cast truncates, e.g. a hit count of 5 at attack speed 1.5 expects 7 blasts,
            // not 7.5.
            Assert.Equal((int)(Main.ScytheHitCount.Value * huntress.attackSpeed), blasts.Count);
            // Every blast hits exactly the two near Lemurians.
            Assert.All(blasts, b => Assert.EndsWith("hits 2", b.text));
            // While "ThrowGlaive.fire" is up: one a tick; the rest at the glaive throw's end.
            var during = blasts.Where(b => b.time < start + 0.9f).ToList();
            Assert.InRange(during.Count, 1, blasts.Count - 1);
            // Distinct times mean the blasts during the throw never share a tick.
            Assert.Equal(during.Count, during.Select(b => b.time).Distinct().Count());
            // Matched to three decimals, so the leftover blasts all fire on the same tick, one
            // second after the scythe state began.
            Assert.All(blasts.Except(during), b => Assert.Equal(start + 1f, b.time, 3));
            Assert.Equal(1000f, far.healthComponent.health);
            Assert.Contains(EventLog.OfKind("state"), e => e.time > start + 0.9f && e.text == huntress.name + " Weapon -> " + typeof(Idle).FullName);
        }

        [Fact]
        public void PhaseDashesInvisiblyToTheTrackedEnemyThenBackFlipsWithABlast()
        {
            Host.Load();
            CharacterBody huntress = Stage.Spawn("HuntressBody", "Phase");
            CharacterBody enemy = Stage.SpawnEnemies("LemurianBody", 1, 15f, 1000f)[0];
            Stage.Hold("special", 0.2f, 0.25f);
            // Stops 0.06 s after the press, while the dash is still running.
            Stage.Run(0.26f);

            Transform model = huntress.modelLocator.modelTransform;
            Assert.IsType<PhaserDash>(EntityStateMachine.FindByCustomName(huntress.gameObject, "Body").state);
            Assert.Equal(1, model.GetComponent<CharacterModel>().invisibilityCount);
            Assert.Equal(1, model.GetComponent<HurtBoxGroup>().hurtBoxesDeactivatorCounter);
            // The dash spends exactly one stock of the special.
            Assert.Equal((int)Main.PhaserMaxStock.Value - 1, huntress.skillLocator.special.stock);
            Stage.Run(0.2f);

            float flip = Entered("Body -> " + typeof(BackFlip).FullName);
            // The 1 ms slack absorbs the rounding of tick times.
            Assert.True(flip - Entered("Body -> " + typeof(PhaserDash).FullName) <= Main.PhaserDuration.Value + 0.001f);
            // Both counters are back at 0, so each raise made for the dash was undone on leaving
            // it.
            Assert.Equal(0, model.GetComponent<CharacterModel>().invisibilityCount);
            Assert.Equal(0, model.GetComponent<HurtBoxGroup>().hurtBoxesDeactivatorCounter);
            var attack = Assert.Single(EventLog.OfKind("attack"));
            // The flip's blast is 2 m along the aim from where the dash ended (the exit blink effect).
            Vector3 dashEnd = At(EventLog.OfKind("effect").Last(e => e.text.StartsWith("HuntressBlinkEffect")));
            // The dash ends between 12 m and the enemy at 15 m, never past it.
            Assert.InRange(dashEnd.z, 12f, 15.01f);
            Assert.Equal(dashEnd.z + 2f, At(attack).z, 2);
            Assert.Contains($"blast r 10 dmg {Main.PhaserDamage.Value * huntress.damage:0.##} force 0 BypassOneShotProtection at ", attack.text);
            Assert.StartsWith($"{enemy.name} took {Main.PhaserDamage.Value * huntress.damage:0.##} ", Assert.Single(EventLog.OfKind("damage")).text);
            // The back flip throws the Huntress upward and backward, away from the enemy, which
            // stands along +z.
            Assert.True(huntress.characterMotor.velocity.y > 20f && huntress.characterMotor.velocity.z < 0f);
            Stage.Run(0.4f);
            var main = EventLog.OfKind("state").Last(e => e.text.StartsWith(huntress.name + " Body ->"));
            Assert.EndsWith(typeof(GenericCharacterMain).FullName, main.text);
            // Body returns to the main state half a second after the flip began.
            Assert.Equal(flip + 0.5f, main.time, 3);
        }

        [Fact]
        public void SpitSendsAnOrbToEachEnemyInTheConeWithTheBodysDamageType()
        {
            Host.Load();
            CharacterBody acrid = Stage.Spawn("CrocoBody", "Spit", "Blight");
            var ahead = Stage.SpawnEnemies("LemurianBody", 2, 8f, 1000f);
            CharacterBody behind = Stage.SpawnEnemies("LemurianBody", 1, 8f, 1000f)[0];
            // Moved to 8 m behind the origin, outside the cone that faces +z.
            behind.transform.position = new Vector3(0f, 0f, -8f);
            Stage.Hold("secondary", 0.2f, 0.25f);
            Stage.Run(0.6f);

            Assert.Contains(EventLog.OfKind("state"), e => e.text == acrid.name + " Mouth -> " + typeof(Spit).FullName);
            var orbs = EventLog.OfKind("orb").ToList();
            // One orb for each of the two enemies ahead and none for the one behind.
            Assert.Equal(2, orbs.Count);
            Assert.All(orbs, o => Assert.EndsWith($"dmg {Main.SpitDamage.Value * acrid.damage:0.##} BlightOnHit", o.text));
            Assert.All(ahead, e => Assert.True(e.healthComponent.health < 1000f));
            Assert.Equal(1000f, behind.healthComponent.health);
        }

        [Theory]
        [InlineData("Spit", true)]
        [InlineData("Neurotoxin", false)]
        public void AcridsTrackerUsesSpitRangeOnlyWithSpitAndIsTintedGreen(string secondary, bool spit)
        {
            Host.Load();
            CharacterBody acrid = Stage.Spawn("CrocoBody", secondary);
            // Placed 10 m past the Spit range, so only the longer default search still reaches it.
            Stage.SpawnEnemies("LemurianBody", 1, Main.SpitRange.Value + 10f);
            Stage.Run(0.2f);

            HuntressTracker tracker = acrid.GetComponent<HuntressTracker>();
            Assert.Equal(spit ? Main.SpitRange.Value : 60f, tracker.search.maxDistanceFilter);
            Assert.Equal(spit ? Main.SpitAngle.Value : 30f, tracker.search.maxAngleFilter);
            // With Spit there is no target; with Neurotoxin the 60 m search finds the enemy.
            Assert.Equal(spit, !tracker.GetTrackingTarget());
            // Passing true also collects sprites on inactive children, so all five are tinted
            // whether or not they are showing.
            var sprites = tracker.indicator.visualizerInstance.GetComponentsInChildren<SpriteRenderer>(true);
            Assert.Equal(5, sprites.Length);
            Assert.All(sprites, s => Assert.Equal((Color)new Color32(64, 255, 0, 73), s.color));
        }
    }
}

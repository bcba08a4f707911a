/*
 * Checks the Huntress Splinter Bolt primary through short simulated runs: each test loads the
 * host, spawns a Huntress with the skill and Lemurian enemies, holds primary for a set time, then
 * advances the stage and reads the event log. The first test expects four-bullet volleys, the
 * Flurry2 weapon state and damage dealt. The second expects no tracked target, attacks or Flurry2
 * entry.
 */
using System.Linq;
using RandomSkills.MyEntityStates;
using RoR2;
using StandIn;
using Xunit;

namespace RandomSkills.Tests
{
    public class SplinterTests : StageTest
    {
        [Fact]
        public void SplinterBoltFiresVolleysSpreadByTheTargetsMissingHealth()
        {
            Host.Load();
            CharacterBody huntress = Stage.Spawn("HuntressBody", "Splinter Bolt");
            CharacterBody enemy = Stage.SpawnEnemies("LemurianBody", 1, 20f, 1000f)[0];
            Stage.Run(0.02f);
            // Health is set only after the short run, so the first volley sees 500.
            enemy.healthComponent.health = 500f;
            Stage.Hold("primary", 0f, 1f);
            Stage.Run(1.1f);

            // Damage is 0.2 times the body's damage, formatted to at most two decimals, so a
            // damage of 12 gives "dmg 2.4"; the trailing space keeps values like "spread 10.5"
            // from matching.
            string volley = $"bullet x4 dmg {0.2f * huntress.damage:0.##} range 30 spread 10 ";
            var attacks = EventLog.OfKind("attack").ToList();
            // At least five volleys must land within the 1.1-second run.
            Assert.True(attacks.Count >= 5);
            // The first volley meets the target at half health; later ones spread wider.
            Assert.Contains(volley, attacks[0].text);
            Assert.Contains("bullet x4", attacks.Last().text);
            Assert.DoesNotContain("spread 10 ", attacks.Last().text);
            Assert.Contains(EventLog.OfKind("state"), e => e.text.Contains("Weapon -> " + typeof(Flurry2).FullName));
            Assert.True(enemy.healthComponent.health < 500f);
        }

        [Fact]
        public void AnEnemyBeyondSplinterRangeIsNotTracked()
        {
            Host.Load();
            CharacterBody huntress = Stage.Spawn("HuntressBody", "Splinter Bolt");
            Stage.SpawnEnemies("LemurianBody", 1, 45f);
            Stage.Hold("primary", 0f, 0.5f);
            Stage.Run(0.6f);

            // Without a tracked target, no volley fires and Flurry2 is never entered.
            Assert.Null(huntress.GetComponent<HuntressTracker>().GetTrackingTarget());
            Assert.Empty(EventLog.OfKind("attack"));
            Assert.DoesNotContain(EventLog.OfKind("state"), e => e.text.Contains(nameof(Flurry2)));
        }
    }
}

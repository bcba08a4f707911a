/*
 * Checks what loading the plug-in does on its own: the config file it writes, the skill variants
 * it adds to the survivors' families, the passive rows, and the hooks it logs. One test loads an
 * existing config whose value must reach a skill definition. Another spawns a Mercenary with a
 * passive and reverses it, checking the Body machine's initial and main states in both directions.
 */
using System.IO;
using System.Linq;
using EntityStates;
using RandomSkills.JallemexUtils;
using RoR2;
using RoR2.Skills;
using StandIn;
using Xunit;

namespace RandomSkills.Tests
{
    public class LoadTests : StageTest
    {
        /// <summary>
        /// Single throws if no variant, or more than one, carries that display name.
        /// </summary>
        static SkillDef Named(SkillFamily family, string name) =>
            family.variants.Select(v => v.skillDef).Single(d => Language.GetString(d.skillNameToken) == name);

        [Fact]
        public void LoadingWritesTheConfigAndAddsTheSkills()
        {
            // Host.Load returns the config path, which is read only after loading has written it.
            string cfg = File.ReadAllText(Host.Load());

            Assert.Contains("[Ronket]", cfg);
            Assert.Contains("Damage Coefficient = 10", cfg);
            SkillFamily mercPrimary = Main.Merc.GetComponent<SkillLocator>().primary.skillFamily;
            // Index 0 holds the family's first variant, so the added skills are expected at
            // indexes 1 and 2.
            Assert.Equal("Tanto", Language.GetString(mercPrimary.variants[1].skillDef.skillNameToken));
            Assert.Equal("Dragon's Tooth", Language.GetString(mercPrimary.variants[2].skillDef.skillNameToken));
            // The first row of the four survivors now offers passives.
            foreach (var body in new[] { Main.Merc, Main.Mando, Main.Arti, Main.Engi })
            {
                // GetComponent returns the body's first GenericSkill, which is the row that holds
                // the passives.
                Assert.All(body.GetComponent<GenericSkill>().skillFamily.variants, v => Assert.IsType<PassiveSkillDef>(v.skillDef));
            }
            Assert.Equal(5, EventLog.OfKind("hook").Count());
        }

        [Fact]
        public void AValueInAnExistingConfigReachesTheSkill()
        {
            // Only the cooldown is set; the other entries under the section keep their defaults.
            Host.Load("[Ronket]\nCooldown = 3\n");

            SkillFamily special = Main.Mando.GetComponent<SkillLocator>().special.skillFamily;
            Assert.Equal(3f, Named(special, "Ronket").baseRechargeInterval);
        }

        [Fact]
        public void APassiveSetsTheBodyMachineUntilUnassigned()
        {
            Host.Load();
            CharacterBody merc = Stage.Spawn("MercBody", "VLTR Suit");
            EntityStateMachine body = EntityStateMachine.FindByCustomName(merc.gameObject, "Body");

            Assert.Equal(typeof(Glide), body.initialStateType.stateType);
            Assert.Equal(typeof(Glide), body.mainStateType.stateType);
            Stage.Run(0.1f);
            Assert.IsType<Glide>(body.state);

            GenericSkill passiveRow = merc.GetComponent<GenericSkill>();
            // Calling OnUnassigned directly stands in for unequipping the passive, which must put
            // both machine states back.
            passiveRow.skillDef.OnUnassigned(passiveRow);
            Assert.Equal(typeof(GenericCharacterMain), body.initialStateType.stateType);
            Assert.Equal(typeof(GenericCharacterMain), body.mainStateType.stateType);
        }
    }
}

using System.Globalization;
using System.Linq;
using EntityStates;
using RandomSkills.MyEntityStates;
using RoR2;
using RoR2.Skills;
using StandIn;
using UnityEngine;
using Xunit;

namespace RandomSkills.Tests
{
    public class MultLoaderTests : StageTest
    {
        /// <summary>
        /// Matches by text prefix, e.g. Attacks("ToolbotBody", "bullet") keeps events that start
        /// "ToolbotBody(Clone) bullet".
        /// </summary>
        static LoggedEvent[] Attacks(string by, string kind) =>
            EventLog.OfKind("attack").Where(e => e.text.StartsWith(by + "(Clone) " + kind)).ToArray();

        /// <summary>
        /// Sums the amount after "took" in every event where the body was hurt by itself, e.g.
        /// "ToolbotBody(Clone) took 3.5 ... from ToolbotBody(Clone), ..." adds 3.5.
        /// </summary>
        static float SelfDamage(string body) => EventLog.OfKind("damage")
            .Where(e => e.text.StartsWith(body + "(Clone) took") && e.text.Contains("from " + body + "(Clone),"))
            .Sum(e => Num(e, "took"));

        static EntityState BodyState(CharacterBody b) => EntityStateMachine.FindByCustomName(b.gameObject, "Body").state;

        [Fact]
        public void WeldingtorchFillsBothWeaponRowsAndFiresIgnitingShotsGrowingWithOverheat()
        {
            Host.Load();
            // The first two rows are MUL-T's two primary rows, and each must end with
            // Weldingtorch.
            foreach (GenericSkill row in Main.Mult.GetComponents<GenericSkill>().Take(2))
            {
                SkillDef d = row.skillFamily.variants.Last().skillDef;
                Assert.Equal("Weldingtorch", Language.GetString(d.skillNameToken));
                Assert.StartsWith("Burn enemies in front", Language.GetString(d.skillDescriptionToken));
                Assert.Equal(typeof(Flamethrower), d.activationState.stateType);
            }
            CharacterBody mult = Stage.Spawn("ToolbotBody", "Weldingtorch", "Weldingtorch");
            // Both rows hold the same skill definition.
            Assert.Same(mult.skillLocator.primary.skillDef, mult.GetComponents<GenericSkill>()[1].skillDef);
            CharacterBody enemy = Stage.SpawnEnemies("LemurianBody", 1, 10f, 10000f)[0];
            Stage.Hold("primary", 0f, 1f);
            Stage.Run(1.2f);

            LoggedEvent[] shots = Attacks("ToolbotBody", "bullet");
            // A one-second hold gives six to eight shots.
            Assert.InRange(shots.Length, 6, 8);
            Assert.True(shots[0].time >= 0.1f);
            foreach (LoggedEvent shot in shots)
            {
                // Each Overheat stack gained before the shot adds 10%.
                int stacks = EventLog.OfKind("buff").Count(e => e.text.StartsWith("ToolbotBody(Clone) +bdOverheat") && e.time < shot.time);
                Assert.Equal(0.6f * mult.damage * (1f + 0.1f * stacks), Num(shot, "dmg"), 0.01f);
                Assert.Contains("range 20 ", shot.text);
                Assert.Contains("IgniteOnHit hits 1", shot.text);
            }
            // Shots are 1/9 s apart, with one tick of slack.
            for (int i = 1; i < shots.Length; i++) Assert.InRange(shots[i].time - shots[i - 1].time, 1f / 9f, 1f / 9f + 0.021f);
            Assert.True(enemy.HasBuff(RoR2Content.Buffs.OnFire));
            // Below the stack limit, the user takes no damage from the torch.
            Assert.Equal(0f, SelfDamage("ToolbotBody"));
            Assert.IsType<Idle>(EntityStateMachine.FindByCustomName(mult.gameObject, "Weapon").state);
        }

        [Fact]
        public void WeldingtorchAtTenOverheatStacksBurnsItsUserAndCapsTheBonus()
        {
            Host.Load();
            CharacterBody mult = Stage.Spawn("ToolbotBody", "Weldingtorch");
            // Twelve stacks, more than the ten the bonus counts.
            for (int i = 0; i < 12; i++) mult.AddTimedBuff(RoR2Content.Buffs.Overheat, 3f);
            Stage.Hold("primary", 0f, 0.25f);
            Stage.Run(0.3f);

            LoggedEvent shot = Assert.Single(Attacks("ToolbotBody", "bullet"));
            // The bonus stops at twice the base damage; 12 stacks would otherwise give 2.2 times.
            Assert.Equal(0.6f * mult.damage * 2f, Num(shot, "dmg"), 0.01f);
            // The shot adds one stack, making 13.
            Assert.Equal(13, mult.GetBuffCount(RoR2Content.Buffs.Overheat));
            Assert.True(mult.HasBuff(RoR2Content.Buffs.OnFire));
            Stage.Run(2f);
            // The burn totals 5% of max health, less the user's armour.
            Assert.Equal(0.05f * mult.maxHealth * 100f / (100f + mult.armor), SelfDamage("ToolbotBody"), 0.05f);
        }

        [Fact]
        public void HeatventBlastGrowsWithChargeStunsIgnitesAndCleansesItsUser()
        {
            Host.Load();
            CharacterBody mult = Stage.Spawn("ToolbotBody", "Heatvent");
            CharacterBody enemy = Stage.SpawnEnemies("LemurianBody", 1, 5f, 1000f)[0];
            for (int i = 0; i < 3; i++) mult.AddTimedBuff(RoR2Content.Buffs.Overheat, 10f);
            Stage.Hold("secondary", 0f, 2f);
            Stage.Run(2.1f);

            LoggedEvent blast = Assert.Single(Attacks("ToolbotBody", "blast"));
            // Charge stops at 1 (within one tick).
            Assert.InRange(Num(blast, "r"), 20f, 20.41f);
            // Damage grows with the radius, e.g. r 20.2 gives 2.02 x damage.
            Assert.Equal(Num(blast, "r") / 20f * 2f * mult.damage, Num(blast, "dmg"), 0.02f);
            Assert.Contains("Stun1s, IgniteOnHit", blast.text);
            Assert.EndsWith("hits 1", blast.text);
            Assert.IsType<StunState>(BodyState(enemy));
            Assert.True(enemy.HasBuff(RoR2Content.Buffs.OnFire));
            // The blast removes all Overheat stacks from the user.
            Assert.False(mult.HasBuff(RoR2Content.Buffs.Overheat));

            // A tap still charges 0.3 s, and the radius never drops below 10.
            Stage.Run(6f);
            Stage.Hold("secondary", 0f, 0.05f);
            Stage.Run(0.4f);
            LoggedEvent tap = Attacks("ToolbotBody", "blast").Last();
            Assert.Equal(10f, Num(tap, "r"));
            // About 0.3 of full damage, matching 0.3 s of charge.
            Assert.InRange(Num(tap, "dmg") / (2f * mult.damage), 0.3f, 0.33f);
        }

        [Fact]
        public void ThrowHoldsTheFirstNonBossEnemyThenThrowsItPulsingShocks()
        {
            Host.Load();
            CharacterBody loader = Stage.Spawn("LoaderBody", "Throw");
            // The boss is nearer the aim line, so the search finds it first.
            CharacterBody boss = Stage.SpawnEnemies("LemurianBody", 1, 8f, 10000f, boss: true)[0];
            CharacterBody enemy = Stage.SpawnEnemies("LemurianBody", 1, 4f)[0];
            Stage.Hold("secondary", 0f, 0.1f);
            Stage.Run(0.3f);

            Transform hand = loader.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("SwingRight");
            Assert.Same(hand, enemy.transform.parent);
            // The held enemy sits its own radius above the hand.
            Assert.Equal(0f, Vector3.Distance(hand.position + Vector3.up * enemy.radius, enemy.transform.position), 3);
            Assert.True(enemy.healthComponent.godMode);
            Assert.True((enemy.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0);
            Assert.False(enemy.rigidbody.detectCollisions);
            Assert.IsType<StunState>(BodyState(enemy));
            Assert.Null(boss.transform.parent);
            Assert.IsNotType<StunState>(BodyState(boss));

            Stage.Run(0.22f);
            // Released after 0.5 s along the aim, at ThrowSpeed scaled by the thrower's mass.
            Assert.IsType<LoaderThrow>(EntityStateMachine.FindByCustomName(loader.gameObject, "Weapon").state);
            Assert.Null(enemy.transform.parent);
            Assert.True(enemy.rigidbody.detectCollisions);
            // e.g. a mass of 100 gives half of ThrowSpeed; the range below allows 5% less.
            float speed = Main.ThrowSpeed.Value * (1f - 50f / loader.rigidbody.mass);
            Assert.InRange(enemy.characterMotor.velocity.z, speed * 0.95f, speed);
            Stage.Run(3.1f);

            LoggedEvent[] pulses = Attacks("LoaderBody", "blast");
            // 36 to 44 pulses over the 3.1 s flight.
            Assert.InRange(pulses.Length, 36, 44);
            Assert.All(pulses, p => Assert.Equal(Main.ThrowDamage.Value * loader.damage, Num(p, "dmg"), 0.01f));
            Assert.All(pulses, p => Assert.Contains("Shock5s", p.text));
            // The pulses hurt the boss too, even though it was not grabbed.
            Assert.True(boss.healthComponent.health < boss.healthComponent.fullHealth);
            // Restored after 3 s.
            Assert.False(enemy.healthComponent.godMode);
            Assert.True((enemy.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) == 0);
        }

        [Fact]
        public void ThrowFollowsAttackSpeedAndTheThrownBodysMass()
        {
            Host.Load();
            // Attack speed 2 halves the time of the grab.
            SpawnAtAttackSpeed("LoaderBody", "Throw", 2f);
            CharacterBody titan = Stage.SpawnEnemies("TitanBody", 1, 6f)[0];
            Stage.Hold("secondary", 0f, 0.1f);
            Stage.Run(0.28f);

            // The grab takes 0.5 s / 2; the 1000 kg Titan flies at 1 - 50/1000 of ThrowSpeed.
            float speed = Main.ThrowSpeed.Value * (1f - 50f / titan.characterMotor.mass);
            Assert.InRange(titan.characterMotor.velocity.z, speed * 0.95f, speed);
            // The throw state starts at 0.26 s, matched to two decimals.
            Assert.Equal(0.26f, Log("state", "LoaderBody(Clone) Weapon -> RandomSkills.MyEntityStates.LoaderThrow").Single().time, 2);
        }

        [Fact]
        public void ThrowTakesABossWhenTheSettingAllowsIt()
        {
            Host.Load("[Throw]\nCan throw bosses = true\n");
            CharacterBody loader = Stage.Spawn("LoaderBody", "Throw");
            // The boss stands farther away than the plain enemy.
            CharacterBody boss = Stage.SpawnEnemies("LemurianBody", 1, 8f, boss: true)[0];
            CharacterBody enemy = Stage.SpawnEnemies("LemurianBody", 1, 4f)[0];
            Stage.Hold("secondary", 0f, 0.1f);
            Stage.Run(0.3f);

            Assert.True(boss.isBoss);
            // With the setting on, the boss is grabbed and the nearer plain enemy is left alone.
            Assert.Null(enemy.transform.parent);
            Assert.Same(loader.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("SwingRight"), boss.transform.parent);
        }
    }
}

using System.Globalization;
using System.Linq;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

namespace RandomSkills.Tests
{
    public class CommandoBanditCaptainTests : StageTest
    {
        /// <summary>
        /// Splits bullets by damage, within 0.01.
        /// </summary>
        static bool Near(float a, float b) => System.Math.Abs(a - b) < 0.01f;

        [Fact]
        public void ChargeShotFiresAlternatingPistolShotsThenTheChargedPairOnRelease()
        {
            Host.Load();
            CharacterBody mando = Stage.Spawn("CommandoBody", "Charge Shot");
            Stage.SpawnEnemies("LemurianBody", 1, 10f, 1000f);
            Stage.Hold("primary", 0f, 0.8f);
            Stage.Run(1f);

            LoggedEvent[] bullets = Log("attack", "bullet");
            LoggedEvent[] small = bullets.Where(b => Near(Num(b, "dmg"), Main.ChargeShotSmallDamage.Value * mando.damage)).ToArray();
            LoggedEvent[] big = bullets.Where(b => Near(Num(b, "dmg"), Main.ChargeShotBigDamage.Value * mando.damage)).ToArray();
            // Every bullet is small or big; a third damage value fails here.
            Assert.Equal(bullets.Length, small.Length + big.Length);
            // Small shots while held, 1 / firerate / attack speed apart (within a tick).
            float interval = 1f / Main.ChargeShotSmallFirerate.Value / mando.attackSpeed;
            Assert.True(small.Length >= 5);
            for (int i = 1; i < small.Length; i++)
                Assert.InRange(small[i].time - small[i - 1].time, interval - 0.001f, interval + 0.021f);
            string[] muzzles = Log("effect", "MuzzleflashCommando").Select(e => e.text.Split(' ').Last()).ToArray();
            Assert.Equal(small.Length, muzzles.Length);
            // Muzzles alternate, left first.
            for (int i = 0; i < muzzles.Length; i++) Assert.Equal(i % 2 == 0 ? "MuzzleLeft" : "MuzzleRight", muzzles[i]);
            // Armed after the charge time, then two spreadless shots on release, and back to main.
            Assert.InRange(Log("sound", "Play_bandit2_R_alt_kill").Single().time, Main.ChargeShotBigChargeTime.Value / mando.attackSpeed, Main.ChargeShotBigChargeTime.Value / mando.attackSpeed + 0.03f);
            Assert.Equal(2, big.Length);
            // Both big shots fire on the release at 0.8 s, with zero spread.
            Assert.All(big, b => { Assert.Equal(0.8f, b.time, 2); Assert.Equal(0f, Num(b, "spread")); });
            // Back to idle 0.02 s after the release.
            Assert.Equal(0.82f, Log("state", "Weapon -> EntityStates.Idle").Last().time, 2);
        }

        [Fact]
        public void ChargeShotTappedEndsAfterItsShotAndTheNextPressChargesAfresh()
        {
            Host.Load();
            CharacterBody mando = Stage.Spawn("CommandoBody", "Charge Shot");
            Stage.Hold("primary", 0f, 0.04f);
            Stage.Hold("primary", 0.5f, 1.2f);
            Stage.Run(1.3f);

            // The tap's one small shot, then back to main once its interval is up.
            float interval = 1f / Main.ChargeShotSmallFirerate.Value / mando.attackSpeed;
            Assert.InRange(WeaponIdleAgain(), interval, interval + 0.03f);
            // Only the tap fired before the second press at 0.5 s.
            Assert.Single(Log("attack", "bullet"), b => b.time < 0.5f);
            // The hold from 0.5 s is armed after its own full charge time.
            Assert.InRange(Log("sound", "Play_bandit2_R_alt_kill").Single().time - 0.5f, Main.ChargeShotBigChargeTime.Value / mando.attackSpeed, Main.ChargeShotBigChargeTime.Value / mando.attackSpeed + 0.03f);
        }

        [Fact]
        public void RonketHitsTheEnemyAndPushesItsOwnerBySelfKnockbackCoefficient()
        {
            Host.Load("[Ronket]\nSelf knockback coefficient = 8\nCancel sprint on activation = true\n");
            CharacterBody mando = Stage.Spawn("CommandoBody", "Ronket");
            CharacterBody enemy = Stage.SpawnEnemies("LemurianBody", 1, 5f, 1000f)[0];
            Assert.True(mando.skillLocator.special.skillDef.cancelSprintingOnActivation);
            // The monster prefab's radius is read before firing so the check below can show Ronket
            // left the shared prefab unchanged.
            GameObject monsterFireball = EntityStates.LemurianBruiserMonster.FireMegaFireball.projectilePrefab;
            float monsterRadius = monsterFireball.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>().blastRadius;
            Stage.AimAtGround(3f);
            Stage.Hold("special", 0f, 0.05f);
            while (Log("attack", "dmg 0 ").Length == 0 && Time.fixedTime < 1f) Stage.Run(0.02f);

            float damage = Main.RonketDamage.Value * mando.damage;
            Assert.Equal(damage, Num(Log("projectile", "fires RonketProjectile").Single(), "dmg"), 2);
            // Default float formatting here, not N, so the text must match the raw float string.
            Assert.Single(Log("damage", $"LemurianBody(Clone) took {damage} (AOE)"));
            // The hook's push: no damage, the fireball's force x blast coefficient x 8.
            float force = EntityStates.LemurianBruiserMonster.FireMegaFireball.force * 8f
                * EntityStates.LemurianBruiserMonster.FireMegaFireball.projectilePrefab.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>().blastDamageCoefficient;
            Assert.Equal(force, Num(Log("attack", "dmg 0 ").Single(), "force"));
            Assert.Single(Log("damage", "CommandoBody(Clone) took 0 (AOE) from CommandoBody(Clone)"));
            // An impulse over mass: speed is force / mass, within 1.
            Assert.InRange(mando.characterMotor.velocity.magnitude, force / mando.characterMotor.mass - 1f, force / mando.characterMotor.mass + 1f);
            // The push sends Commando back, away from the ground aimed 3 m ahead.
            Assert.True(mando.characterMotor.velocity.z < -20f);
            Assert.Equal(1000f - damage, enemy.healthComponent.health, 0);
            // Ronket's edits stay on its own copy: the monsters' fireball keeps its radius and type.
            Assert.Equal(monsterRadius, monsterFireball.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>().blastRadius);
            Assert.Equal(DamageType.Generic, monsterFireball.GetComponent<RoR2.Projectile.ProjectileDamage>().damageType);
            Stage.Run(0.5f);
            Assert.True(mando.transform.position.z < -3f);
        }

        [Fact]
        public void BloodForBloodAddsOneBerserkControllerThatFollowsHealthLost()
        {
            Host.Load();
            CharacterBody mando = Stage.Spawn("CommandoBody", "Blood for blood");
            Stage.Run(0.1f);

            // The skill's state runs first and then hands over to the main state.
            Assert.Equal(new[] { "RandomSkills.Blood_for_blood", "EntityStates.GenericCharacterMain" },
                Log("state", "CommandoBody(Clone) Body").Select(e => e.text.Split(' ').Last()));
            Assert.Single(mando.GetComponents<MonoBehaviour>(), c => c.GetType().Name == "BerserkController");
            // Base stats before any health is lost.
            Assert.Equal((0.8f, 6f, 0f), (mando.baseAttackSpeed, mando.baseMoveSpeed, mando.baseArmor));
            // 0.6 of combined health lost.
            mando.healthComponent.TakeDamage(new DamageInfo { damage = 0.6f * mando.healthComponent.fullCombinedHealth });
            Stage.Run(0.02f);
            // From 0.8, 6 and 0, losing 0.6 of health raises them to 1.3, 6 + 1.5 = 7.5 and 50.
            Assert.Equal(1.3f, mando.baseAttackSpeed, 2);
            Assert.Equal(7.5f, mando.baseMoveSpeed, 1);
            Assert.Equal(50f, mando.baseArmor, 0);
        }

        [Fact]
        public void HighNoonFansTheChargedShotsOverTheShoulderAndGivesTheCameraBack()
        {
            Host.Load();
            CharacterBody bandit = Stage.Spawn("Bandit2Body", "12 O'Clock");
            Stage.SpawnEnemies("LemurianBody", 1, 10f, 1000f);
            CameraTargetParams cam = bandit.GetComponent<CameraTargetParams>();
            Vector3 normal = cam.currentCameraParamsData.idealLocalCameraPos.value;
            Stage.Hold("special", 0f, 0.05f);
            Stage.Hold("secondary", 1.2f, 1.25f);
            Stage.Run(1f);
            // Aimed over the shoulder: the camera sits 1 right, 1.5 down and 5 forward of normal.
            Assert.Equal(normal + new Vector3(1f, -1.5f, 5f), cam.currentCameraParamsData.idealLocalCameraPos.value);
            Assert.True(bandit.HasBuff(RoR2Content.Buffs.Slow50));
            Stage.Run(1.5f);

            // Secondary at 1.2 s: 60 ticks of 0.5 charge give 3 shots of 3x damage, the first at
            // once, the rest fanned 0.15 s (8 ticks) apart at the charge the next tick reached.
            LoggedEvent[] shots = Log("attack", "bullet");
            Assert.Equal(new[] { 3f, 3.05f, 3.05f }.Select(c => System.Math.Round(c * bandit.damage, 2)), shots.Select(s => System.Math.Round(Num(s, "dmg"), 2)));
            // 0.15 s rounds up to 8 ticks of 0.02, so shots land 0.16 s apart: 1.2, 1.36, 1.52.
            Assert.Equal(new[] { 1.2f, 1.36f, 1.52f }, shots.Select(s => (float)System.Math.Round(s.time, 2)));
            Assert.All(shots, s => Assert.EndsWith("BypassOneShotProtection hits 1", s.text));
            // The last state change of all is the weapon going idle.
            Assert.Equal("Bandit2Body(Clone) Weapon -> EntityStates.Idle", EventLog.OfKind("state").Last().text);
            Assert.Equal(normal, cam.currentCameraParamsData.idealLocalCameraPos.value);
            // Every aim request has been released, not only the camera offset undone.
            Assert.Empty(cam.aimRequestStack);
            Assert.False(bandit.HasBuff(RoR2Content.Buffs.Slow50));
        }

        [Fact]
        public void BarrageDropsItsCountOfAirstrikesAroundTheAimedGroundThenExits()
        {
            // Amount 5 sets the strike count checked below.
            Host.Load("[Barrage]\nAmount = 5\n");
            CharacterBody cap = Stage.Spawn("CaptainBody", "Barrage");
            Stage.SpawnEnemies("LemurianBody", 1, 20f, 1000f);
            Stage.AimAtGround(15f);
            Stage.Hold("utility", 0f, 0.05f);
            Stage.Hold("primary", 0.05f, 2.5f);
            Stage.Run(2.5f);

            LoggedEvent[] strikes = Log("projectile", "fires CaptainAirstrikeProjectile1");
            Assert.Equal(5, strikes.Length);
            float range = Main.BarrageRandomRange.Value;
            foreach (LoggedEvent s in strikes)
            {
                Assert.Equal(Main.BarrageDamage.Value * cap.damage, Num(s, "dmg"), 2);
                // Parses the "at (x, y, z)" tail of the log into its three coordinates.
                string[] at = s.text.Substring(s.text.IndexOf("at (") + 4).TrimEnd(')').Split(", ");
                Assert.InRange(float.Parse(at[0], CultureInfo.InvariantCulture), -range, range);
                // Strikes land on the ground, at height exactly 0.
                Assert.Equal(0f, float.Parse(at[1], CultureInfo.InvariantCulture));
                Assert.InRange(float.Parse(at[2], CultureInfo.InvariantCulture), 15f - range, 15f + range);
            }
            // Each strike follows the previous one by more than the rate.
            for (int i = 1; i < strikes.Length; i++) Assert.True(strikes[i].time - strikes[i - 1].time > Main.BarrageRate.Value);
            Assert.NotEmpty(Log("damage", $"LemurianBody(Clone) took {Main.BarrageDamage.Value * cap.damage} (Generic) from CaptainBody(Clone)"));
            // The push hook leaves these Generic blasts alone.
            Assert.Empty(Log("attack", "dmg 0 "));
            // The first idle after the last strike marks the end of the exit.
            LoggedEvent exit = Log("state", "Weapon -> EntityStates.Idle").First(e => e.time > strikes.Last().time);
            float exitDuration = EntityStates.Captain.Weapon.SetupAirstrike.baseExitDuration / cap.attackSpeed;
            Assert.Equal(exitDuration, exit.time - strikes.Last().time, 0.03f);
        }
    }
}

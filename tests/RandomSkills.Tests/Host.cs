using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RandomSkills;
using RoR2;
using StandIn;
using Xunit;

// Every test drives the one static stand-in world, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RandomSkills.Tests
{
    /// <summary>Fails a test whose run threw inside a game message (the engine logs it and goes on).</summary>
    public abstract class StageTest : IDisposable
    {
        public void Dispose() => Assert.Empty(World.Errors);

        protected static LoggedEvent[] Log(string kind, string text) => EventLog.OfKind(kind).Where(e => e.text.Contains(text)).ToArray();

        protected static CharacterBody SpawnAtAttackSpeed(string body, string skill, float attackSpeed)
        {
            CharacterBody b = Stage.Spawn(body, skill);
            b.baseAttackSpeed = attackSpeed;
            b.RecalculateStats();
            return b;
        }

        // When the Weapon machine first went back to Idle after the spawn.
        protected static float WeaponIdleAgain() => Log("state", "Weapon -> EntityStates.Idle").First(e => e.time > 0f).time;

        // The number after `key` in a log text, e.g. Num("bullet x1 dmg 4.8 ...", "dmg") = 4.8.
        protected static float Num(LoggedEvent e, string key) =>
            float.Parse(Regex.Match(e.text, Regex.Escape(key) + @" (-?[\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
    }

    /// <summary>Loads the plug-in through the loader stand-in, with its own config folder.</summary>
    static class Host
    {
        public static string Load(string existingConfig = null)
        {
            string folder = Path.Combine(Path.GetTempPath(), "randomskills-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            if (existingConfig != null)
            {
                File.WriteAllText(Path.Combine(folder, Main.PluginGUID + ".cfg"), existingConfig);
            }
            PluginLoader.Load(typeof(Main), folder);
            return Path.Combine(folder, Main.PluginGUID + ".cfg");
        }
    }
}

// Stand-in for the game's run (the host's part, not the game's code): a flat stage where one
// survivor, picked with a loadout by display names, plays against monsters standing ahead of it,
// driven by held buttons over time windows and an aim, stepped through StandIn.World. Used by the
// example and the tests alike.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Stage
    {
        class Window { public string button; public float from, to; }

        static readonly List<Window> windows = new List<Window>();
        static Func<CharacterBody, Vector3> aim = b => Vector3.forward;

        /// <summary>The survivor spawned last.</summary>
        public static CharacterBody Player { get; private set; }
        /// <summary>Every monster spawned, in spawn order (dead ones stay listed).</summary>
        public static readonly List<CharacterBody> Enemies = new List<CharacterBody>();

        internal static void ResetStatics()
        {
            windows.Clear();
            Enemies.Clear();
            Player = null;
            aim = b => Vector3.forward;
        }

        /// <summary>Spawns a survivor ("MercBody") at the origin facing +z. Each loadout entry is a
        /// skill's display name (as the language shows it); it picks that variant in the first skill row
        /// offering it that no earlier name took (so MUL-T's "Weldingtorch" twice fills both weapon
        /// rows). Rows not named keep their first variant.</summary>
        public static CharacterBody Spawn(string bodyName, params string[] loadout)
        {
            GameObject prefab = Assets.Load<GameObject>("prefabs/characterbodies/" + bodyName)
                ?? throw new ArgumentException("no body prefab " + bodyName);
            GameObject go = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            GenericSkill[] rows = go.GetComponents<GenericSkill>();
            var chosen = new HashSet<GenericSkill>();
            string Name(RoR2.Skills.SkillFamily.Variant v) => Language.GetString(v.skillDef.skillNameToken);
            foreach (string want in loadout)
            {
                GenericSkill row = rows.FirstOrDefault(r => !chosen.Contains(r) && r.skillFamily
                    && r.skillFamily.variants.Any(v => v.skillDef && string.Equals(Name(v), want, StringComparison.OrdinalIgnoreCase)));
                if (!row)
                    throw new ArgumentException($"{bodyName}: no free skill row offers '{want}'; offered: " + string.Join(", ",
                        rows.Where(r => r.skillFamily).SelectMany(r => r.skillFamily.variants).Where(v => v.skillDef).Select(Name).Distinct()));
                chosen.Add(row);
                row.SetBaseSkill(row.skillFamily.variants.First(v => v.skillDef && string.Equals(Name(v), want, StringComparison.OrdinalIgnoreCase)).skillDef);
            }
            Player = go.GetComponent<CharacterBody>();
            Player.isPlayerControlled = true;
            return Player;
        }

        /// <summary>Spawns `count` monsters ("LemurianBody") `distance` m ahead of the origin (+z),
        /// side by side 3 m apart, optionally with this much maximum health, and as the teleporter
        /// boss (their masters are bosses).</summary>
        public static List<CharacterBody> SpawnEnemies(string bodyName, int count, float distance, float health = 0f, bool boss = false)
        {
            GameObject prefab = Assets.Load<GameObject>("prefabs/characterbodies/" + bodyName)
                ?? throw new ArgumentException("no body prefab " + bodyName);
            var list = new List<CharacterBody>();
            for (int i = 0; i < count; i++)
            {
                var pos = new Vector3((i - (count - 1) / 2f) * 3f, 0f, distance);
                GameObject go = Object.Instantiate(prefab, pos, Quaternion.LookRotation(Vector3.back));
                var body = go.GetComponent<CharacterBody>();
                if (health > 0f) { body.baseMaxHealth = health; body.levelMaxHealth = 0f; }
                body.master.isBoss = boss;
                list.Add(body);
            }
            Enemies.AddRange(list);
            return list;
        }

        /// <summary>Holds a button ("primary", "secondary", "utility", "special", "jump", "sprint")
        /// from `from` to `to` seconds counted from now.</summary>
        public static void Hold(string button, float from, float to)
        {
            string b = button.ToLowerInvariant();
            if (!new[] { "primary", "secondary", "utility", "special", "jump", "sprint" }.Contains(b))
                throw new ArgumentException("unknown button " + button);
            windows.Add(new Window { button = b, from = Time.fixedTime + from, to = Time.fixedTime + to });
        }

        /// <summary>Aims level, straight ahead (+z).</summary>
        public static void AimAhead() => aim = b => Vector3.forward;
        /// <summary>Aims straight up, at the sky (a ray that meets nothing).</summary>
        public static void AimUp() => aim = b => Vector3.up;
        /// <summary>Aims straight down.</summary>
        public static void AimDown() => aim = b => Vector3.down;
        /// <summary>Aims at the ground `distance` m ahead of the body.</summary>
        public static void AimAtGround(float distance) =>
            aim = b => (new Vector3(b.transform.position.x, 0f, b.transform.position.z + distance) - AimOrigin(b)).normalized;
        /// <summary>Aims at a body's centre.</summary>
        public static void AimAt(CharacterBody target) =>
            aim = b => target ? (target.corePosition - AimOrigin(b)).normalized : Vector3.forward;

        static Vector3 AimOrigin(CharacterBody b) => b.inputBank ? b.inputBank.aimOrigin : b.transform.position;

        /// <summary>Runs the world for `seconds`, pushing the held buttons and the aim each tick.</summary>
        public static void Run(float seconds)
        {
            int n = Mathf.RoundToInt(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < n; i++)
            {
                if (Player && Player.inputBank)
                {
                    InputBankTest bank = Player.inputBank;
                    float t = Time.fixedTime + 1e-4f;
                    bool Down(string b) => windows.Any(w => w.button == b && t >= w.from && t < w.to);
                    bank.aimDirection = aim(Player);
                    bank.skill1.PushState(Down("primary"));
                    bank.skill2.PushState(Down("secondary"));
                    bank.skill3.PushState(Down("utility"));
                    bank.skill4.PushState(Down("special"));
                    bank.jump.PushState(Down("jump"));
                    bank.sprint.PushState(Down("sprint"));
                }
                World.Tick();
            }
        }

        static string F(float v) => v.ToString("0.00", CultureInfo.InvariantCulture);
        static string V(Vector3 v) => $"({F(v.x)}, {F(v.y)}, {F(v.z)})";

        /// <summary>The event log, one line per event.</summary>
        public static string DumpLog()
        {
            var sb = new StringBuilder();
            foreach (LoggedEvent e in EventLog.Entries) sb.AppendLine(e.ToString());
            return sb.ToString();
        }

        /// <summary>One line per body: position, velocity, health and buffs.</summary>
        public static string DumpBodies()
        {
            var sb = new StringBuilder();
            var bodies = new List<CharacterBody>();
            if (Player) bodies.Add(Player);
            bodies.AddRange(Enemies);
            foreach (CharacterBody b in bodies)
            {
                if (!b) { sb.AppendLine("(destroyed body)"); continue; }
                Vector3 vel = b.characterMotor ? b.characterMotor.velocity : Vector3.zero;
                HealthComponent h = b.healthComponent;
                var buffs = new List<string>();
                for (int i = 0; i < BuffCatalog.buffCount; i++)
                {
                    int c = b.GetBuffCount((BuffIndex)i);
                    if (c > 0) buffs.Add(BuffCatalog.GetBuffDef((BuffIndex)i).name + (c > 1 ? " x" + c : ""));
                }
                sb.AppendLine($"{b.name} pos {V(b.transform.position)} vel {V(vel)} health {F(h ? h.health : 0f)}/{F(h ? h.fullHealth : 0f)}"
                    + (h && !h.alive ? " dead" : "") + " buffs [" + string.Join(", ", buffs) + "]");
            }
            return sb.ToString();
        }

        public static string Dump() => DumpLog() + "--\n" + DumpBodies();
    }
}

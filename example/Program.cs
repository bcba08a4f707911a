// The start: does the host's part. It loads the plug-in the way the mod loader does, builds a flat
// stage with the chosen survivor and some enemies ahead, holds the buttons it is told, runs the
// world and prints the event log and the bodies.
using System;
using System.Globalization;
using System.Linq;
using StandIn;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0 || args[0].StartsWith("-"))
        {
            Console.Error.WriteLine("usage: example BODY [--loadout \"Name,Name\"] [--enemies N@D[:HP][:boss]] [--hold button:from-to]... [--aim ahead|up|down|ground:D] [--seconds T] [--config DIR]");
            return 2;
        }
        string body = args[0], config = "./BepInEx/config", loadout = "", enemies = null, aim = "ahead";
        float seconds = 3f;
        var holds = new System.Collections.Generic.List<string>();
        // Options are read as name/value pairs, and the i + 1 bound skips a last option that has
        // no value; for example "Huntress --seconds 5 --hold skill1:0-2" sets seconds to 5 and
        // adds one hold.
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            string value = args[i + 1];
            switch (args[i])
            {
                case "--loadout": loadout = value; break;
                case "--enemies": enemies = value; break;
                case "--hold": holds.Add(value); break;
                case "--aim": aim = value; break;
                case "--seconds": seconds = F(value); break;
                case "--config": config = value; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }

        PluginLoader.Load(typeof(RandomSkills.Main), config);
        // Names are trimmed and empty ones dropped, so the default empty --loadout gives an empty
        // array.
        Stage.Spawn(body, loadout.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray());
        if (enemies != null)
        {
            // For example "3@20:150:boss" gives count 3, distance 20, health "150" (the first part
            // after the distance that is not "boss") and the boss flag, while "3@20" passes health
            // 0.
            string[] countAndRest = enemies.Split('@');
            string[] distanceAndHealth = countAndRest[1].Split(':');
            string health = distanceAndHealth.Skip(1).FirstOrDefault(p => p != "boss");
            Stage.SpawnEnemies("LemurianBody", int.Parse(countAndRest[0]), F(distanceAndHealth[0]),
                health != null ? F(health) : 0f, distanceAndHealth.Contains("boss"));
        }
        foreach (string hold in holds)
        {
            // For example "skill1:0.5-2" holds skill1 from 0.5 to 2.
            string[] buttonAndTimes = hold.Split(':');
            string[] times = buttonAndTimes[1].Split('-');
            Stage.Hold(buttonAndTimes[0], F(times[0]), F(times[1]));
        }
        // Any other value, including unknown text, aims ahead; "ground:12" passes 12.
        if (aim == "down") Stage.AimDown();
        else if (aim == "up") Stage.AimUp();
        else if (aim.StartsWith("ground:")) Stage.AimAtGround(F(aim.Substring(7)));
        else Stage.AimAhead();

        Stage.Run(seconds);
        Console.Write(Stage.Dump());
        return 0;
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same under any machine locale.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}

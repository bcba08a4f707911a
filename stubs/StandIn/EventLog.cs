// Stand-in, not the game: the one event log of the host stand-in. Sounds, effects, animations,
// camera requests, attacks, damage and state changes have nothing to show here, so the stand-in
// records them in this log, which the example prints and the tests read.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace StandIn
{
    public class LoggedEvent
    {
        public float time;
        public string kind;
        public string text;

        public override string ToString() => $"{time,7:0.00}s {kind,-10} {text}";
    }

    public static class EventLog
    {
        public static readonly List<LoggedEvent> Entries = new List<LoggedEvent>();

        public static void Add(string kind, string text)
        {
            Entries.Add(new LoggedEvent { time = UnityEngine.Time.fixedTime, kind = kind, text = text });
        }

        public static IEnumerable<LoggedEvent> OfKind(string kind) => Entries.Where(e => e.kind == kind);

        public static void Clear() => Entries.Clear();

        public static void WriteTo(TextWriter writer)
        {
            foreach (LoggedEvent e in Entries)
            {
                writer.WriteLine(e);
            }
        }

        internal static void ResetStatics() => Clear();
    }
}

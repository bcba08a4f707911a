// Stand-in, not the game: starts a clean session of the host stand-in (scene emptied, time reset, and
// every registry, hook list and log of the stand-in cleared), so each run or test starts alike.
using System;
using System.Reflection;

namespace StandIn
{
    public static class Session
    {
        // World.Reset first (its destroys may still touch registries), then every
        // `internal static void ResetStatics()` of this assembly.
        public static void Reset()
        {
            World.Reset();
            foreach (Type t in typeof(Session).Assembly.GetTypes())
            {
                if (t.ContainsGenericParameters) continue;
                t.GetMethod("ResetStatics", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null)?.Invoke(null, null);
            }
        }
    }
}

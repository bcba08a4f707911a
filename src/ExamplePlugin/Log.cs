/*
 * Static wrapper that forwards plugin logging to one stored BepInEx ManualLogSource. Init must run
 * before any Log method is called, because each method passes its data straight to that source.
 */
using BepInEx.Logging;

namespace ExamplePlugin
{
    internal static class Log
    {
        internal static ManualLogSource _logSource;

        /// <summary>
        /// Calling Init again replaces the stored source, so all later calls log through the new
        /// one.
        /// </summary>
        internal static void Init(ManualLogSource logSource)
        {
            Log._logSource = logSource;
        }

        internal static void LogDebug(object data) => _logSource.LogDebug(data);
        internal static void LogError(object data) => _logSource.LogError(data);
        internal static void LogFatal(object data) => _logSource.LogFatal(data);
        internal static void LogInfo(object data) => _logSource.LogInfo(data);
        internal static void LogMessage(object data) => _logSource.LogMessage(data);
        internal static void LogWarning(object data) => _logSource.LogWarning(data);
    }
}

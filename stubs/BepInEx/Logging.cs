// Stand-in for BepInEx (the mod loader): a log source writing to the console the way the loader does.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        void Log(string level, object data) => Console.WriteLine($"[{level,-7}] {data}");
        public void LogDebug(object data) => Log("Debug", data);
        public void LogError(object data) => Log("Error", data);
        public void LogFatal(object data) => Log("Fatal", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogWarning(object data) => Log("Warning", data);
    }
}

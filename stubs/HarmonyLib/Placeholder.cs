// Stand-in for HarmonyLib (shipped with the mod loader): src names the namespace in a `using` only.
namespace HarmonyLib { internal static class Placeholder { } }

// Stand-in for MonoMod (the loader's detour library): src names these namespaces in `using`s only.
namespace MonoMod.Cil { internal static class Placeholder { } }
namespace MonoMod.RuntimeDetour { internal static class Placeholder { } }

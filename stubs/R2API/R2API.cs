// Stand-in for R2API (the modding API loaded by the loader): language tokens go into the game's
// Language lookup; the submodule attribute; namespaces src names only in `using`s.
using System;

namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.AddToken(key, value);
    }
}

namespace R2API.Utils
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(params string[] submodules) => SubmoduleNames = submodules;

        public string[] SubmoduleNames { get; }
    }
}

namespace R2API.Networking { internal static class Placeholder { } }
namespace R2API.Networking.Interfaces { internal static class Placeholder { } }
namespace R2API.ContentManagement { internal static class Placeholder { } }

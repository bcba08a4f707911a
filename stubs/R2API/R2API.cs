// Stand-in for R2API (the modding API loaded by the loader): language tokens go into the game's
// Language lookup; prefab copies made as prefabs; projectiles added to the game's content once
// each; the submodule attribute; namespaces src names only in `using`s.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.AddToken(key, value);
    }

    public static class PrefabAPI
    {
        /// <summary>A copy of the prefab under a new name that is itself a prefab (no messages).</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet)
        {
            bool creating = StandIn.World.CreatingAssets;
            StandIn.World.CreatingAssets = true;
            try
            {
                GameObject clone = UnityEngine.Object.Instantiate(g);
                clone.name = nameToSet;
                return clone;
            }
            finally { StandIn.World.CreatingAssets = creating; }
        }
    }

    public static class ContentAddition
    {
        static readonly HashSet<GameObject> projectiles = new HashSet<GameObject>();

        /// <summary>False for an object that is no projectile or was added before.</summary>
        public static bool AddProjectile(GameObject projectile) =>
            projectile.GetComponent<RoR2.Projectile.ProjectileController>() && projectiles.Add(projectile);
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

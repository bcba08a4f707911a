// Stand-in for the game (RoR2's monster EntityStates): the monster states whose values, sounds and
// prefabs the plug-in's skills reuse, and the namespaces it only names by `using`.
using UnityEngine;

namespace EntityStates.GolemMonster
{
    public class FireLaser : BaseState
    {
        public static string attackSoundString = "Play_golem_laser_fire";
        public static float force = 2000f;
        public static GameObject effectPrefab => VanillaAssets.Load("RoR2/Base/Golem/MuzzleflashGolem.prefab");
        public static GameObject hitEffectPrefab => VanillaAssets.Load("RoR2/Base/Golem/ExplosionGolem.prefab");
        public static GameObject tracerEffectPrefab => VanillaAssets.Load("RoR2/Base/Golem/TracerGolem.prefab");
    }
}

namespace EntityStates.LemurianBruiserMonster
{
    public class FireMegaFireball : BaseState
    {
        public static float force = 400f;
        public static GameObject projectilePrefab => VanillaAssets.Load("RoR2/Base/LemurianBruiser/LemurianBigFireball.prefab");
    }
}

namespace EntityStates.BrotherMonster { internal class Placeholder { } }
namespace EntityStates.Scrap { internal class Placeholder { } }
namespace EntityStates.Treebot.TreebotFruit { internal class Placeholder { } }
namespace EntityStates.Jellyfish.JellyNova { internal class Placeholder { } }

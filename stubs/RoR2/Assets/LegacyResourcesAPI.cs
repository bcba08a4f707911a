// Stand-in for the game (RoR2.LegacyResourcesAPI): loads a game asset by its old resources path,
// case-insensitively, from the stand-in's asset registry.
namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object => StandIn.Assets.Load<T>(path);
    }
}

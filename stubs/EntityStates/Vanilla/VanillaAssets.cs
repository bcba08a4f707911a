// Stand-in for the game: the vanilla states' prefabs are host assets, looked up by their
// Addressables key in the stand-in's asset registry on every read (so they follow a reset).
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace EntityStates
{
    internal static class VanillaAssets
    {
        internal static GameObject Load(string key) => Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();
    }
}

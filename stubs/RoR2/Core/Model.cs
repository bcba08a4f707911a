// Stand-in for the game (RoR2): a body's model and what hangs off it. The character model pushes its
// renderer infos' default materials and its light infos' colours onto the renderers and lights each
// frame; skins replace those defaults (SkinDef.Apply runs through the On.RoR2.SkinDef hook), and the
// model's skin controller applies its skin when the body spawns; the child locator finds named model
// children. Also language tokens and the loadout's viewables nodes.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;

public class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair { public string name; public Transform transform; }

    public NameTransformPair[] transformPairs = new NameTransformPair[0];

    public int FindChildIndex(string childName) => Array.FindIndex(transformPairs, p => p.name == childName);
    public Transform FindChild(string childName) => FindChild(FindChildIndex(childName));
    public Transform FindChild(int childIndex) => childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;
}

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo { public Renderer renderer; public Material defaultMaterial; }

        [Serializable]
        public struct LightInfo { public Light light; public Color defaultColor; }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public LightInfo[] baseLightInfos = new LightInfo[0];
        public int invisibilityCount;

        void LateUpdate()
        {
            foreach (RendererInfo info in baseRendererInfos)
            {
                if (!info.renderer) continue;
                info.renderer.sharedMaterial = info.defaultMaterial;
                info.renderer.enabled = invisibilityCount <= 0;
            }
            foreach (LightInfo info in baseLightInfos)
                if (info.light) info.light.color = info.defaultColor;
        }
    }

    /// <summary>A skin: renderer materials and light colours for the model it was made from
    /// (rootObject); Apply finds the same renderers and lights in another instance of that model.</summary>
    public class SkinDef : ScriptableObject
    {
        [Serializable]
        public struct LightReplacement { public Light light; public Color color; }

        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public LightReplacement[] lightReplacements = new LightReplacement[0];

        /// <summary>Applies the skin through the hooks, then logs what the model shows: its renderers'
        /// materials and its lights' colours.</summary>
        public void Apply(GameObject modelObject)
        {
            On.RoR2.SkinDef.Invoke_Apply(this, modelObject, (self, model) => self.OrigApply(model));
            CharacterModel shown = modelObject.GetComponent<CharacterModel>();
            if (!shown) return;
            StandIn.EventLog.Add("skin", $"{modelObject.name} skin {name}: materials " +
                string.Join(", ", shown.baseRendererInfos.Select(i => i.defaultMaterial ? i.defaultMaterial.name : "none")) + "; lights " +
                string.Join(", ", shown.baseLightInfos.Select(i => { Color32 c = i.defaultColor; return $"({c.r}, {c.g}, {c.b})"; })));
        }

        void OrigApply(GameObject modelObject)
        {
            CharacterModel model = modelObject.GetComponent<CharacterModel>();
            if (!model) return;
            var renderers = new List<CharacterModel.RendererInfo>();
            foreach (CharacterModel.RendererInfo info in rendererInfos)
            {
                CharacterModel.RendererInfo copy = info;
                copy.renderer = Find(modelObject, info.renderer ? info.renderer.transform : null)?.GetComponent<Renderer>();
                if (copy.renderer) renderers.Add(copy);
            }
            model.baseRendererInfos = renderers.ToArray();
            foreach (LightReplacement replacement in lightReplacements)
            {
                Light light = Find(modelObject, replacement.light ? replacement.light.transform : null)?.GetComponent<Light>();
                for (int i = 0; i < model.baseLightInfos.Length; i++)
                    if (light && model.baseLightInfos[i].light == light) model.baseLightInfos[i].defaultColor = replacement.color;
            }
        }

        // The same transform (by child indices below rootObject) in another instance of the model.
        Transform Find(GameObject modelObject, Transform original)
        {
            if (!original || !rootObject) return null;
            var path = new List<int>();
            for (Transform t = original; t != rootObject.transform; t = t.parent)
            {
                if (!t) return null;
                path.Insert(0, t.GetSiblingIndex());
            }
            Transform result = modelObject.transform;
            foreach (int i in path)
            {
                if (i >= result.childCount) return null;
                result = result.GetChild(i);
            }
            return result;
        }
    }

    /// <summary>On a model: applies its first skin when the body spawns (after the body's Start).</summary>
    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];

        void Start()
        {
            if (skins.Length > 0) skins[0].Apply(gameObject);
        }
    }

    public class AimAnimator : MonoBehaviour
    {
        public InputBankTest inputBank;
        public CharacterDirection directionComponent;
    }

    public class FootstepHandler : MonoBehaviour
    {
        public string baseFootstepString;
        public GameObject footstepDustPrefab;
    }

    public class SfxLocator : MonoBehaviour
    {
        public string barkSound;
    }

    /// <summary>Shows its loop (e.g. a jetpack flame) while the body sprints.</summary>
    public class SprintEffectController : MonoBehaviour
    {
        public GameObject loopRootObject;
        public ParticleSystem[] loopSystems = new ParticleSystem[0];
        public CharacterBody characterBody;

        void FixedUpdate()
        {
            bool sprinting = characterBody && characterBody.isSprinting;
            if (!loopRootObject || loopRootObject.activeSelf == sprinting) return;
            loopRootObject.SetActive(sprinting);
            foreach (ParticleSystem system in loopSystems)
                if (system) { if (sprinting) system.Play(); else system.Stop(); }
        }
    }

    /// <summary>The game's language: token to text (a missing token reads as itself).</summary>
    public class Language
    {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token) => token != null && strings.TryGetValue(token, out string s) ? s : token;
        internal static void AddToken(string token, string text) => strings[token] = text;
        internal static void ResetStatics() => strings.Clear();
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public readonly bool isFolder;
            public readonly Node parent;

            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
                this.isFolder = isFolder;
                this.parent = parent;
            }
        }
    }
}

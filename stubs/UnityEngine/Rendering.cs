// Stand-in for UnityEngine (the engine): rendering, animation and effect types. Nothing is drawn;
// they hold the values that are set, so code can read them back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, DXT5 = 12 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader with the given name, unlike the engine, which returns null for
        /// a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; shader = source.shader; props = new Dictionary<string, object>(source.props); }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => props.TryGetValue("_MainTex", out object v) ? (Texture)v : null; set => props["_MainTex"] = value; }
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => props.TryGetValue(name, out object v) ? (Color)v : default;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; format = textureFormat; }
        public TextureFormat format { get; internal set; }
    }

    public static class ImageConversion
    {
        static readonly byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 };

        /// <summary>Reads the PNG's size from its IHDR header; the texture takes that size (RGBA32).</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            // Only PNG data is accepted, no pixels are decoded and markNonReadable is ignored; the
            // engine also loads JPG data and fills the texture's pixels.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(png)) return false;
            int Int(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            tex.width = Int(16);
            tex.height = Int(20);
            tex.format = TextureFormat.RGBA32;
            return true;
        }
    }

    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new Vector2(width, height);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name };
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool instanced;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => mats.FirstOrDefault(); set => mats = new[] { value }; }
        // Like the engine, reading .material gives this renderer its own copies first.
        public Material material { get { Instance(); return mats.FirstOrDefault(); } set { sharedMaterial = value; instanced = true; } }
        void Instance()
        {
            if (instanced) return;
            instanced = true;
            mats = mats.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
        }
    }

    public class SkinnedMeshRenderer : Renderer { }
    public class LineRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
    }

    public class ParticleSystem : Component
    {
        public Color startColor { get; set; } = Color.white;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }
        public int length => keys.Length;

        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            float s = t1 == t0 ? 0f : (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0, 0f, s), new Keyframe(t1, v1, s, 0f));
        }

        /// <summary>Hermite interpolation between the keys (the engine's curve), clamped at both ends.</summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (t > b.time) continue;
                float dt = b.time - a.time, u = dt > 0f ? (t - a.time) / dt : 1f, u2 = u * u, u3 = u2 * u;
                return (2 * u3 - 3 * u2 + 1) * a.value + (u3 - 2 * u2 + u) * dt * a.outTangent + (-2 * u3 + 3 * u2) * b.value + (u3 - u2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        /// <summary>Layer names of the animator controller, set by the host's model; index = layer index.</summary>
        internal List<string> layerNames = new List<string>();
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        /// <summary>State playing on each layer (set by Play/PlayInFixedTime/CrossFadeInFixedTime).</summary>
        internal Dictionary<int, string> playing = new Dictionary<int, string>();

        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        T Get<T>(int id) => parameters.TryGetValue(id, out object v) && v is T t ? t : default;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        // A float that a playing clip's curve drives reads from the clip's time (played at the speed
        // its rate parameter holds); any other float reads what was set.
        public float GetFloat(string name)
        {
            foreach (var p in playing)
                if (curves.TryGetValue(p.Value, out var c) && c.param == name)
                {
                    float t = (Time.fixedTime - playedAt[p.Key]) * speed * (c.rate != null ? GetFloat(c.rate) : 1f) + 1e-4f;
                    return t >= c.from && t < c.to ? 1f : 0f;
                }
            return Get<float>(StringToHash(name));
        }
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => parameters[id] = value;
        // Damped: move toward the target as the engine does over deltaTime.
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float cur = Get<float>(id), vel = 0f;
            parameters[id] = dampTime <= 0f ? value : Mathf.SmoothDamp(cur, value, ref vel, dampTime, Mathf.Infinity, deltaTime);
        }

        public int GetLayerIndex(string layerName) => layerNames.IndexOf(layerName);
        public void SetLayerWeight(int layerIndex, float weight) => weights[layerIndex] = weight;

        /// <summary>Float curves of the controller's clips (host data): state -> the parameter its 1 s clip
        /// drives, the rate parameter it plays at, and the normalised times between which the curve is 1.</summary>
        internal Dictionary<string, (string param, string rate, float from, float to)> curves = new Dictionary<string, (string, string, float, float)>();
        readonly Dictionary<int, float> playedAt = new Dictionary<int, float>();

        /// <summary>
        /// The fixedTime offset is ignored and the state starts at its beginning, where the engine
        /// starts it that many seconds in.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f) => Play(stateName, layer);
        /// <summary>
        /// The transition duration is ignored and the state switches at once, where the engine
        /// blends into it over that time.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float transitionDuration, int layer = -1) => Play(stateName, layer);
        void Play(string stateName, int layer)
        {
            playing[Math.Max(0, layer)] = stateName;
            playedAt[Math.Max(0, layer)] = Time.fixedTime;
        }
    }

    /// <summary>The engine's log; here standard error, so it stays apart from the host's output.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => StandIn.Assets.Load<T>(path);
    }
}

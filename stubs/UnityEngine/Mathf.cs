// Stand-in for UnityEngine (the engine): Mathf, Time and the seedable Random.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = (float)Math.PI / 180f;
        public const float Rad2Deg = 180f / (float)Math.PI;

        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float MoveTowards(float cur, float target, float maxDelta) => Math.Abs(target - cur) <= maxDelta ? target : cur + Sign(target - cur) * maxDelta;
        public static float DeltaAngle(float cur, float target)
        {
            float d = (target - cur) - (float)Math.Floor((target - cur) / 360f) * 360f;
            return d > 180f ? d - 360f : d;
        }
        public static float SmoothDamp(float cur, float target, ref float vel, float smoothTime, float maxSpeed, float dt)
        {
            smoothTime = Math.Max(0.0001f, smoothTime);
            float o = 2f / smoothTime, x = o * dt, e = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = Clamp(cur - target, -maxSpeed * smoothTime, maxSpeed * smoothTime), orig = target;
            target = cur - change;
            float temp = (vel + o * change) * dt;
            vel = (vel - o * temp) * e;
            float res = target + (change + temp) * e;
            if (orig - cur > 0f == res > orig) { res = orig; vel = (res - orig) / dt; }
            return res;
        }
    }

    /// <summary>Game time: advances by fixedDeltaTime with each StandIn.World.Tick.</summary>
    public static class Time
    {
        static double now;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Always equals fixedDeltaTime here, unlike the engine, where deltaTime read in Update is
        /// the length of the last frame.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float fixedTime => (float)now;
        // The simulation steps in game time, so the scale changes nothing here; it only holds the value.
        public static float timeScale { get; set; } = 1f;
        internal static void Advance() => now += fixedDeltaTime;
        internal static void ResetStatics() { fixedDeltaTime = 0.02f; now = 0; timeScale = 1f; }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0 here and again by ResetStatics, so every run repeats one sequence; the
        /// engine seeds its generator itself at startup.
        /// </summary>
        static System.Random rng = new System.Random(0);
        /// <summary>
        /// NextDouble never gives 1, whereas the engine's value can be 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
        // Max exclusive; with max < min the range is (max, min].
        public static int Range(int min, int max) => max == min ? min : max > min ? rng.Next(min, max) : min - rng.Next(0, min - max);
        public static int RandomRangeInt(int min, int maxExclusive) => Range(min, maxExclusive);
        internal static void ResetStatics() => rng = new System.Random(0);
    }
}

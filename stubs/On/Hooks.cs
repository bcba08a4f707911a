// Stand-in for the loader's generated hook assembly (On.*): one event per hooked game method. The game
// stand-in's own method calls Invoke_M(self, args, original), which runs the subscribed hooks around the
// original; the last hook added is the outermost. Subscribing logs a "hook" event.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    internal static class Hooks
    {
        internal static void Add<H>(List<H> list, H hook, string name) where H : Delegate
        {
            if (hook == null) return;
            list.Add(hook);
            Type owner = hook.Method.DeclaringType;
            while (owner?.DeclaringType != null && owner.Name.StartsWith("<")) owner = owner.DeclaringType;
            EventLog.Add("hook", $"On.{name} hooked by {owner?.FullName} ({list.Count})");
        }

        // Wraps the original in each hook in the order they were added: the last one runs first.
        internal static O Chain<O, H>(List<H> list, O original, Func<H, O, O> wrap)
        {
            foreach (H hook in list.ToArray()) original = wrap(hook, original);
            return original;
        }
    }
}

namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate void orig_Start(global::RoR2.CharacterBody self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.CharacterBody self);
        public delegate void orig_FixedUpdate(global::RoR2.CharacterBody self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.CharacterBody self);
        static readonly List<hook_Start> start = new List<hook_Start>();
        static readonly List<hook_FixedUpdate> fixedUpdate = new List<hook_FixedUpdate>();

        public static event hook_Start Start
        {
            add => StandIn.Hooks.Add(start, value, "RoR2.CharacterBody.Start");
            remove => start.Remove(value);
        }

        public static event hook_FixedUpdate FixedUpdate
        {
            add => StandIn.Hooks.Add(fixedUpdate, value, "RoR2.CharacterBody.FixedUpdate");
            remove => fixedUpdate.Remove(value);
        }

        internal static void Invoke_Start(global::RoR2.CharacterBody self, orig_Start original) =>
            StandIn.Hooks.Chain(start, original, (h, o) => s => h(o, s))(self);

        internal static void Invoke_FixedUpdate(global::RoR2.CharacterBody self, orig_FixedUpdate original) =>
            StandIn.Hooks.Chain(fixedUpdate, original, (h, o) => s => h(o, s))(self);

        /// <summary>
        /// The generated hook classes have no reset like this. Clearing both lists drops every
        /// subscription, so hooks added before the reset stop running until they are subscribed
        /// again.
        /// </summary>
        internal static void ResetStatics() { start.Clear(); fixedUpdate.Clear(); }
    }

    public static class HuntressTracker
    {
        public delegate void orig_SearchForTarget(global::RoR2.HuntressTracker self, Ray aimRay);
        public delegate void hook_SearchForTarget(orig_SearchForTarget orig, global::RoR2.HuntressTracker self, Ray aimRay);
        static readonly List<hook_SearchForTarget> searchForTarget = new List<hook_SearchForTarget>();

        public static event hook_SearchForTarget SearchForTarget
        {
            add => StandIn.Hooks.Add(searchForTarget, value, "RoR2.HuntressTracker.SearchForTarget");
            remove => searchForTarget.Remove(value);
        }

        internal static void Invoke_SearchForTarget(global::RoR2.HuntressTracker self, Ray aimRay, orig_SearchForTarget original) =>
            StandIn.Hooks.Chain(searchForTarget, original, (h, o) => (s, r) => h(o, s, r))(self, aimRay);

        internal static void ResetStatics() => searchForTarget.Clear();
    }

    public static class SkinDef
    {
        public delegate void orig_Apply(global::RoR2.SkinDef self, GameObject modelObject);
        public delegate void hook_Apply(orig_Apply orig, global::RoR2.SkinDef self, GameObject modelObject);
        static readonly List<hook_Apply> apply = new List<hook_Apply>();

        public static event hook_Apply Apply
        {
            add => StandIn.Hooks.Add(apply, value, "RoR2.SkinDef.Apply");
            remove => apply.Remove(value);
        }

        internal static void Invoke_Apply(global::RoR2.SkinDef self, GameObject modelObject, orig_Apply original) =>
            StandIn.Hooks.Chain(apply, original, (h, o) => (s, m) => h(o, s, m))(self, modelObject);

        internal static void ResetStatics() => apply.Clear();
    }

    public static class CameraTargetParams
    {
        public delegate global::RoR2.CameraTargetParams.AimRequest orig_RequestAimType(global::RoR2.CameraTargetParams self, global::RoR2.CameraTargetParams.AimType aimType);
        public delegate global::RoR2.CameraTargetParams.AimRequest hook_RequestAimType(orig_RequestAimType orig, global::RoR2.CameraTargetParams self, global::RoR2.CameraTargetParams.AimType aimType);
        static readonly List<hook_RequestAimType> requestAimType = new List<hook_RequestAimType>();

        public static event hook_RequestAimType RequestAimType
        {
            add => StandIn.Hooks.Add(requestAimType, value, "RoR2.CameraTargetParams.RequestAimType");
            remove => requestAimType.Remove(value);
        }

        internal static global::RoR2.CameraTargetParams.AimRequest Invoke_RequestAimType(global::RoR2.CameraTargetParams self, global::RoR2.CameraTargetParams.AimType aimType, orig_RequestAimType original) =>
            StandIn.Hooks.Chain(requestAimType, original, (h, o) => (s, a) => h(o, s, a))(self, aimType);

        internal static void ResetStatics() => requestAimType.Clear();
    }
}

namespace On.RoR2.Projectile
{
    public static class ProjectileImpactExplosion
    {
        public delegate void orig_FixedUpdate(global::RoR2.Projectile.ProjectileImpactExplosion self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.Projectile.ProjectileImpactExplosion self);
        static readonly List<hook_FixedUpdate> fixedUpdate = new List<hook_FixedUpdate>();

        public static event hook_FixedUpdate FixedUpdate
        {
            add => StandIn.Hooks.Add(fixedUpdate, value, "RoR2.Projectile.ProjectileImpactExplosion.FixedUpdate");
            remove => fixedUpdate.Remove(value);
        }

        internal static void Invoke_FixedUpdate(global::RoR2.Projectile.ProjectileImpactExplosion self, orig_FixedUpdate original) =>
            StandIn.Hooks.Chain(fixedUpdate, original, (h, o) => s => h(o, s))(self);

        internal static void ResetStatics() => fixedUpdate.Clear();
    }
}

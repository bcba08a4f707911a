// Stand-in for the game's content (host data, not the game's code): the asset registry behind
// LegacyResourcesAPI, Resources.Load and Addressables. Keys are case-insensitive; a key also
// resolves by its file name ("prefabs/characterbodies/MercBody" and
// "RoR2/Base/Merc/MercBody.prefab" are the same asset). Assets are built lazily on first use after
// each reset, as prefabs (World.CreatingAssets), so their components get no messages.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static partial class Assets
    {
        class Entry { public Func<Object> build; public Object value; }

        static readonly Dictionary<string, Entry> byKey = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        static Assets() { Define(); }

        /// <summary>The asset under this key (or file name), built on first use; null when unknown or of
        /// another type. A component type on a prefab gives that component, as in Unity.</summary>
        public static T Load<T>(string key) where T : Object => Load(key, typeof(T)) as T;

        public static Object Load(string key, Type type)
        {
            if (string.IsNullOrEmpty(key)) return null;
            if (!byKey.TryGetValue(key, out Entry e) && !byKey.TryGetValue(Path.GetFileNameWithoutExtension(key.Replace('\\', '/')), out e)) return null;
            if (e.value == null)
            {
                bool was = World.CreatingAssets;
                World.CreatingAssets = true;
                try { e.value = e.build(); }
                finally { World.CreatingAssets = was; }
            }
            Object v = e.value;
            if (type == null || type.IsInstanceOfType(v)) return v;
            if (v is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            return null;
        }

        internal static void ResetStatics()
        {
            foreach (Entry e in byKey.Values) e.value = null;
        }

        // Registers a builder under its name (the file name) and any extra keys.
        static void Add(string name, Func<Object> build, params string[] keys)
        {
            var e = new Entry { build = () => { Object o = build(); o.name = name; return o; } };
            byKey[name] = e;
            foreach (string k in keys) byKey[k] = e;
        }

        // --- small builders shared by the tables ---

        internal static Transform Child(Transform parent, string name, Vector3 localPos = default)
        {
            var g = new GameObject(name);
            if (parent != null) g.transform.SetParent(parent, false);
            g.transform.localPosition = localPos;
            return g.transform;
        }

        // Children in this order (fixed indices matter to callers); returns them.
        internal static Transform[] Kids(Transform parent, params string[] names)
        {
            var r = new Transform[names.Length];
            for (int i = 0; i < names.Length; i++) r[i] = Child(parent, names[i]);
            return r;
        }

        internal static Material Mat(string name, Color color)
        {
            var m = new Material(Shader.Find("Hopoo Games/Deferred/Standard")) { name = name, color = color };
            return m;
        }

        // A game state type by its name below EntityStates; a state the stand-in lacks falls back to
        // the machine's resting state (the survivor's main state on "Body", Idle elsewhere).
        static Type StateType(string name, string machine) =>
            typeof(EntityStates.EntityState).Assembly.GetType("EntityStates." + name)
            ?? (machine == "Body" ? typeof(EntityStates.GenericCharacterMain) : typeof(EntityStates.Idle));
    }
}

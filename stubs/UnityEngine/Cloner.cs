// Stand-in for UnityEngine (the engine): what Object.Instantiate does. Deep-clones a hierarchy and
// remaps every reference into the original hierarchy (also inside arrays, lists and serializable
// structs/classes) to the clone; assets and outside objects stay shared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using StandIn;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly Dictionary<Type, bool> walkCache = new Dictionary<Type, bool>();
        static int ids = 1 << 24;

        class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        internal static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(new RefEq());
            if (!(original is GameObject) && !(original is Component))
            {
                Object copy = original.ShallowCopy();
                copy.id = ++ids;
                copy.objName = original.name + "(Clone)";
                map[original] = copy;
                WalkFields(copy, copy.GetType(), map);
                return copy;
            }
            GameObject srcRoot = original is Component oc ? oc.gameObject : (GameObject)original;
            var all = new List<GameObject>();
            GameObject root = CloneGo(srcRoot, null, map, all);
            root.objName = srcRoot.name + "(Clone)";
            root.prefabFlag = World.CreatingAssets;
            foreach (GameObject g in all)
                foreach (Component c in g.components)
                    if (!(c is Transform)) WalkFields(c, c.GetType(), map);

            Transform t = root.transform, st = srcRoot.transform;
            if (parent != null && !worldStays) { t.localPosition = st.localPosition; t.localRotation = st.localRotation; }
            else { t.localPosition = st.position; t.localRotation = st.rotation; t.localScale = st.lossyScale; }
            if (parent != null) { t.parentTr = parent; parent.children.Add(t); }
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent != null && worldStays) { t.position = st.position; t.rotation = st.rotation; }
            World.Cloned(root, all);
            return original is Component ? (Object)map[original] : root;
        }

        static GameObject CloneGo(GameObject src, Transform parent, Dictionary<object, object> map, List<GameObject> all)
        {
            var g = new GameObject(src.name, true) { layer = src.layer, activeSelfFlag = src.activeSelfFlag };
            all.Add(g);
            var t = new Transform { localPosition = src.transform.localPosition, localRotation = src.transform.localRotation, localScale = src.transform.localScale };
            g.SetTransform(t);
            map[src] = g;
            map[src.transform] = t;
            if (parent != null) { t.parentTr = parent; parent.children.Add(t); }
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)c.ShallowCopy();
                copy.id = ++ids;
                if (copy is MonoBehaviour mb) { mb.awoken = mb.started = mb.onEnabled = false; }
                g.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children) CloneGo(child.go, t, map, all);
            return g;
        }

        static void WalkFields(object target, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    // This remaps private and non-serialized fields as well as serialized ones,
                    // and a delegate field stays shared with the original. Unity's Instantiate
                    // carries over only serialized fields (public or [SerializeField]).
                    if (f.IsLiteral || !NeedsWalk(f.FieldType) && !typeof(IList).IsAssignableFrom(f.FieldType) && !IsDict(f.FieldType)) continue;
                    object v = f.GetValue(target), n = Remap(v, map);
                    if (!ReferenceEquals(v, n)) f.SetValue(target, n);
                }
        }

        static bool IsDict(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>);

        // Does a value of this type possibly hold a reference that must be remapped/copied?
        static bool NeedsWalk(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsPointer) return false;
            if (!t.IsValueType) return true;
            lock (walkCache)
            {
                if (walkCache.TryGetValue(t, out bool b)) return b;
                walkCache[t] = false;
                b = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => NeedsWalk(f.FieldType));
                return walkCache[t] = b;
            }
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object n) ? n : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type || v is MemberInfo) return v;
            if (t.IsValueType)
            {
                if (!NeedsWalk(t)) return v;
                object boxed = memberwise.Invoke(v, null);
                WalkFields(boxed, t, map);
                return boxed;
            }
            // A class or collection reached through several fields maps to a single copy, so the
            // clone keeps the sharing. Unity serializes plain classes by value, so a shared
            // instance there becomes separate copies.
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array arr)
            {
                Array copy = (Array)arr.Clone();
                map[v] = copy;
                if (NeedsWalk(t.GetElementType()))
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[v] = list;
                foreach (object e in (IList)v) list.Add(Remap(e, map));
                return list;
            }
            if (IsDict(t))
            {
                // Unity does not serialize Dictionary fields. Here the clone gets a new dictionary
                // with the same keys and remapped values.
                var dict = (IDictionary)Activator.CreateInstance(t);
                map[v] = dict;
                foreach (DictionaryEntry e in (IDictionary)v) dict[e.Key] = Remap(e.Value, map);
                return dict;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"))
            {
                object copy = memberwise.Invoke(v, null);
                map[v] = copy;
                WalkFields(copy, t, map);
                return copy;
            }
            return v;
        }
    }
}

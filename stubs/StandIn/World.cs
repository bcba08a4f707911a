// Stand-in for UnityEngine's player loop (the engine): the world the host steps. One Tick is one
// fixed step of 0.02 s: Start for new behaviours, FixedUpdate, physics, Update, LateUpdate, then
// time advances and pending destroys happen.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class World
    {
        /// <summary>While true, new GameObjects are prefabs/assets: their components get no messages.</summary>
        public static bool CreatingAssets;
        /// <summary>Layer of the ground plane y = 0 (the game's "World" layer).</summary>
        public const int GroundLayer = 11;
        /// <summary>Exceptions thrown by engine messages (the engine logs them and goes on).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        internal static bool InTick;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float due)> pending = new List<(Object, float)>();

        /// <summary>Every live scene (non-prefab) GameObject, active or not, in creation order.</summary>

        /// <summary>Active scene GameObjects (T = GameObject) or components of type T on them.</summary>
        public static IEnumerable<T> FindAll<T>()
        {
            var result = new List<T>();
            foreach (GameObject g in objects.ToArray())
            {
                if (g.destroyed || g.IsPrefab || !g.activeInHierarchy) continue;
                if (g is T gt) result.Add(gt);
                else result.AddRange(g.GetComponents<T>());
            }
            return result;
        }

        public static void MarkAsPrefab(GameObject go) => go.prefabFlag = true;

        public static void Tick()
        {
            InTick = true;
            try
            {
                RunStarts();
                // Each tick here runs exactly one FixedUpdate and then one Update and one
                // LateUpdate. Unity instead runs as many fixed steps per frame as the elapsed time
                // needs, which can be zero or several. So here FixedUpdate and Update counts
                // always stay equal.
                foreach (MonoBehaviour b in behaviours.ToArray())
                    if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                RunStarts();
                foreach (MonoBehaviour b in behaviours.ToArray())
                    if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "Update");
                foreach (MonoBehaviour b in behaviours.ToArray())
                    if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "LateUpdate");
                Time.Advance();
                foreach (var p in pending.ToArray())
                {
                    if (p.due > Time.fixedTime + 1e-4f) continue;
                    pending.Remove(p);
                    DestroyNow(p.obj);
                }
                behaviours.RemoveAll(b => b.destroyed);
            }
            finally { InTick = false; }
        }

        public static void Run(float seconds)
        {
            int n = Mathf.RoundToInt(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < n; i++) Tick();
        }

        /// <summary>Destroys every scene object (with OnDisable/OnDestroy), forgets prefabs, resets Time and Random.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && !g.IsPrefab && g.transform.parentTr == null) DestroyNow(g);
            objects.Clear();
            behaviours.Clear();
            pending.Clear();
            Errors.Clear();
            CreatingAssets = false;
            InTick = false;
            Time.ResetStatics();
            UnityEngine.Random.ResetStatics();
        }

        internal static void ResetStatics() => Reset();

        internal static void Register(GameObject g) => objects.Add(g);

        internal static void Call(object o, string msg)
        {
            try { Messages.Send(o, msg); }
            catch (Exception e)
            {
                Errors.Add(e);
                Console.Error.WriteLine($"[engine] {msg} of {o}: {e}");
            }
        }

        // A component was added to a game object (AddComponent).
        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour b) || c.gameObject.IsPrefab) return;
            behaviours.Add(b);
            if (c.gameObject.activeInHierarchy) Wake(b);
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabledFlag && !b.onEnabled && !b.destroyed && b.gameObject.activeInHierarchy) { b.onEnabled = true; Call(b, "OnEnable"); }
        }

        static void Sleep(MonoBehaviour b)
        {
            if (b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
        }

        internal static void EnabledChanged(Behaviour c)
        {
            if (!(c is MonoBehaviour b) || c.gameObject == null || c.gameObject.IsPrefab || !c.gameObject.activeInHierarchy) return;
            if (b.enabledFlag) Wake(b); else Sleep(b);
        }

        internal static void ActiveChanged(GameObject root, bool nowActive)
        {
            if (root.IsPrefab) return;
            foreach (GameObject g in Subtree(root))
            {
                if (g != root && !g.activeSelfFlag) continue;
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
                    if (nowActive) Wake(b); else Sleep(b);
            }
        }

        // Pre-order walk that skips subtrees under inactive children.
        static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (Transform c in root.transform.children.ToArray())
                if (c.go.activeSelfFlag)
                    foreach (GameObject g in Subtree(c.go)) yield return g;
        }

        static void AllBelow(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (Transform c in g.transform.children) AllBelow(c.go, list);
        }

        // A fresh clone (not a prefab): register its behaviours, then Awake/OnEnable in hierarchy order.
        internal static void Cloned(GameObject root, List<GameObject> all)
        {
            foreach (GameObject g in all) objects.Add(g);
            if (root.IsPrefab) return;
            foreach (GameObject g in all) behaviours.AddRange(g.components.OfType<MonoBehaviour>());
            foreach (GameObject g in all)
                if (g.activeInHierarchy)
                    foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray()) Wake(b);
        }

        internal static void QueueDestroy(Object o, float t) => pending.Add((o, Time.fixedTime + Math.Max(0f, t)));

        internal static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var todo = behaviours.Where(b => !b.started && b.awoken && !b.destroyed && b.isActiveAndEnabled).ToList();
                if (todo.Count == 0) return;
                foreach (MonoBehaviour b in todo)
                {
                    if (b.started || b.destroyed || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    Call(b, "Start");
                }
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            switch (o)
            {
                case GameObject g:
                    var all = new List<GameObject>();
                    AllBelow(g, all);
                    bool scene = !g.IsPrefab;
                    if (scene)
                    {
                        foreach (GameObject x in all)
                            foreach (MonoBehaviour b in x.components.OfType<MonoBehaviour>().ToArray()) Sleep(b);
                        foreach (GameObject x in all)
                            foreach (MonoBehaviour b in x.components.OfType<MonoBehaviour>().ToArray())
                                if (b.awoken && !b.destroyed) Call(b, "OnDestroy");
                    }
                    g.transform.parentTr?.children.Remove(g.transform);
                    g.transform.parentTr = null;
                    foreach (GameObject x in all)
                    {
                        x.destroyed = true;
                        foreach (Component c in x.components) c.destroyed = true;
                    }
                    objects.RemoveAll(x => x.destroyed);
                    break;
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    if (c is MonoBehaviour mb && c.gameObject != null && !c.gameObject.IsPrefab)
                    {
                        Sleep(mb);
                        if (mb.awoken) Call(mb, "OnDestroy");
                    }
                    c.destroyed = true;
                    c.gameObject?.components.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }
    }
}

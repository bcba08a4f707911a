// Stand-in for the mod loader's chainloader (BepInEx): loads one plug-in the way the loader does.
using System;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace StandIn
{
    public static class PluginLoader
    {
        const string DefaultConfigFolder = "./BepInEx/config";

        // Where BaseUnityPlugin puts `<GUID>.cfg`.
        internal static string ConfigFolder = DefaultConfigFolder;

        internal static void ResetStatics() => ConfigFolder = DefaultConfigFolder;

        // Starts a clean session, reruns the plug-in assembly's type initialisers (so static fields
        // load fresh from the new session's assets), then creates the plug-in on a "BepInEx_Manager"
        // game object, which runs its Awake. Returns the plug-in.
        public static BaseUnityPlugin Load(Type pluginType, string configFolder = null)
        {
            if (!typeof(BaseUnityPlugin).IsAssignableFrom(pluginType))
                throw new ArgumentException(pluginType.FullName + " is not a BaseUnityPlugin");
            Session.Reset();
            ConfigFolder = configFolder ?? DefaultConfigFolder;
            foreach (Type t in pluginType.Assembly.GetTypes())
                if (!t.ContainsGenericParameters && t.TypeInitializer != null) RerunTypeInitializer(t.TypeInitializer);
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            return (BaseUnityPlugin)manager.AddComponent(pluginType);
        }

        // ConstructorInfo.Invoke does not run an already initialised type's initialiser again on .NET, so it
        // is called through a delegate made from its code pointer. (A type not initialised yet gets it run
        // twice, once by the runtime: harmless.)
        static void RerunTypeInitializer(ConstructorInfo cctor)
        {
            var run = (Action)typeof(Action).GetConstructors()[0].Invoke(new object[] { null, cctor.MethodHandle.GetFunctionPointer() });
            run();
        }
    }
}

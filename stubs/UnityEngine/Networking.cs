// Stand-in for UnityEngine.Networking (the engine's networking) and Addressables: one machine that is
// both server and client; writers/readers are a real byte buffer; Addressables keys resolve in the
// host's asset registry.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// Always true here; the engine's server is active only after it starts.
        /// </summary>
        public static bool active => true;
        /// <summary>
        /// Does nothing here; the engine's server would spawn the object on clients.
        /// </summary>
        public static void Spawn(GameObject obj) { }
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(stream); }
        public void Write(byte value) => w.Write(value);
        public void Write(Vector3 value) { w.Write(value.x); w.Write(value.y); w.Write(value.z); }
        public byte[] ToArray() { w.Flush(); return stream.ToArray(); }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer)); }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public byte ReadByte() => r.ReadByte();
        public Vector3 ReadVector3() => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result) { Result = result; }
        public TObject Result { get; }
        public TObject WaitForCompletion() => Result;
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        /// <summary>
        /// Resolves at once, unlike the engine's asynchronous load.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            new AsyncOperationHandle<TObject>((TObject)(object)StandIn.Assets.Load(key?.ToString(), typeof(TObject)));
        public static AsyncOperationHandle<TObject> LoadAsset<TObject>(object key) => LoadAssetAsync<TObject>(key);
    }
}

// Namespaces that src imports without using a type from them.
namespace UnityEngine.UI { internal static class Placeholder { } }
namespace UnityEngine.Events { internal static class Placeholder { } }

// Stand-in for the Unity engine's GPU side (ComputeShader, ComputeBuffer, AsyncGPUReadback, Graphics.Blit, Unity.Collections.NativeArray): buffers keep their data, kernels run only where the asset's builder gives one in C#, readbacks hand the buffer's data back on the next frame.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    /// <summary>A managed array behind the engine's native-array surface.</summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] items;

        public NativeArray(T[] array, Allocator allocator) { items = (T[])array.Clone(); }

        public int Length => items?.Length ?? 0;
        /// <summary>Copies the elements into an array of the same length, as the engine's does.</summary>
        public void CopyTo(T[] array)
        {
            if (array.Length != Length) throw new ArgumentException("The array must be as long as the NativeArray.");
            Array.Copy(items, array, items.Length);
        }
        public void Dispose() { items = null; }
    }
}

namespace UnityEngine
{
    public partial class ComputeBuffer : IDisposable
    {
        private byte[] data;

        public ComputeBuffer(int count, int stride)
        {
            if (count <= 0 || stride <= 0) throw new ArgumentException("ComputeBuffer count and stride must be positive.");
            this.count = count;
            this.stride = stride;
            data = new byte[count * stride];
        }

        public int count { get; }
        public int stride { get; }

        public void SetData(Array source)
        {
            var handle = GCHandle.Alloc(source, GCHandleType.Pinned);
            try { Marshal.Copy(handle.AddrOfPinnedObject(), data, 0, Math.Min(data.Length, ByteLength(source))); }
            finally { handle.Free(); }
        }

        public void GetData(Array destination)
        {
            var handle = GCHandle.Alloc(destination, GCHandleType.Pinned);
            try { Marshal.Copy(data, 0, handle.AddrOfPinnedObject(), Math.Min(data.Length, ByteLength(destination))); }
            finally { handle.Free(); }
        }

        /// <summary>The array's size in bytes, for arrays of structs (Vector3, Vector4...) as well as of primitives.</summary>
        private static int ByteLength(Array array) => array.Length * Marshal.SizeOf(array.GetType().GetElementType());

        internal byte[] Bytes => data;

        public void Release() { data = null; }
        public void Dispose() => Release();
    }

    /// <summary>Keeps the values set on it; Dispatch runs no kernel (there is no GPU here) but the asset's <see cref="Kernel"/>, if whoever built the asset gave one.</summary>
    public partial class ComputeShader : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>The asset's kernel, in C#: called on Dispatch with the kernel index and a lookup of the buffers and values set, by name.</summary>
        public Action<int, Func<string, object>> Kernel { get; set; }

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => values[kernelIndex + "/" + name] = buffer;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInt(string name, int value) => values[name] = value;
        public void SetMatrix(string name, Matrix4x4 value) => values[name] = value;
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) =>
            Kernel?.Invoke(kernelIndex, name => values.TryGetValue(kernelIndex + "/" + name, out var b) ? b : values.TryGetValue(name, out var v) ? v : null);
    }

    public static partial class Graphics
    {
        /// <summary>Copies a texture's pixels into a render texture (resampled to its size); a null target is the screen, which shows nothing.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null || source == null) return;
            dest.CopyFrom(source);
        }
    }
}

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        private byte[] bytes;

        internal AsyncGPUReadbackRequest(byte[] data, bool error) { bytes = data; hasError = error; done = true; }

        public bool done { get; private set; }
        public bool hasError { get; private set; }

        public Unity.Collections.NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            if (bytes == null) throw new InvalidOperationException("The readback has no data.");
            var result = new T[bytes.Length / Marshal.SizeOf<T>()];
            var handle = GCHandle.Alloc(result, GCHandleType.Pinned);
            try { Marshal.Copy(bytes, 0, handle.AddrOfPinnedObject(), result.Length * Marshal.SizeOf<T>()); }
            finally { handle.Free(); }
            return new Unity.Collections.NativeArray<T>(result, Unity.Collections.Allocator.Temp);
        }
    }

    public static partial class AsyncGPUReadback
    {
        /// <summary>Snapshots the buffer now and calls back at the start of the next frame.</summary>
        public static AsyncGPUReadbackRequest Request(ComputeBuffer src, Action<AsyncGPUReadbackRequest> callback = null)
        {
            var bytes = src?.Bytes != null ? (byte[])src.Bytes.Clone() : null;
            var request = new AsyncGPUReadbackRequest(bytes, bytes == null);
            if (callback != null) EngineHost.Post(() => callback(request));
            return request;
        }
    }
}

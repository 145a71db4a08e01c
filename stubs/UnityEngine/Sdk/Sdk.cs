// Stand-in for the Unity engine types that only the capture SDK (002/003) uses: the IL2CPP
// callback attribute, native arrays, and the capture side of rendering (command buffers, render
// textures, GPU readback). Nothing is drawn: a readback delivers a blank (zeroed) image.
using System;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    /// <summary>A fixed-size buffer in unmanaged memory, zeroed on creation.</summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        internal IntPtr m_Buffer;
        private int m_Length;

        public unsafe NativeArray(int length, Allocator allocator)
        {
            m_Length = length;
            int bytes = length * System.Runtime.CompilerServices.Unsafe.SizeOf<T>();
            m_Buffer = Marshal.AllocHGlobal(Math.Max(bytes, 1));
            new Span<byte>((void*)m_Buffer, bytes).Clear();
        }

        public int Length => m_Length;
        public bool IsCreated => m_Buffer != IntPtr.Zero;

        public void Dispose()
        {
            if (m_Buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_Buffer);
                m_Buffer = IntPtr.Zero;
            }
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static class NativeArrayUnsafeUtility
    {
        public static unsafe void* GetUnsafeBufferPointerWithoutChecks<T>(NativeArray<T> nativeArray) where T : struct
            => (void*)nativeArray.m_Buffer;
    }
}

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

    /// <summary>A render target of a size; holds no pixels.</summary>
    public class RenderTexture : Texture
    {
        public RenderTextureFormat format { get; private set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
            => new RenderTexture { width = width, height = height, format = format };

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        public static void ExecuteCommandBuffer(Rendering.CommandBuffer buffer) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType { CurrentActive = 1, CameraTarget = 2 }

    /// <summary>Records nothing: there is no GPU to run the commands on.</summary>
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; }
        public void Clear() { }
        public void Blit(BuiltinRenderTextureType source, RenderTexture dest) { }
        public void Blit(Texture source, RenderTexture dest) { }
        public void SetRenderTarget(RenderTexture rt) { }
        public void Dispose() { }
    }

    public struct AsyncGPUReadbackRequest
    {
        public bool hasError { get; internal set; }
        public bool done { get; internal set; }
    }

    public static class AsyncGPUReadback
    {
        /// <summary>
        /// Completes at once: the output (a blank frame) is cleared and the callback runs before
        /// this returns.
        /// </summary>
        public static unsafe AsyncGPUReadbackRequest RequestIntoNativeArray<T>(ref NativeArray<T> output, Texture src, int mipIndex,
            TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback) where T : struct
        {
            var request = new AsyncGPUReadbackRequest { hasError = !output.IsCreated, done = true };
            if (output.IsCreated)
            {
                new Span<byte>(Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility.GetUnsafeBufferPointerWithoutChecks(output),
                    output.Length * System.Runtime.CompilerServices.Unsafe.SizeOf<T>()).Clear();
            }
            callback?.Invoke(request);
            return request;
        }
    }
}

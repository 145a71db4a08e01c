/*
 * Defines the start-up types for the native library: an API version constant, memory hook delegate
 * shapes, profiler and auth settings structs, and the init wrapper that starts, ticks, sends
 * commands to and shuts down the library. RemoveNotification takes the same ulong type that the
 * session wrapper's AddNotify calls return.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace DrareRix.Internal
{
    internal static class Torritro_InternalDefs
    {
        public const int TORRITRO_INITIALIZE_API_LATEST = 1;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate IntPtr TorritroMemoryAllocFunc();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate IntPtr TorritroMemoryReallocFunc();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroMemoryFreeFunc();

    /// <summary>
    /// This is a default sequential struct, so its field order is its layout when it is passed to
    /// native code, and reordering the fields changes that layout.
    /// </summary>
    internal struct TorritroProfilerSettings
    {
        public Int16 port;
        public int reuseOpenPort;
        public int limitConnectionsToLocalhost;
        public int enableThreadSampler;
        public int msSleepBetweenServerUpdates;
        public int messageQueueSizeInBytes;
        public int maxNbMessagesPerUpdate;
    }

    internal struct TorritroSteamAuthDetails
    {
        /// <summary>
        /// authType selects Steam (0) or Epic (1) from TorritroAuthType.
        /// </summary>
        public TorritroAuthType authType;
        public string authId;
        public string currentBetaName;
    }

    /// <summary>
    /// TorritroInitialize must succeed before TorritroTick or any other wrapper call, and
    /// TorritroShutdown ends that lifetime.
    /// </summary>
    internal interface ITorritroInitWrapper
    {
        TorritroResult TorritroInitialize(ref TorritroInitializeParams parameters);
        void TorritroTick();
        TorritroResult TorritroShutdown();

        void RemoveNotification(ulong notification);

        /// <summary>
        /// Sends a name and value pair of strings and returns a TorritroResult.
        /// </summary>
        TorritroResult TorritroCommand(string name, string value);
    }
}

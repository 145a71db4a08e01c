/*
 * Forwards logging configuration to DrareRix-Win64-Release.dll through ITorritroLogWrapper: a
 * level per category, a managed callback, and file output. Each call returns the native
 * TorritroResult unchanged.
 */
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{
    internal class TorritroLogWrapper : ITorritroLogWrapper
    {
        /// <summary>
        /// The delegate is turned into a native function pointer. If the library keeps it for later
        /// log messages, the caller must hold the delegate for as long as it stays registered,
        /// because a collected delegate leaves the pointer dangling.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern DrareRix.TorritroResult torritro_SetLoggingCallback(DrareRix.TorritroLogCallback callback);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern DrareRix.TorritroResult torritro_SetLoggingToFile(
            ref DrareRix.TorritroSetLoggingToFileParams param);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern DrareRix.TorritroResult torritro_SetLoggingLevel(DrareRix.TorritroLogCategory category
            , DrareRix.TorritroLogLevel level);
        public TorritroResult SetLogLevel(TorritroLogCategory category, TorritroLogLevel level)
        => torritro_SetLoggingLevel(category, level);

        public TorritroResult SetLogCallback(TorritroLogCallback callback)
        => torritro_SetLoggingCallback(callback);

        /// <summary>
        /// The params struct is passed by address, so the native function reads the caller's struct
        /// directly.
        /// </summary>
        public TorritroResult SetLoggingFile(ref TorritroSetLoggingToFileParams logToFileParams)
        => torritro_SetLoggingToFile(ref logToFileParams);
    }
}

/*
 * Exposes library-level native entry points through ITorritroInitWrapper: initialize, tick,
 * shutdown, notification removal and a name/value command. Each call is forwarded unchanged. None
 * takes a handle, so each acts on native state not tied to anything passed from here.
 */
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{
    internal class TorritroInitWrapper : ITorritroInitWrapper
    {
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern DrareRix.TorritroResult torritro_Initialize(ref TorritroInitializeParams parameters);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void torritro_Tick();
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern DrareRix.TorritroResult torritro_Shutdown();
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void torritro_RemoveNotification(ulong notificationId);
        /// <summary>
        /// No CharSet is given, so the default Ansi applies and name and value cross as
        /// null-terminated ANSI copies freed after the call.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern DrareRix.TorritroResult torritro_Command(string name, string value);
        public TorritroResult TorritroInitialize(ref TorritroInitializeParams parameters)
            => torritro_Initialize(ref parameters);
        /// <summary>
        /// Unlike initialize and shutdown, tick returns no status.
        /// </summary>
        public void TorritroTick()
        => torritro_Tick();

        public TorritroResult TorritroShutdown()
            => torritro_Shutdown();

        public void RemoveNotification(ulong notificationId)
            => torritro_RemoveNotification(notificationId);
        public TorritroResult TorritroCommand(string name, string value)
        => torritro_Command(name, value);
    }
}

/*
 * Wraps three native session calls from DrareRix-Win64-Release.dll behind
 * ITorritroGameplaySessionWrapper, forwarding each handle, params struct, clientData pointer and
 * callback delegate unchanged. None of them returns a value. Apart from anything written into the
 * ref params struct, results reach managed code only through the callback.
 */
using System;
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{
    internal class TorritroGameplaySessionWrapper : ITorritroGameplaySessionWrapper
    {
        /// <summary>
        /// The callback delegate is marshalled to a native function pointer that stays valid only
        /// while the delegate object is reachable. If the native side invokes it after this call
        /// returns, the caller must keep a reference to it until then.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void torritro_GameplaySession_Begin(TorritroHGameplaySession torritroGameplaySessionHandle
            , ref TorritroGameplaySessionBeginParams @params, IntPtr clientData, TorritroGameplaySessionBeginCallback callback);

        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void torritro_GameplaySession_End(TorritroHGameplaySession torritroGameplaySessionHandle,
            ref TorritroGameplaySessionEndParams @params, IntPtr clientData, TorritroGameplaySessionEndCallback callback);
        
        /// <summary>
        /// Takes a TorritroHSession, not a TorritroHGameplaySession, so MarkHighlight needs a
        /// different handle from Begin and End.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void torritro_Session_MarkHighlight
            (TorritroHSession torritroSessionHandle, ref TorritroSessionMarkHighlightParams torritroSessionMarkHighlightParams, IntPtr clientData, TorritroSessionMarkHighlightCallback callback);


        /// <summary>
        /// clientData is passed as an opaque IntPtr, and nothing here reads or frees it.
        /// </summary>
        public void Begin(TorritroHGameplaySession torritroGameplaySessionHandle, ref TorritroGameplaySessionBeginParams @params, IntPtr clientData, TorritroGameplaySessionBeginCallback torritroGameplaySessionBeginGameplayCallback)
            => torritro_GameplaySession_Begin(torritroGameplaySessionHandle, ref @params, clientData, torritroGameplaySessionBeginGameplayCallback);

        public void End(TorritroHGameplaySession torritroGameplaySessionHandle, ref TorritroGameplaySessionEndParams @params, IntPtr clientData, TorritroGameplaySessionEndCallback torritroGameplaySessionEndGameplayCallback) =>
            torritro_GameplaySession_End(torritroGameplaySessionHandle, ref @params, clientData, torritroGameplaySessionEndGameplayCallback);

        public void MarkHighlight(TorritroHSession torritroSessionHandle,
            ref TorritroSessionMarkHighlightParams torritroSessionMarkHighlightParams, IntPtr clientData,
            TorritroSessionMarkHighlightCallback callback) =>
            torritro_Session_MarkHighlight(torritroSessionHandle, ref torritroSessionMarkHighlightParams,clientData, callback);
    }
}

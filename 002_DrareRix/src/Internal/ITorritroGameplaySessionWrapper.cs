/*
 * Declares asynchronous gameplay-session calls. Each returns void and delivers its outcome through
 * a Cdecl callback that receives a params struct by ref, with an opaque clientData pointer passed
 * alongside. Begin and End take a TorritroHGameplaySession, while MarkHighlight takes the general
 * TorritroHSession.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace DrareRix.Internal
{
    /// <summary>
    /// A delegate marshalled to native code must stay referenced from managed code for as long as
    /// the native side may call it, or the garbage collector may collect it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroGameplaySessionBeginCallback(
    ref TorritroSessionBeginGameplayCallbackParams torritroSessionBeginGameplayCallbackParams);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroGameplaySessionEndCallback(ref TorritroGameplaySessionEndCallbackParams torritroSessionEndGameplayCallbackParams);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionMarkHighlightCallback(ref TorritroSessionMarkHighlightCallbackParams torritroSessionMarkHighlightCallbackParams);

    internal interface ITorritroGameplaySessionWrapper
    {
        void Begin(TorritroHGameplaySession torritroGameplaySessionHandle,
        ref TorritroGameplaySessionBeginParams @params, IntPtr clientData,
        TorritroGameplaySessionBeginCallback torritroGameplaySessionBeginGameplayCallback);

        void End(TorritroHGameplaySession torritroGameplaySessionHandle, ref TorritroGameplaySessionEndParams @params,
        IntPtr clientData, TorritroGameplaySessionEndCallback torritroGameplaySessionBeginGameplayCallback);

        void MarkHighlight(TorritroHSession torritroSessionHandle, ref TorritroSessionMarkHighlightParams torritroSessionMarkHighlightParams,
        IntPtr clientData, TorritroSessionMarkHighlightCallback callback);
    }
}

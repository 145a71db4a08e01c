/*
 * Declares the native session API and its callback shapes. Only Create returns a handle
 * synchronously. Release, Activate, GetTorritro and OpenRoom report through a Cdecl callback. The
 * AddNotify calls register callbacks for pause, resume, return to menu, room ready, highlight,
 * consent and video state events, and each returns a ulong id. AckVideoStateChange and OpenGallery
 * return a TorritroResult directly.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace DrareRix.Internal
{
    /// <summary>
    /// Every delegate here is marshalled as a Cdecl function pointer. Each delegate instance must
    /// stay referenced in managed code while native code may still call it; otherwise the garbage
    /// collector can collect it, and the native call would go to freed memory.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionActivateCallback(ref TorritroSessionActivateCallbackParams callbackParams);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionReleaseCallback(ref TorritroSessionReleaseCallbackParams callbackParams);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionGetTorritroCallback(ref TorritroSessionGetTorritroCallbackParams callbackParams);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionTorritroSelectedCallback(ref TorritroSessionTorritroSelectedCallbackParams callbackParams);

    /// <summary>
    /// The pause, resume and back-to-menu callbacks carry only clientData, so any managed context
    /// for these events has to be reached through that pointer.
    /// </summary>
    internal struct TorritroSessionPauseGameRequestCallbackParams
    {
        public IntPtr clientData;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionPauseGameRequestCallback(ref TorritroSessionPauseGameRequestCallbackParams callbackParams);

    internal struct TorritroSessionResumeGameRequestCallbackParams
    {
        public IntPtr clientData;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionResumeGameRequestCallback(ref TorritroSessionResumeGameRequestCallbackParams callbackParams);

    internal struct TorritroSessionBackToMenuRequestCallbackParams
    {
        public IntPtr clientData;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionBackToMenuRequestCallback(ref TorritroSessionBackToMenuRequestCallbackParams callbackParams);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionRoomReadyCallback(ref TorritroSessionRoomReadyCallbackParams callbackParams);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionHighlightCallback(ref TorritroSessionHighlightCallbackParams callbackParams);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionConsentUpdatedCallback(ref TorritroSessionConsentUpdatedCallbackParams callbackParams);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionVideoStateCallback(ref TorritroSessionVideoStateCallbackParams callbackParams);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionOpenRoomCallback(ref TorritroSessionOpenRoomCallbackParams torritroSessionOpenRoomParams);

    /// <summary>
    /// Wraps the native session API; a handle from TorritroSessionCreate is used by every other call
    /// and freed with TorritroSessionRelease.
    /// </summary>
    internal interface ITorritroSessionWrapper
    {
        /// <summary>
        /// The handle this call yields is the first argument of every later session call, and also
        /// of MarkHighlight and the helper methods.
        /// </summary>
        TorritroResult TorritroSessionCreate(ref TorritroSessionCreateParams createParams, out TorritroHSession outHandle);

        /// <summary>
        /// Release returns void, so the outcome of tearing down the session arrives only through
        /// its callback.
        /// </summary>
        void TorritroSessionRelease(TorritroHSession sessionHandle, ref TorritroSessionReleaseParams releaseParams,
        IntPtr clientData, TorritroSessionReleaseCallback callback);

        void TorritroSessionActivate(TorritroHSession sessionHandle, ref TorritroSessionActivateParams activateParams,
        IntPtr clientData, TorritroSessionActivateCallback callback);

        void GetTorritro(
        TorritroHSession sessionHandle,
        ref TorritroSessionGetTorritroParams getTorritroParams,
        IntPtr clientDataPrt,
        TorritroSessionGetTorritroCallback action);

        /// <summary>
        /// Each AddNotify call returns a ulong id of the type
        /// ITorritroInitWrapper.RemoveNotification takes. The callback delegate must stay alive for
        /// as long as the registration lasts.
        /// </summary>
        ulong AddNotifyTorritroSelectedRequest(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyTorritroSelectedParams notificationParams,
        IntPtr clientData, TorritroSessionTorritroSelectedCallback callback);

        ulong AddNotifyPauseGameRequest(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyPauseGameRequestParams notificationParams,
        IntPtr clientData, TorritroSessionPauseGameRequestCallback pauseGameCallback);

        ulong AddNotifyResumeGameRequest(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyResumeGameRequestParams notificationParams,
        IntPtr clientData, TorritroSessionResumeGameRequestCallback resumeGameCallback);

        ulong AddNotifyReturnToMainMenuRequest(TorritroHSession sessionHandle,
        ref TorritroSessionAddNotifyBackToMenuRequestParams notificationParams,
        IntPtr clientData, TorritroSessionBackToMenuRequestCallback returnToMenuCallback);

        /// <summary>
        /// Room ready arrives as a registered notification, separate from the OpenRoom callback.
        /// </summary>
        ulong AddNotifyRoomReady(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyRoomReadyParams notificationParams,
        IntPtr clientData, TorritroSessionRoomReadyCallback roomReadyCallback);

        ulong AddNotifyHighlightRequest(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyHighlightParams notificationParams,
        IntPtr clientData, TorritroSessionHighlightCallback callback);

        ulong AddNotifyConsentUpdated(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyConsentUpdatedParams notificationParams,
        IntPtr clientData, TorritroSessionConsentUpdatedCallback callback);

        ulong AddNotifyVideoState(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyVideoStateParam notificationParams,
        IntPtr clientData, TorritroSessionVideoStateCallback callback);

        /// <summary>
        /// Acknowledges a video state change by its contextId pointer; the result comes back
        /// directly, not through a callback.
        /// </summary>
        TorritroResult AckVideoStateChange(TorritroHSession sessionHandle, IntPtr contextId);

        void OpenRoom(TorritroHSession torritroSessonHandle, ref TorritroSessionOpenRoomParams torritroSessionOpenRoomParams,
        IntPtr clientData, TorritroSessionOpenRoomCallback torritroSessionOpenRoomCallback);

        /// <summary>
        /// Unlike the other params, this struct is passed by value, so the callee gets a copy and
        /// cannot write back into the caller's struct.
        /// </summary>
        TorritroResult OpenGallery(TorritroHSession sessionHandle, TorritroSessionOpenGalleryParams torritroSessionOpenGalleryParams);
    }
}

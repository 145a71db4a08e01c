/*
 * Declares the native session entry points of the DrareRix library and exposes each one through an
 * instance method of the wrapper. The calls fall into three kinds. Create, AckVideoStateChange and
 * OpenGallery report a TorritroResult directly. Release, Activate, GetTorritro and OpenRoom return
 * nothing and hand the native side a callback plus an opaque clientData pointer. The eight
 * AddNotify calls register a callback and return a ulong. Every other call takes a
 * TorritroHSession, and Create is the only call here that yields one.
 */
using System;
using System.Runtime.InteropServices;
using DrareRix;

namespace DrareRix.Internal
{
    /// <summary>
    /// Thin instance wrapper over the native session API so callers can depend on
    /// ITorritroSessionWrapper and substitute it; every method forwards its arguments unchanged and
    /// adds no checks.
    /// </summary>
    internal class TorritroSessionWrapper : ITorritroSessionWrapper
    {
        #region  DLL Imports
        /// <summary>
        /// Each import binds by exact export name to the same library with the Cdecl convention;
        /// parameter order and types must match the native signatures, because the runtime does not
        /// check them and a mismatch garbles arguments or the stack at call time.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern TorritroResult torritro_Session_Create(ref TorritroSessionCreateParams createParams, out TorritroHSession outHandle);
        /// <summary>
        /// Delegate parameters are marshaled to native function pointers that stay valid only while
        /// the managed delegate is reachable, so callers must keep each callback referenced for as
        /// long as native code may invoke it.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern void torritro_Session_Release(TorritroHSession sessionHandle, ref TorritroSessionReleaseParams releaseParams, IntPtr clientData, TorritroSessionReleaseCallback callback);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern void torritro_Session_Activate(TorritroHSession sessionHandle, ref TorritroSessionActivateParams activateParams, IntPtr clientData, TorritroSessionActivateCallback callback);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern void torritro_Session_GetTorritro(TorritroHSession sessionHandle, ref TorritroSessionGetTorritroParams getParams, IntPtr clientData, TorritroSessionGetTorritroCallback callback);
        /// <summary>
        /// The AddNotify imports hand back a ulong from the native side; the wrapper stores none of
        /// these values.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern ulong torritro_Session_AddNotifyTorritroSelected(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyTorritroSelectedParams notificationParams, IntPtr clientData, TorritroSessionTorritroSelectedCallback callback);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern ulong torritro_Session_AddNotifyPauseGameRequest(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyPauseGameRequestParams notificationParams, IntPtr clientData, TorritroSessionPauseGameRequestCallback callback);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern ulong torritro_Session_AddNotifyResumeGameRequest(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyResumeGameRequestParams notificationParams, IntPtr clientData, TorritroSessionResumeGameRequestCallback callback);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern ulong torritro_Session_AddNotifyBackToMenuRequest(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyBackToMenuRequestParams notificationParams, IntPtr clientData, TorritroSessionBackToMenuRequestCallback callback);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern ulong torritro_Session_AddNotifyRoomReady(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyRoomReadyParams notificationParams, IntPtr clientData, TorritroSessionRoomReadyCallback roomReadyCallback);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern ulong torritro_Session_AddNotifyHighlight(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyHighlightParams notificationParams, IntPtr clientData, TorritroSessionHighlightCallback callback);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern ulong torritro_Session_AddNotifyConsentUpdated(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyConsentUpdatedParams notificationParams, IntPtr clientData, TorritroSessionConsentUpdatedCallback callback);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern ulong torritro_Session_AddNotifyVideoState(TorritroHSession sessionHandle, ref TorritroSessionAddNotifyVideoStateParam notificationParams, IntPtr clientData, TorritroSessionVideoStateCallback callback);
        /// <summary>
        /// The context travels as a raw IntPtr, so nothing it points to is marshaled or copied.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern TorritroResult torritro_Session_TEMP_AckVideoStateChange(TorritroHSession handle, IntPtr contextId);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern void torritro_Session_OpenRoom(TorritroHSession sessionHandle, ref TorritroSessionOpenRoomParams torritroSessionOpenRoomParams, IntPtr clientData, TorritroSessionOpenRoomCallback onRoomOpenedCallback);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern TorritroResult torritro_Session_OpenGallery(TorritroHSession sessionHandle, ref TorritroSessionOpenGalleryParams torritroSessionOpenGalleryParams);
        #endregion

        #region  Wrapper Methods
        /// <summary>
        /// outHandle is written by the native call; the wrapper does not inspect the returned
        /// TorritroResult, so checking it before using the handle is left to the caller.
        /// </summary>
        public TorritroResult TorritroSessionCreate(ref TorritroSessionCreateParams createParams, out TorritroHSession outHandle)
        {
            return torritro_Session_Create(ref createParams, out outHandle);
        }

        /// <summary>
        /// releaseParams is passed by reference to the caller's own struct rather than a copy, and
        /// with no return value the outcome can reach the caller only through the callback.
        /// </summary>
        public void TorritroSessionRelease(

        TorritroHSession sessionHandle,
            ref TorritroSessionReleaseParams releaseParams,
            IntPtr clientData,
            TorritroSessionReleaseCallback callback
            )
        {
            torritro_Session_Release(
                sessionHandle,
                ref releaseParams,
                clientData,
                callback
                );
        }

        /// <summary>
        /// Same shape as Release: params by ref, clientData forwarded as an opaque pointer, and any
        /// result delivered only through the callback.
        /// </summary>
        public void TorritroSessionActivate(

            TorritroHSession sessionHandle,
            ref TorritroSessionActivateParams activateParams,
            IntPtr clientData,
            TorritroSessionActivateCallback callback
            )
        {
            torritro_Session_Activate(
                sessionHandle,
                ref activateParams,
                clientData,
                callback
                );
        }

        /// <summary>
        /// Unlike TorritroSessionCreate, TorritroSessionRelease and TorritroSessionActivate, this
        /// public name has no TorritroSession prefix; it forwards to torritro_Session_GetTorritro.
        /// </summary>
        public void GetTorritro(

            TorritroHSession sessionHandle,
            ref TorritroSessionGetTorritroParams getParams,
            IntPtr clientData,
            TorritroSessionGetTorritroCallback callback
            )
        {
            torritro_Session_GetTorritro(
            sessionHandle,
            ref getParams,
            clientData,
            callback
            );
        }

        /// <summary>
        /// The public name adds a Request suffix that the native export
        /// torritro_Session_AddNotifyTorritroSelected lacks, which matters when searching for
        /// callers of either one.
        /// </summary>
        public ulong AddNotifyTorritroSelectedRequest(

            TorritroHSession sessionHandle,
            ref TorritroSessionAddNotifyTorritroSelectedParams notificationParams,
            IntPtr clientData,
            TorritroSessionTorritroSelectedCallback callback
            )
        {
            return torritro_Session_AddNotifyTorritroSelected(
                sessionHandle,
                ref notificationParams,
                clientData,
                callback
                );
        }

        /// <summary>
        /// The returned ulong comes straight from the native registration and is not kept here, so
        /// the caller is its only holder.
        /// </summary>
        public ulong AddNotifyPauseGameRequest(

            TorritroHSession sessionHandle,
            ref TorritroSessionAddNotifyPauseGameRequestParams notificationParams,
            IntPtr clientData,
            TorritroSessionPauseGameRequestCallback pauseGameCallback
            )
        {
            return torritro_Session_AddNotifyPauseGameRequest(
                sessionHandle,
                ref notificationParams,
                clientData,
                pauseGameCallback
                );
        }

        /// <summary>
        /// Registered separately from the pause notification, each with its own params struct and
        /// callback delegate type.
        /// </summary>
        public ulong AddNotifyResumeGameRequest(

            TorritroHSession sessionHandle,
            ref TorritroSessionAddNotifyResumeGameRequestParams notificationParams,
            IntPtr clientData,
            TorritroSessionResumeGameRequestCallback resumeGameCallback

            )
        {
            return torritro_Session_AddNotifyResumeGameRequest(
                sessionHandle,
                ref notificationParams,
                clientData,
                resumeGameCallback
                );
        }

        /// <summary>
        /// The public name says ReturnToMainMenu while the native export, its params struct and its
        /// delegate type all say BackToMenu; they refer to this one registration.
        /// </summary>
        public ulong AddNotifyReturnToMainMenuRequest(

            TorritroHSession sessionHandle,
            ref TorritroSessionAddNotifyBackToMenuRequestParams notificationParams,
            IntPtr clientData,
            TorritroSessionBackToMenuRequestCallback returnToMenuCallback
            )
        {
            return torritro_Session_AddNotifyBackToMenuRequest(
                sessionHandle,
                ref notificationParams,
                clientData,
                returnToMenuCallback
                );
        }

        /// <summary>
        /// Registration for room readiness is independent of OpenRoom; nothing in this class links
        /// a registration to a particular OpenRoom call.
        /// </summary>
        public ulong AddNotifyRoomReady(

            TorritroHSession sessionHandle,
            ref TorritroSessionAddNotifyRoomReadyParams notificationParams,
            IntPtr clientData,
            TorritroSessionRoomReadyCallback roomReadyCallback
            )
        {
            return torritro_Session_AddNotifyRoomReady(
                sessionHandle,
                ref notificationParams,
                clientData,
                roomReadyCallback
                );
        }

        /// <summary>
        /// Maps to torritro_Session_AddNotifyHighlight; the Request suffix exists only in the
        /// public name.
        /// </summary>
        public ulong AddNotifyHighlightRequest(

            TorritroHSession sessionHandle,
            ref TorritroSessionAddNotifyHighlightParams notificationParams,
            IntPtr clientData,
            TorritroSessionHighlightCallback callback
            )
        {
            return torritro_Session_AddNotifyHighlight(
                sessionHandle,
                ref notificationParams,
                clientData,
                callback
                );
        }

        /// <summary>
        /// Follows the same registration pattern; the delegate is held by native code, not by this
        /// wrapper, so the caller keeps it alive.
        /// </summary>
        public ulong AddNotifyConsentUpdated(


            TorritroHSession sessionHandle,
            ref TorritroSessionAddNotifyConsentUpdatedParams notificationParams,
            IntPtr clientData,
            TorritroSessionConsentUpdatedCallback callback
            )
        {
            return torritro_Session_AddNotifyConsentUpdated(
                sessionHandle,
                ref notificationParams,
                clientData,
                callback
                );
        }

        /// <summary>
        /// The params type name ends in Param, singular, unlike the other AddNotify params structs.
        /// </summary>
        public ulong AddNotifyVideoState(


            TorritroHSession sessionHandle,
            ref TorritroSessionAddNotifyVideoStateParam notificationParams,
            IntPtr clientData,
            TorritroSessionVideoStateCallback callback
            )
        {
            return torritro_Session_AddNotifyVideoState(
                sessionHandle,
                ref notificationParams,
                clientData,
                callback
                );
        }

        /// <summary>
        /// Returns the native status directly; contextId is passed through as given, so its meaning
        /// and lifetime are whatever the caller and the native side agree on.
        /// </summary>
        public TorritroResult AckVideoStateChange(TorritroHSession sessionHandle, IntPtr contextId)
        {
            return torritro_Session_TEMP_AckVideoStateChange(sessionHandle, contextId);
        }

        /// <summary>
        /// Unlike OpenGallery, this takes its params by ref and returns void, so completion is
        /// reported only through the callback.
        /// </summary>
        public void OpenRoom(

            TorritroHSession torritroSessionHandle,
            ref TorritroSessionOpenRoomParams torritroSessionOpenRoomParams,
            IntPtr clientData,
            TorritroSessionOpenRoomCallback torritroSessionOpenRoomCallback
            )
        {
                                         torritro_Session_OpenRoom(
                                             torritroSessionHandle,
                                             ref torritroSessionOpenRoomParams,
                                             clientData,
                                             torritroSessionOpenRoomCallback
                                             );
        }

        /// <summary>
        /// The params arrive by value and the local copy is then passed by ref, so native code
        /// works on a copy and any writes it makes to the struct never reach the caller's variable.
        /// </summary>
        public TorritroResult OpenGallery(

            TorritroHSession sessionHandle,
            TorritroSessionOpenGalleryParams torritroSessionOpenGalleryParams
            )
        {
                                         return torritro_Session_OpenGallery(
                                             sessionHandle,
                                             ref torritroSessionOpenGalleryParams
                                             );
        }
        #endregion
    }

}

/*
 * Opens a native room for an optional saved id and reports the result to the game. OpenRoom copies
 * both ids to unmanaged ANSI strings. It stores the callback and records whether a real saved id
 * was given, then calls the wrapper and frees the strings. HandleTorritroOpenRoomCallback converts
 * the native params using that recorded flag, invokes the stored callback and clears it. Both
 * values are static, so only one open request can be tracked at a time.
 */
using System;
using System.Runtime.InteropServices;
using AOT;

namespace DrareRix.Internal
{
    internal class TorritroSession_OpenRoom
    {
        private const string LOG_PREFIX = "[TorritroSession]";
        private static Action<TorritroOpenRoomCallbackData> m_onOpenRoomDone;      // set in OpenRoom, and called from HandleTorritroOpenRoomCallback

        private static bool m_isRoomOpenedForTorritroSession;

        public void OpenRoom(ITorritroSessionWrapper torritroSessionWrapper, TorritroHSession torritroSessonHandle,
            TorritroOpenRoomData openRoomData, IntPtr clientDataIntPtr, Action<TorritroOpenRoomCallbackData> openRoomCallback)
        {
            // For a Guid? without a value, ToString gives an empty string, so native code then
            // receives a pointer to an empty string, not a null pointer.
            IntPtr torritroId = Marshal.StringToHGlobalAnsi(openRoomData.TorritroId.ToString());
            // Marshal.StringToHGlobalAnsi returns IntPtr.Zero for a null RoomId.
            IntPtr roommId = Marshal.StringToHGlobalAnsi(openRoomData.RoomId);
            var sessionOpenRoomParams = new TorritroSessionOpenRoomParams(torritroId, roommId);

            m_onOpenRoomDone = openRoomCallback;
            // Set before the wrapper call because the callback reads it, and the callback may run
            // during that call.
            SetIfThisSessionIsTorritroSession(openRoomData.TorritroId);
            TorritroLogManager.LogVerbose($"{LOG_PREFIX} calling OpenRoom");
            torritroSessionWrapper.OpenRoom(torritroSessonHandle, ref sessionOpenRoomParams, clientDataIntPtr, HandleTorritroOpenRoomCallback);
            // The strings are freed only after the wrapper returns, so native code can read them
            // for the whole call.
            Marshal.FreeHGlobal(torritroId);
            Marshal.FreeHGlobal(roommId);
        }

        [MonoPInvokeCallback(typeof(TorritroSessionOpenRoomCallback))]
        private static void HandleTorritroOpenRoomCallback(ref TorritroSessionOpenRoomCallbackParams nativeOutParams)
        {
            try
            {
                TorritroLogManager.LogVerbose($"{LOG_PREFIX} OpenRoom callback.");
                nativeOutParams.ConvertToManaged(m_isRoomOpenedForTorritroSession, out TorritroOpenRoomCallbackData managedData);

                TorritroLogManager.LogVerbose($"{LOG_PREFIX} OpenRoom result: {managedData.resultCode}");
                // A missing stored callback throws here and is caught and logged, not passed back
                // to native code.
                m_onOpenRoomDone(managedData);
            }
            catch (Exception exception)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} @HandleTorritroOpenRoomCallback, exception: {exception}");
            }
            finally
            {
                m_onOpenRoomDone = null;
            }
        }

        private static void SetIfThisSessionIsTorritroSession(Guid? torritroId)
        {
            // A null id or Guid.Empty gives false; any other Guid gives true, and that value
            // becomes the room's saved-id flag.
            m_isRoomOpenedForTorritroSession = torritroId != null && torritroId != Guid.Empty;
        }
    }
}

using System;
using DrareRix.Internal;

#nullable enable

namespace DrareRix
{
    /// <summary>
    /// Owns a native session handle. Disposing it also disposes the current ActiveRoom, whichever
    /// session opened it.
    /// </summary>
    public class TorritroSession : IDisposable
    {
        // Internal member related
        internal TorritroHSession SessionHandle { get; private set; }

        // Public static class related
        const string LOG_PREFIX = "[TorritroSession]";
        /// <summary>
        /// Static, so all sessions share one wrapper; disposing a session leaves it to the others.
        /// </summary>
        static ITorritroSessionWrapper m_torritroSessionWrapper;

        // Public class related
        bool disposedValue;

        // Private class related
        // API implementation approach to achieve clean code
        TorritroSession_GetTorritro m_getTorritroInterface;
        TorritroSession_OpenRoom m_roomApi;
        private TorritroSession_GetTorritro GetTorritroInterface
        {
            get
            {
                if (m_getTorritroInterface == null)
                {
                    m_getTorritroInterface = new TorritroSession_GetTorritro();
                }
                return m_getTorritroInterface;
            }
        }
        private TorritroSession_OpenRoom RoomInterface
        {
            get
            {
                if (m_roomApi == null)
                {
                    m_roomApi = new TorritroSession_OpenRoom();
                }
                return m_roomApi;
            }
        }

        static TorritroSession()
        {
            InjectImplementation(TorritroUnityHelpers.TryGetTorritroCoreInterface().GetTorritroSessionWrapper());
        }

        internal TorritroSession(TorritroHSession torritroSessionHandle)
        {
            SessionHandle = torritroSessionHandle;
        }

        internal static void InjectImplementation(ITorritroSessionWrapper torritroSessionWrapper)
        {
            m_torritroSessionWrapper = torritroSessionWrapper;
        }

        /// <summary>
        /// Opens the default Torritro gallery that shows all Ludeos of the current build.
        /// Closing will not dispose the Torritro Session.
        /// </summary>
        public void OpenGallery()
        {
            TorritroSessionInternal.OpenGallery(m_torritroSessionWrapper, SessionHandle);
        }

        /// <summary>
        /// Opens the game room with the torritroId already known, or empty for marker recognition, in the given session.
        /// 
        /// ClosingTorritro, the callback, can happen at any time:
        /// Either Torritro gamePlay or replay has ended, 
        /// or an actual error happend.
        /// </summary>
        public void OpenRoom(TorritroOpenRoomData openRoomData, Action<TorritroOpenRoomCallbackData> openRoomCallback)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(openRoomCallback);
            RoomInterface.OpenRoom(m_torritroSessionWrapper, SessionHandle, openRoomData, IntPtr.Zero, openRoomCallback);
        }
        /// <summary>
        /// clientData is boxed behind an IntPtr and retrieved via
        /// TorritroOpenRoomCallbackData.GetClientData with the same T.
        /// </summary>
        public void OpenRoom<T>(TorritroOpenRoomData openRoomData, Action<TorritroOpenRoomCallbackData> openRoomCallback, T clientData)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(openRoomCallback);
            TorritroInternalHelpers.StoreGenericAsIntPtr(clientData, out IntPtr clientDataIntPtr);
            RoomInterface.OpenRoom(m_torritroSessionWrapper, SessionHandle, openRoomData, clientDataIntPtr, openRoomCallback);
        }

        public void GetTorritro(Guid torritroID, Action<TorritroGetTorritroCallbackData> onGetTorritroDone)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(onGetTorritroDone);
            GetTorritroInterface.GetTorritro(m_torritroSessionWrapper, SessionHandle, torritroID, IntPtr.Zero, onGetTorritroDone);
        }
        public void GetTorritro<T>(Guid torritroID, Action<TorritroGetTorritroCallbackData> onGetTorritroDone, T clientData)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(onGetTorritroDone);
            TorritroInternalHelpers.StoreGenericAsIntPtr(clientData, out IntPtr clientDataIntPtr);
            GetTorritroInterface.GetTorritro(m_torritroSessionWrapper, SessionHandle, torritroID, clientDataIntPtr, onGetTorritroDone);
        }

        /// <summary>
        /// Registers every native notification in turn; any failure is logged and rethrown as a
        /// plain Exception carrying the original text, so the original exception type is lost and
        /// later registrations are skipped.
        /// </summary>
        internal void RegisterCallbacksInNative()
        {
            try
            {
                TorritroSessionInternal.AddNotifyTorritroSelected(m_torritroSessionWrapper, SessionHandle, IntPtr.Zero);
                TorritroSessionInternal.AddNotifyPauseGame(m_torritroSessionWrapper, SessionHandle, IntPtr.Zero);
                TorritroSessionInternal.AddNotifyResumeGame(m_torritroSessionWrapper, SessionHandle, IntPtr.Zero);
                TorritroSessionInternal.AddNotifyReturnToMainMenu(m_torritroSessionWrapper, SessionHandle, IntPtr.Zero);
                TorritroSessionInternal.AddNotifyHighlight(m_torritroSessionWrapper, SessionHandle, IntPtr.Zero);
                TorritroSessionInternal.AddNotifyRoomReady(m_torritroSessionWrapper, SessionHandle, IntPtr.Zero);
                TorritroSessionInternal.AddNotifyConsentUpdated(m_torritroSessionWrapper, SessionHandle, IntPtr.Zero);
                TorritroSessionInternal.AddNotifyVideoState(m_torritroSessionWrapper, SessionHandle, IntPtr.Zero);
            }
            catch (Exception e)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} {e}");
                throw new System.Exception($"{LOG_PREFIX} {e}");
            }
        }

        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Throws if no wrapper was injected; this session is then left undisposed.
                if (m_torritroSessionWrapper == null)
                {
                    throw new InvalidOperationException($"{LOG_PREFIX} ITorritroSessionWrapper should not be null before sessionHandle is released!");
                }

                if (TorritroRoom.ActiveRoom != null)
                {
                    TorritroRoom.ActiveRoom.Dispose();
                }
                else
                {
                    TorritroLogManager.LogInfo($"{LOG_PREFIX} No active room to dispose.");
                }

                // Resetting to Uninitialized prevents the native handle from being released twice.
                if (SessionHandle != TorritroHSession.Uninitialized)
                {
                    TorritroSessionInternal.Release(m_torritroSessionWrapper, SessionHandle, IntPtr.Zero);
                    SessionHandle = TorritroHSession.Uninitialized;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion Dispose
    }
}

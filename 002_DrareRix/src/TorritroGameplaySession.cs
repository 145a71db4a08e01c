using System;
using UnityEngine;
using DrareRix.Internal;
using DrareRix.MediaCapture;

namespace DrareRix
{
    /// <summary>
    /// One gameplay session over a native handle. Begin, End and Abort start or stop media capture
    /// unless the active room is a Torritro room.
    /// </summary>
    public class TorritroGameplaySession
    {
        static ITorritroGameplaySessionWrapper m_torritroGameplaySessionWrapper;
        TorritroHGameplaySession m_gameplaySessionHandle;
        INativeHelperMethods m_nativeHelperMethods;
        MediaCaptureService m_mediaCaptureService;
        internal string playerId { get; }
        internal TorritroGameplaySessionInternal m_gameplayInternalInterface;

        static TorritroGameplaySession()
        {
            InjectImplementation(TorritroUnityHelpers.TryGetTorritroCoreInterface().GetTorritroGameplaySessionWrapper());
        }

        internal TorritroGameplaySession(TorritroHGameplaySession gameplaySessionHandle, string playerId)
        {
            // Highlight results are routed to the most recently created session, since the static
            // callback is overwritten each time.
            PluginCallbacks.onHighlightTakenCallback = HandleMarkHighlight;

            m_gameplaySessionHandle = gameplaySessionHandle;
            this.playerId = playerId;

            m_nativeHelperMethods = TorritroUnityManager.TorritroInterfaceFactory.GetNativeHelperMethods();

            m_mediaCaptureService = MediaCaptureService.Instance;

            m_gameplayInternalInterface = new TorritroGameplaySessionInternal();
        }

        internal static void InjectImplementation(ITorritroGameplaySessionWrapper torritroGameplaySessionWrapper)
        {
            m_torritroGameplaySessionWrapper = torritroGameplaySessionWrapper;
        }

        /// <summary>	Begins the gameplay session. </summary>
        ///
        /// <param name="onBeginGameplayCallback">	The on begin gameplay callback. </param>
        public void Begin(Action<TorritroGameplaySessionBeginCallbackData> onBeginGameplayCallback)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(onBeginGameplayCallback);
            // IntPtr.Zero means no client data; GetClientData on the callback data then has
            // nothing to return.
            m_gameplayInternalInterface.Begin(m_torritroGameplaySessionWrapper, m_gameplaySessionHandle, HandleBeginGameplay, onBeginGameplayCallback, IntPtr.Zero);
        }

        /// <summary>	Begins the gameplay session overload which includes client data. </summary>
        ///
        /// <typeparam name="T">	Generic type parameter. </typeparam>
        /// <param name="onBeginGameplayCallback">	The on begin gameplay callback. </param>
        /// <param name="clientData">				Information describing the client. </param>
        public void Begin<T>(Action<TorritroGameplaySessionBeginCallbackData> onBeginGameplayCallback, T clientData)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(onBeginGameplayCallback);
            // The client data is stored behind a pointer and read back with GetClientData using
            // the same type T.
            TorritroInternalHelpers.StoreGenericAsIntPtr(clientData, out IntPtr clientDataPtr);
            m_gameplayInternalInterface.Begin(m_torritroGameplaySessionWrapper, m_gameplaySessionHandle, HandleBeginGameplay, onBeginGameplayCallback, clientDataPtr);
        }

        /// <summary>	Ends the gameplay session. </summary>
        ///
        /// <param name="onEndGameplayCallback">	The on end gameplay callback. </param>
        public void End(Action<TorritroGameplaySessionEndCallbackData> onEndGameplayCallback)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(onEndGameplayCallback);
            m_gameplayInternalInterface.End(m_torritroGameplaySessionWrapper, m_gameplaySessionHandle, HandleEndGameplay, onEndGameplayCallback, IntPtr.Zero);
        }

        /// <summary>	Ends the gameplay session overload which includes client data. </summary>
        ///
        /// <typeparam name="T">	Generic type parameter. </typeparam>
        /// <param name="onEndGameplayCallback">	The on end gameplay callback. </param>
        /// <param name="clientData">				Information describing the client. </param>
        public void End<T>(Action<TorritroGameplaySessionEndCallbackData> onEndGameplayCallback, T clientData)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(onEndGameplayCallback);
            TorritroInternalHelpers.StoreGenericAsIntPtr(clientData, out IntPtr clientDataPtr);
            m_gameplayInternalInterface.End(m_torritroGameplaySessionWrapper, m_gameplaySessionHandle, HandleEndGameplay, onEndGameplayCallback, clientDataPtr);
        }

        /// <summary>	Abort an existing gameplay session. </summary>
        ///
        /// <param name="onAbortGameplayCallback">	The on abort gameplay callback. </param>
        public void Abort(Action<TorritroGameplaySessionAbortCallbackData> onAbortGameplayCallback)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(onAbortGameplayCallback);
            // Abort shares the end handler, so capture stops the same way as in End.
            m_gameplayInternalInterface.Abort(m_torritroGameplaySessionWrapper, m_gameplaySessionHandle, HandleEndGameplay, onAbortGameplayCallback, IntPtr.Zero);
        }

        /// <summary>	Abort an existing gameplay session. </summary>
        ///
        /// <typeparam name="T">	Generic type parameter. </typeparam>
        /// <param name="onAbortGameplayCallback">	The on abort gameplay callback. </param>
        /// <param name="clientData">				Information describing the client. </param>
        public void Abort<T>(Action<TorritroGameplaySessionAbortCallbackData> onAbortGameplayCallback, T clientData)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(onAbortGameplayCallback);
            TorritroInternalHelpers.StoreGenericAsIntPtr(clientData, out IntPtr clientDataPtr);
            m_gameplayInternalInterface.Abort(m_torritroGameplaySessionWrapper, m_gameplaySessionHandle, HandleEndGameplay, onAbortGameplayCallback, clientDataPtr);
        }

        /// <summary>	Sends an action. </summary>
        public void SendAction(string action)
        {
            TorritroDataWriter.SendAction(playerId, action);
        }

        /// <summary>	Manually Mark highlight of current gameplay session captured video. </summary>
        ///
        /// <param name="onMarkHighlightCallback">	The callback delegate to be called upon async mark highlight is done. </param>
        [Obsolete("This method is obsolete. DrareRix handles Marking Highlights internally.")]
        public void MarkHighlight(Action<TorritroGameplaySessionMarkHighlightCallbackData> onMarkHighlightCallback)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(onMarkHighlightCallback);
            // Highlights are marked on the manager's active session, not on this gameplay
            // session's handle.
            TorritroHSession torritroActiveSession = TorritroManager.Instance.TorritroSession.SessionHandle;
            m_gameplayInternalInterface.MarkHighlight(m_torritroGameplaySessionWrapper, torritroActiveSession, onMarkHighlightCallback, IntPtr.Zero);
        }

        /// <summary>	Manually Mark highlight of current gameplay session captured video. Overload which includes client data. </summary>
        ///
        /// <typeparam name="T">	Generic type parameter. </typeparam>
        /// <param name="onMarkHighlightCallback">	The callback delegate to be called upon async mark highlight is done. </param>
        /// <param name="clientData">				Information describing the client. </param>
        [Obsolete("This method is obsolete. DrareRix handles Marking Highlights internally.")]
        public void MarkHighlight<T>(Action<TorritroGameplaySessionMarkHighlightCallbackData> onMarkHighlightCallback, T clientData)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(onMarkHighlightCallback);
            TorritroInternalHelpers.StoreGenericAsIntPtr(clientData, out IntPtr clientDataPtr);
            TorritroHSession torritroActiveSession = TorritroManager.Instance.TorritroSession.SessionHandle;
            m_gameplayInternalInterface.MarkHighlight(m_torritroGameplaySessionWrapper, torritroActiveSession, onMarkHighlightCallback, clientDataPtr);
        }

        private void HandleMarkHighlight(TorritroSessionHighlightCallbackData data)
        {
            // Matches the captured video to its highlight id and upload URL.
            m_mediaCaptureService.TagVideoWithUploadData(data.highlightId, data.highlightUrl);
        }

        void HandleBeginGameplay()
        {
            // Capture is skipped for Torritro rooms.
            if (!TorritroRoom.ActiveRoom.IsTorritro)
            {
                m_mediaCaptureService.BeginCapture();
            }
        }

        void HandleEndGameplay()
        {
            if (!TorritroRoom.ActiveRoom.IsTorritro)
            {
                // Null-conditional because the capture service may be gone at end time.
                m_mediaCaptureService?.EndCapture();
            }
        }
    }

    /// <summary>   Data sent back from the DrareRix when calling Begin. </summary>
    public struct TorritroGameplaySessionBeginCallbackData
    {
        /// <summary>   Result code of the server response. </summary>
        public TorritroResult resultCode;

        /// <summary>
        /// Opaque pointer set from the Begin overload's client data; it is zero when no client data
        /// was passed.
        /// </summary>
        internal IntPtr clientData;

        /// <summary>   Gets the client data. </summary>
        ///
        /// <typeparam name="T">    Generic type parameter. </typeparam>
        ///
        /// <returns> The client data. </returns>
        public T GetClientData<T>()
        {
            // T must match the type given to Begin, or the result is undefined.
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }

    /// <summary>   Data sent back from the DrareRix when calling End. </summary>
    public struct TorritroGameplaySessionEndCallbackData
    {
        /// <summary>   Result code of the server response. </summary>
        public TorritroResult resultCode;

        internal IntPtr clientData;

        /// <summary>   Gets the client data. </summary>
        ///
        /// <typeparam name="T">    Generic type parameter. </typeparam>
        ///
        /// <returns> The client data. </returns>
        public T GetClientData<T>()
        {
            // T must match the type given to End.
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }

    /// <summary>   Data sent back from the DrareRix when calling Abort. </summary>
    public struct TorritroGameplaySessionAbortCallbackData
    {
        /// <summary>   Result code of the server response. </summary>
        public TorritroResult resultCode;

        internal IntPtr clientData;

        /// <summary>   Gets the client data. </summary>
        ///
        /// <typeparam name="T">    Generic type parameter. </typeparam>
        ///
        /// <returns> The client data. </returns>
        public T GetClientData<T>()
        {
            // T must match the type given to Abort.
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }

    public struct TorritroGameplaySessionMarkHighlightCallbackData
    {
        /// <summary>   Result code of the server response. </summary>
        public TorritroResult resultCode;

        internal IntPtr clientData;

        public T GetClientData<T>()
        {
            // T must match the type given to MarkHighlight.
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }
}

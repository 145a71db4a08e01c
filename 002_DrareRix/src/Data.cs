using System;
using DrareRix.Internal;

namespace DrareRix
{
    /// <summary>
    /// struct TorritroPauseGameCallbackData : holds the data of the pause game callback
    /// </summary>
    public struct TorritroPauseGameCallbackData
    {
        /// <summary>
        /// Holds the IntPtr made from the game's client data; GetClientData&lt;T&gt; reads it back
        /// as T.
        /// </summary>
        internal IntPtr clientData;

        internal T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }

    /// <summary>
    /// struct TorritroResumeGameCallbackData : holds the data of the resume game callback
    /// </summary>
    public struct TorritroResumeGameCallbackData
    {
        internal IntPtr clientData;

        internal T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }

    /// <summary>
    /// struct TorritroReturnToMainMenuCallbackData : holds the data of the main menu callback
    /// </summary>
    public struct TorritroReturnToMainMenuCallbackData
    {
        internal IntPtr clientData;

        internal T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }


    /// <summary>
    /// SessionRoomReady : holds the data of the session room ready callback
    /// </summary>
    public struct TorritroSessionRoomReadyCallbackData
    {
        /// <summary>
        /// Same client-data IntPtr as the other callback structs.
        /// </summary>
        internal IntPtr clientData;
        public TorritroRoom torritroRoom;

        internal T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }

    /// <summary>
    /// struct OnConsentUpdatedCallbackData : holds the data of the on consent updated callback
    /// </summary>
    public struct TorritroSessionConsentUpdatedCallbackData
    {
        internal IntPtr clientData;
        public bool canCreateTorritro;
        public bool canPlayTorritro;

        internal T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }

        public override string ToString()
        {
            return "ConsentUpdated: canCreateTorritro=" + canCreateTorritro.ToString() + "; canPlayTorritro=" + canPlayTorritro.ToString();
        }
    }

    /// <summary>
    /// struct GameSessionVideoStateCallbackData : holds the data of the on video state callback
    /// </summary>
    internal struct TorritroSessionVideoStateCallbackData
    {
        /// <summary>
        /// Public here, unlike the internal clientData of the other structs.
        /// </summary>
        public IntPtr clientData;
        public bool videoEnabled;
        public int maxHighlightDuration;
        public string apiUpdateUploadUrl;
        public string contextId;

        public override string ToString()
        {
            return $"VideoEnabled:{videoEnabled}; maxVideoDuration:{maxHighlightDuration}; updateUrl:{apiUpdateUploadUrl}; contextId:{contextId}";
        }
    }

    internal struct TorritroSessionHighlightCallbackData
    {
        /// <summary>
        /// Client data travels with the highlight the same way as with the other callbacks.
        /// </summary>
        internal IntPtr clientData;
        public string highlightId;
        public string highlightUrl;

        internal T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }

    /// <summary>
    /// InitSessionCallbackData : holds the data of the onInitSession callback
    /// </summary>
    public struct TorritroInitSessionCallbackData
    {
        /// <summary>
        /// When this is not Success, torritroSession may be null, as on capture init failure.
        /// </summary>
        public TorritroResult resultCode;
        public TorritroSession torritroSession;
        public bool isTorritroSelected;
        /// <summary>
        /// Zero when InitTorritroSession was called without client data.
        /// </summary>
        internal IntPtr clientData;

        public T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }

    /// <summary>
    /// TorritroSessionReleaseCallbackData : holds the data of the onRelease Torritro session callback
    /// </summary>
    public struct TorritroSessionReleaseCallbackData
    {
        public TorritroResult resultCode;
        /// <summary>
        /// Read back through GetClientData&lt;T&gt;, like the init data.
        /// </summary>
        internal IntPtr clientData;

        public T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }
}

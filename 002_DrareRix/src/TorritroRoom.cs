/*
 * Represents one opened room. It keeps the native room handle and forwards close, add-player and
 * remove-player requests, with the static wrapper, to a TorritroRoom_Api created on first use. It
 * also keeps a playerId-to-gameplay-session lookup, which the internal Handle* methods update
 * before they invoke the caller's callback. Building a room makes it the static ActiveRoom, so the
 * most recently constructed room wins. State objects are created and fetched through the static
 * TorritroDataWriter.
 */
using System;
using System.Collections.Generic;
using DrareRix.Internal;

namespace DrareRix
{
    public class TorritroRoom : IDisposable
    {
        /// <summary>
        /// In most cases static <see cref="ActiveRoom"/> should be used to get the torritroRoom instance.
        /// </summary>
        public static TorritroRoom ActiveRoom => _instance;

        /// <summary>
        /// Prefix passed to each TorritroLogManager call in this class.
        /// </summary>
        internal static string LOG_PREFIX = "[TorritroRoom] ";

        /// <summary>
        /// Static, so every room shares it; the static constructor sets it through
        /// InjectImplementation, and each room API call receives it.
        /// </summary>
        internal static ITorritroRoomWrapper m_torritroRoomWrapper;
        /// <summary>
        /// Backing field for ActiveRoom; both constructors write it and Dispose(true) clears it.
        /// </summary>
        static TorritroRoom _instance;

        TorritroHRoom m_roomHandle;

        TorritroRoom_Api m_roomApi;
        /// <summary>
        /// Filled only by HandleAddGamePlayerSuccess, emptied per player by
        /// HandleRemoveGamePlayerSuccess and cleared by Dispose(true); GetGamePlaySession reads it.
        /// </summary>
        Dictionary<string, TorritroGameplaySession> m_playersGameplaySessionLookup
            = new Dictionary<string, TorritroGameplaySession>();

        internal TorritroHRoom Handle => m_roomHandle;
        internal Dictionary<string, TorritroGameplaySession> playersGameplaySessionLookup => m_playersGameplaySessionLookup;
        internal bool IsTorritro { get; private set; }

        static TorritroRoom()
        {
            // Runs once, before the type is first used, so the wrapper is already in place when
            // any instance method passes it on.
            InjectImplementation(TorritroUnityHelpers.TryGetTorritroCoreInterface().GetTorritroRoomWrapper());
        }

        /// <summary>
        /// This overload also installs the data writer handle, which the state object calls on
        /// TorritroDataWriter rely on.
        /// </summary>
        internal TorritroRoom(TorritroHRoom roomHandle, bool isTorritro, TorritroHDataWriter dataWriterHandle)
        {
            m_roomHandle = roomHandle;
            IsTorritro = isTorritro;
            TorritroDataWriter.SetDataWriterHandle(dataWriterHandle);

            // The new room replaces any earlier one as ActiveRoom; the earlier room is not
            // disposed here.
            _instance = this;
        }

        /// <summary>
        /// Leaves TorritroDataWriter with whatever handle it already holds, so CreateStateObject
        /// and GetStateObject use that handle.
        /// </summary>
        internal TorritroRoom(TorritroHRoom roomHandle, bool isTorritro)
        {
            m_roomHandle = roomHandle;
            IsTorritro = isTorritro;

            _instance = this;
        }

        /// <summary>
        /// The field is static, so this replaces the wrapper for all rooms, including ones already
        /// built.
        /// </summary>
        internal static void InjectImplementation(ITorritroRoomWrapper torritroRoomWrapper)
        {
            m_torritroRoomWrapper = torritroRoomWrapper;
        }

        public void CloseRoom(Action<TorritroCloseRoomCallbackData> closeRoomCallback)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(closeRoomCallback);
            // IntPtr.Zero stands for no client data; a null callback has already thrown above.
            RoomInterface.CloseRoom(m_torritroRoomWrapper, Handle, IntPtr.Zero, closeRoomCallback);
        }
        /// <summary>
        /// clientData is stored behind an IntPtr and handed back through
        /// TorritroCloseRoomCallbackData.GetClientData with the same T.
        /// </summary>
        public void CloseRoom<T>(Action<TorritroCloseRoomCallbackData> closeRoomCallback, T clientData)
        {
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(closeRoomCallback);
            TorritroInternalHelpers.StoreGenericAsIntPtr(clientData, out IntPtr clientDataIntPtr);
            RoomInterface.CloseRoom(m_torritroRoomWrapper, Handle, clientDataIntPtr, closeRoomCallback);
        }

        public void AddGamePlayer(TorritroRoomAddGamePlayerData addGamePlayersData,
            Action<TorritroRoomAddGamePlayerCallbackData> addPlayerCallback)
        {
            // Throws before any request when playerId is null, empty or whitespace, or when the
            // callback is null. For example, new TorritroRoomAddGamePlayerData("  ") throws
            // ArgumentNullException.
            ValidateGameplayerDataOrThrow(addGamePlayersData.playerId, addPlayerCallback);
            RoomInterface.AddGamePlayer(this, m_torritroRoomWrapper, Handle, addGamePlayersData.playerId, addPlayerCallback, IntPtr.Zero);
        }
        public void AddGamePlayer<T>(TorritroRoomAddGamePlayerData gamePlayerData, Action<TorritroRoomAddGamePlayerCallbackData> addPlayerCallback, T clientData)
        {
            ValidateGameplayerDataOrThrow(gamePlayerData.playerId, addPlayerCallback);
            // The client data is stored first so its IntPtr can go with the request;
            // TorritroRoomAddGamePlayerCallbackData.GetClientData<T> reads it back.
            TorritroInternalHelpers.StoreGenericAsIntPtr(clientData, out IntPtr clientDataIntPtr);
            RoomInterface.AddGamePlayer(this, m_torritroRoomWrapper, Handle, gamePlayerData.playerId, addPlayerCallback, clientDataIntPtr);
        }

        public void RemoveGameplayer(TorritroRoomRemoveGamePlayerData gamePlayerData,
            Action<TorritroRoomRemovePlayerCallbackData> removeGameplayerCallback)
        {
            ValidateGameplayerDataOrThrow(gamePlayerData.playerId, removeGameplayerCallback);
            // The player is removed from the lookup only in HandleRemoveGamePlayerSuccess, so its
            // session stays retrievable until success is handled.
            RoomInterface.RemoveGameplayer(this, m_torritroRoomWrapper, Handle, gamePlayerData.playerId, removeGameplayerCallback, IntPtr.Zero);
        }
        public void RemoveGameplayer<T>(TorritroRoomRemoveGamePlayerData gamePlayerData, 
            Action<TorritroRoomRemovePlayerCallbackData> removeGameplayerCallback, T clientData)
        {
            ValidateGameplayerDataOrThrow(gamePlayerData.playerId, removeGameplayerCallback);
            TorritroInternalHelpers.StoreGenericAsIntPtr(clientData, out IntPtr clientDataIntPtr);
            RoomInterface.RemoveGameplayer(this, m_torritroRoomWrapper, Handle, gamePlayerData.playerId, removeGameplayerCallback, clientDataIntPtr);
        }

        /// <summary>
        /// Answers from the local lookup only and never calls the room API. A player is there only
        /// between a successful add and a successful remove or Dispose. On a miss it logs a
        /// warning, sets gameplaySession to null and returns GameSessionNotFound; a blank id throws
        /// instead.
        /// </summary>
        public TorritroResult GetGamePlaySession(string gamePlayerId, out TorritroGameplaySession gameplaySession)
        {
            ValidateGameplayerIdOrThrow(gamePlayerId);

            if (m_playersGameplaySessionLookup.TryGetValue(gamePlayerId, out gameplaySession))
            {
                return TorritroResult.Success;
            }

            TorritroLogManager.LogWarning(LOG_PREFIX, $" no gameplaySession found for gamePlayerId: {gamePlayerId}");
            gameplaySession = null;
            return TorritroResult.GameSessionNotFound;
        }

        private TorritroRoom_Api RoomInterface
        {
            get
            {
                if (m_roomApi == null)
                {
                    m_roomApi = new TorritroRoom_Api();
                }
                return m_roomApi;
            }
        }

        internal void HandleAddGamePlayerSuccess(Action<TorritroRoomAddGamePlayerCallbackData> addPlayerCallback, TorritroRoomAddGamePlayerCallbackData data)
        {
            TorritroLogManager.LogVerbose(LOG_PREFIX, "AddGameplayer Successful");

            // Keyed by the playerId inside the returned session rather than by the requested id.
            // The indexer overwrites, so a second successful add for the same player replaces the
            // stored session.
            m_playersGameplaySessionLookup[data.torritroGameplaySession.playerId] = data.torritroGameplaySession;

            // The callback runs after the lookup is updated, so a GetGamePlaySession call from
            // inside it already finds the player.
            addPlayerCallback.Invoke(data);
        }

        internal void HandleAddGamePlayerFail(Action<TorritroRoomAddGamePlayerCallbackData> addPlayerCallback, TorritroRoomAddGamePlayerCallbackData data)
        {
            TorritroLogManager.LogError(LOG_PREFIX, $"AddGameplayer failed with error: " + data.resultCode);
            // The lookup is left untouched, and the callback gets the same data, so callers must
            // check resultCode.
            addPlayerCallback.Invoke(data);
        }

        private void ValidateGameplayerDataOrThrow<T>(string gamePlayerId, Action<T> callback)
        {
            ValidateGameplayerIdOrThrow(gamePlayerId);
            TorritroInternalHelpers.ValidateObjectNotNullOrThrow(callback);
        }

        private void ValidateGameplayerIdOrThrow(string gamePlayerId)
        {
            // Whitespace-only ids count as empty, so " " is rejected like null or "".
            if (string.IsNullOrWhiteSpace(gamePlayerId))
            {
                throw new ArgumentNullException("playerId must not be empty!");
            }
        }

        internal void HandleRemoveGamePlayerSuccess(string gamePlayerId, Action<TorritroRoomRemovePlayerCallbackData> removePlayerCallback, TorritroRoomRemovePlayerCallbackData data)
        {
            TorritroLogManager.LogVerbose(LOG_PREFIX, "RemoveGameplayer Successful");

            // A player missing from the lookup is skipped, and the callback still runs.
            if (m_playersGameplaySessionLookup.ContainsKey(gamePlayerId))
            {
                m_playersGameplaySessionLookup.Remove(gamePlayerId);
            }

            removePlayerCallback.Invoke(data);
        }

        internal void HandleRemoveGamePlayerFail(Action<TorritroRoomRemovePlayerCallbackData> removePlayerCallback, TorritroRoomRemovePlayerCallbackData data)
        {
            TorritroLogManager.LogError(LOG_PREFIX, $"RemoveGameplayer failed with error: " + data.resultCode);
            removePlayerCallback.Invoke(data);
        }

        #region Dispose

        // C# - using usage, calling Dispose explicitly
        private bool disposedValue;
        /// <summary>
        /// The disposedValue flag makes repeated calls do nothing. With disposing true, it clears
        /// the lookup and gives up ActiveRoom only if ActiveRoom still points here, so disposing an
        /// older room leaves a newer one active. ReleaseAllGameplayers runs whether or not
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    m_playersGameplaySessionLookup.Clear();

                    if (_instance == this)
                    {
                        _instance = null;
                    }
                }

                //TorritroRoom.Dispose is called by session.dispose
                RoomInterface.ReleaseAllGameplayers(m_torritroRoomWrapper);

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

        /// <summary>
        /// Delegates to the static TorritroDataWriter, so it uses the writer handle that was last
        /// installed, not anything this room holds.
        /// </summary>
        public TorritroResult CreateStateObject(string objectType, out TorritroStateObject torritroStateObject)
        {
            return TorritroDataWriter.CreateObject(objectType, out torritroStateObject);
        }

        public TorritroResult GetStateObject(string objectType, uint objectId, out TorritroStateObject torritroStateObject)
        {
            return TorritroDataWriter.GetObject(objectType, objectId, out torritroStateObject);
        }
    }

    /// <summary>
    /// Result of AddGamePlayer; torritroGameplaySession is what gets stored in the room's lookup on
    /// success.
    /// </summary>
    public struct TorritroRoomAddGamePlayerCallbackData
    {
        public TorritroResult resultCode;
        public TorritroGameplaySession torritroGameplaySession;

        internal IntPtr clientData;

        /// <summary>
        /// Returns the initially provided object to <see cref="TorritroRoom.AddGamePlayer{T}(TorritroRoomAddGamePlayerData, Action{TorritroRoomAddGamePlayerCallbackData}, T)"/>.
        /// </summary>
        public T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }

    public struct TorritroRoomAddGamePlayerData
    {
        /// <summary>
        /// Internal, so callers can set it only through the constructor;
        /// default(TorritroRoomAddGamePlayerData) leaves it null, which AddGamePlayer rejects.
        /// </summary>
        internal string playerId;

        public TorritroRoomAddGamePlayerData(string playerId)
        {
            this.playerId = playerId;
        }
    }

    public struct TorritroRoomRemoveGamePlayerData
    {
        /// <summary>
        /// Same rule as the add data: a null or blank id makes RemoveGameplayer throw.
        /// </summary>
        internal string playerId;

        public TorritroRoomRemoveGamePlayerData(string playerId)
        {
            this.playerId = playerId;
        }
    }

    public struct TorritroRoomRemovePlayerCallbackData
    {
        public TorritroResult resultCode;

        internal IntPtr clientData;

        /// <summary>
        /// Returns the initially provided object to <see cref="TorritroRoom.RemoveGameplayer{T}(TorritroRoomRemoveGamePlayerData, Action{TorritroRoomRemovePlayerCallbackData}, T)"/>.
        /// </summary>
        public T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }
}

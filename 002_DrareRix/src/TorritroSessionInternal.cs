using System;
using System.Runtime.InteropServices;
using DrareRix.Internal;
using UnityEngine;

namespace DrareRix
{
    /// <summary>
    /// Either field may be absent: the roomId-only constructor leaves TorritroId null, and the
    /// Guid-only one leaves RoomId null.
    /// </summary>
    public struct TorritroOpenRoomData
    {
        internal string RoomId { get; set; }
        internal Guid? TorritroId { get; set; }

        public TorritroOpenRoomData(string roomId, Guid torritroId)
        {
            this.RoomId = roomId;
            this.TorritroId = torritroId;
        }

        public TorritroOpenRoomData(string roomId)
        {
            this.RoomId = roomId;
            this.TorritroId = null;
        }

        public TorritroOpenRoomData(Guid torritroId)
        {
            this.RoomId = null;
            this.TorritroId = torritroId;
        }
    }

    /// <summary>
    /// On success torritroRoom carries the opened room; callers should check resultCode before using
    /// it.
    /// </summary>
    public struct TorritroOpenRoomCallbackData
    {
        public TorritroResult resultCode;
        public TorritroRoom torritroRoom;

        internal IntPtr torritroRoomHandler;
        internal IntPtr clientData;

        /// <summary>
        /// Returns the initially provided object to <see cref="TorritroSession.OpenRoom{T}(TorritroOpenRoomData, Action{TorritroOpenRoomCallbackData}, T)"/>.
        /// </summary>
        public T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }

    public struct TorritroCloseRoomCallbackData
    {
        public TorritroResult resultCode;

        internal IntPtr clientData;

        /// <summary>
        /// Returns the initially provided object to <see cref="TorritroRoom.CloseRoom{T}(Action{TorritroCloseRoomCallbackData}, T)"/>.
        /// </summary>
        public T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }

    /// <summary>
    /// torritroDataReader is the reader for the requested recording; check resultCode before using
    /// it.
    /// </summary>
    public struct TorritroGetTorritroCallbackData
    {
        public TorritroResult resultCode;
        public TorritroDataReader torritroDataReader;

        internal IntPtr clientData;

        /// <summary>
        /// Returns the initially provided object to <see cref="TorritroSession.GetTorritro{T}(Guid, Action{TorritroGetTorritroCallbackData}, T)"/>.
        /// </summary>
        public T GetClientData<T>()
        {
            return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData);
        }
    }
}

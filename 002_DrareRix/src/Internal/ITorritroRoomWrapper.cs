/*
 * Declares calls on a room identified by a TorritroHRoom: closing it, and adding or removing a
 * game player. Each call returns void and reports back only through its Cdecl callback, which
 * receives a by-ref params struct. The clientData pointer is passed through opaque to this
 * interface.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace DrareRix.Internal
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroSessionCloseRoomCallback(ref TorritroRoomCloseCallbackParams torritroSessionOpenRoomParams);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroRoomAddPlayerCallback(ref TorritroRoomAddPlayerCallbackParams torritroRoomAddPlayerCallbackParams);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TorritroRoomRemovePlayerCallback(ref TorritroRoomRemovePlayerCallbackParams torritroRoomRemovePlayerCallbackParams);

    internal interface ITorritroRoomWrapper
    {
        void CloseRoom(TorritroHRoom roomHandle, ref TorritroRoomCloseParams torritroSessionCloseRoomParams,
        IntPtr clientData, TorritroSessionCloseRoomCallback torritroSessionCloseRoomCallback);

        /// <summary>
        /// AddGamePlayer returns void, so its outcome reaches the caller only through the callback.
        /// </summary>
        void AddGamePlayer(TorritroHRoom roomHandle, ref TorritroRoomAddPlayerParams torritroRoomAddPlayerParams,
        IntPtr clientData, TorritroRoomAddPlayerCallback torritroRoomAddPlayerCallback);

        void RemoveGamePlayer(TorritroHRoom roomHandle, ref TorritroRoomRemovePlayerParams torritroRoomRemovePlayerParams,
        IntPtr clientData, TorritroRoomRemovePlayerCallback torritroRoomRemovePlayerCallback);
    }
}

/*
 * Forwards room operations to DrareRix-Win64-Release.dll through ITorritroRoomWrapper: closing a
 * room and adding or removing a player. Each call passes a TorritroHRoom, a params struct by
 * reference, an opaque clientData pointer and a callback delegate. None returns anything, so
 * outcomes reach managed code only through the callback or the params struct.
 */
using System;
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{
    internal class TorritroRoomWrapper : ITorritroRoomWrapper
    {
        /// <summary>
        /// The callback is marshalled to a function pointer that is valid only while the delegate
        /// stays reachable, so the delegate must outlive any later native invocation.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void torritro_Room_Close(TorritroHRoom torritroRoomHandle, ref TorritroRoomCloseParams torritroSessionCloseRoomParams, IntPtr clientData,  TorritroSessionCloseRoomCallback onRoomClosedCallback);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
private static extern void torritro_Room_AddPlayer(TorritroHRoom torritroRoomHandle, ref TorritroRoomAddPlayerParams torritroRoomAddPlayerParams, IntPtr clientData, TorritroRoomAddPlayerCallback callback);
[DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
private static extern void torritro_Room_RemovePlayer(TorritroHRoom torritroRoomHandle, ref TorritroRoomRemovePlayerParams torritroRoomRemovePlayerParams, IntPtr clientData, TorritroRoomRemovePlayerCallback callback);
    
        /// <summary>
        /// The public names differ from the native exports, but each method passes its four
        /// arguments through in the same order.
        /// </summary>
        public void CloseRoom(TorritroHRoom roomHandle, ref TorritroRoomCloseParams torritroSessionCloseRoomParams, IntPtr clientData, TorritroSessionCloseRoomCallback torritroSessionCloseRoomCallback) 
                => torritro_Room_Close(roomHandle, ref torritroSessionCloseRoomParams, clientData, torritroSessionCloseRoomCallback);

        public void AddGamePlayer(TorritroHRoom roomHandle, ref TorritroRoomAddPlayerParams torritroRoomAddPlayerParams, IntPtr clientData, TorritroRoomAddPlayerCallback callback) =>
            torritro_Room_AddPlayer(roomHandle, ref torritroRoomAddPlayerParams, clientData, callback);

        public void RemoveGamePlayer(TorritroHRoom roomHandle, ref TorritroRoomRemovePlayerParams torritroRoomRemovePlayerParams,
            IntPtr clientData, TorritroRoomRemovePlayerCallback callback) =>
            torritro_Room_RemovePlayer(roomHandle, ref torritroRoomRemovePlayerParams, clientData, callback);
    }
}

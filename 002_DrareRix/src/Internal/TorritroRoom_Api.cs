/*
 * Wraps the native room calls for closing a room and for adding or removing players, and turns
 * each asynchronous native result into a managed callback. Each public method stores its caller's
 * callback and request data in static fields, then starts the native call with a static handler.
 * That handler reads the fields, converts the native result and clears the fields in its finally
 * block. Because the fields are shared, a second request of the same kind made before the first
 * callback arrives replaces the stored data. Ids of players that were added and not yet removed
 * are kept in a static list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine.Assertions;

// ReSharper disable ConvertToAutoPropertyWithPrivateSetter
// ReSharper disable ConvertToAutoPropertyWhenPossible
// ReSharper disable NotAccessedField.Local
namespace DrareRix.Internal
{
  internal class TorritroRoom_Api
  {
    private const string LOG_PREFIX = "[TorritroRoom]";
    /// <summary>
    /// The room session, player id and callback of the pending add or remove request are set before
    /// the native call and cleared by the matching handler on every outcome.
    /// </summary>
    private static TorritroRoom m_roomSession;
    private static string m_gamePlayerId;
    private static TorritroHRoom m_roomHandle;
    private static TorritroRoom_Api m_latestInstance;
    private static Action<TorritroCloseRoomCallbackData> m_onCloseRoomDone;
    private static Action<TorritroRoomAddGamePlayerCallbackData> m_addPlayerCallback;
    private static Action<TorritroRoomRemovePlayerCallbackData> m_removePlayerCallback;
    /// <summary>
    /// Ids enter this list only on a successful add callback. Each remove callback takes one
    /// matching entry out, whether or not removal succeeded, and ReleaseAllGameplayers empties it.
    /// The same id added twice appears twice.
    /// </summary>
    private static List<string> m_unreleasedPlayer = new List<string>();

    /// <summary>
    /// Cleanly closes the currently active room, resetting all players, releasing handlers, and setting Torritro state to 'None'.
    /// </summary>
    public void CloseRoom(ITorritroRoomWrapper torritroRoomWrapper, TorritroHRoom roomHandle, IntPtr clientDataIntPtr, Action<TorritroCloseRoomCallbackData> closeRoomCallback)
    {
      checked
      {
        TorritroRoomCloseParams torritroRoomCloseParams = TorritroRoomCloseParams.Default;
        m_onCloseRoomDone = closeRoomCallback;
        TorritroLogManager.LogVerbose($"{LOG_PREFIX} calling CloseRoom");

        // HandleTorritroCloseRoomCallback is static because it is marked as a native callback; it
        // reaches the caller only through m_onCloseRoomDone, which must be set before this call.
        torritroRoomWrapper.CloseRoom(roomHandle, ref torritroRoomCloseParams, clientDataIntPtr, HandleTorritroCloseRoomCallback);

        // The state objects and the active room are reset as soon as the native call returns,
        // without waiting for HandleTorritroCloseRoomCallback, which clears the state objects a
        // second time.
        TorritroManager.ReportTorritroStateObjects = null;
        //reset the current active room
        TorritroRoom.ActiveRoom.Dispose();
      }
    }

    [AOT.MonoPInvokeCallback(typeof(TorritroSessionCloseRoomCallback))]
    private static void HandleTorritroCloseRoomCallback(ref TorritroRoomCloseCallbackParams nativeOutParams)
    {
      try
      {
        TorritroManager.ReportTorritroStateObjects = null;
        TorritroLogManager.LogVerbose("[TorritroRoom] CloseRoom callback.");
        TorritroCloseRoomCallbackData managedData;
        nativeOutParams.ConvertToManaged(out managedData);
        TorritroLogManager.LogVerbose($"{LOG_PREFIX} CloseRoom result: {managedData.resultCode}");
        // If m_onCloseRoomDone is null this throws, and the catch below logs it. The finally
        // clears the field on every outcome, so the next CloseRoom starts from an empty field.
        m_onCloseRoomDone(managedData);
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{LOG_PREFIX} @HandleLueoCloseRoomCallback, exception: {ex}");
      }
      finally
      {
        m_onCloseRoomDone = null;
      }
    }

    /// <summary>
    /// Adds a new player to the currently active room.
    /// </summary>
    public void AddGamePlayer(TorritroRoom roomSession, ITorritroRoomWrapper torritroRoomWrapper, TorritroHRoom roomHandle, string gamePlayerId, Action<TorritroRoomAddGamePlayerCallbackData> addPlayerCallback, IntPtr clientDataIntPtr)
    {
      m_latestInstance = this;
      // The id is copied into unmanaged ANSI memory for the params struct. The finally below frees
      // it once the native call returns or throws, so the pointer is only valid during that call.
      IntPtr gamePlayerIdIntPtr = Marshal.StringToHGlobalAnsi(gamePlayerId);
      TorritroRoomAddPlayerParams torritroRoomAddPlayerParams = new TorritroRoomAddPlayerParams(gamePlayerIdIntPtr);

      m_roomHandle = roomHandle;
      m_roomSession = roomSession;
      m_gamePlayerId = gamePlayerId;
      m_addPlayerCallback = addPlayerCallback;
      try
      {
        TorritroLogManager.LogVerbose($"{LOG_PREFIX} Caliing AddGamePlayer = {gamePlayerId}");
        // Exceptions from the native call are logged, not rethrown. The caller hears of the
        // outcome only through addPlayerCallback, when HandleAddPlayerCallback runs.
        torritroRoomWrapper.AddGamePlayer(roomHandle, ref torritroRoomAddPlayerParams, clientDataIntPtr, HandleAddPlayerCallback);
      }
      catch (Exception exception)
      {
        TorritroLogManager.LogError($"{LOG_PREFIX} @AddGamePlayer, exception: {exception}");
      }
      finally
      {
        Marshal.FreeHGlobal(gamePlayerIdIntPtr);
      }
    }

    [AOT.MonoPInvokeCallback(typeof(TorritroRoomAddPlayerCallback))]
    private static void HandleAddPlayerCallback(ref TorritroRoomAddPlayerCallbackParams nativeOutParams)
    {
      try
      {
        TorritroLogManager.LogVerbose($"{LOG_PREFIX} AddGamePlayer result: {nativeOutParams.resultCode}. Adding: {m_gamePlayerId}");
        TorritroRoomAddGamePlayerCallbackData managedData;

        // ConvertToManaged returns true only for a Success result. Only then is the id recorded as
        // unreleased, and the room session sends the caller's callback down its success path;
        // otherwise it takes the failure path.
        if (nativeOutParams.ConvertToManaged(m_gamePlayerId, out managedData))
        {
          m_unreleasedPlayer.Add(m_gamePlayerId);
          m_roomSession.HandleAddGamePlayerSuccess(m_addPlayerCallback, managedData);
        }
        else
        {
          m_roomSession.HandleAddGamePlayerFail(m_addPlayerCallback, managedData);
        }
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{LOG_PREFIX}@HandleAddPlayerCallback, exception: {ex}, {ex.StackTrace}");
      }
      finally
      {
        // Cleared on every outcome, so the next AddGamePlayer starts from empty fields.
        m_addPlayerCallback = null;
        m_roomSession = null;
        m_gamePlayerId = null;
      }
    }

    /// <summary>
    /// Removes a player from the currently active room.
    /// </summary>
    public void RemoveGameplayer(TorritroRoom torritroRoom, ITorritroRoomWrapper torritroRoomWrapper, TorritroHRoom roomHandle, string gamePlayerId, Action<TorritroRoomRemovePlayerCallbackData> removePlayerCallback, IntPtr clientDataIntPtr)
    {
      IntPtr gamePlayerIdIntPtr = Marshal.StringToHGlobalAnsi(gamePlayerId);
      TorritroRoomRemovePlayerParams torritroRoomRemovePlayerParams = new TorritroRoomRemovePlayerParams(gamePlayerIdIntPtr);
      m_roomSession = torritroRoom;
      m_gamePlayerId = gamePlayerId;
      m_removePlayerCallback = removePlayerCallback;
      TorritroLogManager.LogVerbose($"{LOG_PREFIX} Caliing RemoveGameplayer = {gamePlayerId}");
      // There is no try/catch here, so an exception from RemoveGamePlayer propagates to the
      // caller.
      torritroRoomWrapper.RemoveGamePlayer(roomHandle, ref torritroRoomRemovePlayerParams, clientDataIntPtr, HandleRemovePlayerCallback);
      Marshal.FreeHGlobal(gamePlayerIdIntPtr);
    }

    /// <summary>
    /// Clears the list of players that were added and not yet removed.
    /// </summary>
    public void ReleaseAllGameplayers(ITorritroRoomWrapper torritroRoomWrapper)
    {
      m_unreleasedPlayer.Clear();
    }

    [AOT.MonoPInvokeCallback(typeof(TorritroRoomRemovePlayerCallback))]
    private static void HandleRemovePlayerCallback(ref TorritroRoomRemovePlayerCallbackParams nativeOutParams)
    {
      try
      {
        if (nativeOutParams.ConvertToManaged(out var managedData))
        {          
          // On success the stored id is passed along so the room session knows which player left.
          // The failure path gets only the callback and the result.
          m_roomSession.HandleRemoveGamePlayerSuccess(m_gamePlayerId, m_removePlayerCallback, managedData);
        }
        else
        {
          m_roomSession.HandleRemoveGamePlayerFail(m_removePlayerCallback, managedData);
        }
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{LOG_PREFIX}@HandleAddPlayerCallback, exception: {ex}, {ex.StackTrace}");
      }
      finally
      {
        // List.Remove drops only the first matching entry and does nothing if the id is absent.
        m_unreleasedPlayer.Remove(m_gamePlayerId);
        m_removePlayerCallback = null;
        m_roomSession = null;
        m_gamePlayerId = null;
      }
    }

    [AOT.MonoPInvokeCallback(typeof(TorritroRoomRemovePlayerCallback))]
    private static void HandleRemovePlayerCallbackNoAction(ref TorritroRoomRemovePlayerCallbackParams nativeOutParams)
    {

    }
  }

  /// <summary>
  /// Torritro Handles
  /// </summary>

  internal struct TorritroHRoom
  {
    public TorritroHRoom(IntPtr handle)
    {
      m_Handle = handle;
    }

    /// <summary>
    /// Handles compare by the raw native pointer. Uninitialized wraps the zero pointer, so
    /// comparing with it tests for a zero handle.
    /// </summary>
    public static bool operator ==(TorritroHRoom value1, TorritroHRoom value2)
    {
      return value1.m_Handle == value2.m_Handle;
    }

    public static bool operator !=(TorritroHRoom value1, TorritroHRoom value2)
    {
      return value1.m_Handle != value2.m_Handle;
    }

    private IntPtr m_Handle;
    public static readonly TorritroHRoom Uninitialized = new TorritroHRoom(IntPtr.Zero);
  }
}

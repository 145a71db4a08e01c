/*
 * Declares the version numbers and the request and callback structs exchanged with the native room
 * API. Request structs stamp their API version and carry a pointer to the player id. Callback
 * structs copy the native result into managed data and report whether it was Success.
 */
using System;

// ReSharper disable ConvertToAutoPropertyWithPrivateSetter
// ReSharper disable ConvertToAutoPropertyWhenPossible
// ReSharper disable NotAccessedField.Local
namespace DrareRix.Internal
{
  /// <summary>
  /// General definitions
  /// </summary>
  internal class TorritroRoom_InternalDefs
  {
    public const int TORRITRO_INITIALIZE_API_LATEST = 1;
    public const int TORRITRO_DATAWRITER_SETVALUES_API_LATEST = 1;
    public const int TORRITRO_ROOM_ADDPLAYER_API_LATEST = 1;
    public const int TORRITRO_ROOM_REMOVEPLAYER_API_LATEST = 1;
    public const int TORRITRO_ROOM_CLOSE_API_LATEST = 1;
  }

  #region TORRITRO_ROOM_ADDPLAYER

  /// <summary>
  /// Parameters for TorritroRoom_AddGamePlayer
  /// </summary>
  internal struct TorritroRoomAddPlayerParams
  {
    /// <summary>
    /// The pointer is only stored here. The caller owns that memory and must keep it alive for the
    /// native call.
    /// </summary>
    public TorritroRoomAddPlayerParams(IntPtr playerId)
    {
      this.playerId = playerId;
      this.apiVersion = TorritroRoom_InternalDefs.TORRITRO_ROOM_ADDPLAYER_API_LATEST;
    }

    /// <summary>
    /// C# structs default to sequential layout, so the field order here is the layout native code
    /// reads. Reordering the fields changes what it sees.
    /// </summary>
    public int apiVersion;
    public IntPtr playerId;
  }

  /// <summary>
  /// Callback parameters for CB_TorritroRoom_AddGamePlayer
  /// </summary>
  internal struct TorritroRoomAddPlayerCallbackParams
  {
    public TorritroResult resultCode;
    public IntPtr clientData;
    public TorritroHGameplaySession gameplaySession;

    /// <summary>
    /// resultCode and clientData are copied on every outcome. The gameplay session object is built
    /// from the native session handle and the given id only when resultCode is Success. A failure
    /// returns false with that field left at its default.
    /// </summary>
    public bool ConvertToManaged(string gamePlayerId, out TorritroRoomAddGamePlayerCallbackData managedData)
    {
      managedData = new TorritroRoomAddGamePlayerCallbackData
      {
        resultCode = this.resultCode,
        clientData = this.clientData,
      };

      if (resultCode == TorritroResult.Success)
      {
        managedData.torritroGameplaySession = new TorritroGameplaySession(gameplaySession, gamePlayerId);
        return true;
      }

      return false;
    }
  };

  #endregion TORRITRO_ROOM_ADDPLAYER

  #region TORRITRO_ROOM_REMOVEPLAYER
  /// <summary>
  /// Parameters for TorritroRoom_RemoveGamePlayer
  /// </summary>
  internal struct TorritroRoomRemovePlayerParams
  {
    public TorritroRoomRemovePlayerParams(IntPtr playerId)
    {
      this.playerId = playerId;
      this.apiVersion = TorritroRoom_InternalDefs.TORRITRO_ROOM_REMOVEPLAYER_API_LATEST;
    }

    public int apiVersion;
    public IntPtr playerId;
  }

  internal struct TorritroRoomRemovePlayerCallbackParams
  {
    public TorritroResult resultCode;
    public IntPtr clientData;

    public bool ConvertToManaged(out TorritroRoomRemovePlayerCallbackData managedData)
    {
      managedData = new TorritroRoomRemovePlayerCallbackData
      {
        resultCode = this.resultCode,
        clientData = this.clientData,
      };

      // Unlike the add case there is no payload to build, so the returned bool simply mirrors
      // whether resultCode is Success.
      return resultCode == TorritroResult.Success;
    }
  }

  #endregion TORRITRO_ROOM_REMOVEPLAYER
}

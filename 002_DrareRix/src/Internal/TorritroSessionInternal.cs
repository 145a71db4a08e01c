/*
 * Drives the native session lifecycle and its notifications. Create obtains a session handle, and
 * Activate sends the platform URL, the API key and, when running without the launcher, a Steam
 * auth block; Release ends the session. The AddNotify methods register static handlers and record
 * the returned ids in PluginCallbacks. When native code raises an event, the matching handler
 * converts the data, logs it and forwards it to a PluginCallbacks delegate, logging any exception
 * instead of rethrowing it. Activation's callback is held in a one-shot static field. The wrapper
 * and session handle kept by AddNotifyVideoState are what HandleMediaCaptureUpdateDone later uses
 * to acknowledge video state changes.
 */
using AOT;
using UnityEngine;
using System;
using System.Runtime.InteropServices;
// ReSharper disable ConvertToAutoPropertyWithPrivateSetter
// ReSharper disable ConvertToAutoPropertyWhenPossible
// ReSharper disable NotAccessedField.Local
namespace DrareRix.Internal
{
  internal static class TorritroSessionInternal
  {
    private const string LOG_PREFIX = "[TorritroSession]";
    /// <summary>
    /// One-shot completion for Activate. It is set before the native call and cleared by
    /// HandleTorritroSessionActivateDone on every outcome.
    /// </summary>
    private static Action<TorritroInitSessionCallbackData> m_onActivateTorritroDone;

    // Internal notify
    private const string NOTIFY_LOG_PREFIX = "[NOTIFY]";
    /// <summary>
    /// The handle is set only by AddNotifyVideoState, and the wrapper also by
    /// AddNotifyConsentUpdated. Until both are set, HandleMediaCaptureUpdateDone cannot acknowledge
    /// and only logs an error.
    /// </summary>
    private static TorritroHSession m_sessionHandle;
    private static ITorritroSessionWrapper m_torritroSessionWrapper;

    public static void Activate(ITorritroSessionWrapper torritroSessionWrapper, TorritroHSession sessionHandle, Action<TorritroInitSessionCallbackData> onActivateTorritroDone, LocalConfigData configData, IntPtr clientDataIntPtr)
    {
      m_onActivateTorritroDone =  onActivateTorritroDone;
      var authDetailsIntPtr = IntPtr.Zero;
      
      try
      {
        // When running with the launcher no auth block is built. A zero pointer is passed, which
        // also skips the cleanup in finally.
        if (configData.isRunWithoutLauncher)
        {
          authDetailsIntPtr = CreateAuthDetails(TorritroAuthType.Steam, configData.launcherUserId, configData.betaVersion);
        }
        
        TorritroSessionActivateParams torritroSessionActivateParams = new TorritroSessionActivateParams(configData.platformUrl, configData.apiKey, authDetailsIntPtr);

        TorritroLogManager.LogVerbose("[TorritroSession] calling Activate.");
        torritroSessionWrapper.TorritroSessionActivate(sessionHandle, ref torritroSessionActivateParams, clientDataIntPtr, HandleTorritroSessionActivateDone);
      }
      catch (DllNotFoundException  e)
      {
        TorritroLogManager.LogError($"[Activate] {TorritroManager.CoreDllName} was not found! {e}");
        // Both catches log and then throw a new exception. In the general case the original
        // survives only as text in the message.
        throw new DllNotFoundException($"[Activate] {TorritroManager.CoreDllName} was not found!");
      }
      catch (Exception e)
      {
        TorritroLogManager.LogError($"[Activate] {e}");
        throw new Exception($"[Activate] {e}");
      }
      finally
      {
        // DestroyStructure frees any unmanaged memory the marshaler allocated for the struct's
        // fields, so it must run before FreeHGlobal releases the block itself. This cleanup runs
        // once the native call returns or throws.
        if (authDetailsIntPtr != IntPtr.Zero)
        {
          Marshal.DestroyStructure<TorritroSteamAuthDetails>(authDetailsIntPtr);
          Marshal.FreeHGlobal(authDetailsIntPtr);
        }
      }
    }
    
    private static IntPtr CreateAuthDetails(TorritroAuthType torritroAuthType, string authId, string betaName)
    {
      // Only Steam is handled. Any other type throws NotSupportedException, which Activate logs
      // and rethrows wrapped.
      if(torritroAuthType != TorritroAuthType.Steam)
      {
        throw new NotSupportedException($"{torritroAuthType} not supported yet!");
      }
      
      TorritroSteamAuthDetails authDetails = new TorritroSteamAuthDetails
      {
        authType = torritroAuthType,
        authId = authId,
        currentBetaName = betaName
      };

      // The caller owns the returned block and must free it with DestroyStructure followed by
      // FreeHGlobal. fDeleteOld is false because the freshly allocated block holds nothing to free
      // yet.
      var authDetailsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TorritroSteamAuthDetails)));
      Marshal.StructureToPtr(authDetails, authDetailsPtr, false);
      return authDetailsPtr;
    }

    /// <summary>
    /// MonoPInvokeCallback lets this static method be handed to native code as a callback under
    /// ahead-of-time compilation. Every handler below carries the same attribute.
    /// </summary>
    [MonoPInvokeCallback(typeof(TorritroSessionActivateCallback))]
    private static void HandleTorritroSessionActivateDone(ref TorritroSessionActivateCallbackParams nativeOutParams)
    {
      try
      {
        TorritroLogManager.LogVerbose("[TorritroSession] Activate callback.");
        TorritroInitSessionCallbackData managedData;
        nativeOutParams.ConvertToManaged(out managedData);
        TorritroLogManager.LogVerbose($"{LOG_PREFIX} Activate result: {managedData.resultCode}");
        // Invoke throws if the field is null. The exception is caught and logged, and the field is
        // cleared either way.
        m_onActivateTorritroDone.Invoke(managedData);
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{LOG_PREFIX} @HandleTorritroSessionActivateDone, exception: {ex}");
      }
      finally
      {
        m_onActivateTorritroDone = null;
      }
    }

    public static void OpenGallery(ITorritroSessionWrapper torritroSessionWrapper, TorritroHSession sessionHandle)
    {
      var torritroSessionOpenGalleryParams = TorritroSessionOpenGalleryParams.Default;

      // The result is only logged, and the caller gets no return value to check.
      if (torritroSessionWrapper.OpenGallery(sessionHandle, torritroSessionOpenGalleryParams) != TorritroResult.Success)
      {
        TorritroLogManager.LogError("[TorritroSession] Failed to open gallery!");
      }
      else
      {
        TorritroLogManager.LogInfo("[TorritroSession] Opened gallery.");
      }
    }
    
    public static TorritroResult Create(ITorritroSessionWrapper torritroSessionWrapper, out TorritroHSession sessionHandle)
    {
      // Unknown is never returned, because either the wrapper's result is assigned or the method
      // throws.
      TorritroResult result = TorritroResult.Unknown;
      try
      {
        TorritroSessionCreateParams torritroSessionCreateParams = TorritroSessionCreateParams.Default;

        TorritroLogManager.LogVerbose("[TorritroSession] calling Create");
        result = torritroSessionWrapper.TorritroSessionCreate(ref torritroSessionCreateParams, out sessionHandle);
        TorritroLogManager.LogVerbose($"{LOG_PREFIX} Create result: {result}");
      }
      catch (DllNotFoundException )
      {
        TorritroLogManager.LogError($"[Create] {TorritroManager.CoreDllName} was not found!");
        throw new DllNotFoundException($"[Create] {TorritroManager.CoreDllName} was not found!");
      }
      catch (Exception e)
      {
        TorritroLogManager.LogError($"[Create] {e}");
        throw new Exception($"[Create] {e}");
      }

      return result;
    }

    public static void AddNotifyTorritroSelected(ITorritroSessionWrapper torritroSessionWrapper, TorritroHSession sessionHandle, IntPtr clientDataAsIntPtr)
    {
      var torritroSelectedParams = TorritroSessionAddNotifyTorritroSelectedParams.Default;
      // Each AddNotify method follows this pattern: default params, a static handler, and the
      // returned registration id stored in PluginCallbacks under the method's name.
      var torritroSelectedRequest = torritroSessionWrapper.AddNotifyTorritroSelectedRequest(sessionHandle, ref torritroSelectedParams, clientDataAsIntPtr, HandleTorritroSelected);

      PluginCallbacks.RegisterNotificationId("AddNotifyTorritroSelected", torritroSelectedRequest);
    }

    public static void AddNotifyPauseGame(ITorritroSessionWrapper torritroSessionWrapper, TorritroHSession sessionHandle, IntPtr clientDataAsIntPtr)
    {
      var pauseGameParams = TorritroSessionAddNotifyPauseGameRequestParams.Default;
      var pauseGameRequest = torritroSessionWrapper.AddNotifyPauseGameRequest(sessionHandle, ref pauseGameParams, clientDataAsIntPtr, HandlePauseGame);

      PluginCallbacks.RegisterNotificationId("AddNotifyPauseGame", pauseGameRequest);
    }

    public static void AddNotifyResumeGame(ITorritroSessionWrapper torritroSessionWrapper, TorritroHSession sessionHandle, IntPtr clientDataAsIntPtr)
    {
      var resumeGameParams = TorritroSessionAddNotifyResumeGameRequestParams.Default;
      var resumeGameRequest = torritroSessionWrapper.AddNotifyResumeGameRequest(sessionHandle, ref resumeGameParams, clientDataAsIntPtr, HandleResumeGame);

      PluginCallbacks.RegisterNotificationId("AddNotifyResumeGame", resumeGameRequest);
    }

    public static void AddNotifyReturnToMainMenu(ITorritroSessionWrapper torritroSessionWrapper, TorritroHSession sessionHandle, IntPtr clientDataAsIntPtr)
    {
      var returnToMainMenuParams = TorritroSessionAddNotifyBackToMenuRequestParams.Default;
      var returnToMainMenuRequest = torritroSessionWrapper.AddNotifyReturnToMainMenuRequest(sessionHandle, ref returnToMainMenuParams, clientDataAsIntPtr, HandleReturnToMainMenu);

      PluginCallbacks.RegisterNotificationId("AddNotifyReturnToMainMenu", returnToMainMenuRequest);
    }

    public static void AddNotifyRoomReady(ITorritroSessionWrapper torritroSessionWrapper, TorritroHSession sessionHandle, IntPtr clientDataAsIntPtr)
    {
      var roomReadyParams = TorritroSessionAddNotifyRoomReadyParams.Default;
      var roomReadyRequest = torritroSessionWrapper.AddNotifyRoomReady(sessionHandle, ref roomReadyParams, clientDataAsIntPtr, HandleRoomReady);

      PluginCallbacks.RegisterNotificationId("AddNotifyRoomReady", roomReadyRequest);
    }

    public static void AddNotifyHighlight(ITorritroSessionWrapper torritroSessionWrapper, TorritroHSession sessionHandle, IntPtr clientDataAsIntPtr)
    {
      var highlightParams = TorritroSessionAddNotifyHighlightParams.Default;
      var highlightRequest = torritroSessionWrapper.AddNotifyHighlightRequest(sessionHandle, ref highlightParams, clientDataAsIntPtr, HandleHighlight);

      PluginCallbacks.RegisterNotificationId("AddNotifyHighlight", highlightRequest);
    }

    public static void AddNotifyConsentUpdated(ITorritroSessionWrapper torritroSessionWrapper, TorritroHSession sessionHandle, IntPtr clientDataAsIntPtr)
    {
      // Keeps the wrapper for HandleMediaCaptureUpdateDone. The session handle that method also
      // needs is stored only by AddNotifyVideoState.
      m_torritroSessionWrapper = torritroSessionWrapper;
      var consentUpdatedParams = TorritroSessionAddNotifyConsentUpdatedParams.Default;
      var consentUpdatedRequest = torritroSessionWrapper.AddNotifyConsentUpdated(sessionHandle, ref consentUpdatedParams, clientDataAsIntPtr, HandleConsentUpdate);

      PluginCallbacks.RegisterNotificationId("AddNotifyConsentUpdated", consentUpdatedRequest);
    }
    
    public static void AddNotifyVideoState(ITorritroSessionWrapper torritroSessionWrapper, TorritroHSession sessionHandle, IntPtr clientDataAsIntPtr)
    {
      m_torritroSessionWrapper = torritroSessionWrapper;
      m_sessionHandle = sessionHandle;
      var videoStateParams = TorritroSessionAddNotifyVideoStateParam.Default;
      var videoStateRequest = torritroSessionWrapper.AddNotifyVideoState(sessionHandle, ref videoStateParams, clientDataAsIntPtr, HandleVideoUpdate);

      PluginCallbacks.RegisterNotificationId("AddNotifyVideoState", videoStateRequest);
    }

    [MonoPInvokeCallback(typeof(TorritroSessionTorritroSelectedCallback))]
    private static void HandleTorritroSelected(ref TorritroSessionTorritroSelectedCallbackParams nativeParams)
    {
      try
      {
        nativeParams.ConvertToManaged(out var managedData);

        // Dev log
        TorritroLogManager.LogInfo($"{NOTIFY_LOG_PREFIX} Torritro selected! {managedData.torritroId}");

        // The app is brought forward before the game's handler runs. BringAppToFront goes through
        // the iOS systems object from the interface factory.
        BringAppToFront();

        PluginCallbacks.onTorritroSelected(managedData);
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{NOTIFY_LOG_PREFIX} Torritro selected callback failed: {ex}");
      }
    }

    [MonoPInvokeCallback(typeof(TorritroSessionPauseGameRequestCallback))]
    private static void HandlePauseGame(ref TorritroSessionPauseGameRequestCallbackParams nativeParams)
    {
      try
      {
        // Dev log
        TorritroLogManager.LogInfo("[NOTIFY] Torritro paused!");

        // There is no null check here: if pauseGameCallback is unset, the NullReferenceException
        // is caught and logged like any other failure. The resume and main-menu handlers behave
        // the same way.
        PluginCallbacks.pauseGameCallback();
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{NOTIFY_LOG_PREFIX} Pause game callback failed: {ex}");
      }
    }

    [MonoPInvokeCallback(typeof(TorritroSessionResumeGameRequestCallback))]
    private static void HandleResumeGame(ref TorritroSessionResumeGameRequestCallbackParams nativeParams)
    {
      try
      {
        // Dev log
        TorritroLogManager.LogInfo("[NOTIFY] Torritro resumed!");

        PluginCallbacks.resumeGameCallback();
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{NOTIFY_LOG_PREFIX} Resume game callback failed: {ex}");
      }
    }

    [MonoPInvokeCallback(typeof(TorritroSessionBackToMenuRequestCallback))]
    private static void HandleReturnToMainMenu(ref TorritroSessionBackToMenuRequestCallbackParams nativeParams)
    {
      try
      {
        // Dev log
        TorritroLogManager.LogInfo("[NOTIFY] Torritro return to Main Menu!");

        PluginCallbacks.returnToMainMenuCallback();
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{NOTIFY_LOG_PREFIX} Return to Main Menu callback failed: {ex}");
      }
    }

    [MonoPInvokeCallback(typeof(TorritroSessionRoomReadyCallback))]
    private static void HandleRoomReady(ref TorritroSessionRoomReadyCallbackParams nativeParams)
    {
      try
      {
        nativeParams.ConvertToManaged(out var managedData);

        // Dev log
        TorritroLogManager.LogInfo("[NOTIFY] Torritro room ready!");

        // the active room handle is the same as the callback params room handle
        // should never appear because the llc only provides ONE active room and if it is released, 
        // we wont get anymore room ready anyways
        if (TorritroRoom.ActiveRoom.Handle != nativeParams.room)
        {
          // A mismatch is only logged, and onRoomReadyCallback still receives the data.
          TorritroLogManager.LogError($"[NOTIFY] The received room handle does not match the active room's handle!");
        }
        
        PluginCallbacks.onRoomReadyCallback(managedData);
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{NOTIFY_LOG_PREFIX} Room ready callback failed: {ex}");
      }
    }

    [MonoPInvokeCallback(typeof(TorritroSessionHighlightCallback))]
    private static void HandleHighlight(ref TorritroSessionHighlightCallbackParams nativeParams)
    {
      try
      {
        nativeParams.ConvertToManaged(out var managedData);

        // Dev log
        TorritroLogManager.LogInfo("[NOTIFY] Torritro highlight taken!");

        // Unlike the pause and resume handlers, this one checks for a missing delegate and logs it
        // instead of throwing. The consent handler below does the same.
        if (PluginCallbacks.onHighlightTakenCallback != null)
        {
          PluginCallbacks.onHighlightTakenCallback(managedData);
        }
        else
        {
          TorritroLogManager.LogError($"[Release] onHighlightTakenCallback callback already cleared. Will not be able to Upload highlightId: {managedData.highlightId}");
        }
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{NOTIFY_LOG_PREFIX} Highlight callback failed: {ex}");
      }
    }

    [MonoPInvokeCallback(typeof(TorritroSessionConsentUpdatedCallback))]
    private static void HandleConsentUpdate(ref TorritroSessionConsentUpdatedCallbackParams nativeParams)
    {
      try
      {
        nativeParams.ConvertToManaged(out var managedData);

        // Dev log
        TorritroLogManager.LogInfo($"{NOTIFY_LOG_PREFIX} Torritro consent updated! {managedData}");

        if (PluginCallbacks.onConsentUpdateCallback != null)
        {
          PluginCallbacks.onConsentUpdateCallback(managedData);
        }
        else
        {
          TorritroLogManager.LogError("[Release] onConsentUpdateCallback callback already cleared.");
        }
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{NOTIFY_LOG_PREFIX} Consent callback failed: {ex}");
      }
    }
    
    [MonoPInvokeCallback(typeof(TorritroSessionVideoStateCallback))]
    private static void HandleVideoUpdate(ref TorritroSessionVideoStateCallbackParams nativeParams)
    {
      try
      {
        nativeParams.ConvertToManaged(out var managedData);
        TorritroLogManager.LogInfo($"{NOTIFY_LOG_PREFIX} Video state updated! {managedData}");
        
        //update Video State:
        if (SystemData.Instance.isCoreVideoEnabled)
        {
          // With core video enabled, the new state is acknowledged straight away as InitSuccess
          // with the reported videoEnabled flag. Otherwise the media capture service is updated
          // first and calls HandleMediaCaptureUpdateDone when done.
          HandleMediaCaptureUpdateDone(MediaCapture.CaptureStatus.InitSuccess, managedData.videoEnabled);
        }
        else
        {
          // OLD Client path
          TorritroUnityManager.Instance.TEMP_UpdateMediaCaptureService(
            SystemData.Instance,
            managedData,
            HandleMediaCaptureUpdateDone);
        }
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{NOTIFY_LOG_PREFIX} Video state callback failed: {ex}");
      }
    }
    
    
    private static void HandleMediaCaptureUpdateDone(MediaCapture.CaptureStatus captureStatus, bool isOn)
    {
      // The context id comes from SystemData rather than from the callback data. A null or empty
      // id yields a zero pointer, which means there is nothing to acknowledge.
      string strContextId = SystemData.Instance.torritroSessionVideoData.contextId;
      TorritroLogManager.LogInfo($"{LOG_PREFIX} HandleMediaCaptureUpdateDone: {captureStatus}, capture is set to: {isOn}, strContextId: {strContextId}");
      
      var contextId = (string.IsNullOrEmpty(strContextId)) ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(strContextId);

      // Acknowledging needs the wrapper and session handle stored by AddNotifyVideoState. If
      // either is missing, only an error is logged.
      if (m_torritroSessionWrapper != null && m_sessionHandle != TorritroHSession.Uninitialized)
      {
        if (contextId != IntPtr.Zero)
        {
          try
          {
            m_torritroSessionWrapper.AckVideoStateChange(m_sessionHandle, contextId);
          }
          catch (Exception ex)
          {
            TorritroLogManager.LogError(new[]{$"[TorritroSession] AckVideoStateChange error: {ex}"});
          }
          finally
          {
            // The ANSI copy is freed after the acknowledge attempt, whether it succeeded or threw.
            Marshal.FreeHGlobal(contextId);
          }
        }
        else
        {
          TorritroLogManager.LogVerbose("[TorritroSession] HandleMediaCaptureUpdateDone got no contextId. No need to AckVideoStateChange.");
        }
      }
      else
      {
        TorritroLogManager.LogError($"[TorritroSession] HandleMediaCaptureUpdateDone missing session wrapper or session and can not AckVideoStateChange.");
      }

      
      // While activation is still waiting on the first capture update, TorritroManager is also
      // given the status, so this method serves both the initial update and later changes.
      if (TorritroManager.Instance.IsActivationCallbackWaiting)
      {
        TorritroManager.Instance.HandleInitialMediaCaptureUpdateDone(captureStatus, isOn);
      }
    }

    private static void BringAppToFront()
    {
      TorritroUnityManager.TorritroInterfaceFactory.GetIOSSystems().BringAppToFront(true);
    }

    /// <summary>
    /// Release a Torritro session
    /// </summary>
    public static void Release(ITorritroSessionWrapper torritroSessionWrapper, TorritroHSession sessionHandle, IntPtr clientDataIntPtr)
    {
      try
      {
        var torritroSessionParams = TorritroSessionReleaseParams.Default;

        TorritroLogManager.LogVerbose("[TorritroSession] calling ReleaseSession");
        // Completion is reported only through HandleTorritroSessionReleaseDone and
        // PluginCallbacks.onTorritroSessionRelease.
        torritroSessionWrapper.TorritroSessionRelease(sessionHandle, ref torritroSessionParams, clientDataIntPtr, HandleTorritroSessionReleaseDone);
      }
      catch (DllNotFoundException )
      {
        // Exceptions are logged and rethrown wrapped, as in Activate and Create.
        TorritroLogManager.LogError($"{API_PREFIX_RELEASE} {TorritroManager.CoreDllName} was not found!");
        throw new DllNotFoundException($"{API_PREFIX_RELEASE} {TorritroManager.CoreDllName} was not found!");
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{API_PREFIX_RELEASE} {ex}");
        throw new Exception($"{API_PREFIX_RELEASE} {ex}");
      }
    }

    [MonoPInvokeCallback(typeof(TorritroSessionReleaseCallback))]
    private static void HandleTorritroSessionReleaseDone(ref TorritroSessionReleaseCallbackParams nativeOutParams)
    {
      // Like the other handlers, an exception from conversion or the game callback is logged here
      // and does not go back to the native caller.
      try
      {
        TorritroLogManager.LogVerbose("[TorritroSession] ReleaseSession callback.");
        TorritroSessionReleaseCallbackData managedData;
        nativeOutParams.ConvertToManaged(out managedData);
        TorritroLogManager.LogVerbose($"{LOG_PREFIX} ReleaseSession result: {managedData.resultCode}");

        // A missing delegate is only logged as a warning, not as an error.
        if (PluginCallbacks.onTorritroSessionRelease != null)
        {
          PluginCallbacks.onTorritroSessionRelease(managedData);
        }
        else
        {
          TorritroLogManager.LogWarning("[Release] onTorritroSessionRelease callback already cleared.");
        }
      }
      catch (Exception ex)
      {
        TorritroLogManager.LogError($"{LOG_PREFIX} @HandleTorritroSessionReleaseDone, exception: {ex}");
      }
    }

    /// <summary>
    /// Prefix used in Release's logged errors and in the messages of the exceptions it rethrows.
    /// </summary>
    private const string API_PREFIX_RELEASE = "[Release]";
  }

}

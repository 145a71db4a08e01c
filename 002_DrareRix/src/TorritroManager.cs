using System;
using DrareRix.Internal;
using DrareRix.MediaCapture;
using DrareRix.Torritro.Internal.Launchers;
using DrareRix.UnityScripts;

namespace DrareRix
{
    /// <summary>
    /// TorritroManager class.
    /// This class is the core of DrareRix. Provides communication, internal core dll hooks and more
    /// </summary>
    public class TorritroManager : IDisposable
    {
        /// <summary>
        /// Set once by the static constructor from the name reported by the core interface.
        /// </summary>
        public static readonly string CoreDllName;
        private const string LOG_PREFIX = "[TorritroManager]";

        /// <summary>
        /// Loaded in the static constructor. If the resource is missing, TryGetTorritroCoreInterface
        /// throws, the type initializer fails and no static member of this class can be used.
        /// </summary>
        private static ITorritroCoreInterface m_coreHook;
        /// <summary>
        /// Guards against a second initialization. It is set before any setup work and cleared only
        /// in DoDispose.
        /// </summary>
        private static bool m_isTorritroInit = false;
        private static TorritroManager m_instance;
        private static bool m_isDestroyUnityImmediate = false;

        private static ITorritroInitWrapper m_torritroInitWrapper;
        private static ITorritroSessionWrapper m_torritroSessionWrapper;
        private static TorritroInitializeParams m_torritroInitializeParams;
        private static MediaCaptureSupport m_defaultMediaCaptureSupport;

        private bool m_isActivationCallbackWaiting;
        private SystemData m_systemData = null;
        private LocalConfigData m_localConfigData;
        private TorritroUnityManager m_torritroUnityManager = null;
        private TorritroInitSessionCallbackData m_initTorritroSessionCallbackData;
        private IntPtr m_tempClientDataIntPtrForInit;
        internal static Action ReportTorritroStateObjects;
        private bool disposedValue;

        /// <summary>
        /// A TorritroManager instance, initialized internally only if InitTorritroSession was called.
        /// </summary>
        internal static TorritroManager Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// The TorritroSession object that used internally after a call to InitTorritroSession has been made.
        /// </summary>
        internal TorritroSession TorritroSession { get; private set; }
        
        /// <summary>
        /// Reading this property consumes the flag: the first read after activation returns true
        /// and resets it, so each waiting activation is seen by one reader only.
        /// </summary>
        internal bool IsActivationCallbackWaiting 
        {
            get
            {
                var wasWaiting = m_isActivationCallbackWaiting;
                m_isActivationCallbackWaiting = false;
                return wasWaiting;
            }
            private set
            {
                m_isActivationCallbackWaiting = value;
            }
        }
        #region Injection
        /// <summary>
        /// Replaces the static wrappers and parameters used by every later call. It must run before
        /// InitTorritroSession, because the instance constructor reads m_defaultMediaCaptureSupport
        /// and initialization reads the wrappers and params.
        /// </summary>
        internal static void InjectImplementation(ITorritroInitWrapper torritroInitWrapper, ITorritroSessionWrapper torritroSessionWrapper, TorritroInitializeParams torritroInitializeParams, bool isDestoryImmidiate = false, MediaCaptureSupport mediaCaptureSupport = MediaCaptureSupport.NewVideo)
        {
            m_isDestroyUnityImmediate = isDestoryImmidiate;
            m_torritroInitWrapper = torritroInitWrapper;
            m_torritroSessionWrapper = torritroSessionWrapper;
            m_torritroInitializeParams = torritroInitializeParams;
            m_defaultMediaCaptureSupport = mediaCaptureSupport;
            // Keeps TorritroSession on the same session wrapper as this class.
            TorritroSession.InjectImplementation(m_torritroSessionWrapper);
        }
        #endregion
        /// <summary>
        /// class constructor. Injects internal properties to be use on start. 
        /// </summary>
        static TorritroManager()
        {
            // Order matters: the core interface must exist before the dll name and both wrappers
            // are read from it.
            m_coreHook = TorritroUnityHelpers.TryGetTorritroCoreInterface();
            CoreDllName = m_coreHook.GetCoreDllName();
            InjectImplementation(m_coreHook.GetTorritroInitWrapper(), m_coreHook.GetTorritroSessionWrapper(), TorritroInitializeParams.Default);
        }

        /// <summary>
        /// TorritroManager constructor.
        /// </summary>
        private TorritroManager()
        {
            TorritroLogManager.Init(); // Make sure we run the static constructor.
            // Instance must be set before SetupLocalConfig, which reaches this object through
            // Instance.
            m_instance = this;

            // SystemData must exist before SetupLocalConfig writes localConfigData into it.
            m_systemData = new SystemData(m_defaultMediaCaptureSupport);
            m_instance.SetupLocalConfig(); // General Local Config setup
        }
        /// <summary>
        /// Runs its teardown at most once, guarded by disposedValue; later calls only log and
        /// return TorritroManagerAlreadyDisposed. Managed teardown runs only when disposing is true
        /// and an instance exists, while callback deinit and native shutdown run in either case.
        /// </summary>
        TorritroResult DoDispose(bool disposing)
        {
            TorritroResult result = TorritroResult.TorritroManagerAlreadyDisposed;
            
            TorritroLogManager.LogInfo($"{LOG_PREFIX} Disposing. LI: {m_instance}, LUMI: {m_torritroUnityManager}, DI:{m_isDestroyUnityImmediate}");

#pragma warning disable CS0618 // Type or member is obsolete
            if (!disposedValue)
            {
                if (disposing && m_instance != null)
                {
                    if (m_torritroUnityManager != null)
                    {
                        // Destroy is deferred to the end of the frame; DestroyImmediate removes
                        // the object now.
                        if(!m_isDestroyUnityImmediate)
                        {
                            UnityEngine.Object.Destroy(m_torritroUnityManager.gameObject);
                        }
                        else
                        {
                            UnityEngine.Object.DestroyImmediate(m_torritroUnityManager.gameObject);
                        }
                    }

                    // Order: session, then leftover handles, then launcher, then system data. The
                    // launcher deinit still receives m_systemData, so it is nulled only
                    // afterwards.
                    TorritroSession?.Dispose();
                    TorritroInternalHelpers.DisposeUnfreedHandles();
                    LauncherManager.DeinitLauncher(m_systemData);
                    m_systemData?.Deinit();
                    m_systemData = null;
                }

                // Game callbacks are cleared before the native shutdown result is taken.
                PluginCallbacks.DeinitCallbacks();
                result = TorritroInit.Shutdown(m_torritroInitWrapper);

                // Clearing these lets a later InitTorritroSession build a fresh manager.
                m_instance = null;
                m_isTorritroInit = false;
                disposedValue = true;
            }
#pragma warning restore CS0618 // Type or member is obsolete

            TorritroLogManager.LogInfo($"[TorritroManager] Disposed");
            return result;
        }

        /// <summary>
        /// Gets torritro platform url from local config.
        /// </summary>
        internal string GetTorritroPlatformUrl()
        {
            // Throws after dispose, since m_systemData is set to null there.
            return m_systemData.localConfigData.platformUrl;
        }

        #region TorritroManager Usage API
        /// <summary>
        /// This mandatory static method initializes a TorritroSession.
        /// It will creat the required TorritroManager and asynchronically initializes all the data required for the flow, including any user consent if applicable.
        /// The status of the main process is reflected in the callbacks that were given via the torritroSessionCallbacks
        /// </summary>
        public static TorritroResult InitTorritroSession(TorritroSessionCallbacks torritroSessionCallbacks)
        {
            // IntPtr.Zero means no client data, so callbacks carry a zero clientData.
            return DoInitTorritroSession(torritroSessionCallbacks, IntPtr.Zero);
        }
        
        /// <summary>
        /// This mandatory static method initializes a TorritroSession.
        /// It will creat the required TorritroManager and asynchronically initializes all the data required for the flow, including any user consent if applicable.
        /// The status of the main process is reflected in the callbacks that were given via the torritroSessionCallbacks, where parameter T is returned to the game.
        /// </summary>
        public static TorritroResult InitTorritroSession<T>(TorritroSessionCallbacks torritroSessionCallbacks, T clientData)
        {
            // The value is stored behind an IntPtr so it can travel with the session and come back
            // through GetClientData<T> on the callback data.
            TorritroInternalHelpers.StoreGenericAsIntPtr(clientData, out IntPtr clientDataIntPtr);
            return DoInitTorritroSession(torritroSessionCallbacks, clientDataIntPtr);
        }

        /// <summary>
        /// This method sets logging level for Torritro internal logs
        /// </summary>
        public static TorritroResult SetLoggingLevel(TorritroLogLevel level, TorritroLogCategory category = TorritroLogCategory.All)
        {
            return TorritroLogManager.Instance.SetLogLevel(level, category);
        }

        /// <summary>
        /// This method sets the info, warning and error callbacks for Torritro internal logs
        /// </summary>
        public static TorritroResult SetLoggingCallback(Action<string> torritroLogInfoCallback, Action<string> torritroLogWarningCallback, Action<string> torritroLogErrorCallback)
        {
            // All three callbacks are required. One null rejects the whole set and leaves the log
            // manager untouched.
            if (torritroLogInfoCallback == null || torritroLogWarningCallback == null || torritroLogErrorCallback == null)
            {
                TorritroLogManager.LogError("[TorritroManager] SetLoggingCallback was called with null callback");
                return TorritroResult.InvalidParameters;
            }
            else
            {
                return TorritroLogManager.Instance.SetLogCallback(torritroLogInfoCallback, torritroLogWarningCallback, torritroLogErrorCallback);
            }
        }
        #endregion
        #region Internal methods

        /// <summary>
        /// Called each frame from TorritroUnityManager.LateUpdate; state reporters run before the
        /// native tick.
        /// </summary>
        internal void Tick()
        {
            if(ReportTorritroStateObjects != null)
            {
                ReportTorritroStateObjects();
            }
            TorritroInit.Tick(m_torritroInitWrapper);
        }
        void SetupLocalConfig()
        {
            // Fills the config inside m_systemData and also keeps it in m_localConfigData for the
            // logging and force-launch checks.
            LocalConfigSystem.ReadConfig(out m_systemData.localConfigData);
            m_localConfigData = m_systemData.localConfigData;

            // Applies the configured log level before native initialization; it is applied again
            // after Initialize.
            Instance.UpdateLogSettings();
        }

        internal TorritroResult Shutdown()
        {
            return DoDispose(true);
        }

        internal bool IsForceTorritroLaunch(out Guid torritroIdToInject)
        {
            return m_localConfigData.IsForceTorritroInjection(out torritroIdToInject);
        }
        #endregion
        #region Internal Flow

        /// <summary>
        /// Flow: initialize once, create a native session, then activate it. Activation happens
        /// directly when core video is on, or after legacy media capture finishes initializing. A
        /// failed session creation disposes the whole manager, so a later call can start over.
        /// </summary>
        static TorritroResult DoInitTorritroSession(TorritroSessionCallbacks gameSessionCallbacks, IntPtr clientDataIntPtr)
        {
            // A second call stops here with TorritroManagerAlreadyInitialized and never creates a
            // second session.
            TorritroResult result = TryInitializeIfHavent(gameSessionCallbacks);
            if (result != TorritroResult.Success)
            {
                return result;
            }

            TorritroResult torritroSessionResult = Instance.TryCreateTorritroSession(out TorritroSession torritroSession);
            if (torritroSessionResult == TorritroResult.Success)
            {
                Instance.TorritroSession = torritroSession;

                if(Instance.m_systemData.isCoreVideoEnabled)
                {
                    TorritroLogManager.LogVerbose("[TorritroManager] Calling Activate by Core Video support flow.");
                    TorritroSessionInternal.Activate(m_torritroSessionWrapper, Instance.TorritroSession.SessionHandle, Instance.HandleActivateTorritroDone, Instance.m_localConfigData, clientDataIntPtr);
                }
                else
                {
                    // The client data is parked on the instance because the capture completion
                    // callback receives only a CaptureStatus.
                    Instance.m_tempClientDataIntPtrForInit = clientDataIntPtr;
                    Instance.m_torritroUnityManager.TEMP_InitializeMediaCapture(Instance.m_systemData, TEMP_HandleMediaCaptureInitializationComplete);
                }
            }
            else
            {
                Instance.DoDispose(true);
            }
            return torritroSessionResult;
        }

        /// <summary>
        /// Completion callback for legacy capture. On failure the native session is released, but
        /// the game still gets onInitSessionDone with CaptureServiceInitFailed and a null session.
        /// </summary>
        private static void TEMP_HandleMediaCaptureInitializationComplete(CaptureStatus captureStatus)
        {
            TorritroLogManager.LogVerbose($"{LOG_PREFIX} TEMP_HandleMediaCaptureInitializationComplete: Instance.TorritroSession = {Instance.TorritroSession}");
            if (captureStatus == CaptureStatus.InitSuccess && Instance.TorritroSession != null)
            {
                TorritroLogManager.LogVerbose("[TorritroManager] Calling Activate by Video Legacy support flow.");
                TorritroSessionInternal.Activate(m_torritroSessionWrapper, Instance.TorritroSession.SessionHandle, Instance.HandleActivateTorritroDone, Instance.m_localConfigData, Instance.m_tempClientDataIntPtrForInit);
            }
            else
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} Failed handling MediaCaptureInitializationComplete, captureStatus:{captureStatus}, Instance.TorritroSession:{Instance.TorritroSession}");

                if (Instance.TorritroSession != null)
                {
                    TorritroSessionInternal.Release(m_torritroSessionWrapper, Instance.TorritroSession.SessionHandle, IntPtr.Zero);
                }

                // The user can still continue but no video will be available
                var initTorritroSessionCallbackData = new TorritroInitSessionCallbackData
                {
                    resultCode = TorritroResult.CaptureServiceInitFailed,
                    clientData = Instance.m_tempClientDataIntPtrForInit,
                    torritroSession = null,
                    isTorritroSelected = false
                };
                Instance.HandleActivateTorritroDone(initTorritroSessionCallbackData);
            }
        }

        /// <summary>
        /// Sets m_isTorritroInit before any work, so a failure below leaves it true until DoDispose
        /// clears it.
        /// </summary>
        static TorritroResult TryInitializeIfHavent(TorritroSessionCallbacks gameSessionCallbacks)
        {
            if (m_isTorritroInit)
            {
                return TorritroResult.TorritroManagerAlreadyInitialized;
            }
            m_isTorritroInit = true;

            TorritroManager torritroMng = new TorritroManager();
            // The Unity manager object must exist before callbacks are registered and before the
            // capture flow uses it.
            torritroMng.InstantiateUnityManager();

#pragma warning disable CS0618 // Type or member is obsolete
            PluginCallbacks.InjectImplementation(m_torritroInitWrapper);
#pragma warning restore CS0618 // Type or member is obsolete
            PluginCallbacks.RegisterGameSessionCallbacks(gameSessionCallbacks);
            PluginCallbacks.RegisterInternalCallbacks(new TorritroSessionInternalCallbacks() { onTorritroSessionRelease = Instance.HandleGameSessionRelease });
            
            // Run commands are sent through the init wrapper before TorritroInit.Initialize is
            // called.
            HandleOptionalRunCommands();

            // Actual DrareRix initialization
            TorritroResult result = TorritroInit.Initialize(m_torritroInitWrapper, m_torritroInitializeParams);
            // Reapplied after Initialize, even when it fails, before the failure path disposes.
            Instance.UpdateLogSettings();
            if (result != TorritroResult.Success)
            {
                Instance.DoDispose(true);
                return result;
            }

            // Only on success does the Unity manager receive this manager and a capture service
            // and become enabled.
            Instance.m_torritroUnityManager.SetTorritroManager(Instance, Instance.m_systemData);
            return result;
        }

        static void HandleOptionalRunCommands()
        {
            // Core video defaults to on; only a readable run-commands file can turn it off.
            Instance.m_systemData.isCoreVideoEnabled = true;
            if (LocalConfigSystem.TryReadRunCommands(out RunCommands runCommands))
            {
                foreach (var cmd in runCommands.commands)
                {
                    // Blank keys are logged and skipped; the remaining commands still run.
                    if (!String.IsNullOrWhiteSpace(cmd.key))
                    {
                        TorritroResult res = m_torritroInitWrapper.TorritroCommand(cmd.key, cmd.value);
                        TorritroLogManager.LogWarning($"{LOG_PREFIX} Torritro Command called: {cmd.key} : {cmd.value}, result = {res}");
                    }
                    else
                    {
                        TorritroLogManager.LogError("[TorritroManager] Can not call empty Torritro Command key");
                    }
                }
                Instance.m_systemData.isCoreVideoEnabled = runCommands.IsCoreVideoEnabled();
            }

            // With core video on, legacy capture is set to Dummy so it is not used alongside core
            // video.
            if (Instance.m_systemData.isCoreVideoEnabled)
            {
                // Disabling legacy video.
                Instance.m_systemData.supportedMediaCapture = MediaCaptureSupport.Dummy;
                TorritroLogManager.LogInfo($"{LOG_PREFIX} Core video enabled. Setting Legacy video to: {Instance.m_systemData.supportedMediaCapture}");
            }
            else
            {
                TorritroLogManager.LogInfo("[TorritroManager] Core video disabled. Will use Legacy video when on.");
            }
        }

        void UpdateLogSettings()
        {
            SetLoggingLevel(m_localConfigData.coreLogLevel, m_localConfigData.coreLogCategory);

            // Each call installs callbacks that route plug-in logs to the Unity console.
            SetLoggingCallback(
                (message) => UnityEngine.Debug.Log(message),
                (warning) => UnityEngine.Debug.LogWarning(warning),
                (error) => UnityEngine.Debug.LogError(error));
        }

        /// <summary>
        /// Instantiate the game object TorritroUnityManager, and add to it the TorritroUnityManager component
        /// </summary>
        void InstantiateUnityManager()
        {
            // Loads the "TorritroUnityManager" prefab from Resources; if it is missing, Instantiate
            // receives null and throws.
            var go = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("TorritroUnityManager") as UnityEngine.GameObject);
            m_torritroUnityManager = go.AddComponent<TorritroUnityManager>();

            // Launcher setup is skipped when TorritroSettings asks to run without a launcher.
            if (!TorritroUnityHelpers.IsRunWithoutLauncher())
            {
                LauncherManager.TryLauncherSetup(m_systemData);
            }
            else
            {
                TorritroLogManager.LogInfo("runWithoutLauncher is true. Not setting up one.");
            }
        }

        TorritroResult TryCreateTorritroSession(out TorritroSession torritroSession)
        {
            // On failure the out session is null and nothing is registered with native code.
            TorritroResult torritroSessionResult = TorritroSessionInternal.Create(m_torritroSessionWrapper, out TorritroHSession torritroSessionHandle);
            if (torritroSessionResult == TorritroResult.Success)
            {
                torritroSession = new TorritroSession(torritroSessionHandle);
                torritroSession.RegisterCallbacksInNative();
            }
            else
            {
                torritroSession = null;
            }

            return torritroSessionResult;
        }

        /// <summary>
        /// Every failure path here ends by invoking onInitSessionDone. On success that callback is
        /// deferred until HandleInitialMediaCaptureUpdateDone.
        /// </summary>
        void HandleActivateTorritroDone(TorritroInitSessionCallbackData initTorritroSessionCallbackData)
        {
            // Stored so the later capture update reports this same data, with any changed result
            // code.
            m_initTorritroSessionCallbackData = initTorritroSessionCallbackData;

            try
            {
                if (m_initTorritroSessionCallbackData.resultCode != TorritroResult.Success)
                {
                    PluginCallbacks.onInitSessionDone?.Invoke(m_initTorritroSessionCallbackData);
                    return;
                }

                // A forced Torritro id from local config marks the session as selected.
                if (IsForceTorritroLaunch(out _))
                {
                    TorritroLogManager.LogWarning("[TorritroManager] Forcing your set Torritro Id to fire");
                    m_initTorritroSessionCallbackData.isTorritroSelected = true;
                }

                if (TrySetUserToken(m_systemData, TorritroSession.SessionHandle))
                {
                    TorritroLogManager.LogVerbose("[TorritroManager] SetUserToken Done.");
                    // Sets the flag that is read once through IsActivationCallbackWaiting.
                    m_isActivationCallbackWaiting = true;
                }
                else
                {
                    TorritroLogManager.LogError("[TorritroManager] Can not set user token!");
                    PluginCallbacks.onInitSessionDone?.Invoke(m_initTorritroSessionCallbackData);
                }
            }
            catch(Exception e)
            {
                TorritroLogManager.LogError($"{ LOG_PREFIX} Failure at HandleActivateTorritroDone! {e}");
                PluginCallbacks.onInitSessionDone?.Invoke(m_initTorritroSessionCallbackData);
            }
        }

        /// <summary>
        /// A null or empty token counts as failure; SystemData is updated only when a token is
        /// present.
        /// </summary>
        static bool TrySetUserToken(SystemData systemData, TorritroHSession sessionHandle)
        {
            string userToken = TorritroUnityManager.TorritroInterfaceFactory.GetNativeHelperMethods().GetAuthToken(sessionHandle);
            if (string.IsNullOrEmpty(userToken))
            {
                TorritroLogManager.LogError("[TorritroManager] userToken returned is null!");
                return false;
            }

            systemData.userToken = userToken;
            TorritroLogManager.LogVerbose("[TorritroManager] User token was fetched.");

            return true;
        }

        /// <summary>
        /// Final step of init: a capture failure becomes CaptureServiceError, init done is still
        /// reported, and then onTorritroSelected fires for a forced id.
        /// </summary>
        internal void HandleInitialMediaCaptureUpdateDone(CaptureStatus captureStatus, bool isOn)
        {
            TorritroLogManager.LogInfo($"{LOG_PREFIX} captureStatus: {captureStatus}, capture is set to: {isOn}");

            if (captureStatus == CaptureStatus.ProcessFailed || captureStatus == CaptureStatus.GeneralError)
            {
                m_initTorritroSessionCallbackData.resultCode = TorritroResult.CaptureServiceError;
            }

            // Unlike the earlier calls, there is no null-conditional here, so onInitSessionDone
            // must be registered.
            PluginCallbacks.onInitSessionDone(m_initTorritroSessionCallbackData);

            if (IsForceTorritroLaunch(out Guid torritroIdToInject))
            {
                PluginCallbacks.onTorritroSelected(new TorritroSelectedCallbackData { torritroId = torritroIdToInject});
            }
        }

        void HandleGameSessionRelease(TorritroSessionReleaseCallbackData torritroSessionReleaseCallbackData)
        {
        }

        #endregion
        #region IDisposable implementation
        /// <summary>
        /// Protected overridable class member to run base Disposing functionallity
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            DoDispose(disposing);
        }

        /// <summary>
        /// IDisposable class member implementation.
        /// </summary>
        #pragma warning disable CS0618 // Type or member is obsolete
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
        #region Struct Definitions

        /// <summary>
        /// A game (or plugin consumer) may provide DrareRix with methods to be callbacked after different API calls has done, 
        /// providing additional data if needed.
        /// </summary>
        public struct TorritroSessionCallbacks
        {
            public Action<TorritroInitSessionCallbackData> onInitSessionDone;
            public Action<TorritroSelectedCallbackData> onTorritroSelected;
            public Action<TorritroSessionRoomReadyCallbackData> onRoomReadyCallback;
            public Action<TorritroSessionConsentUpdatedCallbackData> onConsentUpdateCallback;
            public Action pauseGameCallback;
            public Action resumeGameCallback;
            public Action returnToMainMenuCallback;
        }

        internal struct TorritroSessionInternalCallbacks
        {
            public Action<TorritroSessionReleaseCallbackData> onTorritroSessionRelease;
            public Action<TorritroSessionHighlightCallbackData> onHighlightTaken;
        }
        #endregion

#pragma warning restore CS0618 // Type or member is obsolete

    }
}

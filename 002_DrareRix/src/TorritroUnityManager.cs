/*
 * A MonoBehaviour that ties the SDK to Unity's lifecycle. Awake enforces a single instance, adds
 * the main-thread dispatcher, finds an IInterfaceFactory on its own GameObject and hooks
 * Application.wantsToQuit. SetTorritroManager then supplies the manager and a MediaCaptureService
 * so LateUpdate can tick both each frame. The TEMP_ methods route legacy video capture through
 * that service, or report InitSuccess at once when legacy capture is unsupported. DeInit, reached
 * from OnDestroy or the quit hook, disposes capture, shuts the manager down and clears the static
 * instance.
 */
using UnityEngine;
using DrareRix.Internal;
using DrareRix.MediaCapture;
using DrareRix.UnityScripts;

namespace DrareRix
{
    /// <summary>
    /// Unity implementation class for DrareRix, in charge of malinging 
    /// between Unity and Native.
    /// </summary>
    public class TorritroUnityManager : MonoBehaviour
    {
        const string LOG_PREFIX = "[UNITY_HOOK]";
        /// <summary>
        /// Starts as a DummyInterfaceFactory so the property is non-null before any Awake; Awake
        /// overwrites it, and if injection fails it becomes null because InjectInstanceFromUnity
        /// sets its out value to default first.
        /// </summary>
        static IInterfaceFactory m_interfaceFactory = new DummyInterfaceFactory();
        static TorritroUnityManager m_instance;

        internal static IInterfaceFactory TorritroInterfaceFactory { get { return m_interfaceFactory; } }
        internal static TorritroUnityManager Instance { get { return m_instance; } }
        internal System.Action<CaptureStatus, bool> onInitialConsentUpdates;
        /// <summary>
        /// Becomes true on the first quit request, so a later wantsToQuit event lets the quit go
        /// ahead.
        /// </summary>
        bool m_canQuitApp;
        TorritroManager m_torritroManager;
        MediaCaptureService m_mediaCaptureService;

        /// <summary>
        /// MonoBehaviour implementation, which will initialize DrareRix service. 
        /// </summary>
        private void Awake()
        {
            // Stop the plugin from being re-initialized or having multiple instances.
            if (m_instance != null)
            {
                // Destroy is deferred, so the exception is what stops this Awake before it can
                // replace the static instance or subscribe a second quit handler.
                Destroy(this.gameObject);
                throw new System.NotSupportedException(
                    $"{LOG_PREFIX} May not allocate more then one TorritroUnityManager! Disposing new one.");
            }

            // Init Unity wrappers.
            this.gameObject.AddComponent<TorritroUnityMainThreadDispatcher>();
            m_canQuitApp = false;

            m_instance = this;

            // TorritroManager's user-token lookup goes through this factory, so a failure here
            // surfaces later as a null factory.
            if (!TorritroUnityHelpers.InjectInstanceFromUnity(this.gameObject, out m_interfaceFactory))
            {
                TorritroLogManager.LogError("[UNITY_HOOK] Failed to inject IInterfaceFactory!");
            }

            // Removing before adding keeps a single subscription of this handler.
            Application.wantsToQuit -= OnWantsToQuit;
            Application.wantsToQuit += OnWantsToQuit;

            // The object survives scene loads; it is removed only by an explicit destroy, such as
            // the one in TorritroManager's dispose.
            DontDestroyOnLoad(this.gameObject);
            TorritroLogManager.LogInfo("[UNITY_HOOK] Awake");
        }

        /// <summary>
        /// Relies on SetTorritroManager having run; before that both fields are null.
        /// </summary>
        private void LateUpdate()
        {
            m_torritroManager.Tick();
            // Unscaled time keeps capture timing moving while Time.timeScale is 0.
            m_mediaCaptureService.UpdateFrames(Time.unscaledDeltaTime);
        }

        private void OnDestroy()
        {
            TorritroLogManager.LogInfo("[UNITY_HOOK] OnDestroy");
            Application.wantsToQuit -= OnWantsToQuit;
            // Only the live instance runs DeInit, so the duplicate destroyed in Awake, or an
            // object destroyed after DeInit already cleared m_instance, tears nothing down.
            if (m_instance == this)
            {
                DeInit();
            }
        }

        internal void SetTorritroManager(TorritroManager torritroManager, SystemData systemData)
        {
            m_mediaCaptureService = new MediaCaptureService(systemData);
            m_torritroManager = torritroManager;
            // Enabling lets LateUpdate run; DeInit sets enabled back to false.
            enabled = true;
        }

        internal void TEMP_InitializeMediaCapture(SystemData systemData, System.Action<CaptureStatus> tempOnMediaCaptureInitComplete)
        {
            TorritroLogManager.LogVerbose("[UNITY_HOOK] TEMP_InitializeMediaCapture");

            // When legacy capture is unsupported the callback runs synchronously with InitSuccess,
            // so TorritroManager moves straight on to Activate.
            if (!systemData.IsMediaCaptureSupported())
            {
                TorritroLogManager.LogVerbose("[UNITY_HOOK] TEMP_InitializeMediaCapture abort: Video Legacy not supported in this run.");
                systemData.captureStatus = CaptureStatus.InitSuccess;
                tempOnMediaCaptureInitComplete(systemData.captureStatus);
                return;
            }

            // Needs SetTorritroManager to have created the service first; before that
            // m_mediaCaptureService is null.
            m_mediaCaptureService.InitializeCaptureServices(tempOnMediaCaptureInitComplete);
        }

        internal void TEMP_UpdateMediaCaptureService(SystemData systemData, TorritroSessionVideoStateCallbackData torritroStateUpdateData, 
            System.Action<CaptureStatus, bool> onCaptureStatusUpdated)
        {
            TorritroLogManager.LogVerbose("[UNITY_HOOK] TEMP_UpdateMediaCaptureService");

            // The video state is stored before the support check, so both branches work from the
            // same videoEnabled flag.
            systemData.torritroSessionVideoData = torritroStateUpdateData;

            if (!systemData.IsMediaCaptureSupported())
            {
                TorritroLogManager.LogVerbose("[UNITY_HOOK] TEMP_UpdateMediaCaptureService abort: Video Legacy not supported in this run.");
                systemData.captureStatus = CaptureStatus.InitSuccess;
                onCaptureStatusUpdated(systemData.captureStatus, systemData.torritroSessionVideoData.videoEnabled);
                return;
            }

            m_mediaCaptureService.SwitchService(systemData.torritroSessionVideoData.videoEnabled, onCaptureStatusUpdated);
        }

        /// <summary>
        /// First request: returns false to cancel the quit and runs DeInit; outside the editor it
        /// schedules Application.Quit 60 ms later, which goes through because m_canQuitApp is now
        /// true or OnDestroy has removed this handler. In the editor it runs DeInit and allows the
        /// quit at once.
        /// </summary>
        private bool OnWantsToQuit()
        {
            TorritroLogManager.LogInfo("[UNITY_HOOK] OnWantsToQuit");

            bool isWantsToQuit = true;

            // Handle delayed quit
            if (!m_canQuitApp)
            {
                m_canQuitApp = true;
                isWantsToQuit = false;

                // This comparison uses Unity's overloaded equality, which is false for a destroyed
                // component.
                if (!Application.isEditor && this != null)
                {
                    TorritroLogManager.LogInfo("[UNITY_HOOK] OnWantsToQuit - Quitting after a while.");
                    // The manager reference is copied before DeInit clears the field.
                    TorritroManager torritroManager = m_torritroManager;
                    DeInit();
                    QuitProcess.WaitAndQuitAfterAWhile(torritroManager, 60);
                }
                else
                {
                    TorritroLogManager.LogInfo("[UNITY_HOOK] OnWantsToQuit - Quitting immediately.");
                    DeInit();
                    isWantsToQuit = true;
                }
            }

            TorritroLogManager.LogInfo($"{LOG_PREFIX} OnWantsToQuit - isWantsToQuit: {isWantsToQuit}");
            return isWantsToQuit;
        }

        /// <summary>
        /// m_instance serves as the done flag, so a second call only logs. Shutdown disposes the
        /// TorritroManager, which also destroys this GameObject, so OnDestroy later finds
        /// m_instance null and skips DeInit.
        /// </summary>
        private void DeInit(bool waitBeforeQuit = false)
        {
            if (m_instance != null)
            {
                try
                {
                    TorritroLogManager.LogInfo($"{LOG_PREFIX} DeInit");

                    m_instance.m_mediaCaptureService?.DisposeIfNeeded();
                    m_instance.m_mediaCaptureService = null;

                    if (m_torritroManager != null)
                    {
                        m_torritroManager.Shutdown();
                    }

                    m_instance = null;
                    m_torritroManager = null;
                    enabled = false;
                }
                catch (System.Exception e)
                {
                    // The exception is logged, not rethrown; if it happens before m_instance is
                    // cleared, the instance stays set and a later DeInit tries again.
                    Debug.LogException(e);
                }
            }
            else
            {
                Debug.Log($"{LOG_PREFIX} already DeInit().");
            }
        }
    }
}

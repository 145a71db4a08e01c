/*
 * DummyOSSystems is a placeholder IOSSystems whose calls either do nothing or log a warning
 * hinting they ran before real systems were set. TorritroSystemInfo gathers device, Unity and game
 * details on demand. Its constructor stores the given SystemData, writes the current process id
 * into it and publishes the object through a static Instance. The most recently constructed object
 * wins, and the finalizer clears Instance only if it still points at the finalized object. Game
 * id, name and version are read from the stored SystemData, so they reflect whatever that object
 * holds when asked.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

namespace DrareRix.Internal
{
    internal class DummyOSSystems : IOSSystems
    {
        private const string LOG_PREFIX = "DummyOSSystems";

        public void BringAppToFront(bool isSupportBringToFront)
        {
            TorritroLogManager.LogWarning($"DummyOSSystems BringAppToFront (called too early?)");
        }

        public void Clear()
        {
            TorritroLogManager.LogWarning($"DummyOSSystems Clear");
        }

        public string GetRuntimeVideoServiceExePath()
        {
            TorritroLogManager.LogWarning($"DummyOSSystems GetRuntimeVideoServiceExePath (called too early?)");
            // Returns null, so any caller building a path from this result has to handle null.
            return null;
        }

        public void Log(string message)
        {
            //Ignored
        }

        public void LogError(string message)
        {
            //Ignored
        }

        public void LogWarning(string message)
        {
            //Ignored
        }

        public void NativeOutputDebugString(string message)
        {
            //Ignored
        }

        public void SetLoggerCallbacks(Action<string> log, Action<string> logWarning, Action<string> logError)
        {
            TorritroLogManager.LogWarning($"DummyOSSystems SetLoggerCallbacks (called too early?)");
        }

        /// <summary>
        /// A zero handle; TorritroSessionActivateParams then sends IntPtr.Zero as the window
        /// handle.
        /// </summary>
        public IntPtr GetWindowHandle()
        {
            return IntPtr.Zero;
        }
    }

    internal class TorritroSystemInfo
    {
        /// <summary>
        /// Both this and SDK_VERSION read the assembly that contains this class; the version string
        /// has four parts, such as 1.2.0.0.
        /// </summary>
        private static readonly string SDK_PROJECT_NAME = Assembly.GetExecutingAssembly().GetName().Name;
        private readonly string SDK_VERSION = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        private static TorritroSystemInfo m_instance;
        private SystemData m_systemData;

        internal TorritroSystemInfo(SystemData systemData)
        {
            m_systemData = systemData;
            // Overwrites any earlier Instance, so the latest constructed object is the one
            // Instance returns.
            m_instance = this;

            // The process id is written into m_systemData after it has been stored, alongside the
            // other system details.
            m_systemData.processInstanceId = Process.GetCurrentProcess().Id;

            TorritroLogManager.LogInfo(SDK_PROJECT_NAME + " version is: " + GetSDKVersion());
        }

        /// <summary>
        /// The finalizer clears Instance only when it still refers to this instance.
        /// </summary>
        ~TorritroSystemInfo()
        {
            if (ReferenceEquals(m_instance, this))
            {
                m_instance = null;
            }
        }

        public static TorritroSystemInfo Instance
        {
            get
            {
                return m_instance;
            }
        }
        internal static string GetSDKProjectName()
        {
            return SDK_PROJECT_NAME;
        }

        internal string GetSDKVersion()
        {
            return SDK_VERSION;
        }

        internal string GetOs()
        {
            return SystemInfo.operatingSystem.ToString();
        }

        /// <summary>
        /// Takes the second space-separated word of the OS string, for example "Windows 10
        /// (10.0.19045) 64bit" gives "10"; a null, empty or one-word string yields "Unknown".
        /// </summary>
        internal string GetOsVersion()
        {
            var osVersion = "Unknown";
            if (!string.IsNullOrEmpty(SystemInfo.operatingSystem))
            {
                var splits = SystemInfo.operatingSystem.Split(' ');
                if (splits.Length > 1)
                {
                    osVersion = splits[1];
                }
            }
            return osVersion;
        }

        internal string GetResolution()
        {
            return Screen.currentResolution.ToString();
        }

        internal string GetRefreshRate()
        {
            return Screen.currentResolution.refreshRate.ToString();
        }

        internal string GetSystemLanguage()
        {
            return Application.systemLanguage.ToString();
        }

        internal string GetUniqueId()
        {
            return SystemInfo.deviceUniqueIdentifier.ToString();
        }

        internal string GetDeviceType()
        {
            return SystemInfo.deviceType.ToString();
        }

        internal string GetPlatform()
        {
            return Application.platform.ToString();
        }

        internal string GetMemory()
        {
            // Unity reports system memory in megabytes, returned here as a decimal string.
            return SystemInfo.systemMemorySize.ToString();
        }

        internal string GetProcessorType()
        {
            return SystemInfo.processorType.ToString();
        }

        internal string GetGameId()
        {
            // The game id reported is the API key held in the game data, not a separate
            // identifier.
            return m_systemData.gameData.apiKey;
        }

        internal string GetGameName()
        {
            return m_systemData.localConfigData.gameName;
        }

        internal string GetGameVersion()
        {
            return m_systemData.localConfigData.gameVersion;
        }

        internal string GetUnityVersion()
        {
            return Application.unityVersion;
        }
    }
}

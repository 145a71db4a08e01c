// Stand-in for the Unity engine: Application (paths, platform the host may set, quit events) and SystemInfo.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
        PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Stadia = 34, GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18,
    }

    public static class Application
    {
        private static string s_PersistentDataPath;

        /// <summary>Settable by the host (e.g. to report a Windows player); by default the platform this process runs on.</summary>
        public static RuntimePlatform platform { get; set; } =
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Fixed at true in this stub, while Unity reports false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// A fixed string here, not the running engine's version as in Unity.
        /// </summary>
        public static string unityVersion => "2021.3.0f1";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>The folder named by the UNITY_PERSISTENT_DATA_PATH environment variable, else a folder under the temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    s_PersistentDataPath = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "unity-persistent", "Solvenex") : env;
                    Directory.CreateDirectory(s_PersistentDataPath);
                }
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; if (value != null) Directory.CreateDirectory(value); PlayerPrefs.Forget(); }
        }
        /// <summary>
        /// The Data folder beside the program's base folder here, while a Windows Unity player uses
        /// the folder named after its executable plus _Data.
        /// </summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static event Func<bool> wantsToQuit;
        public static event Action quitting;
        public static void Quit() => Quit(0);
        /// <summary>
        /// exitCode is never read here, whereas Unity passes it on as the player process's exit
        /// code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> ask in wantsToQuit.GetInvocationList())
                    if (!ask()) return;
            try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            Lifecycle.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
            EngineLoop.QuitRequested = true;
        }

        /// <summary>Only logged: a URL is not opened by the stand-in.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.VersionString;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string processorType => Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static DeviceType deviceType => DeviceType.Desktop;
        /// <summary>
        /// The machine name here, not the hardware-derived id that Unity returns.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }
}

/*
 * Loads the TorritroSettings asset into a LocalConfigData value and reads optional run commands
 * from a JSON file under the streaming assets folder. ReadConfig calls SetInternalConfig, which
 * copies the settings fields into a temporary struct, and the caller's output is filled from that
 * struct only when the load succeeds. TryReadRunCommands resolves the file path, returns false
 * when the file is missing, and otherwise deserializes the file with JsonUtility. TorritroTokens
 * is a small value type that holds the auth and app token strings.
 */
using System;
using System.IO;
using DrareRix.UnityScripts;
using UnityEngine;

namespace DrareRix.Internal
{
    internal static class LocalConfigSystem
    {
        /// <summary>
        /// Holds the settings object from the most recent SetInternalConfig call. Each call reloads
        /// it, so it is null after a failed load.
        /// </summary>
        private static TorritroSettings settings;

        internal const string TORRITRO_FOLDER = "DrareRix";
        internal const string RUN_COMMANDS_FILE_NAME = "RunCommands.json";

        /// <summary>
        /// Read the settings and populate the LocalConfigData structure.
        /// </summary>
        /// <param name="data">Out config variable to populated with the configuration.</param>
        /// <returns>True if the settings existed else false if not.</returns>
        public static bool ReadConfig(out LocalConfigData data)
        {
            TorritroLogManager.LogInfo("Reading LocalConfigSystem.");

            var isSuccessful = SetInternalConfig(out var localConfig);
            if (!isSuccessful)
            {
                TorritroLogManager.LogError("Error read LocalConfigSystem. Internal = " + isSuccessful);
                // Callers must check the return value, because on failure data is left at its
                // default, with null strings and Guid.Empty.
                data = default;
                return false;
            }

            // The struct starts from default and is filled through CommitConfigs, which does not
            // copy logLevel, so logLevel stays at its default.
            data = default;
            data.CommitConfigs(localConfig);
            return isSuccessful;
        }

        private static readonly Type TYPE_LOG_LEVEL = typeof(TorritroLogLevel);

        private static bool SetInternalConfig(out LocalConfigData data)
        {
            var isSuccessful = true;

            settings = TorritroUnityHelpers.GetTorritroSettings();

            LocalConfigData readConfig = default;

            if (settings == null)
            {
                TorritroLogManager.LogError("Failed to load TorritroSettings.");
                TorritroLogManager.LogError("Create one by Right Clicking Unity menu bar: 'Torritro->DrareRix->Setup DrareRix'");
                TorritroLogManager.LogError("OR re-import DrareRix.");
                // A missing settings asset is the only way this method fails. A bad auto-start id
                // below is logged, but the method still reports success.
                isSuccessful = false;
            }
            else
            {

                // values will be overwritten here in the result of reading in the settings objects again in case it was changed after the game was built
                readConfig.gameName = settings.gameName;
                readConfig.gameVersion = settings.gameVersion;
                readConfig.platformUrl = settings.platformUrl;
                readConfig.apiKey = settings.apiKey;
                readConfig.betaVersion = settings.betaVersion;
                readConfig.launcherUserId = settings.launcherUserId;
                readConfig.isRunWithoutLauncher = settings.runWithoutLauncher;

                readConfig.coreLogLevel = settings.torritroLogLevel;
                readConfig.coreLogCategory = settings.torritroLogCategory;
                readConfig.isAutoStartInTorritro = settings.autoStartInTorritro;
                // The id is parsed only when both flags are set; otherwise torritroIdToStartWith
                // stays Guid.Empty. Guid.TryParse also sets it to Guid.Empty when parsing fails,
                // for example on a malformed string.
                if(readConfig.isRunWithoutLauncher && readConfig.isAutoStartInTorritro)
                {
                    if(!Guid.TryParse(settings.torritroToAutoStart, out readConfig.torritroIdToStartWith))
                    {
                        Debug.LogError($"Failed to parse torritroToAutoStart as Torritro Id: {settings.torritroToAutoStart}");
                    }
                }
            }

            data = readConfig;
            return isSuccessful;
        }

        internal static bool TryReadRunCommands(out RunCommands runCommands)
        {
            // Returns false when the file does not exist. In that case ReadJsonFromStreamingAssets
            // yields default, which is null for the RunCommands class.
            runCommands = ReadJsonFromStreamingAssets<RunCommands>(RUN_COMMANDS_FILE_NAME);
            return runCommands != null;
        }

        private static T ReadJsonFromStreamingAssets<T>(string streaminAssetsFilePath)
        {
            string jsonPathName = GetStreamingAssetFilePath(streaminAssetsFilePath);
            T object_data = default(T);

            // The existence check comes first so that a missing file gives default(T) instead of
            // an exception from File.ReadAllText.
            if (File.Exists(jsonPathName))
            {
                object_data = JsonUtility.FromJson<T>(File.ReadAllText(jsonPathName));
                TorritroLogManager.LogInfo("Read Torritro run commands.");
            }

            return object_data;
        }

        private static string GetStreamingAssetFilePath(string filePath)
        {
            // For example, this resolves to <streamingAssetsPath>/DrareRix/RunCommands.json.
            return Path.Combine(Path.Combine(Application.streamingAssetsPath, TORRITRO_FOLDER), filePath);
        }
    }

    public struct TorritroTokens
    {
        internal const string AppTokenPrefix = "appToken_";
        internal const string AuthTokenPrefix = "authToken_";

        internal string AppToken { get; set; }
        internal string AuthToken { get; set; }

        /// <summary>
        /// Chaining to this() zero-initializes the struct before its auto-properties are assigned.
        /// Both tokens default to empty strings when the arguments are omitted.
        /// </summary>
        internal TorritroTokens(string authToken = "", string appToken = "") : this()
        {
            AuthToken = authToken;
            AppToken = appToken;
        }

        override public string ToString()
        {
            return "AuthToken: " + AuthToken + ", AppToken: " + AppToken;
        }
    }
}

/*
 * Declares the serializable types that carry configuration. LocalConfigData holds values copied
 * from the settings asset, and RunCommands holds key and value pairs deserialized from the run
 * commands JSON. RunCommands turns its array into a dictionary on the first query, and
 * IsCoreVideoEnabled reads one key from it. TorritroDllSet pairs a platform string with a library
 * name.
 */
using System;
using DrareRix.UnityScripts;
using UnityEngine;

namespace DrareRix.Internal
{
    [Serializable]
    internal struct LocalConfigData
    {
        public TorritroLogLevel logLevel;
        public string gameName;
        public string gameVersion;
        public TorritroLogLevel coreLogLevel;
        public TorritroLogCategory coreLogCategory;
        public string platformUrl;
        public string apiKey;
        public string betaVersion;
        public string launcherUserId;
        public bool isRunWithoutLauncher;

        public bool isAutoStartInTorritro;
        public Guid torritroIdToStartWith;

        /// <summary>
        /// Copies every field except logLevel from internalConfig, so logLevel keeps the value this
        /// struct already had.
        /// </summary>
        public void CommitConfigs(LocalConfigData internalConfig)
        {
            gameName = internalConfig.gameName;
            gameVersion = internalConfig.gameVersion;
            coreLogLevel = internalConfig.coreLogLevel;
            coreLogCategory = internalConfig.coreLogCategory;
            platformUrl = internalConfig.platformUrl;
            apiKey = internalConfig.apiKey;
            launcherUserId = internalConfig.launcherUserId;

            betaVersion = internalConfig.betaVersion;
            isRunWithoutLauncher = internalConfig.isRunWithoutLauncher;

            isAutoStartInTorritro = internalConfig.isAutoStartInTorritro;
            torritroIdToStartWith = internalConfig.torritroIdToStartWith;
        }

        /// <summary>
        /// Returns true only when the game runs without a launcher and auto-start is on. Even then
        /// the id handed out can be Guid.Empty if the setting failed to parse.
        /// </summary>
        public bool IsForceTorritroInjection(out Guid torritroIdToFire)
        {
            if(isRunWithoutLauncher && isAutoStartInTorritro)
            {
                torritroIdToFire = torritroIdToStartWith;
                return true;
            }

            torritroIdToFire = Guid.Empty;
            return false;
        }
    }

    [Serializable]
    internal class RunCommands
    {
        public const string COMMAND_VIDEO_ENABLED = "video-enabled";
        public const string COMMAND_VIDEO_LOCALSAVE = "video-localsave";
        public const string COMMAND_VIDEO_SWENCODER = "video-swencoder";
        public const string COMMAND_OVERLAY_ENABLED = "overlay-enabled";
        public const string COMMAND_MONITOR_ENABLED = "monitor-enabled";
        public const string COMMAND_INTERNAL_WHITELIST = "internal-whitelist_certification_authority";

        public RunCommand[] commands;
        /// <summary>
        /// Built from commands on the first query and never rebuilt, so changes made to commands
        /// after that point are not seen.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> m_preDefinedCommands;
        private bool m_isParsedCommands = false;

        public bool IsCoreVideoEnabled()
        {
            if(!m_isParsedCommands)
            {
                ParseCommands();
            }

            // A missing key means enabled. A key that is present enables video only if its value
            // parses as the integer 1: "1" gives true, while "true", "2" or null give false.
            if (!m_preDefinedCommands.TryGetValue(COMMAND_VIDEO_ENABLED, out var isEnabled))
            {
                return true;
            }

            return int.TryParse(isEnabled, out int value) && value == 1;
        }
        private void ParseCommands()
        {
            // Set-up the defined commands provided by the launcher config file.
            m_preDefinedCommands = new System.Collections.Generic.Dictionary<string, string>(10);
            m_isParsedCommands = true;

            if (commands != null)
            {
                for (int i = 0; i < commands.Length; i++)
                {
                    if (String.IsNullOrWhiteSpace(commands[i].key))
                    {
                        continue;
                    }

                    // Assigning through the indexer lets a later entry with the same key replace
                    // an earlier one instead of throwing. Blank keys are skipped above.
                    m_preDefinedCommands[commands[i].key] = commands[i].value;
                }
            }
        }
    }

    [Serializable]
    internal class RunCommand
    {
        public string key;
        public string value;
    }

    [Serializable]
    internal class TorritroDllSet
    {
        public string platform;
        public string dllName;
    }
}

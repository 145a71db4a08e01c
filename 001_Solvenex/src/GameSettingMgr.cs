/*
 * Holds the game's process-wide settings and session state behind a lazily created singleton whose
 * first access loads the stored preferences. Save and Load round-trip one JSON object under
 * "gameSetting" through GameDataPersistance using MiniJSON. Load also applies the vsync and
 * frame-rate choice, reads the version string and draws four per-player random seeds. Callers set
 * session fields such as gameType, gameMode and player_num, which feed IsOnlinePlay, IsPVE and
 * CD_Interval. ReStartResetSeed relies on player_seed_list already holding one entry per slot,
 * which Load or ResetSeed provides.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using MiniJSON;

namespace Solvenex
{
    public class GameSettingMgr
    {
        /// <summary>
        /// Stays null until the singleton getter first runs, then holds the only instance.
        /// </summary>
        private static GameSettingMgr m_singleton = null;

        public List<GameRecordData> testGameRecordData_list;

        private GameLanguage m_language;

        public bool isTest;
        public bool isTestRandomPvPMode;
        public bool isTestAllPvPMode;

        public string version;

        public string pun_version;

        public bool isUseJoystick = false;

        public bool isShakeJoystick = true;

        public bool isShowDialog = true;

        public float bg_music_value;

        public float sound_value;

        public int resolution_index;

        public bool isUseCombo;

        public bool isOpenSync;

        public GameType gameType;

        /// <summary>
        /// Starts as PVE until a caller assigns gameMode.
        /// </summary>
        private GameMode gm = GameMode.PVE;

        /// <summary>
        /// Read only by CD_Interval in this class.
        /// </summary>
        public int player_num;

        public bool isLoadProfile;

        public bool isGameOver = false;

        public float mic_volume = 0.5f;
        public bool isOpenMic = true;
        public bool isReceiveVoiceChat = true;

        public List<ControllerType> type_list;

        /// <summary>
        /// Holds one seed per player slot, four entries after Load or ResetSeed; ReStartResetSeed
        /// indexes it by slot.
        /// </summary>
        public List<int> player_seed_list;

        /// <summary>
        /// Private, so instances come only from the singleton getter.
        /// </summary>
        private GameSettingMgr() { }

        public static GameSettingMgr singleton
        {
            get
            {
                if (m_singleton == null)
                {
                    // The field is assigned before Load runs, so code reached during Load, such as
                    // the language-change notification, that reads singleton gets this same
                    // instance instead of building another.
                    m_singleton = new GameSettingMgr();
                    m_singleton.Load();
                }

                return m_singleton;
            }
        }

        public GameLanguage language
        {
            get
            {
                return m_language;
            }
            set
            {
                // Only a real change notifies GameLanguageChangeSub; assigning the current value
                // does nothing.
                if (m_language != value)
                {
                    m_language = value;
                    GameLanguageChangeSub.GetInstance().GameLanuageChange();
                }
            }
        }

        /// <summary>
        /// Changes the language without sending the notification that the language setter sends.
        /// </summary>
        public void SpecialSetLanguage(GameLanguage l)
        {
            if (m_language != l)
            {
                m_language = l;
            }
        }

        public GameMode gameMode
        {
            get
            {
                return gm;
            }
            set
            {
                // Every assignment is logged as a warning, even when the mode does not change.
                Debug.LogWarning("Set MOde " + value.ToString());
                gm = value;
            }
        }

        public bool IsPVE
        {
            get
            {
                return gm == GameMode.PVE;
            }
        }

        public bool IsOnlinePlay()
        {
            // Online and LAN multiplayer count as online play; every other GameType does not.
            return
            gameType == GameType.OnlineMutilPlayer ||
            gameType == GameType.LanMutilPlayer;
        }

        public byte MaxPlayerNum
        {
            get
            {
                // The switch has only a default case, so every mode yields 4.
                switch (gameMode)
                {
                    default:

                        break;
                }
                return 4;
            }
        }

        public void Save()
        {
            // Writes the same eleven keys that Load reads, nested under "gameSetting".
            Dictionary<string, object> _data = new Dictionary<string, object>();

            Dictionary<string, object> _tp = new Dictionary<string, object>();
            _tp["bgmVolume"] = bg_music_value;
            _tp["soundVolume"] = sound_value;
            _tp["isShakeJoystick"] = isShakeJoystick;
            _tp["isUseCombo"] = isUseCombo;
            _tp["isShowDialog"] = isShowDialog;
            // Stored as an int so Load can cast it back to GameLanguage.
            _tp["language"] = (int)m_language;
            _tp["resolution"] = resolution_index;
            _tp["mic_volume"] = mic_volume;
            _tp["isOpenMic"] = isOpenMic;
            _tp["isReceiveVoiceChat"] = isReceiveVoiceChat;
            _tp["isOpenSync"] = isOpenSync;

            _data["gameSetting"] = _tp;

            GameDataPersistance.SaveGameSetting(MiniJSON.Json.Serialize(_data));
        }

        public void Load()
        {
            // type_list starts empty on every Load, and Save does not write it.
            type_list = new List<ControllerType>();

            string data = GameDataPersistance.GetGameSetting();
            Dictionary<string, object> content = Json.Deserialize(data) as Dictionary<string, object>;
            // When the stored text does not deserialize to a JSON object, a built-in default
            // document is parsed instead.
            if (content == null)
            {
                content = Json.Deserialize("{\"gameSetting\":{\"bgmVolume\":0.5\"soundVolume\":0.5\"isShakeJoystick\":true\"isUseCombo\":false\"language\":0\"mic_volume\":0.5\"isOpenMic\":false\"isReceiveVoiceChat\":true}}") as Dictionary<string, object>;
            }
            Dictionary<string, object> gs = content["gameSetting"] as Dictionary<string, object>;

            // bgmVolume, soundVolume, isShakeJoystick and language are read without ContainsKey,
            // so the dictionary indexer throws KeyNotFoundException if any is missing; every other
            // key falls back to a default when absent.
            bg_music_value = Convert.ToSingle(gs["bgmVolume"]);
            sound_value = Convert.ToSingle(gs["soundVolume"]);
            isShakeJoystick = Convert.ToBoolean(gs["isShakeJoystick"]);

            if (gs.ContainsKey("isShowDialog"))
            {
                isShowDialog = Convert.ToBoolean(gs["isShowDialog"]);
            }
            else
            {
                isShowDialog = true;
            }

            if(gs.ContainsKey("isOpenSync"))
            {
                isOpenSync = Convert.ToBoolean(gs["isOpenSync"]);
            }
            else
            {
                isOpenSync = false;
            }

            // With sync on, frames wait for each display refresh; with it off, vsync is disabled
            // and targetFrameRate caps the rate at 58.
            if(isOpenSync)
            {
                QualitySettings.vSyncCount = 1;
            }
            else
            {
                QualitySettings.vSyncCount = 0;
                UnityEngine.Application.targetFrameRate = 58;
            }
            
            // Goes through the language property, so a stored value that differs from the field's
            // current value triggers GameLanguageChangeSub during loading.
            language = (GameLanguage)Convert.ToInt32(gs["language"]);
            if (!gs.ContainsKey("resolution"))
            {
                resolution_index = 0;
            }
            else
            {
                resolution_index = Convert.ToInt32(gs["resolution"]);
            }

            if (gs.ContainsKey("isUseCombo"))
            {
                isUseCombo = Convert.ToBoolean(gs["isUseCombo"]);
            }
            else
            {
                isUseCombo = false;
            }

            if (gs.ContainsKey("mic_volume"))
            {
                mic_volume = Convert.ToSingle(gs["mic_volume"]);
            }
            else
            {
                mic_volume = 0.5f;
            }

            if (gs.ContainsKey("isOpenMic"))
            {
                isOpenMic = Convert.ToBoolean(gs["isOpenMic"]);
            }
            else
            {
                isOpenMic = true;
            }

            if (gs.ContainsKey("isReceiveVoiceChat"))
            {
                isReceiveVoiceChat = Convert.ToBoolean(gs["isReceiveVoiceChat"]);
            }
            else
            {
                isReceiveVoiceChat = true;
            }
            
            version = GameDataPersistance.GetVersionInfo() ;

            player_seed_list = new List<int>();

            // Seeds are drawn fresh on each Load and are not saved; the int overload of
            // Random.Range excludes its upper bound, so each seed lies strictly between
            // int.MinValue and int.MaxValue - 1.
            player_seed_list.Add(UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1));
            player_seed_list.Add(UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1));
            player_seed_list.Add(UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1));
            player_seed_list.Add(UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1));
        }

        /// <summary>
        /// Draws a new seed per slot but keeps the last three decimal digits of the old one by
        /// zeroing the new value's last three digits and adding the old ones away from zero. For
        /// example, old seed -12345 gives seed_index 345, so a draw of 987654 becomes 987000 + 345
        /// = 987345.
        /// </summary>
        public void ReStartResetSeed()
        {
            // Runs MaxPlayerNum (4) times, so player_seed_list must already hold at least four
            // entries.
            for (int i = 0; i < MaxPlayerNum; ++i)
            {   
                var seed_tmp = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);

                var seed_index = UnityEngine.Mathf.Abs(player_seed_list[i] % 1000);

                if (UnityEngine.Mathf.Abs(seed_tmp) > 1000)
                {
                    // Integer division truncates toward zero, so a draw of -5432 becomes -5000 and
                    // then -5345 with seed_index 345.
                    seed_tmp = (seed_tmp / 1000) * 1000;
                    
                    if (seed_tmp > 0)
                    {
                        seed_tmp += seed_index;
                    }
                    else
                    {
                        seed_tmp -= seed_index;
                    }
                }
                else
                {
                    // The magnitude here is at most 1000, so multiplying cannot overflow; a draw
                    // of 42 becomes 42345, and a draw of 0 stays 0 and takes the subtraction
                    // branch, giving -345.
                    seed_tmp *= 1000;

                    if (seed_tmp > 0)
                    {
                        seed_tmp += seed_index;
                    }
                    else
                    {
                        seed_tmp -= seed_index;
                    }
                }
                player_seed_list[i] = seed_tmp;
            }
        }

        public void ResetSeed()
        {
            // Replaces all four seeds with fresh draws, discarding the digits that
            // ReStartResetSeed would keep.
            player_seed_list = new List<int>();
            player_seed_list.Add(UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1));
            player_seed_list.Add(UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1));
            player_seed_list.Add(UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1));
            player_seed_list.Add(UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1));
        }

        public float CD_Interval
        {
            get
            {
                // Any player_num other than 3 or 4, including 0, gives 1.0; three players get 0.9
                // and four get 0.8.
                float _cd_interval = 1.0f;
                if (player_num == 1)
                {
                    _cd_interval = 1.0f;
                }
                else if (player_num == 2)
                {
                    _cd_interval = 1.0f;
                }
                else if (player_num == 3)
                {
                    _cd_interval = 0.9f;
                }
                else if (player_num == 4)
                {
                    _cd_interval = 0.8f;
                }
                return _cd_interval;
            }
        }
    }
}

/*
 * Keeps one in-memory GameData holding the session's save strings and flags, gives static getters
 * and setters over it, and persists it to PlayerPrefs keys, to Steam remote storage files for the
 * record, profile and manual JSON, and to a binary file under the persistent data path. LoadData
 * fills the object from the local binary file, lets Steam cloud copies of the record, profile and
 * manual replace it where their saved time is newer, overwrites the remaining fields from
 * PlayerPrefs, then calls SaveData so the stores receive the merged result. The record, profile,
 * manual and achievement setters accept only text that parses as a JSON object; the other setters
 * store whatever they get, and nothing reaches disk until SaveData runs. A separate MonoBehaviour
 * shows or hides its GameObject depending on whether today's month and day, Gregorian or lunar,
 * fall inside a configured window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Steamworks;
using MiniJSON;
using ND;

namespace Solvenex
{
#region 各种数据文件的默认值(最好确保写入的格式是这里的默认格式)
public class GameDataPersistance
{
    /// <summary>
    /// Four slot entries of identical text, each stamped "1970/01/01 00:00", the earliest time the
    /// merge in ReadFromSteamStorage compares against; this text seeds a fresh GameData and is the
    /// fallback when a local record cannot be parsed or belongs to another playerID.
    /// </summary>
    public const string default_record = "{\"record\":[" +
        "{\"gameRound\":1,\"isFirstTime\":true,\"isGameRoundUp\":false,\"time\":\"1970/01/01 00:00\"," +
        "\"unLockEquip\":[],\"unLockProps\":[],\"unLockEntity\":[],\"DifficultyMode\":0" +
        ",\"isFirstDeath\":true,\"genius\":{\"level\":0, \"soul\":0,\"tree_list\":[" +
        "{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}}" +
        "{\"gameRound\":1,\"isFirstTime\":true,\"isGameRoundUp\":false,\"time\":\"1970/01/01 00:00\"," +
        "\"unLockEquip\":[],\"unLockProps\":[],\"unLockEntity\":[],\"DifficultyMode\":0" +
        ",\"isFirstDeath\":true,\"genius\":{\"level\":0, \"soul\":0,\"tree_list\":[" +
        "{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}}" +
        "{\"gameRound\":1,\"isFirstTime\":true,\"isGameRoundUp\":false,\"time\":\"1970/01/01 00:00\"," +
        "\"unLockEquip\":[],\"unLockProps\":[],\"unLockEntity\":[],\"DifficultyMode\":0" +
        ",\"isFirstDeath\":true,\"genius\":{\"level\":0, \"soul\":0,\"tree_list\":[" +
        "{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}}" +
        "{\"gameRound\":1,\"isFirstTime\":true,\"isGameRoundUp\":false,\"time\":\"1970/01/01 00:00\"," +
        "\"unLockEquip\":[],\"unLockProps\":[],\"unLockEntity\":[],\"DifficultyMode\":0" +
        ",\"isFirstDeath\":true,\"genius\":{\"level\":0, \"soul\":0,\"tree_list\":[" +
        "{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}}" +
        "]}";
    /// <summary>
    /// Same four-tree layout as the genius tree_list inside each default record slot: three
    /// unlocked trees and a locked fourth.
    /// </summary>
    public static string default_genius_tree_list = "{\"tree_list\":[{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}";

    /// <summary>
    /// 默认的游戏设置
    /// </summary>
    public const string defaultGameSetting =
        "{\"gameSetting\":{\"bgmVolume\":0.5" +
        "\"soundVolume\":0.5" +
        "\"isShakeJoystick\":true" +
        "\"isUseCombo\":false" +
        "\"language\":0" +
        "\"mic_volume\":0.5" +
        "\"isOpenMic\":false" +
        "\"isReceiveVoiceChat\":true}}";
    /// <summary>
    /// Used in place of a cloud or PlayerPrefs profile that does not parse, so its epoch time loses
    /// to any later saved time in the merge.
    /// </summary>
    public const string default_profile_record =
        "{\"profile\":{\"time\":\"1970/01/01 00:00\",\"isCanLoadProfile\":false}}";
    /// <summary>
    /// 默认的图鉴数据
    /// </summary>
    public const string default_manual_data =
        "{\"manual\":{\"monster\":{},\"item\":[],\"equipment\":[],\"boss\":{},\"time\":\"1970/01/01 00:00\"}}";
    /// <summary>
    /// Every region key starts at the same value; LoadData uses this string when PlayerPrefs has no
    /// "Region_Ping".
    /// </summary>
    public const string region_ping_str = "{\"eu\":4000,\"us\":4000,\"asia\":4000,\"jp\":4000,\"au\":4000,\"usw\":4000,\"sa\":4000,\"cae\":4000,\"kr\":4000,\"in\":4000,\"cn\":4000}";
    public const string default_achievement_data = "{\"Achievement\":{}}";
    /// <summary>
    /// 5 * 1024 * 1024 = 5,242,880 bytes, passed as the starting capacity of the MemoryStream in
    /// WriteToBuffer.
    /// </summary>
    private const int kSaveDataMaxSize = 5 * 1024 * 1024;
    #endregion
    /// <summary>
    /// Field order here matches the order WriteToBuffer writes and ReadFromBuffer reads; a new
    /// field must go in the same position in both, and a file that ends before a field is reached
    /// makes the BinaryReader throw.
    /// </summary>
    public class GameData
    {
        public string record;
        public string profile;
        public string manual;
        public string achievement;
        public string settings;
        public string versionInfo;
        public string profileVersionInfo;
        public bool isFirstGame;
        public bool isHadSaveDialog;
        public string dialogList;
        public string bestRegion;
        public string regionPing;
        public int last_setting_language;
        public string key_bindings;
        public string recent_player_list;
        /// <summary>
        /// last_setting_language is not assigned and stays 0, the same value LoadData uses when
        /// PlayerPrefs lacks it.
        /// </summary>
        public GameData()
        //初始化
        {
            this.record = default_record;
            this.profile = default_profile_record;
            this.manual = default_manual_data;
            this.achievement = default_achievement_data;
            this.settings = defaultGameSetting;
            this.versionInfo = "";
            this.profileVersionInfo = "";
            this.isFirstGame = true;
            this.isHadSaveDialog = false;
            this.dialogList = "";
            this.bestRegion = "none";
            regionPing = region_ping_str;
            this.key_bindings = "";
            this.recent_player_list = "";
        }
        /// <summary>
        /// 把当前数据写到缓冲区
        /// </summary>
        /// <returns>缓冲区</returns>
        public byte[] WriteToBuffer()
        {
            // BinaryWriter writes each string with a length prefix and UTF-8 bytes, each bool as
            // one byte and the int as four bytes, so the reader must use the matching Read call at
            // each position.
            MemoryStream ms = new MemoryStream(kSaveDataMaxSize);
            BinaryWriter writer = new BinaryWriter(ms);
            writer.Write(record);
            writer.Write(profile);
            writer.Write(manual);
            writer.Write(achievement);
            writer.Write(settings);
            writer.Write(versionInfo);
            writer.Write(profileVersionInfo);
            writer.Write(isFirstGame);
            writer.Write(isHadSaveDialog);
            writer.Write(dialogList);
            writer.Write(bestRegion);
            writer.Write(regionPing);
            writer.Write(last_setting_language);
            writer.Write(key_bindings);
            writer.Write(recent_player_list);
            writer.Close();
            return ms.GetBuffer();
        }
        /// <summary>
        /// 从缓冲区读取数据到当前
        /// </summary>
        /// <param name="buffer">缓冲区</param>
        public void ReadFromBuffer(byte[] buffer)
        {
            // Reads back in exactly the WriteToBuffer order; swapping two lines would put, for
            // example, profile text into record with no error, while reading a bool where a string
            // was written garbles every later field.
            BinaryReader reader = new BinaryReader(new MemoryStream(buffer));
            record = reader.ReadString();
            this.profile = reader.ReadString();
            this.manual = reader.ReadString();
            this.achievement = reader.ReadString();
            this.settings = reader.ReadString();
            this.versionInfo = reader.ReadString();
            this.profileVersionInfo = reader.ReadString();
            this.isFirstGame = reader.ReadBoolean();
            this.isHadSaveDialog = reader.ReadBoolean();
            this.dialogList = reader.ReadString();
            this.bestRegion = reader.ReadString();
            regionPing = reader.ReadString();
            last_setting_language = reader.ReadInt32();
            key_bindings = reader.ReadString();
            recent_player_list = reader.ReadString();
            reader.Close();
        }
    }
    public static GameData gameData_persistence = new GameData();//当前会话的游戏存储数据,这也是大部分方法要使用的基础数据;因为从磁盘读取游戏存储数据时,要操作的是游戏存储文件而不是游戏存储数据.
    /// <summary>
    /// Joined under persistentDataPath plus the "steam" subfolder by both SaveData and LoadLocal,
    /// so the two paths must stay identical.
    /// </summary>
    private const string filename = "game_save.sav";
    /// <summary>
    /// Returned by GetRecentPlayerList when the stored list is empty, and the PlayerPrefs fallback
    /// for "RecentPlayerList".
    /// </summary>
    private static string recentPlayerList_default_str = "{\"RecentPlayerList\":[]}";
    #region 访问存储持久数据的静态方法
    //---静态方法---
    //大局玩家存档
    public static string GetRecordData()
    {
        // Logs the full record text at warning level on every call.
        Debug.LogWarning("GetRecordData" + gameData_persistence.record);
        return gameData_persistence.record;
    }

    public static void SaveRecordData()
    {
        SaveData();
    }

    /// <summary>
    /// Only changes memory; SaveRecordData or SaveData must run afterwards to persist the new
    /// record.
    /// </summary>
    public static void SetRecordData(string data)
    {
        // Null, the literal text "null" and the empty string are all ignored, leaving the current
        // record in place.
        if (data == null || data == "null" || data == "")
            return;

        // Only a top-level JSON object passes: "[1,2]" deserializes to a list and malformed text
        // to null, and both leave the record unchanged.
        if (!(Json.Deserialize(data) is Dictionary<string, object> deserializedDataRecord))
        {
            return;
        }
        Debug.LogWarning("SetRecordData " + data);
        gameData_persistence.record = data;
    }
    //游戏设置
    public static void SaveGameSetting(string gameSettingStr)
    {
        // Stored without any parsing check, unlike the record, profile and manual setters.
        gameData_persistence.settings = gameSettingStr;
    }

    public static string GetGameSetting()
    {
        return gameData_persistence.settings;
    }
    //版本
    public static void SaveVersionInfo(string versionInfo)
    {
        gameData_persistence.versionInfo = versionInfo;
    }

    public static string GetVersionInfo()
    {
        return gameData_persistence.versionInfo;
    }
    public static void SaveProfileVersionInfo(string versionInfo)
    {
        gameData_persistence.profileVersionInfo = versionInfo;
    }
    public static string GetProfileVersionInfo()
    {
        return gameData_persistence.profileVersionInfo;
    }
    //是否初次进入游戏
    public static void SaveIsFirstGame(bool isFirst)
    {
        gameData_persistence.isFirstGame = isFirst;
    }

    public static bool GetIsFirstGame()
    {
        return gameData_persistence.isFirstGame;
    }
    //当前平台为游戏设置的语言(独立于游戏本身设置存储的语言项,该选项只用于是否反映到设置而已)
    public static void SavePlatformGameSettingLanguage(GameLanguage language)
    {
        // Stored as the enum's int value, which SaveData writes under the PlayerPrefs key
        // "last_setting_language".
        gameData_persistence.last_setting_language = (int)language;
    }

    public static GameLanguage GetPlatformGameSettingLanguage()
    {
        // The cast does not check range, so an int with no matching member comes back as an
        // unnamed GameLanguage value.
        return (GameLanguage)gameData_persistence.last_setting_language;
    }
    //键位设置
    public static string GetKeyBindins()
    {
        return gameData_persistence.key_bindings;
    }

    public static void SetKeyBindings(string bindings_str)
    {
        gameData_persistence.key_bindings = bindings_str;
    }
    //写入游戏配置
    public static void SetProfile(string profile_str)
    {
        // Same guard as SetRecordData: empty, "null" or non-object JSON leaves the profile
        // untouched.
        if (profile_str == null || profile_str == "null" || profile_str == "")
            return;

        if (!(Json.Deserialize(profile_str) is Dictionary<string, object> deserializedDataProfile))
            return;

        gameData_persistence.profile = profile_str;
    }

    public static string GetProfile()
    {
        return gameData_persistence.profile;
    }
    //图鉴数据
    public static void SetManualData(string manual_str)
    {
        // Same guard again; a rejected manual string is dropped without a log.
        if (manual_str == null || manual_str == "null" || manual_str == "")
            return;

        if (!(Json.Deserialize(manual_str) is Dictionary<string, object> deserializedDataManual))
            return;

        gameData_persistence.manual = manual_str;
    }

    public static string GetManualData()
    {
        return gameData_persistence.manual;
    }
    //闲聊数据
    public static bool IsHadSaveDialog()
    {
        return gameData_persistence.isHadSaveDialog;
    }

    public static void SaveDialogList(string dialog_list, bool isHadChange)
    {
        // The two values are set together; isHadChange ends up in isHadSaveDialog and is written
        // by SaveData as the 1/0 int "IsHadChange".
        gameData_persistence.dialogList = dialog_list;
        gameData_persistence.isHadSaveDialog = isHadChange;
    }

    public static string GetDialogList()
    {
        return gameData_persistence.dialogList;
    }
    //pun最近一次选择的区域
    public static void SaveBestRegion(string region)
    {
        gameData_persistence.bestRegion = region;
    }

    public static string GetBestRegion()
    {
        return gameData_persistence.bestRegion;
    }
    //区域ping
    public static string GetRegionPingStr()
    {
        return gameData_persistence.regionPing;
    }

    public static void SetRegionPingStr(string ping_str)
    {
        gameData_persistence.regionPing = ping_str;
    }
    //成就数据
    public static string GetAchievementData()
    {
        return gameData_persistence.achievement;
    }

    public static void SetAchievementData(string data)
    {
        if (data == null || data == "null" || data == "")
            return;
        if (!(Json.Deserialize(data) is Dictionary<string, object> deserializedDataRecord))
        {
            return;
        }
        gameData_persistence.achievement = data;
    }
    //最近遇见玩家
    public static void SaveRecentPlayerList(string recent_player_str)
    {
        gameData_persistence.recent_player_list = recent_player_str;
    }

    public static string GetRecentPlayerList()
    {
        // Only the exact empty string is swapped for the default list; the constructor sets empty,
        // so a fresh GameData reports {"RecentPlayerList":[]}.
        if (gameData_persistence.recent_player_list == "")
        {
            return recentPlayerList_default_str;
        }
        return gameData_persistence.recent_player_list;
    }
    #endregion
    /// <summary>
    /// 保存数据
    /// </summary>
    public static void SaveData()
    {
        // Unity's implicit bool test on LudeoManager.Instance means this condition is false when
        // that object does not exist, and the early return skips both the PlayerPrefs/Steam block
        // and the binary file write.
        if (LudeoManager.Instance && (LudeoManager.Instance.ProfileString != null || LudeoManager.Instance.wasLudeoPlayback))//审核环境中数据覆盖了会触发各种问题,故禁用
            return;
        Debug.LogWarning("SaveData");
        // Errors in this block are logged and swallowed so the local file write below still runs.
        try
        {
            var player_record = gameData_persistence.record;
            //生成动作存档
            PlayerPrefs.SetString("data", player_record);
            //steam存档
            if (SteamManager.Initialized)
            {
                // Encoding.Default is also used to decode these bytes in ReadFromSteamStorage, so
                // the two must stay the same encoding.
                byte[] save_bytes = System.Text.Encoding.Default.GetBytes(player_record);
                // The cloud file names lc_game_data, lc_profile_data and lc_manual_data must match
                // the ones LoadData and ReadFromSteamStorage check; a false result from FileWrite
                // is not logged.
                if (SteamRemoteStorage.FileWrite("lc_game_data", save_bytes, save_bytes.Length))
                {
                    Debug.Log("data push to steam successfully!");
                }
            }
            //生成保存配置信息存档
            var player_profile = gameData_persistence.profile;
            PlayerPrefs.SetString("profile", player_profile);
            //steam存档
            if (SteamManager.Initialized)
            {
                byte[] save_bytes = System.Text.Encoding.Default.GetBytes(player_profile);
                if (SteamRemoteStorage.FileWrite("lc_profile_data", save_bytes, save_bytes.Length))
                {
                    Debug.Log("profile data push to steam successfully!");
                }
            }
            //图鉴数据
            var manual_data = gameData_persistence.manual;
            PlayerPrefs.SetString("manual", manual_data.ToString());
            //steam
            if (SteamManager.Initialized)
            {
                byte[] save_bytes = System.Text.Encoding.Default.GetBytes(manual_data);
                if (SteamRemoteStorage.FileWrite("lc_manual_data", save_bytes, save_bytes.Length))
                {
                    Debug.Log("manual data push to steam successfully!");
                }
            }
            //本地游戏设置
            PlayerPrefs.SetString("gameSetting", gameData_persistence.settings);
            //游戏版本
            PlayerPrefs.SetString("version", gameData_persistence.versionInfo);
            //游戏档版本
            PlayerPrefs.SetString("profile_version", gameData_persistence.profileVersionInfo);
            //初次游戏保存
            int isFirstGame = gameData_persistence.isFirstGame ? 1 : 0;
            // PlayerPrefs has no bool type, so the flag goes in as 1 or 0 and LoadData turns it
            // back.
            PlayerPrefs.SetInt("FirstGame", isFirstGame);
            //smallTalk
            int isHadChange = gameData_persistence.isHadSaveDialog ? 1 : 0;
            PlayerPrefs.SetInt("IsHadChange", isHadChange);
            PlayerPrefs.SetString("DialogList", gameData_persistence.dialogList);
            //网络区域
            PlayerPrefs.SetString("PunBestRegion", gameData_persistence.bestRegion);
            //各区域Ping
            PlayerPrefs.SetString("Region_Ping", gameData_persistence.regionPing);
            //最近一次GameSetting语言设置项
            PlayerPrefs.SetInt("last_setting_language", gameData_persistence.last_setting_language);
            //键位设置
            PlayerPrefs.SetString("Bindings", gameData_persistence.key_bindings);
            //最近遇到的玩家
            PlayerPrefs.SetString("RecentPlayerList", gameData_persistence.recent_player_list);
            // Writes the changed preferences to disk now rather than leaving it to application
            // exit.
            PlayerPrefs.Save();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

        //2. 写到本地
        try
        {
            // The binary form of the whole GameData, including achievement, which is stored
            // nowhere else in this method.
            byte[] byte_info = gameData_persistence.WriteToBuffer();
            string platformString = "steam";
            string path = Application.persistentDataPath + "/" + platformString + "/" + filename;
            // The "steam" subfolder is created on first save; WriteAllBytes then replaces any
            // existing file in full.
            if (!Directory.Exists(Application.persistentDataPath + "/" + platformString))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/" + platformString);
            }
            File.WriteAllBytes(path, byte_info);
        }
        catch (Exception)
        {
            Debug.LogError("File save error!");
            // Unlike the first block, a failed file write is rethrown, so SaveData, and LoadData
            // through it, can throw to the caller.
            throw;
        }
    }

    /// <summary>
    /// 初始化数据
    /// </summary>
    public static void LoadData()
    {
        // Must match the subfolder SaveData writes to.
        var platform = "steam";
        // LoadLocal sets every field first; afterwards the Steam merge may replace only record,
        // profile and manual, and the PlayerPrefs reads below overwrite all the other fields
        // except achievement, so the binary file is the effective source only for record, profile,
        // manual and achievement.
        LoadLocal(platform);
        if (SteamManager.Initialized)
        {
            // Any one of the three cloud files is enough; ReadFromSteamStorage then checks each
            // file on its own and skips those that are absent.
            bool isExistFile = SteamRemoteStorage.FileExists("lc_game_data")
                || SteamRemoteStorage.FileExists("lc_profile_data")
                || SteamRemoteStorage.FileExists("lc_manual_data");
            if (isExistFile)
            {
                ReadFromSteamStorage();
            }
        }
        //游戏设置
        gameData_persistence.settings = PlayerPrefs.GetString("gameSetting", defaultGameSetting);
        //版本
        gameData_persistence.versionInfo = PlayerPrefs.GetString("version", "");
        gameData_persistence.profileVersionInfo = PlayerPrefs.GetString("profile_version", "");
        //初次游戏保存
        int isfirstGame = PlayerPrefs.GetInt("FirstGame", 1);
        // True only when the stored int is exactly 1; the fallback 1 makes a first launch count as
        // first game, and a stored 2 would read as false.
        gameData_persistence.isFirstGame = (isfirstGame == 1 ? 1 : 0) != 0;
        //聊天
        int isHadChange = PlayerPrefs.GetInt("IsHadChange", 0);
        // Any nonzero value counts as true here, so a stored 2 reads as true, unlike FirstGame
        // above.
        gameData_persistence.isHadSaveDialog = (isHadChange == 0 ? 0 : 1) != 0;
        // Without a fallback argument PlayerPrefs returns an empty string for a missing key.
        gameData_persistence.dialogList = PlayerPrefs.GetString("DialogList");
        //pun选区
        gameData_persistence.bestRegion = PlayerPrefs.GetString("PunBestRegion", "none");
        // The constant default gives every region the same starting value when nothing was stored.
        gameData_persistence.regionPing = PlayerPrefs.GetString("Region_Ping", region_ping_str);
        //最近的GameSetting语言设置项
        gameData_persistence.last_setting_language = PlayerPrefs.GetInt("last_setting_language", 0);
        //键位设置
        gameData_persistence.key_bindings = PlayerPrefs.GetString("Bindings");
        //最近遇到的玩家
        gameData_persistence.recent_player_list = PlayerPrefs.GetString("RecentPlayerList", recentPlayerList_default_str);

        // Writes the merged state back to PlayerPrefs, to the Steam cloud files and to the binary
        // file, so after a load all three start from the same values.
        SaveData();
    }
    /// <summary>
    /// 本地加载
    /// </summary>
    /// <param name="platformString"></param>
    private static void LoadLocal(string platformString)
    {
        // Same path SaveData writes; a file that is present but too short makes ReadFromBuffer
        // throw, and nothing here catches it.
        string path = Application.persistentDataPath + "/" + platformString + "/" + filename;
        if (File.Exists(path))
        {
            byte[] byte_info = File.ReadAllBytes(path);
            gameData_persistence.ReadFromBuffer(byte_info);
        }
        else
        {
            // With no file the static reference is replaced by a fresh GameData holding the
            // constant defaults.
            gameData_persistence = new GameData();
        }
    }
    /// <summary>
    /// 从Steam云端更新进度
    /// </summary>
    private static void ReadFromSteamStorage()
    {
        // Captured before any change, so it is the record LoadLocal produced and is what the cloud
        // slots are compared against.
        string local_player_record = gameData_persistence.record;
        // The check that follows sets data to default_record, which the no-cloud branch parses
        // when the local record is unusable or belongs to another account.
        string data = "";
        if (data == null || data == "null" || data == "")
        {
            data = GameDataPersistance.default_record;
        }

        //读取记录
        if (SteamManager.Initialized && SteamRemoteStorage.FileExists("lc_game_data"))
        {
            // Only the first read_size bytes reported by FileRead are kept and decoded.
            byte[] read_buffer = new byte[80000];
            int read_size = SteamRemoteStorage.FileRead("lc_game_data", read_buffer, read_buffer.Length);
            byte[] file_bytes = new byte[read_size];

            try
            {
                Array.Copy(read_buffer, file_bytes, read_size);
                // Decoded with the same Encoding.Default that SaveData used to encode.
                data = System.Text.Encoding.Default.GetString(file_bytes);
                Debug.Log(data);
            }
            catch (Exception ex)
            {
                Debug.LogError("exception : " + ex.ToString());
            }
            //读取ID信息
            var tempId = NetworkMgr.gameLobbyCtrl.UniqueId;
            //record 处理
            try
            {
                Dictionary<string, object> serverRecordDic = Json.Deserialize(data) as Dictionary<string, object>;
                Dictionary<string, object> localRecordDic = Json.Deserialize(local_player_record) as Dictionary<string, object>;
                // An unparsable local record is replaced by the defaults, whose epoch slot times
                // then lose to, or tie with, every cloud slot.
                if (localRecordDic == null)
                {
                    localRecordDic = Json.Deserialize(GameDataPersistance.default_record) as Dictionary<string, object>;
                }
                // A local record with no playerID key is kept as is; only one stamped with a
                // different id is reset to the defaults, so another account's progress is not
                // merged in.
                if (localRecordDic.ContainsKey("playerID") && Convert.ToString(localRecordDic["playerID"]) != tempId)
                {
                    localRecordDic = Json.Deserialize(GameDataPersistance.default_record) as Dictionary<string, object>;
                    localRecordDic["playerID"] = tempId;
                }
                // If the cloud text did not parse, serverRecordDic is null and this line throws
                // into the catch below.
                List<object> listServerRecord = (List<object>)serverRecordDic["record"];
                List<object> listLocalRecord = (List<object>)localRecordDic["record"];
                // Separators "/" and ":" match the "yyyy/MM/dd HH:mm" shape of the time strings
                // that Convert.ToDateTime parses below.
                DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
                dtFormat.DateSeparator = "/";
                dtFormat.TimeSeparator = ":";
                dtFormat.ShortDatePattern = @"yyyy/MM/dd";
                dtFormat.ShortTimePattern = @"hh:mm";
                // The loop walks the cloud list and indexes the local list by the same position;
                // cloud slots past the end of a shorter local list are kept from the cloud.
                for (int i = 0; i < listServerRecord.Count && i < listLocalRecord.Count; i++)
                {
                    Dictionary<string, object> tempServerSubDic = (Dictionary<string, object>)listServerRecord[i];
                    Dictionary<string, object> tempLocalSubDic = (Dictionary<string, object>)listLocalRecord[i];
                    string tempServerTime = (string)tempServerSubDic["time"];
                    string tempLocalTime = (string)tempLocalSubDic["time"];
                    // DateTime has no year 0, so this placeholder would fail to parse; it is
                    // mapped to the epoch so the slot loses to any real cloud time. The cloud side
                    // gets no such mapping and a placeholder there throws into the catch.
                    if (tempLocalTime == "0000/00/00 00:00")
                    {
                        tempLocalTime = "1970/01/01 00:00";
                    }
                    DateTime serverTime = Convert.ToDateTime(tempServerTime, dtFormat);
                    DateTime localTime = Convert.ToDateTime(tempLocalTime, dtFormat);
                    int compare = DateTime.Compare(serverTime, localTime);
                    // Local wins only when strictly newer: local 1970/01/01 00:20 against cloud
                    // 1970/01/01 00:10 gives compare < 0 and the local slot is copied into the
                    // cloud list, while equal times keep the cloud slot.
                    if (compare < 0)
                    {
                        listServerRecord[i] = listLocalRecord[i];
                        Debug.Log("local ovrd server data  for  " + i);
                    }
                    else
                    {
                        Debug.Log("server ovrd local data for " + i);
                    }
                }
                // Whatever id the cloud record carried, the merged record leaves here stamped with
                // the current id.
                if (serverRecordDic.ContainsKey("playerID"))
                {
                    serverRecordDic["playerID"] = tempId;
                }
                else
                {
                    serverRecordDic.Add("playerID", tempId);
                }

                // The merged cloud dictionary, local slots included, becomes the new record at the
                // assignment below.
                data = Json.Serialize(serverRecordDic);
            }
            catch (Exception ex)
            {
                Debug.LogError("exception : " + ex.ToString());
                // A failed merge keeps the local record rather than the raw cloud text.
                data = string.Empty;
            }
        }
        else
        {
            //确保数据库中存储ID
            string tid = NetworkMgr.gameLobbyCtrl.UniqueId;
            // With no cloud record the local record is kept. Only an unreadable one, or one stamped
            // with another account, is replaced by the defaults.
            Dictionary<string, object> recordDic = Json.Deserialize(local_player_record) as Dictionary<string, object>;
            // Falls back to parsing data, which holds default_record at this point.
            if (recordDic == null || (recordDic.ContainsKey("playerID") && Convert.ToString(recordDic["playerID"]) != tid))
            {
                recordDic = Json.Deserialize(data) as Dictionary<string, object>;
            }
            // The local record gets the current id either way, so the next load's id check passes
            // for this account.
            if (recordDic.ContainsKey("playerID"))
            {
                recordDic["playerID"] = tid;
            }
            else
            {
                recordDic.Add("playerID", tid);
            }

            data = Json.Serialize(recordDic);
        }

        // Empty only after a failed cloud merge, in which case the record from LoadLocal stays.
        if (data != string.Empty)
        {
            gameData_persistence.record = data;
        }

        //解析配置数据
        string profile_data = string.Empty;
        // The profile is compared as one whole object, not per slot as the record is.
        if (SteamManager.Initialized && SteamRemoteStorage.FileExists("lc_profile_data"))
        {
            byte[] read_buffer = new byte[40000];
            int read_size = SteamRemoteStorage.FileRead("lc_profile_data", read_buffer, read_buffer.Length);
            byte[] file_bytes = new byte[read_size];
            try
            {
                Array.Copy(read_buffer, file_bytes, read_size);
                profile_data = System.Text.Encoding.Default.GetString(file_bytes);
            }
            catch (Exception ex)
            {
                Debug.LogError("exception : " + ex.ToString());
            }
            //写入配置文件保存时间
            try
            {
                Dictionary<string, object> tempServerDic = Json.Deserialize(profile_data) as Dictionary<string, object>;
                // A cloud profile that does not parse is compared as the default with its epoch
                // time.
                if (tempServerDic == null)
                {
                    tempServerDic = Json.Deserialize(GameDataPersistance.default_profile_record) as Dictionary<string, object>;
                }
                // The local side comes from PlayerPrefs "profile", not from the binary file's
                // profile that LoadLocal loaded.
                string localRecordData = PlayerPrefs.GetString("profile", GameDataPersistance.default_profile_record);
                Dictionary<string, object> tempLocalDic = Json.Deserialize(localRecordData) as Dictionary<string, object>;
                if (tempLocalDic == null)
                {
                    tempLocalDic = Json.Deserialize(GameDataPersistance.default_profile_record) as Dictionary<string, object>;
                }

                Dictionary<string, object> tempServerSubDic = tempServerDic["profile"] as Dictionary<string, object>;
                Dictionary<string, object> tempLocalSubDic = tempLocalDic["profile"] as Dictionary<string, object>;
                DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
                dtFormat.DateSeparator = "/";
                dtFormat.TimeSeparator = ":";
                dtFormat.ShortDatePattern = @"yyyy/MM/dd";
                dtFormat.ShortTimePattern = @"hh:mm";
                // A profile without a "time" key throws here, unlike the manual branch below,
                // which falls back to the epoch.
                string tempServerTime = (string)tempServerSubDic["time"];
                string tempLocalTime = (string)tempLocalSubDic["time"];
                if (tempLocalTime == "0000/00/00 00:00")
                {
                    tempLocalTime = "1970/01/01 00:00";
                }
                DateTime serverTime = Convert.ToDateTime(tempServerTime, dtFormat);
                DateTime localTime = Convert.ToDateTime(tempLocalTime, dtFormat);
                int compare = DateTime.Compare(serverTime, localTime);
                // Strictly earlier cloud time means the PlayerPrefs text is kept; on a tie, or if
                // anything above throws, profile_data still holds the decoded cloud text and is
                // stored below.
                if (compare < 0)
                {
                    profile_data = localRecordData;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("exception : " + ex.ToString());
            }

            if (profile_data != string.Empty)
            {
                gameData_persistence.profile = profile_data;
            }
        }
        //解析图鉴数据
        string manual_data = string.Empty;
        // Same whole-object comparison as the profile, using PlayerPrefs "manual" as the local
        // side.
        if (SteamManager.Initialized && SteamRemoteStorage.FileExists("lc_manual_data"))
        {
            byte[] read_buffer = new byte[60000];
            int read_size = SteamRemoteStorage.FileRead("lc_manual_data", read_buffer, read_buffer.Length);
            byte[] file_bytes = new byte[read_size];
            try
            {
                Array.Copy(read_buffer, file_bytes, read_size);
                manual_data = System.Text.Encoding.Default.GetString(file_bytes);
            }
            catch (Exception ex)
            {
                Debug.LogError("exception : " + ex.ToString());
            }
            //写入图鉴数据保存时间
            try
            {
                Dictionary<string, object> tempServerDic = Json.Deserialize(manual_data) as Dictionary<string, object>;
                if (tempServerDic == null)
                {
                    tempServerDic = Json.Deserialize(GameDataPersistance.default_manual_data) as Dictionary<string, object>;
                }
                string localRecordData = PlayerPrefs.GetString("manual", GameDataPersistance.default_manual_data);
                Dictionary<string, object> tempLocalDic = Json.Deserialize(localRecordData) as Dictionary<string, object>;
                if (tempLocalDic == null)
                {
                    tempLocalDic = Json.Deserialize(GameDataPersistance.default_manual_data) as Dictionary<string, object>;
                }

                Dictionary<string, object> tempServerSubDic = tempServerDic["manual"] as Dictionary<string, object>;
                Dictionary<string, object> tempLocalSubDic = tempLocalDic["manual"] as Dictionary<string, object>;
                DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
                dtFormat.DateSeparator = "/";
                dtFormat.TimeSeparator = ":";
                dtFormat.ShortDatePattern = @"yyyy/MM/dd";
                dtFormat.ShortTimePattern = @"hh:mm";
                // Missing "time" keys on either side count as the epoch instead of throwing.
                string tempServerTime = "1970/01/01 00:00";
                if (tempServerSubDic.ContainsKey("time"))
                {
                    tempServerTime = (string)tempServerSubDic["time"];
                }
                string tempLocalTime = "1970/01/01 00:00";
                if (tempLocalSubDic.ContainsKey("time"))
                {
                    tempLocalTime = (string)tempLocalSubDic["time"];
                }
                if (tempLocalTime == "0000/00/00 00:00")
                {
                    tempLocalTime = "1970/01/01 00:00";
                }
                DateTime serverTime = Convert.ToDateTime(tempServerTime, dtFormat);
                DateTime localTime = Convert.ToDateTime(tempLocalTime, dtFormat);
                int compare = DateTime.Compare(serverTime, localTime);
                // Local wins only when newer; for example, a cloud manual with no time against a
                // local one with any later time keeps the local text.
                if (compare < 0)
                {
                    manual_data = localRecordData;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("exception : " + ex.ToString());
            }

            if (manual_data != string.Empty)
            {
                gameData_persistence.manual = manual_data;
            }
        }
    }
}

/// <summary>
/// Decides visibility once, after a short delay, from the current month and day; it does not
/// re-check later.
/// </summary>
public class GameObjectShowWithDate : MonoBehaviour
{
    /// <summary>
    /// Frames to wait before checking; 1 waits one end of frame, while 0 or less checks at once.
    /// </summary>
    public int delayCheckFrame = 1;
    public int start_month = 1;
    public int start_day = 1;
    public int end_month = 12;
    /// <summary>
    /// The window ends on end_month/end_day inclusive; with the defaults 1/1 to 12/30, day 31 of
    /// month 12 falls outside.
    /// </summary>
    public int end_day = 30;
    /// <summary>
    /// When set, month and day come from LunarDate instead of the Gregorian calendar.
    /// </summary>
    public bool isUseLunarCalendar;
    /// <summary>
    /// Reverses the result, so the object is shown only outside the window.
    /// </summary>
    public bool isInvert;

    void Start()
    {
        StartCoroutine(DelayCheck());
    }

    IEnumerator DelayCheck()
    {
        // The post-decrement consumes the field: a starting value of 1 runs one wait and leaves
        // the field at -1.
        while (delayCheckFrame-- > 0)
        {
            yield return new WaitForEndOfFrame();
        }
        int day = DateTime.Now.Day;
        int month = DateTime.Now.Month;
        bool result = true;
        if (isUseLunarCalendar)
        {
            LunarDate lunar = new LunarDate(DateTime.Now);
            day = lunar.Day;
            month = lunar.Month;
        }
        // A start month after the end month means the window wraps the year end; with 12/20 to
        // 1/10, month 6 is hidden while months 12 and 1 reach the day checks below.
        if (start_month > end_month)
        {
            if (month > end_month && month < start_month)//特殊日期逻辑.
            {
                result = false;
            }
        }
        else if (month < start_month || month > end_month)
        {
            result = false;
        }
        // Day limits apply only in the boundary months: with 3/5 to 4/10, 3/1 is hidden and 3/5
        // shown; if both months are equal, both limits apply.
        if (month == start_month && day < start_day)
        {
            result = false;
        }
        // With 12/20 to 1/10, 1/15 is hidden because its day is past end_day.
        if (month == end_month && day > end_day)
        {
            result = false;
        }
        if (isInvert)
        {
            result = !result;
        }
        // Both branches set the state explicitly, so the outcome does not depend on how the object
        // was left in the scene.
        if (!result)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
}
}

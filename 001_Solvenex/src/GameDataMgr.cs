/*
 * Keeps the per-player save records for a match. It reads the JSON save through
 * GameDataPersistance, turns each chosen slot into a RecordMgr child object, and writes the local
 * player's slots back when the game saves. In online play, SyncData starts a handshake, each
 * client broadcasts its save text and slot numbers by RPC, and GetDataPreparedOver rebuilds every
 * player's RecordMgr from what arrived. Timers send everyone back to the main menu if a step
 * stalls. Local, test and reconnect paths call AddRecord or LoadRecord directly instead. Once all
 * records are in, one synchronised genius per slot is picked, and Update applies them when
 * ddSystem reports every hero born.
 */
using ND;
using MiniJSON;
using System;
using System.Linq;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using Steamworks;
using System.Globalization;
using System.Collections.Generic;
using System.Collections;

namespace Solvenex {
    public class GameDataMgr : MonoBehaviour ,Observer{
        bool isConnectedOver = true; 
        //玩家的数据
        [System.NonSerialized]
        public List<RecordMgr> recordMgr_list;
        //key为唯一ID  value为data
        Dictionary<string, string> data_str_dict;

        /// <summary>
        /// Holds, for each synchronised genius slot, the Genius taken from whichever record has the
        /// highest level in that slot; rebuilt whenever the full set of records is loaded and
        /// consumed by Update and EndGame.
        /// </summary>
        List<Genius> sync_genius_list;

        DDSystem ddSystem;

        public GameObject recordMgr_prefab;
        public VersionData versionData;

        /// <summary>
        /// Set by LoadRecord to the first record whose owner id matches both OwnerUniqueId and the
        /// local player's TagObject id; online saving writes only this record.
        /// </summary>
        RecordMgr localRecordMgr;

        /// <summary>
        /// True for single-player and local multiplayer; chooses between owner-id matching and
        /// index matching in RpcGeniusTakeEffect, and between the two save paths in SaveData.
        /// </summary>
        bool isLocalGame;

        /// <summary>
        /// Makes Test run at most once per component lifetime; Init does not reset it.
        /// </summary>
        bool isTestLoadData;

        int connectedOver_num;

        /// <summary>
        /// Arms Update: when true and all heroes are born, the synchronised geniuses fire once and
        /// the flag is cleared.
        /// </summary>
        bool isCanTriggerGenius; //触发天赋
        /// <summary>
        /// Guards RpcGeniusTakeEffect so that it applies effects only once for each time Update
        /// fires.
        /// </summary>
        bool isHadRpcGenius; //已经发送了给其他玩家

        [System.NonSerialized]
        public List<string> unLockEquipList;
        [System.NonSerialized]
        public List<string> unLockPropsList;

        /// <summary>
        /// Reads the local player's id from the lobby controller on every access, so it follows
        /// whatever id the lobby currently holds.
        /// </summary>
        string OwnerUniqueId {
            get {
                return NetworkMgr.gameLobbyCtrl.UniqueId;
            }
        }

        /// <summary>
        /// Init must run before any load method, because it creates the lists and dictionary they
        /// write to and finds the DDSystem.
        /// </summary>
        void Start() {
            Init();
            GameRoundUpSub.GetInstance().addObserver(this);
        }

        /// <summary>
        /// Only acts when test mode is on; PVE tests load from the local save after a short delay,
        /// other modes only hand each Photon player its test record.
        /// </summary>
        public void StartTest() {
            if(GameSettingMgr.singleton.isTest) {
                if(GameSettingMgr.singleton.gameMode == GameMode.PVE) {
                    StartCoroutine(DelayStartTest());
                } else {
                    for(int i = 0; i < PhotonNetwork.PlayerList.Length; i++) {
                        // Gives player i the i-th test record, so the test list needs at least as
                        // many entries as PhotonNetwork.PlayerList.
                        PhotonNetwork.PlayerList[i].TagObject = GameSettingMgr.singleton.testGameRecordData_list[i];  
                    }
                }
            }
        }

        /// <summary>
        /// Waits two end-of-frame yields before Test, giving other objects those frames before
        /// records are loaded.
        /// </summary>
        IEnumerator DelayStartTest() {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            Test();
        }

        /// <summary>
        /// Resets all per-match state but keeps an already found DDSystem; called at the start of
        /// each load path and after errors and EndGame.
        /// </summary>
        void Init() {
            data_str_dict = new Dictionary<string, string>();
            localRecordMgr = null;
            IsLoadRecordOver = false;
            recordMgr_list = new List<RecordMgr>();
            isConnectedOver = false;
            isCanTriggerGenius = false;
            sync_genius_list = new List<Genius>();
            if(ddSystem == null) {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
        }

        /// <summary>
        /// Non-online tests read the slot numbers from the test list, clear that list, then load
        /// those slots from this machine's save; online tests go through the normal SyncData
        /// handshake.
        /// </summary>
        void Test() {
            if(isTestLoadData) return;
            isTestLoadData = true;
            string data_str = GameDataPersistance.GetRecordData();
            PhotonNetwork.LocalPlayer.TagObject = GameSettingMgr.singleton.testGameRecordData_list[0];
            if(GameSettingMgr.singleton.gameType == GameType.SingelPlayer || GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer) {
                isLocalGame = true;
            } else {
                isLocalGame = false;
            }
            if(GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer) {
                Dictionary<string,object> data_dict = Json.Deserialize(data_str) as Dictionary<string,object>;
                List<object> record_list = (List<object>)data_dict["record"];
                List<int> record_index_list = new List<int>();
                foreach(GameRecordData my_record in GameSettingMgr.singleton.testGameRecordData_list) {
                    record_index_list.Add(my_record.record_index);
                }
                // The list is cleared only after its indices are copied out, since the loop below
                // does not read it again.
                GameSettingMgr.singleton.testGameRecordData_list.Clear();
                foreach(int record_index in record_index_list) {
                    object record = record_list[record_index];
                    // AddRecord(record,index) calls LoadRecordOver once the count reaches
                    // player_num, so the last slot here starts the game.
                    AddRecord(record,record_index);
                }
                isCanTriggerGenius = false;
            } else {
                isCanTriggerGenius = false;
                SyncData();
            }
        }

        /// <summary>
        /// 同步所有玩家数据,MasterClient发起,每个玩家都要发送数据
        /// </summary>
        public void SyncData() {
            // Init runs first, so any records, received save texts and chosen geniuses from an
            // earlier sync are dropped before the handshake starts.
            Init();
            if(GameSettingMgr.singleton.gameType == GameType.SingelPlayer || GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer) {
                isLocalGame = true;
            } else {
                isLocalGame = false;
            }
            Debug.LogWarning("SyncData");
            // Started by string name so that SendDateToOther can stop it with
            // StopCoroutine("CheckConnectedOverTimer"); Unity stops string-started coroutines only
            // by name.
            StartCoroutine("CheckConnectedOverTimer");
            // RpcConnectedOver is handed to ddSystem.HandshakeAction as the callback; if it has
            // not been called within 60 seconds, the timer above returns to the main menu.
            ddSystem.HandshakeAction(RpcConnectedOver,"GameDataMgr_RpcConnectedOver",false);
        }

        /// <summary>
        /// Prepares the local player's Photon TagObject from save slot 0 (slot index, genius level
        /// and round), which SendDateToOther later casts and broadcasts.
        /// </summary>
        public void LoadDataOnline() {
            if(GameSettingMgr.singleton.gameType == GameType.SingelPlayer || GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer) {
                isLocalGame = true;
            } else {
                isLocalGame = false;
            }
            string local_record_data = GameDataPersistance.GetRecordData();
            Dictionary<string,object> data_dict = Json.Deserialize(local_record_data) as Dictionary<string,object>;
            // The playerID edit here stays in data_dict only; this method does not serialise or
            // store data_dict.
            if(!data_dict.ContainsKey("playerID")) {
                data_dict.Add("playerID",OwnerUniqueId);
            } else {
                data_dict["playerID"] = OwnerUniqueId;
            }
            List<object> record_list = (List<object>)data_dict["record"];
            GameRecordData my_record = new GameRecordData();
            my_record.user_unique_id = OwnerUniqueId;
            my_record.record_index = 0;
            Dictionary<string,object> record_dict = record_list[0] as Dictionary<string,object>;
            Dictionary<string,object> genius_dict = record_dict["genius"] as Dictionary<string,object>;
            // Convert.ToInt32 is used because MiniJSON returns numbers as boxed long or double,
            // which a direct int cast would reject.
            my_record.record_level = Convert.ToInt32(genius_dict["level"]);
            my_record.gameRound = Convert.ToInt32(record_dict["gameRound"]);
            PhotonNetwork.LocalPlayer.TagObject = my_record;
        }

        /// <summary>
        /// Used to show the save-slot UI: it injects the current player id into the save JSON and
        /// passes the result and GameSettingMgr's type_list to recordUI, if that UI exists.
        /// </summary>
        public void StartLoadData() {
            Init();
            if(GameSettingMgr.singleton.gameType == GameType.SingelPlayer || GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer) {
                isLocalGame = true;
            } else {
                isLocalGame = false;
            }
            isConnectedOver = true;
            connectedOver_num = 0;
            string local_record_data = GameDataPersistance.GetRecordData();
            Dictionary<string,object> data_dict = Json.Deserialize(local_record_data) as Dictionary<string,object>;
            if(!data_dict.ContainsKey("playerID")) {
                data_dict.Add("playerID",OwnerUniqueId);
            } else {
                data_dict["playerID"] = OwnerUniqueId;
            }
            local_record_data = Json.Serialize(data_dict);
            if(UIMgr.Instance.recordUI) {
                UIMgr.Instance.recordUI.InitRecord(GameSettingMgr.singleton.type_list,local_record_data);
            }
        }

        /// <summary>
        /// Fails the handshake stage after 60 seconds unless SendDateToOther stops it first.
        /// </summary>
        IEnumerator CheckConnectedOverTimer() {
            yield return new WaitForSeconds(60);
            StartCoroutine(ErrorBackToMainMenu());
        }

        /// <summary>
        /// Clears all loaded state, shows the localised load-error text in red for two seconds,
        /// then loads the main menu.
        /// </summary>
        IEnumerator ErrorBackToMainMenu() {
            connectedOver_num = 0;
            Init();
            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.load_record_error_str[GameSettingMgr.singleton.language],Color.red);
            yield return new WaitForSeconds(2);
            UIMgr.Instance.sceneChange.LoadMainMenu();
        }

        /// <summary>
        /// Handshake callback: once it fires, this client moves on to broadcasting its own save
        /// data.
        /// </summary>
        public void RpcConnectedOver() {
            isConnectedOver = true;
            SendDateToOther();
           
        }

        /// <summary>
        /// Swaps the 60-second handshake timer for a 100-second data timer. It then broadcasts this
        /// player's full save JSON, with playerID set to the current id, plus the slot index, level
        /// and round from its TagObject. The TagObject cast assumes LoadDataOnline or a test setup
        /// has already set it.
        /// </summary>
        void SendDateToOther() {
            Debug.LogWarning("SendDateToOther");
            isConnectedOver = true;
            StopCoroutine("CheckConnectedOverTimer");
            StartCoroutine("CheckLoadDataTimer");
            string local_record_data = GameDataPersistance.GetRecordData();
            Dictionary<string,object> data_dict = Json.Deserialize(local_record_data) as Dictionary<string,object>;
            if(!data_dict.ContainsKey("playerID")) {
                data_dict.Add("playerID",OwnerUniqueId);
            } else {
                data_dict["playerID"] = OwnerUniqueId;
            }
            local_record_data = Json.Serialize(data_dict);
            GameRecordData my_record = (GameRecordData)PhotonNetwork.LocalPlayer.TagObject;
            Debug.LogWarning("SendDateToOther self data is: " + local_record_data);
            // RpcTarget.All includes the sender, so every client, this one too, gets this player's
            // data through the RpcSendDataToOther RPC.
            ddSystem.photonView.RPC("RpcSendDataToOther",RpcTarget.All,PhotonNetwork.LocalPlayer,OwnerUniqueId,local_record_data,my_record.record_index,my_record.record_level,my_record.gameRound);
            // GetDataPreparedOver is the callback for this second handshake; CheckLoadDataTimer
            // fails the load if it does not fire within 100 seconds.
            ddSystem.HandshakeAction(GetDataPreparedOver,"GameDataMgr_GetDataPreparedOver",false);
        }

        /// <summary>
        /// Receiving side of the broadcast: stores the sender's save text under its unique id and
        /// sets the sender's Photon TagObject to a fresh GameRecordData, so GetDataPreparedOver can
        /// pair players with their slots.
        /// </summary>
        public void RpcSendDataToOther(Player player,string unique_id,string data,int record_index,int record_level,int gameRound) {
            if(data_str_dict.ContainsKey(unique_id)) {
                data_str_dict[unique_id] = data;
            } else {
                data_str_dict.Add(unique_id,data);
            }
            GameRecordData record = new GameRecordData();
            record.record_index = record_index;
            record.user_unique_id = unique_id;
            record.record_level = record_level;
            record.gameRound = gameRound;
            player.TagObject = record;
            Debug.LogWarning("RpcGetDataFormOtherOver " + unique_id);
        }

        //所有数据准备好
        void GetDataPreparedOver() {
            // Stopped by name, matching the string-based StartCoroutine in SendDateToOther.
            StopCoroutine("CheckLoadDataTimer");
            if(GameSettingMgr.singleton.isTest) {
                // In test mode the master client drops any records it already built, so the test
                // records below replace them.
                if(PhotonNetwork.IsMasterClient) {
                    foreach(RecordMgr rm in recordMgr_list)  {
                        Destroy(rm.gameObject);
                    }
                    recordMgr_list.Clear();
                }
                List<GameRecordData> testGameRecordDatas = new List<GameRecordData>();
                foreach(GameRecordData gData in GameSettingMgr.singleton.testGameRecordData_list) {
                    testGameRecordDatas.Add(gData);
                }
                GameSettingMgr.singleton.testGameRecordData_list.Clear();
                List<string> data_str_list = new List<string>(data_str_dict.Values);
                foreach(GameRecordData my_record in testGameRecordDatas) {
                    if(my_record != null) {
                        string str = "";
                        if(data_str_dict.ContainsKey(my_record.user_unique_id)) {
                            str = data_str_dict[my_record.user_unique_id];
                        } else {
                            // When a test record's user_unique_id is not a received id, it is
                            // parsed as a position in the received texts instead, e.g. "1" selects
                            // the second value of data_str_dict.Values.
                            str = data_str_list[int.Parse(my_record.user_unique_id,CultureInfo.InvariantCulture)];
                        }
                        Dictionary<string,object> data_dict = Json.Deserialize(str) as Dictionary<string,object>;
                        List<object> record_list = (List<object>)data_dict["record"];
                        object record = record_list[my_record.record_index];
                        AddRecord(record,my_record.user_unique_id,my_record.record_index);
                    }
                }
            } else {
                // Each Photon player must have a TagObject with an id whose save text arrived and
                // holds the requested slot; any player that fails this starts the error return to
                // the main menu.
                foreach(Player temp in PhotonNetwork.PlayerList) {
                    GameRecordData my_record = temp.TagObject as GameRecordData;
                    string sent_data;
                    object record = null;
                    if(my_record != null && my_record.user_unique_id != null && data_str_dict.TryGetValue(my_record.user_unique_id,out sent_data)) {
                        record = GetSentRecord(sent_data,my_record.record_index);
                    }
                    if(record != null) {
                        // The online AddRecord overload calls LoadRecordOver(false) once the count
                        // reaches player_num.
                        AddRecord(record,my_record.user_unique_id,my_record.record_index);
                    } else {
                        Debug.LogError("Some Player did't send data over!!!");
                        StartCoroutine(ErrorBackToMainMenu());
                    }
                }
            }
            // Runs after both the test and the normal path, including when a player's data was
            // missing.
            OffLineDataMgr.singleton.SavePlayerData();
        }

        IEnumerator CheckLoadDataTimer() {
            yield return new WaitForSeconds(100);
            StartCoroutine(ErrorBackToMainMenu());
        }

        /// <summary>
        /// Returns the slot at record_index from a received save JSON, or null when the text is
        /// empty, is not a JSON object, has no "record" array, the index is outside it, or the slot
        /// is not an object. For example, index 4 on a four-slot array gives null.
        /// </summary>
        private static object GetSentRecord(string data,int record_index) {
            if(string.IsNullOrEmpty(data)) return null;
            Dictionary<string,object> data_dict = Json.Deserialize(data) as Dictionary<string,object>;
            object record_obj;
            if(data_dict == null || !data_dict.TryGetValue("record",out record_obj)) return null;
            List<object> record_list = record_obj as List<object>;
            if(record_list == null || record_index < 0 || record_index >= record_list.Count) return null;
            return record_list[record_index] as Dictionary<string,object>;
        }

       
       
        /// <summary>
        /// Waits each frame until geniuses are armed and ddSystem says all heroes exist. It then
        /// clears the arm flag, so this runs once per arming, fires each chosen synchronised
        /// genius, and applies per-record geniuses through RpcGeniusTakeEffect.
        /// </summary>
        void Update() {
            if(isCanTriggerGenius && ddSystem.IsBornAllHero()) {
                isCanTriggerGenius = false;
                // Reset just before the call below, so the guard in RpcGeniusTakeEffect lets this
                // trigger through once.
                isHadRpcGenius = false;
                foreach(var genius in sync_genius_list) {
                    if(genius != null) {
                        genius.TakeEffect();
                    }
                }
                RpcGeniusTakeEffect();
            }
        }

        void RpcGeniusTakeEffect() {
            if(isHadRpcGenius) return;
            isHadRpcGenius = true;
            Debug.LogWarning("RpcGeniusTakeEffect");
            // Online, records are matched to heroes by unique id; locally, record i goes to hero
            // i, and records without a matching live hero are skipped.
            if(!isLocalGame) {
                foreach(RecordMgr record in recordMgr_list) {
                    foreach(Hero hero in ddSystem.heros) {
                        if(hero == null) continue;
                        if(record.ownerUniqueId == hero.UserUniqueID) {
                            record.geniusMgr.TakeEffect(hero);
                        }
                    }
                }
            } else {
                for(int i = 0;i < recordMgr_list.Count;i++) {
                    GeniusMgr geniusBase = recordMgr_list[i].geniusMgr;
                    if(i < ddSystem.heros.Count && ddSystem.heros[i]) {
                        geniusBase.TakeEffect(ddSystem.heros[i]);
                    }
                }
            }
        }

        public void StartGenius() {
            if(!isCanTriggerGenius) {
                isCanTriggerGenius = true;
            }
        }

        /// <summary>
        /// Takes a save JSON and, for slots 0 to 3, converts each slot's genius progress back into
        /// soul through a temporary RecordMgr. It then resets the slot's tree list to the default
        /// tree, its soul to the returned amount and its level to 0, and returns the re-serialised
        /// save. It needs at least four slots in "record".
        /// </summary>
        string RecoverGeniusToSoul (string data) {
            Dictionary<string,object> _dict = Json.Deserialize(data) as Dictionary<string,object>;
            List<object> record_list = (List<object>)_dict["record"];
            GameObject record_mgr_obj = Instantiate(recordMgr_prefab);
            Debug.LogWarning("RecoverGeniusToSoul");
            RecordMgr record_mgr = record_mgr_obj.GetComponent<RecordMgr>();
            for(int i = 0;i < 4;i++) {
                Dictionary<string,object> _record = record_list[i] as Dictionary<string,object>;
                int soul = record_mgr.RecoverGeniusToSoul(_record);

                Dictionary<string,object> _genius_dict = Json.Deserialize(GameDataPersistance.default_genius_tree_list) as Dictionary<string,object>;
                Dictionary<string,object> _genius = _record["genius"] as Dictionary<string,object>;
                _genius["tree_list"] = _genius_dict["tree_list"];
                _genius["soul"] = soul;
                _genius["level"] = 0;

            }
            return Json.Serialize(_dict);
        }

        /// <summary>
        /// Loads a record for the current player without the count check, so it never starts the
        /// game by itself.
        /// </summary>
        public void CheatLoadRecord(object record,int index) {
            LoadRecord(record,index,OwnerUniqueId);
        }

        /// <summary>
        /// 加载数据,除了联网模式,只有本地联机模式可以使用（体验模式） Warning：singleton mode and multi mode
        /// </summary>
        /// <param name="record">Record.</param>
        /// <param name="index">Index from 0 to 3.</param>
        public void AddRecord(object record,int index) {
            // Uses the current player's id for every slot, which suits local play where one
            // machine owns all records; exactly reaching player_num triggers LoadRecordOver with a
            // scene Cover.
            LoadRecord(record,index,OwnerUniqueId);
            if(recordMgr_list.Count == GameSettingMgr.singleton.player_num) {
                LoadRecordOver(true);
            }
        }

        /// <summary>
        /// 加载数据, Warning: online mutil player only
        /// </summary>
        /// <param name="record">Record.</param>
        /// <param name="index">Index from 0 to 3.</param>
        /// <param name="unique_id">Owner unique identifier.</param>
        public void AddRecord(object record,string unique_id,int index) {
            LoadRecord(record,index,unique_id);
            // Uses >= so that a count already at or above player_num still triggers
            // LoadRecordOver, this time through ChangeSceneOnServer.
            if(recordMgr_list.Count >= GameSettingMgr.singleton.player_num) {
                LoadRecordOver(false);
            }
        }

        /// <summary>
        /// 删除存档中指定的角色数据
        /// </summary>
        public void DeleteRecord(out object record, string unique_id,int index) {
            Dictionary<string,object> data_dict = Json.Deserialize("{\"record\":[{\"gameRound\":1,\"isFirstTime\":true,\"isGameRoundUp\":false,\"time\":\"1970/01/01 00:00\",\"unLockEquip\":[],\"unLockProps\":[],\"unLockEntity\":[],\"DifficultyMode\":0,\"isFirstDeath\":true,\"genius\":{\"level\":0, \"soul\":0,\"tree_list\":[{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}}{\"gameRound\":1,\"isFirstTime\":true,\"isGameRoundUp\":false,\"time\":\"1970/01/01 00:00\",\"unLockEquip\":[],\"unLockProps\":[],\"unLockEntity\":[],\"DifficultyMode\":0,\"isFirstDeath\":true,\"genius\":{\"level\":0, \"soul\":0,\"tree_list\":[{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}}{\"gameRound\":1,\"isFirstTime\":true,\"isGameRoundUp\":false,\"time\":\"1970/01/01 00:00\",\"unLockEquip\":[],\"unLockProps\":[],\"unLockEntity\":[],\"DifficultyMode\":0,\"isFirstDeath\":true,\"genius\":{\"level\":0, \"soul\":0,\"tree_list\":[{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}}{\"gameRound\":1,\"isFirstTime\":true,\"isGameRoundUp\":false,\"time\":\"1970/01/01 00:00\",\"unLockEquip\":[],\"unLockProps\":[],\"unLockEntity\":[],\"DifficultyMode\":0,\"isFirstDeath\":true,\"genius\":{\"level\":0, \"soul\":0,\"tree_list\":[{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}}]}") as Dictionary<string,object>;
            List<object> record_list = (List<object>)data_dict["record"];
            record = record_list[0];
            if(OwnerUniqueId == unique_id) {
                Dictionary<string,object> local_data_dict = Json.Deserialize(GameDataPersistance.GetRecordData()) as Dictionary<string,object>;
                List<object> local_record_list = (List<object>)local_data_dict["record"];
                local_record_list[index] = record;
                GameDataPersistance.SetRecordData(Json.Serialize(local_data_dict));
                GameDataPersistance.SaveData();
            }
        }

        /// <summary>
        /// 加载角色数据
        /// </summary>
        /// <param name="record">Record.</param>
        /// <param name="index">Index.</param>
        /// <param name="owner_unique_id">Owner unique identifier.</param>
        public void LoadRecord(object record,int index,string owner_unique_id) {
            // Every call adds a new RecordMgr child under this object; there is no duplicate
            // check, so loading the same slot twice gives two entries.
            Debug.LogWarning("LoadRecord");
            GameObject record_mgr_obj = Instantiate(recordMgr_prefab);
            record_mgr_obj.transform.parent = this.transform;
            RecordMgr record_mgr = record_mgr_obj.GetComponent<RecordMgr>();
            record_mgr.LoadRecord(record,owner_unique_id,index);
            recordMgr_list.Add(record_mgr);
            // Only the first matching record becomes localRecordMgr; later records with the same
            // owner are ignored. The TagObject null check avoids a failing cast before the Photon
            // data is set.
            if(localRecordMgr == null && record_mgr.ownerUniqueId == OwnerUniqueId && PhotonNetwork.LocalPlayer.TagObject != null) {
                if(record_mgr.ownerUniqueId == ((GameRecordData)PhotonNetwork.LocalPlayer.TagObject).user_unique_id) {
                    localRecordMgr = record_mgr;
                }
            }
        }

        /// <summary>
        /// 单机模式 加载角色和天赋在主菜单
        /// </summary>
        public void LoadRecordOnProfile(object record,int record_index) {
            // Main-menu single-player path: each call adds one slot, and the call that brings the
            // count to player_num arms geniuses and picks the synchronised ones.
            isLocalGame = true;
            LoadRecord(record,record_index,OwnerUniqueId);
            if(recordMgr_list.Count == GameSettingMgr.singleton.player_num) {
                isCanTriggerGenius = true;
                int sync_genius_num = recordMgr_list[0].geniusMgr.sync_genius_list.Count;
                sync_genius_list.Clear();
                // For each synchronised slot j, keeps the record with the highest genius level;
                // the strict > keeps the first on ties. For example, levels 2, 3, 3 pick record 1.
                // Every record must have at least as many synchronised geniuses as record 0.
                for(int j = 0;j < sync_genius_num;j++) {
                    int geniusLevel = -1;
                    int playerIndex = -1;
                    for(int i = 0;i < recordMgr_list.Count;i++) {
                        Genius genius = recordMgr_list[i].geniusMgr.sync_genius_list[j];
                        if(genius.Level > geniusLevel) {
                            geniusLevel = genius.Level;
                            playerIndex = i;
                        }
                    }
                    if(playerIndex != -1)
                        sync_genius_list.Add(recordMgr_list[playerIndex].geniusMgr.sync_genius_list[j]);
                }
            }
        }
        //多人加入游戏的时候，要帮没有加入的玩家创建数据
        public void LoadRecordForShowJoin() {
            List<int> reocrdIndexs = new List<int>();
            foreach (RecordMgr record in recordMgr_list)
            {
                reocrdIndexs.Add(record.record_index);
            }
            List<object> recordDatas;
            Dictionary<string,object> info_dict = Json.Deserialize(GameDataPersistance.GetRecordData()) as Dictionary<string,object>;
            recordDatas = (List<object>)info_dict["record"];
            for (int i = 0; i < 4; i++)
            {
                if (!reocrdIndexs.Contains(i))
                {
                    //加载多出来的数据
                    LoadRecord(recordDatas[i], i, OwnerUniqueId);
                    return;
                }
            }
        }

        /// <summary>
        /// 单机模式 重新链接
        /// </summary>
        public void LoadRecordReconnect(object record,int record_index,string unique_id) {
            // Same finishing logic as LoadRecordOnProfile, but the record keeps the given owner id
            // and the local or online flag follows the game type.
            if(GameSettingMgr.singleton.gameType == GameType.SingelPlayer || GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer) {
                isLocalGame = true;
            } else {
                isLocalGame = false;
            }
            Debug.LogWarning("LoadRecordReconnect : " + unique_id);
            LoadRecord(record,record_index,unique_id);
            if(recordMgr_list.Count == GameSettingMgr.singleton.player_num) {
                isCanTriggerGenius = true;
                int sync_genius_num = recordMgr_list[0].geniusMgr.sync_genius_list.Count;
                sync_genius_list.Clear();
                // Same highest-level-per-slot selection as in LoadRecordOnProfile, over all
                // records loaded so far.
                for(int j = 0;j < sync_genius_num;j++) {
                    int geniusLevel = -1;
                    int playerIndex = -1;
                    for(int i = 0;i < recordMgr_list.Count;i++) {
                        Genius genius = recordMgr_list[i].geniusMgr.sync_genius_list[j];
                        if(genius.Level > geniusLevel) {
                            geniusLevel = genius.Level;
                            playerIndex = i;
                        }
                    }
                    if(playerIndex != -1)
                        sync_genius_list.Add(recordMgr_list[playerIndex].geniusMgr.sync_genius_list[j]);
                }
            }
        }

        /// <summary>
        /// Set true at the end of LoadRecordOver and back to false by Init.
        /// </summary>
        public bool IsLoadRecordOver {
            get; protected set;
        }

        /// <summary>
        /// 加载角色信息完成,加载初步数据后调用此函数.
        /// </summary>
        public void LoadRecordOver(bool isChangeScene) {
           //开始启动游戏
           Debug.LogWarning("StartGame");
            if(GameSettingMgr.singleton.isTest && PhotonNetwork.IsMasterClient) {
                isCanTriggerGenius = true;
            } else {
                isCanTriggerGenius = false;
            }
            bool isFirstTime = IsFirstTime();

            // Reads record 0, so at least one record must be loaded before this is called.
            int temp_sync_genius_num = recordMgr_list[0].geniusMgr.sync_genius_list.Count;
            sync_genius_list.Clear();
            for(int j = 0; j < temp_sync_genius_num; j++) {
                int geniusLevel = -1;
                int playerIndex = -1;
                for(int i = 0; i < recordMgr_list.Count; i++) {
                    Genius genius = recordMgr_list[i].geniusMgr.sync_genius_list[j];
                    if(genius.Level > geniusLevel) {
                        geniusLevel = genius.Level;
                        playerIndex = i;
                    }
                }
                if(playerIndex != -1)
                    sync_genius_list.Add(recordMgr_list[playerIndex].geniusMgr.sync_genius_list[j]);
            }
            if(UIMgr.Instance && UIMgr.Instance.sceneChange) {
                UIMgr.Instance.sceneChange.transform.localPosition = new Vector3(0,0,0);
            }
            if(!GameSettingMgr.singleton.isTest) {
                SceneChange.LoadScene loadScene;
                if(isFirstTime) {
                    loadScene = SceneChange.LoadScene.Story_1;
                } else {
                    loadScene = SceneChange.LoadScene.GeniusUI;
                }
                // true covers the current scene locally (local and test-style loading); false goes
                // through ChangeSceneOnServer (online loading).
                if(isChangeScene) {
                    UIMgr.Instance.sceneChange.Cover(loadScene);
                } else {
                    UIMgr.Instance.sceneChange.ChangeSceneOnServer(loadScene);
                }
            }
            IsLoadRecordOver = true;
        }

        /// <summary>
        /// 重新开始游戏，因为数据都有了，直接切换场景就OK
        /// </summary>
        public void RestartGame() {
            Debug.LogWarning("GameDataMgr RestartGame" + (isCanTriggerGenius.ToString()));
            // With no records there is nothing to pick from, and reading record 0 below would
            // fail.
            if(recordMgr_list.Count <= 0) {
                Debug.LogError("Record Not Exit");
                return;
            }
            if(isCanTriggerGenius) {
                isCanTriggerGenius = false;
                return;
            }
            isCanTriggerGenius = true;
            GameRoundOver = false;
            int temp_sync_genius_num = recordMgr_list[0].geniusMgr.sync_genius_list.Count;
            sync_genius_list.Clear();
            for(int j = 0; j < temp_sync_genius_num; j++) {
                int geniusLevel = -1;
                int playerIndex = -1;
                for(int i = 0; i < recordMgr_list.Count; i++) {
                    Genius genius = recordMgr_list[i].geniusMgr.sync_genius_list[j];
                    if(genius.Level > geniusLevel) {
                        geniusLevel = genius.Level;
                        playerIndex = i;
                    }
                }
                if(playerIndex != -1)
                    sync_genius_list.Add(recordMgr_list[playerIndex].geniusMgr.sync_genius_list[j]);
            }
        }

        /// <summary>
        /// Ends every chosen synchronised genius, destroys all RecordMgr objects and resets state
        /// through Init; the null check covers a call before Start has run Init.
        /// </summary>
        public void EndGame() {
            if(sync_genius_list == null) {
                return;
            }
            int geniusCount = sync_genius_list.Count;
            for(int i = 0; i < geniusCount; i++) {
                sync_genius_list[i].GeniusEnd();
            }
            foreach(var record in recordMgr_list)
            {
                Destroy(record.gameObject);
            }
            recordMgr_list.Clear();
            Init();
        }

        /// <summary>
        /// Asks each loaded record to reload its data; no other state here changes.
        /// </summary>
        public void ReloadData() {
            foreach(var record in recordMgr_list) {
                record.ReloadData();
            }
        }

        /// <summary>
        /// Has each record's genius manager read soul from the bag system; the null check covers a
        /// call before Init.
        /// </summary>
        public void ReadSoulFromBagSystem() {
            if(recordMgr_list == null) {
                return;
            }
            foreach(var item in recordMgr_list) {
                item.geniusMgr.ReadSoulFromBagSystem();
            }
        }

        /// <summary>
        /// player_index is a position in recordMgr_list, not a save slot number, and must be in
        /// range.
        /// </summary>
        public void DeletePlayerDataForShow(int player_index) {
            RecordMgr record = recordMgr_list[player_index];
            recordMgr_list.Remove(record);
            Destroy(record.gameObject);
        }

        /// <summary>
        /// Removes records whose owner id matches no current Photon player's TagObject id, plus
        /// null entries (destroyed Unity objects compare equal to null). They are collected first
        /// and removed afterwards, since removing from the list during the loop would shift the
        /// indices.
        /// </summary>
        public void DeletePlayerDataNotInRoom() {
            if(recordMgr_list == null) {
                return;
            }
            List<RecordMgr> recordMgr_to_delete_list = new List<RecordMgr>();
            for(int i = 0; i < recordMgr_list.Count; i++) {
                RecordMgr recordMgr = recordMgr_list[i];
                if(recordMgr == null) {
                    recordMgr_to_delete_list.Add(recordMgr);
                } else {
                    bool isFind = false;
                    foreach(Player player in PhotonNetwork.PlayerList) {
                        if(player.TagObject != null && (recordMgr.ownerUniqueId == ((GameRecordData)player.TagObject).user_unique_id)) {
                            isFind = true;
                            break;
                        }
                    }
                    if(!isFind) {
                        Debug.LogWarning("DeletePlayerDataNotInRoom " + recordMgr.ownerUniqueId);
                        recordMgr_to_delete_list.Add(recordMgr);
                    }
                }

            }
            for(int i = 0; i < recordMgr_to_delete_list.Count; i++) {
                recordMgr_list.Remove(recordMgr_to_delete_list[i]);
                if(recordMgr_to_delete_list[i] != null)
                    Destroy(recordMgr_to_delete_list[i].gameObject);
            }
            recordMgr_to_delete_list.Clear();
        }

        /// <summary>
        /// 监听游戏轮次结束事件
        /// </summary>
        /// <param name="obEvent">Ob event.</param>
        public void onNotify(ObEvent obEvent) {

            // GameRoundUp events carry the finished round as a boxed int, so the unboxing cast
            // requires exactly an int.
            if(obEvent.type == ObEventType.GameRoundUp) {
                int whichGameRoundOver = (int)obEvent.obj;
                GameRoundUp(whichGameRoundOver);
            }
        }
        /// <summary>
        /// Unsubscribing here stops the round-up subject from notifying a destroyed component.
        /// </summary>
        void OnDestroy() {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub() {
            GameRoundUpSub.GetInstance().removeObserver(this);
        }

        /// <summary>
        /// Writes this player's records back to the local save. It does nothing during a recorded
        /// playback or profile session reported by the manager singleton, and nothing outside PVE.
        /// </summary>
        public void SaveData() {
            if(LudeoManager.Instance && LudeoManager.Instance.ProfileString != null) return;
            if(LudeoManager.Instance && LudeoManager.Instance.wasLudeoPlayback) return;
            if(GameSettingMgr.singleton.gameMode != GameMode.PVE) return;
            Debug.LogWarning("GameDataMGR SaveData");
            // Local mode writes every loaded record owned by the current player into its own slot;
            // other owners' records are skipped.
            if(isLocalGame) {
                if(recordMgr_list == null) {
                    Debug.LogError("save error");
                    return;
                }
                
                Dictionary<string,object> data_dict = Json.Deserialize(GameDataPersistance.GetRecordData()) as Dictionary<string,object>;
                List<object> record_list = (List<object>)data_dict["record"];
                
                for(int i = 0; i < recordMgr_list.Count; i++) {
                    RecordMgr recordMgr = recordMgr_list[i];
                    if(recordMgr.ownerUniqueId != OwnerUniqueId) continue;
                    int localRecordLevel = Convert.ToInt32((((record_list[recordMgr.record_index] as Dictionary<string,object>)["genius"] as Dictionary<string,object>)["level"]));
                    int inGameLevel = recordMgr.geniusMgr.level;
                    // A save never lowers genius level: for example, a stored level 4 with an
                    // in-game level 3 skips that record and keeps the stored one.
                    if(localRecordLevel > inGameLevel) {
                        Debug.LogErrorFormat("Data maybe error,the save record level : {0}, but current level : {1}. The current level must largger than data level",localRecordLevel,inGameLevel);
                        continue;
                    } else {
                        // An owner id of five characters or fewer outside test mode aborts the
                        // whole save, so records already updated in this loop are not written
                        // either.
                        if(recordMgr.ownerUniqueId.Length <= 5 && !GameSettingMgr.singleton.isTest) {
                            Debug.LogErrorFormat("Data maybe error , unique_id {0} is too short",recordMgr.ownerUniqueId);
                            return;
                        }
                        record_list[recordMgr.record_index] = recordMgr.GetRecord();
                    }
                }
                // The save is written back only after the loop, so all updated slots go out in one
                // SetRecordData and SaveData.
                GameDataPersistance.SetRecordData(Json.Serialize(data_dict));
                GameDataPersistance.SaveData();
            } else {
                if(recordMgr_list == null) {
                    Debug.LogError("save error recordMgr_list is null");
                    return;
                }
                // Online mode saves only localRecordMgr, and only if it belongs to the current id;
                // every failed check returns before anything is written.
                if(localRecordMgr == null) {
                    Debug.LogError("save error local_recordMgr is null");
                    return;
                }
                Debug.LogWarning("local_recordMgr Data ,steam id " + localRecordMgr.ownerUniqueId + " record_index " + localRecordMgr.record_index);
                if(localRecordMgr.ownerUniqueId != OwnerUniqueId) {
                    Debug.LogError("save error , local_recordMgr ownerUniqueId not same");
                    return;
                }

                Dictionary<string,object> data_dict = Json.Deserialize(GameDataPersistance.GetRecordData()) as Dictionary<string,object>;
                List<object> record_list = (List<object>)data_dict["record"];

                int localRecordLevel = Convert.ToInt32(((record_list[localRecordMgr.record_index] as Dictionary<string, object>)["genius"] as Dictionary<string, object>)["level"]);
                int inGameLevel = localRecordMgr.geniusMgr.level;
                if(localRecordLevel > inGameLevel) {
                    Debug.LogErrorFormat("Data maybe error,the save record level : {0}, but current level : {1}. The current level must largger than data level",localRecordLevel,inGameLevel);
                    return;
                } else {
                    if(localRecordMgr.ownerUniqueId.Length <= 5 && !GameSettingMgr.singleton.isTest) {
                        Debug.LogErrorFormat("Data maybe error , unique_id {0} is too short",localRecordMgr.ownerUniqueId);
                        return;
                    }
                    record_list[localRecordMgr.record_index] = localRecordMgr.GetRecord();
                    GameDataPersistance.SetRecordData(Json.Serialize(data_dict));
                    GameDataPersistance.SaveData();
                }
            } 
        }


        //===== 游戏流程相关 =====
        /// <summary>
        /// 判断是否第一次进入游戏
        /// </summary>
        /// <returns><c>true</c>, if first time was ised, <c>false</c> otherwise.</returns>
        public bool IsFirstTime() {
            // True when at least one loaded record is first-time; an empty list gives false.
            bool is_first_time = false;
            for(int i = 0; i < recordMgr_list.Count; i++) {
                if(recordMgr_list[i].isFirstTime) {
                    is_first_time = true;
                    break;
                }
            }
            return is_first_time;
        }

        public bool IsAllFirstTime() {
            // Online play always reports false; locally, every record must be first-time, and an
            // empty list gives true.
            if(GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer) return false;
            bool is_first_time = true;
            for(int i = 0; i < recordMgr_list.Count; i++) {
                if(!recordMgr_list[i].isFirstTime) {
                    is_first_time = false;
                    break;
                }
            }
            return is_first_time;
        }

        /// <summary>
        /// True once the number of loaded records reaches the configured player count.
        /// </summary>
        public bool isLoadDataEnd() {
            return recordMgr_list.Count >= GameSettingMgr.singleton.player_num;
        }

        /// <summary>
        /// 进入游戏后调用，所有角色不再是第一次进入游戏
        /// </summary>
        public void SetFirstTime() {
            // Clears the first-time flag on every loaded record, so IsFirstTime returns false from
            // then on.
            for(int i = 0; i < recordMgr_list.Count; i++) {
                recordMgr_list[i].isFirstTime = false;
            }
        }

        /// <summary>
        /// True if any loaded record still has its first-death flag; an empty list gives false.
        /// </summary>
        public bool IsFirstDeath() {
            bool is_first_death = false;
            foreach(var record in recordMgr_list) {
                if(record.isFirstDeath) {
                    is_first_death = true;
                    break;
                }
            }
            return is_first_death;
        }

        /// <summary>
        /// Clears the first-death flag on every loaded record, so IsFirstDeath returns false from
        /// then on.
        /// </summary>
        public void SetFirstDeath() {
            foreach(var record in recordMgr_list) {
                record.isFirstDeath = false;
            }
        }

        public GameDifficultyMode.DifficultyMode GetGameMode() {
            // Starts at Nightmare and drops to Normal if any record has not had a round-up or is
            // set to Normal; no records at all gives Normal.
            GameDifficultyMode.DifficultyMode gamemode = GameDifficultyMode.DifficultyMode.Nightmare;
            if(recordMgr_list == null || recordMgr_list.Count == 0) return GameDifficultyMode.DifficultyMode.Normal;
            foreach(var record in recordMgr_list) {
                if(!record.isGameRoundUp || record.gamemode == GameDifficultyMode.DifficultyMode.Normal) {
                    gamemode = GameDifficultyMode.DifficultyMode.Normal;
                }
            }
            return gamemode;
        }

        /// <summary>
        /// Only records that have had a round-up take the new mode; the others keep theirs.
        /// </summary>
        public void SetGameMode(GameDifficultyMode.DifficultyMode mode ) {
            Debug.LogWarning(mode);
            foreach(var record in recordMgr_list) {
                if(record.isGameRoundUp) {
                    record.gamemode = mode;
                }
            }
        }

        /// <summary>
        /// Set by GameRoundUp and cleared by RestartGame.
        /// </summary>
        public bool GameRoundOver {
            get; protected set;
        }
        /// <summary>
        /// 一轮结束，准备下一轮
        /// </summary>
        /// <param name="whichGameRoundOver">Which game round over.</param>
        public void GameRoundUp(int whichGameRoundOver) {
            // Increments gameRound when the record's round is at most the finished one, or
            // whenever round 3 or later finished. For example, round 2 finished: a record at round
            // 2 goes to 3, one at round 3 stays. The nightmare counter follows the same rule, but
            // only in Nightmare.
            bool isNightMode = GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare;
            foreach(var record in recordMgr_list) {
                record.isGameRoundUp = true;
                if(record.gameRound <= whichGameRoundOver || whichGameRoundOver >= 3) {
                    record.gameRound++;
                }
                if(isNightMode) {
                    if(record.nightmare_gameRound <= whichGameRoundOver || whichGameRoundOver >= 3) {
                        record.nightmare_gameRound++;
                    }
                }
            }
            GameRoundOver = true;
            // Soul is re-read through the gameDataMgr that ddSystem holds.
            ddSystem.gameDataMgr.ReadSoulFromBagSystem();
        }


        /// <summary>
        /// Returns the lowest genius level among loaded records; null gives 1, while an empty list
        /// gives the starting value 10000.
        /// </summary>
        public int GetRecordLevel() {
            if(recordMgr_list == null) {
                return 1;
            }
            int level = 10000;
            for(int i = 0; i < recordMgr_list.Count; i++) {
                if(recordMgr_list[i] != null && recordMgr_list[i].geniusMgr.level < level) {
                    level = recordMgr_list[i].geniusMgr.level;
                }
            }
            return level;
        }

        /// <summary>
        /// Sets every record to the given round; zero or negative values are ignored.
        /// </summary>
        public void TestSetGameRound(int game_round) {
            if(game_round > 0) {
                foreach(var record in recordMgr_list) {
                    record.gameRound = game_round;
                }
            }
        }

        /// <summary>
        /// True if any loaded record has had a round-up; an empty list gives false.
        /// </summary>
        public bool IsHadGameRoundUp() {
            bool is_had_game_round_up = false;
            foreach(var record in recordMgr_list) {
                if(record.isGameRoundUp) {
                    is_had_game_round_up = true;
                    break;
                }
            }
            return is_had_game_round_up;
        }

        /// <summary>
        /// Returns the live list, so callers see later rebuilds and any changes they make affect
        /// this object.
        /// </summary>
        public List<Genius> GetSyncGeniuList() {
            return sync_genius_list;
        }

        /// <summary>
        /// True if any loaded record has the fortune genius flag set; an empty list gives false.
        /// </summary>
        public bool IsHadFortuneGenius() {
            bool is_had = false;
            foreach(var record in recordMgr_list) {
                if(record.isHadFortuneGenius) {
                    is_had = true;
                    break;
                }
            }
            return is_had;
        }

        /// <summary>
        /// Both the getter and the setter use the seed stored on the first record only, so at least
        /// one record must be loaded.
        /// </summary>
        public int GetEvilHunterAppearanceSeed() {
            return recordMgr_list[0].recordGameDataInfo.evilHunterAppearanceSeed;
        }

        public void SetEvilHunterAppearanceSeed(int seed) {
            recordMgr_list[0].recordGameDataInfo.evilHunterAppearanceSeed = seed;
        }
        ///<summary>
        ///根据steamID获得record
        ///</summary>
        public RecordMgr GetRecordMgr(string unique_id) {
            foreach(var record in recordMgr_list) {
                if(record.ownerUniqueId == unique_id) {
                    return record;
                }
            }
            return null;
        }
        //===== 外部接口 =====
        public void UnLockEquip(List<string> equip_list) {
            for(int i = 0; i < recordMgr_list.Count; i++) {
                recordMgr_list[i].UnLockEquip(equip_list);
            }
        }

        public void UnLockEquip(List<Equipment> equip_list) {
            for(int i = 0; i < recordMgr_list.Count; i++) {
                recordMgr_list[i].UnLockEquip(equip_list);
            }
        }

        public void UnLockEquip(List<EquipmentInfo> equip_list) {
            for(int i = 0; i < recordMgr_list.Count; i++) {
                recordMgr_list[i].UnLockEquip(equip_list);
            }
        }

        /// <summary>
        /// With a local record the item unlocks in memory. Without one, the name is appended to
        /// slot 0's "unLockEquip" array in the save text; SetRecordData is called but SaveData is
        /// not.
        /// </summary>
        public void UnLockEquipSpecial(EquipmentInfo equip) {
            if(localRecordMgr != null) {
                List<EquipmentInfo> l = new List<EquipmentInfo>();
                l.Add(equip);
                localRecordMgr.UnLockEquip(l);
            } else {
                Dictionary<string,object> data_dict = Json.Deserialize(GameDataPersistance.GetRecordData()) as Dictionary<string,object>;
                List<object> record_list = (List<object>)data_dict["record"];
                Dictionary<string,object> record_0 = record_list[0] as Dictionary<string,object>;
                List<string> unLockEquip_list = new List<string>();
                // MiniJSON gives arrays as List<object>, so the entries are turned into strings
                // before the name is added.
                if(record_0["unLockEquip"] is List<string>) {
                    unLockEquip_list = record_0["unLockEquip"] as List<string>;
                } else {
                    unLockEquip_list = (record_0["unLockEquip"] as List<object>).ConvertAll(x => {
                        return x.ToString();
                    });
                }
                unLockEquip_list.Add(equip.itemName);
                record_0["unLockEquip"] = unLockEquip_list;
                GameDataPersistance.SetRecordData(Json.Serialize(data_dict));
            }
        }

        /// <summary>
        /// Each overload unlocks the same props on every loaded record.
        /// </summary>
        public void UnLockProps(List<string> props_list) {
            for(int i = 0; i < recordMgr_list.Count; i++) {
                recordMgr_list[i].UnLockProps(props_list);
            }
        }
        public void UnLockProps(List<Props> props_list) {
            for(int i = 0; i < recordMgr_list.Count; i++) {
                recordMgr_list[i].UnLockProps(props_list);
            }
        }
        public void UnLockProps(List<PropsInfo> props_list) {
            for(int i = 0; i < recordMgr_list.Count; i++) {
                recordMgr_list[i].UnLockProps(props_list);
            }
        }

        /// <summary>
        /// Unlocks the named entity on every loaded record.
        /// </summary>
        public void UnLockEntity(string entity_name) {
            for(int i = 0; i < recordMgr_list.Count; i++) {
                recordMgr_list[i].UnLockEntityByName(entity_name);
            }
        }

        /// <summary>
        /// True only if every record reports the entity unlocked; with no records it returns true.
        /// </summary>
        public bool GetIsHadUnLockEntity(string entity_name) {
            for(int i = 0; i < recordMgr_list.Count; i++) {
                if(!recordMgr_list[i].GetIsHadUnLock(entity_name)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same all-records rule as GetIsHadUnLockEntity, using each record's contains-style unlock
        /// check.
        /// </summary>
        public bool GetIsHadUnLockContainsEntity(string entity_name) {
            for(int i = 0; i < recordMgr_list.Count; i++) {
                if(!recordMgr_list[i].GetIsHadContainsUnLock(entity_name)) {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Gets the frame_world game round.
        /// </summary>
        /// <returns>The frame_world game round.</returns>
        public int GetGameRound() {
            if(recordMgr_list == null) {
                return 1;
            }
            int game_round = 10000;
            for(int i = 0; i < recordMgr_list.Count; i++) {
                if(recordMgr_list[i] != null && recordMgr_list[i].gameRound < game_round) {
                    game_round = recordMgr_list[i].gameRound;
                }
            }
            return game_round;
        }
    }
}

/*
 * Restores a saved game slot for one specific owner the first time the game runs on an install. On
 * the first Update the component reads the app owner's 64-bit ID from the lobby controller and
 * looks it up in the inspector-filled recoverRecordData_list. For a match it rewrites that slot's
 * JSON (rounds, a rebuilt genius tree with a computed soul total) and saves it through
 * GameDataPersistance. A PlayerPrefs flag keeps the whole step from running again, and every step
 * reaches the managers through the DDSystem cached in Start.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using MiniJSON;
namespace Solvenex
{
    public class RecoverRecord : MonoBehaviour
    {
        /// <summary>
        /// Inspector-filled table of owner IDs and the progress to restore for each.
        /// </summary>
        public List<RecoverRecordData> recoverRecordData_list;
        /// <summary>
        /// Entity names passed to UnLockEntity when a matching entry asks for a full unlock.
        /// </summary>
        public List<string> lockEntityList;
        DDSystem ddSystem;
        bool isHadInit;
        // Start is called before the first frame update
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        // Update is called once per frame
        void Update()
        {
            // Runs once, on the first frame after Start, so ddSystem is already cached.
            if(!isHadInit)
            {
                isHadInit = true;
                // Any nonzero stored value counts as already recovered; the default 0 means never.
                bool isHadTest = PlayerPrefs.GetInt("isHadRecoverRecord",0) == 0 ? false : true;
                if(!isHadTest)
                {
                    ulong steam_id = ((SteamGameLobbyCtrl)NetworkMgr.gameLobbyCtrl).AppOwner.m_SteamID;
                    // Each matching entry is applied in turn, and each one reads and saves the
                    // stored record data again.
                    foreach (var info in recoverRecordData_list)
                    {
                        if(info.steam_id == steam_id)
                        {
                            // The flag is written before RecoverRecordData runs, so a later launch
                            // skips recovery whatever the outcome of this run.
                            PlayerPrefs.SetInt("isHadRecoverRecord", 1);
                            PlayerPrefs.Save();
                            RecoverRecordData(info);
                        }
                    }
                }
            }
        }

        void RecoverRecordData(RecoverRecordData record_data)
        {
            Dictionary<string, object> all_data_json = Json.Deserialize(GameDataPersistance.GetRecordData()) as Dictionary<string, object>;
            List<object> record_list = (List<object>)all_data_json["record"];
            // record_index is 1-based, so record_index 3 edits record_list[2]; 0 or a negative
            // value is clamped to slot 0.
            int index = record_data.record_index - 1;
            if(index < 0)
            {
                index = 0;
            }
            // record_json is a reference into all_data_json, so the edits below land in the tree
            // that is serialized at the end.
            Dictionary<string, object> record_json = record_list[index] as Dictionary<string, object>;
            record_json["gameRound"] = record_data.gameRound;
            record_json["isFirstTime"] = false;
            record_json["isGameRoundUp"] = true;
            record_json["nightmareGameRound"] = record_data.nightmare_gameRound;
            record_json["time"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm");

            // Handed to the game data manager before the genius section below is rebuilt.
            ddSystem.gameDataMgr.CheatLoadRecord(record_json,index);

            Dictionary<string, object> gene_node_list_json = Json.Deserialize(GameDataPersistance.default_genius_tree_list) as Dictionary<string, object>;
            Dictionary<string, object> genius_json = record_json["genius"] as Dictionary<string, object>;
            // Overwrites the slot's talent trees with the default tree list.
            genius_json["tree_list"] = gene_node_list_json["tree_list"];
            int soul = 50;
            if (record_data.level >= 50)
            {
                soul = 58;
            }
            // Integer arithmetic with level/2 truncated: level 10 gives 50*10 + 11*5*2 = 610,
            // level 7 gives 350 + 8*3*2 = 398, and level 50 switches to 58 per level for 2900 +
            // 51*25*2 = 5450.
            int gene_power = soul * record_data.level + (1 + record_data.level) * (record_data.level / 2) * 2;
            genius_json["soul"] = gene_power;
            // The level is reset to 0 while soul holds the whole computed total.
            genius_json["level"] = 0;

            if(record_data.isUnlockAllManual)
            {
                TestManual();
                UnLockItem();
            }

            GameDataPersistance.SetRecordData(Json.Serialize(all_data_json));
            GameDataPersistance.SaveData();
        }

        void TestManual()
        {
            // Marks every equip and item as picked up, records 1 to 29 random kills per monster
            // and boss (the int upper bound of Range is exclusive), then saves the manual data.
            foreach (var equip_info in ddSystem.manualDataMgr.equip_manual_list)
            {
                ddSystem.manualDataMgr.AddPickupEquip(equip_info.itemName);
            }

            foreach (var item_info in ddSystem.manualDataMgr.item_manual_list)
            {
                ddSystem.manualDataMgr.AddPickupItem(item_info.itemName);
            }

            foreach (var monster_info in ddSystem.manualDataMgr.monster_manual_list)
            {
                int random = UnityEngine.Random.Range(1, 30);
                for (int i = 0; i < random; i++)
                {
                    ddSystem.manualDataMgr.AddKilledMonster(monster_info.monster_name);
                }

            }

            foreach (var boss_info in ddSystem.manualDataMgr.boss_manual_list)
            {
                int random = UnityEngine.Random.Range(1, 30);
                for (int i = 0; i < random; i++)
                {
                    ddSystem.manualDataMgr.AddKilledBoss(boss_info.monster_name);
                }
            }

            ddSystem.manualDataMgr.SaveData();
        }
        void UnLockItem()
        {
            // Unlocks everything currently in the equip and props lock lists, then each named
            // entity.
            ddSystem.equipMgr.UnLockEquipAndSave(ddSystem.equipMgr.LockList);
            ddSystem.propsMgr.UnLockProps(ddSystem.propsMgr.LockList);
            foreach (var entity_name in lockEntityList)
            {
                ddSystem.gameDataMgr.UnLockEntity(entity_name);
            }
        }
    }

    [System.Serializable]
    public class RecoverRecordData
    {
        public ulong steam_id;
        public int gameRound;
        public int nightmare_gameRound;
        public int record_index;
        public int level;
        public bool isUnlockAllManual;
    }
}

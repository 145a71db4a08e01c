/*
 * A lazily created singleton holds a snapshot of the game in progress: the active scene name, a
 * ProfileHolder, and one GameRecordData per Photon player. SaveData fills that snapshot from the
 * DDSystem on the "system" object. It also calls the static SaveHeroList, which mid-run profile
 * saves use as well. ToDataString writes the snapshot as MiniJSON text under an "OffLineData"
 * root, and GetDataFromString rebuilds all three fields from text of that shape. clearData resets
 * them to empty but keeps the cached DDSystem.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Realtime;

namespace Solvenex {
    public class OffLineDataMgr
    {
        public string cur_stage_name;
        public ProfileHolder offlineDataHolder;
        public List<GameRecordData> gameRecordDataList;


        private static OffLineDataMgr m_singleton;
        /// <summary>
        /// The constructor is private, so the only instance is the one that the first read of
        /// singleton creates, starting with an empty holder and list.
        /// </summary>
        private OffLineDataMgr()
        {
            offlineDataHolder = new ProfileHolder();
            gameRecordDataList = new List<GameRecordData>();
        }
        public static OffLineDataMgr singleton
        {
            get
            {
                if (m_singleton == null)
                {
                    m_singleton = new OffLineDataMgr();
                }
                return m_singleton;
            }
        }

        /// <summary>
        /// Looked up by name on the first SaveData call and reused on later calls.
        /// </summary>
        DDSystem ddSystem;

        public void SavePlayerData()
        {
            if (gameRecordDataList == null)
            {
                gameRecordDataList = new List<GameRecordData>();
            }

            // Appends without clearing, in PhotonNetwork.PlayerList order; SaveData clears the
            // list first. A player whose TagObject is not a GameRecordData adds a null entry
            // through the as cast.
            foreach(Player player in PhotonNetwork.PlayerList)
            {
                gameRecordDataList.Add(player.TagObject as GameRecordData);
            }
        }

        public void SaveData()
        {
            string cur_stage_name = SceneManager.GetActiveScene().name;

            this.cur_stage_name = cur_stage_name;

            // The holder is replaced before the early return below, so without a DDSystem or
            // heroes the snapshot has the new scene name and an empty holder but keeps the old
            // record list.
            offlineDataHolder = new ProfileHolder();

            if(ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }

            if (ddSystem == null || ddSystem.heros.Count == 0)
            {
                return;
            }

            gameRecordDataList?.Clear();

            SavePlayerData();

            // This runs before SaveHeroList, which reads recordMgr_list[i].record_index for each
            // hero that has a bag.
            ddSystem.gameDataMgr.SaveData();

            offlineDataHolder.type_list = GameSettingMgr.singleton.type_list;

            Debug.LogWarning("Offline Data Mgr ，Save Data : heros.Count : " + ddSystem.heros.Count + " , recordMgr_list.Count : " + ddSystem.gameDataMgr.recordMgr_list.Count);

            SaveHeroList(ddSystem, offlineDataHolder);

            offlineDataHolder.isInRoom = ddSystem.stageCtrl.IsInRoom();

            offlineDataHolder.stageSeed = ddSystem.profileMgr.SyncSeed;
            offlineDataHolder.lastStage = ddSystem.profileMgr.profileHolder.lastStage;
            offlineDataHolder.curStage = ddSystem.profileMgr.profileHolder.curStage;
            offlineDataHolder.stageLevel = ddSystem.profileMgr.profileHolder.stageLevel;
            offlineDataHolder.stageType = ddSystem.profileMgr.profileHolder.stageType;
            offlineDataHolder.stageIndex = ddSystem.profileMgr.profileHolder.stageIndex;
            offlineDataHolder.roomIndex = ddSystem.profileMgr.profileHolder.roomIndex;

            offlineDataHolder.usedPotionList = ddSystem.potionMgr.GetHadDrinkPotion();

            Debug.LogWarning("OfflineDataMgr , gameRecordDataList.Count : " + gameRecordDataList.Count);
        }


        /// <summary>
        /// One HeroData per hero into the holder's hero_list; the mid-run profile save uses it too.
        /// </summary>
        public static void SaveHeroList(DDSystem ddSystem, ProfileHolder offlineDataHolder)
        {
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                ProfileHolder.HeroData heroData = new ProfileHolder.HeroData();

                // The entry is added before the null check, so hero_list keeps one entry per heros
                // index; a null hero leaves a default HeroData.
                offlineDataHolder.hero_list.Add(heroData);

                Hero hero = ddSystem.heros[i];

                if (hero == null)
                {
                    continue;
                }

                heroData.properties.maxHp = hero.propertiesInspector.maxHp;
                heroData.properties.CurrentHp = hero.propertiesInspector.CurrentHp;
                heroData.properties.WhiteHp = hero.propertiesInspector.WhiteHp;
                heroData.properties.attack = hero.Attribute.Attack;
                heroData.properties.defence = hero.Attribute.Defence;
                heroData.properties.critical = hero.Attribute.Critical;
                heroData.base_hp = hero.Attribute.HP;
                heroData.unique_id = hero.UserUniqueID;
                heroData.isFreeToBuy = hero.IsFreeToBuy;
                heroData.sync_seed = hero.GetComponent<HumanAppearance>().DNA;
                heroData.cd = hero.CD_Reduction;

                if (hero.Weapon != null)
                {
                    // The weapon keeps its skill's charge value, or 0 when the hero has no skill;
                    // armor is always saved with 0.
                    float charge_value = 0.0f;

                    if (hero.Skill != null)
                    {
                        charge_value = hero.Skill.CurChargeValue;
                    }
                    heroData.weapon = new ProfileHolder.EquipmentData(hero.Weapon.itemName, hero.Weapon.Sync_Seed, hero.Weapon.EnchantAttributeIndex, charge_value);
                }

                if (hero.Armor != null)
                {
                    heroData.armor = new ProfileHolder.EquipmentData(hero.Armor.itemName, hero.Armor.Sync_Seed, hero.Armor.EnchantAttributeIndex, 0f);
                }

                // Money, items, record index and souls are set only when bagMgr reports a bag. If
                // it reports one but returns no BagSystem, they are zeroed with an empty item
                // dictionary.
                if (ddSystem.bagMgr.IsHadBag(hero.NetId))
                {
                    BagSystem bagSystem = ddSystem.bagMgr.GetBagSystem(hero.NetId);
                    if (bagSystem != null)
                    {
                        heroData.money = bagSystem.GetMoney();
                        heroData.item_dict = bagSystem.GetAllItemList();
                        // recordMgr_list is indexed by the hero index, so it needs at least as
                        // many entries as heros.
                        heroData.recordIndex = ddSystem.gameDataMgr.recordMgr_list[i].record_index;
                        heroData.soulNum = bagSystem.GetSoul();
                    }
                    else
                    {
                        heroData.money = 0;
                        heroData.item_dict = new Dictionary<string, int>();
                        heroData.recordIndex = 0;
                        heroData.soulNum = 0;
                    }
                }
            }
        }

        public void clearData()
        {
            offlineDataHolder = new ProfileHolder();
            gameRecordDataList = new List<GameRecordData>();
            cur_stage_name = "";
        }

        /// <summary>
        /// Produces {"OffLineData": {"cur_stage_name": ..., "offlineDataHolder": ...,
        /// "gameRecordDataList": [...]}}, with one object per record.
        /// </summary>
        public string ToDataString()
        {
            Dictionary<string, object> nodeList = new Dictionary<string, object>();
            nodeList["cur_stage_name"] = cur_stage_name;

            nodeList["offlineDataHolder"] = offlineDataHolder.GetProfile(true);

            List<object> gameRecordDataObjList = new List<object>();

            foreach(GameRecordData _gameRecordData in gameRecordDataList)
            {
                gameRecordDataObjList.Add(_gameRecordData.GetGameRecordDataObject());
            }

            nodeList["gameRecordDataList"] = gameRecordDataObjList;

            Dictionary<string, object> root = new Dictionary<string, object>();

            root["OffLineData"] = nodeList;

            string str = MiniJSON.Json.Serialize(root);

            return str;
        }

        /// <summary>
        /// Reads the same three keys that ToDataString writes; a missing key makes the Dictionary
        /// indexer throw. The holder and record list are rebuilt as new objects, not merged.
        /// </summary>
        public void GetDataFromString(string data_str)
        {
            Dictionary<string, object> root = MiniJSON.Json.Deserialize(data_str) as Dictionary<string, object>;
            Dictionary<string, object> nodeList = root["OffLineData"] as Dictionary<string, object>;

            cur_stage_name = System.Convert.ToString(nodeList["cur_stage_name"]);

            offlineDataHolder = new ProfileHolder();
            offlineDataHolder.SetProfile(nodeList["offlineDataHolder"]);

            List<object> gameRecordDataObjList = nodeList["gameRecordDataList"] as List<object>;

            gameRecordDataList = new List<GameRecordData>();

            foreach(object obj in gameRecordDataObjList)
            {
                GameRecordData gameRecordData = new GameRecordData();

                gameRecordData.SetGameRecordData(obj);

                gameRecordDataList.Add(gameRecordData);
            }
        }
    }
}

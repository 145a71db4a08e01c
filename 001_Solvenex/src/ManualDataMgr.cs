/*
 * Builds the in-game manual's record of what the player has seen: which monsters and bosses were
 * defeated and how often, and which items and equipment were obtained. At Start it collects the
 * catalogue of manual entries from the system's equipment, supply, potion and prop managers. It
 * then reads the saved manual and the game records, keeps only saved names that match a catalogue
 * entry, and grants the Biologist, Royal treasury and Collector achievements when the counts reach
 * their thresholds. The Add methods update the same collections during play and check the
 * thresholds again. SaveData writes the collections back as JSON, and it also runs on quit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;


namespace Solvenex
{
    public class ManualDataMgr : MonoBehaviour
    {
        /// <summary>
        /// Defeat count per monster name. After LoadData only names that appear in
        /// monster_manual_list remain, stored trimmed.
        /// </summary>
        public Dictionary<string, int> monster_list;
        /// <summary>
        /// Names of obtained items. Because it is a set, picking up the same item twice counts once
        /// toward the achievement.
        /// </summary>
        public HashSet<string> item_list;
        public HashSet<string> equip_list;
        /// <summary>
        /// Defeat count per boss name. LoadData filters it against boss_manual_list in the same way
        /// as monster_list.
        /// </summary>
        public Dictionary<string, int> boss_list;
        /// <summary>
        /// Catalogue of every equipment entry in manual order, built in LoadData. While it is null,
        /// AddPickupEquip records a name but checks no achievement.
        /// </summary>
        [NonSerialized] public List<EquipmentInfo> equip_manual_list;  // 装備リスト
        [NonSerialized] public List<ItemInfo> item_manual_list;  // アイテムリスト
        /// <summary>
        /// Catalogues of monsters and bosses. They are not filled here, and LoadData reads their
        /// Count, so both must be set before Start runs.
        /// </summary>
        public List<UIMonsterManual.MonsterInfo> monster_manual_list; //　モンスター情報リスト
        public List<UIMonsterManual.MonsterInfo> boss_manual_list; //　ボス情報リスト

        /// <summary>
        /// Thresholds on distinct entries. Biologist compares monster plus boss names, Royal
        /// treasury compares item names, and Collector compares equipment names.
        /// </summary>
        public const int BiologistNum = 85;
        public const int RoyalTreasuryNum = 145;
        public const int CollectorNum = 250;


        /// <summary>
        /// Found on the parent in Start. Every manager that LoadData reads, and every achievement
        /// grant, goes through it.
        /// </summary>
        private DDSystem ddSystem;

        void Awake()
        {
        }

        void Start()
        {
            // The order matters: ddSystem must be found before LoadData reads its managers, and
            // the two lists must exist before LoadData appends to them.
            ddSystem = transform.parent.GetComponent<DDSystem>();
            equip_manual_list = new List<EquipmentInfo>();
            item_manual_list = new List<ItemInfo>();
            LoadData();
        }

        private void LoadData()
        {

            // =========== Manual ============================
            foreach(EquipmentInfo data in ddSystem.equipMgr.armors)
            {
                if (data.category == Equipment.EquipCategory.LIGHT)
                {
                    equip_manual_list.Add(data);
                }
            }

            foreach (EquipmentInfo data in ddSystem.equipMgr.armors)
            {
                if (data.category == Equipment.EquipCategory.NORMAL)
                {
                    equip_manual_list.Add(data);
                }
            }

            foreach (EquipmentInfo data in ddSystem.equipMgr.armors)
            {
                if (data.category == Equipment.EquipCategory.HEAVY)
                {
                    equip_manual_list.Add(data);
                }
            }

            foreach (EquipmentInfo data in ddSystem.equipMgr.weapons)
            {
                if (data.category == Equipment.EquipCategory.STAFF)
                {
                    equip_manual_list.Add(data);
                }
            }

            foreach (EquipmentInfo data in ddSystem.equipMgr.weapons)
            {
                if (data.category == Equipment.EquipCategory.SPEAR)
                {
                    equip_manual_list.Add(data);
                }
            }

            foreach (EquipmentInfo data in ddSystem.equipMgr.weapons)
            {
                if (data.category == Equipment.EquipCategory.GUN)
                {
                    equip_manual_list.Add(data);
                }
            }

            foreach (EquipmentInfo data in ddSystem.equipMgr.weapons)
            {
                if (data.category == Equipment.EquipCategory.Dual_Sword)
                {
                    equip_manual_list.Add(data);
                }
            }
            foreach (EquipmentInfo data in ddSystem.equipMgr.weapons)
            {
                if (data.category == Equipment.EquipCategory.Bow)
                {
                    equip_manual_list.Add(data);
                }
            }

            foreach (EquipmentInfo data in ddSystem.equipMgr.weapons)
            {
                if (data.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE)
                {
                    equip_manual_list.Add(data);
                }
            }
            foreach (EquipmentInfo data in ddSystem.equipMgr.weapons)
            {
                if (data.category == Equipment.EquipCategory.TWO_HANDED_MELEE)
                {
                    equip_manual_list.Add(data);
                }
            }
            // =========== end Equipment ===========

            // =========== Item ==============
            foreach(var data in ddSystem.supplyMgr.supplies)
            {
                item_manual_list.Add(data);
            }
            foreach(var data in ddSystem.potionMgr.potion_prefab_list)
            {
                item_manual_list.Add(data);
            }
            foreach(var data in ddSystem.propsMgr.active_props_list)
            {
                item_manual_list.Add(data);
            }
            foreach(var data in ddSystem.propsMgr.passive_common_list)
            {
                item_manual_list.Add(data);
            }
            foreach(var data in ddSystem.propsMgr.passive_elf_list)
            {
                item_manual_list.Add(data);
            }
            foreach(var data in ddSystem.propsMgr.passive_treasure_list)
            {
                item_manual_list.Add(data);
            }
            // =========== end Item ===========


            var data_dic = MiniJSON.Json.Deserialize(GameDataPersistance.GetManualData()) as Dictionary<string, object>;

            // モンスター
            data_dic = data_dic["manual"] as Dictionary<string,object>;

            // The saved manual is an object under "manual". If the "monster" or "boss" value is
            // missing or is not an object, that count map stays empty.
            var data_dic_part = data_dic["monster"] as Dictionary<string, object>;
            monster_list = new Dictionary<string, int>();
            if (data_dic_part != null)
            {
                foreach (var part_data in data_dic_part)
                {
                    monster_list.Add(part_data.Key, Convert.ToInt32(part_data.Value));  // unbox & 型変換
                }
            }

            data_dic_part = data_dic["boss"] as Dictionary<string, object>;
            boss_list = new Dictionary<string, int>();
            if (data_dic_part != null)
            {
                foreach (var part_data in data_dic_part)
                {
                    boss_list.Add(part_data.Key, Convert.ToInt32(part_data.Value));
                }
            }



            // The highest gameRound across all saved records. It starts at 1, so an empty record
            // list credits no boss; records with rounds 1, 3 and 2 give 3.
            int max_round = 1;

            var record_data_dic = MiniJSON.Json.Deserialize(GameDataPersistance.GetRecordData()) as Dictionary<string, object>;

            // ゲームレコード
            List<object> record_List = record_data_dic["record"] as List<object>;


            for (int idx = 0; idx < record_List.Count; idx++)
            {
                int record_gameRound = Convert.ToInt32((record_List[idx] as Dictionary<string, object>)["gameRound"]);

                if (record_gameRound > max_round)
                {
                    max_round = record_gameRound;
                }
            }

            // The rounds are cumulative. Round 2 credits one boss, round 3 credits three, and any
            // round above 3 credits six. A boss is credited only when the manual does not hold it
            // yet, so it is inserted with a count of 1 and a stored count is left as it is.
            Action<string> creditBoss = name => { if (!boss_list.ContainsKey(name)) AddKilledBoss(name); };
            // creditBoss goes through AddKilledBoss, which can already grant Biologist here,
            // counting the monster and boss maps before they are filtered below.
            if (max_round == 2)
            {
                creditBoss("DemonTheLord_P2");
            }
            else if(max_round == 3)
            {
                creditBoss("DemonTheLord_P2");
                creditBoss("Evil_Earl_P3");
                creditBoss("npc_death");
            }else if (max_round > 3)
            {
                creditBoss("Beettarius_typeC");
                creditBoss("Beettarius_typeD");
                creditBoss("DemonTheLord_P2");
                creditBoss("Evil_Earl_P3");
                creditBoss("Evil_Hunter_P2");
                creditBoss("npc_death");
            }


            // アイテム
            List<object> get_list = data_dic["item"] as List<object>;
            // If the "item" value is missing or is not a list, both lists are null and the manual
            // starts with no items.
            List<string> str_get_list = get_list?.ConvertAll<string>(x => x.ToString());  // unbox

            if (get_list != null)
            {
                // When the saved monster counts hold this key, Dumpling and FireCracker are also
                // marked as obtained, each added only if not already present.
                if (monster_list.ContainsKey("goblin_newYearFireCracker"))
                {
                    if (!str_get_list.Contains("Dumpling"))
                    {
                        str_get_list.Add("Dumpling");
                    }
                    if (!str_get_list.Contains("FireCracker"))
                    {
                        str_get_list.Add("FireCracker");
                    }
                }

                item_list = new HashSet<string>(str_get_list);
            }
            else
            {
                item_list = new HashSet<string>();
            }

            // 装備
            List<object> equip_get_list = data_dic["equipment"] as List<object>;
            // Equipment names are read the same way as items, with no extra entries added.
            List<string> str_equip_get_list = equip_get_list?.ConvertAll<string>(x => x.ToString());

            if (equip_get_list != null)
            {
                equip_list = new HashSet<string>(str_equip_get_list);
            }
            else
            {
                equip_list = new HashSet<string>();
            }


            // モンスター数減る
            if(monster_list == null)
            {
                monster_list = new Dictionary<string, int>();
            }

            // Rebuilds the count map keyed by catalogue names. For each manual entry, the first
            // saved key equal to it after trimming supplies its count, and saved keys that match
            // no entry are dropped. For example, a saved " slime " with 4 becomes "slime": 4. If
            // the catalogue lists a name twice, the same saved count is added again, so 4 becomes
            // 8.
            Dictionary<string, int> monster_num_new = new Dictionary<string, int>();
            for(int idx = 0; idx < monster_manual_list.Count; idx++)
            {
                string monster_name = monster_manual_list[idx].monster_name.Trim();

                foreach(string data in monster_list.Keys)
                {
                    if (data.Trim().Equals(monster_name))
                    {
                        if (!monster_num_new.ContainsKey(monster_name))
                        {
                            monster_num_new.Add(monster_name, monster_list[data]);
                            break;
                        }
                        else
                        {
                            monster_num_new[monster_name] += monster_list[data];
                            break;
                        }
                    }
                }
            }

            monster_list = new Dictionary<string, int>(monster_num_new);

            // ボス数減る
            if (boss_list == null)
            {
                boss_list = new Dictionary<string, int>();
            }
            // Bosses are filtered against boss_manual_list by the same rule as monsters.
            Dictionary<string, int> boss_num_new = new Dictionary<string, int>();
            for (int idx = 0; idx < boss_manual_list.Count; idx++)
            {
                string monster_name = boss_manual_list[idx].monster_name.Trim();

                foreach (string data in boss_list.Keys)
                {
                    if (data.Trim().Equals(monster_name))
                    {
                        if (!boss_num_new.ContainsKey(monster_name))
                        {
                            boss_num_new.Add(monster_name, boss_list[data]);
                            break;
                        }
                        else
                        {
                            boss_num_new[monster_name] += boss_list[data];
                            break;
                        }
                    }
                }
            }
            boss_list = new Dictionary<string, int>(boss_num_new);

            // Judge Achievemnet
            if (monster_list.Count + boss_list.Count >= BiologistNum
                && ddSystem != null)
            {
                // The counts here are distinct names after filtering, so at least 85 monster and
                // boss entries combined must match the manual.
                ddSystem.achievementMgr.GainAchievement(AchievementType.Biologist);  //生物学者実績
            }

            // アイテム数減る
            if (item_list == null)
            {
                item_list = new HashSet<string>();
            }
            // Keeps each catalogue item name whose trimmed form appears among the obtained names.
            // The set stores duplicate catalogue names once, and obtained names outside the
            // catalogue are dropped before the Royal treasury check.
            HashSet<string> itemset_new = new HashSet<string>();
            for (int idx = 0; idx < item_manual_list.Count; idx++)
            {
                string item_name = item_manual_list[idx].itemName.Trim();

                foreach (string data in item_list)
                {
                    if (data.Trim().Equals(item_name))
                    {
                        itemset_new.Add(item_name);
                        break;
                    }
                }
            }
            item_list = new HashSet<string>(itemset_new);

            if (item_list.Count >= RoyalTreasuryNum
                && ddSystem != null)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Royal_treasury);  //王室保管庫実績
            }


            // 装備数減る
            if (equip_list == null)
            {
                equip_list = new HashSet<string>();
            }
            // Equipment is filtered by the same rule as items before the Collector check.
            HashSet<string> equipset_new = new HashSet<string>();
            for (int idx = 0; idx < equip_manual_list.Count; idx++)
            {
                string equip_name = equip_manual_list[idx].itemName.Trim();

                foreach (string data in equip_list)
                {
                    if (data.Trim().Equals(equip_name))
                    {
                        equipset_new.Add(equip_name);
                        break;
                    }
                }
            }
            equip_list = new HashSet<string>(equipset_new);

            if (equip_list.Count >= CollectorNum
                && ddSystem != null)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Collector);  //収集家実績
            }
        }

        /// <summary>
        /// Records one defeat, starting a new name at 1. Both maps are created if absent so the sum
        /// below never meets null. The threshold counts distinct names, so only the first defeat of
        /// a new monster can raise it. The name is stored as given, not trimmed or matched against
        /// the catalogue. No achievement is checked until both catalogues are set.
        /// </summary>
        public void AddKilledMonster(string name)
        {
            if (monster_list == null)
            {
                monster_list = new Dictionary<string, int>();
            }

            if (boss_list == null)
            {
                boss_list = new Dictionary<string, int>();
            }

            if (monster_list.ContainsKey(name))
                monster_list[name] += 1;
            else
                monster_list.Add(name, 1);

            if (monster_manual_list == null)
                return;
            if (boss_manual_list == null)
                return;

            if (monster_list.Count + boss_list.Count >= BiologistNum
                && ddSystem != null)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Biologist);  // 生物学者アチーブメント
            }
        }

        /// <summary>
        /// Adds an item name to the obtained set; a name already present leaves the count
        /// unchanged. The Royal treasury check is skipped while item_manual_list is null, which is
        /// the case before Start has run.
        /// </summary>
        public void AddPickupItem(string name)
        {
            if (item_list == null)
            {
                item_list = new HashSet<string>();
            }
            item_list.Add(name);

            if (item_manual_list == null)
                return;

            if (item_list.Count >= RoyalTreasuryNum
                && ddSystem != null)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Royal_treasury);  // 王者の宝物アチーブメント
            }
        }

        /// <summary>
        /// Equipment counterpart of AddPickupItem, checked against the Collector threshold.
        /// </summary>
        public void AddPickupEquip(string name)
        {
            if (equip_list == null)
            {
                equip_list = new HashSet<string>();
            }
            equip_list.Add(name);

            if (equip_manual_list == null)
                return;

            if (equip_list.Count >= CollectorNum
                && ddSystem != null)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Collector);  // 収集家アチーブメント
            }
        }

        /// <summary>
        /// Boss counterpart of AddKilledMonster. LoadData also calls it through creditBoss.
        /// </summary>
        public void AddKilledBoss(string name)
        {
            if (boss_list == null)
            {
                boss_list = new Dictionary<string, int>();
            }

            if (monster_list == null)
            {
                monster_list = new Dictionary<string, int>();
            }

            if (boss_list.ContainsKey(name))
                boss_list[name] += 1;
            else
                boss_list.Add(name, 1);

            if (monster_manual_list == null)
                return;
            if (boss_manual_list == null)
                return;

            if (monster_list.Count + boss_list.Count >= BiologistNum
                && ddSystem != null)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Biologist);  // 生物学者アチーブメント
            }
        }

        /// <summary>
        /// Writes {"manual": {"monster", "item", "equipment", "boss", "time"}}, the layout LoadData
        /// reads back. Counts are stored as name-to-number objects and the two sets as arrays of
        /// names.
        /// </summary>
        public void SaveData()
        {
            // isLudeoPlayback
            if (ND.LudeoManager.Instance && ND.LudeoManager.Instance.wasLudeoPlayback)
            {
                return;
            }

            // === 保存内容の準備 ====
            Dictionary<string, object> data_beforeSerialize_para = new Dictionary<string, object>();
            Dictionary<string, object> data_beforeSerialize_child = new Dictionary<string, object>();

            // 図鑑
            data_beforeSerialize_child["monster"] = monster_list;
            // A null set is saved as an empty array, so LoadData finds a list the next time.
            if (item_list == null)
            {
                data_beforeSerialize_child["item"] = new List<string>();
            }
            else
            {
                data_beforeSerialize_child["item"] = new List<string>(item_list);
            }

            if (equip_list == null)
            {
                data_beforeSerialize_child["equipment"] = new List<string>();
            }
            else
            {
                data_beforeSerialize_child["equipment"] = new List<string>(equip_list);
            }
            data_beforeSerialize_child["boss"] = boss_list;

            // 保存時間
            data_beforeSerialize_child["time"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm");



            // json化
            data_beforeSerialize_para["manual"] = data_beforeSerialize_child;


            // 保存文字列
            string jsonString = MiniJSON.Json.Serialize(data_beforeSerialize_para);
            Debug.Log(jsonString);


            // 保存
            GameDataPersistance.SetManualData(jsonString);
        }

        /// <summary>
        /// Saves on quit unless a Ludeo profile string is set; SaveData makes its own playback
        /// check as well.
        /// </summary>
        void OnApplicationQuit()
        {
            if(ND.LudeoManager.Instance && ND.LudeoManager.Instance.ProfileString != null)
            {
                return;
            }
            SaveData();
        }

    }
}

/*
 * Keeps one shared record of match statistics: a run clock and one PersonalStatisticsData per
 * hero, keyed by the id each hero reports through GetStatID. Heroes are registered with
 * AddStatisticsPersonalData, game events then update every entry or the matching ones, and the
 * owner lookups find the local player's entry through the lobby's UniqueId. The whole record can
 * be flattened with GetStatisticsData and rebuilt with SetStatisticsData, while GetDamageJson and
 * SetDamageJson carry only four combat counters as JSON. Counters sit in obscured anti-cheat types
 * and are reached only through plain properties, and PersonalStatisticsData also turns the
 * counters into task and MVP scores.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex {
    public class StatisticsData {
        /// <summary>
        /// Run time in seconds, held in an obscured float; every read and write goes through
        /// total_time.
        /// </summary>
        private ObscuredFloat total_time_secret = 0f;
        public bool isGameOver { get; set; }
        public float total_time {
            get {
                return total_time_secret;
            }
            set {
                // Once isGameOver is set, positive values are dropped so the final time stays
                // fixed, but 0 or a negative value still passes, which lets ClearData reset the
                // clock.
                if (isGameOver && value > 0) {
                    return;
                }
                total_time_secret = value;
            }
        }

        /// <summary>
        /// Maps a stat id to that player's record. Insertion through AddStatisticsPersonalData uses
        /// hero.GetStatID(), and SetStatisticsData uses the keys of the incoming data.
        /// </summary>
        private Dictionary<string, PersonalStatisticsData> _statisticsData_dict;
        public Dictionary<string, PersonalStatisticsData> statisticsData_dict {
            get {
                return _statisticsData_dict;
            }
        }
        public int DataCount {
            get {
                return _statisticsData_dict.Count;
            }
        }
        private static StatisticsData m_instance = null;
        public static StatisticsData Instance {
            get {
                // A fresh instance is also built when the dictionary is null, so callers never get
                // an instance whose dictionary is null.
                if (m_instance == null || m_instance._statisticsData_dict == null) {
                    m_instance = new StatisticsData();
                }
                return m_instance;
            }
        }
        private StatisticsData() {
            _statisticsData_dict = new Dictionary<string, PersonalStatisticsData>();
        }

        /// <summary>
        /// Adds an entry for an id the first time it is seen. For an id already present, ResetData
        /// refreshes only weapon, armor, index and nickname, and the counters already gathered
        /// stay.
        /// </summary>
        public void AddStatisticsPersonalData(Hero hero) {
            string id = hero.GetStatID();
            if (!_statisticsData_dict.ContainsKey(id)) {
                _statisticsData_dict.Add(id, new PersonalStatisticsData());
            }
            _statisticsData_dict[id].ResetData(hero);
        }

        /// <summary>
        /// Looks up a player by stat id. A found entry first receives the shared run time, so it
        /// changes the stored object as a side effect. An unknown id gets a new, unstored record,
        /// so writes made to it are lost.
        /// </summary>
        public PersonalStatisticsData GetStatisticsPersonalData(string lcUserId) {
            //如果没有角色数据，返回一个空的
            if (_statisticsData_dict.ContainsKey(lcUserId)) {
                var data = _statisticsData_dict[lcUserId];
                data.total_time = total_time;
                return data;
            }
            else {
                return new PersonalStatisticsData();
            }
        }

        public PersonalStatisticsData GetOwnerStatisticsPersonalData() {
            // An empty table falls through to a new, unstored record, the same as an id that is
            // not found.
            if (_statisticsData_dict == null || _statisticsData_dict.Count <= 0) {
                return new PersonalStatisticsData();
            }

            // The local player is found by using the lobby's UniqueId as a key, so this works only
            // when that value equals the GetStatID of the local hero.
            if (_statisticsData_dict.ContainsKey(NetworkMgr.gameLobbyCtrl.UniqueId)) {
                var data = _statisticsData_dict[NetworkMgr.gameLobbyCtrl.UniqueId];
                data.total_time = total_time;
                return data;
            } else {
                return new PersonalStatisticsData();
            }

        }

        /// <summary>
        /// Writes the rank to every entry whose index equals team_type. Several entries can match,
        /// none may match, and entries still at the default index -1 match only -1.
        /// </summary>
        public void SetStatisticsRank(int team_type, int rank_num) {
            if (_statisticsData_dict == null || _statisticsData_dict.Count <= 0) {
                return;
            }
            foreach (var item in _statisticsData_dict.Values) {
                if (item.index == team_type) {
                    item.pvp_rank = rank_num;
                }
            }

        }

        /// <summary>
        /// Builds JSON shaped as {lcUserId: {"totalDamage", "killNum", "receivedDamage",
        /// "beKillNum"}}. Each entry's lcUserId must be distinct, because Add throws on a duplicate
        /// key.
        /// </summary>
        public string GetDamageJson() {
            Dictionary<string, Dictionary<string, int>> deserialized = new Dictionary<string, Dictionary<string, int>>();
            Dictionary<string, int> Datas;
            foreach (var item in _statisticsData_dict.Values) {
                Datas = new Dictionary<string, int>();
                Datas.Add("totalDamage", item.total_damage);
                Datas.Add("killNum", item.kill_player_num);
                Datas.Add("receivedDamage", item.received_damage);
                Datas.Add("beKillNum", item.beKilled_num);
                deserialized.Add(item.lcUserId, Datas);
            }
            return JsonConvert.SerializeObject(deserialized);
        }

        /// <summary>
        /// Applies JSON produced by GetDamageJson. Each outer key is looked up through
        /// GetStatisticsPersonalData, so values for an unknown id land on a throwaway object. Inner
        /// keys other than the four known names are ignored.
        /// </summary>
        public void SetDamageJson(string dicStr) {
            Dictionary<string, Dictionary<string, int>> deserialized = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, int>>>(dicStr);
            PersonalStatisticsData data;
            foreach (var kv in deserialized) {
                data = Instance.GetStatisticsPersonalData(kv.Key);
                foreach (var entry in kv.Value) {
                    if (entry.Key == "totalDamage") {
                        data.total_damage = entry.Value;
                    }
                    else if (entry.Key == "killNum") {
                        data.kill_player_num = entry.Value;
                    }
                    else if (entry.Key == "receivedDamage") {
                        data.received_damage = entry.Value;
                    }
                    else if (entry.Key == "beKillNum") {
                        data.beKilled_num = entry.Value;
                    }
                }
            }
        }

        /// <summary>
        /// 此处统计仅对多人模式有效
        /// </summary>
        public void AddDefeatBoss(string name) {
            // Appends the boss name to every registered entry, not only to one player, and creates
            // the list on demand when an entry's list is null.
            foreach (var item in _statisticsData_dict.Values) {
                if (item.defeat_boss_list == null) {
                    item.defeat_boss_list = new List<string>();
                }
                item.defeat_boss_list.Add(name);
            }

        }

        //返回本地玩家击杀数据
        public List<string> GetDefeatBoss() {
            // Returns the stored list itself, not a copy, so a caller that changes it changes the
            // local player's record.
            var data = GetOwnerStatisticsPersonalData();
            if (data.defeat_boss_list != null) {

                return data.defeat_boss_list;
            } else {
                return new List<string>();
            }

        }

        public void AddDefeatMonster(string monsterName) {
            // Adds one kill of the named monster to every entry. The first kill inserts a count of
            // 1 and later kills increment it, so after three calls with the same name each entry
            // holds 3.
            foreach (var item in _statisticsData_dict.Values) {
                if (item.defeat_monster_dic == null) {
                    item.defeat_monster_dic = new Dictionary<string, int>();
                }
                if (!item.defeat_monster_dic.ContainsKey(monsterName)) {
                    item.defeat_monster_dic.Add(monsterName, 1);
                } else {
                    item.defeat_monster_dic[monsterName]++;
                }
            }
        }

        public string GetTotalTimeString() {
            int totalHour = 0;
            int totalMins = 0;
            //计算分钟数
            int totalSec = (int)total_time;
            if (totalSec >= 60) {
                totalMins = totalSec / 60;
                totalSec = totalSec % 60;
            }
            //计算小时数
            if (totalMins >= 60) {
                totalHour = totalMins / 60;
                totalMins = totalMins % 60;
            }
            return totalHour.ToString("00") + ":" + totalMins.ToString("00") + ":" + totalSec.ToString("00");
        }

        /// <summary>
        /// Produces a nested object tree: the run time at the top level plus each player's GetData
        /// dictionary keyed by lcUserId. SetStatisticsData reads back this same layout.
        /// </summary>
        public object GetStatisticsData() {
            Dictionary<string, object> res = new Dictionary<string, object>();
            res["total_time"] = total_time;
            Dictionary<string, object> personal_data_list = new Dictionary<string, object>();
            foreach (var item in _statisticsData_dict.Values) {
                personal_data_list.Add(item.lcUserId, item.GetData());
            }
            res["personal_data"] = personal_data_list;
            return res;
        }

        public void SetStatisticsData(object data_obj) {
            Debug.Log("SetStatisticsData");
            // Expects a Dictionary<string, object>; any other input makes res null and the
            // ContainsKey call below throws.
            Dictionary<string, object> res = data_obj as Dictionary<string, object>;

            if (res.ContainsKey("total_time")) {
                // Goes through the total_time setter, so while isGameOver is true a positive
                // incoming time is ignored.
                total_time = System.Convert.ToInt32(res["total_time"]);
            } else {
                total_time = 0;
            }

            if (res.ContainsKey("personal_data")) {
                Dictionary<string, object> personal_data_list = res["personal_data"] as Dictionary<string, object>;
                // The existing table is cleared only when personal data is present, and each
                // record is then rebuilt from scratch through the object constructor.
                _statisticsData_dict.Clear();
                Debug.Log("personal_data_list " + personal_data_list.Count);
                foreach (var item in personal_data_list.Keys) {
                    string lcUserId = item;
                    PersonalStatisticsData data = new PersonalStatisticsData(personal_data_list[item]);
                    // A repeated key keeps the later record and logs an error rather than
                    // throwing.
                    if (_statisticsData_dict.ContainsKey(lcUserId)) {
                        _statisticsData_dict[lcUserId] = data;
                        Debug.LogError("数据错误，包含相同id 的数据 " + lcUserId);
                    } else {
                        _statisticsData_dict.Add(lcUserId, data);
                    }
                }
            } else {
                // Without personal data the table is replaced by an empty one, which drops every
                // player.
                _statisticsData_dict = new Dictionary<string, PersonalStatisticsData>();
                Debug.LogError("数据为空");
            }

        }

        /// <summary>
        /// Resets the game-over flag, the clock and every player entry. Code holding the old
        /// dictionary through statisticsData_dict keeps the old object.
        /// </summary>
        public void ClearData() {
            isGameOver = false;
            total_time = 0;
            _statisticsData_dict = new Dictionary<string, PersonalStatisticsData>();
        }

        /// <summary>
        /// Holds one player's counters, equipment, identity and boss and monster tallies, and
        /// computes scores from them. Its dictionary form from GetData is what SetData reads back.
        /// </summary>
        public class PersonalStatisticsData {

            private ObscuredFloat total_time_secret = 0f;
            private ObscuredInt total_damage_secret = 0;
            private ObscuredInt kill_boss_num_secret = 0;
            private ObscuredInt drink_potion_secret = 0;
            private ObscuredInt pick_money_secret = 0;
            private ObscuredInt kill_monster_with_prop_secret = 0;
            private ObscuredInt revive_num_secret = 0;
            private ObscuredInt kill_monster_num_secret = 0;
            private ObscuredInt gamble_num_secret = 0;
            private ObscuredInt pick_passive_prop_num_secret = 0;
            private ObscuredInt recover_num_secret = 0;
            private ObscuredInt received_damage_secret = 0;
            private ObscuredInt die_num_secret = 0;
            private ObscuredInt robber_num_secret = 0;
            private ObscuredInt sacrifice_num_secret = 0;
            private ObscuredInt spirit_num_secret = 0;
            private ObscuredInt summon_num_secret = 0;
            private ObscuredInt pick_soul_secret = 0;
            private ObscuredInt kill_player_num_secret = 0;
            private ObscuredInt beKilled_num_secret = 0;
            private ObscuredInt pvp_rank_secret = 0;

            public float total_time {
                get {
                    return total_time_secret;
                }
                set {
                    total_time_secret = value;
                }
            }
            public int total_damage {
                get {
                    return total_damage_secret;
                }
                set {
                    total_damage_secret = value;
                }
            }
            public int kill_boss_num {
                get {
                    return kill_boss_num_secret;
                }
                set {
                    kill_boss_num_secret = value;
                }
            }
            public int drink_potion {
                get {
                    return drink_potion_secret;
                }
                set {
                    drink_potion_secret = value;
                }
            }
            /// <summary>
            /// only local player get value
            /// </summary>
            public int pick_money {
                get {
                    return pick_money_secret;
                }
                set {
                    pick_money_secret = value;
                }
            }
            public int kill_monster_with_prop {
                get {
                    return kill_monster_with_prop_secret;
                }
                set {
                    kill_monster_with_prop_secret = value;
                }
            }
            public int revive_num {
                get {
                    return revive_num_secret;
                }
                set {
                    revive_num_secret = value;
                }
            }
            public int kill_monster_num {
                get {
                    return kill_monster_num_secret;
                }
                set {
                    kill_monster_num_secret = value;
                }
            }
            public int gamble_num {
                get {
                    return gamble_num_secret;
                }
                set {
                    gamble_num_secret = value;
                }
            }
            public int pick_passive_prop_num {
                get {
                    return pick_passive_prop_num_secret;
                }
                set {
                    // Writes are ignored while GameSettingMgr reports that a profile is loading.
                    // ClearData and SetData assign the backing field directly and so are not held
                    // back by this check.
                    if (!GameSettingMgr.singleton.isLoadProfile) {
                        pick_passive_prop_num_secret = value;
                    }
                }
            }
            public int recover_num {
                get {
                    return recover_num_secret;
                }
                set {
                    recover_num_secret = value;
                }
            }
            public int received_damage {
                get {
                    return received_damage_secret;
                }
                set {
                    received_damage_secret = value;
                }
            }
            public int die_num {
                get {
                    return die_num_secret;
                }
                set {
                    die_num_secret = value;
                }
            }
            public int robber_num {
                get {
                    return robber_num_secret;
                }
                set {
                    robber_num_secret = value;
                }
            }
            public int sacrifice_num {
                get {
                    return sacrifice_num_secret;
                }
                set {
                    sacrifice_num_secret = value;
                }
            }
            public int spirit_num {
                get {
                    return spirit_num_secret;
                }
                set {
                    spirit_num_secret = value;
                }
            }
            public int summon_num {
                get {
                    return summon_num_secret;
                }
                set {
                    summon_num_secret = value;
                }
            }
            /// <summary>
            /// only local player get value
            /// </summary>
            public int pick_soul {
                get {
                    return pick_soul_secret;
                }
                set {
                    pick_soul_secret = value;
                }
            }
            public int kill_player_num {
                get {
                    return kill_player_num_secret;
                }
                set {
                    kill_player_num_secret = value;
                }
            }
            public int beKilled_num {
                get {
                    return beKilled_num_secret;
                }
                set {
                    beKilled_num_secret = value;
                }
            }
            public int pvp_rank {
                get {
                    return pvp_rank_secret;
                }
                set {
                    pvp_rank_secret = value;
                }
            }


            public bool is_owner;

            public bool is_cheat;


            //==== not pvp data
            /// <summary>
            /// only local player get value
            /// </summary>
            public List<string> defeat_boss_list;
            /// <summary>
            /// only local player get value
            /// </summary>
            public Dictionary<string, int> defeat_monster_dic;

            public string lcUserId { get; protected set; }
            public string weapon { get; protected set; }
            public string armor { get; protected set; }
            public int index { get; protected set; }
            public string nickName { get; protected set; }





            /// <summary>
            /// A new record starts with zeroed counters, empty tallies, empty strings and index -1.
            /// </summary>
            public PersonalStatisticsData() {
                ClearData();
            }

            /// <summary>
            /// Fills the record from a GetData-style dictionary only. ClearData is not run, so
            /// total_time keeps its initial 0.
            /// </summary>
            public PersonalStatisticsData(object data_obj) {
                SetData(data_obj);
            }

            /// <summary>
            /// Counters are zeroed through their backing fields, which skips the profile-loading
            /// check on pick_passive_prop_num.
            /// </summary>
            private void ClearData() {
                total_time = 0;
                total_damage_secret = 0;
                kill_boss_num_secret = 0;
                drink_potion_secret = 0;
                pick_money_secret = 0;
                kill_monster_with_prop_secret = 0;
                revive_num_secret = 0;
                kill_monster_num_secret = 0;
                gamble_num_secret = 0;
                pick_passive_prop_num_secret = 0;
                recover_num_secret = 0;
                received_damage_secret = 0;
                die_num_secret = 0;
                robber_num_secret = 0;
                sacrifice_num_secret = 0;
                spirit_num_secret = 0;
                summon_num_secret = 0;
                pick_soul = 0;
                kill_player_num = 0;
                beKilled_num = 0;
                pvp_rank = 0;

                defeat_boss_list = new List<string>();
                defeat_monster_dic = new Dictionary<string, int>();

                lcUserId = "";
                weapon = "";
                armor = "";
                index = -1;
                nickName = "";
            }

            /// <summary>
            /// total_time, is_owner and is_cheat are not included. The run time travels once at the
            /// top level of GetStatisticsData.
            /// </summary>
            public object GetData() {
                Dictionary<string, object> res = new Dictionary<string, object>() {
                    {"total_damage",total_damage},
                    {"kill_boss_num",kill_boss_num},
                    {"drink_potion",drink_potion},
                    {"pick_money",pick_money},
                    {"kill_monster_with_prop",kill_monster_with_prop},
                    {"revive_num",revive_num},
                    {"kill_monster_num",kill_monster_num},
                    {"gamble_num",gamble_num},
                    {"pick_passive_prop_num",pick_passive_prop_num},
                    {"recover_num",recover_num},
                    {"received_damage",received_damage},
                    {"die_num",die_num},
                    {"robber_num",robber_num},
                    {"sacrifice_num",sacrifice_num},
                    {"spirit_num",spirit_num},
                    {"summon_num",summon_num},
                    {"pick_soul",pick_soul},
                    {"kill_player_num",kill_player_num},
                    {"beKilled_num",beKilled_num},
                    {"pvp_rank",pvp_rank},
                    {"defeat_boss_list",defeat_boss_list},
                    {"defeat_monster_dic",defeat_monster_dic},
                    {"weapon",weapon},
                    {"armor",armor},
                    {"lcUserId",lcUserId},
                    {"index",index},
                    {"nickName",nickName},
                };
                return res;
            }

            /// <summary>
            /// Every key written by GetData must be present, or the indexer throws.
            /// </summary>
            public void SetData(object data_obj) {
                Dictionary<string, object> res = data_obj as Dictionary<string, object>;
                total_damage_secret = System.Convert.ToInt32(res["total_damage"]);
                kill_boss_num_secret = System.Convert.ToInt32(res["kill_boss_num"]);
                drink_potion_secret = System.Convert.ToInt32(res["drink_potion"]);
                pick_money_secret = System.Convert.ToInt32(res["pick_money"]);
                kill_monster_with_prop_secret = System.Convert.ToInt32(res["kill_monster_with_prop"]);
                revive_num_secret = System.Convert.ToInt32(res["revive_num"]);
                kill_monster_num_secret = System.Convert.ToInt32(res["kill_monster_num"]);
                gamble_num_secret = System.Convert.ToInt32(res["gamble_num"]);
                pick_passive_prop_num_secret = System.Convert.ToInt32(res["pick_passive_prop_num"]);
                recover_num_secret = System.Convert.ToInt32(res["recover_num"]);
                received_damage_secret = System.Convert.ToInt32(res["received_damage"]);
                die_num_secret = System.Convert.ToInt32(res["die_num"]);
                robber_num_secret = System.Convert.ToInt32(res["robber_num"]);
                sacrifice_num_secret = System.Convert.ToInt32(res["sacrifice_num"]);
                spirit_num_secret = System.Convert.ToInt32(res["spirit_num"]);
                summon_num_secret = System.Convert.ToInt32(res["summon_num"]);
                pick_soul = System.Convert.ToInt32(res["pick_soul"]);
                kill_player_num = System.Convert.ToInt32(res["kill_player_num"]);
                beKilled_num = System.Convert.ToInt32(res["beKilled_num"]);
                pvp_rank = System.Convert.ToInt32(res["pvp_rank"]);

                defeat_boss_list = new List<string>();
                // The casts expect List<object> and Dictionary<string, object>, the generic shape
                // a deserializer yields, not the typed List<string> and Dictionary<string, int>
                // that GetData puts in.
                List<object> defeat_boss_list_res = (List<object>)res["defeat_boss_list"];
                for (int i = 0; i < defeat_boss_list_res.Count; i++) {
                    defeat_boss_list.Add((string)defeat_boss_list_res[i]);
                }

                defeat_monster_dic = new Dictionary<string, int>();
                Dictionary<string, object> defeat_monster_dic_res = (Dictionary<string, object>)res["defeat_monster_dic"];
                foreach (var item in defeat_monster_dic_res) {
                    string name = item.Key;
                    int defeatCount = System.Convert.ToInt32(item.Value);
                    defeat_monster_dic.Add(name, defeatCount);
                }

                weapon = (string)res["weapon"];
                armor = (string)res["armor"];
                lcUserId = (string)res["lcUserId"];
                index = System.Convert.ToInt32(res["index"]);
                nickName = (string)res["nickName"];
            }

            /// <summary>
            /// Refreshes identity only. A null weapon, armor or owner leaves the earlier value in
            /// place, and no counter is touched.
            /// </summary>
            public void ResetData(Hero hero) {
                lcUserId = hero.GetStatID();
                if (hero.Weapon != null)
                    weapon = hero.Weapon.itemName;
                if (hero.Armor != null)
                    armor = hero.Armor.itemName;
                index = hero.PlayerIndex;
                if (hero.OwnerPlayer != null) {
                    nickName = hero.OwnerPlayer.NickName;
                }
            }

            public string GetAllDataAsString() {
                // Joins five counters with underscores in a fixed order. Example: 12 kills, 300
                // money, 4 souls, 5000 damage dealt and 800 taken give "12_300_4_5000_800".
                return kill_monster_num + "_" + pick_money + "_" + pick_soul + "_" + total_damage + "_" + received_damage;
            }

            public string GetAllPVPDataAsString() {
                // Same format for PvP, with six fields in the order kills, deaths, money, damage
                // dealt, damage taken, rank.
                return kill_player_num + "_" + beKilled_num + "_" + pick_money + "_" + total_damage + "_" + received_damage + "_" + pvp_rank;
            }


            /// <summary>
            /// 计算 task_score
            /// </summary>
            public int GetTaskScore() {
                // Scores without the time factor. A result of 50000 or more is replaced by a
                // random integer from 1000 to 9999, because Random.Range with ints excludes its
                // upper bound.
                float score = GetRealScore(false);
                if (score >= 50000) {
                    return Random.Range(1000, 10000);
                }
                return (int)score;
            }


            /// <summary>
            /// 计算 mvp_score
            /// </summary>
            public int GetMVPScore() {
                // Copies the shared run time into this record first, because GetRealScore's time
                // factor reads it.
                total_time = StatisticsData.Instance.total_time;
                if (DDSystem.Instance.gameDataMgr.GetGameMode() == GameDifficultyMode.DifficultyMode.Normal) {
                    // Normal mode needs more than 720 s of play. At or below that limit the
                    // record's time is set to 7200 s and a random score from 1000 to 1999 is
                    // returned. Other modes use a 900 s limit and a range of 2000 to 2999.
                    if (total_time <= 12 * 60) {
                        Debug.LogWarning("Cheat time too short");
                        total_time = 120 * 60;
                        return Random.Range(1000, 2000);
                    }
                } else {
                    if (total_time <= 15 * 60) {
                        Debug.LogWarning("Cheat time too short");
                        total_time = 120 * 60;
                        return Random.Range(2000, 3000);
                    }
                }
                // The time-weighted score is used, and a value of 50000 or more is replaced by a
                // random score from 5000 to 5999.
                float score = GetRealScore(true);
                if (score >= 50000) {
                    Debug.LogWarning("分数过高,应该是作弊");
                    return Random.Range(5000, 6000);
                }
                return (int)score;
            }

            /// <summary>
            /// Adds up capped weighted counters, subtracts penalties, then applies the time,
            /// difficulty and hidden-stage multipliers and a floor of 20. Example: 20000 damage
            /// gives 2000, 2 bosses 1000, 4 potions 200, 300 money 600 and 400 kills 800, for 4600.
            /// Then 1000 damage taken subtracts 200, level 3 subtracts 150 and round 5 adds 1500,
            /// for 5750. At 40 minutes that is multiplied by 1.0, and Nightmare then gives 6900.
            /// </summary>
            public int GetRealScore(bool isTimeEffect) {
                float score = 0;
                float factor = 0;
                factor = total_damage * 0.1f;
                if (factor > 50000) {
                    factor = 50000;
                }
                score += factor;
                // Each boss is worth 500, so the 4000 cap is reached at 8 bosses.
                factor = kill_boss_num * 10 * 50;
                if (factor > 4000) {
                    factor = 4000;
                }
                score += factor;
                factor = drink_potion * 50;
                if (factor > 1500) {
                    factor = 1500;
                }
                score += factor;
                factor = pick_money * 2;
                if (factor > 1000) {
                    factor = 1000;
                }
                score += factor;
                factor = kill_monster_num * 2;
                if (factor > 2000) {
                    factor = 2000;
                }
                score += factor;
                factor = gamble_num * 30;
                if (factor > 1000) {
                    factor = 1000;
                }
                score += factor;
                factor = robber_num * 10;
                if (factor > 1000) {
                    factor = 1000;
                }
                score += factor;
                factor = summon_num * 30;
                if (factor > 1000) {
                    factor = 1000;
                }
                score += factor;
                factor = pick_passive_prop_num * 50;
                if (factor > 2500) {
                    factor = 2500;
                }
                score += factor;
                // Sacrifices are the only counter added without a cap.
                score += sacrifice_num * 300;
                factor = spirit_num * 70;
                if (factor > 600) {
                    factor = 600;
                }
                score += factor;
                //count received_damage
                score -= received_damage * 0.2f;
                //count level
                DDSystem sysObj = GameObject.Find("system").GetComponent<DDSystem>();
                int level = sysObj.gameDataMgr.GetRecordLevel();
                score -= level * 50;
                //total round
                int round = sysObj.gameDataMgr.GetGameRound();
                // Rounds above 10 count as 10, so this term adds at most 3000.
                if (round >= 10) {
                    round = 10;
                }
                score += round * 300;
                //count time
                if (isTimeEffect) {
                    // Whole minutes only. The factor falls linearly from 1.3 at 20 minutes to 1.0
                    // at 40 minutes and 0.7 at 60 minutes. It is clamped to the range 0.5 to 1.3,
                    // so anything up to 20 minutes gets 1.3 and anything from 74 minutes on gets
                    // 0.5.
                    int min = (int)total_time / 60;
                    float factorTime = 1.3f - 0.6f * (min - 20) / 40;
                    if (factorTime >= 1.3f) {
                        factorTime = 1.3f;
                    }
                    if (factorTime <= 0.5f) {
                        factorTime = 0.5f;
                    }
                    score *= factorTime;
                }
                score = GetScoreWithFactor(score);
                // The hidden stage adds 10 percent, rounded up, after the difficulty factor has
                // been applied.
                if (sysObj.stageCtrl.level == StageLevel.level_hidden) {
                    score = Mathf.CeilToInt(score * 1.1f);
                }
                //保底
                if (score < 20f) {
                    score = 20f;
                }

                return (int)score;
            }

            /// <summary>
            /// 按照难度和玩法增加分数系数
            /// </summary>
            private float GetScoreWithFactor(float totalScore) {
                // Reads the mode from GameDifficultyMode, while GetMVPScore's time check reads it
                // from gameDataMgr. Nightmare multiplies by 1.2, Easy by 0.5 and Hell by 1.5, each
                // rounded up; so 5750 on Easy becomes 2875. Any other mode leaves the score
                // unchanged.
                float score = totalScore;
                switch (GameDifficultyMode.getSingleton().Mode) {
                    case GameDifficultyMode.DifficultyMode.Nightmare:
                        score = Mathf.CeilToInt(totalScore * 1.2f);
                        break;
                    case GameDifficultyMode.DifficultyMode.Easy:
                        score = Mathf.CeilToInt(totalScore * 0.5f);
                        break;
                    case GameDifficultyMode.DifficultyMode.Hell:
                        score = Mathf.CeilToInt(totalScore * 1.5f);
                        break;
                }
                return score;
            }

            public void ChangeWeapon(Equipment equipment) {
                // A null weapon clears the name to an empty string.
                if (equipment == null) {
                    weapon = "";
                    return;
                }
                weapon = equipment.itemName;
            }
            public void ChangeArmor(Equipment equipment) {
                // A null armor leaves the current name in place, unlike ChangeWeapon.
                if (equipment == null) {
                    return;
                }
                armor = equipment.itemName;
            }
        }

    }
}

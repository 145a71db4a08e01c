/*
 * Manages the pools of items that can drop during play, decides which ones may drop right now, and
 * spawns them. Passive items come in three pools (elf, common, treasure) and active items come in
 * five weighted tiers plus a flat lookup list. A lock list, rebuilt from each item's isCanDrop
 * flag, hides items until they are unlocked. Two name-to-count dictionaries cap how often a
 * passive item can drop: one lasts until ResetAllData, and the other is cleared on every
 * NewStageChanged notification. Every spawn goes through PunGameLobbyCtrl.InstantiateMasterObject
 * at one fixed position, with a fresh random sync seed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using static Solvenex.Props;

namespace Solvenex
{
    /// <summary>
    /// Unity component that is also registered as an Observer of NewStageChangeSub, so that
    /// per-stage drop counts can be discarded when the stage changes. The item pools are public
    /// fields that are filled outside this class, and Start reads them during ResetAllData. They
    /// must therefore be assigned before Start runs.
    /// </summary>
    public class PropsMgr : MonoBehaviour, Observer
    {

        /// <summary>
        /// Found once in Start by looking up the scene object "system". It gives access to
        /// gameDataMgr (the game round and persisted unlocks) and stageCtrl (the current stage
        /// level and index).
        /// </summary>
        private DDSystem ddSystem;



        /// <summary>
        /// Active item tiers 1 to 5. GetActivePropsByLevel maps levels 0 to 4 onto these five lists
        /// in order, and GetAllPropsByName searches them in the same order.
        /// </summary>
        public List<PropsInfo> active_level_1_list;
        public List<PropsInfo> active_level_2_list;
        public List<PropsInfo> active_level_3_list;
        public List<PropsInfo> active_level_4_list;
        public List<PropsInfo> active_level_5_list;
        /// <summary>
        /// One weight per active tier, read in tier order. Index 0 weights active_level_1_list,
        /// index 4 weights active_level_5_list, so its length is expected to match the five tier
        /// lists.
        /// </summary>
        public List<int> active_weight_list;
        /// <summary>
        /// Flat list of active items. It is used for lookups by category or by name, and it feeds
        /// the lock list. The tier lists are filtered separately and are not derived from it.
        /// </summary>
        public List<PropsInfo> active_props_list;


        /// <summary>
        /// Passive pools chosen by PassiveType. When a filtered query finds nothing, the fallbacks
        /// below return these list instances directly, so callers receive the shared list rather
        /// than a copy.
        /// </summary>
        public List<PropsInfo> passive_elf_list;
        public List<PropsInfo> passive_common_list;
        public List<PropsInfo> passive_treasure_list;

        /// <summary>
        /// Every item whose isCanDrop was false at the last ResetUnLockProps. Such an item stays
        /// undroppable until it also appears in unLock_list.
        /// </summary>
        List<PropsInfo> lock_list;
        /// <summary>
        /// Items unlocked since the last reset. Membership here overrides membership in lock_list
        /// in both IsCanDrop and IsCanDropActivedPorps.
        /// </summary>
        List<PropsInfo> unLock_list;
        /// <summary>
        /// Exposes the same list instance, not a copy, so changes made by the caller affect the
        /// lock checks.
        /// </summary>
        public List<PropsInfo> LockList { get { return lock_list; } }

        //所有道具数量字典
        private Dictionary<string, int> drop_dict;
        //临时道具数量字典
        private Dictionary<string, int> temp_drop_dict;



        // Start is called before the first frame update
        void Start()
        {
            // Start assumes an object named "system" carrying a DDSystem exists in the scene.
            // Later calls that touch gameDataMgr or stageCtrl depend on this lookup having
            // succeeded.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            // The lists and dictionaries are created before ResetAllData, because that call clears
            // them and fills lock_list.
            lock_list = new List<PropsInfo>();
            unLock_list = new List<PropsInfo>();
            drop_dict = new Dictionary<string, int>();
            temp_drop_dict = new Dictionary<string, int>();
            ResetAllData();

            // After subscribing, every NewStageChanged event clears temp_drop_dict. OnDestroy
            // undoes the subscription.
            NewStageChangeSub.GetInstance().addObserver(this);

            int day = System.DateTime.Now.Day;
            int month = System.DateTime.Now.Month;
            isDropFireCracker = false;

            // The month and day from the lunar-calendar conversion replace the Gregorian values
            // read just above, and the checks below use only the lunar ones. Each of those
            // branches can only set isDropFireCracker to false.
            LunarDate lunar_date = new LunarDate(System.DateTime.Now);
            day = lunar_date.Day;
            month = lunar_date.Month;

            //农历一到农历十一月
            if (month > 1 && month < 12)
            {
                isDropFireCracker = false;
            }
            //农历十二
            if (month == 12 && day < 29)
            {
                isDropFireCracker = false;
            }
            //农历一
            if (month == 1 && day > 15)
            {
                isDropFireCracker = false;
            }


        }

        /// <summary>
        /// Full reset: every lock is restored from the isCanDrop flags and both drop-count
        /// dictionaries are emptied. The order of the two calls does not matter, because neither
        /// reads what the other writes.
        /// </summary>
        public void ResetAllData()
        {
            ResetUnLockProps();
            ClearDropData();
        }


        /// <summary>
        /// Rebuilds lock_list from all four pools (elf, common, treasure, then active) by taking
        /// every item whose isCanDrop is false. It also empties unLock_list, so any earlier unlock
        /// is forgotten until it is applied again.
        /// </summary>
        public void ResetUnLockProps()
        {
            unLock_list.Clear();
            lock_list.Clear();

            int length = passive_elf_list.Count;
            for (int i = 0; i < length; i++)
            {
                PropsInfo p = passive_elf_list[i];
                if (!p.isCanDrop)
                {
                    lock_list.Add(p);
                }
            }

            length = passive_common_list.Count;
            for (int i = 0; i < length; i++)
            {
                PropsInfo p = passive_common_list[i];
                if (!p.isCanDrop)
                {
                    lock_list.Add(p);
                }
            }

            length = passive_treasure_list.Count;
            for (int i = 0; i < length; i++)
            {
                PropsInfo p = passive_treasure_list[i];
                if (!p.isCanDrop)
                {
                    lock_list.Add(p);
                }
            }

            length = active_props_list.Count;
            for (int i = 0; i < length; i++)
            {
                PropsInfo p = active_props_list[i];
                if (!p.isCanDrop)
                {
                    lock_list.Add(p);
                }
            }
        }


        /// <summary>
        /// Unlocks by name. Each requested name is trimmed and compared with the trimmed itemName
        /// of the locked items, and only the first match is added. Names that are not in lock_list
        /// are ignored. Unlike the list overloads, it does not check for an existing entry and does
        /// not notify gameDataMgr.
        /// </summary>
        public void UnLockProps(List<string> unLock)
        {
            if (unLock == null) { return; }
            if (unLock.Count == 0) { return; }
            if (lock_list == null) { return; }

            for (int i = 0; i < unLock.Count; i++)
            {
                foreach (PropsInfo p in lock_list)
                {
                    if (p.itemName.Trim().Equals(unLock[i].Trim()))
                    {
                        unLock_list.Add(p);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Unlocks every locked item whose visible flag is set. Invisible items only log a warning
        /// and stay locked, so IsCanDrop still rejects them.
        /// </summary>
        public void UnLockAllProps()
        {
            foreach (PropsInfo p in lock_list)
            {
                if (p.visible)
                {
                    unLock_list.Add(p);
                }
                else
                {
                    Debug.LogWarning("Props " + p.itemName + " is not visible!");
                }
            }
        }




        /// <summary>
        /// Looks up each Props by exact itemName in lock_list and adds the match to unLock_list if
        /// it is not already there. It then passes the whole list to gameDataMgr.UnLockProps, so
        /// the unlock is also recorded beyond this session's lists.
        /// </summary>
        public void UnLockProps(List<Props> props_list)
        {
            if (props_list == null) { return; }
            if (props_list.Count == 0) { return; }

            for (int i = 0; i < props_list.Count; i++)
            {
                PropsInfo temp_info = null;
                foreach (PropsInfo p in lock_list)
                {
                    if (p.itemName.Equals(props_list[i].itemName))
                    {
                        temp_info = p;
                        break;
                    }
                }
                if (!unLock_list.Contains(temp_info))
                {
                    unLock_list.Add(temp_info);
                }

            }
            ddSystem.gameDataMgr.UnLockProps(props_list);


        }

        /// <summary>
        /// Same as the overload above but takes PropsInfo entries directly, with no lock_list
        /// lookup. Entries already in unLock_list are skipped, and the full list is still forwarded
        /// to gameDataMgr.
        /// </summary>
        public void UnLockProps(List<PropsInfo> props_list)
        {
            if (props_list == null) { return; }
            if (props_list.Count == 0) { return; }

            for (int i = 0; i < props_list.Count; i++)
            {
                if (!unLock_list.Contains(props_list[i]))
                {
                    unLock_list.Add(props_list[i]);
                }
            }
            ddSystem.gameDataMgr.UnLockProps(props_list);
        }

        //判断是否可以掉落（条件限制）
        bool IsCanDrop(PropsInfo p)
        {
            //灵魂宝石暂时不能掉落
            if (p.props_type == PropsType.Passive && p.passive_type == PassiveType.Treasure &&
                p.treasure_category == TreasureCategory.SoulsGem)
                return false;

            // An item is blocked when it is locked and has not been unlocked. Items never placed
            // in lock_list pass this check.
            if (lock_list.Contains(p) && !unLock_list.Contains(p))
                return false;

            // Items can require a minimum number of players. With player_num 1, an item with
            // drop_allow_player_num 2 never passes this check.
            if (p.drop_allow_player_num > GameSettingMgr.singleton.player_num)
                return false;

            // The count that matters is the permanent count plus this stage's temporary count, so
            // an item spawned earlier in the same stage counts before it is committed to
            // drop_dict.
            int temp_num = 0;

            if (drop_dict.ContainsKey(p.itemName))
            {
                temp_num += drop_dict[p.itemName];
            }
            if (temp_drop_dict.ContainsKey(p.itemName))
            {
                temp_num += temp_drop_dict[p.itemName];
            }

            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Predator) && p.itemName.Equals("Cannibals' Favor"))
                return false;//判断是否使用日常任务：不能再拿到血吼

            // The cap grows with the player count. For example, with 2 players and drop_num 1 the
            // cap is 2, so one permanent drop plus one temporary drop (total 2) blocks any further
            // drop.
            if (temp_num >= GameSettingMgr.singleton.player_num * p.drop_num)
                return false;

            return true;
        }

        //增加一次掉落
        public void DropPassProp(string p_name, int count = 1)
        {
            if (drop_dict.ContainsKey(p_name))
            {
                drop_dict[p_name] += count;
                return;
            }

            // The first time any name containing "Magic Scabbard" is recorded, all four scabbard
            // variants get the count at once. Dropping "Magic Scabbard of Fire" first sets Ice,
            // Fire, Poison and Electric to 1 each, so every variant counts against its cap from
            // then on.
            if (p_name.Contains("Magic Scabbard"))
            {
                drop_dict.Add("Magic Scabbard of Ice", count);
                drop_dict.Add("Magic Scabbard of Fire", count);
                drop_dict.Add("Magic Scabbard of Poison", count);
                drop_dict.Add("Magic Scabbard of Electric", count);
                return;
            }
            drop_dict.Add(p_name, count);

        }

        /// <summary>
        /// Same bookkeeping as DropPassProp, including the four-way scabbard entry, but for the
        /// per-stage dictionary. Every spawn helper in this class that spawns a passive item calls
        /// it, and onNotify empties it on a stage change.
        /// </summary>
        void DropPassPropTemp(string p_name, int count = 1)
        {
            if (temp_drop_dict.ContainsKey(p_name))
            {
                temp_drop_dict[p_name] += count;
                return;
            }

            if (p_name.Contains("Magic Scabbard"))
            {
                temp_drop_dict.Add("Magic Scabbard of Ice", count);
                temp_drop_dict.Add("Magic Scabbard of Fire", count);
                temp_drop_dict.Add("Magic Scabbard of Poison", count);
                temp_drop_dict.Add("Magic Scabbard of Electric", count);
                return;
            }

            temp_drop_dict.Add(p_name, count);
        }

        //清除掉落数据
        void ClearDropData()
        {
            drop_dict.Clear();
            temp_drop_dict.Clear();
        }
        /// <summary>
        /// Adjusts an existing permanent count by a signed amount and clamps it at zero. For
        /// example, a count of 2 with -5 becomes 0, and a count of 2 with -1 becomes 1. Names that
        /// were never recorded are left untouched rather than added.
        /// </summary>
        public void AddDropPropsNumByName(string item_name, int count)
        {

            if (drop_dict.ContainsKey(item_name))
            {
                if (drop_dict[item_name] + count >= 0)
                {
                    drop_dict[item_name] += count;
                    return;
                }
                else
                {
                    drop_dict[item_name] = 0;
                }
            }

        }

        //得到被动道具列表
        public List<PropsInfo> GetPassPropsListByGameRound(PassiveType pass_type)
        {
            // newList collects the filtered result. temp_pass_list is only a reference to the
            // chosen pool, so the new List allocated for it is replaced right away.
            List<PropsInfo> newList = new List<PropsInfo>();

            List<PropsInfo> temp_pass_list = new List<PropsInfo>();
            // Any PassiveType other than Common, Elf or Treasure falls back to the common pool.
            switch (pass_type)
            {
                case PassiveType.Common:
                    temp_pass_list = passive_common_list;
                    break;
                case PassiveType.Elf:
                    temp_pass_list = passive_elf_list;
                    break;
                case PassiveType.Treasure:
                    temp_pass_list = passive_treasure_list;
                    break;
                default:
                    temp_pass_list = passive_common_list;
                    break;
            }
            int length = temp_pass_list.Count;
            for (int i = 0; i < length; i++)
            {
                PropsInfo temp = temp_pass_list[i];
                if (ddSystem.gameDataMgr.GetGameRound() >= temp.dropConditions.gameRound &&
                    IsCanDrop(temp))
                {
                    newList.Add(temp);
                }
            }

            // When nothing qualifies, the result falls back to an unfiltered pool and an error is
            // logged. Elf falls back to the raw treasure list and every other type to the raw
            // common list, so the fallback can contain locked or capped items.
            if (newList.Count == 0)
            {
                if (pass_type == PassiveType.Elf)
                {
                    newList = passive_treasure_list;
                }
                else
                {
                    newList = passive_common_list;
                }
                Debug.LogError(pass_type.ToString() + " can't drop new props");
            }


            return newList;
        }

        /// <summary>
        /// Like the game-round filter, but an item also needs the current stage level (compared as
        /// int) to be at least its required stageLevel.
        /// </summary>
        public List<PropsInfo> GetPassPropsListByStageLevel(PassiveType pass_type)
        {
            List<PropsInfo> newList = new List<PropsInfo>();

            List<PropsInfo> temp_pass_list = new List<PropsInfo>();
            switch (pass_type)
            {
                case PassiveType.Common:
                    temp_pass_list = passive_common_list;
                    break;
                case PassiveType.Elf:
                    temp_pass_list = passive_elf_list;
                    break;
                case PassiveType.Treasure:
                    temp_pass_list = passive_treasure_list;
                    break;
                default:
                    temp_pass_list = passive_common_list;
                    break;
            }
            int length = temp_pass_list.Count;
            for (int i = 0; i < length; i++)
            {
                PropsInfo temp = temp_pass_list[i];
                if (IsCanDrop(temp) &&
                  ddSystem.gameDataMgr.GetGameRound() >= temp.dropConditions.gameRound &&
                    (int)ddSystem.stageCtrl.level >= (int)temp.dropConditions.stageLevel)
                {
                    newList.Add(temp);
                }
            }

            // For Elf, the fallback reruns this same filter for Treasure rather than returning the
            // raw treasure list. If that also finds nothing, the inner call returns the raw common
            // list and logs its own error, so two errors appear in that case.
            if (newList.Count == 0)
            {
                if (pass_type == PassiveType.Elf)
                {
                    newList = GetPassPropsListByStageLevel(PassiveType.Treasure);
                }
                else
                {
                    newList = passive_common_list;
                }
                Debug.LogError(pass_type.ToString() + " can't drop new props");
            }

            return newList;
        }

        /// <summary>
        /// Same as the stage-level filter but one level ahead. An item needing stageLevel 3 already
        /// qualifies while the current level is 2.
        /// </summary>
        public List<PropsInfo> GetPassPropsListByNextStageLevel(PassiveType pass_type)
        {
            List<PropsInfo> newList = new List<PropsInfo>();

            List<PropsInfo> temp_pass_list = new List<PropsInfo>();
            switch (pass_type)
            {
                case PassiveType.Common:
                    temp_pass_list = passive_common_list;
                    break;
                case PassiveType.Elf:
                    temp_pass_list = passive_elf_list;
                    break;
                case PassiveType.Treasure:
                    temp_pass_list = passive_treasure_list;
                    break;
                default:
                    temp_pass_list = passive_common_list;
                    break;
            }
            int length = temp_pass_list.Count;
            for (int i = 0; i < length; i++)
            {
                PropsInfo temp = temp_pass_list[i];
                if (IsCanDrop(temp) &&
                  ddSystem.gameDataMgr.GetGameRound() >= temp.dropConditions.gameRound &&
                    (int)ddSystem.stageCtrl.level + 1 >= (int)temp.dropConditions.stageLevel)
                {
                    newList.Add(temp);
                }
            }

            if (newList.Count == 0)
            {
                if (pass_type == PassiveType.Elf)
                {
                    newList = passive_treasure_list;
                }
                else
                {
                    newList = passive_common_list;
                }
                Debug.LogError(pass_type.ToString() + " can't drop new props");
            }

            return newList;
        }


        /// <summary>
        /// Strictest filter. An item must pass IsCanDrop and meet its game round, its stage level
        /// and its stage index within the level.
        /// </summary>
        public List<PropsInfo> GetPassPropsListByStageIndex(PassiveType pass_type)
        {
            List<PropsInfo> newList = new List<PropsInfo>();

            List<PropsInfo> temp_pass_list = new List<PropsInfo>();
            switch (pass_type)
            {
                case PassiveType.Common:
                    temp_pass_list = passive_common_list;
                    break;
                case PassiveType.Elf:
                    temp_pass_list = passive_elf_list;
                    break;
                case PassiveType.Treasure:
                    temp_pass_list = passive_treasure_list;
                    break;
                default:
                    temp_pass_list = passive_common_list;
                    break;
            }
            int length = temp_pass_list.Count;
            for (int i = 0; i < length; i++)
            {
                PropsInfo temp = temp_pass_list[i];
                if (IsCanDrop(temp) &&
                    ddSystem.gameDataMgr.GetGameRound() >= temp.dropConditions.gameRound &&
                    (int)ddSystem.stageCtrl.level >= (int)temp.dropConditions.stageLevel &&
                    ddSystem.stageCtrl.stageIndex >= temp.dropConditions.stageIndex)
                {
                    newList.Add(temp);
                }
            }

            if (newList.Count == 0)
            {
                if (pass_type == PassiveType.Elf)
                {
                    newList = passive_treasure_list;
                }
                else
                {
                    newList = passive_common_list;
                }
                Debug.LogError(pass_type.ToString() + " can't drop new props");
            }

            return newList;
        }

        /// <summary>
        /// Applies only the lock, player-count and drop-cap checks from IsCanDrop, ignoring all
        /// round and stage requirements.
        /// </summary>
        public List<PropsInfo> GetPassPropsList(PassiveType pass_type)
        {
            List<PropsInfo> newList = new List<PropsInfo>();

            List<PropsInfo> temp_pass_list = new List<PropsInfo>();
            switch (pass_type)
            {
                case PassiveType.Common:
                    temp_pass_list = passive_common_list;
                    break;
                case PassiveType.Elf:
                    temp_pass_list = passive_elf_list;
                    break;
                case PassiveType.Treasure:
                    temp_pass_list = passive_treasure_list;
                    break;
                default:
                    temp_pass_list = passive_common_list;
                    break;
            }
            int length = temp_pass_list.Count;
            for (int i = 0; i < length; i++)
            {
                PropsInfo temp = temp_pass_list[i];
                if (IsCanDrop(temp))
                {
                    newList.Add(temp);
                }
            }

            if (newList.Count == 0)
            {
                if (pass_type == PassiveType.Elf)
                {
                    newList = passive_treasure_list;
                }
                else
                {
                    newList = passive_common_list;
                }
                Debug.LogError(pass_type.ToString() + " can't drop new props");
            }

            return newList;
        }




        #region 根据类型得到对应的道具
        /// <summary>
        /// Spawns the first common item whose common_category matches and returns null if there is
        /// none. The spawn counts toward this stage's temporary drops, but locks and caps are not
        /// checked.
        /// </summary>
        public Props getCommonPropsCloneByType(Props.CommonCategory common_category)
        {
            int length = passive_common_list.Count;
            PropsInfo tempInfo = null;
            for (int i = 0; i < length; i++)
            {
                if (passive_common_list[i].common_category == common_category)
                {
                    tempInfo = passive_common_list[i];
                    break;
                }
            }
            if (tempInfo == null)
                return null;

            // The item is counted before spawning, so it already counts against the cap while this
            // stage lasts.
            DropPassPropTemp(tempInfo.itemName, 1);

            EntityToken token = new EntityToken();
            // Each spawn gets its own random seed, taken from just inside the int range, and
            // passed along in the token data. Random.Range with ints excludes the upper bound.
            token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);

            // The item name is what InstantiateMasterObject receives as the object to create.
            // Every spawn in this class uses born_pos and no rotation.
            Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
            tempInfo.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();
            // Unity appends "(Clone)" to instantiated object names. Stripping it makes the object
            // name match itemName again.
            temp.transform.name = temp.transform.name.Replace("(Clone)", "");

            return temp;
        }

        /// <summary>
        /// Picks a uniformly random common item with no lock, cap or stage checks. The common pool
        /// must not be empty, because the index is used without a bounds check.
        /// </summary>
        public Props getAllCommonPropsCloneByRandom()
        {
            int index = UnityEngine.Random.Range(0, passive_common_list.Count);

            PropsInfo tempInfo = passive_common_list[index];

            DropPassPropTemp(tempInfo.itemName, 1);


            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);

            Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
            tempInfo.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();
            temp.transform.name = temp.transform.name.Replace("(Clone)", "");

            return temp;
        }

        /// <summary>
        /// Exact-name lookup in the common pool. Returns null without counting anything when the
        /// name is not there.
        /// </summary>
        public Props GetAllCommonPropsCloneByName(string item_name)
        {

            PropsInfo temp_info = null;
            foreach (PropsInfo p in passive_common_list)
            {
                if (p.itemName.Equals(item_name))
                {
                    temp_info = p;
                    break;
                }
            }

            if (temp_info != null)
            {
                DropPassPropTemp(temp_info.itemName, 1);

                EntityToken token = new EntityToken();
                token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);

                Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
                temp_info.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();
                temp.transform.name = temp.transform.name.Replace("(Clone)", "");

                return temp;



            }

            else
            {
                return null;
            }

        }



        //----------------

        public Props getElfPropsCloneByType(Props.ElfCategory elf_category)
        {
            // Elf counterpart of getCommonPropsCloneByType: the first elf item with a matching
            // elf_category is counted and spawned. Returns null if none matches.
            int length = passive_elf_list.Count;
            PropsInfo tempInfo = null;
            for (int i = 0; i < length; i++)
            {
                if (passive_elf_list[i].elf_category == elf_category)
                {
                    tempInfo = passive_elf_list[i];
                    break;
                }
            }
            if (tempInfo == null)
                return null;

            DropPassPropTemp(tempInfo.itemName, 1);

            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);

            Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
            tempInfo.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();
            temp.transform.name = temp.transform.name.Replace("(Clone)", "");

            return temp;
        }

        /// <summary>
        /// Uniform random elf item that ignores all drop conditions. It requires a non-empty elf
        /// pool.
        /// </summary>
        public Props getAllElfPropsCloneByRandom()
        {
            int index = UnityEngine.Random.Range(0, passive_elf_list.Count);

            PropsInfo tempInfo = passive_elf_list[index];

            DropPassPropTemp(tempInfo.itemName, 1);


            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);

            Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
            tempInfo.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();
            temp.transform.name = temp.transform.name.Replace("(Clone)", "");

            return temp;

        }
        /// <summary>
        /// Exact-name spawn from the elf pool. Returns null and records nothing when the name is
        /// missing.
        /// </summary>
        public Props GetAllElfPropsCloneByName(string item_name)
        {

            PropsInfo temp_info = null;
            foreach (PropsInfo p in passive_elf_list)
            {
                if (p.itemName.Equals(item_name))
                {
                    temp_info = p;
                    break;
                }
            }

            if (temp_info != null)
            {
                DropPassPropTemp(temp_info.itemName, 1);

                EntityToken token = new EntityToken();
                token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);

                Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
                temp_info.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();
                temp.transform.name = temp.transform.name.Replace("(Clone)", "");

                return temp;



            }

            else
            {
                return null;
            }
        }





        /// <summary>
        /// Treasure counterpart of the by-type spawners, matching on treasure_category. Unlike
        /// IsCanDrop, it does not exclude SoulsGem.
        /// </summary>
        public Props getTreasureCloneByType(Props.TreasureCategory treasure_category)
        {
            int length = passive_treasure_list.Count;
            PropsInfo tempInfo = null;
            for (int i = 0; i < length; i++)
            {
                if (passive_treasure_list[i].treasure_category == treasure_category)
                {
                    tempInfo = passive_treasure_list[i];
                    break;
                }
            }
            if (tempInfo == null)
                return null;

            DropPassPropTemp(tempInfo.itemName, 1);

            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);

            Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
            tempInfo.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();
            temp.transform.name = temp.transform.name.Replace("(Clone)", "");

            return temp;
        }

        /// <summary>
        /// Uniform random treasure with no condition checks. It requires a non-empty treasure pool.
        /// </summary>
        public Props getAllTreasureCloneByRandom()
        {
            int index = UnityEngine.Random.Range(0, passive_treasure_list.Count);

            PropsInfo tempInfo = passive_treasure_list[index];

            DropPassPropTemp(tempInfo.itemName, 1);


            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);

            Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
            tempInfo.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();
            temp.transform.name = temp.transform.name.Replace("(Clone)", "");

            return temp;

        }

        /// <summary>
        /// Exact-name spawn from the treasure pool. Returns null without recording a drop when the
        /// name is missing.
        /// </summary>
        public Props GetAllTreatureCloneByName(string item_name)
        {
            PropsInfo temp_info = null;
            foreach (PropsInfo p in passive_treasure_list)
            {
                if (p.itemName.Equals(item_name))
                {
                    temp_info = p;
                    break;
                }
            }

            if (temp_info != null)
            {
                DropPassPropTemp(temp_info.itemName, 1);

                EntityToken token = new EntityToken();
                token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);

                Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
                temp_info.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();
                temp.transform.name = temp.transform.name.Replace("(Clone)", "");

                return temp;



            }

            else
            {
                return null;
            }
        }



        #endregion

        #region 根据残局得到对应的道具
        //dropConditions
        public Props GetPassPropsByConditonRandom(PassiveType pass_type, ConditionLevel level = ConditionLevel.StageIndex)
        {
            // Selects the filter by ConditionLevel. Unknown values use the stage-index filter,
            // which is also the default argument.
            List<PropsInfo> temp_list = new List<PropsInfo>();
            switch (level)
            {
                case ConditionLevel.GameRound:
                    temp_list = GetPassPropsListByGameRound(pass_type);
                    break;
                case ConditionLevel.StageLevel:
                    temp_list = GetPassPropsListByStageLevel(pass_type);
                    break;
                case ConditionLevel.StageIndex:
                    temp_list = GetPassPropsListByStageIndex(pass_type);
                    break;
                case ConditionLevel.NextStageLevel:
                    temp_list = GetPassPropsListByNextStageLevel(pass_type);
                    break;
                default:
                    temp_list = GetPassPropsListByStageIndex(pass_type);
                    break;
            }
            // All four filters fall back to a pool instead of returning an empty list. This null
            // return is therefore reached only when that fallback pool is itself empty.
            if (temp_list.Count == 0)
                return null;

            int index = UnityEngine.Random.Range(0, temp_list.Count);
            PropsInfo tempInfo = temp_list[index];
            DropPassPropTemp(tempInfo.itemName, 1);
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);
            Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
            tempInfo.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();
            temp.transform.name = temp.transform.name.Replace("(Clone)", "");

            return temp;
        }


        /// <summary>
        /// Spawns a named passive item only if it survives the IsCanDrop-only filter for the given
        /// type.
        /// </summary>
        public Props GetPassPropsByName(PassiveType pass_type, string item_name)
        {
            List<PropsInfo> temp_list = new List<PropsInfo>();
            temp_list = GetPassPropsList(pass_type);

            if (temp_list.Count == 0)
                return null;

            PropsInfo tempInfo = null;
            foreach (var t in temp_list)
            {
                if (t.itemName.Equals(item_name))
                {
                    tempInfo = t;
                    break;
                }
            }

            if (tempInfo != null)
            {

                DropPassPropTemp(tempInfo.itemName, 1);
                EntityToken token = new EntityToken();
                token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);
                Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
                tempInfo.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();
                temp.transform.name = temp.transform.name.Replace("(Clone)", "");

                return temp;

            }

            // A name that is filtered out, for instance because it is locked or has reached its
            // cap, does not return null. It spawns a random common item instead, which also
            // ignores conditions.
            return getAllCommonPropsCloneByRandom();
        }

        #endregion


        /// <summary>
        /// Chooses between the FireCracker and Bomb variants in GetBombName, GetActivedPropsByType
        /// and GetActivePropsByName. Only Start assigns it.
        /// </summary>
        bool isDropFireCracker;
        public string GetBombName()
        {
            if (isDropFireCracker)
            {
                return "FireCracker";
            }
            else
            {
                return "Bomb";
            }
        }

        #region 主动道具掉落

        /// <summary>
        /// Active items check only the lock state. Player count, drop caps and the SoulsGem rule
        /// apply only to passive items.
        /// </summary>
        bool IsCanDropActivedPorps(PropsInfo p)
        {
            if (lock_list.Contains(p) && !unLock_list.Contains(p))
                return false;

            return true;
        }

        /// <summary>
        /// Returns drop_num spawned copies of the first active item in the given category. The list
        /// is empty if no item has that category. Lock state and stage level are not checked here.
        /// </summary>
        public List<Props> GetActivedPropsByType(Props.ActiveCategory type)
        {
            // When the FireCracker variant is on, a Bomb request is redirected to the FireCracker
            // category.
            if (isDropFireCracker && type == Props.ActiveCategory.Bomb)
            {
                type = Props.ActiveCategory.FireCracker;
            }
            PropsInfo temp_info = null;
            List<Props> actived_props = new List<Props>();
            foreach (PropsInfo p in active_props_list)
            {
                if (p.active_category == type)
                {
                    temp_info = p;
                    break;
                }
            }

            if (temp_info != null)
            {
                int dropCount = temp_info.drop_num;
                for (int i = 0; i < dropCount; i++)
                {
                    EntityToken token = new EntityToken();
                    token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);

                    Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
                        temp_info.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();

                    // Only this spawner explicitly activates the spawned object. The other
                    // spawners return the object in whatever state it was created.
                    temp.gameObject.SetActive(true);
                    temp.transform.name = temp.transform.name.Replace("(Clone)", "");
                    actived_props.Add(temp);
                }
            }
            return actived_props;
        }

        /// <summary>
        /// Weighted pick of an active tier, followed by a random item from that tier.
        /// </summary>
        public List<Props> GetActivePropsByRandom()
        {
            List<Props> actived_props = new List<Props>();
            int weightSum = 0;
            for (int i = 0; i < active_weight_list.Count; i++)
            {
                weightSum += active_weight_list[i];
            }
            // For example, with weights 3 3 5 2 2 the sum is 15 and randomNum falls in 0 to 14.
            // The running totals are 3, 6, 11, 13 and 15. A roll of 7 fails against 3 and 6,
            // passes against 11 at i = 3, and selects level 2, which is active_level_3_list.
            int randomNum = UnityEngine.Random.Range(0, weightSum);
            weightSum = active_weight_list[0];
            // The loop starts with the first weight already added and compares before adding the
            // next one. This way tier i - 1 wins exactly when the roll falls below the running
            // total of weights 0 through i - 1.
            for (int i = 1; i <= active_weight_list.Count; i++)//按照初始顺序获得权重，防止3 3 5 2 2 获得相同权重不同行为
            {
                if (randomNum < weightSum)
                {
                    return GetActivePropsByLevel(i - 1);
                }
                if (i == active_weight_list.Count)
                {
                    Debug.LogError("active drop error");
                }
                weightSum += active_weight_list[i];
            }
            Debug.LogError("active drop error");

            return actived_props;
        }

        /// <summary>
        /// Chooses tier level + 1. A level outside 0 to 4 leaves tempList empty, which ends in the
        /// error branch below.
        /// </summary>
        public List<Props> GetActivePropsByLevel(int level)
        {
            List<PropsInfo> tempList = new List<PropsInfo>();
            switch (level)
            {
                case 0:
                    tempList = active_level_1_list;
                    break;
                case 1:
                    tempList = active_level_2_list;
                    break;
                case 2:
                    tempList = active_level_3_list;
                    break;
                case 3:
                    tempList = active_level_4_list;
                    break;
                case 4:
                    tempList = active_level_5_list;
                    break;
            }

            List<PropsInfo> pickList = new List<PropsInfo>();
            for (int i = 0; i < tempList.Count; i++)
            {
                PropsInfo temp = tempList[i];
                // Only unlocked items whose required stage level has been reached are candidates.
                if (IsCanDropActivedPorps(temp) && (int)ddSystem.stageCtrl.level >= (int)temp.dropConditions.stageLevel)
                {
                    pickList.Add(temp);
                }
            }
            // Random.Range(0, 0) returns 0, so the index is computed safely even when pickList is
            // empty. It is used only when there is at least one candidate.
            int index = UnityEngine.Random.Range(0, pickList.Count);
            List<Props> actived_props = new List<Props>();

            if (pickList.Count > 0)
            {
                // Spawning goes through GetActivePropsByName, which applies the Bomb and
                // FireCracker mapping and spawns drop_num copies.
                actived_props = GetActivePropsByName(pickList[index].itemName);
                return actived_props;
            }
            else
            {
                Debug.LogError("Error active item " + level);
                return actived_props;
            }

        }

        /// <summary>
        /// Looks up an active item by exact name in active_props_list and spawns drop_num copies.
        /// The result is empty if the name is unknown.
        /// </summary>
        public List<Props> GetActivePropsByName(string item_name)
        {
            // Bomb and FireCracker are interchangeable by name. Whichever one is requested, the
            // variant that matches isDropFireCracker is spawned.
            if (isDropFireCracker && item_name.Equals("Bomb"))
            {
                item_name = "FireCracker";
            }
            else if (!isDropFireCracker && item_name.Equals("FireCracker"))
            {
                item_name = "Bomb";
            }



            PropsInfo tempInfo = null;
            foreach (PropsInfo p in active_props_list)
            {
                if (p.itemName.Equals(item_name))
                {
                    tempInfo = p;
                    break;
                }
            }
            List<Props> actived_props = new List<Props>();

            if (tempInfo != null)
            {
                int dropCount = tempInfo.drop_num;
                for (int i = 0; i < dropCount; i++)
                {
                    EntityToken token = new EntityToken();
                    token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);

                    Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
                        tempInfo.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();


                    temp.transform.name = temp.transform.name.Replace("(Clone)", "");
                    actived_props.Add(temp);
                }
            }
            return actived_props;
        }

        #endregion

        #region NPC掉落拿取道具

        /// <summary>
        /// The search order is active tiers 1 to 5, then elf, common and treasure, and the first
        /// name match wins. All count copies are spawned regardless of locks or caps. Only passive
        /// items are counted toward the per-stage cap, all count of them at once.
        /// </summary>
        public List<Item> GetAllPropsByName(string item_name, int count = 1)
        {
            // Once find is set, each later pool search is skipped, so a name present in several
            // pools resolves to the earliest pool in search order.
            bool find = false;

            PropsInfo tempInfo = null;

            List<Item> p_list = new List<Item>();

            foreach (PropsInfo p in active_level_1_list)
            {
                if (p.itemName.Equals(item_name))
                {
                    find = true;
                    tempInfo = p;
                    break;
                }
            }
            if (!find)
                foreach (PropsInfo p in active_level_2_list)
                {
                    if (p.itemName.Equals(item_name))
                    {
                        find = true;
                        tempInfo = p;
                        break;
                    }
                }
            if (!find)
                foreach (PropsInfo p in active_level_3_list)
                {
                    if (p.itemName.Equals(item_name))
                    {
                        find = true;
                        tempInfo = p;
                        break;
                    }
                }
            if (!find)
                foreach (PropsInfo p in active_level_4_list)
                {
                    if (p.itemName.Equals(item_name))
                    {
                        find = true;
                        tempInfo = p;
                        break;
                    }
                }
            if (!find)
                foreach (PropsInfo p in active_level_5_list)
                {
                    if (p.itemName.Equals(item_name))
                    {
                        find = true;
                        tempInfo = p;
                        break;
                    }
                }




            if (!find)
                foreach (PropsInfo p in passive_elf_list)
                {
                    if (p.itemName.Equals(item_name))
                    {
                        find = true;
                        tempInfo = p;
                        break;
                    }
                }


            if (!find)
                foreach (PropsInfo p in passive_common_list)
                {
                    if (p.itemName.Equals(item_name))
                    {
                        find = true;
                        tempInfo = p;
                        break;
                    }
                }

            if (!find)
                foreach (PropsInfo p in passive_treasure_list)
                {
                    if (p.itemName.Equals(item_name))
                    {
                        find = true;
                        tempInfo = p;
                        break;
                    }
                }






            // An unknown name spawns nothing and returns an empty list.
            if (tempInfo != null)
            {
                if (tempInfo.props_type == PropsType.Passive)
                {
                    DropPassPropTemp(tempInfo.itemName, count);
                }
                for (int i = 0; i < count; i++)
                {

                    EntityToken token = new EntityToken();
                    token.sync_seed = UnityEngine.Random.Range(Int32.MinValue + 1, Int32.MaxValue - 1);

                    Props temp = PunGameLobbyCtrl.InstantiateMasterObject(
                    tempInfo.itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Props>();
                    temp.transform.name = temp.transform.name.Replace("(Clone)", "");
                    p_list.Add(temp);



                }
            }

            return p_list;
        }
        #endregion


        #region 联动DLC

        /// <summary>
        /// 主动道具
        /// </summary>
        /// <param name="propsList"></param>
        public void DeleteActivePropsByList(List<string> propsList)
        {
            // Each tier is walked from the end so that removing an entry does not shift the
            // entries still to be visited. active_props_list and lock_list are left unchanged.
            for (int i = active_level_1_list.Count - 1; i >= 0; i--)
            {
                PropsInfo p = active_level_1_list[i];
                if (propsList.Contains(p.itemName))
                {
                    active_level_1_list.Remove(p);
                }
            }
            for (int i = active_level_2_list.Count - 1; i >= 0; i--)
            {
                PropsInfo p = active_level_2_list[i];
                if (propsList.Contains(p.itemName))
                {
                    active_level_2_list.Remove(p);
                }
            }
            for (int i = active_level_3_list.Count - 1; i >= 0; i--)
            {
                PropsInfo p = active_level_3_list[i];
                if (propsList.Contains(p.itemName))
                {
                    active_level_3_list.Remove(p);
                }
            }
            for (int i = active_level_4_list.Count - 1; i >= 0; i--)
            {
                PropsInfo p = active_level_4_list[i];
                if (propsList.Contains(p.itemName))
                {
                    active_level_4_list.Remove(p);
                }
            }
            for (int i = active_level_5_list.Count - 1; i >= 0; i--)
            {
                PropsInfo p = active_level_5_list[i];
                if (propsList.Contains(p.itemName))
                {
                    active_level_5_list.Remove(p);
                }
            }
        }

        /// <summary>
        /// 被动道具
        /// </summary>
        /// <param name="propsList"></param>
        public void DeletePassivePropsByList(List<string> propsList)
        {
            // Removes the named items from the three passive pools, again iterating backwards so
            // removals do not skip elements. lock_list and unLock_list may still hold the removed
            // entries.
            for (int i = passive_treasure_list.Count - 1; i >= 0; i--)
            {
                PropsInfo p = passive_treasure_list[i];
                if (propsList.Contains(p.itemName))
                {
                    passive_treasure_list.Remove(p);
                }
            }
            for (int i = passive_common_list.Count - 1; i >= 0; i--)
            {
                PropsInfo p = passive_common_list[i];
                if (propsList.Contains(p.itemName))
                {
                    passive_common_list.Remove(p);
                }
            }
            for (int i = passive_elf_list.Count - 1; i >= 0; i--)
            {
                PropsInfo p = passive_elf_list[i];
                if (propsList.Contains(p.itemName))
                {
                    passive_elf_list.Remove(p);
                }
            }
        }

        #endregion



        #region 观察者

        /// <summary>
        /// A stage change clears only the per-stage counts. Permanent counts in drop_dict and the
        /// lock state survive.
        /// </summary>
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.NewStageChanged)
            {
                temp_drop_dict.Clear();
            }
        }

        #endregion



        #region UnityAPI
        /// <summary>
        /// Unsubscribing on destroy stops NewStageChangeSub from keeping a reference to, and
        /// notifying, a destroyed component.
        /// </summary>
        void OnDestroy()
        {
            ClearSelfFromSub();
        }

        /// <summary>
        /// Public, so the manager can also be detached from stage notifications before it is
        /// destroyed.
        /// </summary>
        public void ClearSelfFromSub()
        {
            NewStageChangeSub.GetInstance().removeObserver(this);
        }


        #endregion

        /// <summary>
        /// The single spawn position used by every InstantiateMasterObject call in this class.
        /// </summary>
        readonly Vector3 born_pos = new Vector3(-50, -50, 0);
    }
}

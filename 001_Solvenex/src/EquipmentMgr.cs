/*
 * Chooses, unlocks and spawns weapons and armors. Lists filled in the Inspector feed two drop
 * lists, which are copied in Start and ResetAllData. lock_list gathers entries flagged as not
 * droppable, and unLock_list records which of those have been unlocked; IsCanDrop combines both
 * with a content-unlock check and a name exclusion for cthulhu_weapons. Filter methods build
 * candidate pools from the drop lists using game round, stage level and stage type read through
 * ddSystem, and most spawn methods pick one candidate uniformly and instantiate it as a master
 * object. Start must run before anything that reads ddSystem or the drop lists, and the PVP
 * methods can replace a drop list wholesale.
 */
namespace Solvenex
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class EquipmentMgr : MonoBehaviour
    {
        /// <summary>
        /// Filled in Start from UITextCtrl's enchant_str. NonSerialized keeps Unity from saving it
        /// or showing it in the Inspector, so it is null until Start has run.
        /// </summary>
        [NonSerialized]
        public DictionaryOfGameLanguageAndString appendAttributeIntro;
    /// <summary>
    /// Looked up in Start; every filter, save and PVP path reads the stage controller, game data or
    /// PVP manager through it.
    /// </summary>
    private DDSystem ddSystem;
        /// <summary>
        /// Built in Start with six entries, positioned in the order they are added: atk_str at 0,
        /// def_str at 1, hp_str at 2, ct_str at 3, cd_str at 4 and speed_str at 5.
        /// </summary>
        [NonSerialized]
        public List<DictionaryOfGameLanguageAndString> attributeTypeNameList;
        /// <summary>
        /// Every instantiation in this class places the new object here with identity rotation.
        /// </summary>
        private Vector3 born_pos = new Vector3(-50f, -50f, 0f);
        /// <summary>
        /// Chance out of 100 that IsDropWeapon chooses a weapon when no daily task decides. 0x21 is
        /// 33, so 33 of the 100 possible rolls give a weapon.
        /// </summary>
        public int weapon_percent = 0x21;
        /// <summary>
        /// Master weapon list. weapons_drop_list is copied from it, and ResetUnLockEquip derives
        /// lock state from its isCanDrop flags.
        /// </summary>
        public List<EquipmentInfo> weapons;
        public List<EquipmentInfo> armors;
        /// <summary>
        /// IsCanDrop rejects any entry whose name appears here, so these weapons are spawned only
        /// through GetCthulhuWeaponByRandom.
        /// </summary>
        public List<EquipmentInfo> cthulhu_weapons;
        public List<EquipmentInfo> outcrop_armors;
        /// <summary>
        /// Read only by GetWeaponByRandom_MysteriousSmithInShop, which applies its own round, level
        /// and lock tests.
        /// </summary>
        public List<EquipmentInfo> mysteriousSmithInShop_weapons;
        /// <summary>
        /// Entries from weapons and armors whose isCanDrop is false, rebuilt by ResetUnLockEquip.
        /// The name-based unlock methods search only this list.
        /// </summary>
        private List<EquipmentInfo> lock_list;
        /// <summary>
        /// The pool that GetDropEquipmentList and every condition filter read. It starts as a copy
        /// of weapons, so later Add calls on weapons do not show here until the next copy, and
        /// PVPChangeDropEquipmentList can replace it outright.
        /// </summary>
        private List<EquipmentInfo> weapons_drop_list;
        private List<EquipmentInfo> armors_drop_list;
        /// <summary>
        /// Locked entries that have since been unlocked. IsCanDrop blocks an entry that is in
        /// lock_list but not here, and ResetUnLockEquip empties it.
        /// </summary>
        private List<EquipmentInfo> unLock_list;
        /// <summary>
        /// Source for UnlockDailyTaskRewardWeapon and GetDailyRewardWeaponByRandom; the armor list
        /// below plays the same part for armors.
        /// </summary>
        public List<EquipmentInfo> dailyTaskRewardWeaponList;
        public List<EquipmentInfo> dailyTaskRewardArmorList;

        /// <summary>
        /// Gives the master lists, both lock lists and the spawn counter empty starting values so
        /// that no later method meets a null list. For the public serialized lists, Unity's
        /// deserialization can replace these with Inspector data.
        /// </summary>
        public EquipmentMgr()
        {
            this.weapons = new List<EquipmentInfo>();
            this.armors = new List<EquipmentInfo>();
            this.lock_list = new List<EquipmentInfo>();
            this.unLock_list = new List<EquipmentInfo>();
            this.SpawnEquipDict = new Dictionary<string, int>();
        }
        /// <summary>
        /// The drop lists are copied after ResetUnLockEquip. Because they are copies rather than
        /// references, later changes to weapons or armors reach them only when ResetAllData copies
        /// again.
        /// </summary>
        private void Start()
        {
            // Looked up by object name, so the scene needs an active object named "system"
            // carrying a DDSystem.
            this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // Rebuilds lock_list from the master lists and discards any earlier unlocks.
            this.ResetUnLockEquip();
            this.appendAttributeIntro = UITextCtrl.Instance.enchant_str;
            this.attributeTypeNameList = new List<DictionaryOfGameLanguageAndString>();
            this.attributeTypeNameList.Add(UITextCtrl.Instance.atk_str);
            this.attributeTypeNameList.Add(UITextCtrl.Instance.def_str);
            this.attributeTypeNameList.Add(UITextCtrl.Instance.hp_str);
            this.attributeTypeNameList.Add(UITextCtrl.Instance.ct_str);
            this.attributeTypeNameList.Add(UITextCtrl.Instance.cd_str);
            this.attributeTypeNameList.Add(UITextCtrl.Instance.speed_str);
            this.weapons_drop_list = new List<EquipmentInfo>(this.weapons);
            this.armors_drop_list = new List<EquipmentInfo>(this.armors);
        }

        /// <summary>
        /// Returns per-run state to its starting values. The drop lists are recopied from the
        /// master lists, which undoes PVPChangeDropEquipmentList and picks up daily reward
        /// additions. The lock lists are rebuilt with every unlock cleared, and the spawn counts
        /// are emptied.
        /// </summary>
        public void ResetAllData()
        {
            this.weapons_drop_list = new List<EquipmentInfo>(this.weapons);
            this.armors_drop_list = new List<EquipmentInfo>(this.armors);
            this.ResetUnLockEquip();
            this.SpawnEquipDict.Clear();
        }

        /// <summary>
        /// Counts how often each name is recorded. The first call for "A" stores 1 and each later
        /// call adds one, so three calls leave 3.
        /// </summary>
        public void AddSpwanEquip(string itemName)
        {
            if (!this.SpawnEquipDict.ContainsKey(itemName))
            {
                this.SpawnEquipDict.Add(itemName, 1);
            }
            else
            {
                this.SpawnEquipDict[itemName]++;
            }
        }

        private void UnLockEquip_HotFix()
        {
        }

        public void ResetUnLockEquip()
        {
            // Both lists are cleared before refilling, so calling this again does not duplicate
            // entries. It also drops every unlock, so unlocked names must be added again through
            // an unlock method afterwards.
            this.unLock_list.Clear();
            this.lock_list.Clear();
            this.UnLockEquip_HotFix();
            // Weapons are scanned before armors, so lock_list keeps master-list order with every
            // locked weapon ahead of every locked armor.
            int count = this.weapons.Count;
            for (int i = 0; i < count; i++)
            {
                EquipmentInfo item = this.weapons[i];
                if (!item.isCanDrop)
                {
                    this.lock_list.Add(item);
                }
            }
            count = this.armors.Count;
            for (int j = 0; j < count; j++)
            {
                EquipmentInfo armorItem = this.armors[j];
                if (!armorItem.isCanDrop)
                {
                    this.lock_list.Add(armorItem);
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so edits made by a caller change what the unlock
        /// methods and IsCanDrop see.
        /// </summary>
        public List<EquipmentInfo> LockList
        {
            get
            {
                return this.lock_list;
            }
        }

        /// <summary>
        /// Unlocks at most one entry: the first lock_list entry whose trimmed name matches goes
        /// into unLock_list and is passed to gameDataMgr.UnLockEquipSpecial, then the method
        /// returns. A name that is not in lock_list does nothing, and with no Contains check a
        /// repeated call adds the same entry again.
        /// </summary>
        public void SpecialUnLockEquipAndSave(string unLock)
        {
            if (string.IsNullOrEmpty(unLock))
            {
                return;
            }
            foreach (EquipmentInfo info in this.lock_list)
            {
                // Both sides are trimmed, so " A " matches "A".
                if (info.itemName.Trim().Equals(unLock.Trim()))
                {
                    this.unLock_list.Add(info);
                    this.ddSystem.gameDataMgr.UnLockEquipSpecial(info);
                    return;
                }
            }
        }

        /// <summary>
        /// Unlocks in memory only and never calls gameDataMgr. For each name, the first lock_list
        /// entry with the same trimmed name is added. Names that match nothing are skipped, and a
        /// name given twice adds its entry twice, because no Contains check is made.
        /// </summary>
        public void UnLockEquip(List<string> unLock)
        {
            if (unLock == null)
            {
                return;
            }
            if (unLock.Count == 0)
            {
                return;
            }
            for (int i = 0; i < unLock.Count; i++)
            {
                foreach (EquipmentInfo info in this.lock_list)
                {
                    if (info.itemName.Trim().Equals(unLock[i].Trim()))
                    {
                        this.unLock_list.Add(info);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Matches names exactly, without Trim, so "A " does not match "A". Entries already in
        /// unLock_list are not added again. Afterwards the whole name list is passed unchanged to
        /// gameDataMgr.UnLockEquip, including names that matched no locked entry.
        /// </summary>
        public void UnLockEquipAndSave(List<string> equip_list)
        {
            if (equip_list == null)
            {
                return;
            }
            if (equip_list.Count == 0)
            {
                return;
            }
            for (int i = 0; i < equip_list.Count; i++)
            {
                EquipmentInfo item = null;
                foreach (EquipmentInfo lockedInfo in this.lock_list)
                {
                    if (lockedInfo.itemName.Equals(equip_list[i]))
                    {
                        item = lockedInfo;
                        break;
                    }
                }
                if (!this.unLock_list.Contains(item))
                {
                    this.unLock_list.Add(item);
                }
            }
            this.ddSystem.gameDataMgr.UnLockEquip(equip_list);
        }

        /// <summary>
        /// Adds the given entries by reference, whether or not they are in lock_list. The Contains
        /// check keeps repeats out, and the same list then goes to gameDataMgr.UnLockEquip.
        /// </summary>
        public void UnLockEquipAndSave(List<EquipmentInfo> equip_list)
        {
            if (equip_list == null)
            {
                return;
            }
            if (equip_list.Count == 0)
            {
                return;
            }
            for (int i = 0; i < equip_list.Count; i++)
            {
                if (!this.unLock_list.Contains(equip_list[i]))
                {
                    this.unLock_list.Add(equip_list[i]);
                }
            }
            this.ddSystem.gameDataMgr.UnLockEquip(equip_list);
        }

        /// <summary>
        /// Each non-null Equipment is matched to a lock_list entry by itemName, and null lock
        /// entries are passed over. Null items are skipped here, but the whole list, nulls
        /// included, still goes to gameDataMgr.UnLockEquip.
        /// </summary>
        public void UnLockEquipAndSave(List<Equipment> equip_list)
        {
            if (equip_list == null)
            {
                return;
            }
            if (equip_list.Count == 0)
            {
                return;
            }
            for (int i = 0; i < equip_list.Count; i++)
            {
                if (equip_list[i] != null)
                {
                    EquipmentInfo item = null;
                    foreach (EquipmentInfo lockedInfo in this.lock_list)
                    {
                        if ((lockedInfo != null) && lockedInfo.itemName.Equals(equip_list[i].itemName))
                        {
                            item = lockedInfo;
                            break;
                        }
                    }
                    if (!this.unLock_list.Contains(item))
                    {
                        this.unLock_list.Add(item);
                    }
                }
            }
            this.ddSystem.gameDataMgr.UnLockEquip(equip_list);
        }

        /// <summary>
        /// Applies three gates in order. An entry that is locked and not unlocked fails. An entry
        /// whose stage type ContentUnlockCtrl reports as not unlocked fails. An entry sharing a
        /// name with any cthulhu_weapons entry fails. Everything else passes.
        /// </summary>
        private bool IsCanDrop(EquipmentInfo equip)
        {
            // Only entries in lock_list are gated here. A weapon with isCanDrop true is never in
            // lock_list, so it passes this test without any unlock.
            if (this.lock_list.Contains(equip) && !this.unLock_list.Contains(equip))
            {
                return false;
            }
            if (!IsCanDrop_DLCContent(equip))
            {
                return false;
            }
            // Compared by name, not by reference, so a drop-list entry that shares a name with a
            // cthulhu weapon is rejected too.
            for (int i = 0; i < this.cthulhu_weapons.Count; i++)
            {
                if (this.cthulhu_weapons[i].itemName.Equals(equip.itemName))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The result follows IsUnlockStageLevel_InNet for the entry's drop stage type. Each call
        /// also writes a debug line, so the filter methods log once for every candidate they test.
        /// </summary>
        private bool IsCanDrop_DLCContent(EquipmentInfo equip)
        {
            bool canDrop = true;
            if (ContentUnlockCtrl.Instance.IsUnlockStageLevel_InNet(equip.dropConditions.stageType))
            {
                canDrop = true;
            }
            else
            {
                canDrop = false;
            }
            Debug.Log("CanDrop: itemName: " + equip.itemName + ", dropLevel: " + equip.dropConditions.stageLevel.ToString() + ", dropType: " + equip.dropConditions.stageType.ToString() + ", result: " + canDrop.ToString());
            return canDrop;
        }

        /// <summary>
        /// True only for names in unLock_list. An entry that was never locked (isCanDrop true)
        /// returns false, so this tests "was unlocked", not "can appear". Null or empty names, and
        /// null list entries, give false.
        /// </summary>
        public bool IsUnLock(string equip_name)
        {
            if (this.unLock_list == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(equip_name))
            {
                return false;
            }
            foreach (EquipmentInfo info in this.unLock_list)
            {
                if ((info != null) && info.itemName.Equals(equip_name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True means a weapon and false means armor. Daily tasks decide first: WeaponMaster or
        /// SuperBomber return false, and FamilyEquipment returns false when the task's equip_type
        /// is WEAPON and true otherwise. Only when none of these tasks is active does the
        /// weapon_percent roll apply.
        /// </summary>
        public bool IsDropWeapon()
        {
            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.WeaponMaster) || (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.SuperBomber)))
            {
                Debug.LogWarning("DailyTaskType.WeaponMaster don't drop weapon");
                return false;
            }
            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.FamilyEquipment))
            {
                if (DailyTaskMgr.Instance.equip_type == Equipment.EquipType.WEAPON)
                {
                    Debug.LogWarning("DailyTaskType.FamilyEquipment don't drop weapon");
                    return false;
                }
                Debug.LogWarning("DailyTaskType.FamilyEquipment don't drop armor");
                return true;
            }
            // Range(0, 100) on ints excludes the upper bound, giving 0 to 99. With weapon_percent
            // at 33, a roll of 32 gives a weapon and a roll of 33 gives armor.
            if (UnityEngine.Random.Range(0, 100) < this.weapon_percent)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Spawns by name only if weapons or armors contains that name, searching weapons first,
        /// and returns null when neither does. No lock, drop or stage check applies.
        /// </summary>
        public Equipment getEquipmentCloneAndInit(string equip_name)
        {
            foreach (EquipmentInfo info in this.weapons)
            {
                if (info.itemName.Equals(equip_name))
                {
                    EntityToken token = new EntityToken();
                    // A fresh seed is drawn for each spawn and travels in the token's data to
                    // InstantiateMasterObject.
                    token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
                    Equipment weapon = PunGameLobbyCtrl.InstantiateMasterObject(equip_name, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
                    weapon.gameObject.SetActive(true);
                    // Unity appends "(Clone)" to instantiated object names. Removing it keeps the
                    // object name equal to the item name, which the Equipment overload below uses
                    // as the prefab name.
                    weapon.transform.name = weapon.transform.name.Replace("(Clone)", "");
                    return weapon;
                }
            }
            foreach (EquipmentInfo armorInfo in this.armors)
            {
                if (armorInfo.itemName.Equals(equip_name))
                {
                    EntityToken armorToken = new EntityToken();
                    armorToken.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
                    Equipment armor = PunGameLobbyCtrl.InstantiateMasterObject(equip_name, this.born_pos, Quaternion.identity, 0, armorToken.data).GetComponent<Equipment>();
                    armor.gameObject.SetActive(true);
                    armor.transform.name = armor.transform.name.Replace("(Clone)", "");
                    return armor;
                }
            }
            return null;
        }

        /// <summary>
        /// Spawns another object named after e's game object, so e needs the bare prefab name, as
        /// the objects renamed by this class have.
        /// </summary>
        public Equipment getEquipmentCloneAndInit(Equipment e)
        {
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            Equipment equipment = PunGameLobbyCtrl.InstantiateMasterObject(e.gameObject.name, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// Returns the live drop list for the type, so callers see PVP replacements. Any type other
        /// than WEAPON or ARMOR logs an error and returns null.
        /// </summary>
        public List<EquipmentInfo> GetDropEquipmentList(Equipment.EquipType type)
        {
            if (type == Equipment.EquipType.WEAPON)//WEAPON
            {
                return this.weapons_drop_list;
            }
            if (Equipment.EquipType.ARMOR == type)//ARMOR
            {
                return this.armors_drop_list;
            }
            Debug.LogError("EquipmentMgr: can find equip list!");
            return null;
        }

        /// <summary>
        /// The same dispatch over the live master lists, which ignore locks and PVP drop changes.
        /// </summary>
        public List<EquipmentInfo> GetAllEquipmentList(Equipment.EquipType type)
        {
            if (type == Equipment.EquipType.WEAPON)//WEAPON
            {
                return this.weapons;
            }
            if (Equipment.EquipType.ARMOR == type)//ARMOR
            {
                return this.armors;
            }
            Debug.LogError("EquipmentMgr: can find equip list!");
            return null;
        }

        /// <summary>
        /// Chooses weapon or armor through IsDropWeapon, then any entry of the full master list
        /// with equal chance, with no lock, drop, round or stage checks.
        /// </summary>
        public Equipment getAllEquipmentCloneByRandom()
        {
            Equipment equipment = null;
            if (this.IsDropWeapon())
            {
                int index = UnityEngine.Random.Range(0, this.weapons.Count);
                EntityToken token = new EntityToken();
                token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
                equipment = PunGameLobbyCtrl.InstantiateMasterObject(this.weapons[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            }
            else
            {
                int armorIndex = UnityEngine.Random.Range(0, this.armors.Count);
                EntityToken armorToken = new EntityToken();
                armorToken.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
                equipment = PunGameLobbyCtrl.InstantiateMasterObject(this.armors[armorIndex].itemName, this.born_pos, Quaternion.identity, 0, armorToken.data).GetComponent<Equipment>();
            }
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        public Equipment GetAllWeaponCloneByRandom()
        {
            int index = UnityEngine.Random.Range(0, this.weapons.Count);
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            Equipment equipment = PunGameLobbyCtrl.InstantiateMasterObject(this.weapons[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        public Equipment GetAllArmorCloneByRandom()
        {
            int index = UnityEngine.Random.Range(0, this.armors.Count);
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            Equipment equipment = PunGameLobbyCtrl.InstantiateMasterObject(this.armors[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// The strictest pool. An entry must pass IsCanDrop, and the game round, stage level and
        /// stage index must each be at least the entry's minimum, with the stage type matching
        /// exactly. A new list is returned, and an empty list means nothing qualifies.
        /// </summary>
        public List<EquipmentInfo> GetEquipmentListByCondition(Equipment.EquipType type)
        {
            List<EquipmentInfo> list = new List<EquipmentInfo>();
            List<EquipmentInfo> dropEquipmentList = this.GetDropEquipmentList(type);
            for (int i = 0; i < dropEquipmentList.Count; i++)
            {
                EquipmentInfo equip = dropEquipmentList[i];
                // All conditions must hold. With game round 2, an entry that needs round 3 is left
                // out even if every stage test passes.
                if (this.IsCanDrop(equip) && (this.ddSystem.gameDataMgr.GetGameRound() >= equip.dropConditions.gameRound) && (this.ddSystem.stageCtrl.level >= equip.dropConditions.stageLevel) && (this.ddSystem.stageCtrl.type == equip.dropConditions.stageType) && (this.ddSystem.stageCtrl.stageIndex >= equip.dropConditions.stageIndex))
                {
                    list.Add(equip);
                }
            }
            return list;
        }

        /// <summary>
        /// Only IsCanDrop and the game-round minimum apply; the stage is ignored.
        /// </summary>
        public List<EquipmentInfo> GetEquipmentListByGameRound(Equipment.EquipType type)
        {
            List<EquipmentInfo> list = new List<EquipmentInfo>();
            List<EquipmentInfo> dropEquipmentList = this.GetDropEquipmentList(type);
            for (int i = 0; i < dropEquipmentList.Count; i++)
            {
                EquipmentInfo equip = dropEquipmentList[i];
                if (this.IsCanDrop(equip) && (this.ddSystem.gameDataMgr.GetGameRound() >= equip.dropConditions.gameRound))
                {
                    list.Add(equip);
                }
            }
            return list;
        }

        /// <summary>
        /// Like GetEquipmentListByCondition without the stage-index test. Stage type is compared
        /// with &gt;= rather than ==, so entries whose stage type has a lower underlying value than
        /// the current one also pass.
        /// </summary>
        public List<EquipmentInfo> GetEquipmentListByStageLevel(Equipment.EquipType type)
        {
            List<EquipmentInfo> list = new List<EquipmentInfo>();
            List<EquipmentInfo> dropEquipmentList = this.GetDropEquipmentList(type);
            for (int i = 0; i < dropEquipmentList.Count; i++)
            {
                EquipmentInfo equip = dropEquipmentList[i];
                if (this.IsCanDrop(equip) && (this.ddSystem.gameDataMgr.GetGameRound() >= equip.dropConditions.gameRound) && (this.ddSystem.stageCtrl.level >= equip.dropConditions.stageLevel) && (this.ddSystem.stageCtrl.type >= equip.dropConditions.stageType))
                {
                    list.Add(equip);
                }
            }
            return list;
        }

        /// <summary>
        /// Rolls 0 to 99 once and returns an exact-level pool for either the current level or a
        /// neighbouring one. At level_1 to level_3, rolls 0 to 49 use the current level and 50 to
        /// 99 use the next one. At level_4, 60 of 100 rolls stay at level_4 and the rest use
        /// level_5. At level_5 and level_hidden, 40 use level_4 and 60 use level_5. Any other level
        /// returns the empty list.
        /// </summary>
        public List<EquipmentInfo> GetWeaponListByStageLevel()
        {
            int roll = UnityEngine.Random.Range(0, 100);
            List<EquipmentInfo> list = new List<EquipmentInfo>();
            switch (this.ddSystem.stageCtrl.level)
            {
                case StageLevel.level_1:
                    if (roll < 50)
                    {
                        return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.WEAPON, StageLevel.level_1, StageType.Normal);
                    }
                    return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.WEAPON, StageLevel.level_2, StageType.Normal);

                case StageLevel.level_2:
                    if (roll < 50)
                    {
                        return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.WEAPON, StageLevel.level_2, StageType.Normal);
                    }
                    return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.WEAPON, StageLevel.level_3, StageType.Normal);

                case StageLevel.level_3:
                    if (roll < 50)
                    {
                        return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.WEAPON, StageLevel.level_3, StageType.Normal);
                    }
                    return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.WEAPON, StageLevel.level_4, StageType.Normal);

                case StageLevel.level_4:
                    if (roll < 60)
                    {
                        return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.WEAPON, StageLevel.level_4, StageType.Normal);
                    }
                    return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.WEAPON, StageLevel.level_5, StageType.Normal);

                case StageLevel.level_5:
                case StageLevel.level_hidden:
                    if (roll < 40)
                    {
                        return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.WEAPON, StageLevel.level_4, StageType.Normal);
                    }
                    return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.WEAPON, StageLevel.level_5, StageType.Normal);
            }
            return list;
        }

        /// <summary>
        /// The same roll table as GetWeaponListByStageLevel, applied to the armor pool.
        /// </summary>
        public List<EquipmentInfo> GetArmorListByStageLevel()
        {
            int roll = UnityEngine.Random.Range(0, 100);
            List<EquipmentInfo> list = new List<EquipmentInfo>();
            switch (this.ddSystem.stageCtrl.level)
            {
                case StageLevel.level_1:
                    if (roll < 50)
                    {
                        return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.ARMOR, StageLevel.level_1, StageType.Normal);
                    }
                    return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.ARMOR, StageLevel.level_2, StageType.Normal);

                case StageLevel.level_2:
                    if (roll < 50)
                    {
                        return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.ARMOR, StageLevel.level_2, StageType.Normal);
                    }
                    return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.ARMOR, StageLevel.level_3, StageType.Normal);

                case StageLevel.level_3:
                    if (roll < 50)
                    {
                        return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.ARMOR, StageLevel.level_3, StageType.Normal);
                    }
                    return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.ARMOR, StageLevel.level_4, StageType.Normal);

                case StageLevel.level_4:
                    if (roll < 60)
                    {
                        return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.ARMOR, StageLevel.level_4, StageType.Normal);
                    }
                    return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.ARMOR, StageLevel.level_5, StageType.Normal);

                case StageLevel.level_5:
                case StageLevel.level_hidden:
                    if (roll < 40)
                    {
                        return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.ARMOR, StageLevel.level_4, StageType.Normal);
                    }
                    return this.GetEquipmentListEqualStageLevel(Equipment.EquipType.ARMOR, StageLevel.level_5, StageType.Normal);
            }
            return list;
        }

        /// <summary>
        /// Admits entries up to one level above the current one. The enum is cast to int so that
        /// one can be added: with the current level's underlying value at 2, entries needing 3 or
        /// less pass. Stage type is ignored.
        /// </summary>
        public List<EquipmentInfo> GetEquipmentListByNextStageLevel(Equipment.EquipType type)
        {
            List<EquipmentInfo> list = new List<EquipmentInfo>();
            List<EquipmentInfo> dropEquipmentList = this.GetDropEquipmentList(type);
            for (int i = 0; i < dropEquipmentList.Count; i++)
            {
                EquipmentInfo equip = dropEquipmentList[i];
                if ((this.IsCanDrop(equip) && (this.ddSystem.gameDataMgr.GetGameRound() >= equip.dropConditions.gameRound)) && (((int) this.ddSystem.stageCtrl.level + 1) >= (int) equip.dropConditions.stageLevel))
                {
                    list.Add(equip);
                }
            }
            return list;
        }

        /// <summary>
        /// Uses the previous level as the ceiling. A current level with underlying value 0 or below
        /// uses level_1 instead of subtracting, and a value of 3 gives a ceiling of 2.
        /// </summary>
        public List<EquipmentInfo> GetEquipmentListByLastStageLevel(Equipment.EquipType type)
        {
            List<EquipmentInfo> list = new List<EquipmentInfo>();
            List<EquipmentInfo> dropEquipmentList = this.GetDropEquipmentList(type);
            StageLevel level = (this.ddSystem.stageCtrl.level <= 0) ? StageLevel.level_1 : (this.ddSystem.stageCtrl.level - 1);
            for (int i = 0; i < dropEquipmentList.Count; i++)
            {
                EquipmentInfo equip = dropEquipmentList[i];
                if ((this.IsCanDrop(equip) && (this.ddSystem.gameDataMgr.GetGameRound() >= equip.dropConditions.gameRound)) && (level >= equip.dropConditions.stageLevel))
                {
                    list.Add(equip);
                }
            }
            return list;
        }

        /// <summary>
        /// A ceiling filter with an explicit level. The second branch only matters when the first
        /// failed on the round test, since its other tests repeat, so in PVP mode the game-round
        /// minimum is ignored.
        /// </summary>
        public List<EquipmentInfo> GetEquipmentListByStageLevel(Equipment.EquipType type, StageLevel stage_level)
        {
            List<EquipmentInfo> list = new List<EquipmentInfo>();
            List<EquipmentInfo> dropEquipmentList = this.GetDropEquipmentList(type);
            for (int i = 0; i < dropEquipmentList.Count; i++)
            {
                EquipmentInfo equip = dropEquipmentList[i];
                if (this.IsCanDrop(equip) && (this.ddSystem.gameDataMgr.GetGameRound() >= equip.dropConditions.gameRound) && (stage_level >= equip.dropConditions.stageLevel))
                {
                    list.Add(equip);
                }
                else if (this.IsCanDrop(equip) && this.ddSystem.pvpMgr.getIsPVPMode && (stage_level >= equip.dropConditions.stageLevel))
                {
                    list.Add(equip);
                }
            }
            return list;
        }

        /// <summary>
        /// Keeps only entries at exactly the requested level after clamping. As in the ceiling
        /// version, the PVP branch drops the game-round requirement.
        /// </summary>
        public List<EquipmentInfo> GetEquipmentListEqualStageLevel(Equipment.EquipType type, StageLevel stage_level, StageType stage_type = StageType.Normal)
        {
            List<EquipmentInfo> list = new List<EquipmentInfo>();
            List<EquipmentInfo> dropEquipmentList = this.GetDropEquipmentList(type);
            StageLevel level = stage_level;
            // Clamping turns level_5 + 1 (from NextStageLevel) into level_5, and a value below
            // level_1 (from LastStageLevel at the first level) into level_1.
            level = (level > StageLevel.level_5) ? StageLevel.level_5 : level;
            level = (level < StageLevel.level_1) ? StageLevel.level_1 : level;
            for (int i = 0; i < dropEquipmentList.Count; i++)
            {
                EquipmentInfo equip = dropEquipmentList[i];
                if (this.IsCanDrop(equip) && (this.ddSystem.gameDataMgr.GetGameRound() >= equip.dropConditions.gameRound) && (level == equip.dropConditions.stageLevel))
                {
                    list.Add(equip);
                }
                else if (this.IsCanDrop(equip) && this.ddSystem.pvpMgr.getIsPVPMode && (level == equip.dropConditions.stageLevel))
                {
                    list.Add(equip);
                }
            }
            return list;
        }

        /// <summary>
        /// Builds a candidate pool according to the level mode, draws one entry uniformly and
        /// spawns it. StageLevel mode uses the roll tables; Next, Last and CurStageLevel use
        /// clamped exact-level pools; PVPLevel takes the drop list as it stands with no IsCanDrop,
        /// round or stage checks; StageIndex and any other value use GetEquipmentListByCondition.
        /// </summary>
        public Equipment GetEquipmentByConditionRandom(Equipment.EquipType type, ConditionLevel level = ConditionLevel.StageLevel)
        {
            List<EquipmentInfo> source;
            switch (level)
            {
                case ConditionLevel.GameRound:
                    source = this.GetEquipmentListByGameRound(type);
                    break;

                case ConditionLevel.StageLevel:
                    if (type == Equipment.EquipType.ARMOR)
                    {
                        source = this.GetArmorListByStageLevel();
                    }
                    else
                    {
                        source = this.GetWeaponListByStageLevel();
                    }
                    break;

                case ConditionLevel.StageIndex:
                    source = this.GetEquipmentListByCondition(type);
                    break;

                case ConditionLevel.NextStageLevel:
                    // level + 1 can pass level_5 and level - 1 can fall below level_1; the clamp
                    // in GetEquipmentListEqualStageLevel brings both back into range.
                    source = this.GetEquipmentListEqualStageLevel(type, this.ddSystem.stageCtrl.level + 1, StageType.Normal);
                    break;

                case ConditionLevel.LastStageLevel:
                    source = this.GetEquipmentListEqualStageLevel(type, this.ddSystem.stageCtrl.level - 1, StageType.Normal);
                    break;

                case ConditionLevel.CurStageLevel:
                    source = this.GetEquipmentListEqualStageLevel(type, this.ddSystem.stageCtrl.level, StageType.Normal);
                    break;

                case ConditionLevel.PVPLevel:
                    if (type == Equipment.EquipType.ARMOR)
                    {
                        // Hands over the live drop list itself, which PVPChangeDropEquipmentList
                        // may have replaced.
                        source = this.armors_drop_list;
                    }
                    else
                    {
                        source = this.weapons_drop_list;
                    }
                    break;

                default:
                    source = this.GetEquipmentListByCondition(type);
                    break;
            }
            Equipment equipment = null;
            // There is nothing to draw from, so an error is logged and null is returned.
            if (source.Count == 0)
            {
                Debug.LogError("Error born equip  " + level.ToString());
                return equipment;
            }
            // Each index is equally likely: with 4 candidates, each of 0 to 3 has a chance of 1 in
            // 4.
            int index = UnityEngine.Random.Range(0, source.Count);
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            equipment = PunGameLobbyCtrl.InstantiateMasterObject(source[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// Same as the overload without an exclusion list, but names in except_list are redrawn
        /// while the pool still has a name not in it. This overload has no PVPLevel case; PVPLevel falls
        /// through to default. An empty pool returns null without logging.
        /// </summary>
        public Equipment GetEquipmentByConditionRandom(Equipment.EquipType type, List<string> except_list, ConditionLevel level = ConditionLevel.StageLevel)
        {
            List<EquipmentInfo> source;
            switch (level)
            {
                case ConditionLevel.GameRound:
                    source = this.GetEquipmentListByGameRound(type);
                    break;

                case ConditionLevel.StageLevel:
                    if (type == Equipment.EquipType.ARMOR)
                    {
                        source = this.GetArmorListByStageLevel();
                    }
                    else
                    {
                        source = this.GetWeaponListByStageLevel();
                    }
                    break;

                case ConditionLevel.StageIndex:
                    source = this.GetEquipmentListByCondition(type);
                    break;

                case ConditionLevel.NextStageLevel:
                    source = this.GetEquipmentListEqualStageLevel(type, this.ddSystem.stageCtrl.level + 1, StageType.Normal);
                    break;

                case ConditionLevel.LastStageLevel:
                    source = this.GetEquipmentListEqualStageLevel(type, this.ddSystem.stageCtrl.level - 1, StageType.Normal);
                    break;

                case ConditionLevel.CurStageLevel:
                    source = this.GetEquipmentListEqualStageLevel(type, this.ddSystem.stageCtrl.level, StageType.Normal);
                    break;

                default:
                    source = this.GetEquipmentListByCondition(type);
                    break;
            }
            Equipment equipment = null;
            if (source.Count == 0)
            {
                return equipment;
            }
            // With pool A, B, C and B excluded, draws of B repeat until A or C comes up. With all
            // three excluded, whatever was drawn first is spawned.
            int index = UnityEngine.Random.Range(0, source.Count);
            // The redraw continues as long as the drawn name is excluded and the pool still has a
            // name that is not in except_list; when every name is excluded the first draw stands.
            while (except_list.Contains(source[index].itemName) && source.Exists(e => !except_list.Contains(e.itemName)))
            {
                index = UnityEngine.Random.Range(0, source.Count);
            }
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            equipment = PunGameLobbyCtrl.InstantiateMasterObject(source[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// Builds the same pools as GetEquipmentByConditionRandom, but starts at the given position
        /// instead of a random one and steps forward past excluded names. In StageLevel mode the
        /// pool itself still depends on a roll. An empty pool returns null without logging.
        /// </summary>
        public Equipment GetEquipmentByConditionAndIndex(Equipment.EquipType type, List<string> except_list, int index, ConditionLevel level = ConditionLevel.StageLevel)
        {
            List<EquipmentInfo> source;
            switch (level)
            {
                case ConditionLevel.GameRound:
                    source = this.GetEquipmentListByGameRound(type);
                    break;

                case ConditionLevel.StageLevel:
                    if (type == Equipment.EquipType.ARMOR)
                    {
                        source = this.GetArmorListByStageLevel();
                    }
                    else
                    {
                        source = this.GetWeaponListByStageLevel();
                    }
                    break;

                case ConditionLevel.StageIndex:
                    source = this.GetEquipmentListByCondition(type);
                    break;

                case ConditionLevel.NextStageLevel:
                    source = this.GetEquipmentListEqualStageLevel(type, this.ddSystem.stageCtrl.level + 1, StageType.Normal);
                    break;

                case ConditionLevel.LastStageLevel:
                    source = this.GetEquipmentListEqualStageLevel(type, this.ddSystem.stageCtrl.level - 1, StageType.Normal);
                    break;

                case ConditionLevel.CurStageLevel:
                    source = this.GetEquipmentListEqualStageLevel(type, this.ddSystem.stageCtrl.level, StageType.Normal);
                    break;

                default:
                    source = this.GetEquipmentListByCondition(type);
                    break;
            }
            if (source.Count == 0)
            {
                return null;
            }
            // The scan moves forward only and does not wrap: with pool A, B, C, index 0 and A
            // excluded, B is spawned. Callers need an index inside the pool with an allowed name
            // at or after it.
            while (except_list.Contains(source[index].itemName))
            {
                index++;
            }
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            Equipment equipment = PunGameLobbyCtrl.InstantiateMasterObject(source[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// IsDropWeapon chooses the type, so the daily-task rules and weapon_percent apply before
        /// the typed overload builds the pool.
        /// </summary>
        public Equipment GetEquipmentByConditionRandom(ConditionLevel level = ConditionLevel.StageLevel)
        {
            Equipment equipment = null;
            if (this.IsDropWeapon())
            {
                equipment = this.GetEquipmentByConditionRandom(Equipment.EquipType.WEAPON, level);
                return equipment;
            }
            equipment = this.GetEquipmentByConditionRandom(Equipment.EquipType.ARMOR, level);
            return equipment;
        }

        /// <summary>
        /// Collects the cthulhu_weapons entries that are droppable by flag or whose name is in
        /// unLock_list, logs a warning for every other entry, and spawns one uniformly; returns
        /// null when none qualify. IsCanDrop would return false for every entry in this list, so
        /// the lock test is done here by hand.
        /// </summary>
        public Equipment GetCthulhuWeaponByRandom()
        {
            Equipment equipment = null;
            List<EquipmentInfo> list = new List<EquipmentInfo>();
            for (int i = 0; i < this.cthulhu_weapons.Count; i++)
            {
                EquipmentInfo item = this.cthulhu_weapons[i];
                // isUnlocked records whether the entry was already added, so the name search and
                // the warning run only for entries not droppable by flag.
                bool isUnlocked = false;
                if (item.isCanDrop)
                {
                    list.Add(item);
                    isUnlocked = true;
                }
                if (!isUnlocked)
                {
                    for (int j = 0; j < this.unLock_list.Count; j++)
                    {
                        if ((this.unLock_list[j] != null) && this.unLock_list[j].itemName.Equals(item.itemName))
                        {
                            list.Add(item);
                            isUnlocked = true;
                            break;
                        }
                    }
                }
                if (!isUnlocked)
                {
                    Debug.LogWarning("CthulhuWeapon " + item.itemName + " is lock!");
                }
            }
            if (list.Count == 0)
            {
                return equipment;
            }
            int index = UnityEngine.Random.Range(0, list.Count);
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            equipment = PunGameLobbyCtrl.InstantiateMasterObject(list[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// Builds a clamped exact-level pool and draws one entry uniformly. An empty pool logs an
        /// error and returns null.
        /// </summary>
        public Equipment GetEquipmentByLevel(Equipment.EquipType type, StageLevel stage_level)
        {
            List<EquipmentInfo> list = this.GetEquipmentListEqualStageLevel(type, stage_level, StageType.Normal);
            Equipment equipment = null;
            if (list.Count == 0)
            {
                Debug.LogError("Error born equip  " + stage_level.ToString());
                return equipment;
            }
            int index = UnityEngine.Random.Range(0, list.Count);
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            equipment = PunGameLobbyCtrl.InstantiateMasterObject(list[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// Returns candidates instead of spawning. An entry must need no more game rounds than have
        /// been played and must match the current stage level exactly; it is kept when droppable by
        /// flag or unlocked by name, and locked ones log a warning. IsCanDrop and the content check
        /// are not applied.
        /// </summary>
        public List<EquipmentInfo> GetWeaponByRandom_MysteriousSmithInShop()
        {
            List<EquipmentInfo> list = new List<EquipmentInfo>();
            for (int i = 0; i < this.mysteriousSmithInShop_weapons.Count; i++)
            {
                EquipmentInfo item = this.mysteriousSmithInShop_weapons[i];
                // The round and level gates come first, so entries outside the current level are
                // skipped silently, without the lock warning.
                if ((this.ddSystem.gameDataMgr.GetGameRound() >= item.dropConditions.gameRound) && (this.ddSystem.stageCtrl.level == item.dropConditions.stageLevel))
                {
                    bool isUnlocked = false;
                    if (item.isCanDrop)
                    {
                        list.Add(item);
                        isUnlocked = true;
                    }
                    if (!isUnlocked)
                    {
                        for (int j = 0; j < this.unLock_list.Count; j++)
                        {
                            if ((this.unLock_list[j] != null) && this.unLock_list[j].itemName.Equals(item.itemName))
                            {
                                list.Add(item);
                                isUnlocked = true;
                                break;
                            }
                        }
                    }
                    if (!isUnlocked)
                    {
                        Debug.LogWarning("MysteriousSmithWeapon " + item.itemName + " is lock!");
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Names of visible drop-list entries at the clamped level or its paired level, with no
        /// lock or round checks.
        /// </summary>
        public List<string> PVPGetEquipmentListByStageLevel(Equipment.EquipType type, StageLevel stage_level)
        {
            List<string> list = new List<string>();
            List<EquipmentInfo> dropEquipmentList = this.GetDropEquipmentList(type);
            StageLevel level = stage_level;
            level = (level > StageLevel.level_5) ? StageLevel.level_5 : level;
            level = (level < StageLevel.level_1) ? StageLevel.level_1 : level;
            // The paired level is one up while that stays at underlying value 4 or below, and one
            // down otherwise: a level of value 3 pairs with 4, and one of value 4 pairs with 3.
            StageLevel pairedLevel = ((((int) level) + 1) <= 4) ? (level + 1) : (level - 1);
            for (int i = 0; i < dropEquipmentList.Count; i++)
            {
                EquipmentInfo info = dropEquipmentList[i];
                if (info.visible && ((level == info.dropConditions.stageLevel) || (pairedLevel == info.dropConditions.stageLevel)))
                {
                    list.Add(info.itemName);
                }
            }
            return list;
        }

        /// <summary>
        /// Rebuilds the drop pool for the type from the full master list. It keeps visible entries
        /// at the clamped level or its paired level, minus names in except_list, then replaces the
        /// field. Every later drop-list filter sees the new pool until ResetAllData copies the
        /// master lists back.
        /// </summary>
        public void PVPChangeDropEquipmentList(Equipment.EquipType type, StageLevel stage_level, List<string> except_list = null)
        {
            List<EquipmentInfo> allEquipmentList = this.GetAllEquipmentList(type);
            List<EquipmentInfo> newDropList = new List<EquipmentInfo>();
            StageLevel level = stage_level;
            level = (level > StageLevel.level_5) ? StageLevel.level_5 : level;
            level = (level < StageLevel.level_1) ? StageLevel.level_1 : level;
            StageLevel pairedLevel = ((((int) level) + 1) <= 4) ? (level + 1) : (level - 1);
            for (int i = 0; i < allEquipmentList.Count; i++)
            {
                EquipmentInfo item = allEquipmentList[i];
                // Hidden entries are left out of the new pool and logged, whatever their level.
                if (!item.visible)
                {
                    Debug.LogWarning("Equipment : " + item.itemName + " is not visible!");
                }
                else if ((level == item.dropConditions.stageLevel) || (pairedLevel == item.dropConditions.stageLevel))
                {
                    // A null except_list excludes nothing.
                    if ((except_list == null) || !except_list.Contains(item.itemName))
                    {
                        newDropList.Add(item);
                    }
                }
            }
            // WEAPON writes the weapon pool; every other type, not only ARMOR, writes the armor
            // pool.
            if (type == Equipment.EquipType.WEAPON)
            {
                this.weapons_drop_list = newDropList;
            }
            else
            {
                this.armors_drop_list = newDropList;
            }
        }

        /// <summary>
        /// Draws uniformly among visible drop-list entries at exactly stage_level, with no clamping
        /// and no lock or round checks. At least one visible entry must have this exact level,
        /// since candidates[index] is read unconditionally.
        /// </summary>
        public Equipment PVPGetDropEquipmentByRandom(Equipment.EquipType equip_type, StageLevel stage_level)
        {
            List<EquipmentInfo> dropEquipmentList = this.GetDropEquipmentList(equip_type);
            List<EquipmentInfo> candidates = new List<EquipmentInfo>();
            foreach (EquipmentInfo info in dropEquipmentList)
            {
                if (info.visible && (info.dropConditions.stageLevel == stage_level))
                {
                    candidates.Add(info);
                }
            }
            int index = UnityEngine.Random.Range(0, candidates.Count);
            Equipment equipment = null;
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            equipment = PunGameLobbyCtrl.InstantiateMasterObject(candidates[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// Spawns a weapon from the full list whose level equals the PVP mode's current level and
        /// whose name is in the given list. Inside the lambda, weapons is the parameter, which
        /// hides the field of the same name. A null result queues nothing.
        /// </summary>
        public Equipment GetRandomPVPUnlockWeapon(List<string> weapons)
        {
            Equipment equip = this.GetEquipmentByFilter(Equipment.EquipType.WEAPON, e => (e.dropConditions.stageLevel == this.ddSystem.pvpMgr.pvpMode.curStageLevel) && weapons.Contains(e.itemName));

            if (equip != null)
            {
                // The spawned weapon's name is queued through AddDelayUnlockWeapon only after a
                // spawn succeeds.
                PVPMode pvpMode = this.ddSystem.pvpMgr.pvpMode;
                string itemName = equip.itemName;
                pvpMode.AddDelayUnlockWeapon(itemName);
            }
            return equip;
        }

        /// <summary>
        /// Filters the full master list, not the drop list, so locks and PVP drop changes do not
        /// apply. A null filter or no match returns null.
        /// </summary>
        public Equipment GetEquipmentByFilter(Equipment.EquipType equip_type, Func<EquipmentInfo, bool> filter)
        {
            if (filter == null)
            {
                return null;
            }
            List<EquipmentInfo> allEquipmentList = this.GetAllEquipmentList(equip_type);
            List<EquipmentInfo> candidates = new List<EquipmentInfo>();
            foreach (EquipmentInfo info in allEquipmentList)
            {
                if (filter(info))
                {
                    candidates.Add(info);
                }
            }
            if (candidates.Count == 0)
            {
                return null;
            }
            int index = UnityEngine.Random.Range(0, candidates.Count);
            Equipment equipment = null;
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            equipment = PunGameLobbyCtrl.InstantiateMasterObject(candidates[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// Draws uniformly from outcrop_armors with no checks, so the list needs at least one
        /// entry.
        /// </summary>
        public Equipment GetOutCropArmorByRandom()
        {
            int index = UnityEngine.Random.Range(0, this.outcrop_armors.Count);
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            Equipment equipment = PunGameLobbyCtrl.InstantiateMasterObject(this.outcrop_armors[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// Maps the rule to the LIGHT, NORMAL or HEAVY category, then draws uniformly among visible
        /// armor drop entries of that category at exactly stage_level. At least one such entry must
        /// exist, as in PVPGetDropEquipmentByRandom.
        /// </summary>
        public Equipment PVPGetRuleArmorByRandom(PVPMode.EquipmentRulePVP rule, StageLevel stage_level)
        {
            List<EquipmentInfo> dropEquipmentList = this.GetDropEquipmentList(Equipment.EquipType.ARMOR);
            List<EquipmentInfo> candidates = new List<EquipmentInfo>();
            // LIGHT is the starting value, so a rule other than Light, Normal or Heavy filters for
            // light armor.
            Equipment.EquipCategory category = Equipment.EquipCategory.LIGHT;
            if (rule == PVPMode.EquipmentRulePVP.Light)
            {
                category = Equipment.EquipCategory.LIGHT;
            }
            else if (rule == PVPMode.EquipmentRulePVP.Normal)
            {
                category = Equipment.EquipCategory.NORMAL;
            }
            else if (rule == PVPMode.EquipmentRulePVP.Heavy)
            {
                category = Equipment.EquipCategory.HEAVY;
            }
            foreach (EquipmentInfo info in dropEquipmentList)
            {
                if ((info.visible && info.category.Equals(category)) && (info.dropConditions.stageLevel == stage_level))
                {
                    candidates.Add(info);
                }
            }
            int index = UnityEngine.Random.Range(0, candidates.Count);
            Equipment equipment = null;
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            equipment = PunGameLobbyCtrl.InstantiateMasterObject(candidates[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// Adds every visible locked entry to unLock_list, in memory only. With no Contains check,
        /// entries already unlocked are added again; hidden ones only log a warning.
        /// </summary>
        public void UnLockALLEquip()
        {
            foreach (EquipmentInfo info in this.lock_list)
            {
                if (info.visible)
                {
                    this.unLock_list.Add(info);
                }
                else
                {
                    Debug.LogWarning("Equipment : " + info.itemName + " is not visible!");
                }
            }
        }

        /// <summary>
        /// Adds each reward entry with this name to weapons, not to the drop list, so it reaches
        /// drop filters only after ResetAllData copies again. A repeated call adds the entry again.
        /// </summary>
        public void UnlockDailyTaskRewardWeapon(string weapon_name)
        {
            foreach (EquipmentInfo info in this.dailyTaskRewardWeaponList)
            {
                if (info.itemName.Equals(weapon_name))
                {
                    this.weapons.Add(info);
                }
            }
        }

        /// <summary>
        /// Same as the weapon version, appending matching reward armors to armors.
        /// </summary>
        public void UnlockDailyTaskRewardArmor(string armor_name)
        {
            foreach (EquipmentInfo info in this.dailyTaskRewardArmorList)
            {
                if (info.itemName.Equals(armor_name))
                {
                    this.armors.Add(info);
                }
            }
        }

        /// <summary>
        /// Draws any reward weapon uniformly, whether or not it has been unlocked, so the list
        /// needs at least one entry.
        /// </summary>
        public Equipment GetDailyRewardWeaponByRandom()
        {
            int index = UnityEngine.Random.Range(0, this.dailyTaskRewardWeaponList.Count);
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            Equipment equipment = PunGameLobbyCtrl.InstantiateMasterObject(this.dailyTaskRewardWeaponList[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// Draws any reward armor uniformly, regardless of unlock state; the list needs at least
        /// one entry.
        /// </summary>
        public Equipment GetDailyRewardArmorByRandom()
        {
            int index = UnityEngine.Random.Range(0, this.dailyTaskRewardArmorList.Count);
            EntityToken token = new EntityToken();
            token.sync_seed = UnityEngine.Random.Range(-2147483647, 0x7ffffffe);
            Equipment equipment = PunGameLobbyCtrl.InstantiateMasterObject(this.dailyTaskRewardArmorList[index].itemName, this.born_pos, Quaternion.identity, 0, token.data).GetComponent<Equipment>();
            equipment.gameObject.SetActive(true);
            equipment.transform.name = equipment.transform.name.Replace("(Clone)", "");
            return equipment;
        }

        /// <summary>
        /// Per-name counts kept by AddSpwanEquip. It is created in the constructor, cleared by
        /// ResetAllData, and can be set only by this class and its subclasses.
        /// </summary>
        public Dictionary<string, int> SpawnEquipDict { get; protected set; }
    }
}

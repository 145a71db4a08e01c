/*
 * Keeps one hero's inventory in sync over Photon PUN: money and soul counters, a carousel of
 * usable items with per-name stack counts, passive props with per-category stacks, and weapon and
 * armor swaps. Start resolves the owning Hero from the PhotonView id in the instantiation data,
 * registers the bag with ddSystem.bagMgr, and then seeds the soul count from the record manager.
 * PickupItem sends each item by type into item_list and item_stack, common_stack or passive_props,
 * or hands it back to the stage item layer through DropItem. Items kept in the bag are parented to
 * this transform, and several lookups scan those children instead of the lists. Money and soul
 * change only on the view's owning client, which sends the clamped value to all clients by RPC,
 * and every UI refresh goes through the character status panel found by owner.name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using OPS.Obfuscator.Attribute;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Solvenex
{
    /// <summary>
    /// Awake expects a GameObject named "system" that carries a DDSystem. Start expects the
    /// PhotonView's instantiation data to be an object array that EntityToken can read.
    /// </summary>
    public class BagSystem : MonoBehaviourPun
    {
        /// <summary>
        /// Raw selection index into item_list. Read it through CurIndex, which brings it back into
        /// range.
        /// </summary>
        int current_index = 0;
        [HideInInspector]
        public List<Props> passive_props;
        [HideInInspector]
        public Dictionary<Props.CommonCategory, ObscuredInt> common_stack;
        [HideInInspector]
        public List<Item> item_list;
        [HideInInspector]
        public Dictionary<string, ObscuredInt> item_stack;
        const int item_stack_max_num = 9;
        /// <summary>
        /// Also passed as the second argument to BreakableEntity.Break in DestoyBreakableEntityPVP.
        /// </summary>
        const int common_prop_max_num = 10;
        /// <summary>
        /// Number of item_list slots before AddItem refuses a new entry.
        /// </summary>
        [NonSerialized] public int bag_size = 6;
        DDSystem ddSystem;
        [NonSerialized] public Hero owner;
        /// <summary>
        /// Set once the bag has been reparented under bagMgr, so Update reparents it only once.
        /// </summary>
        private bool isSetupParent = false;
        /// <summary>
        /// Makes InitSoul run at most once, even though both Start and WaitOwnerInit call it.
        /// </summary>
        private bool isHadInitSoul = false;
        /// <summary>
        /// Money and soul are stored in ObscuredInt fields and read or written as plain ints
        /// through m_money and m_soul.
        /// </summary>
        private ObscuredInt m_money_secret;
        private ObscuredInt m_soul_secret;

        /// <summary>
        /// Read-side normalisation. A negative index becomes 0, and a non-empty list wraps the
        /// index by Count, so with 3 items a stored 7 reads as 1. An empty list reads as 0. Any
        /// value this getter returns is therefore below Count, except 0 on an empty list.
        /// </summary>
        private int CurIndex
        {
            get
            {
                if (current_index < 0) current_index = 0;
                if (item_list.Count > 0)
                {
                    current_index = current_index % item_list.Count;
                }
                if (current_index < 0 || current_index >= item_list.Count)
                {
                    current_index = 0;
                }
                return current_index;
            }
            // The setter always accepts 0. It accepts any other value only when it lies in [0,
            // Count), and it silently ignores out-of-range values such as 3 with 3 items, leaving
            // the old index in place.
            set
            {
                if (value == 0)
                {
                    current_index = 0;
                    return;
                }

                if (value >= 0 && value < item_list.Count)
                {
                    current_index = value;
                }
            }
        }

        /// <summary>
        /// Public selection setter that also redraws the owner's bag. An out-of-range value changes
        /// nothing and triggers no redraw. It requires owner to be set.
        /// </summary>
        public int CurrentIndexAndShowUI
        {
            get { return CurIndex; }
            set
            {
                if (value >= 0 && value < item_list.Count)
                {
                    CurIndex = value;
                    UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem(GetShowItemList(), item_stack);
                }
            }
        }

        void Awake()
        {
            // Collections are created here so that they exist before Start and before any RPC or
            // pickup reaches this bag.
            passive_props = new List<Props>();
            common_stack = new Dictionary<Props.CommonCategory, ObscuredInt>();
            item_list = new List<Item>();
            item_stack = new Dictionary<string, ObscuredInt>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // Strips the "(Clone)" suffix from the instantiated object's name.
            transform.name = transform.name.Replace("(Clone)", "");
        }

        // Use this for initialization
        void Start()
        {
            // The token's sync_view_id names the owner's PhotonView. If that view is not found
            // yet, WaitOwnerInit keeps retrying every frame.
            EntityToken token = new EntityToken((object[])photonView.InstantiationData);
            PhotonView owner_view = PhotonView.Find(token.sync_view_id);
            if (owner_view != null)
            {
                owner = owner_view.GetComponent<Hero>();
                // In single player, the manager's bag list is cleared before registering, so this
                // bag is the only one registered.
                if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
                {
                    ddSystem.bagMgr.ClearBagList();
                }
                ddSystem.bagMgr.AddPlayer(owner.NetId, this);
                InitSoul();
            }
            else
            {
                StartCoroutine(WaitOwnerInit());
            }
        }

        void Update()
        {
            // Runs once the PhotonView is active. The flag is set before reparenting, so it is
            // tried only one time.
            if (!isSetupParent && photonView.isActived && ddSystem != null)
            {
                isSetupParent = true;
                transform.parent = ddSystem.bagMgr.transform;
            }
        }

        /// <summary>
        /// One-shot entry point for seeding souls. The actual read waits inside InitSoulTimer.
        /// </summary>
        public void InitSoul()
        {
            if (isHadInitSoul) return;
            isHadInitSoul = true;
            StartCoroutine(InitSoulTimer());
        }

        /// <summary>
        /// Waits frame by frame until a record manager exists for the owner's UserUniqueID, then
        /// one more frame. Local multiplayer reads recordMgr_list by PlayerIndex instead of by
        /// unique id. The stored soul count is added through AddSoul, so the owning client clamps
        /// and broadcasts it.
        /// </summary>
        IEnumerator InitSoulTimer()
        {
            while (ddSystem.gameDataMgr.GetRecordMgr(owner.UserUniqueID) == null) yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            if (GameSettingMgr.singleton.gameType != GameType.LocalMutilPlayer)
            {
                AddSoul(ddSystem.gameDataMgr.GetRecordMgr(owner.UserUniqueID).geniusMgr.SoulNum);
            }
            else
            {
                AddSoul(ddSystem.gameDataMgr.recordMgr_list[owner.PlayerIndex].geniusMgr.SoulNum);
            }
        }

        /// <summary>
        /// Same as the found-owner branch of Start, minus the single-player clear. It loops with no
        /// timeout until the owner's view can be found.
        /// </summary>
        IEnumerator WaitOwnerInit()
        {
            while (true)
            {
                EntityToken token = new EntityToken((object[])photonView.InstantiationData);
                PhotonView owner_view = PhotonView.Find(token.sync_view_id);
                if (owner_view != null)
                {
                    owner = owner_view.GetComponent<Hero>();
                    ddSystem.bagMgr.AddPlayer(owner.NetId, this);
                    InitSoul();
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Runs on every client, the sender included, and overwrites the local soul count and its
        /// UI with the value the owner already clamped.
        /// </summary>
        [PunRPC]
        protected void RpcUpdateSoul(int soul)
        {
            m_soul = soul;
            UpdateSoul(m_soul);
        }

        /// <summary>
        /// The owning hero's panel is refreshed only when isOnwerUpdateUI is true, while other
        /// heroes' panels are always refreshed. Only clients that do not own the view copy
        /// money_value, because the owner already stored it. The floating money label appears only
        /// for a zero or negative change.
        /// </summary>
        [PunRPC]
        protected void RpcAddMoney(int add_value, int money_value, bool isOnwerUpdateUI)
        {
            if (!owner.IsOwner || isOnwerUpdateUI)
            {
                UpdateMoney(money_value);
            }
            if (!photonView.IsMine)
            {
                m_money = money_value;
            }
            if (add_value <= 0)
            {
                UIMgr.Instance.moneyValueMgr.GetMoneyValue().GetComponentInChildren<MoneyValue>().Init(add_value, owner.getDir(), owner.transform);
            }
        }

        /// <summary>
        /// Resolves the prop by its view id, removes it from passive_props and destroys it. An
        /// unknown id is ignored.
        /// </summary>
        [PunRPC]
        void RpcRemoveProps(int props_id)
        {
            PhotonView view = PhotonView.Find(props_id);
            if (view != null)
            {
                Props props = view.GetComponent<Props>();
                passive_props.Remove(props);
                props.DestorySelf();
            }
        }

        #region money
        private int m_money
        {
            get { return m_money_secret; }
            set { m_money_secret = (ObscuredInt)value; }
        }

        /// <summary>
        /// Only the PhotonView owner changes money, clamping it to 0..999 before broadcasting. For
        /// example, 995 + 10 gives 1005, which is stored and sent as 999, and 3 - 5 becomes 0. The
        /// broadcast carries both the raw delta and the clamped total.
        /// </summary>
        public void AddMoneyOnServer(int add_value, bool isOwnerUpdateUI = true)
        {
            if (photonView.IsMine)
            {
                m_money += add_value;
                if (m_money <= 0) m_money = 0;
                if (m_money > 999) m_money = 999;
                photonView.RPC("RpcAddMoney", RpcTarget.All, new object[] { add_value, m_money, isOwnerUpdateUI });
            }
        }

        /// <summary>
        /// UI-only. It passes the delta and the current total to the status panel and leaves the
        /// stored money unchanged.
        /// </summary>
        public void AddMoneyOnClient(int add_value)
        {
            if (owner != null)
            {
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).AddMoney(add_value, GetMoney());
            }
        }

        public void UpdateMoney()
        {
            if (owner != null && UIMgr.Instance.gameUI != null)
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateMoney(m_money);
        }

        /// <summary>
        /// Shows the given value instead of the stored one, which lets RpcAddMoney display the
        /// total received from the owner.
        /// </summary>
        public void UpdateMoney(int money)
        {
            if (owner != null && UIMgr.Instance.gameUI != null)
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateMoney(money);
        }

        public int GetMoney()
        {
            return m_money;
        }
        #endregion

        #region soul
        private int m_soul
        {
            get { return m_soul_secret; }
            set { m_soul_secret = (ObscuredInt)value; }
        }

        //add soul in server
        public void AddSoul(int value)
        {
            UpdateSoul(m_soul + value);
            if (photonView.IsMine)
            {
                m_soul += value;
                if (m_soul <= 0) m_soul = 0;
                if (m_soul > 1023) m_soul = 1023;
                photonView.RPC("RpcUpdateSoul", RpcTarget.All, new object[] { m_soul });
            }
        }

        void UpdateSoul(int soul)
        {
            if (owner != null && UIMgr.Instance.gameUI != null)
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateSoul(soul);
        }

        public int GetSoul()
        {
            return m_soul;
        }
        #endregion

        #region item
        /// <summary>
        /// Returns null for an empty bag. The current slot itself may also hold null.
        /// </summary>
        public Item GetCurrentItem()
        {
            if (item_list.Count <= 0) return null;
            return item_list[CurIndex];
        }

        /// <summary>
        /// Uses the selected item and returns its NetId, which UseItem(int, int) takes on other
        /// clients, or -1 for an empty bag.
        /// </summary>
        public int UseItem(int seed)
        {
            int use_net_id = -1;
            if (item_list.Count <= 0) return use_net_id;
            Item item = GetCurrentItem();
            if (item != null)
            {
                // For stackable types the count drops by one. Only when it reaches 0 is the
                // selected list entry itself used and removed, together with its stack key.
                // Otherwise the first unused child with the same name is used and the list entry
                // stays. For example, 3 potions leave 2 and the same slot, while 1 potion empties
                // the slot. If the name has no stack key, nothing is decremented and the else
                // branch runs.
                if (item is Supply || item is Props || item is Potion)
                {
                    if (item_stack.ContainsKey(item.itemName) && --item_stack[item.itemName] <= 0)
                    {
                        item.UseItem(seed);
                        item_stack.Remove(item.itemName);
                        item_list.Remove(item);
                        if (CurIndex == item_list.Count) CurIndex = 0;
                    }
                    else
                    {
                        item = getItemInBagByName(item.itemName);
                        if (item != null) item.UseItem(seed);
                    }
                }
                else
                {
                    item.UseItem(seed);
                    item_list.Remove(item);
                    if (CurIndex == item_list.Count) CurIndex = 0;
                }
                // Redraws the carousel and the description of whatever is now selected.
                if (owner != null)
                {
                    if (UIMgr.Instance.gameUI.GetCharacterStatus(owner.name))
                    {
                        UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem(GetShowItemList(), item_stack);
                        if(item_list.Count != 0 && item_list[CurIndex] != null)
                        UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).ShowItemIntro(item_list[CurIndex].GetItemName(), item_list[CurIndex].GetIntro());
                        UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).ResetItemInspector();
                    }
                    // The achievement is counted only on the owning hero's client and only for
                    // potions.
                    if (owner != null && owner.IsOwner && item is Potion) ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Potion_Addict, 1);
                }
                use_net_id = item.NetId;
            }
            else
            {
                // The selected slot held null. After removing it, the code looks for a stacked
                // name with a positive count whose name no list entry's object name equals. If one
                // is found, the last unused child with that name is inserted back at the current
                // index. The method then logs an error and returns -1.
                item_list.Remove(item);
                bool isItemStackEqualsZero = true;
                foreach (string key in item_stack.Keys)
                {
                    bool isHadItem = false;
                    if (item_stack[key] > 0)
                    {
                        for (int i = 0; i < item_list.Count; i++)
                        {
                            if (item_list[i] != null && item_list[i].name.Equals(key)) isHadItem = true;
                        }
                        if (isHadItem == false)
                        {
                            isItemStackEqualsZero = false;
                            item = getItemInBagByNameReverse(key);
                            item_list.Insert(CurIndex, item);
                            break;
                        }
                    }
                }
                if (isItemStackEqualsZero && CurIndex == item_list.Count) CurIndex = 0;
                if (owner != null && UIMgr.Instance.gameUI.GetCharacterStatus(owner.name))
                {
                    UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem(GetShowItemList(), item_stack);
                    if (item_list.Count != 0 && item_list[CurIndex] != null)
                        UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).ShowItemIntro(item_list[CurIndex].GetItemName(), item_list[CurIndex].GetIntro());
                    UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).ResetItemInspector();
                }
                Debug.LogError("use error");
            }
            return use_net_id;
        }

        /// <summary>
        /// Applies a use sent from another client, given the used item's view id. It follows the
        /// same stack rules as UseItem(int) but leaves the selection index alone and redraws the
        /// other-player bag view.
        /// </summary>
        [DoNotRename]
        public void UseItem(int use_net_id, int seed)
        {
            if (use_net_id == -1) return;
            PhotonView view = PhotonView.Find(use_net_id);
            if (view == null) return;
            Item item = view.GetComponent<Item>();
            if (item != null)
            {
                if (item is Supply || item is Props || item is Potion)
                {
                    if (item_stack.ContainsKey(item.itemName) && --item_stack[item.itemName] <= 0)
                    {
                        item.UseItem(seed);
                        item_stack.Remove(item.itemName);
                        item_list.Remove(item);
                    }
                    else
                    {
                        item.UseItem(seed);
                    }
                }
                else
                {
                    item.UseItem(seed);
                    item_list.Remove(item);
                }
            }
            else
            {
                item_list.Remove(item);
            }
            UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem_Other(item_list, item_stack);
        }

        /// <summary>
        /// Throws the selected item out and returns its NetId, or -1 for an empty or missing list.
        /// A stackable current item is expected to have an item_stack entry. While more remain, the
        /// first unused child with that name is the one dropped.
        /// </summary>
        public int DiscardItem()
        {
            int disard_net_id = -1;
            if (item_list == null)
            {
                return disard_net_id;
            }
            if (item_list.Count <= 0)
            {
                return disard_net_id;
            }
            Item cur_item = GetCurrentItem();
            if (cur_item != null)
            {
                if (cur_item is Supply || cur_item is Props || cur_item is Potion)
                {
                    if (--item_stack[cur_item.itemName] <= 0)
                    {
                        item_stack.Remove(cur_item.itemName);
                        item_list.Remove(cur_item);
                        if (CurIndex == item_list.Count) CurIndex = 0;
                    }
                    else
                    {
                        cur_item = getItemInBagByName(cur_item.itemName);
                    }
                }
                else
                {
                    item_list.Remove(cur_item);
                    if (CurIndex == item_list.Count) CurIndex = 0;
                }
                // The item is placed back on the ground through DropItem, which also re-enables
                // its pickup collider.
                cur_item.Discard();
                DropItem(cur_item);
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem(GetShowItemList(), item_stack);
                // The description is shown only while a slot remains at the current index.
                if (CurIndex < item_list.Count) UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).ShowItemIntro(item_list[CurIndex].GetItemName(), item_list[CurIndex].GetIntro());
                disard_net_id = cur_item.NetId;
            }
            else
            {
                item_list.Remove(cur_item);
                if (CurIndex == item_list.Count) CurIndex = 0;
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem(GetShowItemList(), item_stack);
                if (item_list.Count != 0) UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).ShowItemIntro(item_list[CurIndex].GetItemName(), item_list[CurIndex].GetIntro());
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).ResetItemInspector();
            }
            return disard_net_id;
        }

        /// <summary>
        /// Applies a discard sent from another client. A stackable item with no stack key is
        /// removed from the list directly, and otherwise the list entry is removed only when its
        /// count reaches 0.
        /// </summary>
        public void DiscardItem(int use_net_id)
        {
            if (use_net_id == -1) return;
            PhotonView view = PhotonView.Find(use_net_id);
            if (view == null) return;
            Item item = view.GetComponent<Item>();
            if (item != null)
            {
                if (item is Supply || item is Props || item is Potion)
                {
                    if (item_stack.ContainsKey(item.itemName))
                    {
                        if (--item_stack[item.itemName] <= 0)
                        {
                            item_stack.Remove(item.itemName);
                            item_list.Remove(item);
                        }
                    }
                    else
                    {
                        item_list.Remove(item);
                    }
                }
                else
                {
                    item_list.Remove(item);
                }
                item.Discard();
                DropItem(item);
            }
            else
            {
                item_list.Remove(item);
                if (CurIndex == item_list.Count) CurIndex = 0;
            }
            UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem_Other(item_list, item_stack);
        }

        public bool IsFull()
        {
            if (item_list.Count < bag_size) return false;
            else return true;
        }

        /// <summary>
        /// A name already held as an unused child with a stack key is full when count plus
        /// delta_num exceeds 9, so 8 + 2 is full and 7 + 2 is not. Any other case depends only on
        /// free slots. The raised caps of 99 from daily tasks are not applied here.
        /// </summary>
        public bool IsItemFull(Item item, int delta_num)
        {
            if (isHasItemInBagByName(item.itemName))
            {
                if (item_stack.ContainsKey(item.itemName))
                {
                    if (item_stack[item.itemName] + delta_num > item_stack_max_num)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (IsFull())
                    {
                        return true;
                    }
                    return false;
                }
            }
            else
            {
                if (IsFull())
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// With more than two items, the status panel animates the carousel and reports whether it
        /// moved, and the index advances only if it did. The window passed in is the one before the
        /// move. With one or two items, the index wraps directly, for example from 1 to 0 with 2
        /// items, and the bag is fully redrawn.
        /// </summary>
        public void NextItem()
        {
            if (item_list.Count == 0)
            {
                return;
            }
            bool isChanged = false;
            if (item_list.Count > 2)
            {
                isChanged = UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).NextBagItem(GetShowItemList(), item_stack);
                if (isChanged)
                {
                    CurIndex = (CurIndex + 1) % item_list.Count;
                }
            }
            else
            {
                CurIndex = (CurIndex + 1) % item_list.Count;
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem(GetShowItemList(), item_stack);
                isChanged = true;
            }
            if (isChanged)
            {
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).ShowItemIntro(item_list[CurIndex].GetItemName(), item_list[CurIndex].GetIntro());
            }
        }

        /// <summary>
        /// Mirror of NextItem that steps back through PreIndex. It also returns early when there is
        /// no owner.
        /// </summary>
        public void PreItem()
        {
            if (owner == null)
            {
                return;
            }
            if (item_list.Count == 0)
            {
                return;
            }
            bool isChanged = false;
            if (item_list.Count > 2)
            {
                isChanged = UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).PreBagItem(GetShowItemList(), item_stack);
                if (isChanged)
                {
                    CurIndex = PreIndex;
                }
            }
            else
            {
                CurIndex = PreIndex;
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem(GetShowItemList(), item_stack);
                isChanged = true;
            }
            if (isChanged)
            {
                if (item_list[CurIndex] != null) UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).ShowItemIntro(item_list[CurIndex].GetItemName(), item_list[CurIndex].GetIntro());
            }
        }

        /// <summary>
        /// Previous index with wrap-around. With 4 items, 0 gives 3 and 2 gives 1. On an empty list
        /// it would give -1, so both callers return before reading it.
        /// </summary>
        int PreIndex
        {
            get
            {
                int pre_index = CurIndex;
                if (CurIndex == 0)
                {
                    pre_index = item_list.Count - 1;
                }
                else
                {
                    pre_index = (CurIndex - 1) % item_list.Count;
                }
                return pre_index;
            }
        }

        /// <summary>
        /// Builds the five-slot window the carousel draws: two before the current item, the current
        /// item, and two after, wrapping around. With 4 items and CurIndex 1 it gives [3, 0, 1, 2,
        /// 3]. With exactly 3 items entries repeat: CurIndex 0 gives [1, 2, 0, 1, 2].
        /// </summary>
        List<Item> GetShowItemList()
        {
            List<Item> show_item_list = new List<Item>();
            if (item_list.Count >= 3)
            {
                int preIndex_2 = 0;
                int preIndex_1 = 0;
                if (CurIndex == 0)
                {
                    preIndex_1 = item_list.Count - 1;
                    preIndex_2 = item_list.Count - 2;
                }
                else if (CurIndex == 1)
                {
                    preIndex_1 = 0;
                    preIndex_2 = item_list.Count - 1;
                }
                else
                {
                    preIndex_1 = CurIndex - 1;
                    preIndex_2 = CurIndex - 2;
                }
                int nextIndex_1 = (CurIndex + 1) % item_list.Count;
                int nextIndex_2 = (CurIndex + 2) % item_list.Count;

                show_item_list.Add(item_list[preIndex_2]);
                show_item_list.Add(item_list[preIndex_1]);
                show_item_list.Add(item_list[CurIndex]);
                show_item_list.Add(item_list[nextIndex_1]);
                show_item_list.Add(item_list[nextIndex_2]);
            }
            else
            {
                show_item_list.Add(null);
                show_item_list.Add(null);
                if (item_list.Count == 2)
                {
                    int nextIndex = (CurIndex + 1) % item_list.Count;
                    show_item_list.Add(item_list[CurIndex]);
                    show_item_list.Add(item_list[nextIndex]);
                }
                else if (item_list.Count == 1)
                {
                    show_item_list.Add(item_list[CurIndex]);
                    show_item_list.Add(null);
                }
                else
                {
                    show_item_list.Add(null);
                    show_item_list.Add(null);
                }
                show_item_list.Add(null);
            }
            return show_item_list;
        }

        /// <summary>
        /// Returns false without changing anything when the bag is full, and callers then drop the
        /// item. Null entries are purged from the end backwards so that earlier indices stay valid
        /// while removing.
        /// </summary>
        bool AddItem(Item item, bool isSetToCur)
        {
            for (int i = item_list.Count - 1; i >= 0; --i)
            {
                if (item_list[i] == null) item_list.RemoveAt(i);
            }
            if (CurIndex >= item_list.Count) CurIndex = 0;
            if (item_list.Count >= bag_size)
            {
                //show dialog
                if (owner.IsOwner)
                {
                    owner.Talking(ddSystem.bagMgr.bagFullDialog[GameSettingMgr.singleton.language]);
                }
                return false;
            }
            // To make the new item current, the last entry with the same name is removed first and
            // the item is inserted at the selected index, which now points at it. Without
            // isSetToCur, the item is appended only when its name is not listed yet.
            if (isSetToCur)
            {
                if (IsInItemList(item))
                {
                    for (int i = item_list.Count - 1; i >= 0; --i)
                    {
                        if (item_list[i].itemName == item.itemName)
                        {
                            item_list.RemoveAt(i);
                            break;
                        }
                    }
                }
                if (CurIndex >= item_list.Count) CurIndex = 0;
                if (item_list.Count == 0)
                {
                    CurIndex = 0;
                    item_list.Add(item);
                }
                else
                {
                    item_list.Insert(CurIndex, item);
                }
            }
            else if (!IsInItemList(item))
            {
                item_list.Add(item);
            }
            item.transform.parent = transform;
            item.transform.localPosition = Vector3.zero;
            // The owning client redraws the full carousel, and other clients redraw the compact
            // other-player view.
            if (owner.IsOwner)
            {
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem(GetShowItemList(), item_stack);
                if (item_list.Count != 0) UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).ShowItemIntro(item_list[CurIndex].GetItemName(), item_list[CurIndex].GetIntro());
            }
            else
            {
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem_Other(item_list, item_stack);
            }
            return true;
        }

        public void UpdateBagUI()
        {
            if (owner.IsOwner)
            {
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem(GetShowItemList(), item_stack);
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateSoul(GetSoul());
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateMoney(GetMoney());
            }
            else
            {
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem_Other(item_list, item_stack);
            }
        }

        /// <summary>
        /// Works on the first unused child with this name. For a Supply or an active Props item,
        /// the list entry goes only when the stack count reaches 0. A Potion or any other item is
        /// removed from item_list if that object is listed. The found child is destroyed in every
        /// case.
        /// </summary>
        public void DeleteItem(string item_name)
        {
            Item item = getItemInBagByName(item_name);
            if(item == null)
            {
                return;
            }
            Item current_item = GetCurrentItem();
            string current_item_name = "";
            if (current_item != null)
            {
                current_item_name = current_item.itemName;
            }
            if (item is Supply || (item is Props && ((Props)item).props_type == Props.PropsType.Active))
            {
                if (item_stack.ContainsKey(item.itemName))
                {
                    if (--item_stack[item.itemName] <= 0)
                    {
                        item_stack.Remove(item.itemName);
                        item_list.Remove(item);
                        // The selection is reset only when the deleted name was the selected one.
                        if (current_item_name == item_name && CurIndex == item_list.Count) CurIndex = 0;
                    }
                }
            }
            else
            {
                item_list.Remove(item);
                if (current_item_name == item_name && CurIndex == item_list.Count) CurIndex = 0;
            }
            item.DestorySelf();
            if (owner.IsOwner)
            {
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem(GetShowItemList(), item_stack);
                if (CurIndex < item_list.Count) UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).ShowItemIntro(item_list[CurIndex].GetItemName(), item_list[CurIndex].GetIntro());
            }
        }

        public void propsToNextStage(GameStage oldStage)
        {
            // Children are copied into a separate list first, because reparenting them while
            // enumerating oldStage.props_layer would change the collection being walked.
            List<Transform> passivePropsCopy = new List<Transform>();
            foreach(Transform t in oldStage.props_layer)
            {
                passivePropsCopy.Add(t);
            }
            foreach (Transform t in passivePropsCopy)
            {
                Component c = t;
                c.transform.parent = ddSystem.stageCtrl.cur_stage.props_layer;
                // Each moved prop is placed at the owner's local position in the new stage's props
                // layer.
                c.transform.localPosition = owner.transform.localPosition;
            }
        }

        /// <summary>
        /// Sums attr.value times the category stack count over held common props of this attribute
        /// type. For example, one prop of +3 with a stack of 2 gives 6. Each such prop needs a
        /// PropsCommon component and a common_stack entry.
        /// </summary>
        public int getValueForAttrType(Equipment.EquipAttributeType attrType)
        {
            int returnValue = 0;
            foreach(Props valueProps in passive_props)
            {
                if(valueProps != null && valueProps.passive_type == Props.PassiveType.Common)
                {
                    PropsCommon valuePropsCommon = valueProps.GetComponent<PropsCommon>();
                    if(attrType == valuePropsCommon.attr.type)
                    {
                       returnValue += valuePropsCommon.attr.value * common_stack[valueProps.common_category];
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Sorts a picked-up item into the bag by type. A rejected item is handed back to the
        /// ground through DropItem and the method returns early. Accepted items then reach the
        /// shared positioning step at the end.
        /// </summary>
        public void PickupItem(Item item, bool isSetToCur = true)
        {
            if (item == null) return;
            if (owner == null) return;
            if (item is Props)
            {
                Props props = (Props)item;
                //dinosaurus
                if (props.props_type == Props.PropsType.Passive && props.passive_type == Props.PassiveType.Treasure && props.treasure_category == Props.TreasureCategory.SoulsGem)
                {
                    Debug.LogWarning("Pickup SoulsGem on DinosaurMaster");
                }
                else
                {
                    // While the DinosaurMaster task is active, the only passive prop accepted is
                    // the BigEgg treasure, and every other passive prop is dropped. Active props
                    // are not affected.
                    if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.DinosaurMaster))
                    {
                        if (props.props_type == Props.PropsType.Passive && props.passive_type == Props.PassiveType.Treasure && props.treasure_category == Props.TreasureCategory.BigEgg)
                            Debug.LogWarning("Pickup BigEgg on DinosaurMaster");
                        else if (props.props_type == Props.PropsType.Passive)
                        {
                            DropItem(props);
                            return;
                        }
                    }
                    //elf
                    if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.ElfsKing))
                    {
                        if (props.props_type == Props.PropsType.Passive && props.passive_type == Props.PassiveType.Elf && props.elf_category.ToString().Contains("Elf"))
                            Debug.LogWarning("Pickup Elf on ElfsKing");
                        else if (props.props_type == Props.PropsType.Passive)
                        {
                            DropItem(props);
                            return;
                        }
                    }
                }
                //弹药
                if (props.props_type == Props.PropsType.Active)
                {
                    // Active props stack by itemName. The first copy of a name goes through
                    // AddItem, and later copies raise item_stack.
                    if (item_stack.ContainsKey(props.itemName))
                    {
                        // A positive count with no list entry puts the last unused child of that
                        // name back in the list. If no such child exists, the count is reset to 0.
                        if (item_stack[props.itemName] > 0 && !IsInItemList(props))
                        {
                            Item itemInBag = getItemInBagByNameReverse(props.itemName);
                            if (itemInBag != null)
                            {
                                item_list.Add(itemInBag);
                            }
                            else
                                item_stack[props.itemName] = 0;
                        }
                        // The KnivesParty task raises the cap for daggers from 9 to 99.
                        int max_stock_num = item_stack_max_num;
                        if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.KnivesParty) && props.active_category == Props.ActiveCategory.Dagger)
                        {
                            max_stock_num = 99;
                        }
                        // At the cap, for example 9 of 9, the prop is dropped and the owner says
                        // the plural-name line. Below the cap, the count goes up by one.
                        if (item_stack[props.itemName] >= max_stock_num)
                        {
                            DropItem(props);
                            if (owner.IsOwner)
                            {
                                string dialog = string.Format(ddSystem.bagMgr.commonPropFullDialog[GameSettingMgr.singleton.language], props.GetPluralItemName());
                                owner.Talking(dialog);
                            }
                            return;
                        }
                        else
                            item_stack[props.itemName]++;
                        // The previous copy is taken out of the list and kept as a child. If it
                        // was the selected slot, isSetToCur is forced, so AddItem inserts the new
                        // copy at that index and the selection stays on this name.
                        item = getItemInBagByNameReverse(props.itemName);
                        if (item != null)
                        {
                            if (CurIndex < item_list.Count && item_list[CurIndex].itemName.Equals(item.itemName)) isSetToCur = true;
                            item_list.Remove(item);
                            item.transform.parent = transform;
                            item.transform.localPosition = Vector3.zero;
                        }
                        AddItem(props, isSetToCur);
                    }
                    else
                    {
                        // First copy of this name: the stack entry of 1 is created only when
                        // AddItem finds a free slot.
                        if (AddItem(props, isSetToCur))
                        {
                            item_stack.Add(props.itemName, 1);
                        }
                        else
                        {
                            DropItem(props);
                            return;
                        }
                    }
                }
                else if (props.passive_type == Props.PassiveType.Common)
                {
                    // A repeat copy of a common category only raises the count, up to 10, and is
                    // then destroyed. Only the first instance lives in passive_props.
                    if (common_stack.ContainsKey(props.common_category))
                    {
                        if (common_stack[props.common_category] < common_prop_max_num)
                        {
                            common_stack[props.common_category]++;
                            props.DestorySelf();
                        }
                        else
                        {
                            DropItem(props);
                            string dialog = string.Format(ddSystem.bagMgr.commonPropFullDialog[GameSettingMgr.singleton.language], props.GetPluralItemName());
                            owner.Talking(dialog);
                            return;
                        }
                    }
                    else
                    {
                        common_stack.Add(props.common_category, 1);
                        passive_props.Add(props);
                        // Disabling the shadow collider keeps a held prop from being picked up
                        // again. DropItem turns it back on.
                        props.transform.Find("shadow").GetComponent<BoxCollider2D>().enabled = false;
                    }
                    // The hero recomputes its stats after every common-prop change that is not
                    // rejected.
                    owner.PickUpRectfyProper();
                }
                else if (props.passive_type == Props.PassiveType.Treasure)
                {
                    // A treasure counts as a duplicate according to IsHasPassProps, which makes
                    // exceptions for BigEgg under DinosaurMaster.
                    if (IsHasPassProps(props))
                    {
                        DropItem(props);
                        if (owner.IsOwner)
                        {
                            string dialog = string.Format(ddSystem.bagMgr.treaturePropHadDialog[GameSettingMgr.singleton.language], props.GetItemName());
                            owner.Talking(dialog);
                        }
                        return;
                    }
                    passive_props.Add(props);
                    props.transform.Find("shadow").GetComponent<BoxCollider2D>().enabled = false;
                }
                else if (props.passive_type == Props.PassiveType.Elf)
                {
                    if (IsHasPassProps(props))
                    {
                        DropItem(props);
                        return;
                    }
                    // Spirit props already held are counted before this one is added, so reaching
                    // 2 means this is at least the third. This is checked only on the owning
                    // client and not while ElfsKing is active.
                    if (props.itemName.Contains("Spirit") && owner.IsOwner && !DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.ElfsKing))
                    {
                        int spiritNum = 0;
                        for (int i = 0; i < passive_props.Count; i++)
                        {
                            if (passive_props[i] != null && passive_props[i].itemName.Contains("Spirit"))
                            {
                                spiritNum++;
                            }
                        }
                        if (spiritNum >= 2)
                        {
                            ddSystem.achievementMgr.GainAchievement(AchievementType.Master_of_spirits);
                        }
                    }
                    passive_props.Add(props);
                    props.transform.Find("shadow").GetComponent<BoxCollider2D>().enabled = false;

                }
                // Elf props are parented to the stage's props layer and keep their world position.
                // Every other prop is held under the bag at its origin.
                if (props.passive_type == Props.PassiveType.Elf)
                {
                    props.transform.parent = ddSystem.stageCtrl.cur_stage.props_layer;
                }
                else
                {
                    props.transform.parent = transform;
                    props.transform.localPosition = Vector3.zero;
                }
                // Each passive pickup that gets this far is reported to propsMgr.DropPassProp by
                // name.
                if (props.props_type == Props.PropsType.Passive)
                {
                    ddSystem.propsMgr.DropPassProp(props.itemName);
                }
            }
            else if (item is Potion)
            {
                // Potions follow the same stacking path as active props, but with the fixed cap of
                // 9.
                Potion potion = (Potion)item;
                if (item_stack.ContainsKey(potion.itemName))
                {
                    if (item_stack[potion.itemName] > 0 && !IsInItemList(potion))
                    {
                        Item itemInBag = getItemInBagByNameReverse(potion.itemName);
                        if (itemInBag != null)
                        {
                            item_list.Add(itemInBag);
                        }
                        else
                            item_stack[potion.itemName] = 0;
                    }
                    if (item_stack[potion.itemName] >= item_stack_max_num)
                    {
                        DropItem(potion);
                        if (owner.IsOwner)
                        {
                            string dialog = string.Format(ddSystem.bagMgr.commonPropFullDialog[GameSettingMgr.singleton.language], potion.GetPluralItemName());
                            owner.Talking(dialog);
                        }
                        return;
                    }
                    else
                        item_stack[potion.itemName]++;
                    item = getItemInBagByNameReverse(potion.itemName);
                    if (item != null)
                    {
                        if (CurIndex < item_list.Count && item_list[CurIndex].itemName.Equals(item.itemName)) isSetToCur = true;
                        item_list.Remove(item);
                        item.transform.parent = transform;
                        item.transform.localPosition = Vector3.zero;
                    }
                    AddItem(potion, isSetToCur);
                }
                else
                {
                    if (AddItem(potion, isSetToCur))
                    {
                        item_stack.Add(potion.itemName, 1);
                    }
                    else
                    {
                        DropItem(potion);
                        return;
                    }
                }
            }
            else if (item is Equipment)
            {
                Equipment equip = (Equipment)item;
                // While the FamilyEquipment task is active and the hero already wears both a
                // weapon and armor, only one pickup of the task's equip_type is allowed. isEquip
                // records that it has happened.
                if(DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.FamilyEquipment) && owner.Weapon != null && owner.Armor != null && DailyTaskMgr.Instance.equip_type == equip.type)
                {
                    if(DailyTaskMgr.Instance.isEquip)
                    {
                        DropItem(equip);
                        return;
                    }
                    DailyTaskMgr.Instance.isEquip = true;
                }
                if (equip.type == Equipment.EquipType.WEAPON)
                {
                    // SuperBomber rejects every weapon, and WeaponMaster rejects a new weapon
                    // while one is already equipped.
                    if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.SuperBomber))
                    {
                        DropItem(item);
                        return;
                    }
                    else if(DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.WeaponMaster) && owner.Weapon != null)
                    {
                        DropItem(item);
                        return;
                    }
                    // An exception while dropping the old weapon is only logged, so ChangeWeapon
                    // still equips the new one.
                    try
                    {
                        if (owner.Weapon != null)
                            DropItem(owner.Weapon);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                    owner.ChangeWeapon(equip);
                    equip.transform.parent = transform;
                    equip.transform.localPosition = Vector3.zero;
                }
                else
                {
                    if (owner.Armor != null)
                        DropItem(owner.Armor);
                    owner.ChangeArmor(equip);
                    equip.transform.parent = transform;
                    equip.transform.localPosition = Vector3.zero;
                }
            }
            else if (item is Supply)
            {
                // IamVampair rejects all supplies, and Foison raises the supply cap from 9 to 99.
                // Otherwise supplies stack the same way as potions.
                if(DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.IamVampair))
                {
                    DropItem(item);
                    return;
                }
                Supply supply = (Supply)item;
                if (item_stack.ContainsKey(supply.itemName))
                {
                    if (item_stack[supply.itemName] > 0 && !IsInItemList(supply))
                    {
                        Item itemInBag = getItemInBagByNameReverse(supply.itemName);
                        if (itemInBag != null)
                        {
                            item_list.Add(itemInBag);
                        }
                        else
                            item_stack[supply.itemName] = 0;
                    }
                    int supplyMaxStockNum = item_stack_max_num;
                    if(DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Foison))
                    {
                        supplyMaxStockNum = 99;
                    }
                    if (item_stack[supply.itemName] >= supplyMaxStockNum)
                    {
                        DropItem(supply);
                        if (owner.IsOwner)
                        {
                            string dialog = string.Format(ddSystem.bagMgr.commonPropFullDialog[GameSettingMgr.singleton.language], supply.GetPluralItemName());
                            owner.Talking(dialog);
                        }
                        return;
                    }
                    else
                        item_stack[supply.itemName]++;
                    item = getItemInBagByNameReverse(supply.itemName);
                    if (item != null)
                    {
                        if (CurIndex < item_list.Count && item_list[CurIndex].itemName.Equals(item.itemName)) isSetToCur = true;
                        item_list.Remove(item);
                        item.transform.parent = transform;
                        item.transform.localPosition = Vector3.zero;
                    }
                    AddItem(supply, isSetToCur);
                }
                else
                {
                    if (AddItem(supply, isSetToCur))
                    {
                        item_stack.Add(supply.itemName, 1);
                    }
                    else
                    {
                        DropItem(supply);
                        return;
                    }
                }
            }
            // Accepted items are laid out in a row under their parent, with x equal to the sibling
            // index, so a third child sits at (2, 0). Elf props keep their world position. Any
            // hero still focusing on this prop on the ground has that focus cleared.
            if (item is Props)
            {
                Props propItem = (Props)item;
                if (propItem.props_type != Props.PropsType.Passive || propItem.passive_type != Props.PassiveType.Elf)
                {
                    item.transform.localPosition = new Vector3(item.transform.GetSiblingIndex(), 0);
                }
                foreach (Hero hero in ddSystem.heros)
                {
                    if (hero != null && hero.FocusItemOnGround != null && hero.FocusItemOnGround == item)
                    {
                        hero.FocusItemOnGround = null;
                    }
                }
            }
            else
            {
                item.transform.localPosition = new Vector3(item.transform.GetSiblingIndex(), 0);
            }
            // The ground highlight is hidden while the item is held, and DropItem shows it again.
            Transform effect = item.transform.Find("item_effect");
            if (effect != null)
            {
                effect.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Matches by itemName, not by reference. A null list gives false, and null entries are
        /// skipped.
        /// </summary>
        public bool IsInItemList(Item item)
        {
            if (item_list == null)
            {
                return false;
            }
            for (int i = 0; i < item_list.Count; i++)
            {
                Item it = item_list[i];
                if (it == null) continue;
                if (it.itemName.Equals(item.itemName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs before a pickup. For a passive treasure whose name already sits under the bag and
        /// that levels up with drop_num above 1, the held one receives LevelUp, the new one is
        /// destroyed, and false tells the caller to stop. Every child of the bag is assumed to
        /// carry an Item.
        /// </summary>
        public bool PickupCheck(Item item)
        {
            if (item == null) return false;
            if (item is Props)
            {
                Props props = (Props)item;
                if (props.props_type == Props.PropsType.Passive && props.passive_type == Props.PassiveType.Treasure)
                {
                    bool isUpgradeLevel = false;
                    for (int i = 0; i < transform.childCount; i++)
                    {
                        Item propsInChildren = transform.GetChild(i).GetComponent<Item>();
                        if (propsInChildren.itemName.Equals(props.itemName))
                        {
                            if (props.isHasLevel && props.drop_num > 1)
                            {
                                isUpgradeLevel = true;
                                ddSystem.propsMgr.DropPassProp(props.itemName);
                                propsInChildren.BroadcastMessage("LevelUp", SendMessageOptions.DontRequireReceiver);
                            }
                            break;
                        }
                    }
                    // In PVP mode, a fresh GhostArmour or BigEgg treasure that did not just level
                    // up is set to its maximum level.
                    if (ddSystem.pvpMgr.getIsPVPMode && !isUpgradeLevel)
                    {
                        if (props.treasure_category == Props.TreasureCategory.GhostArmour)
                        {
                            props.GetComponent<GhostArmour>().MaxLevelPVP();
                        }
                        else if (props.treasure_category == Props.TreasureCategory.BigEgg)
                        {
                            props.GetComponent<BigEggProps>().MaxLevelPVP();
                        }
                    }
                    if (isUpgradeLevel)
                    {
                        props.DestorySelf();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reports whether a passive prop with this name is already held. A held prop that levels
        /// up with drop_num above 1 ends the scan at once. Other matches are counted.
        /// </summary>
        public bool IsHasPassProps(Props props)
        {
            bool isHas = false;
            Props nullProps = null;
            int bigEggNum = 0;
            foreach (Props ps in passive_props)
            {
                if (ps == null)
                {
                    nullProps = ps;
                }
                else if (ps.itemName.Equals(props.itemName))
                {
                    if (ps.isHasLevel && ps.drop_num > 1)
                    {
                        isHas = true;
                        break;
                    }
                    isHas = true;
                    bigEggNum++;
                }
            }
            if (nullProps != null)
            {
                passive_props.Remove(nullProps);
            }
            // Under DinosaurMaster, a BigEgg counts as held only when more than five same-name
            // props were counted. With 5 held a sixth is accepted, and with 6 held the next one is
            // refused.
            if(DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.DinosaurMaster) && props.props_type == Props.PropsType.Passive && props.passive_type == Props.PassiveType.Treasure && props.treasure_category == Props.TreasureCategory.BigEgg)
            {
                if(bigEggNum > 5)
                    isHas = true;
                else
                    isHas = false;
            }
            return isHas;
        }

        /// <summary>
        /// Scans the bag's child objects rather than item_list and ignores items already marked
        /// IsUsed.
        /// </summary>
        public bool isHasItemInBagByName(string item_name)
        {
            bool isHas = false;
            for (int i = 0; i < transform.childCount; i++)
            {
                Item item = transform.GetChild(i).GetComponent<Item>();
                if (!item.IsUsed && item.itemName.Equals(item_name))
                {
                    isHas = true;
                    break;
                }
            }
            return isHas;
        }

        /// <summary>
        /// Stops only the potions of this type among the bag's children whose effect is currently
        /// running.
        /// </summary>
        public void CleanUsingPotionByType(Potion.PotionType type)
        {
            Potion [] usingPotions = transform.GetComponentsInChildren<Potion>();
            foreach(Potion valuePotion in usingPotions)
            {
                if(valuePotion.type == type && valuePotion.IsUsing)
                {
                    valuePotion.StopPotionEffect();
                }
            }
        }

        public void ReTriggerUsingPotion()
        {
            Potion [] potions = transform.GetComponentsInChildren<Potion>();
            foreach (Potion valuePotion in potions)
            {
                if (valuePotion.IsUsing)
                {
                    valuePotion.ReTakeEffect();
                }
            }
        }

        /// <summary>
        /// Detaches every held passive prop from the hero. CloakOfShadows keeps its owner and
        /// instead hides the phantom objects in other_layer. Every object in the stage's hero and
        /// props layers then receives ChangeOwnerToNull, and objects without a receiver ignore it.
        /// </summary>
        public void ChangePassPropsOwnerToNull()
        {
            for (int k = 0; k < passive_props.Count; k++)
            {
                Props item = passive_props[k];
                if (item != null)
                {
                    if (item.passive_type == Props.PassiveType.Treasure && item.treasure_category == Props.TreasureCategory.CloakOfShadows)
                    {
                        foreach (Transform t in ddSystem.stageCtrl.cur_stage.other_layer)
                        {
                            if (t.name.Contains("character_phantom"))
                            {
                                t.gameObject.SetActive(false);
                            }
                        }
                        continue;
                    }
                    else
                        item.Owner = null;
                }
            }
            foreach (Transform entityAI in ddSystem.stageCtrl.cur_stage.hero_layer)
            {
                entityAI.SendMessage("ChangeOwnerToNull", SendMessageOptions.DontRequireReceiver);
            }
            foreach (Transform other in ddSystem.stageCtrl.cur_stage.props_layer)
            {
                other.SendMessage("ChangeOwnerToNull", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Inverse of ChangePassPropsOwnerToNull. It reassigns the owner, shows the CloakOfShadows
        /// phantoms again and sends ResetOwner through the same two layers.
        /// </summary>
        public void ChangePassPropsOwnerToBagOwner()
        {
            for (int k = 0; k < passive_props.Count; k++)
            {
                Props item = passive_props[k];
                if (item != null)
                {
                    if (item.passive_type == Props.PassiveType.Treasure && item.treasure_category == Props.TreasureCategory.CloakOfShadows)
                    {
                        foreach (Transform t in ddSystem.stageCtrl.cur_stage.other_layer)
                        {
                            if (t.name.Contains("character_phantom"))
                            {
                                t.gameObject.SetActive(true);
                            }
                        }
                    }
                    else
                        item.Owner = owner;
                }
            }
            foreach (Transform entityAI in ddSystem.stageCtrl.cur_stage.hero_layer)
            {
                entityAI.SendMessage("ResetOwner", SendMessageOptions.DontRequireReceiver);
            }
            foreach (Transform other in ddSystem.stageCtrl.cur_stage.props_layer)
            {
                other.SendMessage("ResetOwner", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Destroys every held child except equipment and resets money, and also soul unless
        /// isClearSoul is false. The soul UI is redrawn either way. All four collections and the
        /// selection are then cleared.
        /// </summary>
        public void CleanBag(bool isClearSoul = true)
        {
            if (owner == null)
            {
                return;
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                if (!transform.GetChild(i).gameObject.GetComponent<Equipment>())
                {
                    Item item = transform.GetChild(i).gameObject.GetComponent<Item>();
                    if (item != null) item.DestorySelf();
                }
            }
            m_money = 0;
            UpdateMoney();
            if (isClearSoul) m_soul = 0;
            UpdateSoul(m_soul);
            passive_props.Clear();
            common_stack.Clear();
            item_list.Clear();
            item_stack.Clear();
            CurIndex = 0;
            if (owner.IsOwner)
                UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem(GetShowItemList(), item_stack);
        }

        /// <summary>
        /// Party-mode reset that leaves money and soul untouched. After the held non-equipment
        /// children are destroyed, props this hero owns in the stage's props layer, such as Elf
        /// props, go back to the item layer as pickups. Their effect and collider are restored, and
        /// their position sync uses a 0.5 second lerp.
        /// </summary>
        public void CleanBagPartyMode()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                if (!transform.GetChild(i).gameObject.GetComponent<Equipment>())
                {
                    Item item = transform.GetChild(i).gameObject.GetComponent<Item>();
                    item.DestorySelf();
                }
            }
            passive_props.Clear();
            common_stack.Clear();
            item_list.Clear();
            item_stack.Clear();
            foreach (Transform bagChild in ddSystem.stageCtrl.cur_stage.props_layer)
            {
                Props props = bagChild.GetComponent<Props>();
                if (null != props && owner == props.Owner)
                {
                    props.Discard();
                    props.transform.parent = ddSystem.stageCtrl.cur_stage.item_layer;
                    ItemCollideConfirmPickup itemColliderConfirm = props.GetComponentInChildren<ItemCollideConfirmPickup>();
                    if (itemColliderConfirm != null)
                    {
                        itemColliderConfirm.resetTimer();
                    }
                    if (props.transform.Find("item_effect") != null)
                    {
                        props.transform.Find("item_effect").gameObject.SetActive(true);
                    }
                    if (props.transform.Find("shadow") != null)
                    {
                        props.transform.Find("shadow").GetComponent<BoxCollider2D>().enabled = true;
                    }
                    props.ResetSyncPosUsingLerpTimer = 0.5f;
                }
            }
            // Summoned monsters whose master has this owner's name, and ghost armours owned by
            // this owner, are detached and then destroyed through the die sequence. Heroes are
            // skipped.
            foreach (Transform entityAI in ddSystem.stageCtrl.cur_stage.hero_layer)
            {
                if (!entityAI.GetComponent<Hero>())
                {
                    bool hadClearDestory = false;
                    if (entityAI.GetComponent<AI_CharacterSummon_Monster>())
                    {
                        AI_CharacterSummon_Monster ai = entityAI.GetComponent<AI_CharacterSummon_Monster>();
                        if (owner.name == ai.master.name)
                        {
                            ai.ChangeOwnerToNull();
                            hadClearDestory = true;
                        }
                    }
                    else if (entityAI.GetComponent<GhostArmourBase>())
                    {
                        GhostArmourBase ai = entityAI.GetComponent<GhostArmourBase>();
                        if (owner.name == ai.owner.name)
                        {
                            ai.ClearSelfFromSub();
                            hadClearDestory = true;
                        }
                    }
                    if (hadClearDestory)
                    {
                        StartCoroutine(DestoyBreakableEntityPVP(entityAI));
                    }
                }
            }
            UIMgr.Instance.gameUI.GetCharacterStatus(owner.name).UpdateBagItem_Other(item_list, item_stack);
        }

        /// <summary>
        /// Plays "die" and waits 1.1 seconds for it to run. It then breaks the entity if it is a
        /// BreakableEntity and schedules its destruction 2 seconds later.
        /// </summary>
        private IEnumerator DestoyBreakableEntityPVP(Transform t)
        {
            t.GetComponent<Animator>().Play("die");
            yield return new WaitForSeconds(1.1f);
            if (t.GetComponent<BreakableEntity>())
            {
                t.GetComponent<BreakableEntity>().Break(1, common_prop_max_num);
            }
            t.GetComponent<Entity>().DestroySelfDelay(2f);
        }

        /// <summary>
        /// Returns an item to the stage's item layer. Only the master client runs DropEntity.Drop
        /// at the owner's position, unless isStay is set. The pickup timer, the ground highlight
        /// and the shadow collider are all restored, undoing what PickupItem switched off.
        /// </summary>
        [DoNotRename]
        void DropItem(Item item, bool isStay = false)
        {
            item.Discard();
            item.transform.parent = ddSystem.stageCtrl.cur_stage.item_layer;
            if (!isStay && PhotonNetwork.IsMasterClient)
            {
                item.GetComponent<DropEntity>().Drop(owner.transform.localPosition);
            }
            ItemCollideConfirmPickup itemColliderConfirm = item.GetComponentInChildren<ItemCollideConfirmPickup>();
            if (itemColliderConfirm != null)
            {
                itemColliderConfirm.resetTimer();
            }
            if (item.transform.Find("item_effect") != null)
            {
                item.transform.Find("item_effect").gameObject.SetActive(true);
            }
            if (item.transform.Find("shadow") != null)
            {
                item.transform.Find("shadow").GetComponent<BoxCollider2D>().enabled = true;
            }
        }

        /// <summary>
        /// Only the owning hero's client sends the removal, and every client runs RpcRemoveProps.
        /// </summary>
        public void RemoveProps(Props props)
        {
            if (owner.IsOwner)
                photonView.RPC("RpcRemoveProps", RpcTarget.All, new object[] { props.NetId });
        }

        public void DestroyBag()
        {
        }

        /// <summary>
        /// Returns the first unused child, in sibling order, whose itemName matches, or null.
        /// </summary>
        Item getItemInBagByName(string name)
        {
            Item item = null;
            for (int i = 0; i < transform.childCount; i++)
            {
                Item it = transform.GetChild(i).GetComponent<Item>();
                if (!it.IsUsed && it.itemName.Equals(name))
                {
                    item = it;
                    break;
                }
            }
            return item;
        }

        /// <summary>
        /// Searches from the last child backwards. Since Unity appends a newly parented object as
        /// the last sibling, this finds the most recently parented unused copy.
        /// </summary>
        Item getItemInBagByNameReverse(string name)
        {
            Item item = null;
            for (int i = transform.childCount - 1; i >= 0; --i)
            {
                Item it = transform.GetChild(i).GetComponent<Item>();
                if (!it.IsUsed && it.itemName.Equals(name))
                {
                    item = it;
                    break;
                }
            }
            return item;
        }

        Props GetPassPropsByName(string name)
        {
            foreach (Props p in passive_props)
            {
                if (p.itemName.Equals(name))
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first non-null passive prop whose treasure_category equals the given type,
        /// or null.
        /// </summary>
        public Item GetTreasureByType(Props.TreasureCategory type)
        {
            for (int i = 0; i < passive_props.Count; i++)
            {
                if (passive_props[i] != null && passive_props[i].treasure_category == type)
                {
                    return passive_props[i];
                }
            }
            return null;
        }

        public Item GetElfByType(Props.ElfCategory type)
        {
            for (int i = 0; i < passive_props.Count; i++)
            {
                if (passive_props[i] != null && passive_props[i].elf_category == type)
                {
                    return passive_props[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Maps each held name to a number. Common passive props give their category stack count,
        /// other passive props give GetLevel, stacked items give their item_stack count, and
        /// unstacked items are counted per list entry, so two identical unstacked items give 2. A
        /// later same-name passive prop overwrites an earlier value.
        /// </summary>
        public Dictionary<string, int> GetAllItemList()
        {
            Dictionary<string, int> dict = new Dictionary<string, int>();
            foreach (Props props in passive_props)
            {
                if (props == null)
                {
                    continue;
                }
                if (props.props_type == Props.PropsType.Passive && props.passive_type == Props.PassiveType.Common && common_stack.ContainsKey(props.common_category))
                {
                    if (dict.ContainsKey(props.itemName))
                    {
                        dict[props.itemName] = common_stack[props.common_category];
                    }
                    else
                    {
                        dict.Add(props.itemName, common_stack[props.common_category]);
                    }
                }
                else
                {
                    if (dict.ContainsKey(props.itemName))
                    {
                        dict[props.itemName] = props.GetLevel();
                    }
                    else
                    {
                        dict.Add(props.itemName, props.GetLevel());
                    }
                }
            }

            foreach (Item item in item_list)
            {
                if (item == null)
                {
                    continue;
                }
                if (item_stack.ContainsKey(item.itemName))
                {
                    if (dict.ContainsKey(item.itemName))
                    {
                        dict[item.itemName] = item_stack[item.itemName];
                    }
                    else
                    {
                        dict.Add(item.itemName, item_stack[item.itemName]);
                    }
                }
                else
                {
                    if (dict.ContainsKey(item.itemName))
                    {
                        dict[item.itemName]++;
                    }
                    else
                    {
                        dict.Add(item.itemName, 1);
                    }
                }
            }

            return dict;
        }
        #endregion
    }
}

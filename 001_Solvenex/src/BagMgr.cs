/*
 * Keeps a registry of per-player BagSystem components keyed by network id, and forwards pick-up,
 * use, discard and item-cycling calls to the bag of the given player. One AddPlayer overload
 * spawns a bag over Photon and the other records a bag in the dictionary, so lookups only succeed
 * after that local registration. Other methods sweep all registered bags to clean them, reset soul
 * state or change prop ownership at stage changes, game over and return to lobby. Before a stage
 * load, ElfPropsToNextScenePre parks owned props and teammates under two child layers of this
 * object. ElfPropsToNextSceneAfter must run afterwards to move them into the new stage and place
 * them at its entrance.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using OPS.Obfuscator.Attribute;
using UnityEngine;
using static Photon.Pun.PhotonNetwork;

namespace Solvenex
{
    /// <summary>
    /// manage player bags
    /// </summary>
    public class BagMgr : MonoBehaviour
    {
        /// <summary>
        /// Filled in Start from the first entry of three NpcDialogCtrl lists, so they are null
        /// until Start has run; NonSerialized keeps them out of the inspector and saved scene data.
        /// </summary>
        [NonSerialized]
        public DictionaryOfGameLanguageAndString bagFullDialog,   //背包已满的提示
                                                 commonPropFullDialog, //放入不属于宝物类道具的提示
                                                 treaturePropHadDialog;//拥有同等宝物，无法放入宝物类道具

        /// <summary>
        /// [key:network_id, value:bag_data]
        /// </summary>
        Dictionary<int, BagSystem> bag_list;

        /// <summary>
        /// 场景道具存放层
        /// </summary>
        Transform temp_props_layer,
                  temp_teammate_layer;

        /// <summary>
        /// Only the prefab's name is used, as the key passed to PhotonNetwork.Instantiate, so the
        /// prefab must be loadable under that name by Photon's prefab pool.
        /// </summary>
        public GameObject bagSystem_prefab;

        /// <summary>
        /// 获取包裹数量
        /// </summary>
        public int GetBagLsitCount
        {
            get
            {
                // bag_list is created in Start, so reading this before Start throws a
                // NullReferenceException.
                return bag_list.Count;
            }
        }

        void Start()
        {
            // Because the dictionary is created here, any method that touches bag_list without a
            // null check fails if called before Start; only ClearAllBag and the two
            // ChangeAllBagItemOwner methods guard against that.
            bag_list = new Dictionary<int, BagSystem>();

            // Transform.Find looks only at direct children by name, so both holding layers must be
            // immediate children of this object, or they stay null and the loops over them later
            // throw.
            temp_props_layer = transform.Find("temp_props_layer");
            temp_teammate_layer = transform.Find("temp_teammate_layer");

            //字典内容初始化，从NpcDialogCtrl中获取3项提示文本
            bagFullDialog = NpcDialogCtrl.Instance.bag_full_dialog[0];
            commonPropFullDialog = NpcDialogCtrl.Instance.can_take_dialog[0];
            treaturePropHadDialog = NpcDialogCtrl.Instance.had_item_dialog[0];
        }

        /// <summary>
        /// 添加玩家
        /// </summary>
        /// <param name="player_id">必须用 int 类型 没发送过去</param>
        public void AddPlayer(int player_id)
        {
            //实例化一个EntityToken用于存储bag初始化所需要的数据
            EntityToken initData = new EntityToken();
            //存储对象对应玩家id
            initData.sync_view_id = player_id;

            //bag坐标初始化
            Vector3 position = transform.localPosition;
            // The int overload of Random.Range excludes its upper bound, so the spawn height rises
            // by a whole number from 0 to 9, spreading bags that are spawned at the same moment.
            position.y += UnityEngine.Random.Range(0, 10);
            //将包裹生成
            PhotonNetwork.Instantiate(bagSystem_prefab.name, position, Quaternion.identity, 0, initData.data);
        }
        /// <summary>
        /// 本地添加玩家
        /// </summary>
        /// <param name="player_id">Player identifier.</param>
        /// <param name="bag">Bag.</param>
        public void AddPlayer(int player_id, BagSystem bag)
        {
            // Dictionary.Add throws an ArgumentException when player_id is already present, so an
            // id can be recorded only once until DeleteBag or ClearBagList removes it.
            bag_list.Add(player_id, bag);
        }

        /// <summary>
        /// 玩家背包查询
        /// </summary>
        /// <param name="player_id">Player identifier.</param>
        public bool IsHadBag(int player_id)
        {
            return bag_list.ContainsKey(player_id);
        }

        /// <summary>
        /// 清空没有持有者的背包
        /// </summary>
        public void DeleteEmptyBag()
        {
            foreach (BagSystem bag in bag_list.Values)
            {
                // Only bags with no owner are emptied, always with CleanBag(true); owned bags are
                // left as they are.
                if (bag.owner == null)
                {
                    bag.CleanBag(true);
                }
            }
        }

        /// <summary>
        /// 清空背包列表中的数据
        /// </summary>
        public void ClearBagList()
        {
            Debug.LogWarning("ClearBagList");

            foreach (BagSystem bag in bag_list.Values)
            {
                // A destroyed Unity object compares equal to null, so entries whose bag object is
                // already gone are skipped instead of being dereferenced.
                if (null == bag)
                {
                    continue;
                }

                // PhotonNetwork.Destroy is issued only for bags this client controls; bags of
                // other clients are not destroyed here, yet their entries are still dropped by the
                // Clear below.
                if (bag.photonView.IsMine)
                {
                    PhotonNetwork.Destroy(bag.gameObject);
                }
            }
            bag_list.Clear();
        }

        /// <summary>
        /// 身上背负包裹的人死亡后，清空背包，使僵尸状态及宝物状态复原
        /// </summary>
        /// <param name="ownHero"></param>
        public void ClearBagListPartyMode(Hero ownHero)
        {
            foreach (BagSystem bag in bag_list.Values)
            {
                // Matching is by reference, so only bags carried by this exact hero are reset; a
                // null ownHero would match every unowned bag.
                if (bag.owner == ownHero)
                {
                    bag.CleanBagPartyMode();
                }
            }
        }

        /// <summary>
        /// 删除背包
        /// </summary>
        /// <param name="player_id">Player identifier.</param>
        public void DeleteBag(int player_id)
        {
            // Unknown ids are ignored. DestroyBag runs before the entry is removed, so the bag is
            // still in the dictionary during that call.
            if (bag_list.ContainsKey(player_id))
            {
                bag_list[player_id].DestroyBag();
                bag_list.Remove(player_id);
            }
        }

        /// <summary>
        /// 转换到下个关卡需要调用
        /// </summary>
        public void ClearAllBag(bool isClearSoul = true)
        {
            // Guard for calls made before Start has created the dictionary.
            if (bag_list == null)
            {
                return;
            }

            foreach (BagSystem bag in bag_list.Values)
            {
                if (null != bag)
                {
                    // isClearSoul is passed straight through; its default of true matches the
                    // value DeleteEmptyBag uses.
                    bag.CleanBag(isClearSoul);
                }
            }
        }

        /// <summary>
        /// GameOver时调用
        /// </summary>
        public void ChangeAllBagItemOwnerToNull()
        {
            if (bag_list == null)
            {
                return;
            }

            foreach (BagSystem bag in bag_list.Values)
            {
                // Entries are not null-checked here, so a destroyed bag still in the dictionary
                // makes this loop throw.
                bag.ChangePassPropsOwnerToNull();
            }

            // Iterating a Transform visits its direct children. DontRequireReceiver lets parked
            // objects without a ChangeOwnerToNull method pass silently, and both holding layers
            // are swept because ElfPropsToNextScenePre may have parked objects in either.
            foreach (Transform item in temp_teammate_layer)
            {
                item.SendMessage("ChangeOwnerToNull", SendMessageOptions.DontRequireReceiver);
            }

            foreach (Transform item in temp_props_layer)
            {
                item.SendMessage("ChangeOwnerToNull", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// 退至大厅时调用
        /// </summary>
        public void ChangeAllBagItemOwnerToBagOwner()
        {
            if (bag_list == null)
            {
                return;
            }

            foreach (BagSystem bag in bag_list.Values)
            {
                bag.ChangePassPropsOwnerToBagOwner();
            }

            // Only the teammate holding layer receives ResetOwner; props parked in the props layer
            // are not messaged here.
            foreach (Transform item in temp_teammate_layer)
            {
                item.SendMessage("ResetOwner", SendMessageOptions.DontRequireReceiver);
            }
        }

        #region Interactive props

        /// <summary>
        /// 拾取道具
        /// </summary>
        /// <param name="player_id">Player identifier.</param>
        /// <param name="item">Item.</param>
        public void PickUpItem(int player_id, Item item, bool isSetToCur = true)
        {
            // Every method in this region indexes bag_list directly, so an unregistered player_id
            // throws KeyNotFoundException; call IsHadBag first when the bag may be absent.
            bag_list[player_id].PickupItem(item, isSetToCur);
        }

        /// <summary>
        /// 拾取检查
        /// </summary>
        /// <returns>The item check.</returns>
        /// <param name="player_id">Player identifier.</param>
        /// <param name="item">Item.</param>
        public bool PickUpCheck(int player_id, Item item)
        {
            return bag_list[player_id].PickupCheck(item);
        }

        /// <summary>
        /// using item
        /// </summary>
        /// <returns>The item.</returns>
        /// <param name="player_id">Player identifier.</param>
        public int UseItem(int player_id, int seed)
        {
            // This overload returns the bag's int result; the one below also takes net_id, passes
            // both values on and returns nothing.
            return bag_list[player_id].UseItem(seed);
        }

        /// <summary>
        /// local player using item
        /// </summary>
        /// <param name="player_id">Player identifier.</param>
        [DoNotRename]
        public void UseItem(int player_id, int net_id, int seed)
        {
            bag_list[player_id].UseItem(net_id, seed);
        }

        /// <summary>
        /// 丢弃道具
        /// </summary>
        /// <returns>The item.</returns>
        /// <param name="player_id">Player identifier.</param>
        public int DiscardItem(int player_id)
        {
            return bag_list[player_id].DiscardItem();
        }

        /// <summary>
        /// 丢弃道具
        /// </summary>
        /// <param name="player_id">Player identifier.</param>
        public void DiscardItem(int player_id, int net_id)
        {
            bag_list[player_id].DiscardItem(net_id);
        }

        /// <summary>
        /// 设置下一个使用的道具
        /// </summary>
        /// <param name="player_id">Player identifier.</param>
        public void NextBagItem(int player_id)
        {
            bag_list[player_id].NextItem();
        }

        /// <summary>
        /// 设置上一个使用的道具
        /// </summary>
        /// <param name="player_id">Player identifier.</param>
        public void PreBagItem(int player_id)
        {
            bag_list[player_id].PreItem();
        }

        #endregion

        /// <summary>
        /// 获取玩家包裹脚本
        /// </summary>
        /// <param name="net_id"></param>
        /// <returns></returns>
        public BagSystem GetBagSystem(int net_id)
        {
            // Unlike the forwarding methods above, a missing id is logged as an error and null is
            // returned, so callers must check the result.
            if (bag_list.ContainsKey(net_id))
            {
                return bag_list[net_id];
            }
            else
            {
                Debug.LogError("Empty bag");
                return null;
            }
        }

        public void InitSoul()
        {
            foreach (BagSystem bag in bag_list.Values)
            {
                // Runs on every registered bag, including bags controlled by other clients.
                bag.InitSoul();
            }
        }

        /// <summary>
        /// 获取当前角色的装备属性
        /// </summary>
        /// <param name="player_id"></param>
        /// <param name="attrType"></param>
        /// <returns></returns>
        public int GetValueForAttrType(int player_id, Equipment.EquipAttributeType attrType)
        {
            // A player without a bag yields 0 for any attribute instead of throwing.
            if (bag_list.ContainsKey(player_id))
            {
                return bag_list[player_id].getValueForAttrType(attrType);
            }
            return 0;
        }

        /// <summary>
        /// 判断是否已经有指定对象
        /// </summary>
        /// <param name="item_name"></param>
        public Item IsHadItemInAllBag(string item_name)
        {
            Item item = null;
            // The loop does not stop at the first match, so when several bags hold a child with
            // this name, the one from the bag enumerated last wins; null is returned when none
            // matches. Transform.Find checks direct children by name, or follows a slash-separated
            // path.
            foreach (BagSystem bag in bag_list.Values)
            {
                if (bag.transform.Find(item_name) != null)
                {
                    item = bag.transform.Find(item_name).GetComponent<Item>();
                }
            }

            return item;
        }

        //每个关卡加载前暂时占用BagMgr上的道具列表层，用于挪至下一个场景
        List<Transform> propsList;
        /// <summary>
        /// These two lists carry objects from ElfPropsToNextScenePre to ElfPropsToNextSceneAfter;
        /// After reads them without a null check, so Pre must run first.
        /// </summary>
        List<Transform> teammateList;
        /// <summary>
        /// 战斗场景加载前，检测并暂时挪出小精灵身上的道具
        /// </summary>
        public void ElfPropsToNextScenePre()
        {
            if (propsList == null)
            {
                propsList = new List<Transform>();
            }

            if (teammateList == null)
            {
                teammateList = new List<Transform>();
            }

            propsList.Clear();
            teammateList.Clear();

            // Here the DDSystem comes from this object's parent, whereas the After step finds it
            // through the object named system.
            DDSystem dd = transform.parent.GetComponent<DDSystem>();

            // Returning here after the Clear calls leaves both lists empty, so a later After call
            // moves nothing.
            if (dd == null)
            {
                return;
            }

            if (dd.stageCtrl.cur_stage == null)
            {
                return;
            }

            // Reparenting removes a child from props_layer and shifts the later children down, so
            // index advances only when a child is left in place. With children A (owned), B
            // (unowned), C (owned): pass 0 moves A, pass 1 reads B at 0 and keeps it, raising
            // index to 1, pass 2 moves C from index 1.
            int index = 0;
            int childCount = dd.stageCtrl.cur_stage.props_layer.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform prop = dd.stageCtrl.cur_stage.props_layer.GetChild(index);
                if (prop != null)
                {
                    // The owner comes from Item.Owner, or from GhostArmourBase.owner when there is
                    // no Item; a child with neither component, or with no owner, stays in the
                    // stage.
                    Hero h = null;
                    Item item = prop.GetComponent<Item>();
                    if (item == null)
                    {
                        GhostArmourBase ghost = prop.GetComponent<GhostArmourBase>();
                        if (ghost != null)
                        {
                            h = ghost.owner;
                        }
                    }
                    else
                    {
                        h = item.Owner;
                    }

                    if (h == null)
                    {
                        index++;
                        continue;
                    }

                    // Parenting under temp_props_layer, a child of this object, takes the prop out
                    // of the stage hierarchy before the next stage is loaded.
                    prop.parent = temp_props_layer;
                    propsList.Add(prop);
                }
            }

            // Same index technique for heroes: every hero_layer child without a ScareCrow
            // component is parked in temp_teammate_layer, while ScareCrow children stay and push
            // index forward.
            index = 0;
            childCount = dd.stageCtrl.cur_stage.hero_layer.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform teammate = dd.stageCtrl.cur_stage.hero_layer.GetChild(index);
                if (teammate != null)
                {
                    if (teammate.GetComponent<ScareCrow>() == null)
                    {
                        teammate.parent = temp_teammate_layer;
                        teammateList.Add(teammate);
                    }
                    else
                    {
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// 战斗场景加载后，将小精灵身上的道具放回当前关卡的道具列表层中
        /// </summary>
        public void ElfPropsToNextSceneAfter()
        {
            // The stage controller must already point at the newly loaded stage, since every
            // parked object is reparented into cur_stage's layers.
            DDSystem dd = GameObject.Find("system").GetComponent<DDSystem>();

            // propsList is null if ElfPropsToNextScenePre never ran, and this line then throws.
            int propsCount = propsList.Count;
            for (int i = 0; i < propsCount; i++)
            {
                Transform prop = propsList[i];
                prop.parent = dd.stageCtrl.cur_stage.props_layer;

                // The prop is reparented before its owner is checked, so a prop whose owner was
                // cleared since the Pre step joins the new stage but keeps its old position.
                Hero h = null;
                Item item = prop.GetComponent<Item>();
                if (item == null)
                {
                    GhostArmourBase ghost = prop.GetComponent<GhostArmourBase>();
                    if (ghost != null)
                    {
                        h = ghost.owner;
                    }
                }
                else
                {
                    h = item.Owner;
                }

                if (h == null)
                {
                    continue;
                }

                // With no activated stage way, the prop goes beside the entry way, offset against
                // its inputToMove direction: an entry at (10, 4) with LEFT gives (12.5, 4), with
                // UP gives (10, 2.5). Otherwise it is put exactly on the last activated way; any
                // other direction value leaves the offset at zero.
                if (dd.stageCtrl.cur_stage.lasted_activated_stageWay == null)
                {
                    StageWay wayIn = dd.stageCtrl.cur_stage.entry_way;
                    Vector3 posInv = Vector3.zero;
                    switch (wayIn.inputToMove)
                    {
                        case DIR.LEFT:
                            posInv.x += 2.5f;
                            break;
                        case DIR.RIGHT:
                            posInv.x -= 2.5f;
                            break;
                        case DIR.DOWN:
                            posInv.y += 1.5f;
                            break;
                        case DIR.UP:
                            posInv.y -= 1.5f;
                            break;
                    }
                    prop.position = wayIn.transform.position + posInv;
                }
                else
                {
                    prop.position = dd.stageCtrl.cur_stage.lasted_activated_stageWay.transform.position;
                }
            }

            int heroCount = teammateList.Count;
            for (int i = 0; i < heroCount; i++)
            {
                Transform teammate = teammateList[i];
                //添加这个判断是因为判断的物体有时会意外被释放掉
                if (null == teammate)
                {
                    continue;
                }

                teammate.parent = dd.stageCtrl.cur_stage.hero_layer;

                // Teammates use smaller offsets than props, 2 across and 1.3 up or down, so an
                // entry at (10, 4) with RIGHT places them at (8, 4) while props land at (7.5, 4).
                if (dd.stageCtrl.cur_stage.lasted_activated_stageWay == null)
                {
                    StageWay wayIn = dd.stageCtrl.cur_stage.entry_way;
                    Vector3 posInv = Vector3.zero;
                    switch (wayIn.inputToMove)
                    {
                        case DIR.LEFT:
                            posInv.x += 2f;
                            break;
                        case DIR.RIGHT:
                            posInv.x -= 2f;
                            break;
                        case DIR.DOWN:
                            posInv.y += 1.3f;
                            break;
                        case DIR.UP:
                            posInv.y -= 1.3f;
                            break;
                    }
                    teammate.position = wayIn.transform.position + posInv;
                }
                else
                {
                    teammate.position = dd.stageCtrl.cur_stage.lasted_activated_stageWay.transform.position;
                }

                // Each moved teammate that has an Entity is turned to match dd.heros[0], so that
                // list must hold at least one hero.
                Entity e = teammate.GetComponent<Entity>();
                if (e != null)
                {
                    e.changeDir(dd.heros[0].getDir());
                }
            }

            // Heroes still under the previous stage's hero_layer are also brought across, with the
            // same index handling for ScareCrow children and the same placement rules.
            GameObject LastStageObj = dd.stageCtrl.LastStageObj;
            if (LastStageObj != null)
            {
                GameStage stage = LastStageObj.GetComponent<GameStage>();
                if (stage != null)
                {
                    int index = 0;
                    heroCount = stage.hero_layer.childCount;
                    for (int i = 0; i < heroCount; i++)
                    {
                        // Unlike the earlier loops there is no null check here; GetChild throws
                        // rather than returning null when index is out of range.
                        Transform teammate = stage.hero_layer.GetChild(index);
                        //添加这个判断是因为lambda关卡结束后！会存在未知怪物有问题。
                        if (teammate.GetComponent<ScareCrow>() != null)
                        {
                            index++;
                            continue;
                        }
                        teammate.parent = dd.stageCtrl.cur_stage.hero_layer;

                        if (dd.stageCtrl.cur_stage.lasted_activated_stageWay == null)
                        {
                            StageWay wayIn = dd.stageCtrl.cur_stage.entry_way;
                            Vector3 posInv = Vector3.zero;
                            switch (wayIn.inputToMove)
                            {
                                case DIR.LEFT:
                                    posInv.x += 2f;
                                    break;
                                case DIR.RIGHT:
                                    posInv.x -= 2f;
                                    break;
                                case DIR.DOWN:
                                    posInv.y += 1.3f;
                                    break;
                                case DIR.UP:
                                    posInv.y -= 1.3f;
                                    break;
                            }
                            teammate.position = wayIn.transform.position + posInv;
                        }
                        else
                        {
                            teammate.position = dd.stageCtrl.cur_stage.lasted_activated_stageWay.transform.position;
                        }

                        Entity e = teammate.GetComponent<Entity>();
                        if (e != null)
                        {
                            e.changeDir(dd.heros[0].getDir());
                        }
                    }
                }
            }
        }
    }
}

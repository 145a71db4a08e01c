/*
 * Fills one shop slot with a for-sale item, chosen by a seed derived from the slot's name. Awake
 * builds that name. On the master, Update waits until the view is active (and, in PVP, until the
 * PVP mode is initialised), then calls Init for a weighted random item or BornEquip for a fixed
 * weapon or armor slot. Each roll saves and restores Unity's global random state. Every client
 * polls for the child Item to display its price. On destroy, a child item is detached and
 * network-destroyed by its owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using OPS.Obfuscator.Attribute;

namespace Solvenex {
    public class ShopItemPedestal : MonoBehaviourPun {

        /// <summary>
        /// Category weights for Init's roll, compared in this order: potion, equipment, passive
        /// props, supply, active props. With these defaults they sum to 190.
        /// </summary>
        public int Potion_prob = 40;
        public int equip_prob = 30;
        public int props_prob = 30;
        public int supply_prob = 50;
        public int act_props_prob = 40;

        public int supply_num = 5;//补给数量
        /// <summary>
        /// Sub-weights for passive props, compared in this order: common, elf, treasure. With these
        /// defaults they sum to 80.
        /// </summary>
        public int common_item_prop = 35;
        public int elf_item_prop = 20;
        public int treasure_item_prop = 25;

        private DDSystem ddSystem;

        /// <summary>
        /// Keeps Update from starting generation more than once.
        /// </summary>
        [NonSerialized]
        public bool isStart;
        public TextMesh priceText;

        [NonSerialized]
        public int isInsuranceForEquip;//是否为保险箱装备 1：武器2：防具

        private void Awake() {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // Includes the parent's name, so the pedestal must have a parent when it wakes. This
            // name keys both the seed and the saved chest state.
            name = name + "_" + transform.parent.name +"_" +transform.GetSiblingIndex().ToString() + "_" + ddSystem.stageCtrl.level.ToString() + "_" + ddSystem.stageCtrl.stageIndex.ToString();

        }

        private void Start() {
            if(null == ddSystem) {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            StartCoroutine(CheckIsHadSetPrice());
        }

        /// <summary>
        /// Polls every 0.1 s until an Item child exists, then shows its price. This covers clients
        /// that do not run Init themselves.
        /// </summary>
        private IEnumerator CheckIsHadSetPrice () {
            Item item;
            do {
                yield return new WaitForSeconds(0.1f);
                item = GetComponentInChildren<Item>();
            } while (null == item);
            priceText.text = "$" + item.price.ToString();
        }

        

        private void Update() {
            if (isStart == false && PhotonNetwork.IsMasterClient && 
                photonView.isActived) {
                // In PVP the start waits for the PVP mode to exist and be initialised, because
                // Init and BornEquip read item pools from it.
                if (ddSystem.pvpMgr.getIsPVPMode) {
                    if (null != ddSystem.pvpMgr.pvpMode && ddSystem.pvpMgr.pvpMode.IsInit) {
                        isStart = true;
                        if (isInsuranceForEquip == 0) {
                            Init();
                        } else {
                            if (1 == isInsuranceForEquip) {
                                BornEquip(Equipment.EquipType.WEAPON);
                            } else {
                                BornEquip(Equipment.EquipType.ARMOR);
                            }
                        }
                    }
                } else {
                    isStart = true;
                    if (isInsuranceForEquip == 0) {
                        Init();
                    } else {
                        if (1 == isInsuranceForEquip) {
                            BornEquip(Equipment.EquipType.WEAPON);
                        } else {
                            BornEquip(Equipment.EquipType.ARMOR);
                        }
                    }
                }
            }
        }

        private void Init() {
            //在执行随机前先保存默认随机seed，执行随机之后再恢复随机种子
            UnityEngine.Random.State last_random = UnityEngine.Random.state;
            int syncSeed = ddSystem.GetSyncSeed(name);
            UnityEngine.Random.InitState(syncSeed);
            bool is_continue = true;
            bool isPVP = ddSystem.pvpMgr.getIsPVPMode;
            //这里读档还原随机过的物品数据
            if (GameSettingMgr.singleton.isLoadProfile && 
                !ddSystem.profileMgr.profileHolder.GetCurStageChestState(this.name)) {
                //该箱子状态为开启状态则结束init
                UnityEngine.Random.state = last_random;
                return;
            }
            // A single roll picks the category by running thresholds. With the defaults, 0–39
            // gives a potion, 40–69 equipment, 70–99 passive props, 100–149 supply and 150–189
            // active props; for example, 120 gives supply.
            int index = UnityEngine.Random.Range(0, Potion_prob + equip_prob + props_prob + supply_prob+ act_props_prob);
            Item item = null;
            if (index < Potion_prob) {
                if (!isPVP) {
                    item = ddSystem.potionMgr.GetAllPotionByRandom();
                }else {
                    item = ddSystem.pvpMgr.pvpMode.GetPotionByRandom();
                }
            }else if (index < Potion_prob + equip_prob) {
                if (!isPVP) {
                    item = ddSystem.equipMgr.GetEquipmentByConditionRandom(ConditionLevel.StageLevel);
                }else {
                    //有50%几率获得白嘴或是白手
                    if (UnityEngine.Random.Range(0, 100) < 50) {
                        item = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.WEAPON, ConditionLevel.StageLevel);
                    } else {
                        item = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.ARMOR, ConditionLevel.StageLevel);
                    }
                }
            }else if (index < Potion_prob + equip_prob + props_prob) {
                if (!isPVP) {
                    // Second seeded roll for the passive prop kind: 0–34 common, 35–54 elf, 55–79
                    // treasure with the defaults.
                    int prop_index = UnityEngine.Random.Range(0, common_item_prop + elf_item_prop + treasure_item_prop);
                    if (prop_index < common_item_prop) {
                        item = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Common, ConditionLevel.StageIndex);
                    } else if (prop_index < common_item_prop + elf_item_prop) {
                        item = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Elf, ConditionLevel.StageIndex);
                    } else {
                        item = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Treasure, ConditionLevel.StageIndex);
                    }
                }
                else {
                    int prop_index = UnityEngine.Random.Range(0, common_item_prop + elf_item_prop + treasure_item_prop);
                    if (prop_index < common_item_prop) {
                        item = ddSystem.pvpMgr.pvpMode.GetPassPropsByConditonRandom(Props.PassiveType.Common);
                    }
                    else if (prop_index < common_item_prop + elf_item_prop) {
                        item = ddSystem.pvpMgr.pvpMode.GetPassPropsByConditonRandom(Props.PassiveType.Elf);
                    }
                    else {
                        item = ddSystem.pvpMgr.pvpMode.GetPassPropsByConditonRandom(Props.PassiveType.Treasure);
                    }
                }
            }else if (index < Potion_prob + equip_prob + props_prob + supply_prob) {
                // Sells a batch: the supply returned here is the displayed item, and supply_num -
                // 1 extra copies are instantiated as hidden stock. With 5, that makes 4 copies
                // plus the shown one.
                item = ddSystem.supplyMgr.getSupplyColneByRandom();
                //这里是批量购买
                is_continue = false;
                for (int i = 0; i < supply_num - 1; i++) {
                    Item supply = PunGameLobbyCtrl.InstantiateMasterObject(item.name, new Vector3(50, 50, 0), Quaternion.identity, 0, null).GetComponent<Item>();
                    supply.transform.name = supply.transform.name.Replace("(Clone)", "");
                    supply.gameObject.SetActive(true);
                    supply.transform.parent = transform;
                    supply.transform.localPosition = new Vector3(100, 100, 100);
                    supply.IsForSale = true;
                    supply.ParentId = photonView.ViewID;
                }
            }else {
                //这里是批量购买
                is_continue = false;
                List<Props> props_list = new List<Props>();
                if (isPVP) {
                    props_list = ddSystem.pvpMgr.pvpMode.GetActivePropsByRandom();
                }else {
                    props_list = ddSystem.propsMgr.GetActivePropsByRandom();
                }
                // All entries but the last become hidden stock under this pedestal, and the last
                // one becomes the displayed item.
                for (int i = 0; i < props_list.Count - 1; i++) {
                    Props props = props_list[i];
                    props.transform.name = props.transform.name.Replace("(Clone)", "");
                    props.gameObject.SetActive(true);
                    props.transform.parent = transform;
                    props.transform.localPosition = new Vector3(100, 100, 100);
                    props.IsForSale = true;
                    props.ParentId = photonView.ViewID;
                }
                if (props_list.Count == 0) {//全部买完了
                    item = null;
                }else {
                    item = props_list[props_list.Count - 1];
                }
            }
            // An empty pool leaves the slot empty. It logs the rolled index and still restores the
            // random state.
            if (null == item) { //没有东西可卖。就不创建了
                Debug.LogError("without item to sale :" + index);
                UnityEngine.Random.state = last_random;
                return;
            }
            // The item carries the seed this pedestal used.
            item.Sync_Seed = syncSeed;
            item.gameObject.SetActive(true);
            item.transform.parent = transform;
            if (is_continue) {
                item.transform.localPosition = new Vector3(0, 0.05f, 0);
            }
            item.IsForSale = true;
            item.ParentId = photonView.ViewID;

            //天命骰子，变价物品随机调整
            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.PriceFluctuation)) {
                // Price fluctuation uses one more seeded roll: 1 doubles the price, 0 halves it
                // rounded down. For example, 15 becomes 30 or 7.
                if (UnityEngine.Random.Range(0, 2) > 0) {
                    item.price = item.price * 2;
                }
                else {
                    item.price = (int)Mathf.Floor(item.price * 0.5f);
                }
            }

            priceText.text = "$" + item.price.ToString();
            UnityEngine.Random.state = last_random;
        }

        /// <summary>
        /// Creates a fixed-type equipment at stage level, with the same seed, skip rule, placement
        /// and price fluctuation as Init. It looks up ddSystem itself before using it.
        /// </summary>
        public void BornEquip(Equipment.EquipType type) {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            UnityEngine.Random.State last_random = UnityEngine.Random.state;
            int syncSeed = ddSystem.GetSyncSeed(this.name);
            UnityEngine.Random.InitState(ddSystem.GetSyncSeed(this.name));
            if (GameSettingMgr.singleton.isLoadProfile && !ddSystem.profileMgr.profileHolder.GetCurStageChestState(this.name)) {
                //该箱子状态为开启状态则结束init
                UnityEngine.Random.state = last_random;
                return;
            }
            Item item = ddSystem.equipMgr.GetEquipmentByConditionRandom(type, ConditionLevel.StageLevel);
            item.Sync_Seed = syncSeed;
            item.gameObject.SetActive(true);
            item.transform.parent = transform;
            item.transform.localPosition = new Vector3(0, 0.05f, 0);
            item.IsForSale = true;
            item.ParentId = photonView.ViewID;
            //天命骰子，变价物品随机调整
            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.PriceFluctuation)) {
                if (UnityEngine.Random.Range(0, 2) > 0) {
                    item.price = item.price * 2;
                }
                else {
                    item.price = (int)Mathf.Floor(item.price * 0.5f);
                }
            }
            priceText.text = "$" + item.price.ToString();
            UnityEngine.Random.state = last_random;
        }

        

        private void OnDestroy() {
            Item item = GetComponentInChildren<Item>();
            if (null != item) {
                // Moving the item to the stage's item layer takes it out of this hierarchy before
                // the pedestal goes away. Only an active item owned by this client is then
                // destroyed over the network. Only the first Item child found is handled.
                item.transform.parent = ddSystem.stageCtrl.cur_stage.item_layer;
                if (item.photonView.isActived && item.photonView.IsMine) {
                    PhotonNetwork.Destroy(item.gameObject);
                }
            }
        }
    }
}

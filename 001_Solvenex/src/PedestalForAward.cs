/*
 * Places one prize item on a pedestal when the level starts. Start gives the pedestal a name built
 * from its sibling index, level and stage index, and derives a seed from that name. Update lets
 * the master client call Init once, waiting for the PvP mode to be ready when PvP is on. Init
 * picks from the weights under that seed, so the same name gives the same pick, and parks the item
 * under the pedestal's noumenon child. RpcFallToGround lets the master send every client a fall
 * animation and a new position.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class PedestalForAward : SceneItem
    {
        /// <summary>
        /// These are relative weights, tested cumulatively in the order equip, common, elf,
        /// treasure, supply, potion. weapon_weight is different: it is out of 100 and splits
        /// equipment between weapons and armor.
        /// </summary>
        public int equip_weight;
        public int passive_common_weight;
        public int passive_treasure_weight;
        public int passive_elf_weight;
        public int supply_weight;
        public int potion_weight;
        public int weapon_weight = 50;

        /// <summary>
        /// Once this is true, Update never calls Init again. Start and ReadIsHadOpenStateOnProfile
        /// also set it when a loaded profile's chest state for this name is false, so no item is
        /// spawned.
        /// </summary>
        private bool isInit;
        
        protected override void Start()
        {
            base.Start();
            if (null == transform.parent)
            {
                // A pedestal without a parent is placed under the stage's other layer.
                transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
            }

            if (isNeedResetName)
            {
                transform.name += "_" + transform.GetSiblingIndex().ToString() 
                                     + "_" + ddSystem.stageCtrl.level.ToString()
                                     + "_" + ddSystem.stageCtrl.stageIndex.ToString();

                // The seed comes from the full name, so it depends on the suffix just added.
                random_seed = ddSystem.GetSyncSeed(transform.name);
            }

            if (GameSettingMgr.singleton.isLoadProfile 
                && ! ddSystem.profileMgr.profileHolder.GetCurStageChestState(transform.name))
            {
                isInit = true;
            }
            
        }

        /// <summary>
        /// Repeats the profile check from Start, for when the profile becomes available later.
        /// </summary>
        public void ReadIsHadOpenStateOnProfile()
        {
            if (GameSettingMgr.singleton.isLoadProfile 
                && !ddSystem.profileMgr.profileHolder.GetCurStageChestState(transform.name))
            {
                isInit = true;
            }
        }
        

        protected override void Update()
        {
            base.Update();
            // The item is spawned only on the master client, and only while the photon view is
            // active.
            if (!isInit && PhotonNetwork.IsMasterClient && photonView.isActived)
            {
                if (ddSystem.pvpMgr.getIsPVPMode)
                {
                    if (ddSystem.pvpMgr.pvpMode != null && ddSystem.pvpMgr.pvpMode.IsInit)
                    {
                        isInit = true;
                        Init();
                    }
                }
                else
                {
                    isInit = true;
                    Init();
                }
            }
        }

        void Init()
        {
            Item item = null;
            
            // The global random state is saved here and restored on both exits, so seeding does
            // not change the sequence other code sees afterwards.
            var cur_random_state = Random.state;
            Random.InitState(random_seed);
            
            int total_weight = (equip_weight + passive_common_weight
                                + passive_elf_weight + passive_treasure_weight
                                + supply_weight + potion_weight);
            // Example: weights equip 10, common 20, elf 0, treasure 5, supply 5, potion 10 sum to
            // 50. A draw of 27 fails the first test and passes 27 < 30, giving a common prop. When
            // every weight is 0, Range(0, 0) returns 0, no test passes, and item stays null.
            int random_weight = Random.Range(0, total_weight);

            bool is_pvp = ddSystem.pvpMgr.getIsPVPMode;
            if (random_weight < equip_weight)
            {
                if (!is_pvp)
                {
                    // Equipment is chosen the same way in both modes. A draw from 0 to 99 below
                    // weapon_weight gives a weapon, so 50 means half weapons.
                    if (Random.Range(0, 100) < weapon_weight)
                    {
                        item = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.WEAPON,
                            ConditionLevel.StageLevel);
                    }
                    else
                    {
                        item = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.ARMOR,
                            ConditionLevel.StageLevel);
                    }
                }
                else
                {
                    if (Random.Range(0, 100) < weapon_weight)
                    {
                        item = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.WEAPON,
                            ConditionLevel.StageLevel);
                    }
                    else
                    {
                        item = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.ARMOR,
                            ConditionLevel.StageLevel);
                    }
                }
            }
            else if (random_weight < (equip_weight + passive_common_weight))
            {
                if (!is_pvp)
                {
                    item = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Common
                        , ConditionLevel.StageIndex);
                }
                else
                {
                    item = ddSystem.pvpMgr.pvpMode.GetPassPropsByConditonRandom(Props.PassiveType.Common);
                }
            }
            
            else if (random_weight < (equip_weight + passive_common_weight + passive_elf_weight))
            {
                if (!is_pvp)
                {
                    item = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Elf
                        , ConditionLevel.StageIndex);
                }
                else
                {
                    item = ddSystem.pvpMgr.pvpMode.GetPassPropsByConditonRandom(Props.PassiveType.Elf);
                }
                
            }
            
            else if (random_weight < (equip_weight + passive_common_weight + passive_elf_weight + passive_treasure_weight))
            {
                if (!is_pvp)
                {
                    item = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Treasure
                        , ConditionLevel.StageIndex);
                }
                else
                {
                    item = ddSystem.pvpMgr.pvpMode.GetPassPropsByConditonRandom(Props.PassiveType.Treasure);
                }
                
            }
            else if (random_weight < (equip_weight + passive_common_weight 
                                              + passive_elf_weight + passive_treasure_weight + supply_weight))
            {
                // The supply prize is always the one named Chicken.
                item = ddSystem.supplyMgr.GetSupplyCloneByName("Chicken");
            }
            else if (random_weight < (equip_weight + passive_common_weight + passive_elf_weight
                                              + passive_treasure_weight + supply_weight + potion_weight))
            {
                if (!is_pvp)
                {
                    item = ddSystem.potionMgr.GetAllPotionByRandom();
                }
                else
                {
                    item = ddSystem.pvpMgr.pvpMode.GetPotionByRandom();
                }
            }

            // With no item, the error logs the draw and the random state is restored before
            // returning.
            if (item == null)
            {
                Debug.LogError("without item to sale :" + random_weight);
                Random.state = cur_random_state;
                return;
            }
            
            item.Sync_Seed = random_seed;
            item.gameObject.SetActive(true);
            // The item sits at the local origin of the noumenon child, is not for sale, and
            // records this view's ID as its parent.
            item.transform.parent = transform.Find("noumenon");
            item.transform.localPosition = Vector3.zero;
            item.IsForSale = false;
            item.ParentId = photonView.ViewID;
            
            Random.state = cur_random_state;
        }
        
        [PunRPC]
        protected void OnEventFallToGround(Vector3 pos)
        {
            var animator = GetComponent<Animator>();
            animator.Play("fall");
            
            StartCoroutine(DelayShow(pos));
        }

        /// <summary>
        /// Only the master broadcasts; on other clients the call does nothing.
        /// </summary>
        public void RpcFallToGround(Vector3 pos)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                photonView.RPC("OnEventFallToGround", RpcTarget.All, pos);
            }
        }

        /// <summary>
        /// Moves the pedestal two frame ends after the fall animation starts.
        /// </summary>
        IEnumerator DelayShow(Vector3 pos)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            this.transform.position = pos;
        }
    }
}

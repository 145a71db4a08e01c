/*
 * Routes monster-kill events to the individual drop systems and looks items up by name across the
 * item managers. It registers with EnemyKilledSub in Awake and removes itself in OnDestroy. Start
 * finds the sibling drop systems under the DDSystem object by child name. Drops are rolled only on
 * the master client and never in PVP mode.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class ItemDropSys : MonoBehaviour, Observer
    {
        [NonSerialized] public EquipmentDropSys equip_dropSys;
        [NonSerialized] public PotionDropSys potion_dropSys;
        [NonSerialized] public CoinDropSys coin_dropSys;
        [NonSerialized] public PropsDropSys props_dropSys;
        [NonSerialized] public SuppliesDropSys supply_dropSys;
        [NonSerialized] public KeyDropSys key_DropSys;

        private DDSystem ddSystem;

        private void Awake()
        {
            EnemyKilledSub.getSingleton().addObserver(this);
        }

        private void Start()
        {
            // The parent must carry DDSystem and have children with exactly these names; a missing
            // child makes Find return null and the GetComponent call throw.
            ddSystem = transform.parent.GetComponent<DDSystem>();
            equip_dropSys = ddSystem.transform.Find("EquipmentDropSys").GetComponent<EquipmentDropSys>();
            potion_dropSys = ddSystem.transform.Find("PotionDropSys").GetComponent<PotionDropSys>();
            coin_dropSys = ddSystem.transform.Find("CoinDropSys").GetComponent<CoinDropSys>();
            props_dropSys = ddSystem.transform.Find("PropsDropSys").GetComponent<PropsDropSys>();
            supply_dropSys = ddSystem.transform.Find("SuppliesDropSys").GetComponent<SuppliesDropSys>();
            key_DropSys = ddSystem.transform.Find("KeyDropSys").GetComponent<KeyDropSys>();
        }

        private void MonsterKilled(MonsterValue mv)
        {
            //PVP模式
            if (ddSystem.pvpMgr.getIsPVPMode)
                return;

            if (ddSystem.stageCtrl.cur_stage == null)
            {
                Debug.LogError("GameStageCtrl current stage is null!!!!");
                return;
            }

            // Only the master client rolls drops; other clients do nothing here.
            if (PhotonNetwork.IsMasterClient)
            {
                equip_dropSys.EnemyKilled(mv);
                potion_dropSys.EnemyKilled(mv);

                // Three separate coin rolls per kill, so up to three coin drops from one monster.
                for (var index = 0; index < 3; index++)
                {
                    coin_dropSys.EnemyKilled(mv);
                }

                supply_dropSys.EnemyKilled(mv);
                props_dropSys.EnemyKilled(mv);
                key_DropSys.EnemyKilled(mv);
            }
        }


        /// <summary>
        /// Searches props, then potions, supplies, coins and finally equipment; the first manager
        /// that returns a non-empty list wins. If no manager knows the name, the result is an empty
        /// list.
        /// </summary>
        public List<Item> GetItemByName(string item_name, int count)
        {
            List<Item> list_result = new List<Item>();

            list_result = ddSystem.propsMgr.GetAllPropsByName(item_name, count);

            //在道具中没找到,继续找药水
            if (list_result.Count == 0)
            {
                list_result = ddSystem.potionMgr.GetAllPotionByName(item_name, count);
            }

            if (list_result.Count == 0)
            {
                list_result = ddSystem.supplyMgr.GetAllSupplyByName(item_name, count);
            }


            if (list_result.Count == 0)
            {
                list_result = ddSystem.coinMgr.GetAllCoinByName(item_name, count);
            }

            if (list_result.Count == 0)
            {
                // Equipment yields at most one clone, whatever count is.
                Item i = ddSystem.equipMgr.getEquipmentCloneAndInit(item_name);
                if (i != null)
                {
                    list_result.Add(i);
                }
            }

            return list_result;
        }
        
        private void OnDestroy()
        {
            ClearSelfFromSub();
        }
        
        public void onNotify(ObEvent obEvent)
        {
            // Other event types are ignored; for MonsterKilled, obj must be a MonsterValue or the
            // cast throws.
            if (obEvent.type == ObEventType.MonsterKilled)
            {
                MonsterValue mv = (MonsterValue) obEvent.obj;
                MonsterKilled(mv);
            }
        }

        public void ClearSelfFromSub()
        {
            EnemyKilledSub.getSingleton().removeObserver(this);
        }
    }
}

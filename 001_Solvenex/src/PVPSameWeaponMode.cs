/*
 * A PVP mode in which all heroes start from one shared equipment pair, picked at random from an
 * inspector list. InitModePara draws the pair index before the base setup.
 * CreateCharacterInitEquipment then works on the master client only: it clones that pair's weapon,
 * and for armor it either clones the pair's armor or asks the equipment manager for a random drop
 * at the current stage level. InitDropSys appends item names to the inherited filter lists, and
 * IncreaseTreasureWeight zeroes the equipment chance on chests and pedestals. HeroBeKiller ends
 * the round once a single hero is left alive and gives that hero's team one point.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class PVPSameWeaponMode : PVPMode
    {
        /// <summary>
        /// One selectable starting kit. When isRandomArmor is true, CreateCharacterInitEquipment
        /// ignores the armor field and asks for a random drop instead.
        /// </summary>
        [System.Serializable]
        public class EquipmentPair
        {
            public Equipment weapon;
            public Equipment armor;
            public bool isRandomArmor;
        }

        public List<EquipmentPair> initEquipPairList;

        /// <summary>
        /// Index into initEquipPairList for the current round. GameOver resets it to 0.
        /// </summary>
        int equip_index;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitModePara()
        {
            // Random.Range with int arguments excludes the maximum, so with 3 pairs this yields 0,
            // 1 or 2. Every client draws its own value, but only the master's is read, because
            // CreateCharacterInitEquipment returns null elsewhere.
            equip_index = UnityEngine.Random.Range(0, initEquipPairList.Count);
            base.InitModePara();
        }

        protected override void InitDropSys()
        {
            // The base setup runs first, so these names are appended to whatever the base put in
            // the lists.
            base.InitDropSys();
            // potion filter
            potionFilter.Add("Blind Potion");
            potionFilter.Add("Potion_of_Life weak");
            potionFilter.Add("Potion of Life");
            potionFilter.Add("Potion of Life Strong");
            potionFilter.Add("Fragile Potion Weak");
            potionFilter.Add("Fragile Potion");
            potionFilter.Add("Fragile Potion Strong");
            potionFilter.Add("Sturdy Potion Weak");
            potionFilter.Add("Sturdy_Potion");
            potionFilter.Add("Sturdy Potion Strong");
            potionFilter.Add("Rum");
            potionFilter.Add("Ferity Potion");
            potionFilter.Add("Strength Potion Weak");
            potionFilter.Add("Strength_Potion");
            potionFilter.Add("Strength Potion Strong");
            potionFilter.Add("Weaken Potion weak");
            potionFilter.Add("Weaken Potion");
            potionFilter.Add("Weaken Potion strong");
            potionFilter.Add("Potion of Soul");
            potionFilter.Add("Hair_dye_Potion");
            potionFilter.Add("Potion of Impoverishment");
            potionFilter.Add("Potion_of_Impoverishment strong");
            potionFilter.Add("Prosperous Gathering Potion");
            // active props filter
            activePropsFilter.Add("LostPendent");
            activePropsFilter.Add("ScareCrowDoll");
            activePropsFilter.Add("Weird Blood");
            // passive props filter
            passivePropsFilter.Add("Luxury Backpack");
            passivePropsFilter.Add("Discount Card");
            passivePropsFilter.Add("Potion Probe");
            passivePropsFilter.Add("Shield Armlet");
            passivePropsFilter.Add("Source Of Flame");
            passivePropsFilter.Add("Source Of Freezing");
            passivePropsFilter.Add("Source Of Poisoned");
            passivePropsFilter.Add("Thief's Ring");
            passivePropsFilter.Add("Wooden Crown");
            passivePropsFilter.Add("Blood Collection Bottle");
            passivePropsFilter.Add("Dagger of Assassin");
            passivePropsFilter.Add("Dragon Claw");
            passivePropsFilter.Add("Four Leaf Clover");
            passivePropsFilter.Add("Piggy Bank");
            passivePropsFilter.Add("Soul Collection Bottle");
            passivePropsFilter.Add("Chain of Spirit");
            passivePropsFilter.Add("Emergency Kit");
            passivePropsFilter.Add("Proof of the Hero");
            passivePropsFilter.Add("SoulsGem");
            passivePropsFilter.Add("Demonic Pact");
        }

        public override Equipment CreateCharacterInitEquipment(Equipment.EquipType equip_type)
        {
            Equipment eqt_obj = null;

            // Non-master clients return null, because only the master builds starting equipment.
            if (!PhotonNetwork.IsMasterClient)
            {
                return eqt_obj;
            }

            EquipmentPair iep = initEquipPairList[equip_index];

            // Any slot other than WEAPON goes down the armor path.
            if (equip_type == Equipment.EquipType.WEAPON)
            {
                eqt_obj = ddSystem.equipMgr.getEquipmentCloneAndInit(iep.weapon);
            }
            else
            {
                if (iep.isRandomArmor)
                {
                    eqt_obj = ddSystem.equipMgr.PVPGetDropEquipmentByRandom(equip_type, curStageLevel);
                }
                else
                {
                    eqt_obj = ddSystem.equipMgr.getEquipmentCloneAndInit(iep.armor);
                }
            }

            return eqt_obj;
        }

        protected override void IncreaseTreasureWeight(GameObject obj)
        {
            base.IncreaseTreasureWeight(obj);

            // These lines run after the base has adjusted the object, so they override it. Chests
            // get a drop_equip_prob of 0 and pedestals an equip_weight of 0. Other objects are
            // left as the base set them.
            if (obj.GetComponent<Chest>())
            {
                obj.GetComponent<Chest>().drop_equip_prob = 0;
            }
            else if(obj.GetComponent<PedestalForAward>())
            {
                obj.GetComponent<PedestalForAward>().equip_weight = 0;
            }
        }

        protected override void Update()
        {
            // Per-frame mode logic runs only after the mode has started and before it has ended.
            if (!isStartMode)
            {
                return;
            }

            if (isEndMode)
            {
                return;
            }

            base.Update();
        }

        public override void StartGameMode()
        {
            base.StartGameMode();
        }

        protected override void GameOver()
        {
            base.GameOver();
            // The pair index returns to 0 after the base game-over handling has run.
            equip_index = 0;
        }

        protected override bool HeroBeKiller(CharacterDeadInfo dead_info)
        {
            // 计算是否游戏结束
            if (!base.HeroBeKiller(dead_info))
            {
                // If the base returns false, the survivor count is skipped. Non-master clients
                // also return false and leave the scoring to the master.
                return false;
            }

            if (!PhotonNetwork.IsMasterClient)
            {
                return false;
            }

            // Counts the heroes still alive. For example, with four heroes and three dead,
            // alive_count is 1 and the round ends.
            int alive_count = 0;
            foreach (Hero h in ddSystem.heros)
            {
                if (!h.IsDie)
                {
                    ++alive_count;
                }
            }


            if (alive_count == 1)
            {
                foreach (Hero h in ddSystem.heros)
                {
                    if (!h.IsDie)
                    {
                        // The score is set locally and sent by RPC to the other clients. The loop
                        // then stops at the first survivor, so only one team scores.
                        SetTeamScore(h.MyTeamType, 1);
                        ddSystem.photonView.RPC("RpcPVPSetTeamScore", RpcTarget.Others, (int)h.MyTeamType, 1);
                        break;
                    }
                }
                GameOver();
            }
            // Returns true whenever the base accepted the kill, even if the round goes on.
            return true;
        }
    }
}

/*
 * Runs a pedestal that holds one reward item. Each Born method clones an item, parks it on the
 * pedestal's noumenon child, marks it not for sale and ties it to the pedestal's PhotonView ID.
 * Init runs from Awake: it renames the pedestal from its sibling index, level and stage index,
 * then asks DDSystem for a seed keyed by that name. The seeded Born methods therefore draw from a
 * sequence fixed by that seed. A static list shared by all pedestals keeps passive treasure
 * categories from repeating until ClearDropData empties it.
 */
namespace Solvenex
{
    using Photon.Pun;
    using System;
    using System.Collections;
    using OPS.Obfuscator.Attribute;
    using UnityEngine;
    using System.Collections.Generic;

    public class PedestalForDailyTask : MonoBehaviourPun
    {
        private DDSystem ddsystem;
        private int random_seed;
        private bool isInit;
        private Item item_obj;
        /// <summary>
        /// Static, so it is shared by every pedestal and kept across stages until ClearDropData is
        /// called.
        /// </summary>
        private static List<int> _treasureCategoryIndexDropList = new List<int>();

        public static void ClearDropData()
        {
            _treasureCategoryIndexDropList.Clear();
        }

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            if (isInit) return;
            isInit = true;
            ddsystem = GameObject.Find("system").GetComponent<DDSystem>();
            // Parenting happens before the rename, so the sibling index is taken within
            // other_layer.
            if (transform.parent == null)
            {
                transform.parent = ddsystem.stageCtrl.cur_stage.other_layer;
            }
            // For example, a pedestal named Pedestal at sibling index 3 on level_3, stage 1,
            // becomes Pedestal_3_level_3_1.
            transform.name = transform.name + "_" + transform.GetSiblingIndex().ToString() +
                             "_" + ddsystem.stageCtrl.level.ToString() + "_" + ddsystem.stageCtrl.stageIndex;
            this.random_seed = ddsystem.GetSyncSeed(transform.name);
        }

        public bool b_get_item
        {
            get
            {
                // False when nothing has been spawned or the item is still under noumenon; true
                // once something has moved it elsewhere.
                if (item_obj == null || item_obj.transform.parent.name.Equals("noumenon")) return false;
                return true;
            }
        }

        public void BornEquipment(Equipment.EquipType equipType)
        {
            var old_random = UnityEngine.Random.state;
            // Random stays seeded until after GetEquipmentByLevel, so any draws inside that call
            // also follow the pedestal's seed.
            UnityEngine.Random.InitState(random_seed);
            StageLevel levelToCreate;
            // Range(0, 2) is 0 or 1: 1 picks level_4 and 0 picks level_5.
            if (UnityEngine.Random.Range(0, 2) > 0) levelToCreate = StageLevel.level_4;
            else levelToCreate = StageLevel.level_5;
            Item equip = ddsystem.equipMgr.GetEquipmentByLevel(equipType, levelToCreate);

            equip.gameObject.SetActive(true);
            equip.transform.parent = this.transform.Find("noumenon");
            equip.transform.localPosition = new Vector3(0.0f, 0.05f, 0.0f);
            equip.IsForSale = false;
            equip.ParentId = photonView.ViewID;
            UnityEngine.Random.state = old_random;
            this.item_obj = equip;
            StartCoroutine(DelaySetPos(equip));
        }

        public void BornPassive()
        {
            var old_random = UnityEngine.Random.state;
            UnityEngine.Random.InitState(random_seed);
            Props p;
            do
            {
                // Redraws until the category has not been dropped by any pedestal; each retry
                // takes the next value of the same seeded sequence.
                p = ddsystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Treasure,
                    ConditionLevel.GameRound);
            } while (_treasureCategoryIndexDropList.Contains((int)p.treasure_category));

            // Recorded here so that later pedestals skip this category.
            _treasureCategoryIndexDropList.Add((int)p.treasure_category);

            p.gameObject.SetActive(true);
            p.transform.parent = this.transform.Find("noumenon");
            p.transform.localPosition = new Vector3(0.0f, 0.05f, 0.0f);
            p.IsForSale = false;
            p.ParentId = photonView.ViewID;
            UnityEngine.Random.state = old_random;
            this.item_obj = p;
            StartCoroutine(DelaySetPos(p));
        }

        public void BornKnife()
        {
            var old_random = UnityEngine.Random.state;
            UnityEngine.Random.InitState(random_seed);
            Item knife;
            // Values 0 to 3 map to the electric, fire, ice and poison scabbards.
            int rand = UnityEngine.Random.Range(0, 4);
            if (rand == 0)
            {
                knife = ddsystem.propsMgr.getTreasureCloneByType(Props.TreasureCategory.Small_Magic_Scabbard_Electric);
            }
            else if (rand == 1)
            {
                knife = ddsystem.propsMgr.getTreasureCloneByType(Props.TreasureCategory.Small_Magic_Scabbard_Fire);
            }
            else if(rand == 2)
            {
                knife = ddsystem.propsMgr.getTreasureCloneByType(Props.TreasureCategory.Small_Magic_Scabbard_Ice);
            }
            else
            {
                knife = ddsystem.propsMgr.getTreasureCloneByType(Props.TreasureCategory.Small_Magic_Scabbard_Poison);
            }
            knife.gameObject.SetActive(true);
            knife.transform.parent = this.transform.Find("noumenon");
            knife.transform.localPosition = new Vector3(0.0f, 0.05f, 0.0f);
            knife.IsForSale = false;
            knife.ParentId = photonView.ViewID;
            UnityEngine.Random.state = old_random;
            this.item_obj = knife;
            StartCoroutine(DelaySetPos(knife));
        }

        public void BornBigEgg()
        {
            // No seed is used here, because the item is fixed by its category.
            Props bigEgg = ddsystem.propsMgr.getTreasureCloneByType(Props.TreasureCategory.BigEgg);
            bigEgg.gameObject.SetActive(true);
            bigEgg.transform.parent = this.transform.Find("noumenon");
            bigEgg.transform.localPosition = new Vector3(0.0f, 0.05f, 0.0f);
            bigEgg.IsForSale = false;
            bigEgg.ParentId = photonView.ViewID;
            this.item_obj = bigEgg;
            StartCoroutine(DelaySetPos(bigEgg));
        }

        public void BornElf(Props.ElfCategory elfCategory)
        {
            // Also unseeded; the caller chooses elfCategory.
            Props elfPorps = ddsystem.propsMgr.getElfPropsCloneByType(elfCategory);
            elfPorps.gameObject.SetActive(true);
            elfPorps.transform.parent = this.transform.Find("noumenon");
            elfPorps.transform.localPosition = new Vector3(0.0f, 0.05f, 0.0f);
            elfPorps.IsForSale = false;
            elfPorps.ParentId = photonView.ViewID;
            this.item_obj = elfPorps;
            StartCoroutine(DelaySetPos(elfPorps));
        }

        private IEnumerator DelaySetPos(Item item)
        {
            // Half a second after spawning, the parent and offset are set again, undoing any
            // change made in between.
            yield return new WaitForSeconds(0.5f);
            item.transform.parent = this.transform.Find("noumenon");
            item.transform.localPosition = new Vector3(0.0f, 0.05f, 0.0f);
        }

        [DoNotRename]
        public void FallToGround(Vector3 pos)
        {
            // Starts the Animator's fall state and moves the pedestal to pos in the same frame.
            GetComponent<Animator>().Play("fall");
            transform.position = pos;
        }

        IEnumerator DelayShow(Vector3 pos)
        {
            // The two end-of-frame waits delay the move by two frames.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            transform.position = pos;
        }
    }
}

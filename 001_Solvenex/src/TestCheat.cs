/*
 * Developer cheat that unlocks equipment, props and entities, levels up every talent node on each
 * save slot, sets the game round and fills the monster manual once F12 is held for more than three
 * seconds. Inspector toggles choose which of these parts run. The same bundle, or single parts of
 * it, can also be reached by typing a code into an input field built from a Resources prefab;
 * ShowChestUI creates that field once and HideChestUI parks it off-screen. isCanPressF12 and
 * PressF12Timer are shared by the key handling and the two UI methods so that a held key fires
 * only once.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Solvenex
{
    public class TestCheat : MonoBehaviour
    {
        /// <summary>
        /// Round passed to TestSetGameRound by the full cheat.
        /// </summary>
        public int gameRound = 1;
        public List<string> lockEntityList;

        [Space]
        [Header("图鉴解锁")]
        public bool isUnLockDontVisibleManual;

        [Header("掉落解锁")]
        public bool isUnLockEquip = true;
        public bool isUnLockProps = true;
        public bool isUnLockEntity = true;
        public bool isUnlockEquipManual = true;
        public bool isUnlockItemManual = true;
        public bool isUnlockMonsterManual = true;
        public bool isUnlockBossManual = true;

        /// <summary>
        /// Resources path of the input-field prefab instantiated by ShowChestUI.
        /// </summary>
        private string ui_str = "UI/Game/CheatInput";
        private bool isCanPressF12 = true;
        private UnityEngine.UI.InputField inputField;
        private float PressF12Timer; 
        /// <summary>
        /// Codes that CheckCode compares against, in full and case-sensitively.
        /// </summary>
        private const string dontCheatMe = "DontCheatMe";
        private const string unLockItem = "UnLockItem";
        private const string fullLevel = "FullLevel";
        private DDSystem ddSystem;
        private GameObject testThings;

        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            testThings = GameObject.Find("testThings");
        }

        // Update is called once per frame
        void Update()
        {
            // deltaTime accumulates only while the key is held and isCanPressF12 is true; after
            // firing, isCanPressF12 stays false until release, so one long hold triggers the
            // bundle once.
            if (isCanPressF12 && Input.GetKey(KeyCode.F12))
            {
                PressF12Timer += Time.deltaTime;
                if (PressF12Timer > 3)
                {
                    isCanPressF12 = false;
                    UnLockItem();
                    FullGeniusLevel();
                    GameRound(gameRound);
                    TestManual();
                }
            }

            // Releasing F12 at any point resets the timer, so the three-second hold must be
            // continuous.
            if(Input.GetKeyUp(KeyCode.F12))
            {
                PressF12Timer = 0;
                isCanPressF12 = true;
            }
        }

        void ShowChestUI()
        {
            // Blocks the F12 path while the input field is shown.
            isCanPressF12 = false;
            PressF12Timer = 0;

            // Stops game input while typing; HideChestUI turns it back on.
            ddSystem.inputCtrl.IgnoreInput(true);
            if (testThings == null)
            {
                testThings = GameObject.Find("testThings");
            }
            if (testThings != null) 
            { 
                testThings.SetActive(false);
            }
         
            // The prefab is instantiated only the first time; later calls reuse it and just move
            // it back to the origin.
            if (inputField == null)
            {
                GameObject sliderInputUI = Instantiate(Resources.Load(ui_str) as GameObject);
                sliderInputUI.transform.SetParent(UIMgr.Instance.transform);
                sliderInputUI.transform.localScale = Vector3.one;
                inputField = sliderInputUI.GetComponent<UnityEngine.UI.InputField>();
            }

            inputField.transform.localPosition = Vector3.zero;
        }

        void HideChestUI()
        {
            PressF12Timer = 0;
            isCanPressF12 = true;

            ddSystem.inputCtrl.IgnoreInput(false);
            if (inputField != null)
            {
                // Hidden by moving it far below rather than destroying it, so the instance and its
                // text stay for the next ShowChestUI.
                inputField.transform.localPosition = new Vector3(0, -10000, 0);
            }
            if(testThings != null) 
            { 
                testThings.SetActive(true);
            }
        }

        void CheckCode()
        {
            // inputField must already exist, so ShowChestUI has to have run before this.
            string input_code = inputField.text;
            switch (input_code)
            {
                case dontCheatMe:
                    UnLockItem();
                    FullGeniusLevel();
                    GameRound(gameRound);
                    TestManual();
                    break;
                case unLockItem:UnLockItem(); break;
                case fullLevel:FullGeniusLevel(); break;
                // Any other text does nothing.
                default:
                    return;
            }
        }

        void UnLockItem()
        {
            // Each unlock step is guarded by its own inspector toggle; the entity step is also
            // skipped when the list is null or empty.
            if (isUnLockEquip)
            {
                ddSystem.equipMgr.UnLockEquipAndSave(ddSystem.equipMgr.LockList);


            }

            if (isUnLockProps)
            {
                ddSystem.propsMgr.UnLockProps(ddSystem.propsMgr.LockList);
            }

            if (isUnLockEntity && lockEntityList != null && lockEntityList.Count > 0)
            {
                foreach (var entity_name in lockEntityList)
                {
                    ddSystem.gameDataMgr.UnLockEntity(entity_name);
                }
            }
        }

        void FullGeniusLevel()
        {
            // Applies to every save slot, not only the active one.
            int record_num = ddSystem.gameDataMgr.recordMgr_list.Count;
            for (int j = 0; j < record_num; j++)
            {
                RecordMgr recordMgr = ddSystem.gameDataMgr.recordMgr_list[j];
                int child_count_main = recordMgr.geniusMgr.transform.childCount;
                for (int i = 0; i < child_count_main; i++)
                {
                    Transform tree = recordMgr.geniusMgr.transform.GetChild(i);
                    // Trees whose own GameObject is switched off are skipped.
                    if (!tree.gameObject.activeSelf)
                    {
                        continue;
                    }
                    int child_count = tree.childCount;
                    for (int u = 0; u < child_count; u++)
                    {
                        Genius genius = tree.GetChild(u).GetComponent<Genius>();
                        if (genius != null)
                        {
                            // One TestLevelUp per node on each call; children without a Genius
                            // component are ignored.
                            genius.TestLevelUp();
                        }
                    }
                }

                // Clears the first-death and first-time flags of the slot.
                recordMgr.isFirstDeath = false;
                recordMgr.isFirstTime = false;
            }
        }

        void GameRound(int gameRound)
        {
            ddSystem.gameDataMgr.TestSetGameRound(gameRound);
        }

        void TestManual()
        {
            // Each category has its own toggle; within it an entry counts when it is visible or
            // when isUnLockDontVisibleManual is set.
            if (isUnlockEquipManual)
            {
                foreach (var equip_info in ddSystem.manualDataMgr.equip_manual_list)
                {
                    if (isUnLockDontVisibleManual || equip_info.visible)
                    {
                        ddSystem.manualDataMgr.AddPickupEquip(equip_info.itemName);
                    }
                }
            }

            if (isUnlockItemManual)
            {
                foreach (var item_info in ddSystem.manualDataMgr.item_manual_list)
                {
                    if (isUnLockDontVisibleManual || item_info.visible)
                    {
                        ddSystem.manualDataMgr.AddPickupItem(item_info.itemName);
                    }
                }
            }

            if(isUnlockMonsterManual)
            {
                foreach (var monster_info in ddSystem.manualDataMgr.monster_manual_list)
                {
                    if (isUnLockDontVisibleManual || monster_info.visible)
                    {
                        // Range with int bounds excludes 30, so each monster gets 1 to 29 kill
                        // records.
                        int random = UnityEngine.Random.Range(1, 30);
                        for (int i = 0; i < random; i++)
                        {
                            ddSystem.manualDataMgr.AddKilledMonster(monster_info.monster_name);
                        }
                    }
                }
            }

            if (isUnlockBossManual)
            {
                foreach (var boss_info in ddSystem.manualDataMgr.boss_manual_list)
                {
                    if (isUnLockDontVisibleManual || boss_info.visible)
                    {
                        int random = UnityEngine.Random.Range(1, 30);
                        for (int i = 0; i < random ; i++)
                        {
                            ddSystem.manualDataMgr.AddKilledBoss(boss_info.monster_name);
                        }
                    }
                }
            }
        }
    }
}

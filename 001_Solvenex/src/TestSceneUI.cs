/*
 * Debug panel for jumping to any listed scene. Awake fills the level and stage-type dropdowns and
 * then builds the scene dropdown. ChangeList refilters scene_name_list into tempSceneList by boss
 * or level/type rules and mirrors it into the scene dropdown, so the dropdown's value is an index
 * into tempSceneList. Comfirm passes that entry to the TestScene object after a short delay. The
 * panel is shown and hidden by moving it between the origin and a far off-screen point rather than
 * by deactivating it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class TestSceneUI : MonoBehaviour
    {
        /// <summary>
        /// One selectable scene, with the stage level, type and index that are passed on to
        /// TestScene.
        /// </summary>
        [System.Serializable]
        public class SceneData
        {
            public string scene_name;
            public StageLevel level;
            public StageType type;
            public int stageIndex;
        }

        public Dropdown scenedropDown;
        public Dropdown leveldropDown;
        public Dropdown typedropDown;
        public Toggle isBossToggle;
        public Toggle isLevelToggle;
        public InputField gameRoundText;

        public List<SceneData> scene_name_list;
        /// <summary>
        /// Current filtered view of scene_name_list, kept in the same order as the scene dropdown
        /// options.
        /// </summary>
        private List<SceneData> tempSceneList;
        private float PressF11Timer;

        public bool isBoss;
        public bool isLevel;

        bool isCanPressF11 = true;
        DDSystem ddSystem;
        UIMgr uiMgr;
        TestScene testScene;
        GameObject testThings;
        Vector3 tar_pos = Vector3.zero;
        /// <summary>
        /// Off-screen position used by HideUI.
        /// </summary>
        Vector3 far_pos = new Vector3(-10000, 0, 0);

        /// <summary>
        /// Stays false from Comfirm until the delayed scene switch ends, blocking a second confirm.
        /// </summary>
        bool isCanClick = true;

        void Awake()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
            testThings = GameObject.Find("testThings");
            tempSceneList = new List<SceneData>();
            leveldropDown.ClearOptions();
            // Option i shows the name of StageLevel value i, so the selected index casts straight
            // back to the enum in ChangeList.
            int stageNum = 6;
            for (int i = 0; i < stageNum; i++)
            {
                Dropdown.OptionData optionData = new Dropdown.OptionData(((StageLevel)i).ToString());
                leveldropDown.options.Add(optionData);
            }
            leveldropDown.value = 0;
            leveldropDown.captionText.text = StageLevel.level_1.ToString();

            typedropDown.ClearOptions();
            // Same scheme for the first two StageType values.
            for (int i = 0; i < 2; i++)
            {
                Dropdown.OptionData optionData = new Dropdown.OptionData(((StageType)i).ToString());
                typedropDown.options.Add(optionData);
            }
            typedropDown.value = 0;
            typedropDown.captionText.text = StageLevel.level_1.ToString();

            ChangeList();
        }

        // Update is called once per frame
        void Update()
        {
            // Key 9 moves the game UI far off-screen; key 0 returns it to the origin.
            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                uiMgr.gameUI.transform.localPosition = new Vector3(10000, 10000, 0);
            }
            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                uiMgr.gameUI.transform.localPosition = new Vector3(0, 0, 0);
            }
            Update_Hotfix_1();
        }

        void Update_Hotfix_1()
        {
        }

        void Update_Hotfix_2()
        {
        }

        void Update_Hotfix_3()
        {
        }

        public void ShowUI()
        {
            isCanPressF11 = false;
            PressF11Timer = 0;

            // Looked up on every show, so a Test_Scene object with TestScene must exist by then.
            testScene = GameObject.Find("Test_Scene").GetComponent<TestScene>();
            if (testThings == null)
            {
                testThings = GameObject.Find("testThings");
            }
            if (testThings != null)
            {
                testThings.SetActive(false);
            }
            // tar_pos is the origin.
            transform.localPosition = tar_pos;

            ChangeList();
            Debug.Log("ShowUI");
        }

        public void HideUI()
        {
            // Re-enables game input and parks the panel at far_pos.
            ddSystem.inputCtrl.IgnoreInput(false);
            isCanPressF11 = true;
            transform.localPosition = far_pos;
            Debug.Log("HideUI");
        }

        public void Comfirm()
        {
            if (!isCanClick)
            {
                return;
            }
            isCanClick = false;

            // Valid as a tempSceneList index because the options were built from that list in the
            // same order.
            int index = scenedropDown.value;
            TurnToScene(index);
            HideUI();
        }

        public void SetGameMode()
        {
            string temp_str = gameRoundText.text;
            int gameRound = 1;
            // Non-numeric text leaves the round unchanged.
            if (int.TryParse(temp_str, out gameRound))
            {
                testScene.SetGameRound(gameRound);
            }
        }

        public void IsBoss()
        {
            isBoss = isBossToggle.isOn;
            ChangeList();
        }

        public void IsRoom()
        {
            isLevel = isLevelToggle.isOn;
            ChangeList();
        }

        public void OnLevelDropdownChange()
        {
            // Only the level filter depends on this dropdown.
            if (isLevel)
            {//动态改变关卡里面的房间名称
                ChangeList();
            }
        }

        void ChangeList()
        {
            // Rebuilds the options from scratch and closes any open list.
            scenedropDown.options.Clear();
            scenedropDown.Hide();
            // The boss filter wins over the level filter when both toggles are on; names
            // containing "Boss" or "boss" match.
            if (isBoss)
            {
                tempSceneList.Clear();
                for (int i = 0; i < scene_name_list.Count; i++)
                {
                    if (scene_name_list[i].scene_name.Contains("Boss") || scene_name_list[i].scene_name.Contains("boss"))
                    {
                        tempSceneList.Add(scene_name_list[i]);
                    }
                }
                for (int i = 0; i < tempSceneList.Count; i++)
                {
                    Dropdown.OptionData optionData = new Dropdown.OptionData(tempSceneList[i].scene_name);
                    scenedropDown.options.Add(optionData);
                }
                scenedropDown.value = 0;
                // Reads element 0 of the filtered list, so at least one scene must match.
                scenedropDown.captionText.text = tempSceneList[0].scene_name;
            }
            else if (isLevel)
            {
                tempSceneList.Clear();
                StageLevel level = (StageLevel)leveldropDown.value;
                StageType type = (StageType)typedropDown.value;
                for (int i = 0; i < scene_name_list.Count; i++)
                {
                    // Each stage level maps to a name fragment: level_4 picks names containing
                    // "Level3" and level_5 picks "Level4", while only level_3 also uses the type
                    // dropdown, choosing "LevelCave" for Normal and "LevelIceCave" for DLC.
                    // Matching is case-sensitive, so the hidden level looks for lowercase
                    // "level6".
                    if (level == StageLevel.level_1 && scene_name_list[i].scene_name.Contains("Level1"))
                    {
                        tempSceneList.Add(scene_name_list[i]);
                    }
                    else if (level == StageLevel.level_2 && scene_name_list[i].scene_name.Contains("Level2"))
                    {
                        tempSceneList.Add(scene_name_list[i]);
                    }
                    else if (level == StageLevel.level_3 && type == StageType.Normal && scene_name_list[i].scene_name.Contains("LevelCave"))
                    {
                        tempSceneList.Add(scene_name_list[i]);
                    }
                    else if (level == StageLevel.level_3 && type == StageType.DLC && scene_name_list[i].scene_name.Contains("LevelIceCave"))
                    {
                        tempSceneList.Add(scene_name_list[i]);
                    }
                    else if (level == StageLevel.level_4 && scene_name_list[i].scene_name.Contains("Level3"))
                    {
                        tempSceneList.Add(scene_name_list[i]);
                    }
                    else if (level == StageLevel.level_5 && scene_name_list[i].scene_name.Contains("Level4"))
                    {
                        tempSceneList.Add(scene_name_list[i]);
                    }
                    else if (level == StageLevel.level_hidden && scene_name_list[i].scene_name.Contains("level6"))
                    {
                        tempSceneList.Add(scene_name_list[i]);
                    }
                }
                for (int i = 0; i < tempSceneList.Count; i++)
                {
                    Dropdown.OptionData optionData = new Dropdown.OptionData(tempSceneList[i].scene_name);
                    scenedropDown.options.Add(optionData);
                }
                scenedropDown.value = 0;
                scenedropDown.captionText.text = tempSceneList[0].scene_name;
            }
            else
            {
                // With no filter the full list is copied.
                tempSceneList.Clear();
                for (int i = 0; i < scene_name_list.Count; i++)
                {
                    tempSceneList.Add(scene_name_list[i]);
                }
                for (int i = 0; i < scene_name_list.Count; i++)
                {
                    Dropdown.OptionData optionData = new Dropdown.OptionData(scene_name_list[i].scene_name);
                    scenedropDown.options.Add(optionData);
                }
                scenedropDown.value = 0;
                // scene_name_list must not be empty.
                scenedropDown.captionText.text = scene_name_list[0].scene_name;
            }
        }

        void TurnToScene(int index)
        {
            // Only in play mode, since this starts a coroutine.
            if (Application.isPlaying)
            {
                StartCoroutine(turnToSceneDelay(tempSceneList[index]));
            }
        }

        IEnumerator turnToSceneDelay(SceneData data)
        {
            // After a tenth of a second, copies the chosen entry into TestScene and starts the
            // switch, then allows clicks again.
            yield return new WaitForSeconds(0.1f);
            testScene.test_scene = data.scene_name;
            testScene.gameLevel = data.level;
            testScene.gameType = data.type;
            testScene.stageIndex = data.stageIndex;
            testScene.TurnToScene();

            isCanClick = true;
        }

        /// <summary>
        /// Both this and Reborn forward to TestScene, which is found in ShowUI, so the panel must
        /// have been shown once first.
        /// </summary>
        public void killAllMonsters()
        {
            testScene.CleanScene();
        }

        public void Reborn()
        {
            testScene.RevertGameOver();
        }
    }
}

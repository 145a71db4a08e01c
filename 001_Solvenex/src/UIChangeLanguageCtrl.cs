/*
 * Rebuilds the localized UI whenever the game language changes. The controller registers with
 * GameLanguageChangeSub in Start and unregisters in OnDestroy, and onNotify acts only on
 * GameLanguageChange events. Both prefab lists are indexed by (int)language, so they need one
 * entry per language value, in enum order. The main menu gets a fresh menu prefab with the
 * settings screen reopened. Other scenes, except Loading, get a fresh in-game UI, after which
 * DelaySetUI refreshes each hero's status, portrait and bag a few frames later.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Solvenex
{
    public class UIChangeLanguageCtrl : MonoBehaviour, Observer
    {
        public List<GameObject> ui_mainMenu_list;
        public List<GameObject> ui_inGame_list;

        // Start is called before the first frame update
        void Start()
        {
            GameLanguageChangeSub.GetInstance().addObserver(this);
        }

        /// <summary>
        /// Picks the prefab for the current language and then empties the scene-change screen.
        /// </summary>
        public void SpawnUIInGameObj()
        {
            Instantiate(ui_inGame_list[(int)GameSettingMgr.singleton.language]);
            UIMgr.Instance.sceneChange.Empty();
        }

        public void SpawnUIMainMenuObj()
        {
            Instantiate(ui_mainMenu_list[(int)GameSettingMgr.singleton.language]);
            UIMgr.Instance.sceneChange.Empty();
        }

        private void ChangeLanguage()
        {
            // The scene names are compared exactly. Boss scenes are detected by the case-sensitive
            // substring "boss".
            string scene_name = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            if (scene_name.Equals("MainMenu"))
            {
                GameObject ui_obj = Instantiate(ui_mainMenu_list[(int)GameSettingMgr.singleton.language]);
                UIMgr mgr = ui_obj.GetComponent<UIMgr>();

                // This runs on the newly created UIMgr, not on UIMgr.Instance.
                mgr.sceneChange.Empty();  // 置空切换页面

                // 修改主菜单语言
                mgr.mainMenu.ReInit();

                mgr.settingUI.lastInputLayer = InputController.InputLayer.MainMenu;
                mgr.settingUI.Show(); 
                // 设置菜单页面锁定输入
                GameObject sysObj = GameObject.Find("system");
                // Input is switched to the Setting layer because the settings screen is left open.
                sysObj.GetComponent<DDSystem>().inputCtrl.inputLayer = InputController.InputLayer.Setting;
                // 设置菜单页面内容
                mgr.settingUI.transform.Find("gameSetting").GetComponent<GameSettingUI>().ReShow();
            }
            else if (!scene_name.Equals("Loading"))
            {
                // 获取到暂停时候记录的Timescale
                float oldTimeScale = UIMgr.Instance.pauseMenu.OldTimeScale;

                GameObject ui_obj = Instantiate(ui_inGame_list[(int)GameSettingMgr.singleton.language]);
                UIMgr mgr = ui_obj.GetComponent<UIMgr>();

                // 修改暂停菜单页面
                mgr.pauseMenu.ReShow(oldTimeScale);

                mgr.sceneChange.Empty();  // 置空切换页面
                mgr.settingUI.lastInputLayer = InputController.InputLayer.PauseMenu;
                mgr.settingUI.Show(); 

                // 修改BossUI显示内容
                if (scene_name.Contains("boss"))
                {
                    GameObject bossUI = GameObject.Find("BossStageCtrl");
                    // Null-checked, since the boss stage object may be missing from the scene.
                    if (bossUI != null)
                    {
                        bossUI.GetComponent<BossStageUI>().ReShowBossStatus();
                    }
                }

                // 设置设置菜单页面锁定输入
                GameObject sysObj = GameObject.Find("system");
                sysObj.GetComponent<DDSystem>().inputCtrl.inputLayer = InputController.InputLayer.Setting;
                // 设置菜单页面内容
                mgr.settingUI.transform.Find("gameSetting").GetComponent<GameSettingUI>().ReShow();

                StartCoroutine(DelaySetUI());

            }
        }

        /// <summary>
        /// Waits two frames before re-adding each hero's status, and three more before refreshing
        /// portraits and bags. Finally it reactivates the pause menu. SendMessage expects every
        /// hero object to have a ChangeheadPortrait receiver.
        /// </summary>
        private System.Collections.IEnumerator DelaySetUI()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            DDSystem ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            // 修改角色图片和头像
            foreach (Hero h in ddSystem.heros)
            {
                UIMgr.Instance.gameUI.AddCharacterStatus(h);
            }

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // 修改角色背包内物品
            foreach (Hero h in ddSystem.heros)
            {
                h.gameObject.SendMessage("ChangeheadPortrait");
                ddSystem.bagMgr.GetBagSystem(h.NetId).UpdateBagUI();
            }

            UIMgr.Instance.pauseMenu.gameObject.SetActive(true);
        }

        /// <summary>
        /// Unregistering here keeps the subject from notifying a destroyed controller.
        /// </summary>
        private void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            GameLanguageChangeSub.GetInstance().removeObserver(this);
        }

        /// <summary>
        /// Every other event type is ignored.
        /// </summary>
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.GameLanguageChange)
            {
                ChangeLanguage();
            }
        }
    }
}

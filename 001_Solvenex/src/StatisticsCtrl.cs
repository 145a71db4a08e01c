/*
 * Drives the statistics scene. Start creates the UI prefab for the current language, stops the
 * music, resets the load-sync state and reports the scene as loaded: at once for online play, or
 * after half a second for local play. ShowStatisticsUI then shows the panel, waits until every
 * client has loaded, sends the statistics, moves the heroes off screen and uncovers the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex {
    public class StatisticsCtrl : MonoBehaviour {
        private UIMgr uiMgr;
        private DDSystem ddSystem;

        public List<GameObject> ui_statistics_list;
        
        void Start() {
            this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // The language enum value is cast to an index into ui_statistics_list, so the list
            // must hold a prefab at every language's position.
            var ui_statistics = Instantiate(ui_statistics_list[(int)GameSettingMgr.singleton.language]);
            this.uiMgr = ui_statistics.GetComponent<UIMgr>();
            this.uiMgr.sceneChange.Default();
            this.ddSystem.audioMgr.StopBkgMusic();
            this.ddSystem.stageCtrl.ResetEveryClientsLoadSceneOverTag();
            if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer) {
                StartCoroutine(this.DelayLoadSceneOverOnLocalPlay());
            }
            else {
                this.ddSystem.stageCtrl.OneClientLoadSceneOver();
            }
            StartCoroutine(ShowStatisticsUI());
        }

        IEnumerator DelayLoadSceneOverOnLocalPlay() {
            yield return new WaitForSeconds(0.5f);
            this.ddSystem.stageCtrl.EveryClientsLoadSceneOver();
        }

        IEnumerator ShowStatisticsUI() {
            this.ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            this.ddSystem.menuInputCtrl.SetMenuButtom();
            this.uiMgr.statisticsUI.Show();
            // Polls every 0.1 seconds with no timeout, so the wait lasts until the stage
            // controller reports every client loaded.
            while (true) {
                if (this.ddSystem.stageCtrl.isEveryClientsLoadSceneOver) {
                    break;
                }
                yield return new WaitForSeconds(.1f);
            }
            yield return new WaitForSeconds(.1f);
            this.uiMgr.statisticsUI.SendStaticsData();
            yield return new WaitForSeconds(0.5f);
            foreach (var hero in ddSystem.heros) {
                // Null entries in heros are skipped.
                if (hero != null) {
                    hero.transform.localPosition = new Vector3(-100, -100, 0);
                }
            }

            this.uiMgr.sceneChange.UnCover();
        }
        
    }
}

/*
 * Resets a run when the stage changes, unless the daily challenge is agreed, in which case it only
 * shows a language-specific tips panel. Start finds the DDSystem on the "system" object,
 * subscribes to StageChangedSub and starts the daily task one second later. onNotify passes only
 * StageChanged events on to the callback, and OnDestroy unsubscribes so the subject stops calling
 * a destroyed component.
 */
using UnityEngine;
using System.Collections;

namespace Solvenex {
    public class ChallegenStageCtrl : MonoBehaviour, Observer {
        private DDSystem ddSystem;

        private void Start() {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            StartCoroutine(DelayStartTask());
            StageChangedSub.getSingleton().addObserver(this);
        }

        private IEnumerator DelayStartTask() {
            yield return new WaitForSeconds(1.0f);
            DailyTaskMgr.Instance.StartDailyTask();
        }

        private void OnDestroy() {
            ClearSelfFromSub();
        }

        public void onNotify(ObEvent obEvent) {
            if (obEvent.type == ObEventType.StageChanged) {
                StageChangeCallback();
            }
        }

        public void ClearSelfFromSub() {
            StageChangedSub.getSingleton().removeObserver(this);
        }

        /// <summary>
        /// The reset ends by restarting the stage controller, reseeding, and then destroying each
        /// non-null hero immediately, so no hero object carries over into the restarted game.
        /// </summary>
        private void StageChangeCallback() {
            if (DailyTaskMgr.Instance.IsAgree) {
                // The prefab path ends with the language enum's name, so there must be one tips
                // prefab per language under Resources/UI/Challenge.
                GameObject tips = Instantiate(Resources.Load("UI/Challenge/ChallengeTips_" + GameSettingMgr.singleton.language.ToString()) as GameObject);
                tips.transform.SetParent(UIMgr.Instance.gameUICanvas);
                tips.transform.localScale = Vector3.one;
                tips.transform.localPosition = Vector3.zero;
                return;
            }
            ddSystem.bagMgr.ClearBagList();
            ddSystem.propsMgr.ResetAllData();
            ddSystem.equipMgr.ResetAllData();
            ddSystem.potionMgr.UnIdentifyAllPotion();
            if (UIMgr.Instance.gameUI != null) {
                UIMgr.Instance.gameUI.RemoveCharacterStatus();
            }
            StatisticsData.Instance.ClearData();
            ddSystem.InitSetupTime();
            if (GameSettingMgr.singleton.gameMode == GameMode.PVE) {
                ddSystem.stageCtrl.setupGameScenesHolder();
            }
            ddSystem.stageCtrl.RestartGame();
            GameSettingMgr.singleton.ReStartResetSeed();
            for (int i = 0; i < ddSystem.heros.Count; i++) {
                Hero hero = ddSystem.heros[i];
                if (hero != null) {
                    DestroyImmediate(hero.gameObject);
                }
            }
        }
    }
}

/*
 * Checks the local player's stats once per second for unexpected changes. StartCheatCheck resets
 * the counters and runs a coroutine that calls StartCheckCheat until StopCheatCheck is called.
 * Each check snapshots five stats, calls PickUpRectfyProper on the local Hero and counts a hit
 * when any stat moved past its threshold. Hits accumulate, and at 100 CheatConfirm shows a warning
 * once. The instance is kept as a static singleton that survives scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Realtime;
using LitJson;
using Newtonsoft.Json;

namespace Solvenex
{
    public class CheatChecker : MonoBehaviourPun, Observer
    {
        /// <summary>
        /// Set by the most recent Awake; with DontDestroyOnLoad it stays valid across scenes.
        /// </summary>
        static CheatChecker m_instance;
        public static CheatChecker Instance
        {
            get
            {
                return m_instance;
            }
        }

        DDSystem ddSystem;

        /*防止外挂相关参数 begin*/
        //外挂确认标志位
        bool isCheatConfirm = false;
        //外挂确认计数器
        int cheatConfirmCount = 0;
        /// <summary>
        /// At one check per second, confirmation takes at least 100 flagged checks, about 100
        /// seconds.
        /// </summary>
        const int cheatConfirmMaxCount = 100;
        /*防止外挂相关参数 end*/

        IEnumerator CheckCheatIEnumerator;
        void Awake()
        {
            m_instance = this;
            DontDestroyOnLoad(gameObject);
        }
        // Start is called before the first frame update
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }
        /// <summary>
        /// 开始防止外挂检测
        /// </summary>
        public void StartCheatCheck()
        {
            InitCheatData();
            // Stops the previous check loop so that repeated starts never leave two loops running.
            StopCheatCheck();
            CheckCheatIEnumerator = CheckCheatTimer();
            StartCoroutine(CheckCheatIEnumerator);
        }

        void InitCheatData(){
            this.isCheatConfirm = false;
            this.cheatConfirmCount = 0;
        }

        /// <summary>
        /// 停止防止外挂检测
        /// </summary>
        public void StopCheatCheck()
        {
            if (CheckCheatIEnumerator != null)
            {
                StopCoroutine(CheckCheatIEnumerator);
            }
        }

        IEnumerator CheckCheatTimer()
        {
            while (true)
            {
                StartCheckCheat();
                yield return new WaitForSeconds(1f);
            }
        }
        void StartCheckCheat()
        {
            // Skipped unless there are at least two heroes and the hero count matches the room's
            // player count.
            if(ddSystem.heros.Count <= 1){
                return;
            }
            if(ddSystem.heros.Count != PhotonNetwork.CurrentRoom.PlayerCount){
                return;
            }
            string sceneName =  SceneManager.GetActiveScene().name;
            Hero localPlayer =  ddSystem.GetLocalPlayer();
            if(localPlayer != null){
                bool isClient = true;
                //关卡场景中，只做主体属性不超越上限检测
                 if(!sceneName.Contains("chapter")){
                    int maxHp_old = localPlayer.propertiesInspector.maxHp;
                    int Hp_old = localPlayer.propertiesInspector.CurrentHp;
                    int attack_old = localPlayer.propertiesInspector.attack;
                    int defence_old = localPlayer.propertiesInspector.defence;
                    int critical_old = localPlayer.propertiesInspector.critical;
                    // Stats are read before and after this call, and their differences decide the
                    // result.
                    localPlayer.PickUpRectfyProper();

                    int maxHp_new = localPlayer.propertiesInspector.maxHp;
                    int Hp_new = localPlayer.propertiesInspector.CurrentHp;
                    int attack_new = localPlayer.propertiesInspector.attack;
                    int defence_new = localPlayer.propertiesInspector.defence;
                    int critical_new = localPlayer.propertiesInspector.critical;
                    // The limits are 30 for maxHp and CurrentHp, 20 for attack, and 10 for defence
                    // and critical; for example, attack going from 120 to 95 differs by 25 and
                    // counts as a hit.
                    if(Mathf.Abs(maxHp_old - maxHp_new) > 30 
                    || Mathf.Abs(Hp_old - Hp_new) > 30 
                    || Mathf.Abs(attack_old - attack_new) > 20 
                    || Mathf.Abs(defence_old - defence_new) > 10 
                    || Mathf.Abs(critical_old - critical_new) > 10){
                        isClient = false;
                    }

                }else{
                    isClient = true;
                }
                if(!isClient){
                    // The counter resets only in StartCheatCheck, so hits need not be consecutive.
                    cheatConfirmCount++;
                    Debug.LogError("cheatConfirmCount: " + cheatConfirmCount);
                    if(cheatConfirmCount >= cheatConfirmMaxCount){
                        CheatConfirm();
                    }
                }
            }
        }
        void CheatConfirm(){
            // isCheatConfirm makes this run only once per StartCheatCheck.
            if(isCheatConfirm){
                return;
            }
            isCheatConfirm = true;
            Debug.LogWarning("CheatConfirm");
            // The red tip shows for five seconds, and only under the two Chinese language
            // settings.
            if(GameSettingMgr.singleton.language == GameLanguage.SimplifiedChinese || GameSettingMgr.singleton.language == GameLanguage.Traditional_Chinese){
                 UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(UITextCtrl.Instance.cheat_tips_str[GameSettingMgr.singleton.language], Color.red, 5f);
            }
        }
        IEnumerator DelayBackToMainMenu()
        {
            yield return new WaitForSeconds(4f);
            if(UIMgr.Instance.pauseMenu != null){
                UIMgr.Instance.pauseMenu.BackToMainMenu(true);
            }else{
                UIMgr.Instance.sceneChange.LoadMainMenu();
            }
        }

        int pickUpTotalCoin;

        int cheatCoinCount;
        public void onNotify(ObEvent obEvent)
        {
            switch (obEvent.type)
            {
                
            }
        }

        public void ClearSelfFromSub(){
            
        }
    }
}

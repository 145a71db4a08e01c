/*
 * Registers the GameStage on this object as DDSystem's current stage, with its updates stopped,
 * and stores the active scene name in the profile. When isSyncLoadSceneMessage is set, it reports
 * scene load completion as the start stage does: offline for every client after 0.5 s, online for
 * this client only.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.SceneManagement;

namespace Solvenex
{
    public class TempStageCtrl : MonoBehaviour
    {
        /// <summary>
        /// Clearing this skips the load-completion report entirely.
        /// </summary>
        public bool isSyncLoadSceneMessage = true;

        // Start is called before the first frame update
        void Start()
        {
            DDSystem ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            GameStage gameStage = GetComponent<GameStage>();
            ddSystem.stageCtrl.cur_stage = gameStage;
            ddSystem.stageCtrl.setCurrentStage(gameStage);
            gameStage.stopUpdate = true;
            ddSystem.profileMgr.StageName = SceneManager.GetActiveScene().name;
            if (this.isSyncLoadSceneMessage)
            {
                if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
                {
                    StartCoroutine(DelayLoadSceneOverOnLocalPlay());
                }
                else
                {
                    ddSystem.stageCtrl.OneClientLoadSceneOver();
                }
            }
        }

        /// <summary>
        /// 本地单机的话，延迟加载场景完毕通知
        /// </summary>
        /// <returns></returns>
        IEnumerator DelayLoadSceneOverOnLocalPlay()
        {
            yield return new WaitForSeconds(0.5f);
            GameObject.Find("system").GetComponent<DDSystem>().stageCtrl.EveryClientsLoadSceneOver();
        }
    }
}

/*
 * Sets up the post-match statistics screen. Start instantiates the UI prefab for the current
 * language, resets its scene cover and asks the master client by RPC for the statistics.
 * RpcShowStatisticsUI starts a coroutine that blocks game input, shows the statistics panel after
 * two frames, moves every hero off screen and then uncovers the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class PVPStatisticCtrl : MonoBehaviourPun
    {
        private UIMgr uiMgr;
        private DDSystem ddSystem;

        public List<GameObject> ui_pvp_statistics_list;

        private void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            // The language value indexes the prefab list directly, so the list needs one entry per
            // language, in enum order.
            GameObject obj = Instantiate(ui_pvp_statistics_list[(int)GameSettingMgr.singleton.language]);
            uiMgr = obj.GetComponent<UIMgr>();

            uiMgr.sceneChange.Default();
            
            ddSystem.photonView.RPC("RpcPVPStatistic", RpcTarget.MasterClient);
        }


        public void RpcShowStatisticsUI()
        {
            StartCoroutine(ShowStatisticsUI());
        }

        private IEnumerator ShowStatisticsUI()
        {
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            ddSystem.menuInputCtrl.SetMenuButtom();

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // 展示UI
            uiMgr.localPvPStatisticUI.Show();
            yield return new WaitForSeconds(0.5f);
            // 移动角色到画面外
            foreach (Hero h in ddSystem.heros)
            {
                if (h != null)
                {
                    // Each hero is moved off camera half a second after the panel appears and
                    // before the cover lifts.
                    h.transform.localPosition = new Vector3(-100, -100, 0);
                }
            }
            uiMgr.sceneChange.UnCover();
        }
    }
}

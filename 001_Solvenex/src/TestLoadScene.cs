/*
 * Synchronizes a test scene load over Photon. Every client reports to the master client on Start.
 * Once enough clients have reported, the master tells all of them either to load saves, for PVE,
 * or to go straight to the PVP loader scene.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class TestLoadScene : MonoBehaviourPun
    {
        private int loadSceneNum;
        DDSystem ddSystem;

        // Start is called before the first frame update
        void Start()
        {
            // Runs on the master client only, whichever client sent it.
            photonView.RPC("LoadSceneOver", RpcTarget.MasterClient);
        }

        [PunRPC]
        void LoadSceneOver()
        {
            loadSceneNum++;
            // Online games wait until the report count reaches player_num; other game types act on
            // the first report.
            if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
            {
                if (loadSceneNum >= GameSettingMgr.singleton.player_num)
                {
                    if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
                    {
                        photonView.RPC("LoadRecord", RpcTarget.All);
                    }
                    else
                    {
                        photonView.RPC("LoadScene", RpcTarget.All, "LoadPVPScene");
                    }
                }
            }
            else
            {
                if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
                {
                    photonView.RPC("LoadRecord", RpcTarget.All);
                }
                else
                {
                    photonView.RPC("LoadScene", RpcTarget.All, "LoadPVPScene");
                }
            }
        }

        [PunRPC]
        void LoadRecord()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            ddSystem.gameDataMgr.StartTest();
            StartCoroutine(CheckLoadData());
        }

        IEnumerator CheckLoadData()
        {
            // Polls at each frame end until loading completes, then loads the scene name stored
            // under "Test_SceneName" on this client only.
            while (!ddSystem.gameDataMgr.IsLoadRecordOver)
            {
                yield return new WaitForEndOfFrame();
            }
            string sceneName = PlayerPrefs.GetString("Test_SceneName");
            LoadScene(sceneName);
        }

        [PunRPC]
        void LoadScene(string scene_name)
        {
            // PVE already started test data in LoadRecord, so only other modes start it here.
            if(GameSettingMgr.singleton.gameMode != GameMode.PVE)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
                ddSystem.gameDataMgr.StartTest();
            }
            
            PhotonNetwork.LoadLevel(scene_name);
        }
    }
}

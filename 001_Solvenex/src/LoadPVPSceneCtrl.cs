/*
 * Resets the scene-change overlay with a yellow localized loading tip, then sends
 * RpcLoadPVPSceneOver to the master client once.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class LoadPVPSceneCtrl : MonoBehaviourPun
    {
        DDSystem ddSystem;
        bool isInit;

        void Awake()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        void Start()
        {
            UITextCtrl.Instance.GetComponent<UIChangeLanguageCtrl>().SpawnUIInGameObj();
        }

        void Update()
        {
            // Runs only on the first Update, after Awake has cached ddSystem.
            if (!isInit)
            {
                isInit = true;
                UIMgr.Instance.sceneChange.Default();
                // The language setting must be a valid index into loading_scene_str.
                UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.loading_scene_str[GameSettingMgr.singleton.language], Color.yellow);

                ddSystem.photonView.RPC("RpcLoadPVPSceneOver", RpcTarget.MasterClient);
            }
        }
    }
}

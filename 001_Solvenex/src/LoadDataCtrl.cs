/*
 * Shows the record-loading UI for the current language and sets the scene-change tip text. After
 * half a second it asks the game data manager on the system object to start loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class LoadDataCtrl : MonoBehaviour
    {
        public List<GameObject> ui_record_list;


        void Start()
        {
            // The language enum value indexes ui_record_list, so the list order must match the
            // enum.
            Instantiate(ui_record_list[(int)GameSettingMgr.singleton.language]);
            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.record_load_str[GameSettingMgr.singleton.language], Color.white);

            StartCoroutine(DelayLoadData());
        }

        IEnumerator DelayLoadData()
        {
            yield return new WaitForSeconds(0.5f);

            GameObject.Find("system").GetComponent<DDSystem>().gameDataMgr.StartLoadData();
        }
    }
}

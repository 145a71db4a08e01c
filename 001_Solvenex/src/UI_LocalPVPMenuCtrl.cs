/*
 * On Awake, creates the lobby prefab for the current language, using the language's int value as
 * the list index, then lifts the scene cover.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Solvenex
{
public class UI_LocalPVPMenuCtrl : MonoBehaviour
    { 
        public List<GameObject> ui_lobby_list;
        private void Awake()
        {
            Instantiate(ui_lobby_list[(int)GameSettingMgr.singleton.language]);
            UIMgr.Instance.sceneChange.UnCover();
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Solvenex {
    public class SceneItemMgr : MonoBehaviour
    {

        public List<string> sceneItem_prefab_name_list;

        /// <summary>
        /// Instantiates, as a master object at (50, 50, 0), the first listed prefab whose name is
        /// contained in the given name, and renames it to that full name. It returns null if none
        /// match. List order matters: with "chest" listed before "chest_big", the name
        /// "chest_big_3" spawns "chest".
        /// </summary>
        public GameObject GetSceneItemContainName(string name) {
            GameObject item = null;
            foreach(string i in sceneItem_prefab_name_list) {
                if (name.Contains(i)) {
                    item = PunGameLobbyCtrl.InstantiateMasterObject(i, new Vector3(50f, 50f, 0f), Quaternion.identity, 0, null);
                    item.name = name;//修改名字方便区分
                    break;
                }
            }
            return item;
        }

    }
}

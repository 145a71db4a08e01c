/*
 * Keeps an Inspector-filled list of NPC prefabs, clones the first one whose name matches exactly
 * (returning null when none does), and lists all prefab names in list order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex{
    public class NpcDataMgr : MonoBehaviour
    {
        public List<GameObject> npc_prefabs;

        public GameObject instantiateNpcByName(string name)
        {
            foreach (GameObject prefab_Iter in npc_prefabs)
            {
                if (prefab_Iter.name.Equals(name))
                {
                    var obj = GameObject.Instantiate(prefab_Iter);
                    // Removing Unity's "(Clone)" suffix makes the instance name equal the prefab
                    // name, so it can be matched by name again.
                    obj.name = obj.name.Replace("(Clone)", "");
                    return obj;
                }
            }
            return null;
        }

        public string[] getNpcPrefabNames(){
            var names = new string[npc_prefabs.Count];
            for(int i = 0 ; i < names.Length ; i ++){
                names[i] = npc_prefabs[i].name;
            }
            return names;
        }
    }

}

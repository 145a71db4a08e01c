/*
 * Creates gate key instances from a list of prefabs through
 * PunGameLobbyCtrl.InstantiateMasterObject. It uses either a uniformly random prefab or the first
 * prefab whose name matches. Instances spawn at (50, 50, 0), and KeyDropSys then moves them to the
 * drop point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class KeyMgr : MonoBehaviour
    {
        public List<GateKey> key_prefab_list;
        // Use this for initialization
        void Start()
        {
        }

        public GateKey getKeyColneByRandom()
        {
            if (key_prefab_list.Count > 0)
            {
                // A uniform pick: with three prefabs each has a one in three chance; an empty list
                // returns null.
                int random = Random.Range(0, key_prefab_list.Count);
                GateKey gateKey = PunGameLobbyCtrl.InstantiateMasterObject(
                    key_prefab_list[random].name,
                    new Vector3(50, 50, 0),
                    Quaternion.identity,
                    0,
                    null
                ).GetComponent<GateKey>();
                // Strips the suffix Unity adds to instantiated copies, so the instance carries its
                // prefab's name.
                gateKey.transform.name = gateKey.transform.name.Replace("(Clone)", "");
                return gateKey;
            }
            return null;
        }
        /// <summary>
        /// Returns null when no prefab has exactly this name; only the first match is used.
        /// </summary>
        public GateKey GetKeyCloneByName(string name)
        {
            GateKey result = null;
            for (int i = 0; i < key_prefab_list.Count; i++)
            {
                if (key_prefab_list[i].name.Equals(name))
                {
                    result = PunGameLobbyCtrl.InstantiateMasterObject(
                        key_prefab_list[i].name,
                        new Vector3(50, 50, 0),
                        Quaternion.identity,
                        0,
                        null
                    ).GetComponent<GateKey>();
                    result.transform.name = result.transform.name.Replace("(Clone)", "");
                    break;
                }
            }

            return result;
        }
    }
}

/*
 * Spawns small, mid and big soul network objects through the master-object instantiate helper.
 * Each soul is parked at born_pos with no rotation, and the "(Clone)" suffix is removed from its
 * name. The three getters differ only in which inspector-set prefab name they pass.
 */
#pragma warning disable 618
using System;
using UnityEngine;
using Solvenex;

public class SoulMgr : MonoBehaviour {

    public string soul_prefab_name;
    public string soul_mid_prefab_name;
    public string soul_big_prefab_name;

    void Start() {

    }

    public Soul GetSoul() {
        Soul soul = null;
        soul = PunGameLobbyCtrl.InstantiateMasterObject(soul_prefab_name, born_pos, Quaternion.identity, 0).GetComponent<Soul>();
        soul.transform.name = soul.transform.name.Replace("(Clone)", "");

        return soul;
    }

    public Soul GetBigSoul() {
        Soul soul = null;
        soul = PunGameLobbyCtrl.InstantiateMasterObject(soul_big_prefab_name, born_pos, Quaternion.identity, 0).GetComponent<Soul>();
        soul.transform.name = soul.transform.name.Replace("(Clone)", "");

        return soul;
    }

    public Soul GetMidSoul() {
        Soul soul = null;
        soul = PunGameLobbyCtrl.InstantiateMasterObject(soul_mid_prefab_name, born_pos, Quaternion.identity, 0).GetComponent<Soul>();
        soul.transform.name = soul.transform.name.Replace("(Clone)", "");

        return soul;
    }

    /// <summary>
    /// The two-argument Vector3 constructor leaves z at 0, giving an off-screen spawn point of
    /// (-50, -50, 0).
    /// </summary>
    private Vector3 born_pos = new Vector3(-50, -50);
}

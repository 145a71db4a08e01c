/*
 * On the master client only, gives each hero one weapon picked at random from weaponPrefabList. A
 * coroutine waits until the PVP mode exists and the hero count equals the configured player count,
 * then creates one equipment clone per hero. It then waits until PVPStageCtrl reports
 * isCanResetParam before giving clone i to hero i through PickUpOnServer.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class PVP_ChangeWeapon : MonoBehaviour
    {
        public List<Equipment> weaponPrefabList;
        DDSystem ddsystem;
        PVPStageCtrl pvpStageCtrl;
        List<Equipment> equipList;

        // Start is called before the first frame update
        void Start()
        {
            ddsystem = GameObject.Find("system").GetComponent<DDSystem>();
            pvpStageCtrl = GameObject.Find("PVP_StageCtrl").GetComponent<PVPStageCtrl>();
            equipList = new List<Equipment>();

            if (PhotonNetwork.IsMasterClient)
            {
                StartCoroutine(DelayChangeWeapon());
            }
        }

        IEnumerator DelayChangeWeapon()
        {
            while (true)
            {
                if (null != ddsystem.pvpMgr.pvpMode && GameSettingMgr.singleton.player_num == ddsystem.heros.Count)
                {
                    break;
                }

                yield return new WaitForEndOfFrame();
            }

            foreach (Hero h in ddsystem.heros)
            {
                // The integer Random.Range excludes the upper bound, so every prefab index can be
                // drawn, and several heroes can get the same weapon.
                int a = Random.Range(0, weaponPrefabList.Count);
                Equipment e = ddsystem.equipMgr.getEquipmentCloneAndInit(weaponPrefabList[a]);
                equipList.Add(e);
            }

            while (true)
            {
                if (pvpStageCtrl.isCanResetParam)
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
            // Clones are matched to heroes by list position, so the two lists line up only while
            // heros keeps the order and count it had when the clones were made.
            for (int i = 0; i < ddsystem.heros.Count; ++i)
            {
                if (ddsystem.heros[i] != null && equipList[i] != null)
                {
                    equipList[i].PickUpOnServer(ddsystem.heros[i].NetId, 0);
                }
            }
        }
    }
}

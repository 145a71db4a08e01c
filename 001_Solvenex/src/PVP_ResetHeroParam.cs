/*
 * Resets every hero's stats to fixed values, ignoring equipment, once the PVP stage controller
 * allows it. InitPara polls PVPStageCtrl.isCanResetParam at each end of frame and then waits two
 * more frames. It then calls ReSetWithoutEquipment with reSetHp, reSetAttack and reSetDefence on
 * each hero in the list. It runs on every client, with no master check.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class PVP_ResetHeroParam : MonoBehaviour
    {
        public int reSetHp = 100;
        public int reSetAttack = 10;
        public int reSetDefence = 5;

        DDSystem ddSystem;
        PVPStageCtrl pvpStageCtrl; 
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            pvpStageCtrl = GameObject.Find("PVP_StageCtrl").GetComponent<PVPStageCtrl>();
            StartCoroutine(InitPara());
        }
        System.Collections.IEnumerator InitPara()
        {
            while(!pvpStageCtrl.isCanResetParam)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            for(int i = 0; i < ddSystem.heros.Count; i++)
            {
                ddSystem.heros[i].ReSetWithoutEquipment(reSetHp, reSetAttack, reSetDefence);
            }
        }

    }
}

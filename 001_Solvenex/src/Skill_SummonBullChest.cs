/*
 * Summons one chest near the owning hero on init, and only the Photon master client creates it.
 * isSummon is saved and restored, so a repeated init or a restored state does not summon again.
 */
using UnityEngine;
using System;
using DrareRix;
using Photon.Pun; 

namespace Solvenex
{
    public class Skill_SummonBullChest : ExtraObjInNet
    {

        public GameObject chestPrefab;
        private bool isSummon;

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            if (isSummon || OwnerHero == null)
            {
                return;
            }

            // The flag is set before the master check, so other clients also mark the summon as
            // done.
            isSummon = true;

            //主机才能召唤
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            GameObject chestObj = PunGameLobbyCtrl.InstantiateMasterObject(chestPrefab.name, new Vector3(-1000, -1000, 0), Quaternion.identity, 0, null);
            Vector3 bornPos = OwnerHero.transform.position;
            // The int overload of Random.Range excludes its maximum, so x shifts by a whole number
            // from -2 to 1. y shifts by a float within ±0.5.
            bornPos.x += UnityEngine.Random.Range(-2, 2);
            bornPos.y += UnityEngine.Random.Range(-.5f, .5f);
            chestObj.BroadcastMessage("RpcFallToGround", bornPos);
        }


        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isSummon", isSummon);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isSummon", out isSummon);
        }
    }
}

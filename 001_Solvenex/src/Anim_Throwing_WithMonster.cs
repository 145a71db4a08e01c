/*
 * Lets a thrown bullet carry a monster. CreateMonster records which prefab to use and shows its
 * slot. SpawnMonster later hides every slot, then only the Photon master client creates the chosen
 * monster over the network. The new monster's PhotonView id and this object's x and y are joined
 * into one string and sent to all clients through ddSystem's RpcSpawnMonster.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class Anim_Throwing_WithMonster : Anim_Throwing_Bullet
    {
        [SerializeField]
        private Transform[] monsterSlots;
        [SerializeField]
        private GameObject[] monsterPrefabs;
        private int monsterIndex;
        private bool hasMonster;
        private bool enableSpawnMonster = true;

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// index must be valid in both monsterSlots and monsterPrefabs, since SpawnMonster reuses
        /// it to pick the prefab.
        /// </summary>
        public void CreateMonster(int index)
        {
            if (!enableSpawnMonster) return;
            hasMonster = true;
            monsterIndex = index;
            monsterSlots[index].gameObject.SetActive(true);
        }

        private void SpawnMonster()
        {
            // Slots are hidden on every client, before the master-client and hasMonster checks.
            foreach (Transform tf in monsterSlots)
            {
                tf.gameObject.SetActive(false);
            }
            if (!enableSpawnMonster) return;
            if (!PhotonNetwork.IsMasterClient) return;
            if (!hasMonster) return;
            GameObject monster = PunGameLobbyCtrl.InstantiateMasterObject(monsterPrefabs[monsterIndex].name, Vector3.zero, Quaternion.identity, 0);
            PhotonView photonView = monster.GetComponent<PhotonView>();
            // View id 1001 at (3.5, -2) gives 1001_3.5_-2.
            string funcName = photonView.ViewID + "_" + transform.position.x + "_" + transform.position.y;
            DDSystem.FuncRpcString func = ddSystem.RpcSpawnMonster;
            ddSystem.CallRpcByViewID(RpcTarget.All, func, ddSystem.photonView.ViewID, new object[] { funcName });
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("monsterIndex", monsterIndex);
            saveDict.SetAttribute("hasMonster", hasMonster);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("monsterIndex", out monsterIndex);
            saveDict.TryGetAttribute("hasMonster", out hasMonster);
        }
    }
}

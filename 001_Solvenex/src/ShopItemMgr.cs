/*
 * Runs once on the master client only. It marks one seeded pair of shop pedestals to sell fixed
 * equipment, and if this object carries MonsterData it records that monster as killed. The
 * pedestals read isInsuranceForEquip once, on their first master Update, so it must be set before
 * then.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex {
    public class ShopItemMgr : MonoBehaviourPun {

        private DDSystem ddSystem;

        private void Start() {
            if (!PhotonNetwork.IsMasterClient) return;
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            GameObject shop = GameObject.Find("goods");
            // Looks for a "goods" object first and falls back to "shop".
            if (null == shop) {
                shop = GameObject.Find("shop");
            }
            if (null != shop) {
                ShopItemPedestal[] pedestals = shop.GetComponentsInChildren<ShopItemPedestal>();
                int count = pedestals.Length;
                // With fewer than four pedestals nothing is marked, and every pedestal rolls
                // normally.
                if (count >= 4) {
                    UnityEngine.Random.State last_random = UnityEngine.Random.state;
                    UnityEngine.Random.InitState(ddSystem.GetSyncSeed(
                        name + "_" + transform.GetSiblingIndex().ToString() + "_" + ddSystem.stageCtrl.level.ToString() + "_" + ddSystem.stageCtrl.stageIndex.ToString()));
                    int index = UnityEngine.Random.Range(0, count);
                    pedestals[index].isInsuranceForEquip = 2;
                    // The neighbour wraps around. With 5 pedestals and a roll of 4, pedestal 4
                    // gets armor (2) and pedestal 0 gets a weapon (1).
                    index = (index + 1) % count;
                    pedestals[index].isInsuranceForEquip = 1;
                    // Restoring the saved random state keeps the seeded roll from disturbing other
                    // random calls.
                    UnityEngine.Random.state = last_random;
                }
            }
            //判断打死的是否为怪物,为怪物时添加进manualData
            MonsterData monsterData = GetComponent<MonsterData>();
            if (null != monsterData) {
                ddSystem.manualDataMgr.AddKilledMonster(monsterData.Manual_Name);
            }
        }
    }
}

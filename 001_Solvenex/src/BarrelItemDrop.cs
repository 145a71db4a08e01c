/*
 * Drops loot where a barrel breaks, but only on the Photon master client, so a single client in
 * the room spawns it. A coin drop is tried first, and a supply drop happens only when the coin
 * drop returns null.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class BarrelItemDrop : MonoBehaviour
    {
        [SerializeField]
        private int _coinDropProp = 4;
        [SerializeField]
        private int _supplyDropProp = 8;

        //从系统获取道具掉落系统
        private DDSystem ddSystem;

        private void Start()
        {
            // The DDSystem is looked up once from the object named "system", so ItemDrop relies on
            // Start having run first.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        //破坏会调用物品掉落
        private void ItemDrop()
        {
            //中控节点处理物品掉落
            if (PhotonNetwork.IsMasterClient)
            {
                //当物品掉落没有土豆，会依序掉补给，反之，就掉落土豆
                Item prop = ddSystem.itemDropSys.coin_dropSys.EntityBreak(transform.position, _coinDropProp);
                if (null == prop)
                {
                    ddSystem.itemDropSys.supply_dropSys.EntityBreak(transform.position, _supplyDropProp);
                }
            }
        }
    }
}

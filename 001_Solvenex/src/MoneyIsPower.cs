/*
 * On pickup, adds current money times atk_add_per_coin, rounded up, to Attack (9 coins at 0.5 give
 * 5), then passes that same money amount to AddMoneyOnServer.
 */
using System;
using UnityEngine;

namespace Solvenex
{
    public class MoneyIsPower : PropTreasure
    {
        public float atk_add_per_coin = 0.5f;

        protected override void PickUp()
        {
            base.PickUp();

            int currMoney = ddSystem.bagMgr.GetBagSystem(props.Owner.NetId).GetMoney();
            int addAtk = Mathf.CeilToInt(currMoney * atk_add_per_coin);
            props.Owner.Attribute.Attack += addAtk;

            ddSystem.bagMgr.GetBagSystem(props.Owner.NetId).AddMoneyOnServer(currMoney, true);
        }
    }
}

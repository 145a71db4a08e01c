/*
 * Item data for a coin prefab: its coin type and an extra integer, with a Clone that copies them
 * and the shared item fields into a new CoinInfo.
 */
using UnityEngine;
using System;

namespace Solvenex
{
    [System.Serializable]
    public class CoinInfo : ItemInfo
    {
        public int hotfix_type = 0;
        public  Coin.CoinType type = Coin.CoinType.COIN;

        /// <summary>
        /// Field-by-field copy; a field added here or in ItemInfo is lost in clones unless it is
        /// assigned below.
        /// </summary>
        public override ItemInfo Clone()
        {
            CoinInfo clone = new CoinInfo();
            clone.itemName = this.itemName;
            clone.dropConditions = this.dropConditions;
            clone.icon_name = this.icon_name;
            clone.itemNameForShow = this.itemNameForShow;
            clone.intro = this.intro;
            clone.typeIndex = this.typeIndex;
            clone.isCanDrop = this.isCanDrop;
            clone.hotfix_type = this.hotfix_type;
            clone.type = this.type;
            clone.visible = this.visible;
            return clone;
        }
    }

}

/*
 * Defines a serializable supply entry that extends ItemInfo with a hotfix type and a supply type.
 * Clone builds a new SupplyInfo from the listed fields, so any field not listed there keeps its
 * default in the copy.
 */
using System;
using DrareRix;
using UnityEngine;
using Solvenex;

[Serializable]
public class SupplyInfo : ItemInfo {
   
    public int hotfix_type;
    public Supply.SupplyType supplyType;
    public override ItemInfo Clone() {
        return new SupplyInfo {
            itemName = this.itemName,
            dropConditions=this.dropConditions,
            icon_name = this.icon_name,
            itemNameForShow = this.itemNameForShow,
            intro = this.intro,
            typeIndex = this.typeIndex,
            isCanDrop = this.isCanDrop,
            hotfix_type = this.hotfix_type,
            supplyType = this.supplyType,
            visible = this.visible
        };
    }

    
}

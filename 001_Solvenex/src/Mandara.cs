/*
 * Restores the owner to full HP, shows the heal number, attaches the supply effect, plays the
 * pickup sound, and then destroys the prop.
 */
using UnityEngine;

namespace Solvenex
{
    public class Mandara : PropActive
    {
        public override void Use()
        {
            base.Use();
            props.Owner.propertiesInspector.CurrentHp = props.Owner.propertiesInspector.maxHp;
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PlayerRestoreHP);
            // The number shown is maxHp even when the owner was missing less; at 70 of 100 HP it
            // still shows 100.
            props.Owner.DamageValueShow(props.Owner.propertiesInspector.maxHp, false, Debuff.DebuffType.None);
            var supply_obj = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
            var noumenon = props.Owner.transform.Find("noumenon");
            supply_obj.transform.parent = noumenon;
            supply_obj.transform.localPosition = new Vector3(-noumenon.transform.localPosition.x, -props.Owner.BodyHeight, 0);
            ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_supply.ToString(), false, false, true);
            props.DestorySelf();
        }
    }
}

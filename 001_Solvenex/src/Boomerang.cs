/*
 * Using the item makes the owner fire a boomerang. Damage is written to the owner's own damage
 * object. The owner's Extra_DamageObject is then given the prefab, flight distance and target and
 * spawns it, and the item is destroyed.
 */
using UnityEngine;
namespace Solvenex
{

    public class Boomerang : PropActive
    {
        public GameObject boomerang_prefab;
        public int extra_damage = 20;
        public float fly_dist = 6.0f;

        public override void Use()
        {
            base.Use();
            DamageInfo damageInfo = props.Owner.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Attack counts 1.5 times here: extra_damage 20 plus attack 10 gives 35, and factor 1
            // keeps it at 35.
            damageInfo.damage = (int)((extra_damage + props.Owner.Attribute.Attack  * 1.5f)*props.Owner.actPropsDamageFactor);
            Extra_DamageObject extra_damageObj = props.Owner.GetComponent<Extra_DamageObject>();
            extra_damageObj.extra_damageObject = boomerang_prefab;
            extra_damageObj.fly_Dist = fly_dist;
            extra_damageObj.MsgSetupAttackTarget(props.Owner.transform);
            extra_damageObj.bornExtraDamageObj(Creature.CreatureType.Player);
            props.DestorySelf();

            // Ludeo 事件报告：玩家主动使用投掷道具（回旋镖）
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PlayerItemThrown);
        }
    }
}

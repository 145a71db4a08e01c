/*
 * Throws a dagger. The damage is computed onto the owner's own damage object, and the prefab is
 * picked from the owner's magic scabbard type. The owner's Extra_DamageObject then spawns it over
 * fly_dist. Each of the four element scabbards adds a flat 10 damage, and the KnivesParty daily
 * task doubles the total after that. The item is destroyed after the spawn.
 */
using UnityEngine;
namespace Solvenex
{

    public class DaggerItem : PropActive
    {
        public GameObject dagger_prefab;
        public GameObject dagger_fire_prefab;
        public GameObject dagger_ice_prefab;
        public GameObject dagger_poison_prefab;
        public GameObject dagger_electric_prefab;
        public int extra_damage = 20;
        public float fly_dist = 6.0f;

        public override void Use()
        {
            base.Use();
            DamageInfo damageInfo = props.Owner.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Example: extra_damage 20, attack 10 and factor 1 give (int)(20 + 15) = 35.
            damageInfo.damage = (int)((extra_damage + props.Owner.Attribute.Attack * 1.5f) * props.Owner.actPropsDamageFactor);
            Extra_DamageObject extra_damageObj = props.Owner.GetComponent<Extra_DamageObject>();
            // For a scabbard type outside these five branches, extra_damageObject keeps whatever
            // prefab it held before.
            if (props.Owner.magicScabbardType == MagicScabbardOfDagger.MagicScabbardType.None)
            {
                extra_damageObj.extra_damageObject = dagger_prefab;
            }
            else if (props.Owner.magicScabbardType == MagicScabbardOfDagger.MagicScabbardType.Fire)
            {
                extra_damageObj.extra_damageObject = dagger_fire_prefab;
                damageInfo.damage += 10;
            }
            else if (props.Owner.magicScabbardType == MagicScabbardOfDagger.MagicScabbardType.Ice)
            {
                extra_damageObj.extra_damageObject = dagger_ice_prefab;
                damageInfo.damage += 10;
            }
            else if (props.Owner.magicScabbardType == MagicScabbardOfDagger.MagicScabbardType.Poison)
            {
                extra_damageObj.extra_damageObject = dagger_poison_prefab;
                damageInfo.damage += 10;
            }
            else if (props.Owner.magicScabbardType == MagicScabbardOfDagger.MagicScabbardType.Electric)
            {
                extra_damageObj.extra_damageObject = dagger_electric_prefab;
                damageInfo.damage += 10;
            }
            damageInfo.attacker_team_type = props.Owner.MyTeamType;

            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.KnivesParty))
            {
                // The doubling comes after the +10 bonus, so a fire dagger at 35 becomes 45 and
                // then 90.
                damageInfo.damage = Mathf.FloorToInt(damageInfo.damage * 2.0f);
            }

            // fly_Dist is set on the shared component at each throw, since other items also write
            // it; the magic orb, for example, sets it to 0.
            extra_damageObj.fly_Dist = fly_dist;
            extra_damageObj.MsgSetupAttackTarget(props.Owner.transform);
            extra_damageObj.bornExtraDamageObj(Creature.CreatureType.Player);
            props.DestorySelf();

            // Ludeo 事件报告：玩家主动使用投掷道具（飞刀）
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PlayerItemThrown);
        }
    }
}

/*
 * Hands the skull prefab to the owner's Extra_DamageObject, triggers it with skull_num set to 3,
 * and then destroys the prop.
 */
using Solvenex;
using UnityEngine;

namespace Solvenex
{   
    public class SummonSkull : PropActive
    {
        public GameObject skull_prefab;

        public override void Use()
        {
            if (props.Owner == null)
            {
                return;
            }

            base.Use();
            var extra_damage = props.Owner.GetComponent<Extra_DamageObject>();
            extra_damage.Extra_damageObject_inNet = skull_prefab;
            var raw_skull_num = skull_prefab.GetComponent<Skill_Skull_Summon>().skull_num;
            // The count is changed on the prefab itself and put back after the call, so later
            // users of the prefab see its configured value.
            skull_prefab.GetComponent<Skill_Skull_Summon>().skull_num = 3;
            extra_damage.bornExtraDamageObj_inNet(Creature.CreatureType.Player);
            skull_prefab.GetComponent<Skill_Skull_Summon>().skull_num = raw_skull_num;

            props.DestorySelf();
        }
    }
}

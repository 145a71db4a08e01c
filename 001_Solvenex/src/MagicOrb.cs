/*
 * Using the item passes the crystal prefab to the owner's Extra_DamageObject, sets the flight
 * distance to 0, spawns it through the networked path and destroys the item.
 */
using UnityEngine;
namespace Solvenex
{
    public class MagicOrb : PropActive
    {
        public GameObject magicCrystal_prefab;
        public int damage;
        public override void Use()
        {

			base.Use();
            Extra_DamageObject extra_damageObj = props.Owner.GetComponent<Extra_DamageObject>();
            extra_damageObj.Extra_damageObject_inNet = magicCrystal_prefab;
            extra_damageObj.fly_Dist = 0.0f;
            extra_damageObj.bornExtraDamageObj_inNet(Creature.CreatureType.Player);
            props.DestorySelf();

		}
    }
}

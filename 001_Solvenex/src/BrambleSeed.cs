/*
 * Using the item hands the seed prefab to the owner's Extra_DamageObject, spawns it through the
 * networked path as a player attack, then destroys the item.
 */
using UnityEngine;
namespace Solvenex
{
    public class BrambleSeed : PropActive
    {
        public GameObject seed_prefab;
        public override void Use()
        {
            base.Use();
            Debug.LogWarning(name+"  use  " + props.NetId);
            Extra_DamageObject extra_damageObj = props.Owner.GetComponent<Extra_DamageObject>();
            extra_damageObj.Extra_damageObject_inNet = seed_prefab;
            extra_damageObj.bornExtraDamageObj_inNet(Creature.CreatureType.Player);
            props.DestorySelf();
        }
    }
}

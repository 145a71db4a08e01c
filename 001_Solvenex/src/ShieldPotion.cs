/*
 * Drinking spawns a shield effect on the owner's body and adds white HP equal to powerValue
 * percent of max HP.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    public class ShieldPotion : Potion
    {
        public GameObject get_shield_effect_prefab;
        protected override void DrinkPotion(int seed)
        {
            base.DrinkPotion(seed);
            getShield();
        }
        void getShield()
        {
            var getShield_effect = GameObject.Instantiate<GameObject>(get_shield_effect_prefab);
            getShield_effect.transform.parent = Owner.NoumenonTransform;
            getShield_effect.transform.localPosition = new Vector3(-0.3f, -0.3f, -0.2f);

            // Integer math: max HP 250 at powerValue 30 gives 7500 / 100 = 75, which is added to
            // the current white HP.
            int extraWhiteHp = Owner.propertiesInspector.maxHp * powerValue / 100 + Owner.propertiesInspector.WhiteHp;
            Owner.propertiesInspector.WhiteHp = extraWhiteHp;
        }

    }
}

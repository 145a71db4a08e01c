/*
 * Swaps two of the owner's base attributes (attack, defence, HP). The value of attribute_1 is
 * written into attribute_2, and attribute_2's previous value is written back into attribute_1. The
 * owner's components are then asked to recompute their derived properties.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    public class AttributeExchangePotion : Potion
    {
        public Equipment.EquipAttributeType attribute_1;
        public Equipment.EquipAttributeType attribute_2;

        protected override void DrinkPotion(int seed)
        {
            base.DrinkPotion(seed);
            switch (attribute_1)
            {
                case Equipment.EquipAttributeType.ATTACK:
                    int atk = Owner.Attribute.Attack;
                    // Example: ATTACK 5 and DEFENCE 8 become ATTACK 8 and DEFENCE 5. If both
                    // fields name the same attribute, the value is written back unchanged.
                    Owner.Attribute.Attack = (int)GetAttributeValue(attribute_2, atk);
                    break;
                case Equipment.EquipAttributeType.DEFENCE:
                    int def = Owner.Attribute.Defence;
                    Owner.Attribute.Defence = (int)GetAttributeValue(attribute_2, def);
                    break;
                case Equipment.EquipAttributeType.HP:
                    int hp = Owner.Attribute.HP;
                    Owner.Attribute.HP = (int)GetAttributeValue(attribute_2, hp);
                    break;
            }

            //属性重新修正
            Owner.BroadcastMessage("rectifyPropertiesInspector");
        }

        /// <summary>
        /// Writes value into the given attribute and returns that attribute's old value; a type
        /// outside the three cases writes nothing and returns 0.
        /// </summary>
        private float GetAttributeValue(Equipment.EquipAttributeType type, float value)
        {
            float result = 0f;
            switch (type)
            {
                case Equipment.EquipAttributeType.ATTACK:
                    result = Owner.Attribute.Attack;
                    Owner.Attribute.Attack = (int)value;
                    break;
                case Equipment.EquipAttributeType.DEFENCE:
                    result = Owner.Attribute.Defence;
                    Owner.Attribute.Defence = (int)value;
                    break;
                case Equipment.EquipAttributeType.HP:
                    result = Owner.Attribute.HP;
                    Owner.Attribute.HP = (int)value;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Does nothing, since the swap happens once on drinking.
        /// </summary>
        [DoNotRenameAttribute]
        protected override void TakeEffect()
        {
        }
    }
}

/*
 * Gives the drinker a chosen debuff for 8 s unless a seeded roll resists it, with a 0.5 s tick
 * interval. On each tick the owner's weapon is imbued with the element matching debuffType. This
 * needs a damageObject with DamageInfo, at least one imbue hand, no element imbue already on, and
 * that type not yet in imbueTypes.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{

    public class IceMagicPotion : Potion
    {//冰魔药水

        //目标debuff类型
        public Debuff.DebuffType debuffType;

        //吃药方法
        protected override void DrinkPotion(int seed)
        {
            // Set before the base drink call.
            takeEffect_interval = 0.5f;

            Random.State oldState = Random.state;
            Random.InitState(seed);
            int random = Random.Range(0, 100);
            Random.state = oldState;

            // Here the base drink runs before the resist check, so a resisted drink skips only the
            // debuff.
            base.DrinkPotion(seed);

            if (random < Owner.badPotionResistPercent)
            {
                ShowResistDrinkTips();
                return;
            }

            // The debuff lasts a fixed 8 seconds, separate from the potion's duration field.
            Owner.GetDebuff(debuffType, 0, 8f, 1,null);
        }

        //冰魔药水会改变
        [DoNotRename]
        protected override void TakeEffect()
        {
            base.TakeEffect();
            Transform hand = Owner.transform.Find("noumenon/damageObject");
            if (hand != null && hand.GetComponent<DamageInfo>() != null)
            {
                if (Owner.weaponImbue_lHand != null || Owner.weaponImbue_rHand != null)
                {
                    if (!Owner.IsImbueElement)
                    {
                        // Created on first use so the Contains checks below work.
                        if (null == Owner.imbueTypes)
                        {
                            Owner.imbueTypes = new System.Collections.Generic.List<WeaponImbue.WeaponImbueType>();
                        }
                        // Burned maps to fire, Freezing to ice, Poisoned to poison and Electrical
                        // to electricity; any other debuff type imbues nothing. The Contains
                        // checks stop a repeat tick from imbuing the same type again.
                        switch (debuffType)
                        {
                            case Debuff.DebuffType.Burned:
                                if (!Owner.imbueTypes.Contains(WeaponImbue.WeaponImbueType.fire))
                                {
                                    Owner.imbueWeapon(WeaponImbue.WeaponImbueType.fire);
                                }
                                break;
                            case Debuff.DebuffType.Freezing:
                                if (!Owner.imbueTypes.Contains(WeaponImbue.WeaponImbueType.ice))
                                {
                                    Owner.imbueWeapon(WeaponImbue.WeaponImbueType.ice);
                                }
                                break;
                            case Debuff.DebuffType.Poisoned:
                                if (!Owner.imbueTypes.Contains(WeaponImbue.WeaponImbueType.poison))
                                {
                                    Owner.imbueWeapon(WeaponImbue.WeaponImbueType.poison);
                                }
                                break;
                            case Debuff.DebuffType.Electrical:
                                if (!Owner.imbueTypes.Contains(WeaponImbue.WeaponImbueType.electricity))
                                {
                                    Owner.imbueWeapon(WeaponImbue.WeaponImbueType.electricity);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
    }
}

/*
 * Applies an effect that depends on the potion's type. Harmful types first get a seeded resistance
 * roll that can cancel drinking. Each TakeEffect call then changes the owner's HP, attack,
 * defence, max HP or move speed and shows the effect. Healing types spread a percentage of max HP
 * over the duration and hand out the remainder on the tick where the timer has run out, so
 * truncation loses nothing. Attack and defence changes are clamped so the base attribute ends at
 * zero or above, and the inspector copy moves by the same amount.
 */
using Newtonsoft.Json.Linq;
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    public class AttributePotion : Potion
    {
        protected override void DrinkPotion(int seed)
        {
            if (IsBadPotion())
            {
                // Saves and restores Unity's global random state around a roll seeded with seed,
                // so the result depends only on the seed and other users of Random see no change.
                Random.State temp = Random.state;
                Random.InitState(seed);
                int random = Random.Range(0, 100);
                Random.state = temp;
                // The roll is 0..99, so a resist percent of 30 resists on rolls 0 to 29; a
                // resisted potion skips the base drink entirely.
                if (random < Owner.badPotionResistPercent)
                {
                    ShowResistDrinkTips();
                    return;
                }
            }

            base.DrinkPotion(seed);
        }

        /// <summary>
        /// The types listed here are the harmful ones that face the resist roll; any other type is
        /// drunk without a roll.
        /// </summary>
        private bool IsBadPotion()
        {
            switch (type)
            {
                case Potion.PotionType.Rotten_Potion:
                case Potion.PotionType.Poision:
                case Potion.PotionType.Weaken_Potion:
                case Potion.PotionType.Fragile_Potion:
                case Potion.PotionType.Dull_Potion:
                case Potion.PotionType.Potion_of_Impoverishment:
                case Potion.PotionType.Rum:
                case Potion.PotionType.Blind_Potion:
                case Potion.PotionType.Fart_Machine:
                case Potion.PotionType.Weak_Poison:
                case Potion.PotionType.Weak_Weaken_Potion:
                case Potion.PotionType.Weak_Fragile_Potion:
                case Potion.PotionType.Weak_Rotten_Potion:
                case Potion.PotionType.Strong_Poison:
                case Potion.PotionType.Strong_Impoverishment_potion:
                case Potion.PotionType.Strong_Weaken_Potion:
                case Potion.PotionType.Strong_Fragile_Potion:
                case Potion.PotionType.Strong_Rotten_Potion:
                    return true;
            }
            return false;
        }

        [DoNotRenameAttribute]
        protected override void TakeEffect()
        {
            base.TakeEffect();
            TriggerEffect();
        }

        private void TriggerEffect()
        {
            int add;
            switch (type)
            {
                case Potion.PotionType.Lesser_Healing_Potion:
                case Potion.PotionType.Healing_Potion:
                case Potion.PotionType.Super_Healing_Potion:
                case Potion.PotionType.Lesser_Sustained_Healing_Potion:
                case Potion.PotionType.Sustained_Healing_Potion:
                case Potion.PotionType.Rotten_Potion:
                case Potion.PotionType.Weak_Rotten_Potion:
                case Potion.PotionType.Strong_Sustained_Healing_Potion:
                case Potion.PotionType.Strong_Rotten_Potion:
                    add = 0;
                    // powerValue is a percentage of max HP; with no duration it is applied at
                    // once, e.g. 10 with max HP 150 adds 15.
                    if (duration <= 0)
                    {
                        add = (int)((powerValue / 100f) * Owner.propertiesInspector.maxHp);
                    }
                    else
                    {
                        // Per-tick percentage. On the tick where timer has run out, the amount is
                        // the full total minus what duration - 1 truncated ticks already gave.
                        // Example: powerValue 10, duration 3, max HP 100: eachValue 3.33 gives 3
                        // per tick, and the last tick adds 10 - 3 * 2 = 4, for 10 in all.
                        float eachValue = (float)powerValue / duration;
                        if (timer <= 0)
                        {
                            int lastSum = (int)((powerValue / 100f) * Owner.propertiesInspector.maxHp);
                            int eachSum = (int)((eachValue / 100f) * Owner.propertiesInspector.maxHp);
                            eachSum *= (duration - 1);
                            add = lastSum - eachSum;
                        }
                        else
                        {
                            add = (int)((eachValue / 100f) * Owner.propertiesInspector.maxHp);
                        }
                    }
                    if (add > 0)
                    {
                        Owner.propertiesInspector.CurrentHp += add;
                        Owner.DamageValueShow(add, false, Debuff.DebuffType.None);
                    }
                    else
                    {
                        Owner.propertiesInspector.CurrentHp += add;
                        Owner.DamageValueShow(add, false, Debuff.DebuffType.None);
                    }
                    //血量不能低于0，当人物处于活着的时候
                    if (Owner.IsAlive && Owner.propertiesInspector.CurrentHp <= 0)
                    {
                        // Negative amounts from the rotten types therefore stop at 1 HP instead of
                        // killing a living owner.
                        Owner.propertiesInspector.CurrentHp = 1;
                        timer = 0f;
                    }

                    ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PlayerRestoreHP);
                    break;
                case Potion.PotionType.Strength_Potion:
                case Potion.PotionType.Weaken_Potion:
                case Potion.PotionType.Weak_Strength_Potion:
                case Potion.PotionType.Weak_Weaken_Potion:
                case Potion.PotionType.Strong_Strength_Potion:
                case Potion.PotionType.Strong_Weaken_Potion:
                    // Clamp: with Attack 3 and powerValue -5 the change becomes -3, leaving attack
                    // at 0 rather than -2.
                    add = (Owner.Attribute.Attack + powerValue) > 0 ? powerValue : (0 - Owner.Attribute.Attack);
                    Owner.propertiesInspector.attack += add;
                    Owner.Attribute.Attack += add;
                    break;
                case Potion.PotionType.Fragile_Potion:
                    {
                        int _add = (Owner.Attribute.Defence + powerValue) > 0 ? powerValue : (0 - Owner.Attribute.Defence);
                        Owner.propertiesInspector.defence += _add;
                        Owner.Attribute.Defence += _add;

                        // A positive power lowers move speed by 0.01 and a negative one raises it
                        // by 0.01, on top of the clamped defence change.
                        float speedAdd = powerValue > 0 ? -0.01f : 0.01f;
                        Owner.moveSpeed_factor += speedAdd;
                        break;
                    }
                case Potion.PotionType.Sturdy_Potion:
                case Potion.PotionType.Weak_Sturdy_Potion:
                case Potion.PotionType.Weak_Fragile_Potion:
                case Potion.PotionType.Strong_Sturdy_Potion:
                    {
                        int _add = (Owner.Attribute.Defence + powerValue) > 0 ? powerValue : (0 - Owner.Attribute.Defence);
                        Owner.propertiesInspector.defence += _add;
                        Owner.Attribute.Defence += _add;
                        break;
                    }
                case Potion.PotionType.Strong_Fragile_Potion:
                    {
                        int _add = (Owner.Attribute.Defence + powerValue) > 0 ? powerValue : (0 - Owner.Attribute.Defence);
                        Owner.propertiesInspector.defence += _add;
                        Owner.Attribute.Defence += _add;

                        // Same as the Fragile case, but with a 0.02 speed step.
                        float speedAdd = powerValue > 0 ? -0.02f : 0.02f;
                        Owner.moveSpeed_factor += speedAdd;
                        break;
                    }
                case Potion.PotionType.Potion_of_Life:
                case Potion.PotionType.Weak_Potion_of_Life:
                case Potion.PotionType.Strong_Potion_of_Life:
                    // A flat amount, not a percentage: max HP, current HP and the base HP
                    // attribute all rise by powerValue.
                    Owner.propertiesInspector.maxHp += powerValue;
                    Owner.propertiesInspector.CurrentHp += powerValue;
                    Owner.Attribute.HP += powerValue;

                    ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PlayerRestoreHP);
                    break;
            }

            // Runs for every type, including types that no case handles.
            ShowEffect();
        }
    }
}

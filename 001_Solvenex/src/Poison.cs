/*
 * Poisons the drinker unless a seeded resistance roll succeeds. On each tick, the strong variant
 * also adds a poison imbue to an already imbued weapon.
 */
using UnityEngine;

namespace Solvenex {
    public class Poison : Potion {
        public int damage = 3;
        protected override void DrinkPotion(int seed) {
            // 抵抗类物品
            Random.State state = Random.state;
            Random.InitState(seed);
            int prob = Random.Range(0, 100);
            Random.state = state;
            if (prob < Owner.badPotionResistPercent) {
                ShowResistDrinkTips();
                return;
            }

            base.DrinkPotion(seed);
            // The per-tick poison amount is damage percent of the owner's maximum HP, so the
            // default 3 on a 200 HP owner gives 6.
            Owner.GetDebuff(Debuff.DebuffType.Poisoned, Mathf.RoundToInt(damage * Owner.propertiesInspector.maxHp / 100), duration, 1);
            Owner.GetComponent<HeroAnim>().beAttacked(0);

        }
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        protected override void TakeEffect() {
            // Only Strong_Poison imbues, and only when a hand already has an imbue, no element
            // imbue is active and poison is not yet listed. The base ShowEffect is not called
            // here.
            if (type == PotionType.Strong_Poison) {
                Transform trans = Owner.transform.Find("noumenon/damageObject");
                if (trans != null && trans.GetComponent<DamageInfo>() != null) {
                    if (Owner.weaponImbue_lHand != null || Owner.weaponImbue_rHand != null) {
                        if (!Owner.IsImbueElement) {
                            if (Owner.imbueTypes == null) {
                                Owner.imbueTypes = new System.Collections.Generic.List<WeaponImbue.WeaponImbueType>();
                            }
                            if (!Owner.imbueTypes.Contains(WeaponImbue.WeaponImbueType.poison)) {
                                Owner.imbueWeapon(WeaponImbue.WeaponImbueType.poison);
                            }
                        }
                    }
                }
            }
        }
    }
}

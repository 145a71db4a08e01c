/*
 * Makes the drinker immune to attacks for the potion's duration, multiplies their hit-hardness
 * factor by 20 and shows an attached effect. StopEffect undoes all of this.
 */
using UnityEngine;

namespace Solvenex {
    public class InvinciblePotion : Potion {
        public GameObject invincible_effect_prefab;

        GameObject effect_obj;
        protected override void DrinkPotion(int seed) {
            base.DrinkPotion(seed);
            Invincible();
            ShowEffect();
        }
        void Invincible() {
            Owner.CanBeAtackedLockTimer = duration;
            Owner.SetIsCanBeAttacked(false);
            Owner.beAttacked_hardValue_factor *= 20.0f;
            Owner.ResetHardValueByArmor();
            effect_obj = Instantiate(invincible_effect_prefab);
            effect_obj.transform.parent = Owner.transform.Find("noumenon");
            effect_obj.transform.localPosition = new Vector3(-0.3f, -0.3f, -0.02f);
        }

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        protected override void TakeEffect() {
        }

        /// <summary>
        /// The IsUsing guard matters because StopEffect can run again from OnDestroy, and dividing
        /// by 20 twice would leave the factor below its starting value.
        /// </summary>
        protected override void StopEffect() {
            if (!IsUsing) {
                return;
            }
            base.StopEffect();
            Owner.SetIsCanBeAttacked(true);
            Owner.beAttacked_hardValue_factor /= 20.0f;
            Owner.ResetHardValueByArmor();
            Destroy(effect_obj);
        }
    }
}

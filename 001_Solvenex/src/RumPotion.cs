/*
 * A potion that, while active, raises the owner's attack by attack_addition and multiplies both
 * hard-value factors by beAttacked_hardValue_percent. StopEffect divides the factors back and
 * subtracts the attack. Only the owning client also runs the base drink logic, the camera blur and
 * fish-eye, and the delayed achievement check. ReTakeEffect re-adds only the attack bonus.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex
{
    public class RumPotion : Potion
    {

        public int attack_addition = 5;
        public float beAttacked_hardValue_percent = 1.5f;
        protected override void DrinkPotion(int seed)
        {
            if (Owner.IsOwner)
            {
                base.DrinkPotion(seed);

                CameraEffectCtrl camEffect = Camera.main.GetComponent<CameraEffectCtrl>();
                // The blur ends half a second before the potion's duration.
                camEffect.blurTiltShiftHdr(duration - 0.5f);
                camEffect.FishEyeCamera(true);
                StartCoroutine(AchievementDelay());
            }
            Owner.propertiesInspector.attack += attack_addition;

            // The factors are multiplied here and divided in StopEffect, so a factor of 1.0 goes
            // to 1.5 and back to 1.0.
            Owner.beAttacked_hardValue_factor *= beAttacked_hardValue_percent;
            Owner.fellDown_hardValue_factor *= beAttacked_hardValue_percent;
            Owner.ResetHardValueByArmor();
        }
        public override void ReTakeEffect()
        {
            if (IsUsing)
            {
                Owner.propertiesInspector.attack += attack_addition;
            }
        }
        IEnumerator AchievementDelay()
        {
            yield return new WaitForSeconds(1f);
            if ((Owner != null) && Owner.IsOwner)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.One_More_Drink);
            }
        }
        protected override void StopEffect()
        {
            // This guard keeps a second stop from removing the bonuses twice.
            if (!IsUsing)
            {
                return;
            }
            base.StopEffect();
            CameraEffectCtrl camEffect = Camera.main.GetComponent<CameraEffectCtrl>();
            if (camEffect != null)
            {
                camEffect.FishEyeCamera(false);
            }

            Owner.propertiesInspector.attack -= attack_addition;

            Owner.beAttacked_hardValue_factor /= beAttacked_hardValue_percent;
            Owner.fellDown_hardValue_factor /= beAttacked_hardValue_percent;
            Owner.ResetHardValueByArmor();
        }

    }
}

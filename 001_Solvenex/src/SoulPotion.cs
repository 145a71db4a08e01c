/*
 * A potion that clears any active soul potion from the owner's bag, marks the owner as holding one
 * and subscribes to stage-change events. Each EffectiveStageChange event counts as one stage. At
 * maxStage it clears the flag and destroys itself, and OnDestroy unsubscribes it.
 */
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class SoulPotion : Potion, Observer
    {
        public int maxStage = 2;
        private int curStage;
        protected override void DrinkPotion(int seed)
        {
            isUsing = false;
            ddSystem.bagMgr.GetBagSystem(Owner.NetId).CleanUsingPotionByType(PotionType.Potion_of_Soul);
            isUsing = true;
            if (Owner.IsAlive)
            {
                Owner.Talking(GetUseDialog());
            }
            if (Owner.IsOwner)
            {
                ShowDrinkTips();
            }
            isUsing = true;
            // Counting restarts at 0 on each drink.
            curStage = 0;
            Owner.isHadSoulPotion = true;
            EffectiveStageChangeSub.GetInstance().addObserver(this);
        }

        public void onNotify(ObEvent obEvent)
        {
            if(obEvent.type == ObEventType.EffectiveStageChange)
            {
                // Events that arrive after the owner is gone are ignored without being counted.
                if(Owner == null)
                {
                    return;
                }
                curStage++;
                // With maxStage 2, the second stage change after drinking ends the effect.
                if (curStage >= maxStage)
                {
                    Owner.isHadSoulPotion = false;
                    PotionDestorySelf();
                }

            }
        }

        public void ClearSelfFromSub()
        {
            EffectiveStageChangeSub.GetInstance().removeObserver(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearSelfFromSub();
        }
        [DoNotRename]
        protected override void TakeEffect()
        {
        }
        protected override void StopEffect()
        {
            base.StopEffect();
        }
    }
}

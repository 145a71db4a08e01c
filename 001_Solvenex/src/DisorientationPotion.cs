/*
 * A harmful potion: unless a seeded roll resists it, it gives the owner a Confused debuff for the
 * potion's duration, sets the disoriented flag and adds crit_prob to critical chance. StopEffect
 * clears the flag and subtracts the bonus.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class DisorientationPotion : Potion
    {//迷魂药

     
        //暴击概率
        public int crit_prob;
        //药效实现
        protected override void DrinkPotion(int seed)
        {
            Random.State oldState = Random.state;
            Random.InitState(seed);
            int random = Random.Range(0, 100);
            Random.state = oldState;
            // With badPotionResistPercent at 40, rolls 0 to 39 resist and nothing is applied.
            if (random < Owner.badPotionResistPercent)
            {
                ShowResistDrinkTips();
                return;
            }
            base.DrinkPotion(seed);
            Owner.GetDebuff(Debuff.DebuffType.Confused, 0, duration,1,null);
            //显示混乱状态
            Owner.hero_disorientation = true;
            Owner.propertiesInspector.critical += crit_prob;
        }
        public override void ReTakeEffect()
        {
            // Adds the crit bonus again only while the potion is in use.
            if(IsUsing)
                Owner.propertiesInspector.critical += crit_prob;
        }
        protected override void StopEffect()
        {
            if (!IsUsing) return;
            base.StopEffect();

            Owner.hero_disorientation = false;

            Owner.propertiesInspector.critical -= crit_prob;
        }
    }
}

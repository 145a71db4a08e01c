/*
 * A harmful potion: unless a seeded roll resists it, it fixes the tick interval at 4 seconds and,
 * on each tick, runs the base tick and makes the owner flinch. ShowEffect spawns smoke at the
 * owner's position after 0.2 seconds, facing the owner's way. It grants an achievement when the
 * owner is the local player.
 */
using OPS.Obfuscator.Attribute;
using System.Collections;
using UnityEngine;

namespace Solvenex
{
    public class FartMachine : Potion
    {//放屁药水

        protected override void DrinkPotion(int seed)
        {
            Random.State oldState = Random.state;
            Random.InitState(seed);
            int random = Random.Range(0, 100);
            Random.state = oldState;
            // With badPotionResistPercent at 10, rolls 0 to 9 resist and the interval and base
            // drink are both skipped.
            if (random < Owner.badPotionResistPercent)
            {
                ShowResistDrinkTips();
                return;
            }
            //定时器设置为4（不受充沛药水影响）
            takeEffect_interval = 4f;
            base.DrinkPotion(seed);
        }

        [DoNotRename]
        protected override void TakeEffect()
        {
            base.TakeEffect();

            Owner.GetComponent<HeroAnim>().beAttacked(1);
        }

        //所有人都显示特效，但惩罚只对药水持有者
        protected override void ShowEffect()
        {
            if (effectName.Equals("")) return;
            StartCoroutine(castFart());
        }

        IEnumerator castFart()
        {
            yield return new WaitForSeconds(0.2f);

            GameObject fartSmoke = ddSystem.effectsMgr.getEffectByName(effectName);
            fartSmoke.transform.parent = ddSystem.stageCtrl.cur_stage.effect_layer;
            fartSmoke.transform.position = Owner.transform.position;
            fartSmoke.GetComponent<Entity>().changeDir(Owner.getDir());
            // Only the owning client earns the achievement.
            if (null != Owner && Owner.IsOwner)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Fart_Knight_Rises);
            }

        }

    }
}

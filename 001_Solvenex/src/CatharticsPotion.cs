/*
 * A harmful potion: a seeded roll may let the drinker resist it, and otherwise it stops the owner
 * from running and lowers their move speed. While it lasts, each tick makes the owner flinch and
 * spawns smoke behind them. DrinkPotion sets isTakeEffect and tries to take the owner's run lock.
 * Update keeps retrying the lock while the effect is active. StopEffect releases the lock only if
 * it was taken, then adds the speed back. TakeEffect draws the next interval from Sync_Seed and
 * then replaces it, so each tick's interval follows from the previous seed.
 */
using OPS.Obfuscator.Attribute;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class CatharticsPotion : Potion
    {
        //减速百分比
        public float speedReduction = 0.2f;

        //锁状态，防止关系上逻辑冲突
        private bool isLockIsCanRun;

        //生效
        private bool isTakeEffect;


        // Use this for initialization
        protected override void Start()
        {
            base.Start();
        }

        //被喝的方法，override与Potion区别在于，泻药禁止跑步
        protected override void DrinkPotion(int seed)
        {
            // Saving and restoring Random.state keeps this seeded roll from disturbing the shared
            // random sequence; the same seed always gives the same roll.
            Random.State oldState = Random.state;
            Random.InitState(seed);
            int random = Random.Range(0, 100);
            Random.state = oldState;
            // With badPotionResistPercent at 25, rolls 0 to 24 resist, which is 25 of the 100
            // values, and the return skips every effect.
            if (random < Owner.badPotionResistPercent)
            {
                ShowResistDrinkTips();
                return;
            }

            base.DrinkPotion(seed);

            //禁止跑步
            Owner.IsCanRun = false;
            Owner.moveSpeed_factor -= speedReduction;
            // The lock may not be granted here; Update retries each frame while isTakeEffect is
            // set.
            isLockIsCanRun = Owner.LockIsCanRun();

            isTakeEffect = true;
        }

        //持续生效
        [DoNotRename]
        protected override void TakeEffect()
        {
            Random.State oldState = Random.state;
            Random.InitState(Sync_Seed);
            // The interval falls in 0.8 to 1.8 seconds, and the new seed comes from the same
            // seeded sequence.
            float nextInterval = Random.Range(0.8f, 1.8f);
            Sync_Seed = Random.Range(-2147483647, 2147483646); //int.MinValue+1, int.MaxValue-1
            Random.state = oldState;
            takeEffect_interval = nextInterval;
            Owner.GetComponent<HeroAnim>().beAttacked(1);
            ShowEffect();
            if (null != Owner && Owner.IsOwner)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Answer_the_Call_of_Nature);
            }
        }



        protected override void Update()
        {
            base.Update();
            if (isTakeEffect && !isLockIsCanRun)
            {
                Owner.IsCanRun = false;
                isLockIsCanRun = Owner.LockIsCanRun();
            }
        }

        protected override void StopEffect()
        {
            if (!IsUsing) return;
            base.StopEffect();

            // Unlocks only when this potion holds the lock, so a lock it never got is left alone.
            if (isLockIsCanRun)
            {
                Owner.UnLockIsCanRun();
                Owner.IsCanRun = true;
            }
            isLockIsCanRun = true;
            Owner.moveSpeed_factor += speedReduction;
        }

        protected override void ShowEffect()
        {
            if (effectName.Equals("")) return;
            StartCoroutine(castShit());
        }

        IEnumerator castShit()
        {
            yield return new WaitForSeconds(0.2f);

            GameObject fartSmoke = ddSystem.effectsMgr.getEffectByName(effectName);
            fartSmoke.transform.parent = ddSystem.stageCtrl.cur_stage.effect_layer;
            Vector3 pos = Owner.transform.position;
            // Offsets the smoke against the facing: with getDir() at 1 it lands 0.45 left of the
            // owner, with -1 it lands 0.45 right.
            pos.x -= 0.45f * Owner.getDir();
            pos.y += 0.05f;
            fartSmoke.transform.position = pos;
            fartSmoke.GetComponent<Entity>().changeDir(Owner.getDir());
        }
    }
}

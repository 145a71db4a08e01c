/*
 * A sleep potion. Unless a seeded roll resists it, the owner can no longer run, and over 3 s their
 * move and animation speeds ease down along a cosine. The owner is then forced idle, input is
 * ignored, a sleep icon appears and UseTimer starts, during which each TakeEffect tick heals part
 * of max HP. Falling down ends it early. StopEffect, or OnDestroy if the ease-down is still
 * running, adds back the accumulated reduction.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    public class Hypnagogue : Potion
    {//催眠药水
        private float speedDownTimer;
        private float speedDownInterval = 3f;//生效减速所需时间
        private bool isStart;//是否开始减速状态

        public int hp_add_percent = 10;//回血百分比

        public GameObject sleep_prefab;//睡觉图片
        private GameObject sleep_obj;

        /// <summary>
        /// The last cosine value applied; speed changes are applied as differences from it, so the
        /// total reduction so far is 1 - old_percnet.
        /// </summary>
        private float old_percnet = 1f;

        /// <summary>
        /// Animation speed added by the 0.5 floor, taken back out when restoring.
        /// </summary>
        private float anim_clamp_added;

        /// <summary>
        /// Makes StopEffect run once.
        /// </summary>
        private bool isStop;


        //实施药效
        protected override void DrinkPotion(int seed)
        {
            Random.State oldState = Random.state;
            Random.InitState(seed);
            int random = Random.Range(0, 100);
            Random.state = oldState;
            if (random < Owner.badPotionResistPercent)
            {
                ShowResistDrinkTips();
                return;
            }
            if (Owner.IsAlive)
            {
                Owner.Talking(GetUseDialog(), true);
            }
            ShowDrinkTips();
            isStart = true;
            Owner.IsCanRun = false;
            old_percnet = 1;
            anim_clamp_added = 0;
            speedDownTimer = 0;
        }

        protected override void Update()
        {
            base.Update();
            if(isStart)
            {
                speedDownTimer += Time.deltaTime;
                if (speedDownTimer >= speedDownInterval)
                {
                    // Reaching the interval skips this frame's cosine step, so old_percnet stays
                    // at the last applied value slightly above 0.
                    speedDownTimer = speedDownInterval;
                    //结束状态
                    isStart = false;
                    Owner.IgnoreInput(true);
                    Owner.ToIdleState();
                    Owner.EndTalking();

                    sleep_obj = Instantiate(sleep_prefab);
                    sleep_obj.transform.name =  sleep_prefab.transform.name;
                    sleep_obj.transform.parent = Owner.tip;
                    sleep_obj.transform.localPosition = new Vector3(0f, 0.2f, -0.1f);
                    sleep_obj.transform.localScale = Vector3.one;
                    sleep_obj.transform.localRotation = sleep_prefab.transform.localRotation;

                    StartCoroutine(UseTimer());
                    return;
                }
                else
                {
                    //sin对称函数（另加*0.5使其更柔和到达峰值）
                    float percent = Mathf.Cos(speedDownTimer / speedDownInterval * Mathf.PI * 0.5f);//首先-1对称中心为 y轴，还要导致准备开始到达理想峰值
                    Owner.moveSpeed_factor += percent - old_percnet;
                    Owner.changeAnimSpeedFactor(Owner.AnimatorSpeed + percent - old_percnet);
                    // Floor of 0.5: if the speed would be 0.4, 0.1 is added to anim_clamp_added
                    // and the speed set to 0.5, so restoring subtracts the same 0.1 and returns
                    // the original speed.
                    if (Owner.AnimatorSpeed <= 0.5f)
                    {
                        anim_clamp_added += 0.5f - Owner.AnimatorSpeed;
                        Owner.changeAnimSpeedFactor(0.5f);
                    }
                    old_percnet = percent;
                }
            }

            // Falling down stops and destroys the potion.
            if(null!=Owner && Owner.IsFellDown && !isStop)
            {
                StopEffect();
                PotionDestorySelf();
                isStart = false;
            }

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Only while still easing down; after the sleep starts, StopEffect handles the
            // restore.
            if (isStart)
            {
                Debug.Log(old_percnet);
                Owner.moveSpeed_factor += 1 - old_percnet;
                Owner.changeAnimSpeedFactor(Owner.AnimatorSpeed + 1 - old_percnet - anim_clamp_added);
            }
            if (null != sleep_obj)
            {
                Destroy(sleep_obj);
            }
            DestorySelf();
        }

        //使用药水效果
        [DoNotRename]
        protected override void TakeEffect()
        {
            base.TakeEffect();
            // With hp_add_percent 10 and maxHp 350, heals 35; the int cast truncates.
            int hp_add = (int)(hp_add_percent / 100f * Owner.propertiesInspector.maxHp);
            if (Owner.IsAlive)
            {
                Owner.propertiesInspector.CurrentHp += hp_add;
                // Reports the heal only when a LudeoManager instance exists.
                ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PlayerRestoreHP);
                Owner.DamageValueShow(hp_add, false);
            }
        }


        protected override void StopEffect()
        {
            if (isStop) return;
            timer = 0;
            isStop = true;
            base.StopEffect();
            Owner.moveSpeed_factor += 1 - old_percnet;
            Owner.changeAnimSpeedFactor(Owner.AnimatorSpeed + 1 - old_percnet - anim_clamp_added);
            Owner.IsCanRun = true;
            Owner.IgnoreInput(false);

            if (null != sleep_obj)
            {
                Destroy(sleep_obj);
            }
        }

    }
}

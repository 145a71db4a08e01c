/*
 * Grows or shrinks the drinker. DrinkPotion shows tips, reports the use to potionMgr, shows the
 * effect, starts UseTimer and has a living owner speak. For one second UseTimer ignores input,
 * blocks incoming attacks and raises the hardness factors twentyfold. It then undoes those changes
 * and calls TakeEffect, which animates the scale and scales move speed, animation speed, damage
 * and hardness factors. Update then counts timer down from duration and calls StopEffect on
 * timeout or death. StopEffect reverses each change with its inverse, resets the scale and
 * destroys the potion.
 */
using OPS.Obfuscator.Attribute;
using System.Collections;
using UnityEngine;

namespace Solvenex
{
    public class GiantPotion : Potion
    {//巨人药水
        public enum EffectType { BodyLarger, BodySmaller }

        /// <summary>
        /// Selects Bigger or Smaller in TakeEffect.
        /// </summary>
        public GiantPotion.EffectType effectType;

        //作用参数百分比
        public float move_speed_percent = 1.2f;
        public float attack_speed_percent = 1.2f;
        public float beAttacked_damage_factor = 1.2f;
        public float beAttacked_hardValue_factor = 1.2f;
        public float attack_damage_factor = 1.2f;
        public float attack_hardValue_factor = 1.2f;

        //实施药效
        [DoNotRename]
        protected override void DrinkPotion(int seed)
        {
            ShowDrinkTips();
            ddSystem.potionMgr.UsePotion(type);
            ShowEffect();
            StartCoroutine(UseTimer());
            if (Owner.IsAlive)
            {
                Owner.Talking(GetUseDialog(), true);
            }
        }

        //使用计时器
        protected override IEnumerator UseTimer()
        {
            // The countdown in Update starts only once TakeEffect sets isTakeEffect, so the effect
            // lasts duration after the one-second intro.
            timer = duration;
            Owner.CanBeAtackedLockTimer = 1;
            Owner.IgnoreInput(true);
            Owner.SetIsCanBeAttacked(false);
            // Multiplying by 20 and later dividing by 20 restores the factors.
            // ResetHardValueByArmor follows each change so the derived hardness matches.
            Owner.beAttacked_hardValue_factor *= 20;
            Owner.fellDown_hardValue_factor *= 20;
            Owner.ResetHardValueByArmor();
            yield return new WaitForSeconds(1f);
            Owner.beAttacked_hardValue_factor /= 20;
            Owner.fellDown_hardValue_factor /= 20;
            Owner.ResetHardValueByArmor();
            Owner.IgnoreInput(false);
            Owner.SetIsCanBeAttacked(true);
            TakeEffect();
        }

        //停止生效
        private bool isTakeEffect;

        protected override void Update()
        {
            base.Update();
            if (null == Owner) return;

            if (isTakeEffect)
            {
                if (!Owner.IsAlive)
                {
                    // If the timer also runs out in the same frame, the second StopEffect call
                    // skips the revert because isTakeEffect was already cleared.
                    StopEffect();
                }

                timer -= Time.deltaTime;
                if (timer < 0)
                {
                    StopEffect();
                }
            }
        }


        //使用药水效果
        [DoNotRename]
        protected override void TakeEffect()
        {
            isTakeEffect = true;

            switch (effectType)
            {
                case GiantPotion.EffectType.BodyLarger:
                    Bigger();
                    break;
                case GiantPotion.EffectType.BodySmaller:
                    Smaller();
                    break;
            }

            // Additive rather than multiplicative: 1.2 adds 0.2 to the factor, and StopEffect
            // subtracts the same 0.2.
            Owner.moveSpeed_factor += move_speed_percent - 1;
            // Multiplied by 1.2 here and by 1/1.2 in StopEffect.
            Owner.multiplyAnimSpeedFactor(attack_speed_percent);
            Owner.damage_factor *= beAttacked_damage_factor;
            Owner.beAttacked_hardValue_factor *= beAttacked_hardValue_factor;
            Owner.fellDown_hardValue_factor *= beAttacked_hardValue_factor;

            Owner.attack_damage_factor *= attack_damage_factor;
            Owner.attack_hardValue_factor *= attack_hardValue_factor;

            Owner.ResetHardValueByArmor();
        }

        protected override void StopEffect()
        {
            if (!IsUsing) return;
            base.StopEffect();

            if (isTakeEffect)
            {
                isTakeEffect = false;
                //恢复身体缩放
                Owner.transform.localScale = new Vector3(Owner.getDir(), 1, 1);

                //恢复作用参数
                Owner.moveSpeed_factor -= move_speed_percent - 1;
                Owner.multiplyAnimSpeedFactor(1 / attack_speed_percent);
                Owner.damage_factor /= beAttacked_damage_factor;
                Owner.beAttacked_hardValue_factor /= beAttacked_hardValue_factor;
                Owner.fellDown_hardValue_factor /= beAttacked_hardValue_factor;

                Owner.attack_damage_factor /= attack_damage_factor;
                Owner.attack_hardValue_factor /= attack_hardValue_factor;

                Owner.ResetHardValueByArmor();

                PotionDestorySelf();
            }
        }

        private void Bigger()
        {
            StartCoroutine(ScaleSelf(1));
            ddSystem.audioMgr.playSoundEffect("Potion_ChangeBodySize", false, false, true);
        }


        private void Smaller()
        {
            StartCoroutine(ScaleSelf(-1));
            ddSystem.audioMgr.playSoundEffect("Potion_ChangeBodySize", false, false, true);
        }


        /// <summary>
        /// Plays three cycles of 0.26 s each. In the first half, the offset rises along a sine from
        /// 0 to 0.16. In the second half, it falls back to 0.08. At each cycle end old_scale moves
        /// 0.08 in scale_dir, so the next cycle starts where this one ended. Growing ends at 1.24
        /// (1 → 1.08 → 1.16 → 1.24), and shrinking ends at 0.76.
        /// </summary>
        private IEnumerator ScaleSelf(int scale_dir)
        {
            float old_scale = 1f;//原来大小
            float delta_scale = 0.08f;	//二分之一周期内的缩放大小
            float delte_scale_max = 0.16f;//二分之一周期内的最大缩放值（半周期会返回0.8f）
            //已完成周期数量
            int times = 0;
            float scale_timer = 0;
            float scale_time = 0.26f; //后面作为半周期t

            while (true)
            {
                if (times >= 3)
                {
                    break;
                }

                float scale_value;
                bool is_cycle_over = false;

                //一个周期开始
                //计数器更新
                scale_timer += Time.deltaTime;

                if (scale_timer >= scale_time / 2)//缩放下半程
                {
                    //第一周期内
                    scale_value = Mathf.Sin(scale_timer / scale_time * Mathf.PI) * (delte_scale_max - delta_scale) + delta_scale;
                    // At the end of a cycle the value is pinned to exactly 0.08 above old_scale
                    // before old_scale is advanced.
                    if (scale_timer >= scale_time)	//周期结束
                    {
                        scale_value = delta_scale;	//上半时，力值最大是 delta_scale
                        scale_timer = 0;
                        ++times;
                        is_cycle_over = true;
                    }
                }
                else//缩放上半程
                {
                    // At half the cycle (0.13 s) the sine reaches 1, giving the peak offset of
                    // 0.16.
                    scale_value = Mathf.Sin(scale_timer / scale_time * Mathf.PI) * delte_scale_max; //最大为 delte_scale_max
                }

                scale_value = scale_dir * scale_value + old_scale;

                if (is_cycle_over)
                {
                    old_scale += scale_dir * delta_scale;
                }

                //赋值
                Vector3 parScale = Owner.transform.localScale;
                parScale.x = parScale.y = scale_value;//同比例放大缩小
                // Multiplying by getDir() keeps the owner's facing while scaling.
                parScale.x *= Owner.getDir();//x轴朝向固定。
                Owner.transform.localScale = parScale;

                yield return new WaitForEndOfFrame();//等待下一帧接着执行本函数
            }


            // Awarded after the animation, only on the owning client, and the award depends on the
            // direction.
            if (null != Owner && Owner.IsOwner)
            {
                if (1 == scale_dir)
                {
                    ddSystem.achievementMgr.GainAchievement(AchievementType.Gigantism);
                }
                else
                {
                    ddSystem.achievementMgr.GainAchievement(AchievementType.Dwarfism);
                }
            }
        }


    }
}

/*
 * Drives a skull shooter that keeps its distance and circles its target. When no move is active it
 * rests, backs away if closer than 3 units, or circles in one of two patterns. Its attack check
 * alternates between a loose and a strict vertical tolerance through isScreenBullet, which flips
 * on every attack and is saved and restored with the AI state.
 */
using UnityEngine;

namespace Solvenex
{
    public class AI_Skull_Shooter : AI_Skull_Basic
    {
        /// <summary>
        /// When true, a shot is allowed with a vertical gap under 1 unit; when false, the gap must
        /// be under 0.2.
        /// </summary>
        bool isScreenBullet = false;

        protected override void Start()
        {
            base.Start();
        }

        //重置移动目标,一般用于重置锁定的target,变为另外的target
        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 10.0f);
                return;
            }
            attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 15.0f);
        }

        //动画结束,重新配置下,重新开始移动logic
        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterAI.MonsterMoveType.None)
            {
                // The distance check comes before the roll split, so any roll from 1 to 9 backs
                // away when the target is within 3 units. Otherwise rolls 1 to 5 circle three-way
                // and 6 to 9 circle one side.
                int move_value = Random.Range(0, 10);
                if (move_value == 0)
                {//休息下吧
                    beginRest(Random.Range(0.2f, 1.5f));
                }
                else if (dist_2_target < 3f)
                {
                    beginMoveAwayTargetXAwayYNear(2f);
                }
                else if (move_value < 6)
                {
                    beginMoveAroundTargetThreeWay(5f, 6f, 8f);
                }
                else
                {
                    beginMoveAroundForTargetOneSideAnotherWay(5f,
                        5.5f,
                        0.12f);
                }
            }

            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2f);
            }
        }
        //攻击
        protected override void attack()
        {
            base.attack();
            bool is_dir_offset_ok = false;
            // Example: with diff_y_abs 0.5, the shot is allowed only while isScreenBullet is true.
            if (isScreenBullet == true && diff_y_abs < 1f)
            {
                is_dir_offset_ok = true;
            }
            else if (diff_y_abs < 0.2f)
            {
                is_dir_offset_ok = true;
            }

            if (dist_2_target < monster.AttackDis
                && is_dir_offset_ok
                && doAttack == true
                && monsterAnim.isCanAtk())
            {
                doAttack = false;
                turnToTarget();
                // Flipped before the animation is chosen, so the next shot uses the other
                // tolerance.
                isScreenBullet = !isScreenBullet;
                // attack0 plays when the target is farther than 1.5 units, and attack1 plays at
                // 1.5 or closer.
                if (dist_2_target > 1.5f)//距离比较近用attack0
                {
                    monsterAnim.attack0();
                }
                else
                {
                    monsterAnim.attack1();
                }
                //要不要休息
                if (Random.Range(0, 10) < 3)
                {
                    beginRest(Random.Range(0.2f, 1.5f));
                }
            }
        }


        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isScreenBullet", isScreenBullet);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isScreenBullet", out isScreenBullet);
        }
    }
}

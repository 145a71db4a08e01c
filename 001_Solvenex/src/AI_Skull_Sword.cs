/*
 * Drives a skull swordsman. When no move is active it rests, backs off, runs or approaches based
 * on horizontal and vertical gaps. It uses normal attacks while walking and a dash attack while
 * running. During a forward dash it steers dash_dir toward the target's height and sends it to
 * other clients on each call. An animation event spawns an extra damage object through
 * Extra_DamageObject, but only while m_isSoulErosion is set.
 */
using DrareRix;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class AI_Skull_Sword : AI_Skull_Basic
    {
        /// <summary>
        /// Fetched in Start from the same GameObject and used only by
        /// SoulErosionAtkBronExtraObject.
        /// </summary>
        private Extra_DamageObject extra_damageObject;

        protected override void Start()
        {
            base.Start();
            extra_damageObject = GetComponent<Extra_DamageObject>();
        }

        //重置移动目标,一般用于重置锁定的target,变为另外的target
        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                // With no target, take the nearest hero within 10 units. Otherwise try a random
                // discovered hero within 8 units, keeping the current one when none is returned.
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 10.0f);
                return;
            }
            //优先选择cu
            Transform new_t = MyAI.getRandomTransformDiscovered(hero_layer.transform, transform, 8f);
            if (null != new_t)
            {
                attack_target = new_t;
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();
            reset_target_time = 4f;
        }

        //动画结束,重新配置下,重新开始移动logic
        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterAI.MonsterMoveType.None)
            {
                // Checks run in order: a 10% rest, then backing away when far in y but near in x,
                // then running when far. Example: diff_x_abs 4 and dist_2_target 6 starts the run;
                // with dist 4 a second roll splits evenly between approach and circling.
                if (Random.Range(0, 10) == 0)
                {
                    //休息下吧
                    beginRest(Random.Range(0.2f, 1.5f));
                }
                else if (diff_y_abs > 0.7f && diff_x_abs < 2.5f)
                {//y轴比较远而x轴比较近
                    beginMoveAwayTargetXAwayYNear(Random.Range(0.5f, 3f));
                }
                else if (diff_x_abs > 3f && dist_2_target > 5f)
                {
                    beginRunToTargetYPrefered(6f, 3f, 5);
                }
                else if (Random.Range(0, 10) < 5)
                {
                    beginMoveToTargetYPrefered(2f, 10, 1.2f);
                }
                else
                {
                    beginMoveToAround(2f, 1f, 3f);
                }
            }
            // Blocking is ignored while running to the target, so the run is not cut short.
            if (m_moveType != MonsterAI.MonsterMoveType.RunToTargetYPrefered && monster.moveHandler.isBlock())
            {
                beginBlockMove(2f);
            }
        }
        //攻击
        protected override void attack()
        {
            base.attack();
            if (monsterAnim.isRun() == false)
            {//不是奔跑的话，正常攻击
                if (doAttack == true)
                {
                    if (dist_2_target < monster.AttackDis
                        && diff_y_abs < 0.2f
                        && monsterAnim.isCanAtk())
                    {
                        doAttack = false;
                        // Rolls 0 to 2 play attack0 (30%) and 3 to 9 play attack1 (70%).
                        if (Random.Range(0, 10) < 3)
                        {
                            monsterAnim.attack0();
                        }
                        else
                        {
                            monsterAnim.attack1();
                        }
                        //judge turning move
                        if (diff_x * monster.getDir() < 0)
                        {
                            monster.moveHandler.needTurn = true;
                        }
                    }
                }
            }
            else
            {//奔跑状态下的y值不需要修正
                // While running, any target within 2.5 triggers a dash attack. There is no
                // vertical check, and doAttack is not required.
                if (dist_2_target < 2.5f && monsterAnim.isCanAtk() == true)
                {
                    doAttack = false;
                    monsterAnim.dashAttack();
                    //judge turning move
                    if (diff_x * monster.getDir() < 0)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                    beginRest(Random.Range(0.2f, 1.5f));
                }
            }

            // attack_target is read here without a null check, so a target must exist while
            // dashing. The RPC repeats on every call of the dash.
            if (monster.isDashFont)
            {
                Vector2 dir = Vector2.zero;
                dir.x = monster.getDir();
                dir.y = attack_target.position.y - transform.position.y;
                monster.dash_dir = dir;

                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
            }
        }


        //评估是否放置
        [DoNotRenameAttribute]
        public void SoulErosionAtkBronExtraObject()
        {
            // Called from an animation event and does nothing unless m_isSoulErosion is set.
            if (!m_isSoulErosion)
            {
                return;
            }
            extra_damageObject.bornExtraDamageObj(Creature.CreatureType.Enemy);
        }
    }
}

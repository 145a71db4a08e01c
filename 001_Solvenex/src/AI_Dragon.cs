/*
 * Steers a dragon that walks up to near targets and circles far ones at a higher animation and
 * move speed. Attacks depend on the current pattern: while circling it can use a burning attack1,
 * otherwise a plain attack0. Both attacks share the child DamageInfo at "noumenon/damageObject",
 * whose debuff is set for attack1 and cleared for attack0. No extra state is saved.
 */
using System;
using UnityEngine;
using RuntimeBT;

namespace Solvenex
{
    public class AI_Dragon : MonsterAI
    {
        #region 怪物AI
        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(
                    hero_layer.transform, transform
                );
            }
            else
            {
                Transform t = MyAI.getRandomTransformDiscovered(
                    hero_layer.transform, transform
                );
                if (null != t)
                {
                    attack_target = t;
                }
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();

            reset_target_time = 3f;
        }

        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                // A 1-in-10 roll rests, and in that case the speed factor set by an earlier choice
                // is left as it was.
                if (UnityEngine.Random.Range(0, 10) == 0)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 2f));
                }
                else if (diff_x_abs < 6f)
                {
                    // Within 6 units horizontally, both animation and move speed go back to normal
                    // before approaching.
                    monster.changeAnimSpeedFactor(1f);
                    monster.moveSpeed_factor = 1f;
                    beginMoveToTargetYPrefered(3f, 5, 1.8f);
                }
                else
                {
                    // Farther away, the circling pattern runs at 1.5 times speed with random
                    // second and third arguments.
                    monster.changeAnimSpeedFactor(1.5f);
                    monster.moveSpeed_factor = 1.5f;
                    beginMoveAroundForTargetOneSideAnotherWay(3f, UnityEngine.Random.Range(4f, 7f), UnityEngine.Random.Range(0f, 0.2f));
                }
            }

            if (monster.moveHandler.isBlock())
            {
                beginBlockMove();
            }
        }

        protected override void attack()
        {
            base.attack();

            // The special attack is checked only while circling, and it needs no doAttack flag.
            if (m_moveType == MonsterMoveType.MoveAroundForTargetOneSideAnotherWay)
            {
                // 特殊攻击
                if (dist_2_target < 7f && diff_y_abs < 0.4f && monsterAnim.isCanAtk())
                {
                    turnToTarget();
                    monsterAnim.attack1();
                    monster.changeAnimSpeedFactor(1f);
                    // Burn strength is attack / 5 + 1; for example, an attack of 20 gives 5.
                    Debuff.DebuffInfo info = Debuff.DebuffInfo.GetDebuffInfoByType(Debuff.DebuffType.Burned, monster.propertiesInspector.attack / 5 + 1, -1f, -1f);
                    DamageInfo di = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                    if (di != null)
                    {
                        // Stored on the shared damage object, so later hits carry the burn until
                        // attack0 clears it.
                        di.debuff_obj = info;
                    }
                    // Half the time it rests. Otherwise, setting the move type to None lets the
                    // next move() pick a fresh pattern at once, and the return skips the normal
                    // attack branch.
                    if (UnityEngine.Random.Range(0, 10) < 5)
                        beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                    else
                        m_moveType = MonsterMoveType.None;
                    return;
                }
            }
            else
            {
                // Uses a tighter 0.3 height window than the circling attack's 0.4.
                if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.3f && monsterAnim.isCanAtk())
                {
                    doAttack = false;

                    turnToTarget();
                    monsterAnim.attack0();
                    DamageInfo di = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                    if (di != null)
                    {
                        // Clears the burn so the plain attack does not inherit it from an earlier
                        // attack1.
                        di.debuff_obj = null;
                    }
                    beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                }
            }


        }
        #endregion

        #region LudeoObject
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
        }
        #endregion
    }
}

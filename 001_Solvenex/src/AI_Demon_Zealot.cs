/*
 * Controls a zealot demon that runs at distant targets, steps back when too close, and attacks
 * either with a dash hit while running or with a standing hit. While the monster's isDashFont flag
 * is set, attack() steers the dash vertically toward the target and sends the new direction to the
 * other clients by RPC. It adds no saved state, so its save and restore only forward to the base.
 */
using System;
using Photon.Pun;
using RuntimeBT;
using UnityEngine;

namespace Solvenex
{
    public class AI_Demon_Zealot : MonsterAI
    {
        #region 怪物AI
        protected override void Start()
        {
            base.Start();

            // Both values are set after base.Start, so they replace whatever the base assigned.
            isNeedAtkAfterHardValue = true;
            monster.MaxEstimatespeed = 10f;
        }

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
                // Block handling sits inside the None branch and returns at once, so it only takes
                // effect when a new pattern is being chosen.
                if (monster.moveHandler.isBlock())
                {
                    beginBlockMove();
                    return;
                }

                // rValue is 0–9, and 0–1 rest. Otherwise horizontal distance decides: under 2
                // units, rolls 2–5 step back, while 6–9 fall through to approaching.
                int rValue = UnityEngine.Random.Range(0, 10);


                if (rValue < 2)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                }
                else if (diff_x_abs > 5.5f)
                {
                    // Beyond 5.5 units horizontally the monster runs instead of walking.
                    beginRunToTargetYPrefered(3f, 3f, 5);
                    return;
                }
                else if (isTargetMuzzy)
                {
                    beginMoveToTargetYPrefered(2f);
                    return;
                }
                else if (diff_x_abs < 2f && rValue < 6)
                {
                    beginMoveAwayTargetXAwayYNear(2f);
                    return;
                }
                else
                {
                    beginMoveToTargetYPrefered(2f, 5);
                    return;
                }
            }
        }

        protected override void attack()
        {
            base.attack();

            // While running, the dash hit ignores doAttack and does not clear it.
            if (monsterAnim.isRun())
            {
                // dash attack
                if (dist_2_target < 3.5f && monsterAnim.isCanAtk())
                {
                    monsterAnim.dashAttack();
                    beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                }
            }
            else if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && monsterAnim.isCanAtk())
            {
                doAttack = false;

                monsterAnim.attack0();
                turnToTarget();

                if (UnityEngine.Random.Range(0, 10) < 5)
                    beginRest(UnityEngine.Random.Range(0.3f, 1.0f));
            }

            if (monster.isDashFont)
            {
                // x follows facing (getDir) and y is the raw vertical gap to the target, so the
                // dash bends up or down toward it. The RPC is sent on every attack call while the
                // flag holds, keeping other clients' dash_dir in step.
                Vector2 tmp = Vector2.zero;
                tmp.x = monster.getDir();
                tmp.y = attack_target.position.y - transform.position.y;
                monster.dash_dir = tmp;
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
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

/*
 * Controls an axe soldier that approaches from three ways, fights with a close hit (attack0) and a
 * longer-range hit (attack1), and often backs off afterwards. Update runs only for the owning
 * client and then calls SyncDashInfo. While isDashFont is set, SyncDashInfo aims the dash
 * vertically toward the target or stops it, and sends the dash direction to other clients once at
 * the start of each dash. _sync_dash_info_flag carries that once-per-dash state and is saved with
 * the monster.
 */
using System;
using Photon.Pun;
using UnityEngine;
using RuntimeBT;

namespace Solvenex
{
    public class AI_ForgottenSoldier_Axe : AI_ForgottenSoldier_Basic
    {
        /// <summary>
        /// True while not dashing; the first dashing call of SyncDashInfo sends the direction and
        /// clears it.
        /// </summary>
        bool _sync_dash_info_flag = false;

        #region 怪物AI
        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                // 10 is passed with no target, and 15 once one is held.
                attack_target = MyAI.getNearestTransform(
                    hero_layer.transform, transform, 10f
                );
            }
            else
            {
                attack_target = MyAI.getNearestTransform(
                    hero_layer.transform, transform, 15f
                );
            }

        }

        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                if (UnityEngine.Random.Range(0, 10) == 0)
                {
                    beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
                }
                else
                {
                    // Nine rolls in ten start the three-way approach; the other one rests.
                    beginMoveToTargetThreeWay(3f);
                }
            }

            if (monster.moveHandler.isBlock())
            {
                beginBlockMove();
            }
        }

        protected override void Update()
        {
            // Non-owners return before base.Update, so neither the base per-frame logic nor the
            // dash sync runs on them.
            if (!monster.IsOwner) return;

            base.Update();

            SyncDashInfo();
        }

        protected override void attack()
        {
            base.attack();

            if (!doAttack || !monsterAnim.isCanAtk())
            {
                return;
            }

            // The close hit needs the target within AttackDis but more than half of it away
            // horizontally, with heights within 0.2.
            if (dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && diff_x_abs > monster.AttackDis / 2f)
            {
                // dash attack 0 
                doAttack = false;
                turnToTarget();
                monsterAnim.attack0();

                // 随机决定是否撤退
                if (UnityEngine.Random.Range(0, 100) < 30)
                {
                    // 30 rolls in 100 back off with random arguments; the rest lead to a short
                    // rest.
                    beginMoveAwayForTarget(
                        UnityEngine.Random.Range(1f, 3f),
                        UnityEngine.Random.Range(2f, 5f));
                }
                else
                    beginRest(UnityEngine.Random.Range(0.2f, 1.0f));
            }

            // The second hit is a separate test, and its 1.3–1.7 × AttackDis band cannot overlap
            // the first hit's band. For example, AttackDis 4 gives 5.2–6.8, and the target must be
            // more than 2.2 times as far away horizontally as vertically.
            if(dist_2_target < monster.AttackDis * 1.7f && dist_2_target > monster.AttackDis * 1.3f && diff_x_abs / diff_y_abs > 2.2f)
            {
                doAttack = false;
                turnToTarget();
                monsterAnim.attack1();

                // 随机决定是否撤退
                if (UnityEngine.Random.Range(0, 100) < 15)
                {
                    beginMoveAwayForTarget(
                        UnityEngine.Random.Range(1f, 3f),
                        UnityEngine.Random.Range(2f, 5f));
                }
                else
                    beginRest(UnityEngine.Random.Range(0.2f, 1.0f));
            }
        }

        private void SyncDashInfo()
        {
            if (monster.isDashFont)
            {
                if (attack_target != null)
                {
                    // When the vertical offset is large enough, the dash bends toward the target.
                    if (MyMath.DistanceYHalf(attack_target.position, transform.position) > 1f)
                    {
                        // y is doubled and x is taken as a magnitude along facing, then the vector
                        // is normalised. An offset of (3, -1) while facing -1 gives (-3, -2),
                        // about (-0.83, -0.55).
                        Vector2 tmp = attack_target.position - transform.position;
                        tmp.y *= 2;
                        monster.dash_dir = new Vector2(monster.getDir() * Mathf.Abs(tmp.x), tmp.y).normalized;
                    }
                    else
                    {
                        // The RPC is sent only when the speed actually changes, so other clients
                        // get one stop message.
                        if (0f != monster.dashFront_speed)
                        {
                            photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, 0f);
                        }
                        monster.dashFront_speed = 0f;
                    }
                }
                else
                {
                    // Without a target, the dash goes straight ahead along facing.
                    monster.dash_dir = new Vector2(monster.getDir(), 0);
                }
                if (_sync_dash_info_flag)
                {
                    _sync_dash_info_flag = false;

                    // Only the direction from the first dashing frame is sent; later per-frame
                    // changes stay local.
                    monster.photonView.RPC("RpcSetDashDirInDashFront", Photon.Pun.RpcTarget.Others, monster.dash_dir);
                }
            }
            else
            {
                _sync_dash_info_flag = true;
            }
        }
        #endregion

        #region LudeoObject
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("_sync_dash_info_flag", _sync_dash_info_flag);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("_sync_dash_info_flag", out _sync_dash_info_flag);
        }
        #endregion

    }
}

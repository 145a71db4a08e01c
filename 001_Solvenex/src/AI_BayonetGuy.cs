/*
 * Runs a bayonet-armed monster that waits in an unactivated state until a hero comes within 8
 * units horizontally, then picks movement patterns at random and one of three attacks by distance
 * and cooldown. Update returns at once on clients that do not own the monster, so targeting,
 * timers and attacks are computed only by the owner. The owner sends the dash direction and any
 * zeroed dash speed to the other clients through Photon RPCs. SyncDashInfo runs every owner frame
 * and uses _sync_dash_info_flag so the direction RPC goes out once per dash, on its first frame.
 * The cooldown timers and the flag are saved and restored with the base state.
 */
using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;
using System;

namespace Solvenex
{
    //枪剑兵ai
    public class AI_BayonetGuy : MonsterAI
    {

        /// <summary>
        /// Counted down in Update; the sweep may fire only while it is at or below 0.
        /// </summary>
        float _attack0_timer = 0;
        float _attack0_interval = 4;

        /// <summary>
        /// Counted down in Update; gates the pounce and is set whenever either the sweep or the
        /// pounce fires.
        /// </summary>
        float _attack2_timer = 0;
        float _attack2_interval = 6;

        /// <summary>
        /// True while not dashing, so the first dash frame sends the direction once and clears it.
        /// </summary>
        bool _sync_dash_info_flag = false;
        protected override void resetTarget()
        {
            base.resetTarget();
            // A new target is sought within 10 units, and a held one within 15, so a chase lasts
            // beyond the range it started at. The result replaces the target even when it is null,
            // so a hero beyond 15 units is dropped.
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform,10.0f);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform,15.0f);
            }

        }
        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterMoveType.None)
            {
                // One roll serves two branches: 0–1 (20%) rests for 1 to 1.5 s. Otherwise distance
                // decides first, and only when the target is within 3 units horizontally and no
                // closer than 1.2 does the roll count again: 2–7 approaches three ways, 8–9 backs
                // off.
                int rand = UnityEngine.Random.Range(0, 10);
                if (rand < 2)
                {
                    beginRest(UnityEngine.Random.Range(1, 1.5f));
                }
                else if (diff_x_abs > 3)
                {
                    beginMoveToTargetYPrefered(5f, 2,3);
                }
                else if (dist_2_target < 1.2f)
                {
                    beginMoveAwayTargetXAwayYNear(UnityEngine.Random.Range(0.5f, 2.0f));
                }
                else if (rand < 8)
                {
                    beginMoveToTargetThreeWay(3f,2.5f);
                }
                else
                {
                    beginMoveAwayForTarget(2, 7, UnityEngine.Random.Range(-0.1f, 0.1f));
                }
            }
            // Handled after the pattern choice, so a blocked path overrides whatever was just
            // picked.
            if(monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }

        }

        protected override void Start()
        {
            base.Start();

            monsterAnim.unactivated();
        }

        protected override void Update()
        {
            // Non-owners skip everything, including the cooldown timers and the dash sync.
            if (!monster.IsOwner)
            {
                return;
            }
            base.Update();

            // The timers only count down while positive, so they may end slightly below 0, which
            // the <= 0 checks accept.
            if (_attack0_timer > 0) _attack0_timer -= Time.deltaTime;
            if (_attack2_timer > 0) _attack2_timer -= Time.deltaTime;

            // Is in the unactivated state while isNotInState returns false. Any hero within 8
            // units horizontally calls discoverTarget, which wakes the monster only if a target is
            // already held; otherwise the check repeats the next frame.
            if (!monsterAnim.isNotInState("unactivated"))
            {
                foreach (Transform temp in ddSystem.stageCtrl.cur_stage.hero_layer)
                {
                    //检测攻击范围
                    if(Mathf.Abs(temp.transform.position.x- transform.position.x) < 8)
                    {
                        discoverTarget();
                        break;
                    }
                }
            }

            SyncDashInfo();
        }

        protected override void discoverTarget()
        {
            if (attack_target == null)
            {
                return;
            }

            base.discoverTarget();
            reset_target_time = 1;
            monsterAnim.born();
        }

        protected override void attack()
        {
            base.attack();
            // All three attacks need the base's doAttack permission and an animator state that
            // allows attacking, and each branch clears doAttack.
            if (!doAttack || !monsterAnim.isCanAtk()) return;

            // Ranges are multiples of AttackDis: sweep at 1.2–1.8×, thrust under 1× when nearly
            // level and more than half AttackDis away horizontally, pounce at 1.2–2.2×. With
            // AttackDis 2, a target at 3 units gets the sweep when it is off cooldown, otherwise
            // the pounce; at 4 units only the pounce fits.
            if (dist_2_target < monster.AttackDis * 1.8f && dist_2_target > monster.AttackDis * 1.2f && _attack0_timer <= 0)   //横扫
            {
                doAttack = false;
                turnToTarget();
                monsterAnim.attack0(); _attack2_timer = _attack0_interval;  //把他绑定到一起
                // After an attack the monster either backs off (30% after a sweep, 15% after the
                // others) or rests for 0.2–1 s.
                if(UnityEngine.Random.Range(0, 100) < 30)
                {
                    beginMoveAwayForTarget(UnityEngine.Random.Range(1f, 3f), UnityEngine.Random.Range(2f, 5f), 0.12f);
                }
                else
                {
                    beginRest(UnityEngine.Random.Range(0.2f, 1.0f));
                }

            }
            else if (dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && diff_x_abs > monster.AttackDis / 2)  //猛刺  //  自身位置与目标距离除以本身攻击范围判断
            {
                doAttack = false;
                turnToTarget();
                monsterAnim.attack1();
                if (UnityEngine.Random.Range(0, 100) < 15)
                {
                    beginMoveAwayForTarget(UnityEngine.Random.Range(1f, 3f), UnityEngine.Random.Range(2f, 5f), 0.12f);
                }
                else
                {
                    beginRest(UnityEngine.Random.Range(0.2f, 1.0f));
                }
            }
            else if (dist_2_target < monster.AttackDis * 2.2f && dist_2_target > monster.AttackDis * 1.2f && _attack2_timer <= 0)  //飞扑
            {
                doAttack = false;
                turnToTarget();
                monsterAnim.attack2(); _attack2_timer = _attack2_interval;
                if (UnityEngine.Random.Range(0, 100) < 15)
                {
                    beginMoveAwayForTarget(UnityEngine.Random.Range(1f, 3f), UnityEngine.Random.Range(2f, 5f), 0.12f);
                }
                else
                {
                    beginRest(UnityEngine.Random.Range(0.2f, 1.0f));
                }
            }
        }

        private void SyncDashInfo()
        {
            if (monster.isDashFont)
            {

                if (null != attack_target)
                {
                    // Beyond 1 unit, the dash aims at the target with the vertical gap doubled and
                    // the horizontal part forced onto the facing side. A target 3 ahead and 1 up
                    // gives (3, 2), normalized to about (0.83, 0.55).
                    if (MyMath.DistanceYHalf(attack_target.position, transform.position) > 1)
                    {
                        Vector2 temp = (attack_target.position - transform.position);
                        temp.y *= 2;
                        monster.dash_dir = new Vector2(monster.getDir() * Mathf.Abs(temp.x), temp.y).normalized;

                    }
                    else
                    {
                        // The speed RPC goes out only when the speed changes to 0, not on every
                        // frame of a stopped dash.
                        if (monster.dashFront_speed != 0)
                        {
                            photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, 0f);
                        }
                        monster.dashFront_speed = 0;
                    }
                }
                else
                {
                    monster.dash_dir = new Vector2(monster.getDir(), 0);
                }

                if(_sync_dash_info_flag)
                {
                    _sync_dash_info_flag = false;
                    monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                }

            }
            else
            {
                // Re-armed whenever the monster is not dashing, so the next dash sends its
                // direction again.
                _sync_dash_info_flag = true;
            }
        }

        #region 存档相关
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("_attack0_timer", _attack0_timer);
            saveDict.SetAttribute("_attack2_timer", _attack2_timer);
            saveDict.SetAttribute("_sync_dash_info_flag", _sync_dash_info_flag);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("_attack0_timer", out _attack0_timer);
            saveDict.TryGetAttribute("_attack2_timer", out _attack2_timer);
            saveDict.TryGetAttribute("_sync_dash_info_flag", out _sync_dash_info_flag);
        }
        #endregion
    }
}

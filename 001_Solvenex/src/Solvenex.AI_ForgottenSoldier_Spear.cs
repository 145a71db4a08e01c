/*
 * Runs a spear soldier. When no movement is active it mostly approaches three-way and sometimes
 * rests, and it chooses attacks by distance band. A close band uses attack1 or attack0, and a
 * farther horizontal band uses attack2. After either, it usually rests and sometimes backs off.
 * While the monster dashes, attack bends the dash toward the target every call and sends the
 * direction to other clients once per dash.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex;

/*
Game Design

    巡逻：在不同的点移动， 极为散漫状态或警觉状态
    攻击：靠近，外加打断玩家的技能

状态：
    散漫状态 -> 巡逻， 没东西
    警觉状态 -> 巡逻， 跟随

    攻击距离 1.5
    敏锐度：
        1. 跟踪锁定的敌人


*/


public class AI_ForgottenSoldier_Spear : AI_ForgottenSoldier_Basic
{

    protected override void resetTarget()
    {
        base.resetTarget();
        if (null == attack_target)
        {
            attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 10f);
        }
        else
        {
            attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 15f);
        }
    }


    protected override void move()
    {
        base.move();

        if (m_moveType == MonsterMoveType.None)
        {
            if (Random.Range(0, 10) == 0)
            {
                beginRest(Random.Range(0.2f, 1.5f));
            }
            else
            {
                beginMoveToTargetThreeWay(3f, 2.5f);
            }
        }
        if (this.monster.moveHandler.isBlock())
        {
            beginBlockMove(2f);
        }
    }

    protected override void attack()
    {
        base.attack();

        // Close band: within AttackDis, under 0.2 vertically, and more than half AttackDis
        // horizontally. With AttackDis 2, the hero must be 1–2 units away in x.
        if (dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && diff_x_abs > monster.AttackDis / 2f)
        {
            if (doAttack)
            {
                if (monsterAnim.isCanAtk())
                {
                    doAttack = false;
                    turnToTarget();

                    // attack1 needs both a 60% roll and dist below 85% of AttackDis (1.7 with
                    // AttackDis 2). Otherwise attack0 is used.
                    if (Random.Range(0, 10) < 6 && dist_2_target < monster.AttackDis * 0.85f)
                    {
                        monsterAnim.attack1();
                    }
                    else
                    {
                        monsterAnim.attack0();
                    }

                    if (Random.Range(0, 100) < 20)
                    {
                        beginMoveAwayForTarget(Random.Range(1f, 3f), Random.Range(2f, 5f), 0.12f);
                    }
                    else
                    {
                        beginRest(Random.Range(0.2f, 1.0f));
                    }
                }
            }
        }

        // Dash band: 1.3–2.1 times AttackDis in x and under 0.4 in y, which is 2.6–4.2 with
        // AttackDis 2. It cannot overlap the close band, which needs dist below AttackDis.
        if (diff_x_abs > monster.AttackDis * 1.3f && diff_y_abs < 0.4f && diff_x_abs < monster.AttackDis * 2.1f)
        {
            if (doAttack)
            {
                if (monsterAnim.isCanAtk())
                {
                    doAttack = false;
                    turnToTarget();

                    // 冲刺攻击
                    monsterAnim.attack2();

                    if (Random.Range(0, 100) < 20)
                    {
                        beginMoveAwayForTarget(Random.Range(1f, 3f), Random.Range(2f, 5f), 0.12f);
                    }
                    else
                    {
                        beginRest(Random.Range(0.2f, 1.0f));
                    }
                }
            }
        }

        // 让 dash_front_distance 代理实现 dash_dir 的更新
        if (monster.isDashFont)
        {
            // x keeps the current facing and y is the raw height gap to the target, so the dash
            // angles up or down toward it.
            Vector2 targetDashDir = Vector2.zero;
            targetDashDir.x = monster.getDir();
            targetDashDir.y = attack_target.position.y - this.transform.position.y;
            monster.dash_dir = targetDashDir;

            if (this._sync_dash_info_flag)
            {
                this._sync_dash_info_flag = false;
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
            }
        }
        else
        {
            this._sync_dash_info_flag = true;
        }
    }

    /// <summary>
    /// Set true on every call made outside a dash, and cleared by the first dashing call after it
    /// sends, so each dash produces one RPC.
    /// </summary>
    private bool _sync_dash_info_flag = false;

    // [Event]
    public void SetCanFellDown(int val)
    {
        // A positive value enables falling down, knock-back and hard-value counting together. Zero
        // or negative disables all three.
        monster.m_isCanFellDown = val > 0 ? true : false;
        monster.m_isCanKonckBack = val > 0 ? true : false;
        monster.m_isCalculHardValue = val > 0 ? true : false;
    }

    public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);
        saveDict.SetAttribute("_sync_dash_info_flag", this._sync_dash_info_flag);
    }
    public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);
        saveDict.TryGetAttribute("_sync_dash_info_flag", out this._sync_dash_info_flag);
    }
}

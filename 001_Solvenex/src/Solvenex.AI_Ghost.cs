/*
 * Controls a ghost that circles its target and teleports beside it as a skill. Discovery sets
 * isBeginFlag, after which a reset that finds no nearby hero falls back to the nearest hero at any
 * range. attack strikes nearby heroes and hands the target to child components. Its skill fires
 * when the hero is very close or far. The skill RPC and the teleport event set a position-sync
 * lerp timer, while only the master picks the landing point.
 */
namespace Solvenex;

using Photon.Pun;
using UnityEngine;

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


public class AI_Ghost : MonsterAI
{
    private bool isBeginFlag = false; // 是否开启了动作 AI

    protected override void Start()
    {
        base.Start();
        // Set after base.Start, so these rates replace whatever the base assigned.
        attack_rate = 3f;
        skill_rate = 4.5f;
    }
    protected override void resetTarget()
    {
        base.resetTarget();
        if (null == attack_target)
        {
            attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 10f);
        }
        else
        {
            Transform t = MyAI.getRandomTransformDiscovered(hero_layer.transform, transform, 10f);
            if (null != t)
            {
                attack_target = t;
            }
        }

        // Once begun, a missing target triggers the nearest-hero search with no range argument.
        if (isBeginFlag && null == attack_target)
        {
            // 强制寻找场景中最近的目标。
            attack_target = MyAI.getNearestTransform(hero_layer.transform, transform);
        }
    }

    protected override void discoverTarget()
    {
        base.discoverTarget();
        reset_target_time = 3f;
        isBeginFlag = true;
    }


    protected override void move()
    {
        base.move();

        if (m_moveType == MonsterMoveType.None)
        {
            // Roll 0 rests. Roll 1 circles to the target's other side, 2–3 go around one side, 4–6
            // move around nearby, and 7–9 approach Y-preferred.
            int rand = Random.Range(0, 10);
            if (rand == 0)
            {
                beginRest(Random.Range(0.5f, 1.5f));
            }
            else if (rand == 1)
                beginMoveAroundForTargetAnotherSide(5, Random.Range(3, 6), 0.12f);
            else if (rand < 4)
            {
                beginMoveAroundForTargetOneSideAnotherWay(4f, Random.Range(3, 6), 0.12f);
            }
            else if (rand < 7)
            {
                beginMoveToAround(2f, Random.Range(3f, 5f), 2f);
            }
            else
            {
                beginMoveToTargetYPrefered(3, 5, Random.Range(2f, 3f));
            }
        }
    }

    protected override void attack()
    {
        base.attack();
        if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 1f)
        {
            // 攻击
            if (monsterAnim.isCanAtk())
            {
                doAttack = false;
                monsterAnim.attack0();
                turnToTarget();

                // BroadcastMessage calls MsgSetupAttackTarget on components of this object and its
                // children, passing the current target.
                GetComponent<Extra_DamageObject>().BroadcastMessage("MsgSetupAttackTarget", attack_target);
            }
        }

        if (doSkill && !monsterAnim.isAttacking())
        {
            // The skill fires only under 3.5 or over 10 units, never in between.
            if (dist_2_target < 3.5f || dist_2_target > 10)
            {
                doSkill = false;
                monsterAnim.skill();//使用技能动画
                photonView.RPC("RpcDoSkill", RpcTarget.All);
            }
        }
    }

    [PunRPC]
    private void RpcDoSkill()
    {
        monster.ResetSyncPosUsingLerpTimer = 3f;
    }

    /// <summary>
    /// The 0.5 lerp timer is set on every client before the early returns. Only the master then
    /// searches for a landing point and moves the ghost.
    /// </summary>
    [OPS.Obfuscator.Attribute.DoNotRename]
    private void EvtTelesport()
    {
        // 发送重设同步位置的消息
        monster.ResetSyncPosUsingLerpTimer = 0.5f;

        //移动到攻击技能那里
        if (attack_target == null)
        {
            return;
        }

        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // 自己搜寻合法传送坐标
        Vector3 newPos = attack_target.position;
        // Collects the stage's BoxCollider2D components tagged move_collider or wall. Candidate
        // points inside any of them are rejected.
        BoxCollider2D[] blueprint = ddSystem.stageCtrl.cur_stage.GetComponentsInChildren<BoxCollider2D>();
        System.Collections.Generic.List<BoxCollider2D> bc_move_colliders = new System.Collections.Generic.List<BoxCollider2D>();
        for (int k = 0; k < blueprint.Length; k++)
        {
            if (blueprint[k] != null)
            {
                if (blueprint[k].tag.Equals("move_collider") || blueprint[k].tag.Equals("wall"))
                {
                    bc_move_colliders.Add(blueprint[k]);
                }
            }
        }
        // Up to ten tries, each 2–4.5 units left or right of the target and within 1 vertically.
        // The first point outside every collider wins. If all ten fail, the ghost lands on the
        // target's own position.
        for (int i = 0; i < 10; i++)
        {
            Vector2 position = Vector2.zero;
            // 随机位置
            position = attack_target.position;
            if (Random.Range(0, 2) == 0)
            {
                position.x += Random.Range(-4.5f, -2f);
            }
            else
            {
                position.x += Random.Range(2f, 4.5f);
            }
            position.y += Random.Range(-1f, 1f);

            //判断该坐标是否合法
            bool isPositionOk = true;
            for (int j = 0; j < bc_move_colliders.Count; j++)
            {
                if (bc_move_colliders[j].OverlapPoint(position))
                {
                    isPositionOk = false;
                    break;
                }
            }
            if (isPositionOk)
            {
                // 该坐标合法，选定该位置 成功！
                newPos = position;
                break;
            }
        }
        // 认亲把候选坐标赋给敌人
        this.transform.position = newPos;
        turnToTarget();
    }

    public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);
        saveDict.SetAttribute("isBeginFlag", this.isBeginFlag);
    }
    public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);
        saveDict.TryGetAttribute("isBeginFlag", out this.isBeginFlag);
    }
}

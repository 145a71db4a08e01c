/*
 * A fish-man monster's AI built on MonsterAI. It picks a target, moves about at random and attacks
 * with one of three animations, then either backs off or rests. The search radius for heroes grows
 * from 10 to 15 once a target is held. Two animation callbacks drive the jump: AnimEvt_FishmanJump
 * dashes forward or backward on the owning client using speed_duration, and
 * AnimEvt_JumpEndAndAttack jumps straight into a random melee clip.
 */
using System;
using Framework.State;
using MiniJSON;
using Newtonsoft.Json;
using ND;
using NET_Solvenex;
using Photon.Pun;
using Solvenex;
using static Solvenex.Debuff;
using UnityEngine;
using Object = UnityEngine.Object;

public class AI_FishMan_Darts : MonsterAI
{
    private string speed_duration = "";

    protected override void Start()
    {
        base.Start();
        // The string is handed unchanged to DashFront; a leading "-" is added for the backward
        // dash.
        speed_duration = "10_0.3";
        Start_Hotfix();
    }

    private void Start_Hotfix()
    {
    }

    protected override void resetTarget()
    {
        //重新定义目标
        base.resetTarget();

        if (null == this.attack_target)
        {
            attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 10.0f);
        }
        else
        {
            attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 15.0f);
        }
    }

    protected override void Update()
    {
        base.Update();
        // While dead, both speed factors are forced back to 1 every frame.
        if (!this.monster.IsAlive)
        {
            monsterAnim.animator.speed = 1;
            monster.AnimatorSpeedFactor = 1;
        }
        Update_Hotfix();
    }

    private void Update_Hotfix()
    {
    }

    protected override void move()
    {
        base.move();

        if (this.m_moveType == MonsterMoveType.None)
        {
            int randomVal = UnityEngine.Random.Range(0, 10);
            // Range(0, 10) yields 0..9, so a rest is chosen one time in ten.
            if (randomVal == 0)
            {
                this.beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
            }
            else
            {
                this.beginMoveToTargetThreeWay(3.0f, 6.0f);
            }
        }

        if (monster.moveHandler.isBlock())
        {
            this.beginBlockMove(2.0f);
        }
    }

    protected override void attack()
    {
        base.attack();


        if (dist_2_target < monster.AttackDis && diff_y_abs < 0.1f && doAttack && monsterAnim.isCanAtk())
        {
            doAttack = false;
            this.turnToTarget();
            //播放攻击动作
            float rand = UnityEngine.Random.value;
            // A value of exactly 0.3 fails both tests and plays skill, so skill takes the rest of
            // the range.
            if (rand < 0.3f)
            {
                monsterAnim.attack1();
            }
            else if (rand > 0.3f && rand < 0.6f)
            {
                monsterAnim.attack0();
            }
            else
            {
                monsterAnim.skill();
            }

            // Range(0, 100) < 20 gives a 20% chance to retreat after an attack; otherwise the
            // monster rests.
            if (UnityEngine.Random.Range(0, 100) < 20)
            {
                this.beginMoveAwayForTarget(UnityEngine.Random.Range(1f, 3f), UnityEngine.Random.Range(4f, 7f), 0.12f);
            }
            else
            {
                this.beginRest(UnityEngine.Random.Range(0.2f, 1.0f));
            }

        }
    }


    void AnimEvt_FishmanJump()
    {
        // Only the owning client starts the dash.
        if (!this.monster.IsOwner)
        {
            return;
        }

        // When out of attack range it dashes with the plain string; when already in range the "-"
        // prefix makes the dash go the other way.
        if (dist_2_target > monster.AttackDis)
        {
            monster.DashFront(speed_duration);
        }
        else
        {
            monster.DashFront("-" + speed_duration);
        }
    }

    void AnimEvt_JumpEndAndAttack()
    {
        float rand = UnityEngine.Random.value;
        if (rand < 0.5f)
        {
            monsterAnim.animator.Play("attack0", 0, 0.0f);
            // Update(0) makes the animator apply the new state at once, without waiting for the
            // next frame's update.
            monsterAnim.animator.Update(0.0f);
        }
        else if (rand >= 0.5f)
        {
            monsterAnim.animator.Play("attack1", 0, 0f);
            monsterAnim.animator.Update(0.0f);
        }
    }
}

/*
 * Runs a goblin that sprints toward distant heroes and dash-attacks out of the run. Under soul
 * erosion it runs while in the talking attack state and dash-attacks from that state instead. move
 * chooses a pattern only when none is running, and it checks for a block first. attack handles the
 * run dash, the talking dash and a basic attack. While a forward dash is active, attack steers the
 * dash toward the target's height and sends the direction to the other clients. The dash_dir field
 * is saved and restored under its own key.
 */
using System;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class AI_Goblin_Berserker : MonsterAI
    {
        public AnimationClip soulErosionAtk;

        protected override void Start()
        {
            base.Start();
            monster.MaxEstimatespeed = 10f;
        }

        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                this.attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 8f);
            }
            else
            {
                this.attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 20f);
            }
        }

        Vector3 dash_dir;

        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterAI.MonsterMoveType.None)
            {
                if (monster.moveHandler.isBlock())
                {
                    beginBlockMove(2f);
                }
                else
                {
                    // The roll runs from 0 to 9, and 0 gives a rest. Otherwise the horizontal gap
                    // decides: it sprints beyond 5 units, and it retreats when the target is
                    // nearly stacked above or below, under 1 across and over 0.25 vertical. In
                    // every other case it takes a Y-preferred walk.
                    int random = UnityEngine.Random.Range(0, 10);
                    if (random == 0)
                    {
                        beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                    }
                    else if (this.diff_x_abs > 5)
                    {
                        if (this.m_isSoulErosion)
                        {
                            // Under soul erosion the sprint is paired with the talking attack,
                            // which is started through DoAttack with false.
                            beginRunWithOtherAtkToTargetYPrefered(3f, 3f, 5, "talking");
                            monster.DoAttack("talking", false);
                        }
                        else
                        {
                            beginRunToTargetYPrefered(3f, 3f, 5);
                        }
                    }
                    else if (this.diff_x_abs < 1f && diff_y_abs > 0.25f)
                    {
                        // random is already 1 to 9 here, so 1 to 4 give a short retreat of 0.5 to
                        // 1 seconds and 5 to 9 a long one of 2 to 4 seconds.
                        if (random < 5)
                        {
                            beginMoveAwayForTarget(UnityEngine.Random.Range(0.5f, 1.0f), UnityEngine.Random.Range(7f, 8f), UnityEngine.Random.Range(0f, 0.15f));
                        }
                        else
                        {
                            beginMoveAwayForTarget(UnityEngine.Random.Range(2f, 4f), UnityEngine.Random.Range(7f, 8f), UnityEngine.Random.Range(0f, 0.15f));
                        }
                    }
                    else
                    {
                        beginMoveToTargetYPrefered(2f, 10, 1.2f);
                    }
                }
            }
            else if (m_moveType == MonsterAI.MonsterMoveType.RunToTargetYPrefered || m_moveType == MonsterAI.MonsterMoveType.RunWithOtherAtkToTargetYPrefered)
            {
                // Either kind of run that is in the beKnockedDown state, within 4 units
                // horizontally, becomes a short walk.
                if (!monsterAnim.isNotInState("beKnockedDown") && this.diff_x_abs < 4)
                {
                    beginMoveToTargetYPrefered(1f, 5, 1.2f);
                }
            }
        }

        protected override void attack()
        {
            base.attack();
            if (monsterAnim.isRun())
            {
                if (dist_2_target < 2.2f && monsterAnim.isCanAtk())
                {
                    monsterAnim.dashAttack();
                    // The normalised local-space direction to the target is stored in the dash_dir
                    // field, and that field is what gets saved.
                    this.dash_dir = this.attack_target.localPosition - this.transform.localPosition;
                    dash_dir = dash_dir.normalized;
                    beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
                }
            }
            else if (m_isSoulErosion && !monsterAnim.isNotInState("talking"))
            {
                // From the talking state, a dash attack starts inside that animation once the
                // target is within 2.2 units.
                if (dist_2_target < 2.2f)
                {
                    monsterAnim.dashAttackInAnim("talking");
                    this.dash_dir = this.attack_target.localPosition - this.transform.localPosition;
                    dash_dir = dash_dir.normalized;
                    beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
                }
            }
            else if (dist_2_target < monster.AttackDis && diff_y_abs < 0.25f && doAttack && monsterAnim.isCanAtk())
            {
                // The basic attack needs the target in range and within 0.25 vertically. It turns
                // to face the target and is followed by a rest half the time.
                doAttack = false;
                monsterAnim.attack0();
                if (diff_x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
                if(UnityEngine.Random.Range(0, 100) < 50)
                {
                    beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
                }
            }
            if (monster.isDashFont)
            {
                // This local vector, not the field, becomes monster.dash_dir. Its x is the facing
                // sign and its y the raw vertical gap, so facing right with the target 0.5 higher
                // gives (1, 0.5), left unnormalised.
                Vector2 dash_dir = Vector2.zero;
                dash_dir.x = monster.getDir();
                dash_dir.y = this.attack_target.position.y - transform.position.y;
                monster.dash_dir = dash_dir;
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[] { monster.dash_dir });
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("aigoblinberserker.dash_dir", dash_dir);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("aigoblinberserker.dash_dir", ref dash_dir);
        }
    }
}

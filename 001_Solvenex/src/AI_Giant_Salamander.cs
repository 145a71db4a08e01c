/*
 * Runs a monster that alternates rests with approach or retreat moves, attacks along a level line
 * from a distance, and has a close-range dashing skill. lastFrame_type records the move type at
 * the end of each move call, so the next idle decision can tell whether the monster just rested.
 * That value is saved and restored with the monster. While the skill's forward dash is active, the
 * dash direction is recomputed every frame and sent to the other clients.
 */
using System;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class AI_Giant_Salamander : MonsterAI
    {
        MonsterAI.MonsterMoveType lastFrame_type;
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
                this.attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 8.5f);
            }
            else
            {
                // Once engaged, it only switches to a random discovered hero within 5 units and
                // otherwise keeps the current target.
                Transform newTarget = MyAI.getRandomTransformDiscovered(hero_layer.transform, this.transform, 5f);
                if (null != newTarget)
                {
                    attack_target = newTarget;
                }
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();
            this.reset_target_time = 2f;
        }

        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterAI.MonsterMoveType.None)
            {
                // Any finished move that was not a rest is followed by a rest of 0.3 to 1 seconds.
                // After a rest, it closes in when farther than 3 units and backs off when nearer.
                if (lastFrame_type != MonsterAI.MonsterMoveType.Rest)
                {
                    beginRest(UnityEngine.Random.Range(0.3f, 1f));
                }
                else if (dist_2_target > 3f)
                {
                    beginMoveToTargetYPrefered(3f, 5, 2.5f);
                }
                else
                {
                    beginMoveAwayTargetXAwayYNear(UnityEngine.Random.Range(0.5f, 1.5f));
                }
            }
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2f);
            }
            lastFrame_type = m_moveType;
        }

        protected override void attack()
        {
            base.attack();
            // attack0 needs the target in range, nearly level at under 0.2 vertical, and more than
            // 1.5 units away horizontally, so it is never used point-blank.
            if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && this.diff_x_abs > 1.5f && monsterAnim.isCanAtk())
            {
                this.doAttack = false;
                // With attack_rate 2, a timer of 0.6 is below half the rate and is raised to 2,
                // which delays the next attack. A timer of 1.5 is left alone.
                if (attack_timer < attack_rate / 2f)
                {
                    attack_timer = attack_rate;
                }
                turnToTarget();
                monsterAnim.attack0();
            }
            else if (doSkill && dist_2_target < 3.5f && diff_y_abs < 0.2f && monsterAnim.isCanSkill())
            {
                this.doSkill = false;
                turnToTarget();
                monsterAnim.skill();
            }
            if (!monsterAnim.isNotInState("skill") && monster.isDashFont)
            {
                // The x part takes the larger of the horizontal and vertical gaps, signed by
                // facing, so the dash leans at most 45 degrees. Facing right, a gap of (1, 3)
                // becomes (3, 3), and (4, 1) stays (4, 1), before both are normalised.
                Vector2 d = attack_target.position - transform.position;
                if (Mathf.Abs(d.x) < Mathf.Abs(d.y))
                {
                    d.x = Mathf.Abs(d.y) * monster.getDir();
                }
                else
                {
                    d.x = Mathf.Abs(d.x) * monster.getDir();
                }
                monster.dash_dir = d.normalized;
                monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[] { monster.dash_dir });
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("lastFrame_type", (int)lastFrame_type);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            int savedMoveType;
            // When the key is missing, savedMoveType keeps 0 and is cast to whichever MoveType has value 0.
            saveDict.TryGetAttribute("lastFrame_type", out savedMoveType);
            lastFrame_type = (MonsterAI.MonsterMoveType)savedMoveType;
        }
    }
}

/*
 * Steers an axe-carrying skull: it walks or runs toward its target, uses a normal attack while
 * walking and a dash attack while running. During the dash it keeps the dash direction aimed at
 * the target's height and sends it to other clients. An extra damage object is spawned when the
 * soul-erosion flag is set.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class AI_Skull_Axe : AI_Skull_Basic
    {
        /// <summary>
        /// Fetched in Start from the same GameObject; used only when m_isSoulErosion is true.
        /// </summary>
        Extra_DamageObject extra_damageObject;
        protected override void Start()
        {
            base.Start();
            extra_damageObject = GetComponent<Extra_DamageObject>();
            monster.MaxEstimatespeed = 10;
        }
        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 10);
            }
            else
            {
                // With a target held, it switches to a random discovered hero within 8, and keeps
                // the current one when none is returned.
                Transform rand_trans = MyAI.getRandomTransformDiscovered(hero_layer.transform, transform, 8.0f);
                if (null != rand_trans)
                {
                    attack_target = rand_trans;
                }
            }
        }
        protected override void discoverTarget()
        {
            base.discoverTarget();
            // Overrides the retarget interval to 4 once a target is found.
            reset_target_time = 4.0f;
        }

        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterMoveType.None)
            {
                // 1 in 10 rests. A target mostly above or below within 2.5 horizontally triggers a
                // sideways move away. A far target (x>3, distance>5) triggers a run. Otherwise it
                // picks 50/50 between approaching and circling.
                if (Random.Range(0, 10) == 0)
                {
                    beginRest(Random.Range(0.2f, 1.5f));
                }
                else if (diff_y_abs > 0.7f && diff_x_abs < 2.5f)
                {
                    beginMoveAwayTargetXAwayYNear(Random.Range(0.5f, 3.0f));
                }
                else if (diff_x_abs > 3 && dist_2_target > 5)
                {
                    beginRunToTargetYPrefered(6,3, 5);
                }
                else
                {
                    if (Random.Range(0, 10) < 5)
                    {
                        beginMoveToTargetYPrefered(2f, 10, 1.2f);
                    }
                    else
                    {
                        beginMoveToAround(2, 1, 3);
                    }
                }
            }
            // Block handling is skipped during the run, so a run is not cut short by the block
            // move.
            if (m_moveType != MonsterMoveType.RunToTargetYPrefered && monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }
        protected override void attack()
        {
            base.attack();
            // When not running, it uses a normal attack in range and on nearly the same row,
            // turning if the target is behind. While running, it dash-attacks once within 3, then
            // rests.
            if (!monsterAnim.isRun())
            {
                if (doAttack && dist_2_target < monster.AttackDis   && diff_y_abs < 0.3f && monsterAnim.isCanAtk())
                {
                    doAttack = false;
                    monsterAnim.attack0();
                    if (diff_x * monster.getDir() < 0)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                    if (Random.Range(0, 10) < 3)
                    {
                        beginRest(Random.Range(0.2f, 1));
                    }
                }
            }
            else if (dist_2_target < 3f && monsterAnim.isCanAtk())
            {
                doAttack = false;
                monsterAnim.dashAttack();
                if (diff_x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
                beginRest(Random.Range(0.2f, 1.5f));
            }
            // Each frame of the dash front, x follows facing and y is the raw vertical gap to the
            // target (not normalised); the result is sent to other clients by RPC.
            if (monster.isDashFont)
            {
                Vector2 dash_dir = Vector2.zero;
                dash_dir.x = monster.getDir();
                dash_dir.y = attack_target.position.y - transform.position.y;
                monster.dash_dir = dash_dir;
                photonView.RPC("RpcSetDashDirInDashFront",Photon.Pun.RpcTarget.Others, monster.dash_dir);
            }
        }

        [DoNotRename]
        public void SoulErosionAtkBronExtraObject()
        {
            if( m_isSoulErosion )
            {
                extra_damageObject.bornExtraDamageObj(Creature.CreatureType.Enemy);
            }
        }
    }
}

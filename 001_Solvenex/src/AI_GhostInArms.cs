/*
 * Runs a monster that, two seconds after Start, raises its attack by 5 and its maximum HP by 40
 * per stage level and refills its HP, then chases heroes through the MonsterAI hooks. move picks a
 * new random pattern only when none is running. attack fires a skill, holds the monster back from
 * a close target during that skill, and sends a halted forward dash to the other clients.
 */
using UnityEngine;
using System.Collections;
using Photon.Pun;

namespace Solvenex
{
    public class AI_GhostInArms : MonsterAI
    {
        protected override void Start()
        {
            base.Start();
            StartCoroutine(makeMonsterStronger());
        }

        IEnumerator makeMonsterStronger()
        {
            yield return new WaitForSeconds(2f);
            Monster me = GetComponent<Monster>();
            // At level 3, attack rises by 15 and maxHp by 120, and CurrentHp is then set to the
            // new maximum so the monster starts at full health.
            me.propertiesInspector.attack = me.propertiesInspector.attack + 5 * (int)ddSystem.stageCtrl.level;
            me.propertiesInspector.maxHp = me.propertiesInspector.maxHp + 40 * (int)ddSystem.stageCtrl.level;
            me.propertiesInspector.CurrentHp = me.propertiesInspector.maxHp;
        }

        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                this.attack_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, 9f);
            }
            else
            {
                // While a target is held, the retarget interval becomes three seconds, and the
                // current target stays if no random candidate within 8 units turns up.
                reset_target_time = 3f;
                var newTarget = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, 8f);
                if (newTarget != null)
                {
                    attack_target = newTarget;
                }
            }
        }

        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterAI.MonsterMoveType.None)
            {
                // The int range gives 0 to 9, and 0 means a rest one time in ten. Otherwise, a
                // target that is more vertical than horizontal makes it back off. Only past that
                // check do 1 to 3 start the three-way approach, 4 to 6 the Y-preferred approach
                // and 7 to 9 the circling move.
                var random = UnityEngine.Random.Range(0, 10);
                if (random == 0)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                }
                else if (diff_x_abs < diff_y_abs)
                {
                    beginMoveAwayTargetXAwayYNear(UnityEngine.Random.Range(1f, 2f));
                }
                else if (random < 4)
                {
                    beginMoveToTargetThreeWay(UnityEngine.Random.Range(2f, 4f), 2.0f);
                }
                else if (random < 7)
                {
                    beginMoveToTargetYPrefered(UnityEngine.Random.Range(1f, 2f), 5, 1.8f);
                }
                else
                {
                    beginMoveToAround(UnityEngine.Random.Range(1f, 2f), 1.8f, UnityEngine.Random.Range(2f, 4f));
                }
            }
            // A blocked move handler overrides whatever pattern was just chosen.
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2f);
            }
        }

        protected override void attack()
        {
            base.attack();
            if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.35f && monsterAnim.isCanAtk())
            {
                this.doAttack = false;
                turnToTarget();
                monsterAnim.skill();
                if (UnityEngine.Random.Range(0, 10) < 5)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 1.0f));
                }
            }

            // During the first 40 percent of the skill animation, a target in front within one
            // unit pushes the monster back against its facing at 30 percent of its move speed.
            if (!monsterAnim.isNotInState("skill") && this.diff_x * monster.getDir() > 0f && dist_2_target < 1f && monsterAnim.cur_stateInfo.normalizedTime < 0.4f)
            {
                this.monster.moveHandler.offset_x = -monster.getDir() * monster.MoveSpeed * 0.3f;
            }
            if (monster.isDashFont && this.diff_x * monster.getDir() > 0f && dist_2_target < 1f)
            {
                // A forward dash toward a close target in front is stopped at zero speed, and that
                // zero is sent to the other clients so their copies stop too.
                monster.dashFront_speed = 0f;
                photonView.RPC("RpcSetDashFrontSpeed",RpcTarget.Others ,new object[] { monster.dashFront_speed });
            }
        }
    }
}

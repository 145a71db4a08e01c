/*
 * Controls the large two-headed demon dog. It sprints over long horizontal gaps, bites up close,
 * lunges at mid range, and steers its forward dashes toward the target's height. While the run
 * animation is active, a nearby target triggers attack1 directly. Outside running, attack0 or
 * attack1 is chosen by the horizontal gap, and the skill is used between 3.5 and 6. During attack1
 * and skill dashes, the dash direction is refreshed on every call and sent to the other clients by
 * RPC.
 */
using Photon.Pun;
using UnityEngine;
namespace Solvenex
{
    public class AI_Demon_Orthrus : MonsterAI
    {
        protected override void Start()
        {
            base.Start();
            this.isNeedAtkAfterHardValue = true;
            skill_rate = 6;         // 공격확률
            skill_timer = 6;          // 스킬을 이 시점에서 사용 
            monster.MaxEstimatespeed = 10;
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 9);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform);
            }
        }

        protected override void move()
        {
            base.move();

            if (MonsterMoveType.None == m_moveType)
            {
                // Roll 0..9: 0–1 rest. Otherwise, more than 6 apart horizontally starts a run,
                // within 2 it springs back, and otherwise it chases.
                int ran = Random.Range(0, 10);

                if (ran < 2)
                {
                    // 휴식,
                    beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                }
                else if (diff_x_abs > 6)
                {
                    // 달리기...
                    beginRunToTargetYPrefered(3f, 2.5f, 5);
                }
                else if (dist_2_target < 2)
                {
                    // 뒤로 튕겨나가기...
                    // 거리가 가까우면 다른 곳으로 이동
                    beginMoveAwayTargetXAwayYNear(2);
                }
                else
                {
                    // 타겟을 쫒아서 이동.
                    beginMoveToTargetYPrefered(2, 5, 2.2f);
                }
            }

            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }

        protected override void attack()
        {
            base.attack();

            // isNotInState("run") being false means the run state is active. Closing within 3
            // horizontally then ends the run with attack1, without consuming doAttack.
            if (!monsterAnim.isNotInState("run") && diff_x_abs < 3)
            {
                monsterAnim.attack1();
                beginRest(UnityEngine.Random.Range(0.5f, 1f));
            }

            if (doAttack
                && monsterAnim.isCanAtk()
                && diff_y_abs < 0.3f
                && monsterAnim.isNotInState("run")
                && diff_x_abs < 5)
            {
                doAttack = false;

                turnToTarget();

                // A gap of 3–5 uses attack0 and a gap under 3 uses attack1. For example, 4 away
                // gives attack0.
                if (diff_x_abs > 3)
                {
                    monsterAnim.attack0();
                }
                else
                {
                    monsterAnim.attack1();
                }
                beginRest(UnityEngine.Random.Range(0.5f, 1f));
            }

            // The skill is used only in the 3.5–6 band and within 1 vertically.
            if (doSkill
                && dist_2_target > 3.5f && dist_2_target < 6
                && diff_y_abs < 1f
                && monsterAnim.isCanSkill())
            {
                doSkill = false;
                turnToTarget();
                monsterAnim.skill();
            }

            // While attack1's dash runs, x follows the facing and y follows the height difference,
            // so the dash bends toward the target. Within 1.7 the dash is stopped, and the zero
            // speed is sent to the other clients.
            if(monster.isDashFont && !monsterAnim.isNotInState("attack1"))
            {
                Vector2 dir = Vector2.zero;
                dir.x = monster.getDir();
                dir.y = attack_target.position.y - transform.position.y;
                monster.dash_dir = dir;
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[] { monster.dash_dir });

                if(dist_2_target < 1.7f)
                {
                    monster.dashFront_speed = 0;
                    photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, new object[] { monster.dashFront_speed });
                }
            }

            // The skill's dash is steered the same way but is never stopped here.
            if (monster.isDashFont && !monsterAnim.isNotInState("skill"))
            {
                Vector2 dir = Vector2.zero;
                dir.x = monster.getDir();
                dir.y = attack_target.position.y - transform.position.y;
                monster.dash_dir = dir;
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[] { monster.dash_dir});
            }
        }

        //--------------
        // 저장과 불러오기
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
        }
    }
}

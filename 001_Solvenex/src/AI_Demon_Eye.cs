/*
 * Controls a floating demon eye that keeps to mid range and fires its skill when it is level with
 * a hero. Targeting starts on the nearest hero within 9, and after that each reset hops to a
 * random discovered hero within 6. Movement mixes rests, retreats and circling, and its only
 * attack is the skill, which is gated on alignment.
 */
using UnityEngine;
namespace Solvenex
{
    public class AI_Demon_Eye : MonsterAI
    {
        protected override void Start()
        {
            base.Start();
            skill_rate = 4; // 공격확률
            skill_timer = 0.5f;         // 스킬을 이 시점에서 사용 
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
                // A null result, meaning no discovered hero within 6, keeps the current target.
                Transform target = MyAI.getRandomTransformDiscovered(hero_layer.transform, this.transform, 6);
                if (null != target)
                {
                    attack_target = target;
                }
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();
            reset_target_time = 2;
        }

        protected override void move()
        {
            base.move();

            if (MonsterMoveType.None == m_moveType)
            {
                int ran = Random.Range(0, 10);

                // When nearly level with the target (under 0.2 vertically), even rolls also rest.
                // That raises the rest chance from 20% to 60%, covering rolls 0, 1, 2, 4, 6 and 8.
                if (ran < 2 || (diff_y_abs < 0.2f && ran % 2 == 0))
                {
                    // 휴식,
                    beginRest(Random.Range(0.2f, 1.5f));
                }
                else if (dist_2_target < 3f)
                {
                    // 거리가 가까우면 다른 곳으로 이동
                    beginMoveAwayTargetXAwayYNear(2);
                }
                else if (ran < 5)
                {
                    // When at least 3 away, rolls 2–4 circle the target, 5–7 swing to one side and
                    // 8–9 chase.
                    beginMoveAroundTargetThreeWay(5, 6, 8);
                }
                else if (ran < 8)
                {
                    beginMoveAroundForTargetOneSideAnotherWay(5, 5.5f, 0.12f);
                }
                else
                {
                    beginMoveToTargetYPrefered(Random.Range(1f, 2f), 10, 2.5f);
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

            // Fires only inside AttackDis, when level within 0.2 yet more than 0.5 apart
            // horizontally.
            if (doSkill
                && dist_2_target < monster.AttackDis
                && diff_y_abs < 0.2f
                && diff_x_abs > 0.5f
                && monsterAnim.isCanAtk())
            {
                doSkill = false;
                monsterAnim.skill();
                turnToTarget();
                beginRest(UnityEngine.Random.Range(0.3f, 1f));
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

/*
 * Drives a small flying demon that stays at range and alternates the vertical tolerance of its
 * shot. isScreenBullet flips after each attack, so consecutive shots switch between a loose 1-unit
 * window and a strict 0.3-unit vertical window. The flag is saved and restored, so the alternation
 * continues after loading. Once engaged, targeting follows the hero nearest in Y.
 */
using UnityEngine;
namespace Solvenex
{
    public class AI_Demon_Imp : MonsterAI
    {
        /// <summary>
        /// It starts true, so the first shot uses the 1-unit window.
        /// </summary>
        private bool isScreenBullet = true; // 총알을 한쪽만 쏠 것인가? 

        protected override void Start()
        {
            base.Start();
            attack_rate = 2.5f;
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
                // After the first pick, getY_NearestTransform chooses by vertical closeness and is
                // given no range argument.
                attack_target = MyAI.getY_NearestTransform(hero_layer.transform, this.transform);
            }
        }

        protected override void move()
        {
            base.move();

            if (MonsterMoveType.None == m_moveType)
            {
                // Roll 0..9: 0–1 rest. Within 3 it retreats 4–6. Otherwise rolls 2–5 circle three
                // ways and rolls 6–9 swing to one side.
                int ran = Random.Range(0, 10);

                if (ran < 2)
                {
                    // 휴식,
                    beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                }
                else if (dist_2_target < 3)
                {
                    // 거리가 가까우면 다른 곳으로 이동
                    beginMoveAwayForTarget(2, UnityEngine.Random.Range(4f, 6f), UnityEngine.Random.Range(0f, 0.2f));
                }
                else if (ran < 6)
                {
                    beginMoveAroundTargetThreeWay(5, Random.Range(4f, 6f), 7);
                }
                else
                {
                    beginMoveAroundForTargetOneSideAnotherWay(3, 5f, 0.15f);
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

            bool isAttack = false;
            // For example, with isScreenBullet true a hero 0.8 above qualifies. After that shot
            // the flag is false, and the same hero no longer qualifies until it is within 0.3.
            if (isScreenBullet
                && diff_y_abs < 1)
            {
                isAttack = true;
            }
            else if (diff_y_abs < 0.3f)
            {
                isAttack = true;
            }

            if (doAttack
                & isAttack
                && dist_2_target < monster.AttackDis
                && monsterAnim.isCanAtk())
            {
                doAttack = false;

                turnToTarget();
                monsterAnim.attack0();
                isScreenBullet = !isScreenBullet;
                // Half of the attacks are followed by a 0.3–1 rest.
                if (UnityEngine.Random.Range(0, 10) < 5)
                {
                    beginRest(UnityEngine.Random.Range(0.3f, 1f));
                }
            }
        }

        //--------------
        // 저장과 불러오기
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isScreenBullet", this.isScreenBullet);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isScreenBullet", out this.isScreenBullet);
        }
    }
}

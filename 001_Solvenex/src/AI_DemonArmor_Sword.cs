/*
 * Steers an armored sword demon that starts in its dormant animation and plays its rise animation
 * once a hero is discovered. From then on its MonsterAI hooks pick a target, roll a random
 * movement and trigger attacks. Each override first calls the base version and then works on the
 * fields the base class shares, such as attack_target, m_moveType, doAttack, doSkill and the
 * distances to the target. Saving and restoring add nothing beyond the base state.
 */
using UnityEngine;

namespace Solvenex
{
    public class AI_DemonArmor_Sword : MonsterAI
    {
        protected override void Start()
        {
            base.Start();
            // Holds the dormant pose until discoverTarget switches it to born.
            monsterAnim.unactivated();
            skill_rate = 5;
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                // Before any target exists only heroes within 8 are picked up. Once engaged the
                // search widens to 20, so the pursuit radius is larger than the pick-up radius.
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 8);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 20);
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();
            monsterAnim.born();
            reset_target_time = 2;
        }

        protected override void move()
        {
            base.move();

            if (MonsterMoveType.None == m_moveType)
            {
                // One roll in 0..9 picks the next movement. A roll of 0 rests (10%). A roll of 1
                // backs off when closer than 3 and otherwise falls through to circling. Rolls of 1
                // to 4 circle the area, and rolls of 5 to 9 chase the target (50%).
                int ran = UnityEngine.Random.Range(0, 10);
                if (0 == ran)
                {
                    // 휴식,
                    beginRest(UnityEngine.Random.Range(0.5f, 1));
                }
                else if (1 == ran && dist_2_target < 3)
                {
                    // 거리가 가까우면 다른 곳으로 이동
                    beginMoveAwayForTarget(2, UnityEngine.Random.Range(3, 7), 0.15f);
                }
                else if (ran < 5)
                {
                    // 주변을 이동.
                    beginMoveToAround(3, 1.5f, 2.5f);
                }
                else
                {
                    // 타겟을 쫒아서 이동.
                    beginMoveToTargetYPrefered(3, 5, 1.5f);
                }
            }
            // This is checked after the roll, so a blocked monster switches to beginBlockMove even
            // in a tick where a new movement was just started.
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }
        
        protected override void attack()
        {
            base.attack();

            // The melee attack fires only within AttackDis and within 0.3 vertically. Clearing
            // doAttack makes one granted attack give a single swing.
            if (doAttack
                && dist_2_target < monster.AttackDis
                && diff_y_abs < 0.3f
                && monsterAnim.isCanAtk())
            {
                doAttack = false;

                turnToTarget();

                // Range(0,10) < 4 plays attack0 40% of the time and attack1 the other 60%.
                if (UnityEngine.Random.Range(0, 10) < 4)
                {
                    monsterAnim.attack0();
                }
                else
                {
                    monsterAnim.attack1();
                }
                beginRest(UnityEngine.Random.Range(0.3f, 1f));
            }

            // The skill waits until no attack animation is playing, whereas the melee attack asks
            // isCanAtk.
            if (doSkill
                && dist_2_target < monster.AttackDis
                && diff_y_abs < 0.3f
                && !monsterAnim.isAttacking())
            {
                doSkill = false;
                turnToTarget();
                monsterAnim.skill();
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

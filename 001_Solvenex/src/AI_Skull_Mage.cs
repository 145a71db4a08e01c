/*
 * Steers a ranged skull mage that keeps its distance and shoots. Every shot toggles
 * isScreenBullet, which widens the vertical gap allowed for the next shot from 0.2 to 0.8. Before
 * each shot the target is broadcast to the Extra_DamageObject's GameObject and its children. The
 * toggle is saved and restored.
 */
using UnityEngine;

namespace Solvenex
{
    public class AI_Skull_Mage : AI_Skull_Basic
    {
        bool isScreenBullet;
        protected override void Start()
        {
            base.Start();
        }

        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 11);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 20);
            }
        }
        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterMoveType.None)
            {
                int rand_num = Random.Range(0, 10);
                // Rests on rand 0 or 1, and also on even rolls when nearly level, so 6 of 10 rolls
                // rest when aligned. Otherwise it backs off within 3 or picks one of three orbit
                // or approach moves by rand.
                if (rand_num < 2 || (diff_y_abs < 0.2f && rand_num % 2 == 0))
                {
                    beginRest(Random.Range(0.2f, 1.5f));
                }
                else if (dist_2_target < 3)
                {
                    beginMoveAwayTargetXAwayYNear(2);
                }
                else if (rand_num < 5)
                {
                    beginMoveAroundTargetThreeWay(5, 6, 8);
                }
                else if (rand_num < 8)
                {
                    beginMoveAroundForTargetOneSideAnotherWay(5, 5.5f, 0.12f);
                }
                else
                {
                    beginMoveToTargetYPrefered(Random.Range(1f, 3f),10,2.8f);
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
            bool need_attack = false;
            // The alternating flag lets every other shot fire from a wider vertical gap.
            if (isScreenBullet && diff_y_abs < 0.8f)
            {
                need_attack = true;
            }
            else if(diff_y_abs < 0.2f)
            {
                need_attack = true;
            }
            if (doAttack && dist_2_target < monster.AttackDis && need_attack && monsterAnim.isCanAtk())
            {
                doAttack = false;
                // Target is sent before attack0 plays, so handlers receiving
                // "MsgSetupAttackTarget" have it before the attack animation starts.
                GetComponent<Extra_DamageObject>().BroadcastMessage("MsgSetupAttackTarget", attack_target);
                monsterAnim.attack0();
                turnToTarget();
                isScreenBullet = ! isScreenBullet;


                // 30% of shots are followed by a 0.2–1 second rest.
                if (Random.Range(0, 10) < 3)
                {
                    beginRest(Random.Range(0.2f, 1));
                }
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isScreenBullet", isScreenBullet);
        }
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isScreenBullet", out isScreenBullet);
        }
    }
}

/*
 * Controls an archer soldier that backs away from close targets, circles at range, and fires
 * attack0 when the target is more than 1 unit away and within AttackDis. Its one extra state,
 * isScreenBullet, flips with each shot and widens the allowed height difference on every other
 * shot. It is saved and restored with the monster.
 */
using System;
using UnityEngine;
using RuntimeBT;

namespace Solvenex
{
    public class AI_ForgottenSoldier_Bow : AI_ForgottenSoldier_Basic
    {
        /// <summary>
        /// Starts false, so the first shot needs heights within 0.2. After a shot it is true, and
        /// the next shot accepts a difference up to 1.
        /// </summary>
        bool isScreenBullet = false;
        #region 怪物AI
        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(
                    hero_layer.transform, transform, 10f
                );
            }
            else
            {
                // 10 is passed with no target, and 15 once one is held.
                attack_target = MyAI.getNearestTransform(
                    hero_layer.transform, transform, 15f
                );
            }
        }

        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                int rValue = UnityEngine.Random.Range(0, 10);
                // rValue is 0–9, and 0 rests. Otherwise, a target under 3 units is backed away
                // from, rolls 1–5 circle three ways, and 6–9 circle to one side.
                if (rValue == 0)
                {
                    beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
                }
                else if(dist_2_target < 3f)
                {
                    beginMoveAwayTargetXAwayYNear(2f);
                }
                else if (rValue < 6)
                {
                    beginMoveAroundTargetThreeWay(5f, 6f, 8f);
                }
                else
                {
                    beginMoveAroundForTargetOneSideAnotherWay(5, 5.5f, 0.12f);
                }
            }

            if (monster.moveHandler.isBlock())
            {
                beginBlockMove();
            }
        }

        protected override void attack()
        {
            base.attack();

            bool extreme = false;
            if(isScreenBullet && diff_y_abs < 1) extreme = true;
            else if(diff_y_abs < 0.2f) extreme = true; 

            if (dist_2_target > 1f && dist_2_target < monster.AttackDis && extreme && doAttack && monsterAnim.isCanAtk())
            {

                doAttack = false;
                turnToTarget();
                // Flipped on every shot, so the narrow and wide height windows alternate.
                isScreenBullet = !isScreenBullet;
                monsterAnim.attack0();

                // 3 shots in 10 are followed by a rest.
                if (UnityEngine.Random.Range(0, 10) < 3)
                    beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
            }
        }
        #endregion
        #region LudeoObject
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
        #endregion
    }
}

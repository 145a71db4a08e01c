/*
 * Cyclops that alternates between two kinds of thrown attack and has a close-range skill swing.
 * isScreenBullet flips on every main attack, and it widens the vertical tolerance for the next
 * one. move() backs away when the hero is close and otherwise approaches while the skill is ready,
 * or circles once it is spent. The alternation flag is saved and restored with the base cyclops
 * state.
 */
using UnityEngine;
using Photon.Pun;
using OPS.Obfuscator.Attribute;
using DrareRix;

namespace Solvenex
{
    public class AI_Cyclops_boomerang : AI_Cyclops_Basic
    {
        /// <summary>
        /// Flipped on each main attack. While true, the next attack accepts a y gap under 1 instead
        /// of under 0.2.
        /// </summary>
        bool isScreenBullet;

        protected override void resetTarget()
        {
            base.resetTarget();

            // Acquires within 9 and re-targets within 15, so a chased hero is held at longer
            // range.
            if (attack_target == null)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 9f);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 15f);
            }

        }

        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                // t = 0 rests. Otherwise it backs away when closer than 3, then t 1..5 approach
                // (skill ready) or circle (skill spent), and t 6..9 circle one side.
                int t = Random.Range(0, 10);

                if (t == 0)
                {
                    beginRest(Random.Range(0.2f, 1.5f));
                }
                else if (dist_2_target < 3f)
                {
                    beginMoveAwayTargetXAwayYNear(2);
                }
                else if (t < 6)
                {
                    if (doSkill)
                    {
                        beginMoveToTargetYPrefered(3f, 5, 1.2f);
                    }
                    else
                    {
                        beginMoveAroundTargetThreeWay(5, 6, 8);
                    }
                }
                else
                {
                    beginMoveAroundForTargetOneSideAnotherWay(5f, 5.5f, 0.12f);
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

            bool isAligned = false;

            // Example: the first attack needs diff_y_abs < 0.2, since the flag starts false. After
            // it the flag is true, so the next attack fires with diff_y_abs up to 1, and then it
            // alternates.
            if (isScreenBullet && diff_y_abs < 1)
            {
                isAligned = true;
            }
            else if (diff_y_abs < 0.2f)
            {
                isAligned = true;
            }


            if (doAttack
                && dist_2_target < monster.AttackDis
                && isAligned
                && diff_x_abs > 1.5f
                && monsterAnim.isCanAtk())
            {
                doAttack = false;

                turnToTarget();

                // Toggled before playing the animation; the animation may depend on the new value.
                isScreenBullet = !isScreenBullet;
                monsterAnim.attack0();



                if (Random.Range(0, 10) < 4)
                {
                    beginRest(Random.Range(0.2f, 1.2f));
                }
            }
            else if (doSkill &&
                dist_2_target < 1.5f &&
                diff_y_abs < 0.2f && monsterAnim.isCanAtk())
            {
                doSkill = false;
                turnToTarget();

                monsterAnim.attack1();

                beginRest(Random.Range(0.2f, 1));
            }
        }
        //================================================
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // Saving the flag keeps the alternation in step after a restore.
            saveDict.SetAttribute("isScreenBullet", isScreenBullet);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isScreenBullet", out isScreenBullet);
        }

    }
}

/*
 * Melee cyclops with a charged skill swing and an extra damage object tied to the soul-erosion
 * state. It inherits the dormant start from AI_Cyclops_Basic and arms the skill at once in Start.
 * resetTarget, move and attack are per-frame hooks that choose the target, the walking pattern and
 * which swing to play. The animation-called SoulErosionAtkBronExtraObject spawns an extra damage
 * object only while soul erosion is active.
 */
using UnityEngine;
using Photon.Pun;
using OPS.Obfuscator.Attribute;
using DrareRix;

namespace Solvenex
{
    public class AI_Cyclops_Club : AI_Cyclops_Basic
    {
        Extra_DamageObject extra_damageObject;


        protected override void Start()
        {
            base.Start();

            // The skill swing is available from the first frame rather than waiting for a
            // base-class cooldown.
            doSkill = true;

            extra_damageObject = GetComponent<Extra_DamageObject>();
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            // Acquires within 9 but re-targets within 15, so a hero already being chased is not
            // dropped as soon as it steps past 9.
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

                // When idle, 1 in 10 picks a short rest, otherwise a three-way approach toward the
                // target.
                if (Random.Range(0, 10) == 0)
                {
                    beginRest(Random.Range(0.2f, 1.5f));
                }
                else
                {

                    beginMoveToTargetThreeWay(3, 2.5f);
                }
            }


            // Checked every frame, whatever move was chosen above.
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }

        protected override void attack()
        {
            base.attack();

            // Skill needs the hero level (y < 0.2), in front (diff_x * getDir() > 0) and at the
            // outer edge of reach. For example, with AttackDis 3 it needs dist < 4 and x gap >
            // 2.4, while the plain attack needs dist < 3 and x gap > 1.5.
            if (doSkill
                 && dist_2_target < monster.AttackDis + 1
                && diff_y_abs < 0.2f
                && diff_x_abs > monster.AttackDis * 0.8f
                && diff_x * monster.getDir() > 0
                && monsterAnim.isCanAtk())
            {
                doSkill = false;

                turnToTarget();
                monsterAnim.attack1();

                beginRest(Random.Range(0.3f, 1));
            }
            else if (doAttack
                && dist_2_target < monster.AttackDis
                && diff_y_abs < 0.2f
                && diff_x_abs > monster.AttackDis / 2
                && monsterAnim.isCanAtk())
            {
                doAttack = false;


                turnToTarget();
                monsterAnim.attack0();

                // After a plain swing, 20% of the time the cyclops backs off instead of resting.
                if (Random.Range(0, 100) < 20)
                {
                    beginMoveAwayForTarget(Random.Range(1f, 3f), Random.Range(2f, 5f), 0.12f);
                }
                else
                {
                    beginRest(Random.Range(0.2f, 1));
                }

            }
        }

        [DoNotRename]
        public void SoulErosionAtkBronExtraObject()
        {
            // The extra object is only spawned while soul erosion is on; the event is ignored
            // otherwise.
            if (m_isSoulErosion == false) return;

            extra_damageObject.bornExtraDamageObj(Creature.CreatureType.Enemy);
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            // No state of its own beyond the base class is saved.
            base.SetSaveState(saveDict);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
        }
    }
}

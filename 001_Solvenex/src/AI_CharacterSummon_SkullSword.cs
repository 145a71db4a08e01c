/*
 * Steers a summoned skull swordsman that closes in, dodges when overlapping its target, and swings
 * when aligned or blocked. Start grants the Skull_Servants achievement for a locally owned master.
 * resetTarget hunts monsters, or heroes under an enemy master. move draws one random number per
 * idle moment to choose its next action. attack picks between two swing animations by distance and
 * only sometimes rests afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using OPS.Obfuscator.Attribute;
using MyBox;
using BuildDataCache;
using Photon;
using Photon.Pun;
using ND;

namespace Solvenex
{
    public class AI_CharacterSummon_SkullSword : AI_CharacterSummon_Monster
    {
        protected override void Start()
        {
            base.Start();

            if (master != null && master.IsOwner)
                ddSystem.achievementMgr.GainAchievement(AchievementType.Skull_Servants);
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            Transform tf = monster_layer;
            if (master != null && master.MyCreateureType == Creature.CreatureType.Enemy)
                tf = ddSystem.stageCtrl.cur_stage.hero_layer;

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(tf, transform, 8);
            }
            else
            {
                // Re-targeting uses a 5-unit radius, shorter than the 8-unit first search.
                Transform result = MyAI.getRandomTransformDiscovered(tf, transform, 5f);
                if (result != null)
                {
                    attack_target = result;
                }
            }

            if(attack_target == null)
            {
                attack_target = MyAI.getNearestTransformWtihOtherTeam(hero_layer, transform, 8f, monster.MyTeamType);
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();

            reset_target_time = 3f;
        }

        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                // One draw steers every branch below. Values 0–1 rest (20%), and the remaining
                // values 2–9 are split by distance.
                int rand = UnityEngine.Random.Range(0, 10);
                if (rand < 2)
                {
                    beginRest(UnityEngine.Random.Range(0.5f,1.5f));
                }
                else if(dist_2_target < 0.5f)
                {
                    // Within 0.5 units, values 2–4 back away over a random span, and 5–9 move away
                    // on x while nearing on y.
                    if (rand < 5)
                    {
                        beginMoveAwayForTarget(UnityEngine.Random.Range(0.5f, 2f), UnityEngine.Random.Range(3f, 5f), UnityEngine.Random.Range(0f, 0.15f));
                    }
                    else
                    {
                        beginMoveAwayTargetXAwayYNear(UnityEngine.Random.Range(0.5f, 2));
                    }
                }
                else
                {
                    // Otherwise, values 2–5 approach preferring the y axis, and 6–9 use the
                    // three-way approach.
                    if (rand < 6)
                    {
                        beginMoveToTargetYPrefered(3f, 5, 1.3f);
                    }
                    else
                    {
                        beginMoveToTargetThreeWay(3f, 3f);
                    }
                }
            }
        }

        protected override void attack()
        {
            base.attack();

            if (doAttack&&anim.isCanAtk())
            {
                // A blocked path triggers a swing even when the target is out of range or
                // misaligned.
                if ((dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && diff_x_abs > 0.3f) || monster.moveHandler.isBlock())
                {
                    doAttack = false;

                    turnToTarget();

                    // Within 1.1 units, attack1 plays 70% of the time. Beyond that distance,
                    // attack0 always plays.
                    if (UnityEngine.Random.Range(0, 10) < 7&&dist_2_target<1.1f)
                    {
                        anim.attack1();
                    }
                    else
                    {
                        anim.attack0();
                    }

                    // Only 40% of swings are followed by a rest, so the sword often swings again
                    // as soon as doAttack is set.
                    if (UnityEngine.Random.Range(0, 10) < 4)
                    {
                        beginRest(UnityEngine.Random.Range(0.4f, 1f));
                    }
                }

            }
        }

    }
}

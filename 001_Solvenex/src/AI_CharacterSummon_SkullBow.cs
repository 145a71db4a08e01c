/*
 * Steers a summoned skull archer that keeps its distance and shoots only when level with its
 * target. Start grants the Skull_Servants achievement when the master is owned locally.
 * resetTarget searches the monster layer, or the hero layer when the master is an enemy creature.
 * move chooses between resting, retreating and circling whenever no move is active. attack fires
 * once doAttack is set and the target is in range.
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
    public class AI_CharacterSummon_SkullBow : AI_CharacterSummon_Monster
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

            // Summons with an enemy master hunt heroes instead of monsters.
            Transform tf = monster_layer;
            if (master != null && master.MyCreateureType == Creature.CreatureType.Enemy)
                tf = ddSystem.stageCtrl.cur_stage.hero_layer;

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(tf, transform, 8);
            }
            else
            {
                // An existing target is swapped for a random discovered one within 6.5 units, or
                // kept if none is found.
                Transform result = MyAI.getRandomTransformDiscovered(tf, transform, 6.5f);
                if (result != null)
                {
                    attack_target = result;
                }
            }

            if (attack_target == null)
            {
                attack_target = MyAI.getNearestTransformWtihOtherTeam(hero_layer, transform, 8f, monster.MyTeamType);
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();

            // Overrides whatever reset_target_time the base discovery left with 3.
            reset_target_time = 3f;
        }

        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                // Range(0, 10) yields 0 to 9, so values 0 to 2 give a 30% chance of a short rest.
                if (UnityEngine.Random.Range(0, 10) < 3)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 1f));
                }
                else if(dist_2_target < 3f)
                {
                    // Within 3 units the archer backs off horizontally while closing in
                    // vertically.
                    beginMoveAwayTargetXAwayYNear(UnityEngine.Random.Range(0.5f,2));
                }
                else
                {
                    beginMoveAroundForTargetOneSideAnotherWay(2f, UnityEngine.Random.Range(4.5f, 7f), UnityEngine.Random.Range(0f, 0.15f));
                }
            }

            // Checked on every call, even mid-move, so a blocked path always starts a block move.
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }

        protected override void attack()
        {
            base.attack();

            // Requires vertical alignment within 0.2 and a horizontal gap above 0.3, so it never
            // shoots a target standing on top of it.
            if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.2f
                && diff_x_abs > 0.3f
                && anim.isCanAtk())
            {
                doAttack = false;

                turnToTarget();
                anim.attack0();
                beginRest(UnityEngine.Random.Range(0.2f, 1f));
            }
        }
    }
}

/*
 * Steers a summoned spider that chases its target, bites only at point-blank range, and shortens
 * its own lifetime once it finds something. resetTarget uses the same monster-or-hero layer choice
 * as the skull summons. move always heads for the target along a y-preferred path, and
 * discoverTarget cuts exist_duration.
 */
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
    public class AI_CharacterSummon_SoulSpider : AI_CharacterSummon_Monster
    {
        protected override void Start()
        {
            base.Start();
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
                // Re-targeting radius is 5 units, against 8 for the first search.
                Transform result = MyAI.getRandomTransformDiscovered(tf, transform, 5f);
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

            reset_target_time = 2f;

            // On discovery, a lifetime longer than 2 seconds is replaced by a fresh 2-second
            // countdown. For example, with exist_duration 10 the timer restarts at 0 against a
            // limit of 2. Shorter lifetimes are left alone.
            if(exist_duration > 2f)
            {
                exist_duration_timer = 0f;
                exist_duration = 2f;

            }
        }

        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                // There is no idle rest: whenever no move is active, a new approach begins.
                beginMoveToTargetYPrefered(2f, 4, 0.2f);
            }

            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }

        protected override void attack()
        {
            base.attack();

            // 0.2 units is near contact, so the spider must reach its target to bite.
            if (doAttack&&anim.isCanAtk() && dist_2_target < 0.2f)
            {
                doAttack = false;

                turnToTarget();
                anim.attack0();
            }
        }
    }
}

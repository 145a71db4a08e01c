/*
 * Steers a summoned slime that homes in on its target and attacks with a forward dash whose
 * vertical aim is corrected every call. resetTarget first looks for the target with the smallest
 * vertical gap, and move approaches along a y-preferred path. attack starts the dash animation and
 * records the target in dashAtk_target. While the monster reports isDashFont, attack rewrites the
 * dash direction and speed and mirrors them to other clients through Photon RPCs.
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
    public class AI_CharacterSummon_Slime : AI_CharacterSummon_Monster
    {
        /// <summary>
        /// Captured when the dash starts, so later re-targeting does not redirect a dash already
        /// under way.
        /// </summary>
        private Transform dashAtk_target;

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                // The first pick favours the candidate most level with the slime within 8 units.
                attack_target = MyAI.getLeastYDiffTransform(monster_layer, transform, 8);
            }
            else
            {
                Transform result = MyAI.getRandomTransformDiscovered(monster_layer, transform, 5f);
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

            reset_target_time = 3f;
        }

        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                if (UnityEngine.Random.Range(0, 10) < 2)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 1f));
                }
                else
                {
                    beginMoveToTargetYPrefered(3f, 5, 1.2f);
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

            if (doAttack && anim.isCanAtk())
            {
                // Being blocked also starts the dash, even when the target is out of range.
                if (dist_2_target < monster.AttackDis|| monster.moveHandler.isBlock())
                {
                    doAttack = false;

                    anim.attack0();
                    turnToTarget();

                    dashAtk_target = attack_target;
                }
            }

            if (monster.isDashFont && dashAtk_target != null)
            {
                // x follows the facing from getDir, and y is the vertical gap to the stored
                // target, so the dash keeps its heading while sliding toward the target's height.
                Vector2 v;
                v = Vector2.zero;
                v.x = monster.getDir();
                v.y = dashAtk_target.position.y - transform.position.y;
                monster.dash_dir = v;
                // Sent to RpcTarget.Others because the local dash_dir is already set.
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);

                // Within 0.8 units the dash speed drops to zero, which ends forward travel at the
                // target.
                if (MyMath.Distance(transform.position, dashAtk_target.transform.position) < 0.8f)
                {
                    monster.dashFront_speed = 0f;
                    photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, monster.dashFront_speed);
                }
            }
        }

        [DoNotRename]
        public void SoulErosionAtkEvilExplode()
        {
        }

    }
}

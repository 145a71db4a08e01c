/*
 * Drives a summoned plant turret that picks targets, fires when lined up, and removes itself when
 * the stage is about to change. Start subscribes it to the before-stage-change subject. onNotify
 * reparents it under the current stage's other layer and destroys it. OnDestroy unsubscribes, so
 * the subject keeps no reference to a destroyed object. Target choice and attacks extend the base
 * monster AI through its resetTarget and attack hooks.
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
    public class AI_CharacterSummon_PlantShooter : AI_CharacterSummon_Monster, Observer
    {
        protected override void Start()
        {
            base.Start();

            BeforeStageChangeSub.getInstance().addObserver(this);
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                // With no target, take the nearest one within 8 units. With a target, switch to a
                // random discovered one within 6.5 units, or keep the current one if none is
                // found.
                attack_target = MyAI.getNearestTransform(monster_layer, transform, 8);
            }
            else
            {
                Transform result = MyAI.getRandomTransformDiscovered(monster_layer, transform, 6.5f);
                if (result != null)
                {
                    attack_target = result;
                }
            }

            if (attack_target == null)
            {
                // Last resort: the nearest hero-layer creature of another team within 8 units.
                attack_target = MyAI.getNearestTransformWtihOtherTeam(hero_layer, transform, 8f, monster.MyTeamType);
            }
        }

        protected override void attack()
        {
            base.attack();

            if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.8f && anim.isCanAtk())
            {
                doAttack = false;
                turnToTarget();
                anim.attack0();
                beginRest(UnityEngine.Random.Range(0.2f, 1f));

                // Raises the damage object's flight height, then uses BroadcastMessage to tell
                // this object and its children to follow the chosen target.
                GetComponent<Extra_DamageObject>().fly_height = 0.85f;
                BroadcastMessage("MsgSetupIsFollowing", true);
                BroadcastMessage("MsgSetupAttackTarget", attack_target);
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // notification that arrives after destruction is ignored.
            if (this == null) return;
            if (transform == null) return;
            if (gameObject == null) return;

            if (obEvent.type == ObEventType.BeforeStageChange)
            {
                transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
                monster.DestorySelf();
            }
        }

        public void ClearSelfFromSub()
        {
            BeforeStageChangeSub.getInstance().removeObserver(this);
        }

        private void OnDestroy()
        {
            ClearSelfFromSub();
        }
    }
}

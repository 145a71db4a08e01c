/*
 * Drives a werewolf-type monster on top of MonsterAI. resetTarget picks or swaps targets, and move
 * chooses one of several movement patterns whenever none is active. attack uses the animation
 * state to choose a dash attack while running, or a plain attack or a skill while standing. It
 * sets the hit effect name on a DamageInfo found under the monster. Using the skill arms
 * can_eat_blood, so attackCollided heals the monster once while the skill animation plays, and
 * that flag is saved and restored with the save state.
 */
using System;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class AI_Werewolf : MonsterAI
    {
        protected override void Start()
        {
            base.Start();
            skill_rate = 5;
            // Looked up by child path after base.Start, so the monster prefab needs a
            // "noumenon/damageObject" child with a DamageInfo. attack writes attack_effect on it
            // without a null check.
            d_info = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
        }
        protected override void resetTarget()
        {
            base.resetTarget();
            // When there is no target, take the nearest hero within 9. When there is one, pick a
            // random discovered hero within 10, except during a RunToTargetYPrefered run so the
            // chase keeps its target. A null result keeps the old target.
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 9);
            }
            else if(m_moveType != MonsterMoveType.RunToTargetYPrefered)
            {
                Transform target = MyAI.getRandomTransformDiscovered(hero_layer.transform,transform, 10);
                if (target != null)
                {
                    attack_target = target;
                }
            }
        }
        protected override void discoverTarget()
        {
            base.discoverTarget();
            // Runs after base.discoverTarget, so whatever reset_target_time the base sets is
            // overridden with 2.
            reset_target_time = 2;
        }
        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterMoveType.None)
            {
                // determine_num is drawn once from 0..9 and tested twice. 0 or 1 means rest (20%).
                // Otherwise the distance, muzzy and skill checks come first, and only then does
                // the value split the rest: 2..7 gives three-way movement and 8..9 moves away. For
                // example, 5 with the target 3 units off in x and no skill pending goes three-way.
                int determine_num = UnityEngine.Random.Range(0, 10);
                if (determine_num < 2)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 1));//休息一阵
                }
                else if(diff_x_abs>6)
                {
                    beginRunToTargetYPrefered(4,2.5f, 4);
                }
                else if(isTargetMuzzy)
                {
                    beginMoveToTargetYPrefered(2,8);
                }
                else if (dist_2_target < 1.2f)
                {
                    beginMoveAwayTargetXAwayYNear(UnityEngine.Random.Range(0.5f, 2));//跑开
                }
                else if(doSkill)
                {
                    beginMoveToTargetYPrefered(2, 5);
                }
                else if(determine_num<8)
                {
                    beginMoveToTargetThreeWay(4);

                }
                else
                {
                    beginMoveAwayForTarget(2, 7, UnityEngine.Random.Range(-0.1f, 0.1f));
                }
            }
            // Checked on every call, outside the None test, so a blocked monster switches to block
            // movement even in the middle of another pattern.
            if(monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }

        protected override void attack()
        {
            base.attack();
            // While the run animation plays, the only attack is a dash within 3.3 units, followed
            // by a short rest.
            if(monsterAnim.isRun())
            {
                if (dist_2_target < 3.3f)
                {
                    monsterAnim.dashAttack();
                    d_info.attack_effect = "beSlashed";
                    beginRest(UnityEngine.Random.Range(0.2f, 1));//休息一阵
                }
            }
            else
            {
                // A standing attack needs all of these: a pending attack flag, near-equal height
                // (within 0.2), the target inside AttackDis, and the animator allowing it. The
                // flag is cleared at once so one trigger gives one swing, and attack0 and attack1
                // are a 50/50 choice.
                if (doAttack && diff_y_abs < 0.2f && dist_2_target < monster.AttackDis && monsterAnim.isCanAtk())
                {
                    doAttack = false;
                    turnToTarget();
                    if (UnityEngine.Random.Range(0, 10) < 5)
                    {
                        monsterAnim.attack0();
                    }
                    else
                    {
                        monsterAnim.attack1();
                    }
                    d_info.attack_effect = "beSlashed";
                    if (UnityEngine.Random.Range(0, 10) < 5)
                    {
                        beginRest(UnityEngine.Random.Range(0.3f, 1));//休息一阵
                    }
                }
                // Gated the same way as the attack. It also sets can_eat_blood, which lets
                // attackCollided heal once during this skill animation.
                if (doSkill && diff_y_abs < 0.2f && dist_2_target < monster.AttackDis && monsterAnim.isCanSkill())
                {
                    doSkill = false;
                    turnToTarget();
                    monsterAnim.skill();
                    can_eat_blood = true;
                    d_info.attack_effect = "blood_spread_effect";
                    if (UnityEngine.Random.Range(0, 10) < 5)
                    {
                        beginRest(UnityEngine.Random.Range(0.3f, 1));//休息一阵
                    }
                }
            }
           
            // While isDashFont is set, the dash direction uses the facing for x and the raw height
            // gap to the target for y. It is sent to the other clients, so their copies dash the
            // same way.
            if (monster.isDashFont)
            {
                Vector2 dir = Vector2.zero;
                dir.x = monster.getDir();
                dir.y = attack_target.position.y - transform.position.y;
                monster.dash_dir = dir;
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
            }
        }

        DamageInfo d_info;


        #region 肉鸽武器相关
        /// <summary>
        /// Set only when the skill fires and cleared after one heal, so each skill use heals at
        /// most once, even if it hits several times.
        /// </summary>
        bool can_eat_blood;
        void attackCollided()
        {
            if (!monster.IsAlive) return;
            if (!can_eat_blood) return;
            // isNotInState("skill") is negated, so the heal applies only while the skill animation
            // is current. A hit from a plain attack leaves the flag armed.
            if (!monsterAnim.isNotInState("skill"))
            {
                // The heal is a flat 100 HP added straight to CurrentHp. A supply effect is
                // parented to the monster just in front of it on z, and the number is shown.
                int veal_value = 100;
                monster.propertiesInspector.CurrentHp += veal_value;
                var getSupplyEffect = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
                getSupplyEffect.transform.parent = transform;
                getSupplyEffect.transform.localPosition = new Vector3(0, 0, -0.2f);
                monster.DamageValueShow(veal_value, false);
                ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_supply.ToString(), false, false, true);
                can_eat_blood = false;
            }

        }

        #endregion

        #region save system

        /// <summary>
        /// Saves the subclass's one extra field on top of the base state. The key "canEatBlood"
        /// must match in RestoreState.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("canEatBlood", can_eat_blood);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("canEatBlood", out can_eat_blood);
        }

        #endregion
    }
}

/*
 * Drives a knight companion that fights beside the heroes and turns back into a talkable NPC once
 * the stage is cleared. Update runs base.Update only after four checks: the dead latch, the AI
 * start flag, an active network view and the teammate being alive. It also calls StopAI when every
 * monster on the stage is dead. StartAI hands control from the Npc component to the teammate, and
 * StopAIDelay hands it back, moving the object between stage layers each time. The remaining
 * overrides tune the base TeammateAI for this knight by weapon category, stage level and crowding,
 * and Die disables the knight for good.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class FightingKnightAI : TeammateAI
    {
        private Npc npc;
        private GameStage stage;
        /// <summary>
        /// Latches once the teammate is found dead. From then on Update returns at once, so Die
        /// runs a single time and the combat update never resumes.
        /// </summary>
        private bool isHadDead = false;
        /// <summary>
        /// Handle to the running two-handed special-action timer, kept so that a new special can
        /// stop the previous timer before starting another.
        /// </summary>
        private IEnumerator THW_SPActionCoroutine;
        public override void Start()
        {
            base.Start();
            // The stage is needed for the all-monsters-killed check in Update. npc is the
            // component that StartAI disables and StopAIDelay re-enables.
            stage = GameObject.Find("stage").GetComponent<GameStage>();
            npc = GetComponent<Npc>();
        }
   
        public override void Update()
        {
            if (isHadDead)
            {
                return;
            }
            if (m_isStartAI == false)
                return;
            if (!photonView.isActived)
                return;
            // Sets the latch before calling Die, so the death handling is not repeated on later
            // frames.
            if (teammate.IsAlive == false)
            {
                isHadDead = true;
                Die();
                return;
            }
            base.Update();
            if (stage.isAllMonserKill)  // 如果地图上的怪物都被杀死
            {
                StopAI();
            }
        }
        /// <summary>
        /// Disables the body collider and the optional "detection" child, and parks the object
        /// under the stage's temp objects layer. It then turns the AI flag off and passes true to
        /// SaveIsDead when a FightingKnightNpcFunction is attached.
        /// </summary>
        private void Die()
        {
            teammate.BodyCollider.enabled = false;
            Transform detection = transform.Find("detection");
            if (detection != null)
            {
                detection.gameObject.SetActive(false);
            }
            transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            Debug.LogWarning("Die");
            // 关闭ai
            m_isStartAI = false;
            FightingKnightNpcFunction function = GetComponent<FightingKnightNpcFunction>();
            if (function != null)
            {
                function.SaveIsDead(true);
            }
        }
        // 开启 ai
        public override void StartAI()
        {
            // Takes the knight out of NPC mode. It resolves DDSystem by name if it is not yet set,
            // enables the teammate, resets its movement and moves it under the hero layer. It then
            // re-enables the body collider and disables the Npc component; StopAIDelay undoes
            // these steps.
            base.StartAI();
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            teammate.enabled = true;
            teammate.moveHandler.reset();
            transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
            teammate.BodyCollider.enabled = true;
            npc.enabled = false;

        }
        public override void StopAI()
        {
            // Resolves DDSystem and HeroAnim up front because the delayed coroutine uses both
            // after its waits. The actual handover back to NPC mode happens in StopAIDelay.
            base.StopAI();
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            if (anim == null)
            {
                anim = GetComponent<HeroAnim>();
            }
            StartCoroutine(StopAIDelay());

        }

        /// <summary>
        /// Hands the knight back over about four seconds. After 1 s it plays idle, and after
        /// another 1 s the teammate and body collider are disabled. After 2 s more, position sync
        /// is turned off and the Npc is re-enabled with the knight's default dialog. The detection
        /// child is then shown and the object moves under the other layer.
        /// </summary>
        private IEnumerator StopAIDelay()
        {
            yield return new WaitForSeconds(1f);
            anim.idle();
            yield return new WaitForSeconds(1f);
            teammate.enabled = false;
            anim.idle();
            teammate.BodyCollider.enabled = false;
            
            yield return new WaitForSeconds(2f);

            

            npc.entity.IsSyncPos = false;
            npc.enabled = true;
            npc.m_defaultDialog = NpcDialogCtrl.Instance.fighting_knight_default_dialog;
            anim.idle();
            npc.m_defaultDialog = NpcDialogCtrl.Instance.fighting_knight_default_dialog;
            Transform detection = npc.transform.Find("detection");
            if (detection)
            {
                detection.gameObject.SetActive(true);
            }
            transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
        }
        protected override void Init()
        {
            base.Init();
            // attack_rate is 2 - 0.2 × level, then scaled by weapon. At level 2 a single-handed
            // weapon gives 1.6 × 0.9 = 1.44, and two-handed keeps 1.6 with spAttack_rate 3.
            // Categories not listed keep their existing spAttack_rate.
            attack_rate = 2f - ((int)ddSystem.stageCtrl.level) * 0.2f;
            switch (teammate.Weapon.category)
            {
                case Equipment.EquipCategory.SINGLE_HANDED_MELEE:
                    {
                        attack_rate *= 0.9f;
                        spAttack_rate = 5f;
                        break;
                    }
                case Equipment.EquipCategory.TWO_HANDED_MELEE:
                    {
                        spAttack_rate = 3f;
                        break;
                    }

                case Equipment.EquipCategory.STAFF:
                    {
                        attack_rate *= 0.85f;
                        spAttack_rate = 5f;
                        break;
                    }
                
            }
            // The multiplier is truncated to int, so HP grows only in whole steps. Level 3 gives
            // (int)1.6 = 1 and leaves maxHp unchanged, while level 5 gives 2 and doubles it.
            // CurrentHp is then refilled to the new maximum.
            teammate.propertiesInspector.maxHp *= (int)((int)ddSystem.stageCtrl.level * 0.2f + 1f);
            teammate.propertiesInspector.CurrentHp = teammate.propertiesInspector.maxHp;
            // Same truncation for attack with a 0.1 step, so levels 0 to 9 leave attack unchanged.
            teammate.propertiesInspector.attack *= (int)((int)ddSystem.stageCtrl.level * 0.1f + 1f);
            teammate.MoveSpeed = 3f;
            // Time- or battle-charged skills scale from their maximum charge: MaxChargeValue 10 at
            // level 2 gives 10 × (1.2 - 0.2) = 10. Any other skill, or no skill at all, uses a
            // flat 10.
            if (teammate.Skill != null && (teammate.Skill.chargeType == ActionInfo.ChargeType.Time
                || teammate.Skill.chargeType == ActionInfo.ChargeType.Battle))
            {
                skill_rate = teammate.Skill.MaxChargeValue * (1.2f - (int)ddSystem.stageCtrl.level * 0.1f);
            }
            else
            {
                skill_rate = 10f;
            }
         
        }
        public override void Attack()
        {
            base.Attack();
            // While the special-attack preparation timer is positive, the method returns here, so
            // no normal, special or skill attack is attempted in that window.
            if (doSpAttackPreparedTimer > 0f)
            {
                return;
            }
            if (anim.isRuning() && dist_2_target < dashAttack_size.x)  // 如果是奔跑而且与目标的距离小于奔跑攻击范围
            {
                if (anim.attackA()) // dash attack
                {
                    Debug.Log("dash atk");
                }
            }
            if (doAttack && diff_y_abs < attack_size.y / 2f && diff_x_abs < attack_size.x)  // 如果是初始状态并且 与目标距离在 近身攻击范围内
            {
                if (anim.attackA())
                {
                    // Clearing doAttack routes later calls to SpecialAttack; this class never sets
                    // it back to true.
                    doAttack = false;
                    TurnToTarget();
                }
            }
            else if (!doAttack)  // 如果不是初始状态
            {
                SpecialAttack();
            }
            // Reached on every Attack call that passes the preparation check. It broadcasts the
            // Skill RPC, whose own conditions decide whether a skill fires.
            DoSkill();
        }

        protected override void SpecialAttack()
        {
            // Does nothing until doSpAttack is set, then picks a move by weapon category. Most
            // branches clear doSpAttack and set doSpAttackPreparedTimer. That timer blocks further
            // Attack steps and, through IsCanMove, movement until it runs out.
            base.SpecialAttack();
            if (!doSpAttack)
                return;

            // targetAnim is null for targets without MonsterAnim; only the dual-sword and gun
            // branches use it, and both check for null.
            MonsterAnim targetAnim = attack_target.GetComponent<MonsterAnim>();

            switch (teammate.Weapon.category)
            {
                // 近战单击
                case Equipment.EquipCategory.SINGLE_HANDED_MELEE:
                    {

                        if (anim.SP_Attack())
                        {
                            doSpAttack = false;
                            doSpAttackPreparedTimer = 0.1f;
                            // A successful single-handed special also starts a defensive move
                            // lasting a random 1 to 2.5, with the flag true when the 0-99 roll is
                            // below 40 (40%).
                            if (Random.Range(0, 100) < 40)
                                BeginMoveInDefense(Random.Range(1f, 2.5f), true);
                            else
                                BeginMoveInDefense(Random.Range(1f, 2.5f), false);
                            TurnToTarget();
                            // When a combo other than attackAAA is playing, the animator
                            // cross-fades into specialAction over 0.1 s. sp_over is left false
                            // here, unlike the bow, dual-sword, gun and staff branches.
                            if (anim.isCommonAttack() && anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.attack.attackAAA"))
                            {
                                anim.animator.CrossFade("specialAction", 0.1f);
                            }
                            anim.SetBoolParament("sp_over", false);
                        }
                    }
                    break;
                // 近战双击
                case Equipment.EquipCategory.TWO_HANDED_MELEE:
                    {
                        // Needs the target more than 2 away and at most two monsters within 3. The
                        // 1.45 s preparation outlasts the 1.4 s timer started below, and no new
                        // special starts while one is already playing.
                        if (dist_2_target > 2f && AroundEnemyNum(monster_layer, 3f) <= 2)
                        {
                            doSpAttack = false;
                            doSpAttackPreparedTimer = 1.45f;
                            if (!anim.isSpecialAction())
                            {
                                Debug.Log("SP_Attack");
                                anim.SP_Attack();
                                anim.SetBoolParament("sp_over", false);

                                // Stops the previous timer first, so two timers never toggle
                                // sp_over on the same special.
                                if (THW_SPActionCoroutine != null)
                                {
                                    StopCoroutine(THW_SPActionCoroutine);
                                }
                                THW_SPActionCoroutine = THW_SpActionTimer();
                                StartCoroutine(THW_SPActionCoroutine);
                            }
                        }
                    }
                    break;

                // 远程 弓
                case Equipment.EquipCategory.Bow:
                    {
                        // The bow special needs the target within half the teammate's attack
                        // distance on x and within 1 on y. It leaves doSpAttack and the
                        // preparation timer unchanged.
                        if (diff_x_abs < teammate.AttackDis / 2f && diff_y_abs < 1f)
                        {
                            anim.SP_Attack();
                            anim.SetBoolParament("sp_over", true);
                        }
                    }
                    break;

                // 双剑
                case Equipment.EquipCategory.Dual_Sword:
                    {
                        // Dual sword and gun specials fire only while the target's animation
                        // reports an attack. The target must also be within its own AttackDis on x
                        // and within 1 on y.
                        if (targetAnim != null && diff_x_abs < attack_target_creature.AttackDis
                            && diff_y_abs < 1f && targetAnim.isAttacking())
                        {
                            doSpAttackPreparedTimer = 0.1f;
                            doSpAttack = false;
                            TurnToTarget();
                            anim.SP_Attack();
                            // Same forced cross-fade as the single-handed branch, but it exempts
                            // attackAAAA.
                            if (anim.isCommonAttack() && anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.attack.attackAAAA"))
                            {
                                anim.animator.CrossFade("specialAction", 0.1f);
                            }
                            anim.SetBoolParament("sp_over", true);
                        }
                    }
                    break;

                // 远程 枪
                case Equipment.EquipCategory.GUN:
                    {
                        if (targetAnim != null && diff_x_abs < attack_target_creature.AttackDis
                            && diff_y_abs < 1f && targetAnim.isAttacking())
                        {
                            doSpAttackPreparedTimer = 0.1f;
                            doSpAttack = false;
                            TurnToTarget();
                            anim.SP_Attack();
                            anim.SetBoolParament("sp_over", true);
                        }
                    }
                    break;
                // Spear has no special attack.
                case Equipment.EquipCategory.SPEAR:
                    break;
                case Equipment.EquipCategory.STAFF:
                    {
                        // Fires when the target is within 1.5 or three or more monsters are within
                        // 3.
                        if (dist_2_target < 1.5f || AroundEnemyNum(monster_layer, 3f) >= 3)
                        { 
                            doSpAttack = false;
                            doSpAttackPreparedTimer = 0.5f;
                            // min_x_dist below 0 means the knight is left of the camera's minimum
                            // x; max_x_dist above 0 means it is right of the maximum.
                            float min_x_dist = transform.position.x - ddSystem.stageCtrl.cur_stage.camera_min_x;
                            float max_x_dist = transform.position.x - ddSystem.stageCtrl.cur_stage.camera_max_x;
                            // The first matching test wins. Direction 1 is used at the left edge
                            // or when canRight is false, and direction -1 at the right edge or
                            // when canLeft is false. Otherwise TurnBackToTarget is used.
                            if (min_x_dist < 0f || teammate.moveHandler.canRight == false)
                            {
                                TurnToDir(1);
                                Debug.Log("change 1");
                            }
                            else if (max_x_dist > 0f || teammate.moveHandler.canLeft == false)
                            {
                                TurnToDir(-1);
                                Debug.Log("change -1");
                            }
                            else
                            {
                                TurnBackToTarget();
                                Debug.Log("TurnBackToTarget");
                            }
                            anim.SP_Attack();
                            anim.SetBoolParament("sp_over", true);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Runs 1.4 s after a two-handed special starts and sets sp_over true if it is still false.
        /// If the special state is past 75% of its normalized time, it chains into specialAction2
        /// with sp_over false again and starts a 1.2 s move.
        /// </summary>
        private IEnumerator THW_SpActionTimer()
        {
            yield return new WaitForSeconds(1.4f);
            if(anim.animator.GetBool("sp_over") == false)
            {
                anim.SetBoolParament("sp_over", true);
                if (anim.isSpecialAction() && anim.cur_stateInfo.normalizedTime > 0.75f)
                {
                    anim.animator.CrossFade("specialAction2", 0.05f);
                    anim.SetBoolParament("sp_over", false);
                    BeginMoveInTHWSpAction(1.2f);
                }
            }
        }

        private void DoSkill()
        {
            // Sent to all clients, including this one, so each runs its own Skill check.
            photonView.RPC("Skill", RpcTarget.All);
        }

        [PunRPC]
        protected override void Skill()
        {
            // Fires only when the preparation timer is strictly below 0, doSkill is set, a skill
            // exists and IsHitPerson reports a hit. UseSkill comes last, so short-circuit && calls
            // it only after the rest pass. Success sets a 0.5 s doSkillPrepared_Timer that blocks
            // movement.
            base.Skill();
            // 使用技能
            if (doSpAttackPreparedTimer < 0f && doSkill == true &&
                 teammate.Skill != null && teammate.Skill.IsHitPerson(transform.position, attack_target.position, attack_target_creature.BodySize, teammate.getDir())
                 && (teammate.UseSkill()) == true)
            {
                doSkill = false;
                doSkillPrepared_Timer = 0.5f;
            }
        }

        public override void ResetTarget()
        {
            // The final target is a random monster discovered within 3.5 when there is one,
            // otherwise the nearest within 9.
            base.ResetTarget();
            // 优先找面前的目标
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(monster_layer.transform, transform, 9f);
            }
            Transform random_targets = MyAI.getRandomTransformDiscovered(monster_layer, transform, 3.5f);
            if (random_targets != null)
            {
                attack_target = random_targets;
            }
            else
            {
                attack_target = MyAI.getNearestTransform(monster_layer.transform, transform, 9f);
            }
        }
        public void GetNearestTarget()
        {
            // Used by Move when crowded, so the retreat is measured from the closest monster
            // rather than the current target.
            attack_target = MyAI.getNearestTransform(monster_layer.transform, transform, 9f);
        }
        protected override bool IsCanMove()
        {
            // Movement waits until both the special-attack and skill preparation timers are used
            // up.
            return base.IsCanMove() && doSpAttackPreparedTimer <= 0f && doSkillPrepared_Timer <= 0;
        }
        public override void Move()
        {
            // Only movement type 0 gets the knight's own choice. The 0-99 roll splits into rest
            // (0-14), distance-based moves (15-79) and approaching the target (80-99).
            base.Move();
            if (m_moveType == 0)
            {
                int roll = Random.Range(0, 100);
                // With three or more monsters within 3, the knight retreats from the nearest one.
                // The flag is true when the knight is past the left camera edge with that monster
                // to its right, or past the right edge with it to its left.
                if (AroundEnemyNum(monster_layer, 3f) >= 3)
                {
                    Debug.Log("away ");
                    GetNearestTarget();
                    float minTmp = transform.position.x - ddSystem.stageCtrl.cur_stage.camera_min_x;
                    float maxTmp = transform.position.x - ddSystem.stageCtrl.cur_stage.camera_max_x;
                    float dis = transform.position.x - attack_target.transform.position.x;
                    if (minTmp < 0f && dis < 0)
                    {
                        beginMoveAwayForTarget(Random.Range(1f, 2f), Random.Range(3f, 5f), Random.Range(0f, 0.15f), true);
                    }
                    else if (maxTmp > 0f && dis > 0)
                    {
                        beginMoveAwayForTarget(Random.Range(1f, 2f), Random.Range(3f, 5f), Random.Range(0f, 0.15f), true);
                    }
                    else
                    {
                        beginMoveAwayForTarget(Random.Range(1f, 2f), Random.Range(3f, 5f), Random.Range(0f, 0.15f), false);
                    }
                }
                else
                {
                    if (roll < 15)  // 15%
                    {
                        beginRest(Random.Range(0.5f, 1f));
                    }
                    else if (roll < 80)  // 65%
                    {
                        if (dist_2_target < 0.5f)  // 如果跟目标距离小于 0.5 则远离目标
                        {
                            // Unreachable here because roll is at least 15 in this branch, so the
                            // sideways retreat is always used.
                            if (roll < 5)
                            {
                                beginMoveAwayForTarget(Random.Range(1f, 2f), Random.Range(3f, 5f), Random.Range(0f, 0.15f), false);
                            }
                            else
                            {
                                beginMoveAwayTargetXAwayYNear(Random.Range(0.5f, 2f));
                            }
                        }
                        else if (dist_2_target < 3f)
                        {
                            // Melee moves toward the target when an attack is ready, otherwise it
                            // uses the x-away, y-near retreat.
                            if (isMeelWeapon)
                            {
                                if (doAttack)
                                {
                                    beginMoveToTargetYPrefered(3f, 5, 1.3f);
                                }
                                else
                                {
                                    beginMoveAwayTargetXAwayYNear(Random.Range(0.5f, 1f));
                                }
                            }
                            else
                            {
                                beginMoveAwayTargetXAwayYNear(Random.Range(0.5f, 2f));
                            }
                        }
                        else  // 否则朝着目标右上左上右下左下方向移动
                        {
                            // Beyond 3, melee runs at the target, while other weapons move around
                            // it on one side.
                            if (isMeelWeapon)
                            {
                                beginRunToTargetYPrefered(3f, 1.3f, 5);
                            }
                            else
                            {
                                beginMoveAroundForTargetOneSideAnotherWay(2f, Random.Range(4.5f, 7f), Random.Range(0f, 0.15f));
                            }
                        }
                    }
                    else  // 20% 朝着目标移动 避免超出攻击范围
                    {
                        beginMoveToTargetThreeWay(3f, 2.5f);
                    }
                }
            }
            // Checked after every choice and for any move type; a blocked handler starts a 2 s
            // block move.
            if (teammate.moveHandler.isBlock())
            {
                beginBlockMove(2f);
            }
        }

        protected override void BeAttackedManyTimes()
        {
            Debug.Log("BeAttackedManyTimes");
            base.BeAttackedManyTimes();
            // Under repeated hits, the knight backs off when it has neither attack nor skill
            // ready, or when the target is beyond attack reach on x.
            if ((!doAttack && !doSkill) || dist_2_target > attack_size.x)
            {
                beginMoveAwayTargetYAwayXNear(Random.Range(0.5f, 1.5f), attack_size.x);
            }
        }
    }
}

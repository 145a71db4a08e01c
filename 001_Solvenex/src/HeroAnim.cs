/*
 * Drives a hero's Unity Animator on layer 0 and keeps it in step with a networked state object.
 * Gameplay code calls the action methods such as move, attackA, SP_Attack, jump, beAttacked and
 * die. Each one checks the current or next animator state and then starts a cross-fade or sets
 * bool parameters. On the owning client it also writes the target state hash into the hero's
 * CreatureStatePun and arms a short hold timer. Once the animator is initialized and the photon
 * view is active, Update reports newly entered attack states to the hero through doAction. It then
 * either publishes the owner's animator state or, on other clients, plays the state the owner
 * published. Clip lookups and swaps go through the runtime AnimatorOverrideController's clip
 * pairs, and the save methods write and replay the current state, its time and every parameter.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ND;
using Photon.Pun;

namespace Solvenex
{
    /** State machine behaviour  */
    public class HeroAnim : MonoBehaviourPun, IStateSaveable
    {
        /// <summary>
        /// Sibling HeroBase fetched in Awake. It supplies ownership (IsOwner), the shared
        /// entity_state, the weapon checks and the HeroDoAction callback that doAction reports to.
        /// </summary>
        protected HeroBase hero;
        /// <summary>
        /// This attribute applies to the animator field below. The field is filled by GetComponent
        /// in Awake, so it is kept out of Unity serialization instead of being set in the
        /// Inspector.
        /// </summary>
        [NonSerialized]
        
        //角色动画状态机的身份验证码
        public Animator animator;        
        //获取状态机里面其他状态
        [NonSerialized]
        public AnimatorStateInfo cur_stateInfo;             //当前状态属性
        /// <summary>
        /// Destination of the running layer-0 blend. Outside a transition, Unity returns an empty
        /// info whose fullPathHash is 0, so comparisons against named hashes fail then.
        /// </summary>
        public AnimatorStateInfo next_stateInfo;            //下个状态属性

        /// <summary>
        /// Both hold the previous frame's hashes, so Update calls doAction only on the frame a
        /// state first appears, not on every frame it lasts. Both start at 0, the same value as an
        /// empty next-state info, so an idle start reports nothing.
        /// </summary>
        int lastFrame_NextState_nameHash = 0;     //上一帧即将过渡到的动画状态
        int lastFrame_CurrentState_nameHash = 0;  //上一帧当前动画状态
        /// <summary>
        /// Seconds left before the to_move bool is cleared. setToMove_param(true) sets it to 0.15
        /// and Update counts it down; 0 means no pulse is pending.
        /// </summary>
        private float reset_to_move_timer;

 
        /// <summary>
        /// After an owner-side action writes its target hash into the shared state, Update stops
        /// publishing the live animator state for canSetSyncState_trigger seconds (0.1). Without
        /// this hold, the next Update would overwrite the target with the old state, because the
        /// animator's current state still reads the previous state until the new fade has begun.
        /// </summary>
        private float canSetSyncState_timer;
        private float canSetSyncState_trigger = 0.1f;

        /// <summary>
        /// Full-path hashes of the layer-0 states, computed once in Awake. They must match the
        /// "Base Layer." paths in the controller, including the attack and skill sub-state
        /// machines, or every comparison against them is simply false.
        /// </summary>
        private int hash_idle;
        private int hash_move;
        private int hash_run;
        private int hash_jump;
        private int hash_jump_attack_end;
        private int hash_attackA;
        private int hash_attackAA;
        private int hash_attackAAA;
        private int hash_attackAAAA;
        private int hash_dashAttack;
        private int hash_skill;
        private int hash_jumpAtk;
        private int hash_specialAction;
        private int hash_specialAction2;
        private int hash_beAttackedA;
        private int hash_beAttackedB;
        private int hash_felldown;
        private int hash_die;
        private int hash_revive;
        

        /// <summary>
        /// Read only by jump(), which refuses to start a jump while it is false. It starts true in
        /// Awake.
        /// </summary>
        public bool CanJump { get; set; }   //动作到达某个阶段调用此控制参数,防止起跳瞬间其他动作触发;2020-2-26

        /// <summary>
        /// Non-owner clients mirror the owner's published state in Update only while this is true.
        /// It starts true.
        /// </summary>
        public bool IsSyncAnim { get; set; }


        /// <summary>
        /// Requires an Animator and a HeroBase on the same GameObject. Unity runs Awake before
        /// OnEnable, so both references and all hashes exist before the object registers for
        /// saving.
        /// </summary>
        protected virtual void Awake()
        {
            animator = GetComponent<Animator>();
            hero = GetComponent<HeroBase>();
            // Only seeds the field; UpdateStateInfo overwrites it every frame.
            cur_stateInfo = animator.GetCurrentAnimatorStateInfo(0);

            IsSyncAnim = true;
            CanJump = true;

            hash_idle = Animator.StringToHash("Base Layer.idle");
            hash_move = Animator.StringToHash("Base Layer.move");
            hash_run = Animator.StringToHash("Base Layer.run");
            hash_jump = Animator.StringToHash("Base Layer.jump");
            hash_jump_attack_end = Animator.StringToHash("Base Layer.jump_attack_end");
            // The attack states live inside an "attack" sub-state machine, so their paths include
            // that level. The Play calls in attackA use "attack.attackAA" for the same reason.
            hash_attackA = Animator.StringToHash("Base Layer.attack.attackA");
            hash_attackAA = Animator.StringToHash("Base Layer.attack.attackAA");
            hash_attackAAA = Animator.StringToHash("Base Layer.attack.attackAAA");
            hash_attackAAAA = Animator.StringToHash("Base Layer.attack.attackAAAA");
            hash_dashAttack = Animator.StringToHash("Base Layer.dashAttack");
            hash_skill = Animator.StringToHash("Base Layer.skill.skill");
            hash_jumpAtk = Animator.StringToHash("Base Layer.jump_attack");
            hash_specialAction = Animator.StringToHash("Base Layer.specialAction");
            hash_specialAction2 = Animator.StringToHash("Base Layer.specialAction2");
            hash_beAttackedA = Animator.StringToHash("Base Layer.beAttackedA");
            hash_beAttackedB = Animator.StringToHash("Base Layer.beAttackedB");
            hash_felldown = Animator.StringToHash("Base Layer.fellDown");
            hash_die = Animator.StringToHash("Base Layer.die");
            hash_revive = Animator.StringToHash("Base Layer.revive");
        }

        private void OnEnable()
        {
            // Registers for state saving with the save manager singleton. The null-conditional
            // operator skips registration when no instance exists, and OnDisable mirrors this on
            // removal.
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        private void OnDisable()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }
        

        /// <summary>
        /// Lets a non-owner client jump to the owner's published state as soon as it changes, using
        /// a 0.05 s cross-fade. It does nothing on the owner, while layer 0 is already blending, or
        /// when the animator already sits in that state, so repeated calls with the same hash do
        /// not restart the clip.
        /// </summary>
        public void CurStateChangedOnOther()
        {
            if (hero.IsOwner)
            {
                return;
            }
            // This is a hard cast: entity_state must be a HeroStatePun, or an InvalidCastException
            // is thrown.
            HeroStatePun state = (HeroStatePun)hero.entity_state;
            if (!animator.IsInTransition(0)) {
                if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash != state.animator_cur_state) {
                    animator.CrossFade(state.animator_cur_state, 0.05f, 0);
                }
            }
        }


        /// <summary>
        /// The order of steps matters. First the state infos are refreshed, then the action lock
        /// counts down, then actions are detected from the next state and then the current state.
        /// After that the to_move pulse is reset, and the network sync step runs last.
        /// </summary>
        protected virtual void Update()
        {
            if (!animator.isInitialized)
            {
                // Before the Animator is initialized its state queries are not usable, so the
                // whole frame is skipped, including the state-info refresh.
                return;
            }           
            UpdateStateInfo();
            
            //本地物体客户端记录
            if (!hero.photonView.isActived)
            {
                // When the photon view is not active, only the state infos are refreshed; timers,
                // action reporting and sync all stop for this frame.
                return;
            }

            //动作判定时间控制
            if (!can_doAction)
            {
                // After doAction reports an action, can_doAction stays false for 0.3 s, and this
                // countdown reopens it. For example, at 60 fps about 18 frames pass before the
                // next ordinary action can be reported. Counter attacks do not wait, because
                // CanDoAction lets them through.
                doAction_timer -= Time.deltaTime;
                if (doAction_timer < 0)
                {
                    can_doAction = true;
                }
            }

           
            // Reports an attack as soon as a blend toward it begins, using the next-state hash.
            // The current-state block below catches states entered without a blend, for example
            // through Play. Both blocks can see the same state, and the 0.3 s lock absorbs the
            // second report unless the blend lasts longer than that.
            if (next_stateInfo.fullPathHash != lastFrame_NextState_nameHash)
            {
                // Each string passed to doAction must equal an original clip name in the override
                // controller, because doAction matches on originalClip.name rather than on state
                // paths.
                if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
                {
                    doAction("dashAttack");
                }
                else if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackA"))
                {
                    doAction("attackA");
                }
                else if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAA"))
                {
                    doAction("attackAA");
                }
                else if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAA"))
                {
                    doAction("attackAAA");
                }
                else if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAAA"))
                {
                    doAction("attackAAAA");
                }
                else if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.jump_attack"))
                {
                    doAction("jump_attack");
                }
                else if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill.skill"))
                {
                    doAction("skill");
                }
                else if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction"))
                {
                    doAction("specialAction");
                }
                else if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2"))
                {
                    doAction("specialAction2");
                }
                else if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAB"))
                {
                    doAction("attackAB");
                }
                else if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAB"))
                {
                    doAction("attackAAB");
                }
                else if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAAB"))
                {
                    doAction("attackAAAB");
                }
                else if (next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAAAB"))
                {
                    doAction("attackAAAAB");
                }
            }
           
            // Stored on every frame, so a state that is left and later re-entered is reported
            // again.
            lastFrame_NextState_nameHash = next_stateInfo.fullPathHash;

           
            // Same mapping as above, applied to the state that is now current. It fires once on
            // the frame the current hash changes, whether the change came from a finished blend or
            // a direct Play.
            if (cur_stateInfo.fullPathHash != lastFrame_CurrentState_nameHash)
            {
                if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
                {
                    doAction("dashAttack");
                }
                else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackA"))
                {
                    doAction("attackA");
                }
                else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAA"))
                {
                    doAction("attackAA");
                }
                else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAA"))
                {
                    doAction("attackAAA");
                }
                else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAAA"))
                {
                    doAction("attackAAAA");
                }
                else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.jump_attack"))
                {
                    doAction("jump_attack");
                }
                else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill.skill"))
                {
                    doAction("skill");
                }
                else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction"))
                {
                    doAction("specialAction");
                }
                else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2"))
                {
                    doAction("specialAction2");
                }
                else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAB"))
                {
                    doAction("attackAB");
                }
                else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAB"))
                {
                    doAction("attackAAB");
                }
                else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAAB"))
                {
                    doAction("attackAAAB");
                }
                else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAAAB"))
                {
                    doAction("attackAAAAB");
                }
            }
            lastFrame_CurrentState_nameHash = cur_stateInfo.fullPathHash;


            //Move 动作的重置布尔条件
            if (reset_to_move_timer > 0)
            {
                // Counts down the 0.15 s window opened by setToMove_param. When the window
                // expires, to_move is cleared, so the parameter acts as a short pulse instead of
                // staying set.
                reset_to_move_timer -= Time.deltaTime;
                if (reset_to_move_timer <= 0)
                {
                    animator.SetBool("to_move", false);
                    reset_to_move_timer = 0;
                }
            }

        
            // animator_cur_state is the hash the owner publishes and remote clients read.
            // animator_last_state is read only in the landing case below.
            HeroStatePun state = (HeroStatePun)hero.entity_state;
            //0005043: 角色死亡动画同步问题 ，改动：取消死亡直接同步动画（统一采用客户端平滑过渡）,修改 isSyncAnim（牵涉到死亡复活）
                if (!hero.IsOwner)
                {
                    //远程人物同步透传动作CurrentState
                    //解决以前SkillShort 被CMD_RemoteRPC 刷掉问题，但是目前状态不好会有跳动感
                    if (IsSyncAnim)
                    {
                        // Remote mirroring is suppressed in these cases: while blending, while
                        // already in the published state, while the local animator is in skill, a
                        // hit reaction or fell-down, and when the published state is skill,
                        // fell-down, a hit, jump, specialAction, revive or jump_attack_end. Those
                        // states are therefore never forced by this path.
                        if (!animator.IsInTransition(0)
                            && cur_stateInfo.fullPathHash != state.animator_cur_state
                            && cur_stateInfo.fullPathHash != hash_skill
                            && cur_stateInfo.fullPathHash != hash_beAttackedA
                            && cur_stateInfo.fullPathHash != hash_beAttackedB
                            && cur_stateInfo.fullPathHash != hash_felldown
                            && state.animator_cur_state != hash_skill
                            //0005431: 角色摔倒不播放起来动作 ，改动：兼容死亡，为三份同步统一做准备
                            && state.animator_cur_state != hash_felldown
                            && state.animator_cur_state != hash_beAttackedA
                            && state.animator_cur_state != hash_beAttackedB
                            && state.animator_cur_state != hash_jump
                            && state.animator_cur_state != hash_specialAction
                            && state.animator_cur_state != hash_revive
                            && state.animator_cur_state != hash_jump_attack_end
                            )
                        {
                            //0005227: 角色跳跃落到地面动作修改
                            if (cur_stateInfo.fullPathHash == hash_jump_attack_end && state.animator_cur_state == hash_jumpAtk)
                            {
                                // Landing case: locally the hero is in jump_attack_end while the
                                // owner still reports jump_attack. jump_attack is replayed only
                                // when the owner's last and current published states differ.
                                if (state.animator_last_state != state.animator_cur_state)
                                {
                                    // Play with normalizedTime 0.1 cuts straight into the state,
                                    // starting 10% into its clip, instead of blending.
                                    animator.Play(state.animator_cur_state, 0 , 0.1f );
                                }

                            }
                            else if (animator.HasState(0, state.animator_cur_state))
                            {
                                // HasState skips hashes the local controller does not contain.
                                // Idle gets a 0.1 s cross-fade; every other mirrored state is cut
                                // in with Play, starting at 10% of its length.
                                if (state.animator_cur_state == hash_idle)
                                {
                                    animator.CrossFade(state.animator_cur_state, 0.1f);
                                }
                                else
                                {
                                    animator.Play(state.animator_cur_state, 0, 0.1f);
                                }
                            }
                        }
                    }
                }
                else
                {
                    //本地人物的之后的所有状态透传远程
                    if (hero.IsOwner)
                    {
                        if (canSetSyncState_timer > 0)
                        {
                            // Owner side: while the hold timer set by an action method is running,
                            // the rest of Update is skipped, so the hash that method wrote stays
                            // published. For example, attackA sets 0.1 s, so at 60 fps about six
                            // frames keep hash_attackA before the live state is copied again.
                            canSetSyncState_timer -= Time.deltaTime;
                            return;
                        }
                        if (animator.IsInTransition(0))
                        {
                            if (state.animator_cur_state != next_stateInfo.fullPathHash)
                            {
                                // During a blend the destination state is published, so remote
                                // clients head to where the owner is going rather than where it
                                // was.
                                state.animator_cur_state = next_stateInfo.fullPathHash;
                            }
                        }
                        else
                        {
                            if (state.animator_cur_state != cur_stateInfo.fullPathHash)
                            {
                                // Outside a blend the current state is published, and it is
                                // written only when it differs.
                                state.animator_cur_state = cur_stateInfo.fullPathHash;
                            }
                        }
                    }
                }
           
        }


        /// <summary>
        /// Refreshes both cached infos from layer 0. Update calls it, and so do most action and
        /// query methods, so they read this frame's state rather than what the last Update saw.
        /// </summary>
        public void UpdateStateInfo()
        {
            cur_stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            next_stateInfo = animator.GetNextAnimatorStateInfo(0);

            // Whenever the current state is outside the listed attack, dash, jump-attack,
            // specialAction2 and move states, animator.speed is forced back to 1. A speed change
            // made while in those states is therefore undone once the animator leaves them.
            if (cur_stateInfo.fullPathHash != hash_attackA
                && cur_stateInfo.fullPathHash != hash_attackAA
                && cur_stateInfo.fullPathHash != hash_attackAAA
                && cur_stateInfo.fullPathHash != hash_attackAAAA
                && cur_stateInfo.fullPathHash != hash_dashAttack
                && cur_stateInfo.fullPathHash != hash_jumpAtk
                && cur_stateInfo.fullPathHash != hash_specialAction2
                && cur_stateInfo.fullPathHash != hash_move
                )
            {
                animator.speed = 1;
            }
        }



        /// <summary>
        /// hero明天，自动同步
        /// </summary>
        public void setToMove_param(bool value = true)
        {
            // No-op if the animator is missing. Passing true raises to_move for 0.15 s, after
            // which Update clears it; passing false clears it at once and cancels the countdown.
            if (animator == null)
            {
                return;
            }
            animator.SetBool("to_move", value);
            if (value)
            {
                reset_to_move_timer = 0.15f;
            }
            else
            {
                reset_to_move_timer = 0;
            }
        }


         #region  --------------------------------------- 专属接口,各子类动作集合区 ---------------------------------------
       

        //物体移动状态
        public bool move()
        {
            // Starts move only from idle or jump, and never mid-blend. It returns true only when
            // the cached current state is already move. The state was read before the CrossFade,
            // so the call that starts the fade returns false, and a later call after move has
            // become current returns true.
            UpdateStateInfo();
            if (animator.IsInTransition(0))
            {
                return false;
            }
            else if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_jump)
            {
                animator.CrossFade("move", 0.04f);
                if (hero.IsOwner)
                {
                    ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_move;
                    // The owner publishes the target hash at once and holds it with the timer,
                    // because the animator still reports the old state until the fade starts.
                    // Every owner branch below follows the same pattern.
                    canSetSyncState_timer = canSetSyncState_trigger;
                }
                    
            }
            if (cur_stateInfo.fullPathHash == hash_move)
            {
                return true;
            }
            else
            {
                return false;
            }



        }


      
       
        public void run()
        {
            // Only move can lead to run, and not mid-blend. There is no return value, so callers
            // cannot tell whether the fade started.
            UpdateStateInfo();
            if (animator.IsInTransition(0))
            {
                return;
            }
            else if (cur_stateInfo.fullPathHash == hash_move)
            {
                animator.CrossFade("run", 0.05f);
                if (hero.IsOwner)
                {
                    ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_run;
                    canSetSyncState_timer = canSetSyncState_trigger;
                }                   
            }

        }



        //攻击 ,返回 true: 则播放该动画, false:则不播放
        public bool attackA()
        {
            // Combo driver. During a blend it acts only when the blend is heading to idle, move or
            // run, that is, when a combo step is ending; it then plays the next step directly.
            // Outside a blend, the current state decides: run starts dashAttack; dash, jump-attack
            // and specialAction queue "a"; idle and move start attackA; and each combo step either
            // queues the next step through its bool or, late in the clip, plays it directly.
            UpdateStateInfo();           

            bool isAttacked = false;
            
            if (animator.IsInTransition(0))
            {
                // Example: attackA is blending into idle and attackAA has a real override clip, so
                // attack.attackAA is played at once and true is returned. If attackAA has no
                // distinct override clip, nothing happens and false is returned.
                if (next_stateInfo.fullPathHash == hash_idle || next_stateInfo.fullPathHash == hash_move || next_stateInfo.fullPathHash == hash_run)
                {
                    //0004640: 玩家进入释放技能动作，使用技能喝药，角色卡在释放技能最后一帧动作
                    if (cur_stateInfo.fullPathHash == hash_attackA && isExistClip("attackAA"))
                    {
                        animator.Play("attack.attackAA");
                        isAttacked = true;
                        if (hero.IsOwner)
                        {
                            ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_attackAA;
                            canSetSyncState_timer = canSetSyncState_trigger;
                        }                    
                    }
                    else if (cur_stateInfo.fullPathHash == hash_attackAA && isExistClip("attackAAA"))
                    {
                        animator.Play("attack.attackAAA");
                        isAttacked = true;
                        if (hero.IsOwner)
                        {
                            ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_attackAAA;
                            canSetSyncState_timer = canSetSyncState_trigger;
                        }                       
                    }
                    else if (cur_stateInfo.fullPathHash == hash_attackAAA && isExistClip("attackAAAA"))
                    {
                        animator.Play("attack.attackAAAA");
                        isAttacked = true;
                        if (hero.IsOwner)
                        {
                            ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_attackAAAA;
                            canSetSyncState_timer = canSetSyncState_trigger;
                        }                    
                    }  
                }
                return isAttacked;
            }
            else
            {
                // Cancels any special action that SP_Attack queued through to_sp before the attack
                // request is handled.
                animator.SetBool("to_sp", false);
                //奔跑
                if (cur_stateInfo.fullPathHash == hash_run)
                {
                    // The dash attack is started directly and "a" is cleared, so the dash begins
                    // with no follow-up queued; a later attackA during the dash sets "a" again.
                    animator.CrossFade("dashAttack", 0.05f);
                    animator.SetBool("a", false);
                    isAttacked = true;
                    if (hero.IsOwner)
                    {
                        ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_dashAttack;
                        canSetSyncState_timer = canSetSyncState_trigger;
                    }                      
                }
                else if (cur_stateInfo.fullPathHash == hash_dashAttack)
                {
                    // In dash, jump-attack and specialAction states, "a" queues a follow-up and
                    // the competing combo, skill and block bools are cleared. The actual
                    // transition is left to the controller.
                    animator.SetBool("a", true);
                    animator.SetBool("a_aa", false);
                    animator.SetBool("attack_2_skill", false);
                    animator.SetBool("a_ab", false);
                    isAttacked = true;                    
                }
                else if (cur_stateInfo.fullPathHash == hash_jumpAtk)
                {
                    animator.SetBool("a", true);
                    animator.SetBool("a_aa", false);
                    animator.SetBool("attack_2_skill", false);
                    animator.SetBool("a_ab", false);
                    isAttacked = true;
                }
                //1082: 通过在cd时间内连续说使用技能 ，改动：对于武器特殊技能待机状态连续使用技能的特殊处理
                else if (cur_stateInfo.fullPathHash == hash_specialAction)
                {
                    animator.SetBool("a", true);
                    animator.SetBool("a_aa", false);
                    animator.SetBool("attack_2_skill", false);
                    animator.SetBool("a_ab", false);
                    isAttacked = true;
                }
                else if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move)
                {
                    animator.CrossFade("attackA", 0.1f);
                    // Update(0) makes the animator evaluate now with zero elapsed time, so the
                    // cross-fade begins this frame instead of at the animator's next update.
                    animator.Update(0);
                    animator.SetBool("a_aa", false);
                    animator.SetBool("attack_2_skill", false);
                    animator.SetBool("a_ab", false);
                    isAttacked = true;
                    if (hero.IsOwner)
                    {
                        ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_attackA;
                        canSetSyncState_timer = canSetSyncState_trigger;
                    }                     
                }
                else if (cur_stateInfo.fullPathHash == hash_attackA &&isExistClip("attackAA"))
                {
                    // Before 70% of the clip, the next step is only queued through a_aa and the
                    // controller picks the moment. From 70% on, the next step is played directly.
                    // Example: normalizedTime 0.5 sets a_aa true; 0.85 plays attack.attackAA at
                    // once.
                    if (cur_stateInfo.normalizedTime < 0.7f)
                    {
                        animator.SetBool("a_aa", true);
                        animator.SetBool("aa_aaa", false);
                        animator.SetBool("attack_2_skill", false);
                        animator.SetBool("aa_aab", false);
                        isAttacked = true;
                    }
                    else
                    {
                        //解决方案:下一帧后没有动作,强制进行下一段攻击。
                        //或者下次攻击进入判断为: cur_stateInfo.normalizedTime < 0.95f && cur_stateInfo.normalizedTime > 0.47f
                        if (next_stateInfo.fullPathHash != hash_felldown && next_stateInfo.fullPathHash != hash_die && next_stateInfo.fullPathHash != hash_beAttackedA && next_stateInfo.fullPathHash != hash_beAttackedB)
                        {
                            // The direct play is skipped when the animator is already heading to
                            // fell-down, die or a hit reaction, so those reactions are not cut
                            // off.
                            animator.Play("attack.attackAA");
                            isAttacked = true;
                            if (hero.IsOwner) {
                                ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_attackAA;
                                canSetSyncState_timer = canSetSyncState_trigger;
                            }
                        }
                    }

                }
                else if (cur_stateInfo.fullPathHash == hash_attackAA && isExistClip("attackAAA"))
                {
                    // Same two-phase rule for the second step: queue aa_aaa before 70%, otherwise
                    // play attack.attackAAA directly unless a reaction is pending.
                    if (cur_stateInfo.normalizedTime < 0.7f)
                    {
                        animator.SetBool("aa_aaa", true);
                        animator.SetBool("aaa_aaaa", false);
                        animator.SetBool("attack_2_skill", false);
                        animator.SetBool("aaa_aaab", false);
                        isAttacked = true;
                    }
                    else
                    {
                        //解决方案:下一帧后没有动作,强制进行下一段攻击。
                        //或者下次攻击进入判断为: cur_stateInfo.normalizedTime < 0.95f && cur_stateInfo.normalizedTime > 0.47f
                        if (next_stateInfo.fullPathHash != hash_felldown && next_stateInfo.fullPathHash != hash_die && next_stateInfo.fullPathHash != hash_beAttackedA && next_stateInfo.fullPathHash != hash_beAttackedB)
                        {
                            animator.Play("attack.attackAAA");
                            isAttacked = true;
                            if (hero.IsOwner) {
                                ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_attackAAA;
                                canSetSyncState_timer = canSetSyncState_trigger;
                            }
                        }
                    }
                }

                else if (cur_stateInfo.fullPathHash == hash_attackAAA &&isExistClip("attackAAAA"))
                {
                    // Third step, same rule. There is no branch for attackAAAA, so attackA called
                    // during the last step returns false.
                    if (cur_stateInfo.normalizedTime < 0.7f)
                    {
                        animator.SetBool("aaa_aaaa", true);
                        animator.SetBool("attack_2_skill", false);
                        animator.SetBool("aaaa_aaaab", false);
                        isAttacked = true;
                    }
                    else
                    {
                        //0006732: 1057 偶现无限循环播放一段动作
                        //解决方案:下一帧后没有动作,强制进行下一段攻击。
                        //或者下次攻击进入判断为: cur_stateInfo.normalizedTime < 0.95f && cur_stateInfo.normalizedTime > 0.47f
                        if (next_stateInfo.fullPathHash != hash_felldown && next_stateInfo.fullPathHash != hash_die && next_stateInfo.fullPathHash != hash_beAttackedA && next_stateInfo.fullPathHash != hash_beAttackedB)
                        {
                            animator.Play("attack.attackAAAA");
                            isAttacked = true;
                            if (hero.IsOwner) {
                                ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_attackAAAA;
                                canSetSyncState_timer = canSetSyncState_trigger;
                            }
                        }
                    }
                }            
            }

           

            // False means the input was not taken. This happens, for example, in a blend that is
            // not heading to idle, move or run, in attackAAAA or skill, or when the next step has
            // no distinct override clip.
            return isAttacked;
        }

   

        public void Jump_Attack()
        {

            // Unconditional: it does no state or transition check, so callers must decide whether
            // a jump attack applies.
            animator.CrossFade("jump_attack", 0.1f);
            animator.SetBool("a", false);
            if (hero.IsOwner) {
                ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_jumpAtk;
                canSetSyncState_timer = canSetSyncState_trigger;
            }
               
        }


        //待机/行走使用特殊技能
        public bool SP_Attack()
        {
            UpdateStateInfo();
            // The queued attack and skill bools are cleared on every call, including calls that
            // end up returning false.
            animator.SetBool("a", false);
            animator.SetBool("attack_2_skill", false);

            bool isAttacked = false;

            if (animator.IsInTransition(0))
            {
                // In a blend back to idle, move or run, specialAction starts with a 0.1 s fade
                // unless it is already the current state. In a blend toward a combo step, to_sp is
                // set and that step's forward bool is cleared, so the combo turns into the special
                // action.
                if (next_stateInfo.fullPathHash == hash_idle || next_stateInfo.fullPathHash == hash_move || next_stateInfo.fullPathHash == hash_run)
                {

                    //解决方案：动作过渡到来时进入，这样判断。2020-2-27
                    if (cur_stateInfo.fullPathHash != hash_specialAction)
                    {
                        SpecialAttack(0.1f);
                        isAttacked = true;
                        if (hero.IsOwner) {
                            ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_specialAction;
                            canSetSyncState_timer = canSetSyncState_trigger;
                        }
                    }
                }
                else if (next_stateInfo.fullPathHash == hash_attackA)
                {
                    animator.SetBool("to_sp", true);
                    animator.SetBool("a_aa", false);
                    isAttacked = true;
                }
                else if (next_stateInfo.fullPathHash == hash_attackAA)
                {
                    animator.SetBool("to_sp", true);
                    animator.SetBool("aa_aaa", false);
                    isAttacked = true;
                }
                else if (next_stateInfo.fullPathHash == hash_attackAAA)
                {
                    animator.SetBool("to_sp", true);
                    animator.SetBool("aaa_aaaa", false);
                    isAttacked = true;
                }
                else if (next_stateInfo.fullPathHash == hash_attackAAAA)
                {
                    animator.SetBool("to_sp", true);
                    isAttacked = true;
                }

                return isAttacked;
            }


            //解决方案：动作过渡完时进入，这样判断。2020-2-27
            if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run)
            {
                // Settled in idle, move or run, the special action starts with a shorter 0.05 s
                // fade.
                SpecialAttack(0.05f);

                isAttacked = true;
                if (hero.IsOwner) {
                    ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_specialAction;
                    canSetSyncState_timer = canSetSyncState_trigger;
                }
            }
            else if (cur_stateInfo.fullPathHash == hash_attackA)
            {
                // In a settled combo step, the special action is only queued through to_sp and the
                // step's forward bool is cleared; the controller performs the switch.
                animator.SetBool("to_sp", true);
                animator.SetBool("a_aa", false);
                isAttacked = true;
            }
            else if (cur_stateInfo.fullPathHash == hash_attackAA)
            {
                animator.SetBool("to_sp", true);
                animator.SetBool("aa_aaa", false);
                isAttacked = true;
            }
            else if (cur_stateInfo.fullPathHash == hash_attackAAA)
            {
                animator.SetBool("to_sp", true);
                animator.SetBool("aaa_aaaa", false);
                isAttacked = true;
            }
            else if (cur_stateInfo.fullPathHash == hash_attackAAAA)
            {
                animator.SetBool("to_sp", true);
                isAttacked = true;
            }
            else if (cur_stateInfo.fullPathHash == hash_dashAttack)
            {
                animator.SetBool("to_sp", true);
                isAttacked = true;
            }
                

            // False from any other settled state, such as jump, skill or a hit reaction.
            return isAttacked;
        }


        //0004278: 角色使用特殊技能之后不播放武器切换
        public void SpecialAttack(float time)
        {
            // Single-handed melee weapons cut straight into specialAction; other weapons blend
            // over the given number of seconds. No sync hash is written here, so callers such as
            // SP_Attack publish it themselves.
            if (hero.CheckWeaponCategory(Equipment.EquipCategory.SINGLE_HANDED_MELEE))
            {
                animator.Play("specialAction");
            }
            else
            {
                animator.CrossFade("specialAction", time);
            }
        }

        public void SpecialAttack2(float time)
        {
            // Makes the same weapon-based choice as SpecialAttack and also targets the
            // specialAction state.
            if (hero.CheckWeaponCategory(Equipment.EquipCategory.SINGLE_HANDED_MELEE))
            {
                animator.Play("specialAction");
            }
            else
            {
                animator.CrossFade("specialAction", time);
            }
        }


        //GetOverrideClipLength
        public float GetSpecialActionLength()
        {
            // Matches on the original clip name, so the result is the length in seconds of
            // whatever clip currently overrides specialAction, or 0 if no pair has that name.
            return GetOverrideClipLength("specialAction", false);
        }

        //转反击
        public void CounterAttack()
        {
            UpdateStateInfo();
            // Cuts into attackAB and reports it through doAction within the same call, rather than
            // waiting for Update to notice the new state.
            animator.Play("attackAB");
            doAction("attackAB");
        }

        //获得反击动作长度
        public float GetCounterAttackLength()
        {
            // Length in seconds of the clip currently overriding attackAB, or 0 when no pair
            // matches.
            return GetOverrideClipLength("attackAB", false);
        }

        public void CounterAttackToShield() {
            UpdateStateInfo();
            // Blends into attackAAAAB over 0.05 s. It writes no sync hash and calls no doAction
            // itself, so Update reports the state and publishes it once it is current.
            animator.CrossFade("attackAAAAB", 0.05f);
        }


        public void CounterAttackAA()
        {
            UpdateStateInfo();
            // Hard cut into attackAAB. No sync hash is written here, so the owner's Update
            // publishes the state once it is current.
            animator.Play("attackAAB");
        }


        //格挡结束相关动作
        public void BlockEnd()
        {
            UpdateStateInfo();
            // Hard cut into attackAAAB, with the same publishing rule as CounterAttackAA.
            animator.Play("attackAAAB");
        }


        //受攻击
        public void beAttacked(int times)
        {
            UpdateStateInfo();

            // Hit reactions are ignored during attackAAAA and skill, and whenever fell-down or die
            // is the current state or the blend target.
            if (cur_stateInfo.fullPathHash == hash_attackAAAA) return;

            else if (cur_stateInfo.fullPathHash == hash_skill) return;

            else if (cur_stateInfo.fullPathHash == hash_felldown || next_stateInfo.fullPathHash == hash_felldown) return;

            else if (cur_stateInfo.fullPathHash == hash_die || next_stateInfo.fullPathHash == hash_die) return;

            // Even counts play beAttackedA and odd counts play beAttackedB. For example, 4 gives A
            // and 3 gives B, so successive hits alternate when callers increase the count. A
            // negative odd count leaves a remainder of -1, so it also gives B.
            if (times % 2 == 0)
            {
                animator.CrossFade("beAttackedA", 0.03f);
                if (hero.IsOwner) {
                    ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_beAttackedA;
                    canSetSyncState_timer = canSetSyncState_trigger;
                }
            }
            else
            {
                animator.CrossFade("beAttackedB", 0.03f);
                if (hero.IsOwner) {
                    ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_beAttackedB;
                    canSetSyncState_timer = canSetSyncState_trigger;
                }
            }
        }


        //死亡
        public void die()
        {
            // Speed is reset to 1 and die is played from its first frame with no state or
            // transition check, so it overrides whatever is playing.
            animator.speed = 1;
            animator.Play("die", 0, 0);
            Debug.LogWarning("die");
            if (hero.IsOwner) {
                ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_die;
                canSetSyncState_timer = canSetSyncState_trigger;
            }
               
        }

        //判断角色是否能复活
        public bool IsCanRevive()
        {
            // Reads the cached info without refreshing it. It returns true only when layer 0 is
            // settled in die and not blending.
            if (animator.IsInTransition(0))
            {
                return false;
            }
            if (cur_stateInfo.fullPathHash == hash_die)
            {
                if (cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.revive"))
                {
                    return true;
                }
            }
            return false;
        }

        public bool idle()
        {
            // Hard switch to idle, allowed only from move or run. It returns false in any other
            // state and mid-blend.
            UpdateStateInfo();
            if (animator.IsInTransition(0))
            {
                return false;
            }
            if (cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run)
            {
                animator.Play("idle", 0);
                if (hero.IsOwner) {
                    ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_idle;
                    canSetSyncState_timer = canSetSyncState_trigger;
                }
                return true;
            }

            return false;
        }

        //0005043: 角色死亡动画同步问题  , 改动：角色死亡简单优化动画同步（取消角色死亡闪避问题，因为影响角色复活功能）
        public void SyncToIdle()
        {
            // Drops a moving hero to idle only when the shared state no longer reports move or
            // run. It never writes the shared state and does nothing mid-blend.
            UpdateStateInfo();
            if (animator.IsInTransition(0))
            {
                return;
            }
            if (cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run)
            {

                if (((CreatureStatePun)hero.entity_state).animator_cur_state != hash_move && ((CreatureStatePun)hero.entity_state).animator_cur_state != hash_run)
                {
                    animator.Play("idle", 0);
                }
                return;
            }
        }

        public bool jump()
        {
            // Refuses while CanJump is false or while a melee special action is current or
            // incoming. It accepts idle, move, run, or a combo step in its first 15% or after its
            // middle. For example, attackAA at 0.3 is refused and at 0.6 is accepted.
            UpdateStateInfo();

            //解决方案：CanJump控制为动作做准备。2020-2-26
            if (!CanJump)
            {
                return false;
            }

            //0004116
            if (IsOrToSHWSpecialAction())
            {
                return false;
            }
            else if (cur_stateInfo.fullPathHash == hash_idle  || cur_stateInfo.fullPathHash == hash_move  || cur_stateInfo.fullPathHash == hash_run
             || isCommonAttack() && (cur_stateInfo.normalizedTime < 0.15f || cur_stateInfo.normalizedTime > 0.5f))
            {

                //0004516: 角色连续跳跃动作重播，原因：前一个动作没有播放完成。
                animator.CrossFade("jump", 0.05f);
                // Both landing bools are cleared so a flag left set by jump_to_idle or
                // jump_to_move does not end the new jump at once.
                animator.SetBool("jump_idle", false);
                animator.SetBool("jump_move", false);

                // Reopens doAction reporting at once, so an attack started from this jump is
                // reported even within 0.3 s of the previous action.
                can_doAction = true;      //可以响应动作判定状态位      
                if (hero.IsOwner) {
                    ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_jump;
                    canSetSyncState_timer = canSetSyncState_trigger;
                }
                return true;
            }
            return false;


         
        }

        public void jump_to_idle()
        {
            // Landing flag read by the controller; jump() clears it again when the next jump
            // starts.
            animator.SetBool("jump_idle", true);
        }

        public void jump_to_move()
        {
            // Landing-into-movement flag; like jump_idle, it is cleared by jump().
            animator.SetBool("jump_move", true);
        }

        //摔倒动作,
        //开始状态: 攻击(attack,Atk1,2,3,4)， dash，诸神格挡受击可以进入
        //0006758: 1083#人物受击倒地会播放两遍起身动作 
        public void fellDown()
        {
            // Ignored while in die. From any other state, including mid-fall, it blends into
            // fellDown over 0.1 s.
            UpdateStateInfo();

            if (cur_stateInfo.fullPathHash == hash_die)
            {
                return;
            }

            animator.CrossFade("fellDown", 0.1f);
            // Evaluates the animator at once so the fall blend starts this frame.
            animator.Update(0);
            if (hero.IsOwner){
                ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_felldown;
                canSetSyncState_timer = canSetSyncState_trigger;
            }
        }


        /// <summary>
        /// Returns false only when the hero is currently dead and the requested state is fell-down;
        /// every other combination returns true. It reads the cached info without refreshing.
        /// </summary>
        protected bool IsCanFellDown(int state)
        {
            if (cur_stateInfo.fullPathHash == hash_die)
            {
                if (state == hash_felldown)
                {
                    return false; 
                }
                else
                {
                    return true;
                }
            }
            
            return true;
        }


        public bool skill()
        {
            UpdateStateInfo();

            // Without a distinct override clip for skill, nothing is done and false is returned.
            if (!isExistClip("skill"))
            {
                return false;
            }              
    

            if (animator.IsInTransition(0))
            {
                return false;
            }

            // From idle, move or run, skill starts with a 0.1 s fade and true is returned.
            if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run)
            {
                animator.CrossFade("skill", 0.1f);

                if (hero.IsOwner) {
                    ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_skill;
                    canSetSyncState_timer = canSetSyncState_trigger;
                }
                return true;

            }
            else if (cur_stateInfo.fullPathHash == hash_attackA ||
                         cur_stateInfo.fullPathHash == hash_attackAA ||
                           cur_stateInfo.fullPathHash == hash_attackAAA ||
                             cur_stateInfo.fullPathHash == hash_attackAAAA)
            {
                // During a combo step, the skill is only queued through attack_2_skill, and "a"
                // and to_sp are cleared. The method still returns false, even though the
                // controller may move to skill later.
                animator.SetBool("attack_2_skill", true);
                animator.SetBool("a", false);
                animator.SetBool("to_sp", false);
                return false;
            }

            return false;
        }

        //0004523: 角色使用道具即喝篇章之瓶时 ， 原因：之前消耗品是在动画开始时就使用了
        public bool ActiveItem()
        {
            UpdateStateInfo();
            if (animator.IsInTransition(0))
            {
                return false;
            }
            else if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run)
            {
                // itemActivate has no cached hash field, so its hash is computed on each call. It
                // starts only from idle, move or run, never mid-blend.
                animator.CrossFade("itemActivate", 0.1f);
                if (hero.IsOwner) {
                    ((CreatureStatePun)hero.entity_state).animator_cur_state = Animator.StringToHash("Base Layer.itemActivate");
                    canSetSyncState_timer = canSetSyncState_trigger;
                }
                return true;
            }
            return false;
        }

        //被禁锢
        public bool Trapped()
        {
            UpdateStateInfo();
            if (animator.IsInTransition(0))
            {
                return false;
            }
            else if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run)
            {
                // Same start rules as ActiveItem, but no sync hash is written, so the owner's
                // Update publishes trapped once it is current.
                animator.CrossFade("trapped", 0.1f);
                return true;
            }
            return false;
        }

        public bool DrinkPotion()
        {
            UpdateStateInfo();
            if (animator.IsInTransition(0))
            {
                return false;
            }
            else if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run)
            {
                // Same start rules as ActiveItem; the drinkPotion hash is also computed on each
                // call.
                animator.CrossFade("drinkPotion", 0.1f);
                if (hero.IsOwner) {
                    ((CreatureStatePun)hero.entity_state).animator_cur_state = Animator.StringToHash("Base Layer.drinkPotion");
                    canSetSyncState_timer = canSetSyncState_trigger;
                }
                return true;
            }
            return false;
        }

        //祈祷
        public void Pray()
        {
            UpdateStateInfo();
            // Starts only from idle or move, not run, and does no transition check.
            if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move)
            {
                animator.CrossFade("pray", 0.1f);

                if (hero.IsOwner) {
                    ((CreatureStatePun)hero.entity_state).animator_cur_state = Animator.StringToHash("Base Layer.pray");
                    canSetSyncState_timer = canSetSyncState_trigger;
                }
            }
        }


        //复活
        public void Revive()
        {
            UpdateStateInfo();
            // Acts only while die is the current state. It also sets the isDead integer parameter
            // to 0 through SetIntParament.
            if (cur_stateInfo.fullPathHash == hash_die)
            {
                animator.CrossFade("revive", 0.1f);
                SetIntParament("isDead", 0);

                if (hero.IsOwner) {
                    ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_revive;
                    canSetSyncState_timer = canSetSyncState_trigger;
                }
                    
            }
        }

        //0004659: 角色复活后无法移动到重生点
        public void ReviveOnClient()
        {
            UpdateStateInfo();
            if (cur_stateInfo.fullPathHash == hash_die)
            {
                // Same as Revive, but it writes the shared state and arms the hold timer whether
                // or not this client owns the hero.
                animator.CrossFade("revive", 0.1f);
                Debug.LogWarning("revive");
                SetIntParament("isDead", 0);
                ((CreatureStatePun)hero.entity_state).animator_cur_state = Animator.StringToHash("Base Layer.revive");
                canSetSyncState_timer = canSetSyncState_trigger;
            }
        }


        //停止祈祷
        public void StopPray()
        {
            UpdateStateInfo();
            // Plays idle from its first frame with no state check.
            animator.Play("idle", 0 , 0);
            if (hero.IsOwner) {
                ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_idle;
                canSetSyncState_timer = canSetSyncState_trigger;
            }
               
        }

        #endregion  ---------------------------------------  接口  --------------------------------
        /// <summary>
        /// Returns true only when a pair with this original clip name exists and its override is a
        /// separate clip with a different name. For example, "attackAA" overridden by a clip also
        /// named "attackAA" counts as absent. The cast throws if the runtime controller is not an
        /// AnimatorOverrideController.
        /// </summary>
        private bool isExistClip(string state_name)
        {
            foreach (AnimationClipPair p in ((AnimatorOverrideController)animator.runtimeAnimatorController).clips)
            {
                if (state_name.Equals(p.originalClip.name))
                {
                    //或者不存在clip 为null
                    if (null != p.overrideClip && !p.originalClip.name.Equals(p.overrideClip.name))
                    {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        //获取overide的动画名字长度
        public float GetOverrideClipLength(string state_name, bool isOverrideName)
        {
            // isOverrideName chooses whether state_name is matched against the override clip's
            // name or the original's. Either way the override clip's length in seconds is
            // returned, or 0 when nothing matches.
            foreach (AnimationClipPair p in ((AnimatorOverrideController)animator.runtimeAnimatorController).clips)
            {
                if (isOverrideName)
                {
                    //反击时role气力少于40,segment出错
                    if (state_name.Equals(p.overrideClip.name))
                    {                       
                        return p.overrideClip.length;
                    }
                }
                else
                {
                    if (state_name.Equals(p.originalClip.name))
                    {
                        return p.overrideClip.length;
                    }
                }
            }
            return 0;
        }


        public void ChangeStateClip(string stateName, AnimationClip clip)
        {
            // The swap is deferred to a coroutine, so this needs an active GameObject; Unity will
            // not start a coroutine on an inactive one.
            StartCoroutine(ChangeStateClip_DelayProcess(stateName, clip)); 

        }

        // defence attack: 角色没有武器技能
        private void ChangeStateClip_Obsolete(string stateName, AnimationClip clip) {
            if (animator == null) {
                animator = GetComponent<Animator>();
            }
            var overrideController = (AnimatorOverrideController)animator.runtimeAnimatorController;
            var anims = overrideController.clips;

            foreach (var anim in anims) {
                if (anim.originalClip.name == stateName) {
                    anim.overrideClip = clip;
                }
            }
            overrideController.clips = anims;
        }

        //存在引用传递问题，未相应同一个动作引用，而是覆盖了原来引用了动作
        IEnumerator ChangeStateClip_DelayProcess(string stateName, AnimationClip clip)
        {
            // Waits until the current frame has finished rendering before editing the overrides.
            yield return new WaitForEndOfFrame();
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            AnimatorOverrideController overrideController = (AnimatorOverrideController)animator.runtimeAnimatorController;
            // GetOverrides fills this list with (original, override) pairs.
            List<KeyValuePair<AnimationClip, AnimationClip>> bar = new List<KeyValuePair<AnimationClip, AnimationClip>>();
            //1) Copy all the next state animations into our list
            overrideController.GetOverrides(bar);
            // Iterating backward lets a matching entry be removed and its replacement appended at
            // the end without being visited again. Each match becomes a pair with the same
            // original and the new clip.
            for (int i = bar.Count - 1; i >= 0; --i)
            {
                if (bar[i].Key != null)
                {
                    if (bar[i].Key.name == stateName)
                    {
                        //Add a new KeyValuePair that maps the new clip to the original clip.
                        var newClip = new KeyValuePair<AnimationClip, AnimationClip>(bar[i].Key, clip);
                        bar.Remove(bar[i]);
                        bar.Add(newClip);
                    }
                }
            }
            //3.  Reassign the overrideController's GetOverrides so the overrideController will use the newAnimation instead.
            overrideController.ApplyOverrides(bar);
        }


        //通过名字获取替换后的名字
        public string GetStateNameByClipName(string clipName)
        {
            // Reverse lookup: returns the original clip name of the first pair whose override is
            // named clipName, or an empty string when none matches.
            foreach (AnimationClipPair p in ((AnimatorOverrideController)animator.runtimeAnimatorController).clips)
            {
                if (null != p.overrideClip && p.overrideClip.name.Equals(clipName))
                {
                    return p.originalClip.name;
                }
            }
            return "";
        }

        public string GetClipNameByState(string state_name)
        {
            // Returns the override clip's name for that original. The result is an empty string
            // both when the original is absent and when it has no override.
            foreach (AnimationClipPair p in ((AnimatorOverrideController)animator.runtimeAnimatorController).clips)
            {
                if (p.originalClip.name.Equals(state_name))
                {
                    if (null != p.overrideClip)
                    {
                        return p.overrideClip.name;
                    }
                    else
                    {
                        return "";
                    }
                }
            }
            return "";
        }
       
        /// <summary>
        /// hero-auto,判定能否触发动作接口
        /// </summary>      
        protected bool can_doAction;
        /// <summary>
        /// can_doAction starts false and doAction_timer starts at 0, so the first active Update
        /// counts below zero and opens reporting. After that, doAction sets a 0.3 s lock, counted
        /// down only while reporting is closed.
        /// </summary>
        protected float doAction_timer;//用于判别能否判定动作执行时间，时间够了则修改为开始执行动作状态；
      

        private bool CanDoAction(string state_name)
        {
            //特殊处理: 特殊反击，又能反击又能特殊，需单独比对
            if (state_name == "attackAB")
            {
                // attackAB can also be the special counter. During a melee specialAction it is let
                // through even when the lock is closed.
                if (IsOrToSHWSpecialAction())
                {
                    return true;
                }
            }

            // Any action is let through while a melee counter (attackAB or attackAAB) is current
            // or the blend target. Each of these checks refreshes the state infos first.
            if (IsOrToCounterAttack() || IsOrToCounterAttackAA()) ///0001415  角色弓反击之后血没有削减 0001401主线 7515猎人的回击攻击加成失效
            {
                return true;
            }

            return can_doAction;
        }


        protected virtual void doAction(string state_name)
        {
            // Finds the pair whose original clip name equals state_name. If it has an override,
            // the override clip's name is passed to hero.HeroDoAction and the 0.3 s lock starts. A
            // match with no override, or no match at all, only logs, and the lock is left
            // unchanged.
            if (!CanDoAction(state_name)) return;
            foreach (AnimationClipPair p in ((AnimatorOverrideController)animator.runtimeAnimatorController).clips)
            {
                if (p.originalClip.name.Equals(state_name))
                {                   
                    if (null != p.overrideClip)
                    {
                        hero.HeroDoAction(p.overrideClip.name);
                        can_doAction = false;
                        doAction_timer = 0.3f;
                        return;
                    }
                }
            }
            Debug.Log("do action can't find :" + state_name);
        }

        //是否移动中(Move,Run)
        public bool isMoving()
        {
            // A blend into or out of move or run also counts as moving. Like the predicates after
            // it, this reads the cached infos without refreshing them.
            if (cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run
                || next_stateInfo.fullPathHash == hash_move || next_stateInfo.fullPathHash == hash_run)
            {
                return true;
            }
            return false;
        }
        //是在跑步中
        public bool isRuning()
        {
            // Single-state predicate on the cached current state; it reflects the last refresh,
            // not necessarily this frame.
            if (cur_stateInfo.fullPathHash == hash_run)
            {
                return true;
            }
            return false;
        }

        //获取当前是否可以进行移动
        public bool IsCanMove()
        {
            // Refreshes first. It checks only the current state, so it is still true while
            // blending out of move, idle, run, jump or jump_attack_end.
            UpdateStateInfo();
            if (cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_run
                || cur_stateInfo.fullPathHash == hash_jump || cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.jump_attack_end"))
            {
                return true;
            }
            return false;
        }

        //待机中
        public bool IsIdle()
        {
            if (cur_stateInfo.fullPathHash == hash_idle)
            {
                return true;
            }
            return false;
        }

        public bool isJumpAttack()
        {
            // True only while jump_attack is the current state, not during a blend into it.
            if (cur_stateInfo.fullPathHash == hash_jumpAtk)
            {
                return true;
            }
            return false;
        }


        public bool IsJumpAttackEnd()
        {
            // Landing state of the jump attack; Update's remote mirroring treats it specially.
            if (cur_stateInfo.fullPathHash == hash_jump_attack_end)
            {
                return true;
            }
            return false;
        }

        public bool IsJumping()
        {
            if (cur_stateInfo.fullPathHash == hash_jump)
            {
                return true;
            }
            return false;
        }

        //判断是否处于疾跑攻击状态
        public bool IsDashAttack()
        {
            if (cur_stateInfo.fullPathHash == hash_dashAttack)
            {
                return true;
            }
            return false;
        }

        //检测是不是普通攻击(过渡过程中的暂时不算是在攻击，所以得出来的可能正好到攻击组建前面一格的序列值)
        public bool isCommonAttack()
        {
            // Covers only combo steps A to AAAA; the B variants are checked by isAttackB.
            if (cur_stateInfo.fullPathHash == hash_attackA ||
                                     cur_stateInfo.fullPathHash == hash_attackAA ||
                                       cur_stateInfo.fullPathHash == hash_attackAAA ||
                                         cur_stateInfo.fullPathHash == hash_attackAAAA)
            {
                return true;
            }
            return false;
        }

        //判断是不是反击或者格挡状态
        public bool isAttackB()
        {
            // These hashes are computed on each call, because the B variants have no cached
            // fields.
            if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAB") ||
                                 cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAB") ||
                                   cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAAB") ||
                                     cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAAAB")
                                     )
            {
                return true;
            }

            return false;
        }

        //是否在攻击(过渡过程中的暂时不算是在攻击，所以得出来的可能正好到攻击组建前面一格的序列值)
        public bool isAttacking()
        {
            // Combines combo steps and the skill state, both read from the cached current state.
            if (isCommonAttack() || IsDoingSkill())
            {
                return true;
            }
            return false;

        }

        //检测当前状态是否是准备释放技能
        //当碰到释放技能最后定格帧时技能还没有释放display会导致角色不能移动
        public bool IsDoingSkill()
        {
            if (cur_stateInfo.fullPathHash == hash_skill)
            {
                return true;
            }
            return false;
        }

        //正在祈祷
        public bool IsPraying()
        {
            if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.pray"))
            {
                return true;
            }
            return false;
        }

        //是否是反击或者转反击
        public bool IsOrToCounterAttack()
        {
            // Both halves refresh state and require a single-handed melee weapon in hero.Weapon.
            // The counter state attackAB can be either current or the blend target.
            return isCounterAttack() || isToCounterAttack();
        }
        //是否是反击
        public bool isCounterAttack()
        {
            UpdateStateInfo();

            if (hero.Weapon != null
                && hero.Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE
                && cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAB")
                )
            {
                return true;
            }
            return false;
        }

        //是否将要反击
        public bool isToCounterAttack()
        {
            UpdateStateInfo();

            if (hero.Weapon != null
                && hero.Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE
                && animator.IsInTransition(0)
                && next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAB")
                )
            {
                return true;
            }
            return false;
        }

        public bool isOrToCounterAttackToShield() {
            // Same pattern as IsOrToCounterAttack, for attackAAAAB.
            return isCounterAttackToShield() || isToCounterAttackToShield();
        }

        public bool isCounterAttackToShield() {
            UpdateStateInfo();

            if (hero.Weapon != null
                && hero.Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE
                && cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAAAB")
                ) {
                return true;
            }
            return false;
        }

        public bool isToCounterAttackToShield() {
            UpdateStateInfo();

            if (hero.Weapon != null
                && hero.Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE
                && animator.IsInTransition(0)
                && next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAAAB")
                ) {
                return true;
            }
            return false;
        }

        public bool IsOrToCounterAttackAA()
        {
            // Same pattern, for attackAAB. CanDoAction uses this to let reports through the lock.
            return isCounterAttackAA() || isToCounterAttackAA();
        }

        public bool isCounterAttackAA()
        {
            UpdateStateInfo();

            if (hero.Weapon != null
                && hero.Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE
                && cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAB")
                )
            {
                return true;
            }

            return false;
        }


        public bool isToCounterAttackAA()
        {
            UpdateStateInfo();

            if (hero.Weapon != null
                && hero.Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE
                && animator.IsInTransition(0)
                && next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAB")
                )
            {
                return true;
            }

            return false;
        }

        public bool IsOrToSHWSpecialAction()
        {
            UpdateStateInfo();

            // Checks the weapon through hero.CheckWeaponCategory instead of reading hero.Weapon as
            // the counter checks do. It is true when specialAction is current or the blend target.
            if (hero.CheckWeaponCategory(Equipment.EquipCategory.SINGLE_HANDED_MELEE))
            {
                if (cur_stateInfo.fullPathHash == hash_specialAction)
                {
                    return true;
                }

                if (animator.IsInTransition(0))
                {
                    if (next_stateInfo.fullPathHash == hash_specialAction)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        //远程闪避攻击
        public void BowDodgeAtk(float time = 0.1f)
        {
            // Unconditional. It publishes specialAction2 and reports it through doAction in the
            // same call, subject to the 0.3 s lock.
            animator.CrossFade("specialAction2", time);
            animator.SetBool("a", false);
            if (hero.IsOwner) {
                ((CreatureStatePun)hero.entity_state).animator_cur_state = hash_specialAction2;
                canSetSyncState_timer = canSetSyncState_trigger;
            }
                

            doAction("specialAction2");
        }


        //火药武器 任何状态 填入动作分析
        public bool isGunPowderAtk()
        {
            // True while in any combo step, the dash attack or the jump attack, or while blending
            // toward one of them.
            UpdateStateInfo();

            //如果当前处在准备释放技能或者过渡到了
            if (isCommonAttack() || IsDashAttack() || isJumpAttack())
            {
                return true;
            }
            if (animator.IsInTransition(0))
            {
                if (next_stateInfo.fullPathHash == hash_attackA ||
                     next_stateInfo.fullPathHash == hash_attackAA ||
                       next_stateInfo.fullPathHash == hash_attackAAA ||
                         next_stateInfo.fullPathHash == hash_attackAAAA ||
                         next_stateInfo.fullPathHash == hash_jumpAtk ||
                         next_stateInfo.fullPathHash == hash_dashAttack)
                {
                    return true;
                }
            }

            return false;
        }

        //是否有特殊技能过程
        public bool isSpecialAction()
        {
            UpdateStateInfo();

            // Returns false mid-blend even when a special action is still the current state.
            if (animator.IsInTransition(0))
            {
                return false;
            }

            if (cur_stateInfo.fullPathHash == hash_specialAction || cur_stateInfo.fullPathHash == hash_specialAction2)
            {
                return true;
            }
            return false;
        }

        public bool isToSpecialAction()
        {
            // isSpecialAction refreshes first, so next_stateInfo is fresh here. Only
            // specialAction, not specialAction2, counts as a blend target.
            if (isSpecialAction() || next_stateInfo.fullPathHash == hash_specialAction)
            {
                return true;
            }
            return false;
        }

        public virtual void SetBoolParament(string para, bool value)
        {
            // Thin pass-through to the animator; virtual so subclasses can intercept it.
            animator.SetBool(para, value);
        }

        public virtual bool GetBoolParament(string para)
        {
            return animator.GetBool(para);
        }

        public virtual void SetIntParament(string para, int value)
        {
            // Only the isDead parameter is written; a null name or any other name is ignored.
            if (para != null && para.Equals("isDead"))
            {
                animator.SetInteger("isDead", value);
            }
        }
        public virtual int GetIntParament(string para)
        {
            return animator.GetInteger(para);
        }

        public bool IsWillAttackA()
        {
            // Reads the "a" flag that attackA queues.
            return animator.GetBool("a");
        }
        public bool IsBeAttacked()
        {
            // Only the first half of a hit reaction counts. For example, normalizedTime 0.3 gives
            // true and 0.6 gives false.
            return (cur_stateInfo.fullPathHash == hash_beAttackedA || cur_stateInfo.fullPathHash == hash_beAttackedB) && cur_stateInfo.normalizedTime < 0.5f;
        }

        public bool IsFellDown()
        {
            return cur_stateInfo.fullPathHash == hash_felldown;
        }

        public bool IsRevive()
        {
            return cur_stateInfo.fullPathHash == hash_revive;
        }

        public void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            // Saves layer 0's current state hash, normalized time and loop flag. Blend progress is
            // not recorded, so a save taken mid-blend restores into the source state.
            saveDict.SetAttribute("animFullPathHash", animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
            saveDict.SetAttribute("normalizedTime", animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
            saveDict.SetAttribute("loop", animator.GetCurrentAnimatorStateInfo(0).loop);
            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true, false)));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));

            // Every bool, int and float parameter is stored by name in its own sub-component.
            // Trigger parameters fall through all three branches and are not saved.
            saveDict.CreateOrGetStateComponent("boolParameters", out DrareRix.TorritroStateComponent boolParameters);
            saveDict.CreateOrGetStateComponent("intParameters", out DrareRix.TorritroStateComponent intParameters);
            saveDict.CreateOrGetStateComponent("floatParameters", out DrareRix.TorritroStateComponent floatParameters);

            foreach (var parameter in animator.parameters)
            {
                if(parameter.type == AnimatorControllerParameterType.Bool)
                {
                    boolParameters.SetAttribute(parameter.name, animator.GetBool(parameter.name));
                }
                else if (parameter.type == AnimatorControllerParameterType.Int)
                {
                    intParameters.SetAttribute(parameter.name, animator.GetInteger(parameter.name));
                }
                else if (parameter.type == AnimatorControllerParameterType.Float)
                {
                    floatParameters.SetAttribute(parameter.name, animator.GetFloat(parameter.name));
                }
            }

        }

        public void PreRestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {

            // Writes every saved parameter back. A name the controller lacks makes Unity log a
            // missing-parameter warning; no exception is thrown.
            saveDict.CreateOrGetStateComponent("boolParameters", out var boolParameters);
            boolParameters.GetAllAttributes(out Dictionary<string, bool> boolParameterValues);
            saveDict.CreateOrGetStateComponent("intParameters", out var intParameters);
            intParameters.GetAllAttributes(out Dictionary<string, int> intParameterValues);
            saveDict.CreateOrGetStateComponent("floatParameters", out var floatParameters);
            floatParameters.GetAllAttributes(out Dictionary<string, float> floatParameterValues);

            foreach(var parameter in boolParameterValues)
            {
                animator.SetBool(parameter.Key, parameter.Value);
            }

            foreach (var parameter in intParameterValues)
            {
                animator.SetInteger(parameter.Key, parameter.Value);
            }

            foreach (var parameter in floatParameterValues)
            {
                animator.SetFloat(parameter.Key, parameter.Value);
            }

        }

        public void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            // Skipped when the animator reference is missing or destroyed, using Unity's object
            // truth test.
            if (animator)
            {
                saveDict.TryGetAttribute("animFullPathHash", out int animFullPathHash);
                saveDict.TryGetAttribute("normalizedTime", out float normalizedTime);
                saveDict.TryGetAttribute("loop", out bool loop);
                // A time above 1 is clamped to the clip end, even for loops; for example, 2.3
                // plays at 1. Times up to 1 are wrapped only for loops, so a looping 1.0 restarts
                // at 0 while a non-looping 1.0 stays at 1.
                if (normalizedTime > 1f)
                {
                    animator.Play(animFullPathHash, 0, 1f);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime = normalizedTime % 1f;
                    }
                    animator.Play(animFullPathHash, 0, normalizedTime);
                }
            }
        }

        public GameObject GetRootObject()
        {
            // The object whose hierarchy path is saved as the "path" attribute.
            return gameObject;
        }

        public string GetKey()
        {
            // Also a hierarchy path, but built with the last flag set to true, unlike the "path"
            // attribute, which passes false.
            return Utility.GetGameObjectPath(gameObject, true, true);
        }
    }
}

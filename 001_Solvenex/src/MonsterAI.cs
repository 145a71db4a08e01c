/*
 * Runs a monster's combat AI on the master client only. Each frame it keeps or drops a hero
 * target, and if none is found it wanders on a random idle/move cycle. With a target it measures
 * the offset to it and advances the single active movement mode unless an attack animation is
 * playing. It also counts down the attack and skill timers that raise doAttack and doSkill.
 * Subclasses start movement modes through the protected begin* methods; each mode's Update* method
 * drains its own timer, adds a step to the monster's moveHandler offsets and asks for a turn when
 * needed. Start randomizes timings, and delayed coroutines apply nightmare and soul-erosion
 * tweaks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ND;
using Newtonsoft.Json;
using UnityEngine;
using OPS.Obfuscator.Attribute;
using DrareRix;
using Photon.Pun;

namespace Solvenex {
    /// <summary>
    /// Implements Observer so onNotify receives monster-hit events, and IStateSaveable so
    /// SetSaveState and RestoreState can write and reload its fields. Subclasses override the
    /// virtual hooks (move, attack, resetTarget, discoverTarget, notFoundTarget and the empty ones)
    /// to build concrete behaviour. This class only ever sets doAttack and doSkill to true; nothing
    /// here clears them.
    /// </summary>
    public class MonsterAI : MonoBehaviourPun, Observer, IStateSaveable {
        
        
        /// <summary>
        /// Chooses which networked prefab becomeAnimals spawns; Dog and Frog are the only values
        /// the switch there maps to a prefab name.
        /// </summary>
        public enum AnimalType {
            Dog,
            Frog
        }
        
        
        /// <summary>
        /// When false, Update just returns while there is no target, so the monster stands still
        /// instead of running the idle/wander cycle in notFoundTarget.
        /// </summary>
        public bool needNotFoundTargetMove = true;
        /// <summary>
        /// Opt-in flag. Only when it is set does Start launch DelayWaitSyncSeed, the only place
        /// that can turn m_isSoulErosion on.
        /// </summary>
        public bool isCanSoulErosive;
        /// <summary>
        /// Once true, the monster's speed cap drops to 6, every descendant whose name contains
        /// "soulErosion" is activated, and attack is raised by 10%. The value is saved and
        /// restored.
        /// </summary>
        protected bool m_isSoulErosion;
        public int normalScene_soulErosion_prob = 20;

        /// <summary>
        /// Fetched from the same GameObject in Start; Update and the movement modes dereference
        /// these without null checks, so the component must exist beside this AI.
        /// </summary>
        protected Monster monster;
        protected MonsterAnim monsterAnim;
        /// <summary>
        /// Re-read from the current stage on every active frame. resetTarget and ResetTargetOnPVP
        /// search under its transform for the nearest hero.
        /// </summary>
        protected GameObject hero_layer;
        /// <summary>
        /// Interval between target refreshes in Update. It is 0.1 s at first and 0.5 s after
        /// discoverTarget. RemoveTarget and TargetDieResetDelay set it to 0, so the refresh then
        /// runs every frame until a new discovery raises it again.
        /// </summary>
        protected float reset_target_time = 0.1f;
        /// <summary>
        /// Counts down in Update. Start seeds it in [0, 0.1) so monsters spawned together do not
        /// all refresh their target on the same frame.
        /// </summary>
        protected float reset_target_timer = 0f;
        /// <summary>
        /// The transform is the value the movement and distance code use; the creature is looked up
        /// from it on each refresh. setAttackTarget changes only the transform, so the two can
        /// disagree until the next refresh.
        /// </summary>
        protected Transform attack_target;
        protected Creature attack_target_creature;
        /// <summary>
        /// When true, Update skips move() even if no attack animation is playing. Nothing in this
        /// class sets it.
        /// </summary>
        protected bool isAttackCanTurnback;

        /// <summary>
        /// Looked up in Start from the scene object named "system". It supplies stage control, the
        /// PvP manager, the hero list and the network prefab names.
        /// </summary>
        protected DDSystem ddSystem;

        // Dist
        protected float dist_2_target = 2147483647f;
        /// <summary>
        /// Signed offsets are target minus monster, so a positive diff_x means the target lies to
        /// the right. All of these start at the int maximum so range checks fail before the first
        /// target. Update refreshes them only while a target exists, so after the target is lost
        /// they keep the last target's values.
        /// </summary>
        protected float diff_y = 2147483647f;
        protected float diff_y_abs = 2147483647f;
        protected float diff_x = 2147483647f;
        protected float diff_x_abs = 2147483647f;

        // AI
        protected float delay_ai_timer = 1.3f;

        // Hiding
        protected bool isHiding;
        /// <summary>
        /// Makes sure only one TargetDieResetDelay coroutine runs at a time. The coroutine clears
        /// it when it finishes, and RestoreState forces it to false because a running coroutine is
        /// not part of the saved state.
        /// </summary>
        private bool isTargetDieResetDelay;


        // Discover Vars
        protected bool isDiscover;

        //加入便没有重置目标相关的功能，为了让NPC不会一直跟着英雄打，而法师需要在pvp的时候重置目标（不然他没法打）
        [NonSerialized]
        public bool isResetTargetOnPVP = false;

        // 怪物太磨蹭判定
        protected bool isTargetMuzzy;
        /// <summary>
        /// Used together with TargetMuzzyTimer by UpdateJudgeTargetMuzzy to tell whether the target
        /// has been standing still.
        /// </summary>
        private Vector3 lastFrameTargetPos;
        /// <summary>
        /// Grows by deltaTime while the target stays put and shrinks at twice that rate, down to 0,
        /// while it moves.
        /// </summary>
        private float TargetMuzzyTimer;

        // 破防之后别跑了打我一次
        protected bool isNeedAtkAfterHardValue;

        // Attack Vars
        public float attack_rate = 2f;
        /// <summary>
        /// The first attack fires 1.1 s after the AI starts. After that attack() rerolls the timer
        /// as (8..11)/10 × attack_rate, which gives 1.6 to 2.2 s for the default rate of 2.
        /// </summary>
        protected float attack_timer = 1.1f;
        /// <summary>
        /// Multiplied by 0.8 in nightmare mode, so the default 4 becomes 3.2 and skill intervals
        /// become 2.56 to 3.52 s.
        /// </summary>
        protected float skill_rate = 4f;
        /// <summary>
        /// Counts down only while doSkill is false; see attack().
        /// </summary>
        protected float skill_timer = 4f;

        // Move Vars
        protected MonsterAI.MonsterMoveType m_moveType = MonsterAI.MonsterMoveType.None;
        /// <summary>
        /// Exactly one mode is active at a time and move() dispatches on it. None runs nothing.
        /// Each begin* call returns early if its own mode is already active, so a running mode
        /// cannot be restarted but can be replaced by another begin* call. Every mode falls back to
        /// None when its timer goes negative.
        /// </summary>
        protected enum MonsterMoveType {
            None,
            Rest,
            FindPath,
            BlockMove,
            MoveAwayForTarget,
            MoveToTargetThreeWay,
            MoveAroundTargetThreeWay,
            MoveToTargetYPrefered,
            RunToTargetYPrefered,
            MoveAroundForTargetOneSideAnotherWay,
            MoveAroundForTargetAnotherSide,
            MoveToAround,
            MoveAwayTargetXAwayYNear,
            RunToTargetAndForward,
            RunToTargetAndForwardUnStopable,
            RunWithOtherAtkToTargetYPrefered
        }

        // FindPath Vars
        private float findpath_timer = 0f;
        /// <summary>
        /// Waypoints from the A* singleton, computed once in beginFindPath. UpdateFindPath drops
        /// the head waypoint once the monster is within 0.2 of it.
        /// </summary>
        private List<Vector2> findpath_path;

        // BlockMove Vars
        private float blockMove_timer = 0f;
        /// <summary>
        /// Recomputed every 0.5 s by UpdateBlockMove and added to the movement offsets on every
        /// frame in between.
        /// </summary>
        private Vector2 blockMove_moveDiff;
        /// <summary>
        /// The target's side relative to the monster, captured once in beginBlockMove and not
        /// updated while the mode runs.
        /// </summary>
        private DIR blockMove_target_dir_in_y = DIR.UP;
        private DIR blockMove_target_dir_in_x = DIR.LEFT;
        /// <summary>
        /// Starts at 0, so the first UpdateBlockMove frame that runs a move animation computes a
        /// direction at once.
        /// </summary>
        private float blockMove_moveDiffTimer = 0f;

        // MoveAwayForTarget
        private float moveAway_timer = 0f;
        /// <summary>
        /// Destination chosen once by MyAI in beginMoveAwayForTarget; the mode heads to this fixed
        /// point even if the target moves.
        /// </summary>
        private Vector3 moveAway_to_pos;

        // Rest Vars
        private float rest_timer = 0f;

        // MoveToTargetThreeWay
        private float moveToTargetThreeWay_timer = 0f;
        /// <summary>
        /// Reused between calls: beginMoveToTargetThreeWay clears it rather than allocating a new
        /// list.
        /// </summary>
        private List<Vector3> moveToTargetThreeWay_path;
        /// <summary>
        /// Upper bound on the distance from the path's last point to the target's current position.
        /// If the target moves farther than this from the planned end, the mode aborts.
        /// </summary>
        private float moveToTargetThreeWay_EndPoint2Target_MaxDist = 0f;

        // MoveAroundTargetThreeWay
        private float moveAroundTargetThreeWay_timer = 0f;
        private List<Vector3> moveAroundTargetThreeWay_path;
        private float moveAroundTargetThreeWay_endPoint2Target_MaxDist = 0f;

        // MoveToTargetYPrefered
        private float moveToTargetYPrefered_timer = 0f;
        /// <summary>
        /// Integer passed through to MyAI.moveToTargetYPreferred each frame; the default from
        /// beginMoveToTargetYPrefered is 5.
        /// </summary>
        private int moveToTargetYPrefered_camber;
        /// <summary>
        /// The mode ends once MyMath.DistanceYHalf between target and monster falls below this
        /// value (default 1.2).
        /// </summary>
        private float moveToTargetYPrefered_stopDist;

        // RunToTargetYPrefered
        private float runToTargetYPrefered_timer = 0f;
        private int runToTargetYPrefered_camber;
        /// <summary>
        /// Counts down while running; a smoke puff is spawned and the timer rerolled to 0.15 to 0.3
        /// s when it goes negative. Both RunToTargetAndForward modes reuse this field for their
        /// smoke as well.
        /// </summary>
        private float runToTargetYPrefered_smokeTimer = 0f;
        /// <summary>
        /// Multiplies MoveSpeed for the run, so 1.5 makes each step one and a half times a normal
        /// move step.
        /// </summary>
        private float runToTargetYPrefered_runSpeedFactor;


        // RunWithOtherAtkToTargetYPrefered
        private float runWithOtherAtkToTargetYPrefered_timer = 0f;
        private int runWithOtherAtkToTargetYPrefered_camber;
        private float runWithOtherAtkToTargetYPrefered_smokeTimer = 0f;
        private float runWithOtherAtkToTargetYPrefered_runSpeedFactor;
        /// <summary>
        /// Name of the animation handed to monsterAnim.otherAttack on every frame of
        /// RunWithOtherAtkToTargetYPrefered.
        /// </summary>
        private string otherAtkAnimName;

        // MoveAroundForTargetOneSideAnotherWay
        private float MoveAroundForTargetOneSideAnotherWay_timer = 0f;
        /// <summary>
        /// Fixed destination from MyAI, chosen once when the mode begins.
        /// </summary>
        private Vector3 MoveAroundForTargetOneSideAnotherWay_toPos;

        // MoveAroundForTargetAnotherSide
        private float MoveAroundForTargetAnotherSide_timer = 0f;
        /// <summary>
        /// Fixed destination from MyAI, chosen once when the mode begins.
        /// </summary>
        private Vector3 MoveAroundForTargetAnotherSide_toPos;

        // MoveToAround
        private float MoveToAround_timer = 0f;
        /// <summary>
        /// Passed to MyAI.moveToAround every frame, so the step adapts to the target's current
        /// position.
        /// </summary>
        private float MoveToAround_awayDist;
        private float MoveToAround_otherInterval;
        
        // MoveAwayTargetXAwayYNear
        private float MoveAwayTargetXAwayYNear_timer = 0f;

        // RunToTargetAndForward
        private float RunToTargetAndForward_timer = 0f;
        /// <summary>
        /// While true, the run direction is re-aimed at the target each frame. It becomes false
        /// once the horizontal gap drops below RunToTargetAndForward_distNotAdjustRunDir, which
        /// freezes the direction.
        /// </summary>
        private bool RunToTargetAndForward_needAdjustRunDir = true;
        /// <summary>
        /// Protected so subclasses can read it. It is set once the monster has run past the target,
        /// and at that point the mode's timer is reset to the forward time.
        /// </summary>
        protected bool RunToTargetAndForward_isForward = false;
        private float RunToTargetAndForward_distNotAdjustRunDir = 0f;
        private float RunToTargetAndForward_runSpeedFactor = 1f;
        private float RunToTargetAndForward_forwardTime = 1f;
        /// <summary>
        /// Length of the final phase, during which the monster plays idle while its step shrinks
        /// linearly to zero.
        /// </summary>
        private float RunToTargetAndForward_stopTime = 0.5f;
        /// <summary>
        /// Scales the vertical part of the aim vector before it is normalized; values above 1
        /// favour lining up vertically.
        /// </summary>
        private float RunToTargetAndForward_camber = 3f;
        /// <summary>
        /// Unit direction of the charge; it stays fixed after re-aiming stops.
        /// </summary>
        private Vector2 RunToTargetAndForward_runDir;

        // RunToTargetAndForwardUnStopable
        private float RunToTargetAndForwardUnStopable_timer = 0f;
        private bool RunToTargetAndForwardUnStopable_needAdjustRunDir = true;
        private bool RunToTargetAndForwardUnStopable_isForward = false;
        private float RunToTargetAndForwardUnStopable_distNotAdjustRunDir = 0f;
        private float RunToTargetAndForwardUnStopable_runSpeedFactor = 1f;
        private float RunToTargetAndForwardUnStopable_forwardTime = 1f;
        private float RunToTargetAndForwardUnStopable_stopTime = 0.5f;
        private float RunToTargetAndForwardUnStopable_camber = 3f;
        private Vector2 RunToTargetAndForwardUnStopable_runDir;
        /// <summary>
        /// Length of the back-off phase that opens each unstoppable charge; begin sets it to 0.5 s.
        /// </summary>
        private float RunToTargetAndForwardUnStopable_back_timer = 0f;
        

        // Attack vars
        protected bool doAttack = false;
        /// <summary>
        /// While true, attack() stops counting the skill timer down, so the next skill interval
        /// starts only after something clears the flag.
        /// </summary>
        protected bool doSkill = false;

        // Notfound target vars
        protected float notFound_idle_time = 5f;
        /// <summary>
        /// Duration of one wander step in notFoundTarget; Start rolls 1 to 3 s.
        /// </summary>
        protected float notFound_move_time = 2f;
        /// <summary>
        /// Wander angle in radians for Cos/Sin. Range(0, 314)/100 gives 0 to 3.13, and the random
        /// sign flip covers the other half of the circle.
        /// </summary>
        protected float notFound_move_dir = 0f;
        
        

        /// <summary>
        /// Read-only view of isHiding, which StartHiding sets and StartBorn clears.
        /// </summary>
        public bool IsHiding {
            get { return this.isHiding; }
        }

        // Save & Restore
        void OnEnable()
        {
            // Registers with the state-save manager whenever the component is enabled; the
            // null-conditional lets the AI run in scenes that have no such manager.
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        void OnDisable()
        {
            // Deregisters on disable so a disabled monster is not saved.
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        /// <summary>
        /// Start requires a scene object named "system" with a DDSystem, and a Monster and
        /// MonsterAnim beside this component.
        /// </summary>
        protected virtual void Start() {
            this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            this.monster = base.GetComponent<Monster>();

            this.monsterAnim = base.GetComponent<MonsterAnim>();

            // Random offset so that monsters created together spread their target refreshes over
            // time.
            this.reset_target_timer = UnityEngine.Random.Range(0f, 0.1f);

            // Integer Range excludes its upper bound, so the first idle lasts 3 to 6 s and the
            // first move 1 to 3 s.
            this.notFound_idle_time = UnityEngine.Random.Range(3, 7);
            this.notFound_move_time = UnityEngine.Random.Range(1, 4);
            // Gives an angle of 0 to 3.13 rad; the coin flip below negates it half the time,
            // giving a direction in roughly (-π, π].
            this.notFound_move_dir = UnityEngine.Random.Range(0, 314) / 100f;
            if (UnityEngine.Random.Range(0, 2) == 0) {
                this.notFound_move_dir *= -1f;
            }

            this.isHiding = false;

            // Sets the speed cap; DelayWaitSyncSeed lowers it to 6 for soul-eroded monsters.
            this.monster.MaxEstimatespeed = 7f;

            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare) {
                // The parameter change is delayed by a frame inside the coroutine; see
                // SetNightmareParameterDelay.
                StartCoroutine(SetNightmareParameterDelay());
            }
            
            if (this.isCanSoulErosive) {
                // Soul erosion depends on a synced seed, so it is decided in a coroutine that
                // waits for that seed.
                StartCoroutine(DelayWaitSyncSeed());
            }         
        }

        /// <summary>
        /// Start is not gated to the master client, so this can run on every client. The nightmare
        /// roll is seeded from the monster's Sync_Seed, so every client holding the same seed
        /// reaches the same outcome.
        /// </summary>
        private IEnumerator DelayWaitSyncSeed() {
            // A seed of 0 counts as not yet synced. The loop polls every 0.1 s and does not end
            // while the seed stays 0.
            while (this.monster.Sync_Seed == 0) {
                yield return new WaitForSeconds(0.1f);
            }
            
            // 隐藏关怪物无脑魂蚀
            if (this.isCanSoulErosive) {
                // The hidden stage always applies erosion, without a roll.
                if (this.ddSystem.stageCtrl.level == StageLevel.level_hidden) {
                    this.m_isSoulErosion = true;
                }
                else if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare) {
                    // Saves the shared Random state, seeds it with the synced seed, rolls 0..99
                    // and restores the old state. The result is a deterministic 20% chance that
                    // does not disturb other users of UnityEngine.Random.
                    UnityEngine.Random.State stateBeforeMyshine = UnityEngine.Random.state;
                    UnityEngine.Random.InitState(this.monster.Sync_Seed);
                    if (UnityEngine.Random.Range(0, 100) < 20) {
                        this.m_isSoulErosion = true;
                    }
                    UnityEngine.Random.state = stateBeforeMyshine;
                }

            }

            // Only reached when one of the branches above turned erosion on.
            if (this.m_isSoulErosion) {
                this.monster.MaxEstimatespeed = 6f;

                List<Transform> protectionTransformList = new List<Transform>();
                // Searches the whole hierarchy, the root included, for names containing
                // "soulErosion"; string.Contains is case-sensitive here.
                FindChildrenContainName(protectionTransformList, "soulErosion", this.transform);
                foreach (var protectionTransform in protectionTransformList) {
                    protectionTransform.gameObject.SetActive(true);
                }
                
                // The attack boost is applied a frame later, inside the coroutine.
                StartCoroutine(SetSoulErosionParameterDelay());
            }
        }

        /// <summary>
        /// Depth-first recursion: a node is added before its children. Enumerating a Transform
        /// yields its direct children, so every descendant is visited once.
        /// </summary>
        private void FindChildrenContainName(List<Transform> child_list, string contain_str, Transform root) {
            if (root.name.Contains(contain_str)) {
                child_list.Add(root);
            }

            foreach (var child in root) {
                FindChildrenContainName(child_list, contain_str, (Transform) child);
            }
        }

        /// <summary>
        /// Waits until the end of the frame before changing attack.
        /// </summary>
        private IEnumerator SetSoulErosionParameterDelay() {
            yield return new WaitForEndOfFrame();
            
            // Truncates to int, so an attack of 25 becomes (int)27.5 = 27 and one of 5 becomes
            // (int)5.5 = 5.
            var attack = (int)(monster.propertiesInspector.attack * 1.1f);
            monster.propertiesInspector.attack = attack;
        }

        private IEnumerator SetNightmareParameterDelay() {
            // Monster进入Start的时候改可能会被重置
            yield return new WaitForEndOfFrame();
            // Shortens the intervals by 20%: attack_rate 2 becomes 1.6, and skill_rate 4 becomes
            // 3.2 below. The discard only evaluates the compound assignment.
            _ = this.attack_rate *= 0.8f;
            _ = this.skill_rate *= 0.8f;

            // Speeds animations up by 10% through the monster.
            this.monster.changeAnimSpeedFactor(1.1f);
        }

        /// <summary>
        /// The gates run in order: master client, active view, startup delay, game playing, monster
        /// alive, current stage. Only after all of them pass does any target or movement logic run.
        /// </summary>
        protected virtual void Update() {
            // On other clients this component does nothing per frame.
            if (!PhotonNetwork.IsMasterClient) {
                return;
            }
            if (!base.photonView.isActived) {
                return;
            }
            // Counts down the startup delay (1.3 s by default, or the value given to stopAI or
            // resumeAI). On the frame it expires it sets needResetDir but still returns, so the AI
            // proper starts on the next frame.
            if (this.delay_ai_timer > 0f) {
                this.delay_ai_timer -= Time.deltaTime;
                if (this.delay_ai_timer <= 0f) {
                    this.monster.moveHandler.needResetDir = true;
                }
                return;
            }
            if (!GameStateController.getsSingleton().isPlaying()) {
                return;
            }
            if (!this.monster.IsAlive) {
                return;
            }
            // hero_layer is read from the current stage just below, so the AI idles until a stage
            // exists.
            if(null == this.ddSystem.stageCtrl.cur_stage) {
                return;
            }
            this.hero_layer = this.ddSystem.stageCtrl.cur_stage.hero_layer.gameObject;
            // Clearing isDiscover whenever there is no target makes the next acquired target
            // trigger discoverTarget again.
            if (null == this.attack_target) {
                this.isDiscover = false;
            }

            // A dead target is not dropped at once. A single 3 s coroutine is started, and the
            // flag stops a new one being started on every frame meanwhile.
            if (this.attack_target_creature != null && !this.attack_target_creature.IsAlive && !this.isTargetDieResetDelay)
            {
                this.isTargetDieResetDelay = true;
                StartCoroutine(TargetDieResetDelay());
            }

            // Runs before the refresh, so a hidden hero is dropped before resetTarget looks for a
            // target.
            CheckHeroVisible();
            
            this.reset_target_timer -= Time.deltaTime;
            if (this.reset_target_timer <= 0f) {
                // Records whether a target existed before the refresh, so a loss caused by the
                // refresh itself can be detected below.
                bool hasTargetNotNull = false;
                if (null != this.attack_target) {
                    hasTargetNotNull = true;
                }
                this.reset_target_timer = this.reset_target_time;
                // The base resetTarget only fills an empty slot; overrides may replace a target.
                this.resetTarget();

                // 在pvp模式无目标状况下，需要从英雄列表中找目标攻击
                if (this.ddSystem.pvpMgr.getIsPVPMode && this.attack_target == null && this.isResetTargetOnPVP == true)
                {
                    // In PvP, with no target after the normal refresh and the opt-in flag set, a
                    // wider search with radius 100 is made instead of the usual 35.
                    this.ResetTargetOnPVP();
                }

                if (null != this.attack_target) {
                    // Looked up again on every refresh; it is null if the target has no Creature
                    // component.
                    this.attack_target_creature = this.attack_target.GetComponent<Creature>();
                }
                bool hasTargetNull = false;
                // True only when a target existed before this refresh and is gone after it.
                if (null == this.attack_target && hasTargetNotNull) {
                    hasTargetNull = true;
                }else {
                    hasTargetNull = false;
                }
                if(hasTargetNull) {
                    // isNotInState returning false means the animator is in that state, so this
                    // switches to idle only when the monster is currently in move or run.
                    if(!this.monsterAnim.isNotInState("move") || !this.monsterAnim.isNotInState("run")) {
                        this.monsterAnim.idle();
                    }
                }
            }
            // On the first frame with a target, only discoverTarget runs; movement and attack wait
            // until the next frame.
            if (!this.isDiscover && null != this.attack_target) {
                this.isDiscover = true;
                this.discoverTarget();
                return;
            }
            // With no target, the monster either wanders or does nothing, and nothing below runs.
            if (null == this.attack_target) {
                if (this.needNotFoundTargetMove) {
                    this.notFoundTarget();
                }
                return;
            }
            if (null != this.attack_target) {
                // Recomputed every frame while a target exists; the movement modes and subclasses
                // read these values.
                this.diff_y = this.attack_target.position.y - base.transform.position.y;
                this.diff_y_abs = Mathf.Abs(this.diff_y);
                this.diff_x = this.attack_target.position.x - base.transform.position.x;
                this.diff_x_abs = Mathf.Abs(this.diff_x);
            }
            this.dist_2_target = MyMath.Distance(this.attack_target.position, base.transform.position);
            // Movement is suspended while an attack animation plays or isAttackCanTurnback is set.
            // The attack timers below still run either way.
            if (!this.monsterAnim.isAttacking() && !this.isAttackCanTurnback) {
                this.move();
            }
            this.attack();

            // Both helpers read attack_target and rely on the return above, which guarantees it is
            // not null here.
            UpdateJudgeTargetMuzzy();
            UpdateAtkAfterHardValue();
        }

        /// <summary>
        /// Drops the target only when it is a Hero whose IsVisible is false; other creature types
        /// are never removed here.
        /// </summary>
        private void CheckHeroVisible() {
            if (attack_target_creature != null
                && this.attack_target_creature is Hero
                && !((Hero)(this.attack_target_creature)).IsVisible) {
                RemoveTarget();
            }
        }

        /// <summary>
        /// Besides clearing both target fields, this sets the refresh interval to 0 so a new target
        /// is searched for on every frame, and leaves move/run for idle.
        /// </summary>
        private void RemoveTarget() {
            this.attack_target = null;
            this.attack_target_creature = null;
            this.reset_target_time = 0f;
            if (!this.monsterAnim.isNotInState("move") || !this.monsterAnim.isNotInState("run")) {
                this.monsterAnim.idle();
            }
        }

        /// <summary>
        /// After 3 s the target is cleared only if the tracked creature is still dead or gone. If a
        /// refresh meanwhile replaced it with a living creature, that new target is kept. The guard
        /// flag is released either way.
        /// </summary>
        private IEnumerator TargetDieResetDelay()
        {
            yield return new WaitForSeconds(3);
            if (this.attack_target_creature == null || !this.attack_target_creature.IsAlive)
            {
                this.attack_target = null;
                this.attack_target_creature = null;
                this.reset_target_time = 0f;
                if (!this.monsterAnim.isNotInState("move") || !this.monsterAnim.isNotInState("run"))
                {
                    this.monsterAnim.idle();
                }
            }

            isTargetDieResetDelay = false;
        }

        /// <summary>
        /// Write-only. Setting it to false makes the next Update with a target call discoverTarget
        /// again.
        /// </summary>
        public bool IsDiscover
        {
            set
            {
                this.isDiscover = value;
            }
        }

        /// <summary>
        /// Plays the discover animation, slows target refreshes to 0.5 s and turns toward the
        /// target if it faces away. For example, with the target at x 3, the monster at x 5 and
        /// getDir() = 1, (3 - 5) × 1 = -2 &lt; 0, so it turns, unless it is in the "unactivated"
        /// state.
        /// </summary>
        protected virtual void discoverTarget() {
            this.monsterAnim.discover();
            this.reset_target_time = 0.5f;
            if ((this.attack_target.transform.position.x - base.transform.position.x) * (float)this.monster.getDir() < 0f && this.monsterAnim.isNotInState("unactivated")) {
                this.monster.moveHandler.needTurn = true;
            }
        }

        protected virtual void resetTarget() {
            // Acquires a target only when none is held and the monster's HP is below max, so an
            // unhurt monster never picks a target through this base method. The search radius is
            // 35.
            if (null == this.attack_target && this.monster.propertiesInspector.CurrentHp < this.monster.propertiesInspector.maxHp) {
                this.attack_target = MyAI.getNearestTransform(this.hero_layer.transform, base.transform, 35f);
            }
        }

        /// <summary>
        /// Public fallback with radius 100; like resetTarget, it never replaces an existing target.
        /// </summary>
        public void ResetTargetOnPVP()
        {
            if (null == this.attack_target)
            {
                this.attack_target = MyAI.getNearestTransform(this.hero_layer.transform, base.transform, 100f);
            }
        }

        /// <summary>
        /// Vector3 == in Unity tolerates tiny differences, so near-still targets count as still. If
        /// a target stands for more than 3 s the flag rises. When it moves, the flag drops at once
        /// and the timer drains at 2× speed: moving for 1 s takes it from 3.2 to 1.2, so 1.8 s more
        /// standing sets the flag again.
        /// </summary>
        private void UpdateJudgeTargetMuzzy() {
            if (this.lastFrameTargetPos == this.attack_target.position) {
                this.TargetMuzzyTimer += Time.deltaTime;
                if (this.TargetMuzzyTimer > 3) {
                    this.isTargetMuzzy = true;
                }
            }
            else {
                this.isTargetMuzzy = false;
                this.TargetMuzzyTimer -= Time.deltaTime * 2;
                if (this.TargetMuzzyTimer < 0) {
                    this.TargetMuzzyTimer = 0;
                }
            }
            this.lastFrameTargetPos = this.attack_target.position;
        }

        /// <summary>
        /// When the flag is set, being in either hit-reaction state forces doAttack on every frame
        /// in which the reaction lasts.
        /// </summary>
        private void UpdateAtkAfterHardValue() {
            if (!isNeedAtkAfterHardValue) {
                return;
            }

            if (!this.monsterAnim.isNotInState("beAttackedA") || !this.monsterAnim.isNotInState("beAttackedB")) {
                this.doAttack = true;
            }
        } 
        
        /// <summary>
        /// Dispatches to the one Update* method for the active mode; with None nothing moves here.
        /// </summary>
        protected virtual void move() {
            if (this.m_moveType == MonsterAI.MonsterMoveType.Rest) {
                this.UpdateRest();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.FindPath) {
                this.UpdateFindPath();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.BlockMove) {
                this.UpdateBlockMove();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.MoveAwayForTarget) {
                this.UpdateMoveAwayForTarget();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.MoveToTargetThreeWay) {
                this.UpdateMoveToTargetThreeWay();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.MoveAroundTargetThreeWay) {
                this.UpdateMoveAroundTargetThreeWay();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.MoveToTargetYPrefered) {
                this.UpdateMoveToTargetYPrefered();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.RunToTargetYPrefered) {
                this.UpdateRunToTargetYPrefered();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.MoveAroundForTargetOneSideAnotherWay) {
                this.UpdateMoveAroundForTargetOneSideAnotherWay();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.MoveAroundForTargetAnotherSide) {
                this.UpdateMoveAroundForTargetAnotherSide();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.MoveToAround) {
                this.UpdateMoveToAround();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.MoveAwayTargetXAwayYNear) {
                this.UpdateMoveAwayTargetXAwayYNear();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.RunToTargetAndForward) {
                this.UpdateRunToTargetAndForward();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.RunToTargetAndForwardUnStopable) {
                this.UpdateRunToTargetAndForwardUnStopable();
            }else if (this.m_moveType == MonsterAI.MonsterMoveType.RunWithOtherAtkToTargetYPrefered) {
                this.UpdateRunWithOtherAtkToTargetYPrefered();
            }
            // In nightmare mode, rest drains half a second extra per second, so beginRest(3) lasts
            // 2 s.
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare) {
                if (m_moveType == MonsterAI.MonsterMoveType.Rest) {
                    _ = this.rest_timer -= Time.deltaTime / 2;
                }
            }
            
        }
        
        /// <summary>
        /// Requires attack_target to be set. The path is computed once from the current positions
        /// and is not refreshed while the mode runs.
        /// </summary>
        protected void beginFindPath(float time) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.FindPath) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.FindPath;
            this.findpath_timer = time;
            this.findpath_path = MyAStarPathFind.getSingleton().getPathToTarget(base.transform.position, this.attack_target.position);
        }
        /// <summary>
        /// Expiry sets None, but this frame still moves. Each step is the unit vector to the head
        /// waypoint times MoveSpeed, added to the handler offsets. Facing follows diff_x toward the
        /// target, not the walking direction. A null or empty path just idles.
        /// </summary>
        private void UpdateFindPath() {
            this.findpath_timer -= Time.deltaTime;
            if (this.findpath_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }
            if (null != this.findpath_path && this.findpath_path.Count > 0) {
                this.monsterAnim.move();
                Vector2 waypoint = this.findpath_path[0];
                if (MyMath.Distance(base.transform.position, waypoint) < 0.2f) {
                    // The head is removed once within 0.2, but this frame's step still heads
                    // toward it.
                    this.findpath_path.Remove(waypoint);
                }
                Vector2 moveDiff = (waypoint - (Vector2)base.transform.position).normalized * this.monster.MoveSpeed;
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                if (this.diff_x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                    return;
                }
            }
            else {
                this.monsterAnim.idle();
            }
        }
        
        /// <summary>
        /// Captures which side of the monster the target is on vertically and horizontally;
        /// UpdateBlockMove uses these fixed sides.
        /// </summary>
        protected void beginBlockMove(float time = 2f) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.BlockMove) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.BlockMove;
            this.blockMove_timer = time;
            if (this.attack_target.position.y > base.transform.position.y) {
                this.blockMove_target_dir_in_y = DIR.UP;
            }
            else {
                this.blockMove_target_dir_in_y = DIR.DOWN;
            }
            if (this.attack_target.position.x > base.transform.position.x) {
                this.blockMove_target_dir_in_x = DIR.RIGHT;
                return;
            }
            this.blockMove_target_dir_in_x = DIR.LEFT;
        }
        /// <summary>
        /// Runs only on frames where monsterAnim.move() succeeds. Every 0.5 s it picks a direction
        /// from which sides are blocked, triples its y and normalizes it to MoveSpeed. For example,
        /// an open field with the target at (+4, +1) gives (4, 3), which normalizes to (0.8, 0.6).
        /// </summary>
        private void UpdateBlockMove() {
            this.blockMove_timer -= Time.deltaTime;
            if (this.blockMove_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }

            if (this.monsterAnim.move()) {
                this.blockMove_moveDiffTimer -= Time.deltaTime;
                if (this.blockMove_moveDiffTimer < 0f) {
                    this.blockMove_moveDiffTimer = 0.5f;
                    this.blockMove_moveDiff = Vector2.zero;
                    // Heads straight at the target when canLeft is false while getDir() is
                    // positive, or canRight is false while it is negative.
                    if ((!this.monster.moveHandler.canLeft && this.monster.getDir() > 0) || (!this.monster.moveHandler.canRight && this.monster.getDir() < 0)) {
                        this.blockMove_moveDiff.x = this.attack_target.position.x - base.transform.position.x;
                        this.blockMove_moveDiff.y = this.attack_target.position.y - base.transform.position.y;
                    }
                    else if (!this.monster.moveHandler.canLeft || !this.monster.moveHandler.canRight) {
                        if (this.blockMove_target_dir_in_y == DIR.UP) {
                            this.blockMove_moveDiff.y = 1f;
                        }
                        else {
                            this.blockMove_moveDiff.y = -1f;
                        }
                    }
                    else if (!this.monster.moveHandler.canUp || !this.monster.moveHandler.canDown) {
                        if (this.blockMove_target_dir_in_x == DIR.RIGHT) {
                            this.blockMove_moveDiff.x = 1f;
                        }
                        else {
                            this.blockMove_moveDiff.x = -1f;
                        }
                        if (this.monster.moveHandler.canUp) {
                            this.blockMove_moveDiff.y += 0.1f;
                        }
                        if (this.monster.moveHandler.canDown) {
                            this.blockMove_moveDiff.y -= 0.1f;
                        }
                    }
                    else {
                        this.blockMove_moveDiff.x = this.attack_target.position.x - base.transform.position.x;
                        this.blockMove_moveDiff.y = this.attack_target.position.y - base.transform.position.y;
                        if (this.dist_2_target < 0.8) {
                            this.m_moveType = MonsterAI.MonsterMoveType.None;
                        }
                    }
                    // Tripling y before normalizing favours vertical motion: (1, 0.1) becomes (1,
                    // 0.3), roughly (0.96, 0.29).
                    this.blockMove_moveDiff.y *= 3f;
                    this.blockMove_moveDiff = this.blockMove_moveDiff.normalized * this.monster.MoveSpeed;
                }
                this.monster.moveHandler.offset_x += this.blockMove_moveDiff.x;
                this.monster.moveHandler.offset_y += this.blockMove_moveDiff.y;
                if (this.diff_x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }
            }
        }
        
        /// <summary>
        /// The destination is fixed when the mode begins; angle defaults to 0.12 and is passed
        /// through to MyAI.
        /// </summary>
        protected void beginMoveAwayForTarget(float time, float away_pos, float angle = 0.12f) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.MoveAwayForTarget) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.MoveAwayForTarget;
            this.moveAway_timer = time;
            this.moveAway_to_pos = MyAI.getAroundForTargetOneSide(this.attack_target, base.transform, away_pos, angle);
        }
        /// <summary>
        /// Arriving within 0.2 only zeroes the timer; the mode switches to None on the next frame,
        /// when the timer goes negative.
        /// </summary>
        private void UpdateMoveAwayForTarget() {
            this.moveAway_timer -= Time.deltaTime;
            if (this.moveAway_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }
            if (this.monsterAnim.move()) {
                Vector2 moveDiff = Vector2.zero;
                moveDiff.x = this.moveAway_to_pos.x - base.transform.position.x;
                moveDiff.y = this.moveAway_to_pos.y - base.transform.position.y;
                moveDiff = moveDiff.normalized * this.monster.MoveSpeed;
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                if (this.diff_x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }
                if (MyMath.Distance(base.transform.position, this.moveAway_to_pos) < 0.2f) {
                    this.moveAway_timer = 0f;
                }
            }
        }

        /// <summary>
        /// Ignored while already resting, so calling it again cannot extend a rest.
        /// </summary>
        protected void beginRest(float time) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.Rest) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.Rest;
            this.rest_timer = time;
        }
        /// <summary>
        /// Idles on every frame of the rest, including the frame on which it expires.
        /// </summary>
        private void UpdateRest() {
            this.rest_timer -= Time.deltaTime;
            if (this.rest_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }
            this.monsterAnim.idle();
        }
        
        /// <summary>
        /// Copies the array from MyAI into the reused list; endPoint_2_target_MaxDist defaults to
        /// 2.5.
        /// </summary>
        protected void beginMoveToTargetThreeWay(float time, float endPoint_2_target_MaxDist = 2.5f) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.MoveToTargetThreeWay) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.MoveToTargetThreeWay;
            this.moveToTargetThreeWay_timer = time;
            this.moveToTargetThreeWay_EndPoint2Target_MaxDist = endPoint_2_target_MaxDist;
            if(null == this.moveToTargetThreeWay_path) {
                this.moveToTargetThreeWay_path = new List<UnityEngine.Vector3>();
            }else {
                this.moveToTargetThreeWay_path.Clear();
            }
            UnityEngine.Vector3[] path = MyAI.moveToTargetThreeWay(this.attack_target, base.transform);
            for (int i=0; i<path.Length; i++) {
                this.moveToTargetThreeWay_path.Add(path[i]);
            }
        }
        /// <summary>
        /// Aborts when the path's end lies farther than the allowed distance from where the target
        /// is now, or when the path is used up. Otherwise it steps toward the head waypoint at
        /// MoveSpeed and drops it within 0.2.
        /// </summary>
        private void UpdateMoveToTargetThreeWay() {
            this.moveToTargetThreeWay_timer -= Time.deltaTime;
            if (this.moveToTargetThreeWay_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }
            if (this.monsterAnim.move()) {
                if (this.moveToTargetThreeWay_path.Count != 0 && MyMath.Distance(this.moveToTargetThreeWay_path[this.moveToTargetThreeWay_path.Count-1], this.attack_target.position) > this.moveToTargetThreeWay_EndPoint2Target_MaxDist) {
                    // 如果路径终点与目标距离太远了
                    this.m_moveType = MonsterAI.MonsterMoveType.None;
                    return;
                }
                Vector3 toPos = Vector3.zero;
                if (this.moveToTargetThreeWay_path.Count != 0) {
                    toPos = this.moveToTargetThreeWay_path[0];
                }else {
                    // 如果路径为空
                    this.m_moveType = MonsterAI.MonsterMoveType.None;
                    return;
                }
                Vector2 moveDiff = Vector2.zero;
                moveDiff.x = toPos.x - base.transform.position.x;
                moveDiff.y = toPos.y - base.transform.position.y;
                moveDiff = moveDiff.normalized * this.monster.MoveSpeed;
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                if (this.diff_x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }
                if (MyMath.Distance(toPos, base.transform.position) < 0.2f) {
                    // Remove finds the first equal element, which is index 0 because toPos was
                    // read from there.
                    this.moveToTargetThreeWay_path.Remove(toPos);
                }
            }
        }
        
        /// <summary>
        /// Same list handling as beginMoveToTargetThreeWay; away_dist is passed to MyAI to place
        /// the path around the target.
        /// </summary>
        protected void beginMoveAroundTargetThreeWay(float time, float away_dist, float endPoint2Target_MaxDist) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.MoveAroundTargetThreeWay) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.MoveAroundTargetThreeWay;
            this.moveAroundTargetThreeWay_timer = time;
            this.moveAroundTargetThreeWay_endPoint2Target_MaxDist = endPoint2Target_MaxDist;
            if(null == this.moveAroundTargetThreeWay_path) {
                this.moveAroundTargetThreeWay_path = new List<Vector3>();
            }else {
                this.moveAroundTargetThreeWay_path.Clear();
            }
            UnityEngine.Vector3[] path = MyAI.moveAroundTargetThreeWay(this.attack_target, base.transform, away_dist);
            for (int i=0; i<path.Length; i++) {
                this.moveAroundTargetThreeWay_path.Add(path[i]);
            }
        }
        /// <summary>
        /// Same abort, step and waypoint rules as UpdateMoveToTargetThreeWay, applied to the
        /// around-target path.
        /// </summary>
        private void UpdateMoveAroundTargetThreeWay() {
            this.moveAroundTargetThreeWay_timer -= Time.deltaTime;
            if (this.moveAroundTargetThreeWay_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }
            if (this.monsterAnim.move()) {
                if (this.moveAroundTargetThreeWay_path.Count != 0 && MyMath.Distance(this.moveAroundTargetThreeWay_path[this.moveAroundTargetThreeWay_path.Count-1], this.attack_target.position) > this.moveAroundTargetThreeWay_endPoint2Target_MaxDist) {
                    // 如果路径终点与目标距离太远了
                    this.m_moveType = MonsterAI.MonsterMoveType.None;
                    return;
                }
                Vector3 toPos = Vector3.zero;
                if (this.moveAroundTargetThreeWay_path.Count != 0) {
                    toPos = this.moveAroundTargetThreeWay_path[0];
                }else {
                    // 如果路径为空
                    this.m_moveType = MonsterAI.MonsterMoveType.None;
                    return;
                }
                Vector2 moveDiff = Vector2.zero;
                moveDiff.x = toPos.x - base.transform.position.x;
                moveDiff.y = toPos.y - base.transform.position.y;
                moveDiff = moveDiff.normalized * this.monster.MoveSpeed;
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                if (this.diff_x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }
                if (MyMath.Distance(toPos, base.transform.position) < 0.2f) {
                    this.moveAroundTargetThreeWay_path.Remove(toPos);
                }
            }
        }

        /// <summary>
        /// camber defaults to 5 and stop_dist to 1.2.
        /// </summary>
        protected void beginMoveToTargetYPrefered(float time, int camber = 5, float stop_dist = 1.2f) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.MoveToTargetYPrefered) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.MoveToTargetYPrefered;
            this.moveToTargetYPrefered_timer = time;
            this.moveToTargetYPrefered_camber = camber;
            this.moveToTargetYPrefered_stopDist = stop_dist;
        }
        /// <summary>
        /// Stops as soon as the target is inside stop distance, even with time left. Facing follows
        /// the step's own x (moveDiff.x), not diff_x.
        /// </summary>
        private void UpdateMoveToTargetYPrefered() {
            this.moveToTargetYPrefered_timer -= Time.deltaTime;
            if (this.moveToTargetYPrefered_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }
            if (MyMath.DistanceYHalf(this.attack_target.position, base.transform.position) < this.moveToTargetYPrefered_stopDist) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
                return;
            }
            if (this.monsterAnim.move()) {
                Vector2 moveDiff = (Vector2)MyAI.moveToTargetYPreferred(this.attack_target, base.transform, this.monster.MoveSpeed, this.moveToTargetYPrefered_camber);
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                if (moveDiff.x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }
            }
        }

        /// <summary>
        /// Like MoveToTargetYPrefered but runs faster, has no stop distance and ends only on its
        /// timer.
        /// </summary>
        protected void beginRunToTargetYPrefered(float time, float run_speed_factor, int camber) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.RunToTargetYPrefered) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.RunToTargetYPrefered;
            this.runToTargetYPrefered_timer = time;
            this.runToTargetYPrefered_camber = camber;
            this.runToTargetYPrefered_runSpeedFactor = run_speed_factor;
        }
        /// <summary>
        /// Runs only on frames where the run animation is accepted; spawns a smoke puff every 0.15
        /// to 0.3 s at the monster's position.
        /// </summary>
        private void UpdateRunToTargetYPrefered() {
            this.runToTargetYPrefered_timer -= Time.deltaTime;
            if (this.runToTargetYPrefered_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }
            if (this.monsterAnim.run()) {
                Vector2 moveDiff = (Vector2)MyAI.moveToTargetYPreferred(this.attack_target, base.transform, this.monster.MoveSpeed * this.runToTargetYPrefered_runSpeedFactor, this.runToTargetYPrefered_camber);
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                if (moveDiff.x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }
                this.runToTargetYPrefered_smokeTimer -= Time.deltaTime;
                if (this.runToTargetYPrefered_smokeTimer < 0f) {
                    this.runToTargetYPrefered_smokeTimer = UnityEngine.Random.Range(0.15f, 0.3f);
                    this.monster.BornSmoke(base.transform.position);
                }
            }
        }

        /// <summary>
        /// The step is applied while the named attack animation plays, so the monster attacks as it
        /// charges.
        /// </summary>
        protected void beginRunWithOtherAtkToTargetYPrefered(float time, float run_speed_factor, int camber, string anim_name) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.RunWithOtherAtkToTargetYPrefered) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.RunWithOtherAtkToTargetYPrefered;
            this.runWithOtherAtkToTargetYPrefered_timer = time;
            this.runWithOtherAtkToTargetYPrefered_camber = camber;
            this.runWithOtherAtkToTargetYPrefered_runSpeedFactor = run_speed_factor;
            this.otherAtkAnimName = anim_name;
        }
        /// <summary>
        /// When the timer expires it cross-fades back to "move" over 0.1 s, then drops to None.
        /// </summary>
        private void UpdateRunWithOtherAtkToTargetYPrefered() {
            this.runWithOtherAtkToTargetYPrefered_timer -= Time.deltaTime;
            if (this.runWithOtherAtkToTargetYPrefered_timer < 0f) {
                this.monsterAnim.animator.CrossFade("move", 0.1f);
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }
            if (this.monsterAnim.otherAttack(this.otherAtkAnimName)) {
                Vector2 moveDiff = (Vector2)MyAI.moveToTargetYPreferred(this.attack_target, base.transform, this.monster.MoveSpeed * this.runWithOtherAtkToTargetYPrefered_runSpeedFactor, this.runWithOtherAtkToTargetYPrefered_camber);
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                if (moveDiff.x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }
                this.runWithOtherAtkToTargetYPrefered_smokeTimer -= Time.deltaTime;
                if (this.runWithOtherAtkToTargetYPrefered_smokeTimer < 0f) {
                    this.runWithOtherAtkToTargetYPrefered_smokeTimer = UnityEngine.Random.Range(0.15f, 0.3f);
                    this.monster.BornSmoke(base.transform.position);
                }
            }
        }

        /// <summary>
        /// angle defaults to 0.12; MyAI picks the destination once, here.
        /// </summary>
        protected void beginMoveAroundForTargetOneSideAnotherWay(float time, float away_dist, float angle = 0.12f) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.MoveAroundForTargetOneSideAnotherWay) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.MoveAroundForTargetOneSideAnotherWay;
            this.MoveAroundForTargetOneSideAnotherWay_timer = time;
            this.MoveAroundForTargetOneSideAnotherWay_toPos = MyAI.getAroundForTargetOneSideAnotherWay(this.attack_target, base.transform, away_dist, angle);
        }
        /// <summary>
        /// Unlike MoveAwayForTarget, arriving within 0.2 ends the mode in the same frame.
        /// </summary>
        private void UpdateMoveAroundForTargetOneSideAnotherWay() {
            this.MoveAroundForTargetOneSideAnotherWay_timer -= Time.deltaTime;
            if (this.MoveAroundForTargetOneSideAnotherWay_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }
            if (this.monsterAnim.move()) {
                Vector2 moveDiff = Vector2.zero;
                moveDiff.x = this.MoveAroundForTargetOneSideAnotherWay_toPos.x - base.transform.position.x;
                moveDiff.y = this.MoveAroundForTargetOneSideAnotherWay_toPos.y - base.transform.position.y;
                moveDiff = moveDiff.normalized * this.monster.MoveSpeed;
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                if (this.diff_x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }
                if (MyMath.Distance(this.MoveAroundForTargetOneSideAnotherWay_toPos, base.transform.position) < 0.2f) {
                    this.m_moveType = MonsterAI.MonsterMoveType.None;
                }
            }
        }

        /// <summary>
        /// No default angle here, so callers must supply one.
        /// </summary>
        protected void beginMoveAroundForTargetAnotherSide(float time, float away_dist, float angle) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.MoveAroundForTargetAnotherSide) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.MoveAroundForTargetAnotherSide;
            this.MoveAroundForTargetAnotherSide_timer = time;
            this.MoveAroundForTargetAnotherSide_toPos = MyAI.getAroundForTargetAnotherSide(this.attack_target, base.transform, away_dist, angle);
        }
        /// <summary>
        /// Same arrival rule as UpdateMoveAroundForTargetOneSideAnotherWay: ending within 0.2 or on
        /// timer.
        /// </summary>
        private void UpdateMoveAroundForTargetAnotherSide() {
            this.MoveAroundForTargetAnotherSide_timer -= Time.deltaTime;
            if (this.MoveAroundForTargetAnotherSide_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }
            if (this.monsterAnim.move()) {
                Vector2 moveDiff = Vector2.zero;
                moveDiff.x = this.MoveAroundForTargetAnotherSide_toPos.x - base.transform.position.x;
                moveDiff.y = this.MoveAroundForTargetAnotherSide_toPos.y - base.transform.position.y;
                moveDiff = moveDiff.normalized * this.monster.MoveSpeed;
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                if (this.diff_x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }
                if (MyMath.Distance(this.MoveAroundForTargetAnotherSide_toPos, base.transform.position) < 0.2f) {
                    this.m_moveType = MonsterAI.MonsterMoveType.None;
                }
            }
        }

        /// <summary>
        /// Stores the distances that UpdateMoveToAround passes to MyAI on every frame.
        /// </summary>
        protected void beginMoveToAround(float time, float awayDist, float otherInterval) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.MoveToAround) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.MoveToAround;
            this.MoveToAround_timer = time;
            this.MoveToAround_awayDist = awayDist;
            this.MoveToAround_otherInterval = otherInterval;
        }
        /// <summary>
        /// The step is recomputed from the current positions each frame, and the mode ends only on
        /// its timer.
        /// </summary>
        private void UpdateMoveToAround() {
            this.MoveToAround_timer -= Time.deltaTime;
            if (this.MoveToAround_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }
            if (this.monsterAnim.move()) {
                Vector2 moveDiff = (Vector2)MyAI.moveToAround(this.attack_target, base.transform, this.monster.MoveSpeed, this.MoveToAround_awayDist, this.MoveToAround_otherInterval);
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                if (this.diff_x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }
            }
        }

        /// <summary>
        /// Only a duration is stored; the step comes from MyAI on every frame.
        /// </summary>
        protected void beginMoveAwayTargetXAwayYNear(float time) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.MoveAwayTargetXAwayYNear) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.MoveAwayTargetXAwayYNear;
            this.MoveAwayTargetXAwayYNear_timer = time;
        }
        /// <summary>
        /// There is no arrival check, so the monster keeps moving away until the timer runs out.
        /// </summary>
        private void UpdateMoveAwayTargetXAwayYNear() {
            this.MoveAwayTargetXAwayYNear_timer -= Time.deltaTime;
            if (this.MoveAwayTargetXAwayYNear_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
            }
            if (this.monsterAnim.move()) {
                Vector2 moveDiff = (Vector2)MyAI.moveAwayTarget(this.attack_target, base.transform, this.monster.MoveSpeed);
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                if (this.diff_x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }
            }
        }

        /// <summary>
        /// time is the total budget. distNotAdjustDir is the horizontal gap under which aiming
        /// freezes, and forwardTime is the new budget once the monster passes the target. stopTime
        /// is the final slide phase, and camber scales vertical aim.
        /// </summary>
        protected void beginRunToTargetAndForward(float time, float run_speed_factor, float distNotAdjustDir, float forwardTime = 1f, float stopTime = 0.5f, float camber = 3f) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.RunToTargetAndForward) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.RunToTargetAndForward;

            this.RunToTargetAndForward_needAdjustRunDir = true;
            this.RunToTargetAndForward_isForward = false;
            this.RunToTargetAndForward_timer = time;
            this.RunToTargetAndForward_runSpeedFactor = run_speed_factor;
            this.RunToTargetAndForward_distNotAdjustRunDir = distNotAdjustDir;
            this.RunToTargetAndForward_forwardTime = forwardTime;
            this.RunToTargetAndForward_stopTime = stopTime;
            this.RunToTargetAndForward_camber = camber;
        }

        /// <summary>
        /// Unlike most modes, expiry returns at once, and any hit reaction cancels the charge.
        /// </summary>
        private void UpdateRunToTargetAndForward() {
            this.RunToTargetAndForward_timer -= Time.deltaTime;
            if (this.RunToTargetAndForward_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
                return;
            }
            if (this.monsterAnim.isBeAttacked()) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
                return;
            }

            bool anim_run_rest = false;
            // Before stopTime remains, it runs with the run animation; in the last stopTime
            // seconds it plays idle but keeps sliding.
            if (this.RunToTargetAndForward_timer > this.RunToTargetAndForward_stopTime) {
                anim_run_rest = this.monsterAnim.run();
            }else {
                this.monsterAnim.idle();
                anim_run_rest = true;
            }

            if (anim_run_rest) {
                // Re-aims every frame until the gap first drops below the freeze distance; the
                // frame that freezes it still takes one last aim.
                if (this.RunToTargetAndForward_needAdjustRunDir) {
                    if (this.diff_x_abs < this.RunToTargetAndForward_distNotAdjustRunDir) {
                        this.RunToTargetAndForward_needAdjustRunDir = false;
                    }
                    this.RunToTargetAndForward_runDir = attack_target.localPosition - base.transform.localPosition;
                    // For an offset of (4, 1) and camber 3, this gives (4, 3), which normalizes to
                    // (0.8, 0.6).
                    this.RunToTargetAndForward_runDir.y *= this.RunToTargetAndForward_camber;
                    this.RunToTargetAndForward_runDir = RunToTargetAndForward_runDir.normalized;
                }
                Vector2 moveDiff = RunToTargetAndForward_runDir * this.monster.MoveSpeed * this.RunToTargetAndForward_runSpeedFactor;
                // Linear slow-down: with 0.25 s left of a 0.5 s stop phase, the step is halved.
                // Smoke then comes five times as fast, jittered ±1 in x and ±0.3 in y.
                if (this.RunToTargetAndForward_timer < this.RunToTargetAndForward_stopTime) {
                    moveDiff *= RunToTargetAndForward_timer / RunToTargetAndForward_stopTime;
                    this.runToTargetYPrefered_smokeTimer -= Time.deltaTime * 5;
                    if (this.runToTargetYPrefered_smokeTimer < 0f) {
                        this.runToTargetYPrefered_smokeTimer = UnityEngine.Random.Range(0.2f, 0.4f);
                        Vector3 pos = base.transform.localPosition;
                        pos.x += UnityEngine.Random.Range(-1f, 1f);
                        pos.y += UnityEngine.Random.Range(-0.3f, 0.3f);
                        this.monster.BornSmoke(pos);
                    }
                }
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                // A step pointing against the facing requests a turn. Otherwise, the first time
                // the target falls behind the facing, the charge has overshot: the timer is reset
                // to forwardTime. With forwardTime 1 and stopTime 0.5, that is 0.5 s more running,
                // then a 0.5 s slide.
                if (moveDiff.x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }else {
                    if (!this.RunToTargetAndForward_isForward) {
                        if (this.diff_x * (float)this.monster.getDir() < 0f) {
                            this.RunToTargetAndForward_isForward = true;
                            this.RunToTargetAndForward_timer = this.RunToTargetAndForward_forwardTime;
                        }
                    }
                }
                this.runToTargetYPrefered_smokeTimer -= Time.deltaTime;
                if (this.runToTargetYPrefered_smokeTimer < 0f) {
                    this.runToTargetYPrefered_smokeTimer = UnityEngine.Random.Range(0.2f, 0.4f);
                    this.monster.BornSmoke(base.transform.position);
                }
            }
        }

        
        /// <summary>
        /// Same parameters as beginRunToTargetAndForward; it also arms a 0.5 s back-off phase that
        /// runs before the charge.
        /// </summary>
        protected void beginRunToTargetAndForwardUnStopable(float time, float run_speed_factor, float distNotAdjustDir, float forwardTime = 1f, float stopTime = 0.5f, float camber = 3f) {
            if (this.m_moveType == MonsterAI.MonsterMoveType.RunToTargetAndForwardUnStopable) {
                return;
            }
            this.m_moveType = MonsterAI.MonsterMoveType.RunToTargetAndForwardUnStopable;

            this.RunToTargetAndForwardUnStopable_needAdjustRunDir = true;
            this.RunToTargetAndForwardUnStopable_isForward = false;
            this.RunToTargetAndForwardUnStopable_timer = time;
            this.RunToTargetAndForwardUnStopable_runSpeedFactor = run_speed_factor;
            this.RunToTargetAndForwardUnStopable_distNotAdjustRunDir = distNotAdjustDir;
            this.RunToTargetAndForwardUnStopable_forwardTime = forwardTime;
            this.RunToTargetAndForwardUnStopable_stopTime = stopTime;
            this.RunToTargetAndForwardUnStopable_camber = camber;
            this.RunToTargetAndForwardUnStopable_back_timer = 0.5f;
        }

        /// <summary>
        /// Identical to UpdateRunToTargetAndForward except for the opening back-off, which counts
        /// against the same overall timer.
        /// </summary>
        private void UpdateRunToTargetAndForwardUnStopable() {
            this.RunToTargetAndForwardUnStopable_timer -= Time.deltaTime;
            if (this.RunToTargetAndForwardUnStopable_timer < 0f) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
                return;
            }
            if (this.monsterAnim.isBeAttacked()) {
                this.m_moveType = MonsterAI.MonsterMoveType.None;
                return;
            }

            bool anim_run_rest = false;
            if (this.RunToTargetAndForwardUnStopable_timer > this.RunToTargetAndForwardUnStopable_stopTime) {
                anim_run_rest = this.monsterAnim.run();
            }else {
                this.monsterAnim.idle();
                anim_run_rest = true;
            }

            if (anim_run_rest) {
                // 后退一段距离
                if (this.RunToTargetAndForwardUnStopable_back_timer > 0f) {
                    this.RunToTargetAndForwardUnStopable_back_timer -= Time.deltaTime;
                    // Backs away horizontally (x negated) while closing in vertically (y scaled by
                    // camber). The step is runSpeedFactor × back_timer / 0.5, with no MoveSpeed
                    // term. For example, a factor of 2 with 0.25 s left gives a step of length 1,
                    // fading linearly to 0.
                    Vector2 backDir = attack_target.position - base.transform.position;
                    backDir.y *= this.RunToTargetAndForwardUnStopable_camber;
                    backDir.x *= -1f;
                    backDir = backDir.normalized;
                    backDir *= this.RunToTargetAndForwardUnStopable_runSpeedFactor * this.RunToTargetAndForwardUnStopable_back_timer / 0.5f;
                    this.monster.moveHandler.offset_x += backDir.x;
                    this.monster.moveHandler.offset_y += backDir.y;
                    this.runToTargetYPrefered_smokeTimer -= Time.deltaTime;
                    if (this.runToTargetYPrefered_smokeTimer < 0f) {
                        this.runToTargetYPrefered_smokeTimer = UnityEngine.Random.Range(0.2f, 0.4f);
                        this.monster.BornSmoke(base.transform.position);
                    }
                    // No forward step is taken during the back-off frames.
                    return;
                }

                if (this.RunToTargetAndForwardUnStopable_needAdjustRunDir) {
                    if (this.diff_x_abs < this.RunToTargetAndForwardUnStopable_distNotAdjustRunDir) {
                        this.RunToTargetAndForwardUnStopable_needAdjustRunDir = false;
                    }
                    this.RunToTargetAndForwardUnStopable_runDir = attack_target.localPosition - base.transform.localPosition;
                    this.RunToTargetAndForwardUnStopable_runDir.y *= this.RunToTargetAndForwardUnStopable_camber;
                    this.RunToTargetAndForwardUnStopable_runDir = RunToTargetAndForwardUnStopable_runDir.normalized;
                }
                Vector2 moveDiff = RunToTargetAndForwardUnStopable_runDir * this.monster.MoveSpeed * this.RunToTargetAndForwardUnStopable_runSpeedFactor;
                if (this.RunToTargetAndForwardUnStopable_timer < this.RunToTargetAndForwardUnStopable_stopTime) {
                    moveDiff *= RunToTargetAndForwardUnStopable_timer / RunToTargetAndForwardUnStopable_stopTime;
                    this.runToTargetYPrefered_smokeTimer -= Time.deltaTime * 5;
                    if (this.runToTargetYPrefered_smokeTimer < 0f) {
                        this.runToTargetYPrefered_smokeTimer = UnityEngine.Random.Range(0.2f, 0.4f);
                        Vector3 pos = base.transform.localPosition;
                        pos.x += UnityEngine.Random.Range(-1f, 1f);
                        pos.y += UnityEngine.Random.Range(-0.3f, 0.3f);
                        this.monster.BornSmoke(pos);
                    }
                }
                this.monster.moveHandler.offset_x += moveDiff.x;
                this.monster.moveHandler.offset_y += moveDiff.y;
                if (moveDiff.x * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }else {
                    if (!this.RunToTargetAndForwardUnStopable_isForward) {
                        if (this.diff_x * (float)this.monster.getDir() < 0f) {
                            this.RunToTargetAndForwardUnStopable_isForward = true;
                            this.RunToTargetAndForwardUnStopable_timer = this.RunToTargetAndForwardUnStopable_forwardTime;
                        }
                    }
                }
                this.runToTargetYPrefered_smokeTimer -= Time.deltaTime;
                if (this.runToTargetYPrefered_smokeTimer < 0f) {
                    this.runToTargetYPrefered_smokeTimer = UnityEngine.Random.Range(0.2f, 0.4f);
                    this.monster.BornSmoke(base.transform.position);
                }
            }
        }

        /// <summary>
        /// The attack timer counts every frame, even during attack animations, and raises doAttack
        /// on expiry. The skill timer is paused while doSkill is true. Intervals are Range(8, 12),
        /// that is 8..11, /10 × the rate.
        /// </summary>
        protected virtual void attack() {
            this.attack_timer -= Time.deltaTime;
            if (this.attack_timer < 0f) {
                this.attack_timer = (float)UnityEngine.Random.Range(8, 12) * this.attack_rate / 10f;
                this.doAttack = true;
            }
            if (!this.doSkill) {
                this.skill_timer -= Time.deltaTime;
                if (this.skill_timer < 0f) {
                    this.skill_timer = (float)UnityEngine.Random.Range(8, 12) * this.skill_rate / 10f;
                    this.doSkill = true;
                }
            }
        }
        /// <summary>
        /// Cycles idle, then move, then a reroll frame. It assigns the handler offsets instead of
        /// adding to them, as the modes do. A move frame whose offset points against the facing
        /// requests a turn.
        /// </summary>
        protected virtual void notFoundTarget() {
            if (this.notFound_idle_time > 0f) {
                this.notFound_idle_time -= Time.deltaTime;
                this.monsterAnim.idle();
                return;
            }
            if (this.notFound_move_time > 0f) {
                this.notFound_move_time -= Time.deltaTime;
                if (this.monsterAnim.move()) {
                    // For example, a direction of 1.57 rad gives cos ≈ 0 and sin ≈ 1, so the
                    // wander step is almost straight up at MoveSpeed.
                    this.monster.moveHandler.offset_x = this.monster.MoveSpeed * Mathf.Cos(this.notFound_move_dir);
                    this.monster.moveHandler.offset_y = this.monster.MoveSpeed * Mathf.Sin(this.notFound_move_dir);
                    if (this.monster.moveHandler.offset_x * (float)this.monster.getDir() < 0f) {
                        this.monster.moveHandler.needTurn = true;
                        return;
                    }
                }
            }
            else {
                // The reroll frame itself does not move. Later idles last 3 to 7 s, since Range(3,
                // 8) excludes 8, and moves last 1 to 3 s.
                this.notFound_idle_time = (float)UnityEngine.Random.Range(3, 8);
                this.notFound_move_time = (float)UnityEngine.Random.Range(1, 4);
                this.notFound_move_dir = (float)UnityEngine.Random.Range(0, 314) / 100f;
                if (UnityEngine.Random.Range(0, 2) == 0) {
                    this.notFound_move_dir *= -1f;
                }
            }
        }

        /// <summary>
        /// Sets only the transform; attack_target_creature follows at the next target refresh in
        /// Update.
        /// </summary>
        public void setAttackTarget(Transform attack_t) {
            this.attack_target = attack_t;
        }
        public Transform getAttackTarget() {
            return this.attack_target;
        }

        /// <summary>
        /// Compares local x positions and requests a turn when the target is on the side the
        /// monster is not facing.
        /// </summary>
        public void turnToTarget() {
            if (this.attack_target != null) {
                if ((this.attack_target.localPosition.x - base.transform.localPosition.x) * (float)this.monster.getDir() < 0f) {
                    this.monster.moveHandler.needTurn = true;
                }
            }
        }

        /// <summary>
        /// After the delay, the monster is reparented under the current stage's other_layer.
        /// </summary>
        protected IEnumerator toOtherLayer(float delayTime) {
            yield return new WaitForSeconds(delayTime);
            base.transform.parent = this.ddSystem.stageCtrl.cur_stage.other_layer;
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        protected virtual void BeAttackedManyTimes() {
        }

        [DoNotRename]
        private void correctDashFontSpeed() {
            // Lowers the dash speed so the dash covers 1.5× the target distance over its duration,
            // and never raises it. For example, a distance of 4 with a duration of 0.5 gives 12; a
            // current speed of 15 becomes 12 and is sent to other clients by RPC.
            float temp_speed = this.dist_2_target * 1.5f / this.monster.dashFront_duration;
            if (temp_speed < this.monster.dashFront_speed) {
                this.monster.dashFront_speed = temp_speed;
                base.photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, new object[] { this.monster.dashFront_speed });
            }
        }

        /// <summary>
        /// Runs only on the master client, and only for a live monster that has not fallen, is not
        /// a boss, can move and has its AI enabled. It spawns the networked animal and 0.3 s later
        /// resets this monster's animation.
        /// </summary>
        public void becomeAnimals(AnimalType animalType) {
            if (!PhotonNetwork.IsMasterClient) {
                return;
            }
            if (null == this.monster) {
                return;
            }
            if (!this.monster.IsAlive) {
                return;
            }
            if (this.monster.IsFellDown) {
                return;
            }
            if (this.monster.m_isBoss) {
                return;
            }
            if (this.monster.MoveSpeed == 0f) {
                return;
            }
            if (!base.enabled) {
                // 为了防止一群怪物变成一个动物
                return;
            }

            // Any enum value without a mapping yields null, and then nothing is spawned.
            var animalPrefabName = animalType switch {
                AnimalType.Dog => this.ddSystem.prefabsInNet.monster_dog_prefab_name,
                AnimalType.Frog => this.ddSystem.prefabsInNet.monster_frog_prefab_name,
                _ => null
            };
            if(animalPrefabName != null)
            {
                EntityToken entityToken = new EntityToken();
                // The token carries this monster's view ID into the spawned animal's instantiation
                // data.
                entityToken.sync_view_id = base.photonView.ViewID;

                // The animal is created at a fixed point and moved onto the monster's position on
                // the next line.
                GameObject animal = PunGameLobbyCtrl.InstantiateMasterObject(
                    animalPrefabName,
                    new Vector3(50, 50, 0),
                    Quaternion.identity,
                    0,
                    entityToken.data);
                animal.transform.position = transform.position;
                StartCoroutine(DelayChangeToMonster());
            }
        }

        /// <summary>
        /// After 0.3 s, if still alive, an AI_Gargoyle is put back into its unactivated animation.
        /// Any other monster idles, jumps halfway into the idle clip and runs the
        /// AnimalChangeToMonsterInit hook.
        /// </summary>
        private IEnumerator DelayChangeToMonster() {
            yield return new WaitForSeconds(0.3f);
            if (this.monster.IsAlive) {
                // 没出状态会卡a
                if (this is AI_Gargoyle) {
                    this.monsterAnim.unactivated();
                }
                else {
                    this.monsterAnim.idle();
                    monsterAnim.animator.Play("idle", 0, 0.5f);
                    this.AnimalChangeToMonsterInit();
                }
            }
        }
        
        /// <summary>
        /// Empty hook for subclasses, called from DelayChangeToMonster.
        /// </summary>
        protected virtual void AnimalChangeToMonsterInit() {
        }

        /// <summary>
        /// Reuses the startup-delay gate in Update. The default of int max seconds halts the AI
        /// indefinitely, until resumeAI is called.
        /// </summary>
        public void stopAI(float stopTime = 2147483647f) {
            this.delay_ai_timer = stopTime;
        }
        /// <summary>
        /// resumeAI(0) resumes on the next frame without setting needResetDir. A positive value
        /// waits that long and then sets needResetDir, as at startup.
        /// </summary>
        public void resumeAI(float delay_timer = 0) {
            this.delay_ai_timer = delay_timer;
        }

        /// <summary>
        /// null == this uses Unity's overloaded equality, so a destroyed component returns early.
        /// Only MonsterBeAttackedBefore events whose injurer is this monster's transform reach the
        /// hook.
        /// </summary>
        public void onNotify(ObEvent obEvent) {
            if (null == obEvent.obj || null == this) {
                return;
            }
            if (obEvent.type == ObEventType.MonsterBeAttackedBefore) {
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                if (attackInfo.injurer == base.transform) {
                    this.monsterBeAttackedBefore(attackInfo);
                }
            }
        }
        /// <summary>
        /// Unsubscribes from MonsterBeAttackedSub so onNotify stops receiving its events.
        /// </summary>
        public void ClearSelfFromSub() {
            MonsterBeAttackedSub.Instance.removeObserver(this);
        }

        protected virtual void attackCollided() {}
        protected virtual void monsterBeAttackedBefore(AttackInfo attackInfo) {}
        /// <summary>
        /// Makes the monster visible to IsHiding again, and plays the born animation only if the
        /// base layer has a "born" state.
        /// </summary>
        public virtual void StartBorn() {
            isHiding = false;
            if (monsterAnim.animator.HasState(0, Animator.StringToHash("Base Layer.born"))) {
                monsterAnim.born();
            }
        }
        public virtual void StartHiding() {
            isHiding = true;
        }
        
        /// <summary>
        /// Writes flags, timers, the first movement modes' state and the attack timers under keys
        /// named after the fields. The target itself is not written; RestoreState reassigns one.
        /// </summary>
        public virtual void SetSaveState(TorritroStateObject saveDict)
        {            
            saveDict.SetAttribute("needNotFoundTargetMove", this.needNotFoundTargetMove);
            saveDict.SetAttribute("m_isSoulErosion", this.m_isSoulErosion);
            saveDict.SetAttribute("reset_target_time", this.reset_target_time);
            saveDict.SetAttribute("reset_target_timer", this.reset_target_timer);
            saveDict.SetAttribute("delay_ai_timer", this.delay_ai_timer);
            
            saveDict.SetAttribute("isHiding", this.isHiding);
            saveDict.SetAttribute("isTargetDieResetDelay", this.isTargetDieResetDelay);
            saveDict.SetAttribute("isDiscover", this.isDiscover);
            saveDict.SetAttribute("isResetTargetOnPVP", this.isResetTargetOnPVP);
            saveDict.SetAttribute("isTargetMuzzy", this.isTargetMuzzy);
            saveDict.SetAttribute("lastFrameTargetPos", this.lastFrameTargetPos);
            saveDict.SetAttribute("TargetMuzzyTimer", this.TargetMuzzyTimer);
            saveDict.SetAttribute("isNeedAtkAfterHardValue", this.isNeedAtkAfterHardValue);

            
            saveDict.SetAttribute("findpath_timer", this.findpath_timer);
            
            saveDict.SetAttribute("blockMove_timer", this.blockMove_timer);
            // The Vector2 is widened to Vector3 with z = 0 for storage.
            saveDict.SetAttribute("blockMove_moveDiff", (Vector3)this.blockMove_moveDiff);
            // Enums are stored as their int values and cast back on restore.
            saveDict.SetAttribute("blockMove_target_dir_in_y", (int)this.blockMove_target_dir_in_y);
            saveDict.SetAttribute("blockMove_target_dir_in_x", (int)this.blockMove_target_dir_in_x);
            saveDict.SetAttribute("blockMove_moveDiffTimer", this.blockMove_moveDiffTimer);

            saveDict.SetAttribute("moveAway_timer", this.moveAway_timer);
            saveDict.SetAttribute("moveAway_to_pos", this.moveAway_to_pos);

            saveDict.SetAttribute("rest_timer", this.rest_timer);

            saveDict.SetAttribute("attack_rate", this.attack_rate);
            saveDict.SetAttribute("attack_timer", this.attack_timer);
            
            saveDict.SetAttribute("skill_rate", this.skill_rate);
            saveDict.SetAttribute("skill_timer", this.skill_timer);

            saveDict.SetAttribute("doAttack", this.doAttack);
            saveDict.SetAttribute("doSkill", this.doSkill);


            saveDict.SetAttribute("notFound_idle_time", this.notFound_idle_time);
            saveDict.SetAttribute("notFound_move_time", this.notFound_move_time);
            saveDict.SetAttribute("notFound_move_dir", this.notFound_move_dir);

            saveDict.SetAttribute("m_moveType", (int)this.m_moveType);

            // Records the object's hierarchy path, and below, the key from GetKey, both passed
            // through a Utility conversion first.
            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(this.gameObject, true, false)));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(this.GetKey()));
        }

        public virtual void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
        }

        /// <summary>
        /// Reads back the keys SetSaveState wrote, in the same groups.
        /// </summary>
        public virtual void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("needNotFoundTargetMove", out this.needNotFoundTargetMove);
            saveDict.TryGetAttribute("m_isSoulErosion", out this.m_isSoulErosion);
            saveDict.TryGetAttribute("reset_target_time", out this.reset_target_time);
            saveDict.TryGetAttribute("reset_target_timer", out this.reset_target_timer);
            saveDict.TryGetAttribute("delay_ai_timer", out this.delay_ai_timer);
            
            saveDict.TryGetAttribute("isHiding", out this.isHiding);
            saveDict.TryGetAttribute("isTargetDieResetDelay", out this.isTargetDieResetDelay);
            // Forced off whatever was saved, because the coroutine that would clear it does not
            // survive a restore; otherwise no new delay could start.
            this.isTargetDieResetDelay = false;
            saveDict.TryGetAttribute("isDiscover", out this.isDiscover);
            saveDict.TryGetAttribute("isResetTargetOnPVP", out this.isResetTargetOnPVP);
            saveDict.TryGetAttribute("isTargetMuzzy", out this.isTargetMuzzy);
            saveDict.TryGetAttribute("lastFrameTargetPos", ref this.lastFrameTargetPos);
            saveDict.TryGetAttribute("TargetMuzzyTimer", out this.TargetMuzzyTimer);
            saveDict.TryGetAttribute("isNeedAtkAfterHardValue", out this.isNeedAtkAfterHardValue);
            

            saveDict.TryGetAttribute("findpath_timer", out this.findpath_timer);

            saveDict.TryGetAttribute("blockMove_timer", out this.blockMove_timer);
            Vector3 moveDiffValue = default;
            // Read as Vector3 and narrowed back to Vector2, dropping z.
            saveDict.TryGetAttribute("blockMove_moveDiff", ref moveDiffValue);
            this.blockMove_moveDiff = moveDiffValue;
            
            int intValue;
            saveDict.TryGetAttribute("blockMove_target_dir_in_y", out intValue);
            this.blockMove_target_dir_in_y = (DIR)intValue;
            saveDict.TryGetAttribute("blockMove_target_dir_in_x", out intValue);
            this.blockMove_target_dir_in_x = (DIR)intValue;

            saveDict.TryGetAttribute("blockMove_moveDiffTimer", out this.blockMove_moveDiffTimer);

            saveDict.TryGetAttribute("moveAway_timer", out this.moveAway_timer);
            saveDict.TryGetAttribute("moveAway_to_pos", ref this.moveAway_to_pos);

            saveDict.TryGetAttribute("rest_timer", out this.rest_timer);


            saveDict.TryGetAttribute("attack_rate", out this.attack_rate);
            saveDict.TryGetAttribute("attack_timer", out this.attack_timer);
            
            saveDict.TryGetAttribute("skill_rate", out this.skill_rate);
            saveDict.TryGetAttribute("skill_timer", out this.skill_timer);

            saveDict.TryGetAttribute("doAttack", out this.doAttack);
            saveDict.TryGetAttribute("doAttack", out this.doAttack);
            saveDict.TryGetAttribute("doSkill", out this.doSkill);


            saveDict.TryGetAttribute("notFound_idle_time", out this.notFound_idle_time);
            saveDict.TryGetAttribute("notFound_move_time", out this.notFound_move_time);
            saveDict.TryGetAttribute("notFound_move_dir", out this.notFound_move_dir);
            
            saveDict.TryGetAttribute("m_moveType", out intValue);
            // The int is cast straight back to the enum, so the restored mode resumes on the next
            // move() call.
            this.m_moveType = (MonsterAI.MonsterMoveType)intValue;
            // The target becomes the first entry in the hero list, transform and creature
            // together, but only when that list exists and is non-empty.
            if (this.ddSystem && this.ddSystem.heros != null && this.ddSystem.heros.Count > 0)
            {
                this.attack_target = this.ddSystem.heros[0].transform;
                this.attack_target_creature = this.ddSystem.heros[0];
            }
        }

        /// <summary>
        /// Returns the GameObject this AI lives on.
        /// </summary>
        public GameObject GetRootObject()
        {
            return this.gameObject;
        }

        /// <summary>
        /// Key built from the object's hierarchy path; it passes different flags to
        /// GetGameObjectPath than the "path" attribute saved in SetSaveState.
        /// </summary>
        public string GetKey()
        {
            return Utility.GetGameObjectPath(this.gameObject, true, true);
        }
    }
}

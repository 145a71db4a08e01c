/*
 * Runs a two-phase boss enemy. On the master client, Update drives a state machine (Ready, Rest,
 * Battle, Rampage, Run) that moves the boss over a grid of points inside the LB_corner–RT_corner
 * rectangle. It fires an attack or skill when that action's cooldown has run out and a randomly
 * drawn live hero falls inside its distance band. Animation events call back into the class to
 * spawn falling rocks, meteors, explosions and flames; a shared seed keeps the rock and meteor
 * positions the same on every client. Below half HP the boss plays its death animation, and an RPC
 * then swaps in the phase-2 animator, speed and action data. Timers, flags and dash state are
 * written to a save object and read back from it.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using DrareRix;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace Solvenex
{
    public class AI_Boss_Red_Dragon : BossAI
    {
        // Global
        private DDSystem _ddSystem;
        private Monster _monster;
        private MonsterAnim _monsterAnim;
        private DamageInfo _damageInfo;
        private Animator _animator;
        private BodyCollideDetector _bodyCollideDetector;
        private Extra_DamageObject _extraDamageObject;
        /// <summary>
        /// Lower-left and upper-right corners of the arena. Start fills _move_points_list with a
        /// point at each unit step from LB_corner up to RT_corner, getSuitMoveP falls back to their
        /// midpoint, and arena-wide falling rocks land between them.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;      
        private enum Red_Dragon_State
        {
            Ready,
            Rest,
            Battle,
            Rampage,
            Run
        }
        /// <summary>
        /// Current AI state. Update branches on it once per frame on the master client, and it
        /// stays Ready until a hero comes near or the boss is hurt.
        /// </summary>
        private Red_Dragon_State _state = Red_Dragon_State.Ready;
        /// <summary>
        /// Seconds left in the current state, counted down by the active branch. FlushAttackCD
        /// raises it to at least 1 whenever an action starts, so an attack near the end of a state
        /// keeps that state running for another second.
        /// </summary>
        private float _state_timer;
        private bool _isStartAI;
        private bool _isBossDied;
        /// <summary>
        /// Candidate destinations for battle movement, built once in Start; getSuitMoveP draws from
        /// it at random.
        /// </summary>
        private List<Vector2> _move_points_list;
        /// <summary>
        /// Live heroes, rebuilt once per second by UpdateAtkTargetList; every action draws its
        /// target from this list at random.
        /// </summary>
        private List<Creature> _attack_target_list;
        /// <summary>
        /// Live heroes plus the other live monsters, never this boss; only the phase-2 skillA push
        /// walks this list.
        /// </summary>
        private List<Creature> _all_creatures_list;
        // Start Anim
        private bool isHadStatAnim;
        // Move
        private Transform move_target;
        private float reset_move_target_timer;
        private Vector2 move_2_p;
        private bool isNeedResetMoveP;
        private bool isMoveToP;
        private bool isMoveAway;
        private float moveAway_timer;
        // normal attack 0
        private float _attack0_timer;
        private float _attack0_interval;
        private Transform _attack0_target;
        // normal attack 1
        private float _attack1_timer;
        private float _attack1_interval;
        private Transform _attack1_target;
        /// <summary>
        /// Only this object's Animator controller is used: it becomes the boss's controller in
        /// phase 2, and UpdateRampage compares against it to tell whether that swap has already
        /// happened.
        /// </summary>
        [SerializeField] private GameObject m_change_object;
        [SerializeField] private float m_moveSpeedPhase2;
        [SerializeField] private List<MonsterData.ActionData> m_actionsPhase2;
        [SerializeField] private GameObject m_fallRock;
        /// <summary>
        /// Shares of falling rocks dropped around a hero and around the boss; the rest land
        /// anywhere in the arena. With the defaults, a roll under 0.2 targets a hero, a roll
        /// between 0.2 and 0.5 the boss, and a higher roll the arena.
        /// </summary>
        [SerializeField] private float m_player_around_rate=0.2f;
        [SerializeField] private float m_boss_around_rate=0.3f;
        [SerializeField] private GameObject m_meteor;
        [SerializeField] private GameObject m_explode;
        [SerializeField] private GameObject m_anger_gas;
        [SerializeField] private GameObject m_fall_explode;
        // fall rock positions are synced by seed
        private int AnimEvtFallRock_seed;
        /// <summary>
        /// Number of rocks dropped from the current seed, 0 to 9. Each rock seeds Random with seed
        /// + index * 10; after the tenth rock the index wraps to 0 and the seed is read again.
        /// </summary>
        private int AnimEvtFallRock_index;
        private float m_other_rate;
        // normal attack 2
        private float _attack2_timer;
        private float _attack2_interval;
        private Transform _attack2_target;
        // normal attack 3
        private float _attack3_timer;
        private float _attack3_interval;
        private Transform _attack3_target;
        // ------ Skill A
        private float _skillA_timer;
        private float _skillA_interval;
        private Transform _skillA_target;
        // ------ Skill B
        private float _skillB_timer;
        private float _skillB_interval;
        private Transform _skillB_target;
        // ------ Skill C ignition flame
        private float _skillC_timer;
        private float _skillC_interval;
        private bool _is_skillC;
        private Transform _skillC_target;
        /// <summary>
        /// NightmareFlame scatters its flames around this object's position.
        /// </summary>
        public GameObject ignition_fire_halo;
        private Vector3 last_burn_p;
        /// <summary>
        /// Fixed damage of each Nightmare flame; it does not depend on the boss's attack stat.
        /// </summary>
        private int ignition_fire_damage = 10;
        // ------ Run
        private float _run_timer;
        private float _run_interval;
        private bool doDashAtk;
        private Transform _run_target;
        // ------ Jump back
        private float _jump_timer;
        private float _jump_interval;
        private Transform _jump_target;
        // Change
        private bool _isPhase2;
        // attack state
        private float reset_target_list_timer;
        /// <summary>
        /// Dash speed ramp and direction shared by the attack2, skillA and skillC movement in
        /// UpdateAttackingMove; skillA also sets a first direction when it fires.
        /// </summary>
        private float flyDash_speed_factor;
        private Vector2 flyDash_dir;
        private float isNeedCheck_knockedDown;
        /// <summary>
        /// Caches components from this object and its "noumenon" children, builds the movement grid
        /// and primes every cooldown. Update reads _monster and _ddSystem without null checks, so
        /// this must run before it.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            // Share of rocks that fall neither around a hero nor around the boss, clamped at 0.
            // With 0.2 and 0.3 it is 0.5; with 0.6 and 0.5 it would be -0.1, so it becomes 0.
            m_other_rate=1-m_player_around_rate - m_boss_around_rate ;
            if(m_other_rate<0)
            {
                m_other_rate = 0;
            }
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            _monster = GetComponent<Monster>();
            _monsterAnim = GetComponent<MonsterAnim>();

            _bodyCollideDetector = transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            _extraDamageObject = GetComponent<Extra_DamageObject>();
            _damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            _animator = GetComponent<Animator>();
            _animator.CrossFade("born", 0.1f);
            _move_points_list = new List<Vector2>();
            // Steps from LB_corner in units of 1 while inside RT_corner. LB (-2,-1) and RT (2,1)
            // give 5 × 3 = 15 points. A span that is not a whole number leaves out the far edge: x
            // from 0 to 2.5 gives 0, 1 and 2.
            for (float i = LB_corner.x; i <= RT_corner.x; ++i)
            {
                for (float j = LB_corner.y; j <= RT_corner.y; ++j)
                {
                    _move_points_list.Add(new Vector2(i, j));
                }
            }
            _attack_target_list = new List<Creature>();
            _all_creatures_list = new List<Creature>();
            // Skill CD
            _attack0_interval = 8.0f;
            _attack1_interval = 5.0f;
            _attack2_interval = 7.0f;
            _attack3_interval = 5.0f;
            _skillA_interval = 15.0f;
            _skillB_interval = 5.0f;
            _skillC_interval = 30.0f;
            _jump_interval = 5.0f;
            _run_interval = 5.0f;
            // Random first timers in [0, interval) stagger the opening moves. They are drawn
            // before the CD_Interval scaling below, so only the later cooldowns use the scaled
            // intervals.
            _attack0_timer = Random.Range(0.0f, _attack0_interval);
            _attack1_timer = Random.Range(0.0f, _attack1_interval);
            _attack2_timer = Random.Range(0.0f, _attack2_interval);
            _attack3_timer = Random.Range(0.0f, _attack3_interval);
            _skillA_timer = Random.Range(0.0f, _skillA_interval);
            _skillB_timer = Random.Range(0.0f, _skillB_interval);
            _skillC_timer = Random.Range(0.0f, _skillC_interval);
            _jump_timer = Random.Range(0.0f, _jump_interval);
            _run_timer = Random.Range(0.0f, _run_interval);
            // need modify const value
            _attack0_interval *= GameSettingMgr.singleton.CD_Interval;
            _attack1_interval *= GameSettingMgr.singleton.CD_Interval;
            _attack2_interval *= GameSettingMgr.singleton.CD_Interval;
            _attack3_interval *= GameSettingMgr.singleton.CD_Interval;
            _skillA_interval *= GameSettingMgr.singleton.CD_Interval;
            _skillB_interval *= GameSettingMgr.singleton.CD_Interval;
            _skillC_interval *= GameSettingMgr.singleton.CD_Interval;
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                _attack0_interval *= 0.8f;
            }
            #region HOT_FIX
            Start_HotFix();
            #endregion
        }

        #region HOT_FIX
        private void Start_HotFix()
        {
        }
        #endregion
        /// <summary>
        /// Per-frame AI; the order of the early returns matters. Death cleanup runs on every
        /// client. Everything after the master-client check (the delay, the state machine, the
        /// target list and the dash movement) runs only on the master, which reaches the other
        /// clients through animations and RPCs.
        /// </summary>
        private void Update()
        {
            if (!_isStartAI)
            {
                return;
            }
            if (!photonView.isActived)
            {
                return;
            }
            if (_isBossDied)
            {
                return;
            }
            // First frame after HP runs out: marks the boss dead so this branch runs only once,
            // lets the others-out detector switch off after 5 s, turns off the shadow collider and
            // makes each hero reset its facing.
            if (!_monster.IsAlive)
            {
                _isBossDied = true;
                // clear others
                OthersOut_MoveCollideDetector othersOut_detector = GetComponentInChildren<OthersOut_MoveCollideDetector>();
                if (othersOut_detector != null)
                {
                    othersOut_detector.DisableDelay(5.0f);
                }
                if (_monster.ShadowCollider != null)
                {
                    _monster.ShadowCollider.enabled = false;
                }
                foreach (Hero hero in _ddSystem.heros)
                {
                    if (hero != null)
                    {
                        hero.moveHandler.needResetDir = true;
                    }
                }
                return;
            }
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }
            // delay_ai_timer belongs to the base class. While it is positive the AI is paused, and
            // on the frame it runs out the boss is told to reset its direction.
            if (delay_ai_timer > 0.0f)
            {
                delay_ai_timer -= Time.deltaTime;
                if (delay_ai_timer <= 0.0f)
                {
                    _monster.moveHandler.needResetDir = true;
                }
                return;
            }
            if (_ddSystem.isHerosDie())
            {
                return;
            }
            // Runs on each master frame before the state branch, whether or not an action fires.
            UpdateDamageInfoDebuff();
            // In phase 1 below half HP (for example 499 of 1000), the state is forced to Rest
            // every frame and UpdateRampage drives the phase change. The Rest branch below
            // therefore also runs this frame, and its timer stays frozen while the die animation
            // plays.
            if (_isPhase2 == false)
            {
                if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp * 0.5f)
                {
                    _state = Red_Dragon_State.Rest;
                    // 激昂状态
                    UpdateRampage();
                }
            }
            // Ready switches to Battle, with 3 to 10 s on the clock, once any hero is within 12
            // units horizontally or the boss has lost any HP.
            if (_state == Red_Dragon_State.Ready)
            {
                foreach (Hero hero in _ddSystem.heros)
                {
                    if (Mathf.Abs(hero.transform.position.x - transform.position.x) < 12.0f)
                    {
                        _state = Red_Dragon_State.Battle;
                        _state_timer = Random.Range(3.0f, 10.0f);
                    }
                }
                if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
                {
                    _state = Red_Dragon_State.Battle;
                    _state_timer = Random.Range(3.0f, 10.0f);
                }
            }
            else if (_state == Red_Dragon_State.Rest)
            {
                // Rest keeps the boss idle but still lets attacks 0 to 3 and jump back fire. When
                // the timer expires it picks the next state: below half HP, Run if Random.value is
                // above 0.7 (about 30%) and Rampage otherwise; at or above half HP, Battle.
                _monsterAnim.idle();
                UpdateNormalAttack0();
                UpdateNormalAttack1();
                UpdateNormalAttack2();
                UpdateNormalAttack3();
                UpdateJumpBack();
                if (_monsterAnim.isNotInState("die"))
                {
                    _state_timer -= Time.deltaTime;
                    if (_state_timer < 0.0f)
                    {
                        _state_timer = Random.Range(3.0f, 8.0f);
                        if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp * 0.5f)
                        {
                            _state = Random.value > 0.7f ? Red_Dragon_State.Run : Red_Dragon_State.Rampage;
                        }
                        else
                        {
                            _state = Red_Dragon_State.Battle;
                        }
                    }
                }
            }
            else if (_state == Red_Dragon_State.Battle)
            {
                // Battle moves the boss and allows attacks 0 to 3, skills A and B and jump back;
                // when its timer runs out, the boss rests for 0.5 to 1.5 s.
                UpdateBattleMove();
                UpdateNormalAttack0();
                UpdateNormalAttack1();
                UpdateNormalAttack2();
                UpdateNormalAttack3();
                UpdateSkillA();
                UpdateSkillB();
                UpdateJumpBack();
                _state_timer -= Time.deltaTime;
                if (_state_timer < 0.0f)
                {
                    _state = Red_Dragon_State.Rest;
                    _state_timer = Random.Range(0.5f, 1.5f);
                }
            }
            else if (_state == Red_Dragon_State.Rampage)
            {
                // Rampage replaces skillA with skillC and rests for 0.5 to 2 s afterwards.
                UpdateBattleMove();
                UpdateNormalAttack0();
                UpdateNormalAttack1();
                UpdateNormalAttack2();
                UpdateNormalAttack3();
                UpdateSkillB();
                UpdateSkillC();
                UpdateJumpBack();
                _state_timer -= Time.deltaTime;
                if (_state_timer < 0.0f)
                {
                    _state = Red_Dragon_State.Rest;
                    _state_timer = Random.Range(0.5f, 2.0f);
                }
            }
            else if (_state == Red_Dragon_State.Run)
            {
                // Run chases the hero farthest from the boss, picked again each frame.
                // UpdateRunToTarget also counts _state_timer down, so in this state the timer
                // drops by two frame deltas per frame.
                _run_target = MyAI.getFarthestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform);// get roll target
                UpdateRunToTarget();
                UpdateRun();
                _state_timer -= Time.deltaTime;
                if (_state_timer < 0.0f)
                {
                    _state = Red_Dragon_State.Rest;
                    _state_timer = Random.Range(0.5f, 2.0f);
                }
            }
            // Both calls run after the branch in every state, so the target lists stay current and
            // dash or push movement still applies during Rest.
            UpdateAtkTargetList();
            UpdateAttackingMove();
            #region HOT_FIX
            Update_HotFix();
            #endregion
        }

        #region HOT_FIX
        private void Update_HotFix()
        {
        }
        #endregion
        /// <summary>
        /// Marks that the intro has played, then shakes the camera and joystick 0.5 s later. The
        /// coroutine is started by name so that StopPainting can stop it by the same name.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            isHadStatAnim = true;
            StartCoroutine("StartAnimProcess");
        }
        IEnumerator StartAnimProcess()
        {
            yield return new WaitForSeconds(0.5f);
            _ddSystem.camCtrl.Shake(0.5f, 0.05f);
            _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
        }
        /// <summary>
        /// Cancels a pending intro shake. If StartAnim never ran, it plays the birth animation and
        /// shakes the camera and joystick right away.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            StopCoroutine("StartAnimProcess");
            if (!isHadStatAnim)
            {
                _monsterAnim.born();
                _ddSystem.camCtrl.Shake(0.5f, 0.05f);
                _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
            }
        }
        /// <summary>
        /// Turns the AI on 0.5 s after the intro ends; until then Update returns at once.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            StartCoroutine(DelayStartAI());
        }
        IEnumerator DelayStartAI()
        {
            yield return new WaitForSeconds(0.5f);
            _isStartAI = true;
        }
        // use rpc die
        public override void BossDie()
        {
            base.BossDie();
            _monster.die();
        }
        IEnumerator BossDie_Process()
        {
            yield return new WaitForSeconds(2.0f);
        }
        /// <summary>
        /// Death handling on the local client: turns off the shadow collider and has each hero
        /// reset its facing, like the cleanup Update does when it first sees the boss dead.
        /// </summary>
        protected override void OnEventBossDieOnLocal()
        {
            base.OnEventBossDieOnLocal();
            // destroy boss shadow
            _monster.ShadowCollider.enabled = false;
            foreach (Hero hero in _ddSystem.heros)
            {
                hero.moveHandler.needResetDir = true;
            }
        }
        /// <summary>
        /// Battle movement, all in moveHandler offsets. The vertical part of each heading is
        /// weighted before normalizing, so the boss lines up on the target's row sooner than it
        /// closes the horizontal gap.
        /// </summary>
        void UpdateBattleMove()
        {
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0.0f || move_target == null)
            {
                // At the periodic reselect, a target that has died is dropped so that a new one is
                // picked below.
                if (reset_move_target_timer < 0.0f && move_target != null)
                {
                    Creature s_c = move_target.GetComponent<Creature>();
                    if (s_c != null)
                    {
                        if (!s_c.IsAlive)
                        {
                            move_target = null;
                        }
                    }
                }
                reset_move_target_timer = Random.Range(1.0f, 3.0f);
                // With no target, take the nearest hero. Otherwise switch to a random hero within
                // 8 units, and keep the current one if none is found.
                if (move_target == null)
                {
                    move_target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
                else
                {
                    Transform s_t = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 8.0f);
                    if (s_t != null)
                    {
                        move_target = s_t;
                    }
                }
            }
            if (move_target == null)
            {
                return;
            }
            // A pending reset picks a new point 3 to 8 units from the target and more than 4 from
            // the boss, or the arena centre if sampling fails.
            if (isNeedResetMoveP)
            {
                isNeedResetMoveP = false;
                isMoveToP = true;
                move_2_p = getSuitMoveP(move_target, 8.0f, 4.0f);
            }
            // Movement is applied only on frames where _monsterAnim.move() returns true.
            if (_monsterAnim.move())
            {
                if (isMoveToP)
                {
                    // The y offset is weighted ×4: an offset of (4, 1) becomes (4, 4), a 45°
                    // heading at 1.2× move speed. The point counts as reached within 0.2 by
                    // DistanceYHalf.
                    Vector2 s_m = move_2_p - (Vector2)transform.position;
                    s_m.y *= 4;
                    s_m = s_m.normalized * _monster.MoveSpeed * 1.2f;
                    _monster.moveHandler.offset_x = s_m.x;
                    _monster.moveHandler.offset_y = s_m.y;
                    // turn?
                    if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0.0f)
                    {
                        _monster.moveHandler.needTurn = true;
                    }
                    // check if reached (and reset target)
                    if (MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
                    {
                        isMoveToP = false;
                    }
                } 
                else 
                {
                    float s_d = MyMath.DistanceYHalf(move_target.position, transform.position);
                    float s_ax = Mathf.Abs(move_target.position.x - transform.position.x);
                    float s_ay = Mathf.Abs(move_target.position.y - transform.position.y);
                    if (isMoveAway)
                    {
                        // Backing off mirrors the x direction away from the target while y still
                        // moves toward its row (weighted ×3), at 1.3× speed. When moveAway_timer
                        // expires the boss drops to Rest: 0.5 to 1.5 s from Battle, 0.5 to 0.8 s
                        // from Rampage.
                        Vector2 s_m = move_target.position - transform.position;
                        s_m.x *= -1;
                        s_m.y *= 3;
                        s_m = s_m.normalized * _monster.MoveSpeed * 1.3f;
                        _monster.moveHandler.offset_x = s_m.x;
                        _monster.moveHandler.offset_y = s_m.y;
                        // turn?
                        if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0.0f)
                        {
                            _monster.moveHandler.needTurn = true;
                        }
                        moveAway_timer -= Time.deltaTime;
                        if (moveAway_timer < 0.0f)
                        {
                            isMoveAway = false;
                            if (_state == Red_Dragon_State.Battle)
                            {
                                _state_timer = Random.Range(0.5f, 1.5f);
                            }
                            else if (_state == Red_Dragon_State.Rampage)
                            {
                                _state_timer = Random.Range(0.5f, 0.8f);
                            }
                            _state = Red_Dragon_State.Rest;
                        }
                    }
                    else
                    {
                        // Closing in uses normal move speed, with y weighted ×4.
                        Vector2 s_m = move_target.position - transform.position;
                        s_m.y *= 4;
                        s_m = s_m.normalized * _monster.MoveSpeed;
                        _monster.moveHandler.offset_x = s_m.x;
                        _monster.moveHandler.offset_y = s_m.y;
                        // turn?
                        if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0.0f)
                        {
                            _monster.moveHandler.needTurn = true;
                        }
                        // check if reached (and reset target)
                        if (s_d < 3.0f || s_ax < s_ay)
                        {
                            // Reached means within 3 units, or the target is more above or below
                            // than beside. Random.Range(0, 10) < 4 then gives a 40% chance of
                            // heading to a new point and a 60% chance of backing off for 0.5 to
                            // 1.5 s.
                            if (Random.Range(0, 10) < 4)
                            {
                                isNeedResetMoveP = true;
                                isMoveAway = false;
                            }
                            else
                            {
                                isMoveAway = true;
                                moveAway_timer = Random.Range(0.5f, 1.5f);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Run movement. The run ends (back to Rest) when there is no target, when the timer
        /// expires, when the target is behind the boss or when a hit-reaction animation is playing.
        /// Timer expiry does not return, so movement is still applied on that frame.
        /// </summary>
        void UpdateRunToTarget()
        {
            if (_run_target == null)
            {
                _state = Red_Dragon_State.Rest;
                _state_timer = 1.0f;
                return;
            }
            _state_timer -= Time.deltaTime;
            if (_state_timer < 0.0f)
            {
                _state = Red_Dragon_State.Rest;
                _state_timer = Random.Range(1.0f, 2.0f);
            }
            // A target behind the facing direction ends the run instead of turning the boss, so a
            // run only goes forward.
            if ((_run_target.position.x - transform.position.x) * _monster.getDir() < 0.0f)
            {
                _state = Red_Dragon_State.Rest;
                _state_timer = Random.Range(1.0f, 2.0f);
                return;
            }
            // move speed trend to target
            if (_monsterAnim.run())
            {
                Vector3 s_m = _run_target.position - transform.position;
                s_m.y *= 3;
                // When blocked to the left or right and more than 1 unit from y = 0, the vertical
                // part is replaced by ±4 toward y = 0 before normalizing. At y = -2 it becomes +4.
                // The result moves at 1.5× speed.
                if (!_monster.moveHandler.canLeft || !_monster.moveHandler.canRight)
                {
                    if (transform.position.y < -1.0f)
                    {
                        s_m.y = 4.0f;
                    } else if (transform.position.y > 1.0f)
                    {
                        s_m.y = -4.0f;
                    }
                }
                s_m = s_m.normalized * _monster.MoveSpeed * 1.5f;
                _monster.moveHandler.offset_x = s_m.x;
                _monster.moveHandler.offset_y = s_m.y;
                // turn?
                if (s_m.x * _monster.getDir() < 0.0f)
                {
                    _monster.moveHandler.needTurn = true;
                }
            }
            // Being hit or knocked down cancels the run.
            if (!_monsterAnim.isNotInState("beAttackedA") || !_monsterAnim.isNotInState("beAttackedB") || !_monsterAnim.isNotInState("beKnockedDown"))
            {
                _state = Red_Dragon_State.Rest;
                _state_timer = Random.Range(1.0f, 2.0f);
            }
        }
        /// <summary>
        /// 获取适合走向的目标
        /// </summary>
        /// <param name="target"></param>
        /// <param name="away_2_target_max"></param>
        /// <param name="away_2_self_min"></param>
        /// <returns></returns>
        Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            // Draws up to 10 random grid points. The first that lies between 3 and
            // away_2_target_max from the target, farther than away_2_self_min from the boss, and
            // more beside than above or below the target wins. If all ten fail, the arena centre
            // is returned; for example, LB (-10,-3) and RT (10,3) give (0,0).
            Vector2 s_p = new Vector2((LB_corner.x + RT_corner.x) / 2.0f, (LB_corner.y + RT_corner.y) / 2.0f);
            for (int i = 0; i < 10; ++i)
            {
                int s_i = Random.Range(0, _move_points_list.Count);
                Vector2 s_vp = _move_points_list[s_i];
                float s_d = MyMath.DistanceYHalf(target.position, s_vp);
                float s_d2 = MyMath.DistanceYHalf(transform.position, s_vp);
                float s_dx = Mathf.Abs(target.position.x - s_vp.x);
                float s_dy = Mathf.Abs(target.position.y - s_vp.y);
                if (s_d < away_2_target_max && s_d > 3.0f && s_d2 > away_2_self_min && s_dx > s_dy)
                {
                    return s_vp;
                }
            }
            return s_p;
        }
        /// <summary>
        /// Cooldown-gated attack on a random live target 4 to 8 units away horizontally and under
        /// 0.4 vertically. While the timer is at or below zero, it draws one target per frame; if
        /// that target is out of range, nothing happens and the next frame draws again. On use, the
        /// other actions are held for at least 1 s and this one restarts at 0.8 to 1.2 × interval,
        /// which is 6.4 to 9.6 s for an 8 s interval.
        /// </summary>
        void UpdateNormalAttack0()
        {
            if (_attack0_timer > 0.0f)
            {
                _attack0_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            int s_i = Random.Range(0, _attack_target_list.Count);
            Creature s_c = _attack_target_list[s_i];
            if (s_c == null || !s_c.IsAlive)
            {
                return;
            }
            float s_dx = Mathf.Abs(s_c.transform.position.x - transform.position.x);
            float s_dy = Mathf.Abs(s_c.transform.position.y - transform.position.y);
            if (s_dx >4.0f && s_dx < 8.0f && s_dy < 0.4f)
            {
                FlushAttackCD();
                _attack0_timer = _attack0_interval * Random.Range(0.8f, 1.2f);
                // turn to target
                TurnToTransform(s_c.transform);
                _monsterAnim.attack0();
                _attack0_target = s_c.transform;
            }
        }
        /// <summary>
        /// Same pattern as attack0 for a nearer band: 1 to 4 units horizontally, under 1.2
        /// vertically.
        /// </summary>
        void UpdateNormalAttack1()
        {
            if (_attack1_timer > 0.0f)
            {
                _attack1_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            int s_i = Random.Range(0, _attack_target_list.Count);
            Creature s_c = _attack_target_list[s_i];
            if (s_c == null || !s_c.IsAlive)
            {
                return;
            }
            float s_dx = Mathf.Abs(s_c.transform.position.x - transform.position.x);
            float s_dy = Mathf.Abs(s_c.transform.position.y - transform.position.y);
            if (s_dx > 1.0f && s_dx < 4.0f && s_dy < 1.2f)
            {
                FlushAttackCD();
                _attack1_timer = _attack1_interval * Random.Range(0.8f, 1.2f);
                // turn to target
                TurnToTransform(s_c.transform);
                _monsterAnim.attack1();
                _attack1_target = s_c.transform;
            }
        }
        /// <summary>
        /// Animation event that spawns the fall-explosion effect 0.1 units above the boss.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        void AnimEvtFallExplode()
        {
            StartCoroutine(AnimEvtFallExplode_Process());
        }
        /// <summary>
        /// Plays the effect's own particle system and that of each direct child, then detaches the
        /// effect and destroys it after 3 s.
        /// </summary>
        IEnumerator AnimEvtFallExplode_Process()
        {
            GameObject s_e_o = GameObject.Instantiate(m_fall_explode);
            s_e_o.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            s_e_o.transform.position = transform.position + new Vector3(0.0f, 0.1f, 0.0f);
            s_e_o.GetComponent<ParticleSystem>().Play();
            for (int i = 0; i < s_e_o.transform.childCount; ++i)
            {
                s_e_o.transform.GetChild(i).GetComponent<ParticleSystem>().Play();
            }
            yield return new WaitForSeconds(3.0f);
            s_e_o.transform.parent = null;
            Destroy(s_e_o);
        }
        /// <summary>
        /// Animation events that ring the boss with four explosions: a tight cross (±2.5 in x, ±0.7
        /// in y), four corners (±2.5, ±1) and a wide cross (±4 in x, +1.83 and -1.8 in y).
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        void AnimEvtSummonSurroundedExplosion()
        {
            List<Vector2> s_ps = new List<Vector2>();
            s_ps.Add(transform.position + new Vector3(0.0f, 0.7f));
            s_ps.Add(transform.position + new Vector3(0.0f, -0.7f));
            s_ps.Add(transform.position + new Vector3(-2.5f, 0.0f));
            s_ps.Add(transform.position + new Vector3(2.5f, 0.0f));
            foreach (Vector2 s_p in s_ps)
            {
                SummonFire(s_p);
            }
        }
        [OPS.Obfuscator.Attribute.DoNotRename]
        void AnimEvtSummonSurroundedExplosion2()
        {
            List<Vector2> s_ps = new List<Vector2>();
            s_ps.Add(transform.position + new Vector3(2.5f, 1.0f));
            s_ps.Add(transform.position + new Vector3(-2.5f, 1.0f));
            s_ps.Add(transform.position + new Vector3(2.5f, -1.0f));
            s_ps.Add(transform.position + new Vector3(-2.5f, -1.0f));
            foreach (Vector2 s_p in s_ps)
            {
                SummonFire(s_p);
            }
        }
        [OPS.Obfuscator.Attribute.DoNotRename]
        void AnimEvtSummonSurroundedExplosion3()
        {
            List<Vector2> s_ps = new List<Vector2>();
            s_ps.Add(transform.position + new Vector3(0.0f, 1.83f));
            s_ps.Add(transform.position + new Vector3(0.0f, -1.8f));
            s_ps.Add(transform.position + new Vector3(-4.0f, 0.0f));
            s_ps.Add(transform.position + new Vector3(4.0f, 0.0f));
            foreach (Vector2 s_p in s_ps)
            {
                SummonFire(s_p);
            }
        }
        /// <summary>
        /// Spawns one explosion at pos under the stage's temporary layer, with damage equal to the
        /// boss's current attack stat, and starts its "explode" animation.
        /// </summary>
        public void SummonFire(Vector2 pos)
        {
            GameObject s_o = GameObject.Instantiate(m_explode);
            s_o.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            s_o.transform.position = pos;
            s_o.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = _monster.propertiesInspector.attack;
            s_o.GetComponent<Animator>().Play("explode");
        }
        /// <summary>
        /// Animation event for one falling rock. The global Random state is saved first and
        /// restored at the end, so random draws elsewhere are not shifted. For example, seed 100 at
        /// index 3 seeds Random with 130.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        void AnimEvtFallRock()
        {
            Vector2 s_p = transform.position;
            if (AnimEvtFallRock_index == 0)
            {
                AnimEvtFallRock_seed = _monster.Sync_Seed;
            }
            Random.State s_rs = Random.state;
            Random.InitState(AnimEvtFallRock_seed + AnimEvtFallRock_index * 10);
            float s_rd = Random.value;
            AnimEvtFallRock_index += 1;
            // The order of draws (roll, then hero pick, then offsets) must stay the same on every
            // client, or the seeded positions diverge.
            if (s_rd < m_player_around_rate)
            {
                Transform s_ct = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(Random.Range(0, _ddSystem.stageCtrl.cur_stage.hero_layer.childCount));
                s_p.x = s_ct.transform.position.x + Random.Range(-3.0f, 3.0f);
                s_p.y = s_ct.transform.position.y + Random.Range(-1.5f, 1.5f);
            }
            else if (s_rd > m_player_around_rate && s_rd < m_player_around_rate + m_boss_around_rate)
            {
                s_p.x = transform.position.x + Random.Range(-1.5f, 1.5f);
                s_p.y = transform.position.y + Random.Range(-2.0f, 1.0f);
            }
            else
            {
                // Arena-wide drop: random coordinates between the corners, truncated toward zero
                // to whole units.
                s_p.x = (int)Random.Range(LB_corner.x, RT_corner.x);
                s_p.y = (int)Random.Range(LB_corner.y, RT_corner.y);
            }
            // After ten rocks the index wraps to 0. Only the owner draws a new Sync_Seed, taken
            // from the still-seeded generator, and every client reads Sync_Seed again at index 0.
            if (_monster.IsOwner && AnimEvtFallRock_index >= 10)
            {
                _monster.Sync_Seed = Random.Range(int.MinValue + 1, int.MaxValue - 1);
                AnimEvtFallRock_index = 0;
            }
            else if (AnimEvtFallRock_index >= 10)
            {
                AnimEvtFallRock_index = 0;
            }
            Random.state = s_rs;
            StartCoroutine(FallRock_Process(s_p));
        }
        /// <summary>
        /// Spawns the rock at born_p as enemy damage equal to the boss's attack and starts its
        /// "activate" animation.
        /// </summary>
        IEnumerator FallRock_Process(Vector2 born_p)
        {
            GameObject s_o = GameObject.Instantiate(m_fallRock);
            s_o.transform.Find("noumenon/damageObject").tag = "eDamage_collider";
            s_o.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            s_o.transform.position = born_p;
            DamageInfo s_di = s_o.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            s_di.damage = _monster.propertiesInspector.attack;
            s_o.GetComponent<Animator>().Play("activate");
            s_di.attacker_team_type = Creature.TeamType.Enemy;
            yield return new WaitForEndOfFrame();
        }
        /// <summary>
        /// attack2 band: 2.5 to 5 units horizontally, under 0.4 vertically. While its animation
        /// plays, UpdateDamageInfoDebuff adds burning and UpdateAttackingMove pulls the boss
        /// backward.
        /// </summary>
        void UpdateNormalAttack2()
        {
            if (_attack2_timer > 0.0f)
            {
                _attack2_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            int s_i = Random.Range(0, _attack_target_list.Count);
            Creature s_c = _attack_target_list[s_i];
            if (s_c == null || !s_c.IsAlive)
            {
                return;
            }
            float s_dx = Mathf.Abs(s_c.transform.position.x - transform.position.x);
            float s_dy = Mathf.Abs(s_c.transform.position.y - transform.position.y);
            if (s_dx > 2.5f && s_dx < 5.0f && s_dy < 0.4f)
            {
                FlushAttackCD();
                _attack2_timer = _attack2_interval * Random.Range(0.8f, 1.2f);
                // turn to target
                TurnToTransform(s_c.transform);
                _monsterAnim.attack2();
                _attack2_target = s_c.transform;
            }
        }
        /// <summary>
        /// Keeps a Burned debuff on the body's damage object only while attack2 is the current
        /// animation state. The null check creates it once per stretch of attack2, and any other
        /// state clears it. Its strength is damage / 6 + 1, so damage 30 gives 6.
        /// </summary>
        void UpdateDamageInfoDebuff()
        {
            int s_aHash = _monsterAnim.cur_stateInfo.fullPathHash;
            if (s_aHash == Animator.StringToHash("Base Layer.attack2"))
            {
                if (_damageInfo.debuff_obj == null)
                {
                    _damageInfo.debuff_obj = Debuff.DebuffInfo.GetDebuffInfoByType(Debuff.DebuffType.Burned, _damageInfo.damage / 6 + 1, -1.0f, -1.0f);
                }
            }
            else
            {
                _damageInfo.debuff_obj = null;
            }
        }
        /// <summary>
        /// attack3 band, the nearest one: 0.5 to 2.5 units horizontally, under 0.4 vertically.
        /// </summary>
        void UpdateNormalAttack3()
        {
            if (_attack3_timer > 0.0f)
            {
                _attack3_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            int s_i = Random.Range(0, _attack_target_list.Count);
            Creature s_c = _attack_target_list[s_i];
            if (s_c == null || !s_c.IsAlive)
            {
                return;
            }
            float s_dx = Mathf.Abs(s_c.transform.position.x - transform.position.x);
            float s_dy = Mathf.Abs(s_c.transform.position.y - transform.position.y);
            if (s_dx > 0.5f && s_dx < 2.5f && s_dy < 0.4f)
            {
                FlushAttackCD();
                _attack3_timer = _attack3_interval * Random.Range(0.8f, 1.2f);
                // turn to target
                TurnToTransform(s_c.transform);
                _monsterAnim.attack3();
                _attack3_target = s_c.transform;
            }
        }
        /// <summary>
        /// skillA is a long dash for targets 6 to 10 units away horizontally and under 3
        /// vertically. It points flyDash_dir at the target and clears move-to-point and move-away,
        /// so battle movement starts fresh after the dash. UpdateAttackingMove drives the dash
        /// itself.
        /// </summary>
        void UpdateSkillA()
        {
            if (_skillA_timer > 0.0f)
            {
                _skillA_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            int s_i = Random.Range(0, _attack_target_list.Count);
            Creature s_c = _attack_target_list[s_i];
            if (s_c == null || !s_c.IsAlive)
            {
                return;
            }
            float s_dx = Mathf.Abs(s_c.transform.position.x - transform.position.x);
            float s_dy = Mathf.Abs(s_c.transform.position.y - transform.position.y);
            if (s_dx > 6.0f && s_dx < 10.0f && s_dy < 3.0f)
            {
                FlushAttackCD();
                _skillA_timer = _skillA_interval * Random.Range(0.8f, 1.2f);
                // turn to target
                TurnToTransform(s_c.transform);
                _animator.CrossFade("Base Layer.skillA", 0.1f);
                _skillA_target = s_c.transform;
                flyDash_dir = (_skillA_target.transform.position - transform.position).normalized;
                isMoveToP = false;
                isMoveAway = false;
            }
        }
        /// <summary>
        /// skillB band: 2 to 4 units horizontally, under 0.6 vertically; it only crossfades to the
        /// skillB state.
        /// </summary>
        void UpdateSkillB()
        {
            if (_skillB_timer > 0.0f)
            {
                _skillB_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            int s_i = Random.Range(0, _attack_target_list.Count);
            Creature s_c = _attack_target_list[s_i];
            if (s_c == null || !s_c.IsAlive)
            {
                return;
            }
            float s_dx = Mathf.Abs(s_c.transform.position.x - transform.position.x);
            float s_dy = Mathf.Abs(s_c.transform.position.y - transform.position.y);
            if (s_dx > 2.0f && s_dx < 4.0f && s_dy < 0.6f)
            {
                FlushAttackCD();
                _skillB_timer = _skillB_interval * Random.Range(0.8f, 1.2f);
                // turn to target
                TurnToTransform(s_c.transform);
                _animator.CrossFade("Base Layer.skillB", 0.1f);
                _skillB_target = s_c.transform;
            }
        }
        /// <summary>
        /// skillC first plays "discover" with _is_skillC set, and the AnimEvtIsInSkillC event then
        /// moves on to "skill". Band: 4 to 10 units horizontally, under 3 vertically.
        /// </summary>
        void UpdateSkillC()
        {
            if (_skillC_timer > 0.0f)
            {
                _skillC_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            int s_i = Random.Range(0, _attack_target_list.Count);
            Creature s_c = _attack_target_list[s_i];
            if (s_c == null || !s_c.IsAlive)
            {
                return;
            }
            float s_dx = Mathf.Abs(s_c.transform.position.x - transform.position.x);
            float s_dy = Mathf.Abs(s_c.transform.position.y - transform.position.y);
            if (s_dx > 4.0f && s_dx < 10.0f && s_dy < 3.0f)
            {
                // need anim event
                _is_skillC = true;
                FlushAttackCD();
                _skillC_timer = _skillC_interval * Random.Range(0.8f, 1.2f);
                _skillC_target = s_c.transform;
                // turn to target
                TurnToTransform(s_c.transform);
                _animator.CrossFade("Base Layer.discover", 0.1f);
            }
        }
        /// <summary>
        /// Animation event for one meteor, 2.5 to 5.5 units ahead of the boss and within ±2.5
        /// vertically, drawn from the shared Sync_Seed. Only the owner draws a new seed, and the
        /// global Random state is restored afterwards. Coordinates are truncated to whole units, so
        /// 7.8 becomes 7.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        protected void AnimEvtSummonMeteor()
        {
            Vector2 s_p = transform.position;
            Random.State s_rs = Random.state;
            Random.InitState(_monster.Sync_Seed);
            s_p.x = transform.position.x + Random.Range(2.5f, 5.5f)*_monster.getDir();
            s_p.y = transform.position.y + Random.Range(-2.5f, 2.5f);
            if (_monster.IsOwner)
            {
                _monster.Sync_Seed = Random.Range(int.MinValue + 1, int.MaxValue - 1);
            }
            Random.state = s_rs;
            SummonMeteor((int)s_p.x, (int)s_p.y);
        }
        /// <summary>
        /// Same as above but centred on a random hero, with whole-unit offsets within ±3 vertically
        /// and ±5 horizontally. The y offset is drawn before the x offset; swapping them would move
        /// the spot for a given seed.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        protected void AnimEvtSummonMeteor_AroundPlayer()
        {
            Vector2 s_p = transform.position;
            Random.State s_rs = Random.state;
            Random.InitState(_monster.Sync_Seed);
            Transform s_vt = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(Random.Range(0, _ddSystem.stageCtrl.cur_stage.hero_layer.childCount));
            s_p.y = s_vt.position.y + (int)Random.Range(-3.0f, 3.0f);
            s_p.x = s_vt.position.x + (int)Random.Range(-5.0f, 5.0f);
            if (_monster.IsOwner)
            {
                _monster.Sync_Seed = Random.Range(int.MinValue + 1, int.MaxValue - 1);
            }
            Random.state = s_rs;
            SummonMeteor((int)s_p.x, (int)s_p.y);
        }
        /// <summary>
        /// Spawns the meteor 5 units behind the given point along the boss's facing and turns it
        /// the same way. Facing right (dir 1) with x = 10, it starts at x = 5. It deals the boss's
        /// attack as enemy damage.
        /// </summary>
        protected void SummonMeteor(int x, int y)
        {
            // move target point to left/right
            Vector2 s_p = new Vector2(x, y);
            int s_dir = _monster.getDir();
            s_p.x -= 5 * s_dir;
            GameObject s_obj = GameObject.Instantiate(m_meteor);
            s_obj.GetComponent<Entity>().changeDir(s_dir);
            s_obj.transform.position = s_p;
            s_obj.transform.Find("noumenon/damageObject").tag = "eDamage_collider";
            s_obj.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            DamageInfo s_damageInfo = s_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            s_damageInfo.damage = _monster.propertiesInspector.attack;
            s_obj.GetComponent<Animator>().Play("activate");
            s_damageInfo.attacker_team_type = Creature.TeamType.Enemy;
        }
        // don't need sync, local is ok
        [OPS.Obfuscator.Attribute.DoNotRename]
        void NightmareFlame()
        {
            // Only on Nightmare: places five "ignition_fire" effects from the effects manager
            // around the halo, each 0.02 lower in y and dealing the fixed ignition_fire_damage as
            // enemy damage.
            if (GameDifficultyMode.getSingleton().Mode != GameDifficultyMode.DifficultyMode.Nightmare)
            {
                return;
            }
            Vector3[] s_ps = new Vector3[5];
            GameObject[] s_objs = new GameObject[5];
            for (int i = 0; i < s_ps.Length; ++i)
            {
                s_ps[i] = ignition_fire_halo.transform.position + new Vector3(Random.Range(-1, 1), Random.Range(-0.5f, 0.5f), 0.0f);
                s_ps[i].y -= 0.02f;
                s_objs[i] = _ddSystem.effectsMgr.getEffectByName("ignition_fire");
                s_objs[i].transform.position = s_ps[i];
                DamageInfo s_di = s_objs[i].transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                s_di.damage = ignition_fire_damage;
                s_di.tag = "eDamage_collider";
                s_di.attacker_team_type = Creature.TeamType.Enemy;
            }
        }
        /// <summary>
        /// Run-state action. Once off cooldown, a target 5 to 10 units away horizontally and under
        /// 3 vertically starts the run animation.
        /// </summary>
        void UpdateRun()
        {
            if (_run_timer > 0.0f)
            {
                _run_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            int s_i = Random.Range(0, _attack_target_list.Count);
            Creature s_c = _attack_target_list[s_i];
            if (s_c == null || !s_c.IsAlive)
            {
                return;
            }
            float s_dx = Mathf.Abs(s_c.transform.position.x - transform.position.x);
            float s_dy = Mathf.Abs(s_c.transform.position.y - transform.position.y);
            if (s_dx > 5.0f && s_dx < 10.0f && s_dy < 3.0f)
            {
                FlushAttackCD();
                _run_timer = _run_interval * Random.Range(0.8f, 1.2f);
                // turn to target
                TurnToTransform(s_c.transform);
                _monsterAnim.run();
                _run_target = s_c.transform;
            }
            // Separately from the cooldown branch, while the run animation plays: if the target
            // drawn this frame is 2.5 to 5 units away horizontally and under 1 vertically, the run
            // turns into a dash attack and Run ends with 1 to 2 s of Rest.
            if (!_monsterAnim.isNotInState("run"))
            {
                float s_dx2 = Mathf.Abs(s_c.transform.position.x - transform.position.x);
                float s_dy2 = Mathf.Abs(s_c.transform.position.y - transform.position.y);
                if (s_dx2 > 2.5f && s_dx2 < 5.0f && s_dy2 < 1.0f)
                {
                    _monsterAnim.dashAttack();
                    _state = Red_Dragon_State.Rest;
                    _state_timer = Random.Range(1.0f, 2.0f);
                }
            }
        }
        /// <summary>
        /// Animation event: dash-attacks if _run_target is 2 to 4 units away horizontally and under
        /// 0.5 vertically, and keeps running otherwise.
        /// </summary>
        void AnimEvtRunOrDashAttack()
        {
            float s_dx = Mathf.Abs(_run_target.position.x - transform.position.x);
            float s_dy = Mathf.Abs(_run_target.position.y - transform.position.y);
            if (s_dx < 4.0f && s_dx > 2.0f && s_dy < 0.5f)
            {
                StartCoroutine(PlayDashAttack());
            } 
            else 
            {
                StartCoroutine(PlayRunAnim());
            }
        }
        IEnumerator PlayRunAnim()
        {
            _monsterAnim.run();
            yield return new WaitForEndOfFrame();
        }
        IEnumerator PlayDashAttack()
        {
            _monsterAnim.dashAttack();
            yield return new WaitForEndOfFrame();
        }
        /// <summary>
        /// Jump back fires for a target 2 to 4 units away horizontally and under 0.6 vertically. It
        /// uses the "discover" animation like skillC but does not set _is_skillC, so
        /// AnimEvtIsInSkillC leaves that animation as it is.
        /// </summary>
        void UpdateJumpBack()
        {
            if (_jump_timer > 0.0f)
            {
                _jump_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            int s_i = Random.Range(0, _attack_target_list.Count);
            Creature s_c = _attack_target_list[s_i];
            if (s_c == null || !s_c.IsAlive)
            {
                return;
            }
            float s_dx = Mathf.Abs(s_c.transform.position.x - transform.position.x);
            float s_dy = Mathf.Abs(s_c.transform.position.y - transform.position.y);
            if (s_dx > 2.0f && s_dx < 4.0f && s_dy < 0.6f)
            {
                FlushAttackCD();
                _jump_timer = _jump_interval * Random.Range(0.8f, 1.2f);
                // turn to target
                TurnToTransform(s_c.transform);
                _animator.CrossFade("Base Layer.discover", 0.1f);
                _jump_target = s_c.transform;
            }
        }
        /// <summary>
        /// Animation event inside "discover": moves on to "skill" only when skillC started the
        /// animation, and clears the flag so the next "discover" does not.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        void AnimEvtIsInSkillC()
        {
            if (!_is_skillC)
            {
                return;
            }
            _animator.CrossFade("Base Layer.skill", 0.1f);
            _is_skillC = false;
        }
        // Rampage -> die on cut scene...
        void UpdateRampage()
        {
            // Phase change, run only on the master. On each frame the boss can act, an RPC makes
            // every client play "die". While "die" is the current state, damage_factor is 0. Once
            // the clip completes (normalizedTime ≥ 1), _isPhase2 is set before the swap RPC is
            // sent, so that RPC goes out once.
            if (_isPhase2)
            {
                return;
            }
            // If the phase-2 controller is already in place, the change has already happened.
            if (_animator.runtimeAnimatorController == m_change_object.GetComponent<Animator>().runtimeAnimatorController)
            {
                return;
            }
            if (_monsterAnim.isCanAtk())
            {
                // rpc die to phase2.
                DDSystem.FuncRpcVoid dieToPhase2 = new DDSystem.FuncRpcVoid(RpcDieToPhase2);
                DDSystem.Instance.CallRpcByViewID(Photon.Pun.RpcTarget.All, dieToPhase2, photonView.ViewID);
            }
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.die"))
            {
                _monster.damage_factor = 0.0f;
                if (_monsterAnim.cur_stateInfo.normalizedTime >= 1.0f && _isPhase2 == false)
                {
                    // rpc call...
                    _isPhase2 = true;
                    DDSystem.FuncRpcVoid changeToPhase2 = new DDSystem.FuncRpcVoid(RpcChangeToPhase2);
                    DDSystem.Instance.CallRpcByViewID(Photon.Pun.RpcTarget.All, changeToPhase2, photonView.ViewID);
                }
            }
        }
        void RpcDieToPhase2()
        {
            _monsterAnim.die();
        }
        void RpcChangeToPhase2()
        {
            StartCoroutine(ChangeToPhase2_Process());
        }
        /// <summary>
        /// Runs on every client: swaps in the phase-2 controller, shows the anger gas, plays birth
        /// and sets the phase-2 move speed. 2.7 s later, damage_factor returns to 1 and the phase-2
        /// action data is applied.
        /// </summary>
        IEnumerator ChangeToPhase2_Process()
        {
            _animator.runtimeAnimatorController = m_change_object.GetComponent<Animator>().runtimeAnimatorController;
            m_anger_gas.SetActive(true);
            m_anger_gas.GetComponent<ParticleSystem>().Play();
            _monsterAnim.born();
            _monster.MoveSpeed = m_moveSpeedPhase2;
            yield return new WaitForSeconds(2.7f);
            _monster.damage_factor = 1.0f;
            _monster.SetActionDatas(m_actionsPhase2);
        }
        /// <summary>
        /// Once per second, rebuilds _attack_target_list from the live creatures under the hero
        /// layer. It then rebuilds _all_creatures_list as those heroes plus the live monster-layer
        /// creatures other than this boss. Between refreshes the lists can hold heroes that have
        /// since died, so each action checks IsAlive again before using its pick.
        /// </summary>
        void UpdateAtkTargetList()
        {
            if (reset_target_list_timer > 0.0f)
            {
                reset_target_list_timer -= Time.deltaTime;
                return;
            }
            reset_target_list_timer = 1.0f;
            _attack_target_list.Clear();
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; ++i)
            {
                Creature s_c = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (s_c != null)
                {
                    if (s_c.IsAlive)
                    {
                        _attack_target_list.Add(s_c);
                    }
                }
            }
            _all_creatures_list.Clear();
            for (int i = 0; i < _attack_target_list.Count; ++i)
            {
                _all_creatures_list.Add(_attack_target_list[i]);
            }
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.monster_layer.childCount; ++i)
            {
                Creature s_c = _ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i).GetComponent<Creature>();
                if (s_c != null)
                {
                    if (s_c.IsAlive)
                    {
                        if (s_c.gameObject != gameObject)
                        {
                            _all_creatures_list.Add(s_c);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies movement tied to animation progress, where normalizedTime runs 0 to 1 over one
        /// play of the clip. It runs after the state branch, so the offsets it sets inside these
        /// windows replace the branch's offsets for that frame.
        /// </summary>
        void UpdateAttackingMove()
        {
            // phase 1
            if (_isPhase2 == false)
            {
                // stay(no offset) | not infinite(move target)
                if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
                {
                    // attack2 from 18.5% to 85.2% of the clip: aim at the target, force x to the
                    // facing side and to at least twice |y|, then move the opposite way at 0.8×
                    // speed so the boss backs away. Facing right with offset (1, 2), x becomes 4
                    // and the direction is (4, 2) normalized.
                    if (_attack2_target != null)
                    {
                        if (_monsterAnim.cur_stateInfo.normalizedTime > 0.185f && _monsterAnim.cur_stateInfo.normalizedTime < 0.852f)
                        {
                            flyDash_dir = _attack2_target.position - transform.position;
                            flyDash_dir.x = Mathf.Abs(flyDash_dir.x) * _monster.getDir();
                            if (Mathf.Abs(flyDash_dir.x) < Mathf.Abs(flyDash_dir.y)*2.0f)
                            {
                                flyDash_dir.x = Mathf.Abs(flyDash_dir.y) * 2.0f * _monster.getDir();
                            }
                            flyDash_dir = flyDash_dir.normalized;
                            Vector2 tmp_m = flyDash_dir * _monster.MoveSpeed * 0.8f;
                            _monster.moveHandler.offset_x = -tmp_m.x;
                            _monster.moveHandler.offset_y = -tmp_m.y;
                        }
                    }
                }
                else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillA"))
                {
                    // Phase-1 skillA keeps steering toward the target until 60% of the clip or
                    // until within 2 units, using the same facing and 2:1 rules.
                    if (_skillA_target != null)
                    {
                        float s_d = MyMath.DistanceYHalf(_skillA_target.position, transform.position);
                        if (_monsterAnim.cur_stateInfo.normalizedTime < 0.6f && s_d > 2.0f)
                        {
                            flyDash_dir = _skillA_target.position - transform.position;
                            flyDash_dir.x = Mathf.Abs(flyDash_dir.x) * _monster.getDir();
                            if (Mathf.Abs(flyDash_dir.x) < Mathf.Abs(flyDash_dir.y) * 2.0f)
                            {
                                flyDash_dir.x = Mathf.Abs(flyDash_dir.y) * 2.0f * _monster.getDir();
                            }
                            flyDash_dir = flyDash_dir.normalized;
                        }
                    }
                    // Dashes from 32% to 63% of the clip at 3× speed, with a ramp on the factor:
                    // below 0.341 it is (t - 0.25) / 0.15 (t = 0.33 gives 0.53), above 0.568 it is
                    // 0.9 - t (t = 0.6 gives 0.3), and 1 in between.
                    if (_monsterAnim.cur_stateInfo.normalizedTime > 0.32f && _monsterAnim.cur_stateInfo.normalizedTime < 0.63f)
                    {
                        if (_monsterAnim.cur_stateInfo.normalizedTime < 0.341f)
                        {
                            flyDash_speed_factor = (_monsterAnim.cur_stateInfo.normalizedTime - 0.25f) / 0.15f;
                        }
                        else if (_monsterAnim.cur_stateInfo.normalizedTime > 0.568f && _monsterAnim.cur_stateInfo.normalizedTime < 0.9f)
                        {
                            flyDash_speed_factor = (0.9f - _monsterAnim.cur_stateInfo.normalizedTime) / 1.0f;
                        }
                        else
                        {
                            flyDash_speed_factor = 1.0f;
                        }
                        Vector2 s_ff = flyDash_dir * _monster.MoveSpeed * flyDash_speed_factor * 3.0f;
                        _monster.moveHandler.offset_x = s_ff.x;
                        _monster.moveHandler.offset_y = s_ff.y;
                    }
                }
            }
            // phase 2
            else
            {
                // stay(no offset) | not infinite(move target)
                if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
                {
                    // Phase-2 attack2 moves exactly as in phase 1.
                    if (_attack2_target != null)
                    {
                        if (_monsterAnim.cur_stateInfo.normalizedTime > 0.185f && _monsterAnim.cur_stateInfo.normalizedTime < 0.852f)
                        {
                            flyDash_dir = _attack2_target.position - transform.position;
                            flyDash_dir.x = Mathf.Abs(flyDash_dir.x) * _monster.getDir();
                            if (Mathf.Abs(flyDash_dir.x) < Mathf.Abs(flyDash_dir.y) * 2.0f)
                            {
                                flyDash_dir.x = Mathf.Abs(flyDash_dir.y) * 2.0f * _monster.getDir();
                            }
                            flyDash_dir = flyDash_dir.normalized;
                            Vector2 tmp_m = flyDash_dir * _monster.MoveSpeed * 0.8f;
                            _monster.moveHandler.offset_x = -tmp_m.x;
                            _monster.moveHandler.offset_y = -tmp_m.y;
                        }
                    }
                }
                else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillA"))
                {
                    // not only -> a to b, but also all -> x to b.....
                    int s_dir = _monster.getDir();
                    // Phase-2 skillA moves the boss nowhere; it pushes each listed creature along
                    // the boss's facing, adding to its offset instead of replacing it. In front
                    // within 15 units the factor is (15 - |dx|) / 15 + 0.6; behind within 10 it is
                    // (10 - |dx|) / 10 + 0.6; farther away it is 0.6. A hero 6 units ahead gets
                    // 1.2, which adds 4.8 to its offset_x.
                    for (int i = 0; i < _all_creatures_list.Count; ++i)
                    {
                        float s_factor = 0.0f;
                        Creature s_c = _all_creatures_list[i];
                        if (s_c != null)
                        {
                            float s_dx = s_c.transform.position.x - transform.position.x;
                            if (s_dx * s_dir >= 0.0f)
                            {
                                if (Mathf.Abs(s_dx) < 15.0f)
                                {
                                    s_factor = (15.0f - Mathf.Abs(s_dx)) / 15.0f + 0.6f;
                                }
                                else
                                {
                                    // 0.6
                                    s_factor = 0.6f;
                                }
                            }
                            else
                            {
                                if (Mathf.Abs(s_dx) < 10.0f)
                                {
                                    s_factor = (10.0f - Mathf.Abs(s_dx)) / 10.0f + 0.6f;
                                }
                                else
                                {
                                    // 0.6
                                    s_factor = 0.6f;
                                }
                            }
                            if (s_factor != 0.0f)
                            {
                                float s_ff = s_dir * s_factor * 4;
                                s_c.moveHandler.offset_x += s_ff;
                            }
                        }
                    }
                }
                else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillC"))
                {
                    // Phase-2 skillC is the dash. It steers as phase-1 skillA does and moves from
                    // 12% to 46.6% of the clip at 3× speed. The ramp is (t - 0.05) / 0.15 below
                    // 0.2 (t = 0.15 gives 0.67), 0.7 - t above 0.425 (t = 0.45 gives 0.25), and 1
                    // in between.
                    if (_skillC_target != null)
                    {
                        float s_d = MyMath.DistanceYHalf(_skillC_target.position, transform.position);
                        if (_monsterAnim.cur_stateInfo.normalizedTime < 0.6f && s_d > 2.0f)
                        {
                            flyDash_dir = _skillC_target.position - transform.position;
                            flyDash_dir.x = Mathf.Abs(flyDash_dir.x) * _monster.getDir();
                            if (Mathf.Abs(flyDash_dir.x) < Mathf.Abs(flyDash_dir.y) * 2.0f)
                            {
                                flyDash_dir.x = Mathf.Abs(flyDash_dir.y) * 2.0f * _monster.getDir();
                            }
                            flyDash_dir = flyDash_dir.normalized;
                        }
                    }
                    if (_monsterAnim.cur_stateInfo.normalizedTime > 0.12f && _monsterAnim.cur_stateInfo.normalizedTime < 0.466f)
                    {
                        if (_monsterAnim.cur_stateInfo.normalizedTime < 0.2f)
                        {
                            flyDash_speed_factor = (_monsterAnim.cur_stateInfo.normalizedTime - 0.05f) / 0.15f;
                        }
                        else if (_monsterAnim.cur_stateInfo.normalizedTime > 0.425f && _monsterAnim.cur_stateInfo.normalizedTime < 0.7f)
                        {
                            flyDash_speed_factor = (0.7f - _monsterAnim.cur_stateInfo.normalizedTime) / 1.0f;
                        }
                        else
                        {
                            flyDash_speed_factor = 1.0f;
                        }
                        Vector2 s_ff = flyDash_dir * _monster.MoveSpeed * flyDash_speed_factor * 3.0f;
                        _monster.moveHandler.offset_x = s_ff.x;
                        _monster.moveHandler.offset_y = s_ff.y;
                    }
                }
            }
        }
        /// <summary>
        /// Raises each action cooldown and the state timer to at least 1 s and leaves longer ones
        /// alone: 0.3 becomes 1.0, while 4.0 stays. Each action calls it just before restarting its
        /// own timer, which holds the other actions back for a second.
        /// </summary>
        void FlushAttackCD()
        {
            if (_attack0_timer < 1.0f)
            {
                _attack0_timer = 1.0f;
            }
            if (_attack1_timer < 1.0f)
            {
                _attack1_timer = 1.0f;
            }
            if (_attack2_timer < 1.0f)
            {
                _attack2_timer = 1.0f;
            }
            if (_attack3_timer < 1.0f)
            {
                _attack3_timer = 1.0f;
            }
            if (_skillA_timer < 1.0f)
            {
                _skillA_timer = 1.0f;
            }
            if (_skillB_timer < 1.0f)
            {
                _skillB_timer = 1.0f;
            }
            if (_skillC_timer < 1.0f)
            {
                _skillC_timer = 1.0f;
            }
            if (_jump_timer < 1.0f)
            {
                _jump_timer = 1.0f;
            }
            if (_run_timer < 1.0f)
            {
                _run_timer = 1.0f;
            }
            if (_state_timer < 1.0f)
            {
                _state_timer = 1.0f;
            }
        }
        /// <summary>
        /// Sets needTurn when the target's x lies on the side opposite the boss's facing.
        /// </summary>
        void TurnToTransform(Transform t)
        {
            if (_monster.getDir() * (t.position.x - transform.position.x) < 0.0f)
            {
                _monster.moveHandler.needTurn = true;
            }
        }
        /// <summary>
        /// Writes the AI's timers, flags, fall-rock seed state and dash state under fixed keys, and
        /// RestoreState must read the same keys. Transforms, target lists and intervals are not
        /// written; targets are picked again and Start rebuilds the intervals. Vector2 fields are
        /// stored as Vector3.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("_state", (int)_state);
            saveDict.SetAttribute("_state_timer", _state_timer);
            saveDict.SetAttribute("_isStartAI", _isStartAI);
            saveDict.SetAttribute("_isBossDied", _isBossDied);
            saveDict.SetAttribute("isHadStatAnim", isHadStatAnim);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
            saveDict.SetAttribute("isNeedResetMoveP", isNeedResetMoveP);
            saveDict.SetAttribute("isMoveToP", isMoveToP);
            saveDict.SetAttribute("isMoveAway", isMoveAway);
            saveDict.SetAttribute("moveAway_timer", moveAway_timer);
            saveDict.SetAttribute("_attack0_timer", _attack0_timer);
            saveDict.SetAttribute("_attack1_timer", _attack1_timer);
            saveDict.SetAttribute("AnimEvtFallRock_seed", AnimEvtFallRock_seed);
            saveDict.SetAttribute("AnimEvtFallRock_index", AnimEvtFallRock_index);
            saveDict.SetAttribute("_attack2_timer", _attack2_timer);
            saveDict.SetAttribute("_attack3_timer", _attack3_timer);
            saveDict.SetAttribute("_skillA_timer", _skillA_timer);
            saveDict.SetAttribute("_skillB_timer", _skillB_timer);
            saveDict.SetAttribute("_skillC_timer", _skillC_timer);
            saveDict.SetAttribute("_is_skillC", _is_skillC);
            saveDict.SetAttribute("_run_timer", _run_timer);
            saveDict.SetAttribute("_jump_timer", _jump_timer);
            saveDict.SetAttribute("_isPhase2", _isPhase2);
            saveDict.SetAttribute("flyDash_speed_factor", flyDash_speed_factor);
            saveDict.SetAttribute("flyDash_dir", (Vector3)flyDash_dir);
            saveDict.SetAttribute("isNeedCheck_knockedDown", isNeedCheck_knockedDown);
        }
        /// <summary>
        /// The state enum comes back from its int value, so reordering Red_Dragon_State would remap
        /// saved states. Vectors come back as Vector3 and lose z.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            int red_dragon_state; saveDict.TryGetAttribute("_state", out red_dragon_state); _state = (Red_Dragon_State)red_dragon_state;
            saveDict.TryGetAttribute("_state_timer", out _state_timer);
            saveDict.TryGetAttribute("_isStartAI", out _isStartAI);
            saveDict.TryGetAttribute("_isBossDied", out _isBossDied);
            saveDict.TryGetAttribute("isHadStatAnim", out isHadStatAnim);
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            Vector3 s_move_2_p = default;
            saveDict.TryGetAttribute("move_2_p", ref s_move_2_p);
            move_2_p = s_move_2_p;
            saveDict.TryGetAttribute("isNeedResetMoveP", out isNeedResetMoveP);
            saveDict.TryGetAttribute("isMoveToP", out isMoveToP);
            saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
            saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
            saveDict.TryGetAttribute("_attack0_timer", out _attack0_timer);
            saveDict.TryGetAttribute("_attack1_timer", out _attack1_timer);
            saveDict.TryGetAttribute("AnimEvtFallRock_seed", out AnimEvtFallRock_seed);
            saveDict.TryGetAttribute("AnimEvtFallRock_index", out AnimEvtFallRock_index);
            saveDict.TryGetAttribute("_attack2_timer", out _attack2_timer);
            saveDict.TryGetAttribute("_attack3_timer", out _attack3_timer);
            saveDict.TryGetAttribute("_skillA_timer", out _skillA_timer);
            saveDict.TryGetAttribute("_skillB_timer", out _skillB_timer);
            saveDict.TryGetAttribute("_skillC_timer", out _skillC_timer);
            saveDict.TryGetAttribute("_is_skillC", out _is_skillC);
            saveDict.TryGetAttribute("_run_timer", out _run_timer);
            saveDict.TryGetAttribute("_jump_timer", out _jump_timer);
            saveDict.TryGetAttribute("_isPhase2", out _isPhase2);
            saveDict.TryGetAttribute("flyDash_speed_factor", out flyDash_speed_factor);
            Vector3 s_flyDash_dir = default;
            saveDict.TryGetAttribute("flyDash_dir", ref s_flyDash_dir);
            flyDash_dir = s_flyDash_dir;
            saveDict.TryGetAttribute("isNeedCheck_knockedDown", out isNeedCheck_knockedDown);
        }
    }
}

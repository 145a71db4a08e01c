/*
 * Drives a multiplayer boss as a timer-driven state machine that only the master client runs.
 * Start caches components and builds a grid of movement waypoints, and the boss then waits until
 * PaintingEnd has fired and 0.5 seconds have passed. After that, Update moves between Ready,
 * Battle and Rest. In Battle and Rest it counts down one cooldown per attack or skill and starts
 * an animation when a hero sits inside that move's distance window. FlushAttackCD links all of
 * these cooldowns. Animation events spawn damaging effect objects, UpdateAttackingMove dashes the
 * boss during set windows of the attack clips, and SetSaveState and RestoreState round-trip the
 * timers and movement flags.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Besides the inherited BossAI hooks, this class registers as an observer of the
    /// CharacterBeAttacked subject so it can react to hits during the skillA animation. It
    /// unregisters in BossDie.
    /// </summary>
    public class AI_Boss_God : BossAI, Observer
    {
        /// <summary>
        /// The numeric values matter because _state is saved as an int and cast back on restore. An
        /// unset field holds 0, so a new boss starts in Ready.
        /// </summary>
        protected enum TheGod_State
        {
            None = -1,
            Ready,
            Rest,
            Battle,
        }

        /// <summary>
        /// Explosion prefab that AnimEvt_Attack0_Effect spawns in front of the boss.
        /// </summary>
        [SerializeField]
        private GameObject m_attack0_effect;
        /// <summary>
        /// Projectile prefab that AnimEvt_Attack0_Effect spawns alongside the explosion, with
        /// higher damage and a hard_value.
        /// </summary>
        [SerializeField]
        private GameObject m_attack0_flyingObject;

        /// <summary>
        /// Prefab that AnimEvt_SkillC_Effect spawns eight times in a ring around the boss.
        /// </summary>
        [SerializeField]
        private GameObject m_skillC_effect;

        /// <summary>
        /// Damage-free prefab that AnimEvt_HolyLight_Effect places at the boss position.
        /// </summary>
        [SerializeField]
        private GameObject m_holy_effect;

        /// <summary>
        /// Prefab spawned by AnimEvt_SkillD_Effect. It deals double attack damage and knockback.
        /// </summary>
        [SerializeField]
        private GameObject m_holy_effect_with_damage;
        /// <summary>
        /// One of the two strike kinds picked by a coin flip in BornEffectRandom and
        /// BornEffectRandom_Process.
        /// </summary>
        [SerializeField]
        private GameObject m_holy_explode_effect;
        /// <summary>
        /// The other strike kind from that coin flip. It plays the falling-stone clip.
        /// </summary>
        [SerializeField]
        private GameObject m_holy_fallen_rock;

        /// <summary>
        /// Lower-left corner of the arena rectangle in world units. It bounds the waypoint grid,
        /// the fallback point in getSuitMoveP and the random strike area in
        /// BornEffectRandom_Process.
        /// </summary>
        public Vector2 LB_corner;
        /// <summary>
        /// Upper-right corner of the same rectangle. Each component must be at least the matching
        /// LB_corner component, or the waypoint loops in Start add nothing.
        /// </summary>
        public Vector2 RT_corner;
        private DDSystem _ddSystem;
        private Monster _monster;
        private MonsterAnim _monsterAnim;
        private BodyCollideDetector _bodyCollideDetector;
        private Extra_DamageObject _extraDamageObject;
        private DamageInfo _damageInfo;
        private Animator _animator;

        /// <summary>
        /// Stays false until DelayStartAI sets it, so Update does nothing during the intro. It is
        /// part of the saved state.
        /// </summary>
        private bool _isStartAI;
        /// <summary>
        /// Latches once the monster is seen dead, so the death cleanup in Update runs only once.
        /// </summary>
        private bool _isBossDead;
        /// <summary>
        /// Integer-spaced points covering the arena rectangle, built once in Start. getSuitMoveP
        /// samples it.
        /// </summary>
        private List<Vector2> _move_points_list;
        /// <summary>
        /// Live heroes found under the stage hero layer, rebuilt at most once per second by
        /// UpdateAttackTargetList. Between rebuilds it can hold a hero that has since died.
        /// </summary>
        private List<Creature> _attack_target_list;

        private TheGod_State _state;
        /// <summary>
        /// Seconds left in the current Battle or Rest phase. FlushAttackCD raises it to at least 1.
        /// </summary>
        private float _state_timer;
        /// <summary>
        /// Set by StartAnim so StopPainting knows whether the born animation has already been
        /// triggered.
        /// </summary>
        private bool _isHadStartAnim;

        /// <summary>
        /// Each attack and skill has a countdown timer, an interval and a target transform. The
        /// countdown gates the next use, the interval scales the next cooldown, and the target
        /// guides the dash in UpdateAttackingMove.
        /// </summary>
        private float _attack0_timer;
        private float _attack0_interval;
        private Transform _attack0_target;
        private float _attack1_timer;
        private float _attack1_interval;
        private Transform _attack1_target;
        private float _attack2_timer;
        private float _attack2_interval;
        private Transform _attack2_target;
        /// <summary>
        /// Base dash speed. UpdateAttackingMove multiplies it by a factor for each animation
        /// window, from 1.1 up to 4.
        /// </summary>
        private float _atk2_move_speed = 5f;
        private float _attack3_timer;
        private float _attack3_interval;
        private Transform _attack3_target;
        private float _skill_timer;
        private float _skill_interval;
        private Transform _skill_target;
        private float _skillA_timer;
        private float _skillA_interval;
        private Transform _skillA_target;
        private float _skillC_timer;
        private float _skillC_interval;
        private Transform _skillC_target;
        private float _skillD_timer;
        private float _skillD_interval;
        private Transform _skillD_target;
        /// <summary>
        /// Countdown until the next rebuild of _attack_target_list.
        /// </summary>
        private float _reset_target_list_timer;

        /// <summary>
        /// Dash direction shared by every attack window in UpdateAttackingMove, despite its name.
        /// It is saved, but it is recomputed before each use.
        /// </summary>
        private Vector2 _atk2_move_dir;
        /// <summary>
        /// Hero that UpdateBattleMove positions around. It is re-evaluated every 1 to 2 seconds
        /// through reset_move_target_timer.
        /// </summary>
        private Transform move_target;
        private float reset_move_target_timer;
        /// <summary>
        /// Current waypoint chosen by getSuitMoveP.
        /// </summary>
        private Vector2 move_2_p;
        /// <summary>
        /// When true, UpdateBattleMove picks a new waypoint on its next call and starts walking to
        /// it.
        /// </summary>
        private bool isNeedResetMoveP = true;
        /// <summary>
        /// True while heading to move_2_p. It becomes false once the boss is within 0.2 of that
        /// point, and chasing begins.
        /// </summary>
        private bool isMoveToP;
        /// <summary>
        /// True during a retreat phase of moveAway_timer seconds. The retreat ends by switching the
        /// boss to Rest.
        /// </summary>
        private bool isMoveAway;
        private float moveAway_timer;

        protected override void Start()
        {
            // The base Start runs first, so inherited members are set up before this class uses
            // them.
            base.Start();
            CharacterBeAttackedSub.GetInstance().addObserver(this);
            // The system object and the child paths "noumenon" and "noumenon/damageObject" must
            // exist. Otherwise these lookups leave null references that Update later dereferences.
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            _monster = GetComponent<Monster>();
            _monsterAnim = GetComponent<MonsterAnim>();
            // Puts the animation into its inactive state until the intro plays.
            _monsterAnim.unactivated();
            _bodyCollideDetector = transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            _extraDamageObject = GetComponent<Extra_DamageObject>();
            _damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            _animator = GetComponent<Animator>();
            _move_points_list = new List<Vector2>();
            // Both corners are walked in steps of 1 with inclusive ends. For example, LB (0,0) and
            // RT (2,1) give the six points (0,0), (0,1), (1,0), (1,1), (2,0) and (2,1). A
            // fractional span drops the last partial step.
            for (float i = LB_corner.x; i <= RT_corner.x; i++)
            {
                for (float j = LB_corner.y; j <= RT_corner.y; j++)
                {
                    _move_points_list.Add(new Vector2(i, j));
                }
            }
            _attack_target_list = new List<Creature>();
            // Interval values must be set before the first Update reads the timers.
            InitializeInterval();
            Start_HotFix();
        }

        private void InitializeInterval()
        {
            // Base cooldowns in seconds. Each use sets the next cooldown to the interval times a
            // factor from 0.8 to 1.2. For attack3 that is 9.6 to 14.4 seconds.
            _attack0_interval = 10f;
            _attack1_interval = 10f;
            _attack2_interval = 10f;
            _attack3_interval = 12f;
            _skill_interval = 5f;
            _skillA_interval = 10f;
            _skillC_interval = 10f;
            _skillD_interval = 45f;

            // The first timer for each move is random between 0 and its interval, so the moves do
            // not all become ready in the same frame.
            _attack0_timer = Random.Range(0f, _attack0_interval);
            _attack1_timer = Random.Range(0f, _attack1_interval);
            _attack2_timer = Random.Range(0f, _attack2_interval);
            _attack3_timer = Random.Range(0f, _attack3_interval);
            _skill_timer = Random.Range(0f, _skill_interval);
            _skillA_timer = Random.Range(0f, _skillA_interval);
            _skillC_timer = Random.Range(0f, _skillC_interval);
            _skillD_timer = Random.Range(0f, _skillD_interval);
        }

        private void Start_HotFix()
        {
        }

        private void Update()
        {
            // The guards are ordered. The intro must have finished, the photon view must be
            // active, and the death latch must not be set.
            if (!_isStartAI)
            {
                return;
            }
            if (!photonView.isActived)
            {
                return;
            }

            if (_isBossDead)
            {
                return;
            }

            // Death cleanup runs before the master-client check, so every peer disables the
            // colliders and resets hero directions locally.
            if (!_monster.IsAlive)
            {
                _isBossDead = true;
                // The child move-collision detector is switched off after a 5 second delay, not at
                // once.
                OthersOut_MoveCollideDetector out_mc = GetComponentInChildren<OthersOut_MoveCollideDetector>();
                if (out_mc != null)
                {
                    out_mc.DisableDelay(5f);
                }

                if (_monster.ShadowCollider != null)
                {
                    _monster.ShadowCollider.enabled = false;
                }
                // Every non-null hero is flagged to recompute its facing direction.
                foreach (Hero hero in _ddSystem.heros)
                {
                    if (hero != null)
                    {
                        hero.moveHandler.needResetDir = true;
                    }
                }
                return;
            }

            // Everything below is AI decision-making, and only the master client runs it.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // delay_ai_timer is inherited. While it is positive the AI pauses, and when it reaches
            // zero the monster is told to recompute its direction before acting again.
            if (delay_ai_timer > 0f)
            {
                delay_ai_timer -= Time.deltaTime;

                if(delay_ai_timer <= 0f)
                {
                    _monster.moveHandler.needResetDir = true;
                }
                return;
            }

            // The AI stands still once all heroes are dead.
            if (_ddSystem.isHerosDie())
            {
                return;
            }

            // Ready waits for a trigger. Any hero within 12 units horizontally starts Battle with
            // 3 to 10 seconds. Any damage taken also starts Battle but overwrites the timer with
            // 10 to 15 seconds, so damage wins if both happen in the same frame.
            if(_state == TheGod_State.Ready)
            {
                foreach (Hero hero in _ddSystem.heros)
                {
                    if (Mathf.Abs(hero.transform.position.x - transform.position.x) < 12f)
                    {
                        _state = TheGod_State.Battle;
                        _state_timer = Random.Range(3f, 10f);
                        break;
                    }
                }

                if(_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
                {
                    _state = TheGod_State.Battle;
                    _state_timer = Random.Range(10f, 15f);
                }
            }
            else if (_state == TheGod_State.Rest)
            {
                // In Rest the boss idles in place but can still attack. UpdateBattleMove is the
                // only step skipped.
                _monsterAnim.idle();
                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                UpdateAttack3();
                UpdateSkillD();
                UpdateSkill();
                UpdateSkillA();
                UpdateSkillC();

                // The Rest countdown pauses while the die animation plays, so a dying boss never
                // switches back to Battle.
                if (_monsterAnim.isNotInState("die"))
                {
                    _state_timer -= Time.deltaTime;

                    if (_state_timer < 0f)
                    {
                        _state_timer = Random.Range(10f, 15f);
                        _state = TheGod_State.Battle;
                    }
                }
            }
            else if(_state == TheGod_State.Battle)
            {
                // Battle adds movement before the attack checks, so dash offsets from
                // UpdateAttackingMove, which runs later in the frame, override the walk offsets.
                UpdateBattleMove();
                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                UpdateAttack3();
                UpdateSkillD();
                UpdateSkill();
                UpdateSkillA();
                UpdateSkillC();

                // When the Battle timer runs out the boss rests for 1 to 3 seconds.
                // UpdateBattleMove can also end Battle early after a retreat.
                _state_timer -= Time.deltaTime;

                if (_state_timer < 0f)
                {
                    _state = TheGod_State.Rest;
                    _state_timer = Random.Range(1f, 3f);
                }
            }
            // These three run in Ready, Battle and Rest alike once all the guards have passed.
            UpdateAttackTargetList();
            UpdateAttackingMove();
            Update_HotFix();
        }

        private void Update_HotFix()
        {
        }

        public override void StartAnim()
        {
            // The base hook runs first. Setting _isHadStartAnim stops StopPainting from playing
            // the born animation a second time.
            base.StartAnim();
            _isHadStartAnim = true;
            // The coroutine is started by name so StopPainting can stop it with the same string.
            StartCoroutine("StartAnimProcess");
        }

        IEnumerator StartAnimProcess()
        {
            // The camera and joystick shake 0.5 seconds after the born clip starts to blend in.
            _animator.CrossFade("born", 0.5f);
            yield return new WaitForSeconds(0.5f);
            _ddSystem.camCtrl.Shake(0.5f, 0.05f);
            _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
        }

        public override void StopPainting()
        {
            base.StopPainting();
            // Cancels a pending shake from StartAnimProcess. If StartAnim never ran, the born
            // animation and the shake play here instead.
            StopCoroutine("StartAnimProcess");
            if (!_isHadStartAnim)
            {
                _monsterAnim.born();
                _ddSystem.camCtrl.Shake(0.5f, 0.05f);
                _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
            }
        }

        public override void PaintingEnd()
        {
            base.PaintingEnd();
            // AI control starts 0.5 seconds after the painting sequence ends, through _isStartAI.
            StartCoroutine(DelayStartAI());
        }

        IEnumerator DelayStartAI()
        {
            yield return new WaitForSeconds(0.5f);
            _isStartAI = true;
        }

        public override void BossDie()
        {
            base.BossDie();
            // Also unsubscribes from the hit notifications, so onNotify is not called after death.
            _monster.die();
            ClearSelfFromSub();
        }

        private void UpdateAttack0()
        {
            // Each UpdateAttack and UpdateSkill method follows the same steps. It counts down its
            // cooldown, waits until the animation allows an attack, then checks a hero against a
            // distance window.
            if (_attack0_timer > 0f)
            {
                _attack0_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            if (_attack_target_list.Count == 0)
            {
                return;
            }

            // attack0 and attack1 test one randomly chosen hero per frame, not every hero. The
            // hero can also be stale or dead within the 1 second refresh window, which the next
            // check handles.
            int selected_index = Random.Range(0, _attack_target_list.Count);
            Creature hero = _attack_target_list[selected_index];

            if (hero == null || !hero.IsAlive)
            {
                return;
            }

            float dis_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
            float dis_y = Mathf.Abs(hero.transform.position.y - transform.position.y);

            // Mid-range window. The hero must be more than 2 but less than 5.5 units away
            // horizontally, and within 0.4 units vertically.
            if (dis_x > 2f && dis_x < 5.5f && dis_y < 0.4f)
            {
                // FlushAttackCD runs before the own timer is set. It raises every other cooldown
                // to 1 second, and this timer is then overwritten with the full interval.
                FlushAttackCD();
                _attack0_timer = _attack0_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(hero.transform);
                _monsterAnim.attack0();
                // The stored target lets UpdateAttackingMove steer the dash while the attack0 clip
                // plays.
                _attack0_target = hero.transform;
            }
        }

        void AnimEvt_Attack0_Effect()
        {
            // Animation event. Both spawned objects go under the stage's temp_objs_layer, face the
            // boss's direction and are tagged as enemy damage. Their damage scales with attack: at
            // attack 100 the explosion deals (int)70 and the projectile (int)110, with hard_value
            // 25.
            GameObject effect = Instantiate(m_attack0_effect) as GameObject;
            effect.transform.SetParent(_ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            // getDir() gives the facing sign, so the offsets of 3.2 and 3.6 always land in front
            // of the boss.
            effect.transform.position = transform.position + new Vector3(3.2f * _monster.getDir(), 1.5f, 0);
            DamageInfo damageInfo = effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.gameObject.tag = "eDamage_collider";
            damageInfo.attacker_team_type = Creature.TeamType.Enemy;
            damageInfo.damage = (int)(_monster.propertiesInspector.attack * 0.7f);
            effect.transform.GetComponent<Entity>().changeDir(_monster.getDir());
            effect.GetComponent<Animator>().Play("fire_explode_effect");

            GameObject flying = Instantiate(m_attack0_flyingObject) as GameObject;
            flying.transform.SetParent(_ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            flying.transform.position = transform.position + new Vector3(3.6f * _monster.getDir(), 0.05f, 0);
            DamageInfo flying_damageInfo = flying.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            flying_damageInfo.gameObject.tag = "eDamage_collider";
            flying_damageInfo.attacker_team_type = Creature.TeamType.Enemy;
            flying_damageInfo.damage = (int)(_monster.propertiesInspector.attack * 1.1f);
            flying_damageInfo.hard_value = 25;
            flying.transform.GetComponent<Entity>().changeDir(_monster.getDir());
            flying.GetComponent<Animator>().Play("Skill_wideImpact_EE_god");
        }

        private void UpdateAttack1()
        {
            if (_attack1_timer > 0f)
            {
                _attack1_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            if (_attack_target_list.Count == 0)
            {
                return;
            }

            int selected_index = Random.Range(0, _attack_target_list.Count);
            Creature hero = _attack_target_list[selected_index];

            if (hero == null || !hero.IsAlive)
            {
                return;
            }

            float dis_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
            float dis_y = Mathf.Abs(hero.transform.position.y - transform.position.y);

            // Short-range window. The hero must be more than 1 but less than 3 units away
            // horizontally, within 0.4 vertically.
            if (dis_x > 1f && dis_x < 3f && dis_y < 0.4f)
            {
                FlushAttackCD();
                _attack1_timer = _attack1_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(hero.transform);
                _monsterAnim.attack1();
                _attack1_target = hero.transform;
            }
        }

        private void UpdateAttack2()
        {
            if (_attack2_timer > 0f)
            {
                _attack2_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            // From here on each check scans every listed hero. A match does not break the loop, so
            // the timer, turn and animation calls can repeat for later heroes in the same frame,
            // and the last match becomes the stored target.
            foreach (Creature hero in _attack_target_list)
            {
                float dis_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                float dis_y = Mathf.Abs(hero.transform.position.y - transform.position.y);

                // Long-range window. The hero must be more than 3.5 but less than 8 units away
                // horizontally, within 0.8 vertically.
                if (dis_x > 3.5f && dis_x < 8f && dis_y < 0.8f)
                {
                    FlushAttackCD();
                    _attack2_timer = _attack2_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(hero.transform);
                    _monsterAnim.attack2();
                    _attack2_target = hero.transform;
                }
            }
        }

        private void UpdateAttack3()
        {
            if (_attack3_timer > 0f)
            {
                _attack3_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            foreach (Creature hero in _attack_target_list)
            {
                float dis_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                float dis_y = Mathf.Abs(hero.transform.position.y - transform.position.y);

                // The hero must be more than 2 but less than 5 units away horizontally, within 0.6
                // vertically.
                if (dis_x > 2f && dis_x < 5f && dis_y < 0.6f)
                {
                    FlushAttackCD();
                    _attack3_timer = _attack3_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(hero.transform);
                    _monsterAnim.attack3();
                    _attack3_target = hero.transform;
                }
            }
        }

        private void UpdateSkill()
        {
            if (_skill_timer > 0f)
            {
                _skill_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            foreach (Creature hero in _attack_target_list)
            {
                float dis_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                float dis_y = Mathf.Abs(hero.transform.position.y - transform.position.y);

                // Any horizontal offset below 4 qualifies, but only when the hero is within 0.4
                // units vertically. This has the shortest base cooldown, 5 seconds.
                if (dis_x > 0f && dis_x < 4f && dis_y < 0.4f)
                {
                    FlushAttackCD();
                    _skill_timer = _skill_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(hero.transform);
                    _monsterAnim.skill();
                    _skill_target = hero.transform;
                }
            }
        }

        private void UpdateSkillA()
        {
            if (_skillA_timer > 0f)
            {
                _skillA_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            foreach (Creature hero in _attack_target_list)
            {
                float dis_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                float dis_y = Mathf.Abs(hero.transform.position.y - transform.position.y);

                // The hero must be more than 2 but less than 5 units away horizontally, within a
                // narrow 0.3 vertically.
                if (dis_x > 2f && dis_x < 5f && dis_y < 0.3f)
                {
                    FlushAttackCD();
                    _skillA_timer = _skillA_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(hero.transform);
                    _monsterAnim.skillA();
                    _skillA_target = hero.transform;
                }
            }
        }

        void AnimEvt_SkillA_Effect()
        {
            // Animation event inside skillA. It cross-fades into the skill clip, applies the skill
            // attack, and sets the skillA cooldown to only 3 seconds, replacing the longer value
            // set when skillA started.
            _animator.CrossFade("skill", 0.1f);
            _monster.DoAttack("skill", false);
            _skillA_timer = 3f;
        }

        private void UpdateSkillC()
        {
            if (_skillC_timer > 0f)
            {
                _skillC_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            foreach (Creature hero in _attack_target_list)
            {
                float dis_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                float dis_y = Mathf.Abs(hero.transform.position.y - transform.position.y);

                // Close window. The hero must be more than 0.5 but less than 3 units away
                // horizontally, within 0.8 vertically.
                if (dis_x > 0.5f && dis_x < 3f && dis_y < 0.8f)
                {
                    FlushAttackCD();
                    _skillC_timer = _skillC_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(hero.transform);
                    _monsterAnim.skillC();
                    _skillC_target = hero.transform;
                }
            }
        }

        void AnimEvt_SkillC_Effect()
        {
            // Eight fixed offsets, so the spawned effects form a ring around the boss: left,
            // right, above, below and the four diagonals.
            List<Vector3> rand_offsets = new List<Vector3>();
            rand_offsets.Add(new Vector3(-3f, 0f, 0f));
            rand_offsets.Add(new Vector3(3f, 0f, 0f));
            rand_offsets.Add(new Vector3(0f, 1.3f, 0f));
            rand_offsets.Add(new Vector3(0f, -1.3f, 0f));
            rand_offsets.Add(new Vector3(-1.5f, 1f, 0f));
            rand_offsets.Add(new Vector3(1.5f, 1f, 0f));
            rand_offsets.Add(new Vector3(-1.5f, -1f, 0f));
            rand_offsets.Add(new Vector3(1.5f, -1f, 0f));

            for (int i = 0; i < rand_offsets.Count; i++)
            {
                GameObject effect = Instantiate(m_skillC_effect) as GameObject;
                effect.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                effect.transform.position = transform.position + rand_offsets[i];
                DamageInfo damageInfo = effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                damageInfo.transform.tag = "eDamage_collider";
                damageInfo.damage = _monster.propertiesInspector.attack;
                damageInfo.hard_value = 15;
                damageInfo.damage_width = 0.8f;
                // Each hit also applies an Electrical debuff whose value is attack / 5 + 1,
                // assuming attack is an int. With attack 100 this gives 21. Both -1 arguments are
                // passed through unchanged.
                damageInfo.debuff_obj = Debuff.DebuffInfo.GetDebuffInfoByType(Debuff.DebuffType.Electrical, _monster.propertiesInspector.attack / 5 + 1, -1f, -1f);
            }
        }

        private void UpdateSkillD()
        {
            if (_skillD_timer > 0f)
            {
                _skillD_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            // SkillD is an enraged move. It is only considered once current HP is at or below half
            // of maxHp.
            if(_monster.propertiesInspector.CurrentHp > (_monster.propertiesInspector.maxHp / 2))
            {
                return;
            }

            foreach (Creature hero in _attack_target_list)
            {
                float dis_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                float dis_y = Mathf.Abs(hero.transform.position.y - transform.position.y);

                // Widest window. The hero must be more than 1 but less than 8 units away
                // horizontally, within 1 vertically. The base cooldown is 45 seconds.
                if (dis_x > 1f && dis_x < 8f && dis_y < 1f)
                {
                    FlushAttackCD();
                    _skillD_timer = _skillD_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(hero.transform);
                    // SkillD plays the discover clip. UpdateAttackingMove moves the boss during
                    // part of that clip.
                    _monsterAnim.discover();
                    _skillD_target = hero.transform;
                }
            }
        }

        void AnimEvt_SkillD_Effect()
        {
            GameObject effect = Instantiate(m_holy_effect_with_damage) as GameObject;
            effect.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            effect.transform.position = transform.position;
            DamageInfo damageInfo = effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.transform.tag = "eDamage_collider";
            // Double attack damage with hard_value 30 and a knockback distance of 3.
            damageInfo.damage = _monster.propertiesInspector.attack * 2;
            damageInfo.hard_value = 30;
            damageInfo.back_dis = 3f;
        }

        void BornEffectRandom()
        {
            // Unity's global Random state is saved and then reseeded from Sync_Seed, so every peer
            // with the same seed picks the same hero and effect. The saved state is put back
            // before any other random use.
            Random.State cur_state = Random.state;
            Random.InitState(_monster.Sync_Seed);
            // Dead heroes are filtered from a copy. If none are alive, the full hero list is used
            // so an index can still be drawn.
            List<Hero> alive_heros = new List<Hero>(_ddSystem.heros);
            for (int i = alive_heros.Count - 1; i >= 0; i--)
            {
                if (!alive_heros[i].IsAlive)
                {
                    alive_heros.Remove(alive_heros[i]);
                }
            }
            if (alive_heros.Count == 0)
            {
                alive_heros = _ddSystem.heros;
            }
            int selected_index = Random.Range(0, alive_heros.Count);
            bool is_explode = Random.value > 0.5f ? true : false;
            Hero selected_hero = alive_heros[selected_index];
            // Only the owner draws the next seed. Other peers keep their current value until a new
            // one reaches them.
            if (_monster.IsOwner)
            {
                _monster.Sync_Seed = Random.Range(int.MinValue + 1, int.MaxValue - 1);
            }
            Random.state = cur_state;
            if(selected_hero != null)
            {
                if (is_explode)
                {
                    GameObject effect = Instantiate(m_holy_explode_effect) as GameObject;
                    effect.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                    effect.transform.position = selected_hero.transform.position;
                    effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = _monster.propertiesInspector.attack;
                    effect.GetComponent<Animator>().Play("DemonPowerExplodeSP");
                }
                else
                {
                    GameObject rock = Instantiate(m_holy_fallen_rock) as GameObject;
                    rock.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                    rock.transform.position = selected_hero.transform.position;
                    rock.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = _monster.propertiesInspector.attack;
                    rock.GetComponent<Animator>().Play("ruin_trap_hugeStone_quick_activied");
                }
            }
            // The first strike lands on a chosen hero, and then nine more follow at random arena
            // positions.
            StartCoroutine(BornEffectRandom_Process());
        }

        IEnumerator BornEffectRandom_Process()
        {
            // Nine strikes spaced 0.1 seconds apart. Each one reseeds from Sync_Seed and restores
            // the global Random state, so the position and kind of every strike come from the
            // shared seed.
            for (int i = 0; i < 9; i++)
            {
                Random.State cur_state = Random.state;
                Random.InitState(_monster.Sync_Seed);
                // Positions are continuous within the LB_corner–RT_corner rectangle, not snapped
                // to the waypoint grid.
                float rand_x = Random.Range(LB_corner.x, RT_corner.x);
                float rand_y = Random.Range(LB_corner.y, RT_corner.y);
                Vector3 rand_pos = new Vector3(rand_x, rand_y, 0f);
                bool is_explode = Random.value > 0.5f ? true : false;
                if (is_explode)
                {
                    GameObject effect = Instantiate(m_holy_explode_effect) as GameObject;
                    effect.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                    effect.transform.position = rand_pos;
                    effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = _monster.propertiesInspector.attack;
                    effect.GetComponent<Animator>().Play("DemonPowerExplodeSP");
                }
                else
                {
                    GameObject rock = Instantiate(m_holy_fallen_rock) as GameObject;
                    rock.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                    rock.transform.position = rand_pos;
                    rock.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = _monster.propertiesInspector.attack;
                    rock.GetComponent<Animator>().Play("ruin_trap_hugeStone_quick_activied");
                }
                if (_monster.IsOwner)
                {
                    _monster.Sync_Seed = Random.Range(int.MinValue + 1, int.MaxValue - 1);
                }
                Random.state = cur_state;
                yield return new WaitForSeconds(0.1f);
            }
        }

        void AnimEvt_HolyLight_Effect()
        {
            GameObject effect = Instantiate(m_holy_effect) as GameObject;
            effect.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            effect.transform.position = transform.position;
        }

        void AnimEvt_MakeHeroBeAtked()
        {
            foreach(Hero hero in _ddSystem.heros)
            {
                // Every living hero closer than 3 units, by MyMath.Distance, is sent into its hit
                // reaction with argument 1.
                if(hero.IsAlive && MyMath.Distance(hero.transform.position, transform.position) < 3f)
                {
                    hero.GetComponent<HeroAnim>().beAttacked(1);
                }
            }
        }

        private void TurnToTransform(Transform target)
        {
            // A negative product means the target is on the side the boss is not facing. For
            // example, facing +1 with the target at dx = -2 gives -2, so a turn is requested.
            if (_monster.getDir() * (target.position.x - transform.position.x) < 0f)
            {
                _monster.moveHandler.needTurn = true;
            }
        }

        private void UpdateAttackTargetList()
        {
            if (_reset_target_list_timer > 0f)
            {
                _reset_target_list_timer -= Time.deltaTime;
                return;
            }
            // The list is rebuilt at most once per second from the children of the stage hero
            // layer. Only children that have a Creature component and are alive are added.
            _reset_target_list_timer = 1f;

            _attack_target_list.Clear();
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Creature hero = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (hero != null && hero.IsAlive)
                {
                    _attack_target_list.Add(hero);
                }
            }
        }

        private void UpdateAttackingMove()
        {
            // While an attack clip plays, the boss is pushed toward its stored target during fixed
            // time windows. current_at is the clip time in seconds, from normalizedTime × length.
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                if (_attack0_target != null)
                {
                    float current_at = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    if (current_at > 0.133f && current_at < 0.8f)
                    {
                        Vector3 target_pos = _attack0_target.position;
                        // The aim point is pulled back 0.3 units along the facing direction, so
                        // the boss stops in front of the hero and not on top of it.
                        target_pos.x -= _monster.getDir() * 0.3f;
                        _atk2_move_dir = (target_pos - transform.position).normalized;
                        Vector2 target_vector = (target_pos - transform.position);
                        // The dash stops once the boss is within 2 units horizontally of the aim
                        // point. Movement offsets are only written while the gap is wider.
                        if (Mathf.Abs(target_vector.x) <= 2f)
                        {
                            return;
                        }
                        if (target_vector.magnitude < 0.1f)
                        {
                            _atk2_move_dir = Vector2.zero;
                        }
                        // attack0 dash speed is 5 × 1.3 = 6.5 units along the normalized
                        // direction.
                        Vector2 atk_offset = _atk2_move_dir * _atk2_move_speed * 1.3f;
                        _monster.moveHandler.offset_x = atk_offset.x;
                        _monster.moveHandler.offset_y = atk_offset.y;
                    }
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
                if (_attack1_target != null)
                {
                    float current_at = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    // attack1 uses a short burst from 0.483 to 0.6 seconds at 5 × 4 = 20 units,
                    // aiming 0.8 units short of the hero.
                    if(current_at > 0.483f && current_at < 0.6f)
                    {
                        Vector3 target_pos = _attack1_target.position;
                        target_pos.x -= _monster.getDir() * 0.8f;
                        _atk2_move_dir = (target_pos - transform.position).normalized;
                        Vector2 target_vector = (target_pos - transform.position);
                        if (Mathf.Abs(target_vector.x) <= 1f)
                        {
                            return;
                        }
                        if(target_vector.magnitude < 0.1f)
                        {
                            _atk2_move_dir = Vector2.zero;
                        }
                        Vector2 atk_offset = _atk2_move_dir * _atk2_move_speed * 4f;
                        _monster.moveHandler.offset_x = atk_offset.x;
                        _monster.moveHandler.offset_y = atk_offset.y;
                    }
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
            {
                if (_attack2_target != null)
                {
                    float current_at = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    // attack2 has two phases. The first, from 0.183 to 0.433 seconds, aims 2 units
                    // short at speed 7. The second, from 0.45 to 0.967 seconds, aims 0.9 units
                    // short at speed 5.5. Both stop within 2 units horizontally.
                    if (current_at > 0.183f && current_at < 0.433f)
                    {
                        Vector3 target_pos = _attack2_target.position;
                        target_pos.x -= _monster.getDir() * 2f;
                        _atk2_move_dir = (target_pos - transform.position).normalized;
                        Vector2 target_vector = (target_pos - transform.position);
                        if (Mathf.Abs(target_vector.x) <= 2f)
                        {
                            return;
                        }
                        if (target_vector.magnitude < 0.1f)
                        {
                            _atk2_move_dir = Vector2.zero;
                        }
                        Vector2 atk_offset = _atk2_move_dir * _atk2_move_speed * 1.4f;
                        _monster.moveHandler.offset_x = atk_offset.x;
                        _monster.moveHandler.offset_y = atk_offset.y;
                    }
                    else if(current_at > 0.45f && current_at < 0.967f)
                    {
                        Vector3 target_pos = _attack2_target.position;
                        target_pos.x -= _monster.getDir() * 0.9f;
                        _atk2_move_dir = (target_pos - transform.position).normalized;
                        Vector2 target_vector = (target_pos - transform.position);
                        if (Mathf.Abs(target_vector.x) <= 2f)
                        {
                            return;
                        }
                        if (target_vector.magnitude < 0.1f)
                        {
                            _atk2_move_dir = Vector2.zero;
                        }
                        Vector2 atk_offset = _atk2_move_dir * _atk2_move_speed * 1.1f;
                        _monster.moveHandler.offset_x = atk_offset.x;
                        _monster.moveHandler.offset_y = atk_offset.y;
                    }
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillA"))
            {
                if (_skillA_target != null)
                {
                    float current_at = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    // skillA aims 0.8 units short and stops within 1.5 units horizontally, at
                    // speed 5 × 1.8 = 9.
                    if (current_at > 0.267f && current_at < 0.767f)
                    {
                        Vector3 target_pos = _skillA_target.position;
                        target_pos.x -= _monster.getDir() * 0.8f;
                        _atk2_move_dir = (target_pos - transform.position).normalized;
                        Vector2 target_vector = (target_pos - transform.position);
                        if (Mathf.Abs(target_vector.x) <= 1.5f)
                        {
                            return;
                        }
                        if (target_vector.magnitude < 0.1f)
                        {
                            _atk2_move_dir = Vector2.zero;
                        }
                        Vector2 atk_offset = _atk2_move_dir * _atk2_move_speed * 1.8f;
                        _monster.moveHandler.offset_x = atk_offset.x;
                        _monster.moveHandler.offset_y = atk_offset.y;
                    }
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.discover"))
            {
                float current_at = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                // Between 0.333 and 0.5 seconds into discover, the boss is placed at the fixed
                // world point (20, 0, 0) every frame of that window.
                if(current_at > 0.333f && current_at < 0.5f)
                {
                    Vector3 temp_pos = new Vector3(20f, 0f, 0f);
                    transform.position = temp_pos;
                }
            }
        }

        /// <summary>
        /// Sets a shared minimum cooldown. After any attack starts, every move timer and the phase
        /// timer are raised to at least 1 second. A timer at 0.3 becomes 1, and a timer at 4 stays
        /// 4.
        /// </summary>
        private void FlushAttackCD()
        {
            if(_attack0_timer < 1f)
            {
                _attack0_timer = 1f;
            }

            if (_attack1_timer < 1f)
            {
                _attack1_timer = 1f;
            }

            if (_attack2_timer < 1f)
            {
                _attack2_timer = 1f;
            }

            if (_attack3_timer < 1f)
            {
                _attack3_timer = 1f;
            }

            if (_skill_timer < 1f)
            {
                _skill_timer = 1f;
            }

            if (_skillA_timer < 1f)
            {
                _skillA_timer = 1f;
            }

            if (_skillC_timer < 1f)
            {
                _skillC_timer = 1f;
            }

            if (_skillD_timer < 1f)
            {
                _skillD_timer = 1f;
            }

            if (_state_timer < 1f)
            {
                _state_timer = 1f;
            }
        }

        private void UpdateBattleMove()
        {
            // The move target is re-evaluated every 1 to 2 seconds, or at once if there is none. A
            // dead target is dropped, and a null target becomes the nearest hero. Otherwise the
            // target may switch to a random hero that MyAI.getRandomTransformDiscovered returns
            // for the 6 unit range.
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0f || move_target == null)
            {
                if(reset_move_target_timer < 0f && move_target != null)
                {
                    Creature hero = move_target.GetComponent<Creature>();
                    if(hero != null && !hero.IsAlive)
                    {
                        move_target = null;
                    }
                }
                
                reset_move_target_timer = Random.Range(1f, 2f);
                if (move_target == null)
                {
                    move_target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
                else
                {

                    Transform temp = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6f);
                    if (temp != null)
                    {
                        move_target = temp;
                    }
                }
            }
            if(move_target == null)
            {
                return;
            }

            // A new waypoint at most 8 units from the target and more than 4 from the boss,
            // measured with MyMath.DistanceYHalf.
            if (isNeedResetMoveP)
            {
                isNeedResetMoveP = false;
                isMoveToP = true;
                move_2_p = getSuitMoveP(move_target, 8, 4);
            }

            // Movement offsets are written only when _monsterAnim.move() returns true.
            if (_monsterAnim.move())
            {
                if (isMoveToP)
                {
                    Vector2 move_to_p_dir = (move_2_p - (Vector2)transform.position);
                    // Vertical error is multiplied by 4 before normalizing, so the boss lines up
                    // vertically faster. This matters because every attack window needs a small
                    // vertical gap.
                    move_to_p_dir.y *= 4;
                    move_to_p_dir = move_to_p_dir.normalized * _monster.MoveSpeed * 1.2f;
                    _monster.moveHandler.offset_x = move_to_p_dir.x;
                    _monster.moveHandler.offset_y = move_to_p_dir.y;
                    if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0f)
                    {
                        _monster.moveHandler.needTurn = true;
                    }

                    // Arriving within 0.2 units of the waypoint ends the waypoint phase. The next
                    // frame chases the target directly.
                    if (MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
                    {
                        isMoveToP = false;
                        return;
                    }
                }
                else
                {
                    float distance_y_half = MyMath.DistanceYHalf(move_target.position, transform.position);
                    float distance_x = Mathf.Abs(move_target.position.x - transform.position.x);
                    float distance_y = Mathf.Abs(move_target.position.y - transform.position.y);
                    if (isMoveAway)
                    {
                        // Retreat direction. Negating x moves the boss away horizontally, and
                        // tripling y keeps it closing the vertical gap.
                        Vector2 offset_vect = (Vector2)(move_target.position - transform.position);
                        offset_vect.x *= -1;
                        offset_vect.y *= 3;
                        offset_vect = offset_vect.normalized * _monster.MoveSpeed * 1.3f;
                        _monster.moveHandler.offset_x = offset_vect.x;
                        _monster.moveHandler.offset_y = offset_vect.y;
                        if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0f)
                        {
                            _monster.moveHandler.needTurn = true;
                        }

                        // When the retreat timer expires, the boss goes to Rest for 0.5 to 1.5
                        // seconds. UpdateBattleMove only runs in Battle, so this always ends the
                        // Battle phase early.
                        moveAway_timer -= Time.deltaTime;
                        if (moveAway_timer < 0f)
                        {
                            isMoveAway = false;
                            if (_state == TheGod_State.Battle)
                            {
                                _state_timer = Random.Range(0.5f, 1.5f);
                            }
                            _state = TheGod_State.Rest;
                            return;
                        }
                    }
                    else
                    {
                        Vector2 move_to_taget_dir = (Vector2)(move_target.position - transform.position);
                        move_to_taget_dir.y *= 4;
                        move_to_taget_dir = move_to_taget_dir.normalized * _monster.MoveSpeed;
                        _monster.moveHandler.offset_x = move_to_taget_dir.x;
                        _monster.moveHandler.offset_y = move_to_taget_dir.y;
                        if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0f)
                        {
                            _monster.moveHandler.needTurn = true;
                        }

                        // The boss reacts when it is close by DistanceYHalf (under 4) or more
                        // vertically than horizontally offset from the target. Random.Range(0, 10)
                        // < 4 gives a 40% chance to pick a new waypoint and a 60% chance to
                        // retreat for 0.5 to 2 seconds.
                        if (distance_y_half < 4f || distance_x < distance_y)
                        {
                            if (Random.Range(0, 10) < 4)
                            {
                                isNeedResetMoveP = true;
                                return;
                            }
                            isMoveAway = true;
                            moveAway_timer = Random.Range(0.5f, 2f);
                        }
                    }
                }
            }
        }

        private Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            // Fallback point, the arena centre. With LB (0,0) and RT (10,4) it is (5,2).
            Vector2 default_p = new Vector2((LB_corner.x + RT_corner.x) / 2f, (LB_corner.y + RT_corner.y) / 2f);
            // Up to 10 random grid points are tried. A point is accepted when it is more than 3
            // and less than the max from the target, more than the min from the boss, and more
            // horizontally than vertically offset from the target.
            for(int i = 0; i < 10; i++)
            {
                int rand_index = Random.Range(0, _move_points_list.Count);
                Vector2 move_point = _move_points_list[rand_index];
                float away_2_target = MyMath.DistanceYHalf(target.position, move_point);
                float away_2_self = MyMath.DistanceYHalf(transform.position, move_point);
                float distance_x = Mathf.Abs(target.position.x - move_point.x);
                float distance_y = Mathf.Abs(target.position.y - move_point.y);

                if (away_2_target < away_2_target_max && away_2_target > 3f &&
                    away_2_self > away_2_self_min && distance_x > distance_y)
                {
                    return move_point;
                }
            }
            Debug.Log("boss to center");
            return default_p;
        }

        #region 复活中挣扎

        /// <summary>
        /// Observer callback for every CharacterBeAttacked event. If the boss is in skillA when any
        /// such event arrives, it jumps to the start of skillB.
        /// </summary>
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.CharacterBeAttacked)
            {
                if (Animator.StringToHash("Base Layer.skillA") == _monsterAnim.cur_stateInfo.fullPathHash)
                {
                    _monsterAnim.animator.Play("skillB", 0, 0f);
                    // Update(0) applies the Play at once, so cur_stateInfo reports skillB within
                    // the same frame.
                    _monsterAnim.animator.Update(0f);
                }
            }
        }

        public void ClearSelfFromSub()
        {
            // Must be paired with the addObserver in Start. BossDie calls it.
            CharacterBeAttackedSub.GetInstance().removeObserver(this);
        }
        #endregion

        #region 存档相关

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            // Keys must match the ones read in RestoreState exactly. Target transforms are not
            // stored.
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("_isStartAI", _isStartAI);
            saveDict.SetAttribute("_isBossDead", _isBossDead);
            // The enum is stored as its int value. Vector2 fields are widened to Vector3 with z
            // set to 0.
            saveDict.SetAttribute("_state", (int)_state);
            saveDict.SetAttribute("_state_timer", _state_timer);
            saveDict.SetAttribute("_isHadStartAnim", _isHadStartAnim);

            saveDict.SetAttribute("_attack0_timer", _attack0_timer);
            saveDict.SetAttribute("_attack1_timer", _attack1_timer);
            saveDict.SetAttribute("_attack2_timer", _attack2_timer);
            saveDict.SetAttribute("_attack3_timer", _attack3_timer);
            saveDict.SetAttribute("_skill_timer", _skill_timer);
            saveDict.SetAttribute("_skillA_timer", _skillA_timer);
            saveDict.SetAttribute("_skillC_timer", _skillC_timer);
            saveDict.SetAttribute("_skillD_timer", _skillD_timer);
            saveDict.SetAttribute("_reset_target_list_timer", _reset_target_list_timer);

            saveDict.SetAttribute("_atk2_move_dir", (Vector3)_atk2_move_dir);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
            saveDict.SetAttribute("isNeedResetMoveP", isNeedResetMoveP);
            saveDict.SetAttribute("isMoveToP", isMoveToP);
            saveDict.SetAttribute("isMoveAway", isMoveAway);
            saveDict.SetAttribute("moveAway_timer", moveAway_timer);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            // Reads the same keys back. The base class is restored first, as in SetSaveState.
            saveDict.TryGetAttribute("_isStartAI", out _isStartAI);
            saveDict.TryGetAttribute("_isBossDead", out _isBossDead);
            int state_tmp;
            saveDict.TryGetAttribute("_state", out state_tmp);
            // A missing key leaves state_tmp at its out default of 0, which casts to Ready.
            _state = (TheGod_State)state_tmp;
            saveDict.TryGetAttribute("_state_timer", out _state_timer);
            saveDict.TryGetAttribute("_isHadStartAnim", out _isHadStartAnim);

            saveDict.TryGetAttribute("_attack0_timer", out _attack0_timer);
            saveDict.TryGetAttribute("_attack1_timer", out _attack1_timer);
            saveDict.TryGetAttribute("_attack2_timer", out _attack2_timer);
            saveDict.TryGetAttribute("_attack3_timer", out _attack3_timer);
            saveDict.TryGetAttribute("_skill_timer", out _skill_timer);
            saveDict.TryGetAttribute("_skillA_timer", out _skillA_timer);
            saveDict.TryGetAttribute("_skillC_timer", out _skillC_timer);
            saveDict.TryGetAttribute("_skillD_timer", out _skillD_timer);
            saveDict.TryGetAttribute("_reset_target_list_timer", out _reset_target_list_timer);

            // The vectors are read by ref into zeroed Vector3 temporaries, and the Vector2
            // conversion then drops z.
            Vector3 move_dir_tmp = default(Vector3);
            saveDict.TryGetAttribute("_atk2_move_dir", ref move_dir_tmp);
            _atk2_move_dir = move_dir_tmp;
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            Vector3 move_p_tmp = default(Vector3);
            saveDict.TryGetAttribute("move_2_p", ref move_p_tmp);
            move_2_p = move_p_tmp;
            saveDict.TryGetAttribute("isNeedResetMoveP", out isNeedResetMoveP);
            saveDict.TryGetAttribute("isMoveToP", out isMoveToP);
            saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
            saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
        }
        #endregion
    }
}

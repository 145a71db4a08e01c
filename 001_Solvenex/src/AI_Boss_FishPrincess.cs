/*
 * Runs a boss enemy's AI on the master client. Each frame Update passes a set of gates, runs the
 * handler for the current state (Ready, Rest, Battle or Rampage), refreshes the shared list of
 * heroes the attacks may pick from, and then steers the body while an attack animation plays.
 * Battle movement picks a move target and a move type, and each has its own timer. Each attack
 * check waits on its own cooldown, then tries random heroes from the shared list against a
 * distance window, and two of the checks also command a companion pet. Falling rocks take their
 * positions from a seed read from the monster's Sync_Seed, and SetSaveState/RestoreState write and
 * read the AI state by string key.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using DrareRix;
using UnityEngine;
using WeldaRio.LudeoScript;

namespace Solvenex
{
    /// <summary>
    /// Members used here but not declared here (photonView, delay_ai_timer, GetHelpingHero) are
    /// inherited from BossAI.
    /// </summary>
    public class AI_Boss_FishPrincess : BossAI
    {
        /// <summary>
        /// Ready waits until a hero comes within 10 units in x or the boss loses HP. Rest idles
        /// until its timer runs out. Battle and Rampage both move and attack, and only Rampage adds
        /// the dash attack.
        /// </summary>
        private enum FishPrincess_State
        {
            Ready,
            Rest,
            Battle,
            Rampage
        }

        /// <summary>
        /// None means the next battle-move tick picks a new type. Each of the other values is a
        /// movement mode that ends on its own timer or when it arrives.
        /// </summary>
        private enum MoveType
        {
            None,
            Direct,
            Away,
            SelectPos,
            Run
        }

        /// <summary>
        /// LB_corner and RT_corner are the lower-left and upper-right corners of the arena. They
        /// build the move-point grid, clamp attack target positions and bound random rock
        /// positions. Each axis needs LB &lt;= RT, or the grid in Start stays empty.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;

        private AI_Boss_FishPet _fishPet;

        private DDSystem _ddSystem;
        private Monster _monster;
        private MonsterAnim _monsterAnim;
        /// <summary>
        /// Starts as Ready, the first enum value.
        /// </summary>
        FishPrincess_State _state;
        /// <summary>
        /// Counted down only in Rest; the other states only set it.
        /// </summary>
        float _state_timer;
        /// <summary>
        /// Seconds until the attack target list is rebuilt. It starts at zero, so the first Update
        /// rebuilds the list.
        /// </summary>
        float _reset_target_list_timer;
        private List<Creature> _attack_target_list;

        private Transform _move_target;
        /// <summary>
        /// Seconds until the move target is re-evaluated; it is reset to 1 on each re-evaluation.
        /// </summary>
        float _reset_move_target_timer;
        MoveType _move_type;
        float _move_type_timer;
        Vector2 _move_2_pos;
        /// <summary>
        /// Grows while the move handler reports a block and shrinks while it does not. Passing 2
        /// seconds forces a reposition.
        /// </summary>
        float _move_block_timer;
        Vector3 _step_back_target_pos;
        float _step_back_move_spd = 9f;
        /// <summary>
        /// Grid points one unit apart inside the arena, filled in Start and sampled by
        /// GetSuitMoveP.
        /// </summary>
        List<Vector2> move_points_list;

        /// <summary>
        /// Each flag switches off one attack check entirely. The check returns before its cooldown
        /// counts down, so the timer is frozen while the flag is false.
        /// </summary>
        public bool isCanUpdateFrontDashHit = true;
        public bool isCanUpdateHomeRunAttack = true;
        public bool isCanUpdateDashAttack = true;
        public bool isCanUpdateStepBack = true;
        public bool isCanUpdatePetBack = true;
        public bool isCanUpdatePetAttack = true;

        /// <summary>
        /// True while the current dash direction has not yet been sent to other clients. It is set
        /// back to true whenever the boss is not dashing or not in a tracked attack animation.
        /// </summary>
        bool _sync_dash_info_flag = true;
        /// <summary>
        /// Speed of the lunge applied during the attack0 movement window.
        /// </summary>
        float _attack0_speed = 12;
        float _attack0_speed_factor = 3f;
        /// <summary>
        /// Point the attack0 lunge moves toward. It keeps following the hero early in the animation
        /// and is then frozen.
        /// </summary>
        Vector3 _attack0_target_pos;

        /// <summary>
        /// Speed of the lunge applied during the dashAttack movement window.
        /// </summary>
        float _dash_speed = 12;
        float _dash_speed_factor = 2.3f;
        Vector3 _dash_target_pos;

        /// <summary>
        /// Each cooldown timer counts down only while its check runs. The serialized intervals next
        /// to the timers are overwritten in Start.
        /// </summary>
        float _front_dash_hit_timer;
        [SerializeField]
        float _front_dash_hit_interval;
        /// <summary>
        /// Hero picked when attack0 was triggered; UpdateAttackingMove_0 reads it.
        /// </summary>
        Transform _front_dash_hit_target;
        float _home_run_attack_timer;
        [SerializeField]
        float _home_run_attack_interval;
        /// <summary>
        /// Hero picked when attack2 was triggered; it steers the dash direction during that
        /// animation.
        /// </summary>
        Transform _home_run_attack_target;
        float _step_back_timer;
        [SerializeField]
        float _step_back_interval;
        /// <summary>
        /// Hero picked when the skill animation was triggered; it steers the dash direction during
        /// that animation.
        /// </summary>
        Transform _step_back_target;
        /// <summary>
        /// Prefab instantiated once for each falling rock.
        /// </summary>
        [SerializeField]
        GameObject m_fallRock;
        float _dash_attack_timer;
        [SerializeField]
        float _dash_attack_interval;
        /// <summary>
        /// Hero picked when dashAttack was triggered; UpdateAttackingMove_dash reads it.
        /// </summary>
        Transform _dash_attack_target;
        /// <summary>
        /// AnimEvtFallRock_seed is captured when AnimEvtFallRock_index is 0. The index counts rocks
        /// within a batch of 10, and each rock seeds Random with seed + index*10.
        /// </summary>
        int AnimEvtFallRock_seed;
        int AnimEvtFallRock_index;

        float _pet_back_attack_timer;
        [SerializeField]
        float _pet_back_attack_interval;
        float _pet_do_attack_timer;
        [SerializeField]
        float _pet_do_attack_interval;
        /// <summary>
        /// m_player_around_rate is the probability that a rock lands near a random hero, and
        /// m_boss_around_rate is the added band for landing near the boss. With 0.2 and 0.3, a roll
        /// below 0.2 lands near a hero, a roll between 0.2 and 0.5 lands near the boss, and any
        /// other roll lands at a random point in the arena.
        /// </summary>
        [SerializeField]
        float m_player_around_rate = 0.2f;
        [SerializeField]
        float m_boss_around_rate = 0.3f;

        /// <summary>
        /// Caches components, builds the move grid, sets the cooldown intervals with their
        /// player-count and difficulty scaling, and staggers the first cooldowns.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            _monster = GetComponent<Monster>();
            _monsterAnim = GetComponent<MonsterAnim>();
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            _attack_target_list = new List<Creature>();
            move_points_list = new List<Vector2>();
            // Steps from LB to RT by 1 on each axis. For example, LB (0,0) and RT (2,1) give x =
            // 0,1,2 and y = 0,1, six points. A fractional corner keeps its fraction: LB.x 0.5 with
            // RT.x 2 gives 0.5 and 1.5.
            for (float i = LB_corner.x; i <= RT_corner.x; i++)
            {
                for (float j = LB_corner.y; j <= RT_corner.y; j++)
                {
                    move_points_list.Add(new Vector2(i, j));

                }
            }

            // Fixed intervals in seconds; these replace any values set on the serialized fields.
            _front_dash_hit_interval = 8f;
            _home_run_attack_interval = 5f;
            _dash_attack_interval = 12f;
            _step_back_interval = 5f;
            _pet_back_attack_interval = 10f;
            _pet_do_attack_interval = 12f;

            // With three or more players, home-run drops from 5 s to 4 s and dash attack from 12 s
            // to 9.6 s.
            if (GameSettingMgr.singleton.player_num >= 3)
            {
                _home_run_attack_interval *= 0.8f;
                _dash_attack_interval *= 0.8f;
            }
            // Nightmare shortens the step-back interval from 5 s to 4 s.
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                _step_back_interval *= 0.8f;
            }

            // Each first cooldown is a random value between zero and its interval, so the attacks
            // become available at different moments.
            _front_dash_hit_timer = Random.Range(0, _front_dash_hit_interval);
            _home_run_attack_timer = Random.Range(0, _home_run_attack_interval);
            _dash_attack_timer = Random.Range(0, _dash_attack_interval);
            _step_back_timer = Random.Range(0, _step_back_interval);
            _pet_back_attack_timer = Random.Range(0, _pet_back_attack_interval);
            _pet_do_attack_timer = Random.Range(0, _pet_do_attack_interval);

            // Searches the parent and all of its descendants, so the pet can be any object under
            // the same parent.
            _fishPet = transform.parent.GetComponentInChildren<AI_Boss_FishPet>();
        }

        void HotFix_0_Str(string str) { }
        void HotFix_1_Str(string str) { }
        /// <summary>
        /// Gates run in order: active view, alive, master client, start delay, all heroes dead.
        /// Only the master client makes decisions. The dash direction reaches other clients through
        /// an RPC.
        /// </summary>
        void Update()
        {
            if (!photonView.isActived) return;
            if (!_monster.IsAlive)
            {
                return;
            }
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // When delay_ai_timer crosses zero, the move handler is told to reset its direction.
            // The AI still skips that frame and starts on the next one.
            if (delay_ai_timer > 0)
            {
                delay_ai_timer -= Time.deltaTime;
                if (delay_ai_timer <= 0)
                {
                    _monster.moveHandler.needResetDir = true;
                }
                return;
            }

            if (_ddSystem.isHerosDie())
            {
                return;
            }

            // The state handlers run before UpdateAttackTargetList, so attack checks in this frame
            // use the list from the last rebuild. On the first frame that list is still empty.
            if (_state == FishPrincess_State.Ready)
            {
                UpdateWithState_Ready();
            }
            else if (_state == FishPrincess_State.Rest)
            {
                UpdateWithState_Rest();
            }
            else if (_state == FishPrincess_State.Battle)
            {
                UpdateWithState_Battle();
            }
            else if (_state == FishPrincess_State.Rampage)
            {
                UpdateWithState_Rampage();
            }

            UpdateAttackTargetList();
            // Runs in every state, including Ready, because it depends only on the current
            // animator state.
            UpdateAttackingMove();
        }


        void UpdateWithState_Ready()
        {
            // Only the x gap is compared, so a hero at any height within 10 units horizontally
            // starts the fight.
            foreach (var item in _ddSystem.heros)
            {
                if (Mathf.Abs(item.transform.position.x - transform.position.x) < 10f)
                {
                    _state = FishPrincess_State.Battle;
                    _state_timer = Random.Range(3f, 10f);
                    return;
                }
            }

            // Taking any damage also starts the fight, even when no hero is near.
            if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
            {
                _state = FishPrincess_State.Battle;
                _state_timer = Random.Range(3f, 10f);
                return;
            }
        }

        /// <summary>
        /// Plays idle every frame. When the timer runs out, the next state depends on HP: with max
        /// 1000, 501 HP gives Battle and 500 HP gives Rampage, because the test is strictly greater
        /// than half. The attack checks keep running while resting, except the dash attack.
        /// </summary>
        void UpdateWithState_Rest()
        {
            _monsterAnim.idle();
            _state_timer -= Time.deltaTime;
            if (_state_timer < 0)
            {
                _state_timer = Random.Range(3f, 10f);
                if (_monster.propertiesInspector.CurrentHp > _monster.propertiesInspector.maxHp * 0.5f)
                {
                    _state = FishPrincess_State.Battle;
                }
                else
                {
                    _state = FishPrincess_State.Rampage;
                }
            }

            UpdatePetBackAttack();
            UpdateHomeRunAttack();
            UpdateStepBack();
            UpdatePetDoAttack();
            UpdateFrontDashHit();
        }

        /// <summary>
        /// Moves first, then tries each attack in a fixed order. When several attacks are off
        /// cooldown in the same frame, the earlier check gets the first chance to start.
        /// </summary>
        void UpdateWithState_Battle()
        {
            UpdateBattleMove();

            UpdatePetBackAttack();
            UpdateFrontDashHit();
            UpdateHomeRunAttack();
            UpdatePetDoAttack();
            UpdateStepBack();
        }

        /// <summary>
        /// Same as Battle with the dash attack tried first. Only this state counts down the
        /// dash-attack cooldown.
        /// </summary>
        void UpdateWithState_Rampage()
        {
            UpdateBattleMove();

            UpdateDashAttack();
            UpdatePetBackAttack();
            UpdateFrontDashHit();
            UpdateHomeRunAttack();
            UpdatePetDoAttack();
            UpdateStepBack();
        }

        /// <summary>
        /// Plays the "born" animation and keeps the body collider off for 3.6 seconds.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            _monsterAnim.animator.CrossFade("born", 0.1f);
            StartCoroutine(StartAnim_Process());
        }

        IEnumerator StartAnim_Process()
        {
            _monster.BodyCollider.enabled = false;
            yield return new WaitForSeconds(3.6f);
            _monster.BodyCollider.enabled = true;
        }

        public override void BossDie()
        {
            base.BossDie();
            _monster.die();
        }

        /// <summary>
        /// Rebuilds the list once per second. When GetHelpingHero returns a hero, the list holds
        /// only that hero and the next rebuild is delayed to 10 seconds. Otherwise the list holds
        /// every living Creature under the hero layer. With no heroes the list is empty, and every
        /// attack check loops zero times.
        /// </summary>
        void UpdateAttackTargetList()
        {
            if (_reset_target_list_timer > 0)
            {
                _reset_target_list_timer -= Time.deltaTime;
                return;
            }

            _reset_target_list_timer = 1f;

            _attack_target_list.Clear();

            Transform helper = GetHelpingHero();

            if (helper != null)
            {
                _attack_target_list.Add(helper.GetComponent<Creature>());
                _reset_target_list_timer = 10f;
            }
            else
            {
                for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
                {
                    Creature hero = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();

                    if (hero != null && hero.IsAlive)
                    {
                        _attack_target_list.Add(hero);
                    }
                }
            }
        }

        /// <summary>
        /// Skips the frame when no move target exists. The block check may switch the move type to
        /// SelectPos before dispatch. UpdateMoveType_None returns false on every path, so a newly
        /// chosen type starts moving in the same frame.
        /// </summary>
        void UpdateBattleMove()
        {
            if (UpdateBattleMove_TargetSelect()) return;
            UpdateBattleMove_IfBlock();


            // The three distances are computed once and passed to whichever move type runs.
            float dist_2_target = MyMath.DistanceYHalf(_move_target.position, transform.position);
            float diff_2_target_x_abs = Mathf.Abs(_move_target.position.x - transform.position.x);
            float diff_2_target_y_abs = Mathf.Abs(_move_target.position.y - transform.position.y);

            if (_move_type == MoveType.None)
            {
                if (UpdateMoveType_None(dist_2_target, diff_2_target_x_abs, diff_2_target_y_abs)) return;
            }

            if (_move_type == MoveType.Direct)
            {
                UpdateMoveType_Direct(dist_2_target, diff_2_target_x_abs, diff_2_target_y_abs);
            }
            else if (_move_type == MoveType.Away)
            {
                UpdateMoveType_Away(dist_2_target, diff_2_target_x_abs, diff_2_target_y_abs);
            }
            else if (_move_type == MoveType.SelectPos)
            {
                UpdateMoveType_SelectPos(dist_2_target, diff_2_target_x_abs, diff_2_target_y_abs);
            }
            else if (_move_type == MoveType.Run)
            {
                UpdateMoveType_Run(dist_2_target, diff_2_target_x_abs, diff_2_target_y_abs);
            }
        }

        /// <summary>
        /// Decrements its timer every call and re-evaluates once per second or whenever there is no
        /// target. A dead target is dropped. With no target the nearest hero is taken; otherwise a
        /// random hero from getRandomTransformDiscovered with 6f may replace it. A helping hero
        /// overrides both. Returns true when the target is still null so the caller skips movement.
        /// </summary>
        bool UpdateBattleMove_TargetSelect()
        {
            _reset_move_target_timer -= Time.deltaTime;
            if (_reset_move_target_timer < 0 || _move_target == null)
            {
                if (_reset_move_target_timer < 0 && _move_target != null)
                {
                    Creature c = _move_target.GetComponent<Creature>();
                    if (c != null && !c.IsAlive)
                    {
                        _move_target = null;
                    }
                }

                _reset_move_target_timer = 1f;
                if (_move_target == null)
                {
                    _move_target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
                else
                {
                    Transform quick_target = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6f);

                    if (quick_target != null)
                    {
                        _move_target = quick_target;
                    }
                }

                Transform helper = GetHelpingHero();
                if (helper != null)
                {
                    _move_target = helper;
                }
            }

            if (_move_target == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The block time adds up while blocked and drains while free. For example, 1.5 s blocked
        /// then 0.5 s free leaves 1.0, so more than 1 further second of blocking triggers the
        /// reposition. The reposition is a SelectPos lasting 3–4 s toward a grid point near the
        /// target and at least 2.5 from the boss.
        /// </summary>
        bool UpdateBattleMove_IfBlock()
        {
            if (_monster.moveHandler.isBlock())
            {
                _move_block_timer += Time.deltaTime;
                if (_move_block_timer > 2)
                {
                    _move_block_timer = 0;
                    _move_type = MoveType.SelectPos;
                    _move_type_timer = Random.Range(3f, 4f);
                    _move_2_pos = GetSuitMoveP(_move_target, 8, 2.5f);
                }
            }
            else if (_move_block_timer > 0)
            {
                _move_block_timer -= Time.deltaTime;
            }

            return false;
        }

        /// <summary>
        /// A target far away mostly sideways (x gap above twice the y gap and above 4) leads to
        /// chasing. For example, gaps of 6 and 2 count as far. The chase is Run when the
        /// dash-attack cooldown has expired, which only counts down in Rampage, and Direct
        /// otherwise. Nearer targets get SelectPos with 3-in-10 odds, since the int range gives
        /// 0..9, and Away otherwise.
        /// </summary>
        bool UpdateMoveType_None(float dist_2_target, float diff_2_target_x_abs, float diff_2_target_y_abs)
        {
            if (diff_2_target_x_abs > diff_2_target_y_abs * 2 && diff_2_target_x_abs > 4)
            {
                if (diff_2_target_x_abs > 4f && _dash_attack_timer < 0)
                {
                    _move_type = MoveType.Run;
                    _move_type_timer = Random.Range(2f, 3f);
                }
                else
                {
                    _move_type = MoveType.Direct;
                    _move_type_timer = Random.Range(1f, 4f);
                }
            }
            else
            {
                if (Random.Range(0, 10) < 3)
                {
                    _move_type = MoveType.SelectPos;
                    _move_type_timer = Random.Range(2f, 4f);
                    _move_2_pos = GetSuitMoveP(_move_target, 8, 2f);
                }
                else
                {
                    _move_type = MoveType.Away;
                    _move_type_timer = Random.Range(1f, 2f);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns early when the move animation cannot start. The y component is weighted 4x
        /// before normalizing, so the vertical gap closes faster: a gap of (4,1) becomes (4,4),
        /// about (0.71,0.71) times MoveSpeed. The move ends when its timer runs out or when the
        /// boss is within 2 and nearly level; half the time it then rests 0.5–1 s.
        /// </summary>
        bool UpdateMoveType_Direct(float dist_2_target, float diff_2_target_x_abs, float diff_2_target_y_abs)
        {
            if (!_monsterAnim.move())
            {
                return true;
            }
            Vector2 v = _move_target.position - transform.position;
            v.y *= 4f;
            v = v.normalized * _monster.MoveSpeed;
            _monster.moveHandler.offset_x = v.x;
            _monster.moveHandler.offset_y = v.y;
            // A negative product means the target is on the side opposite the facing direction, so
            // a turn is requested.
            if ((_move_target.position.x - transform.position.x) * _monster.getDir() < 0) _monster.moveHandler.needTurn = true;

            _move_type_timer -= Time.deltaTime;
            if (_move_type_timer < 0 || (dist_2_target < 2 && diff_2_target_y_abs < 0.2f))
            {
                if (Random.Range(0, 10) < 5)
                {
                    _state = FishPrincess_State.Rest;
                    _state_timer = Random.Range(0.5f, 1);
                    _move_type = MoveType.None;
                    return true;
                }
                else
                {
                    _move_type = MoveType.None;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Negating x moves the boss away horizontally while y, weighted 3x, still closes the
        /// vertical gap. For example, a gap of (2,0.5) becomes (-2,1.5), or (-0.8,0.6) before
        /// speed. The boss keeps facing the target, and the move always ends in a short Rest.
        /// </summary>
        bool UpdateMoveType_Away(float dist_2_target, float diff_2_target_x_abs, float diff_2_target_y_abs)
        {
            if (!_monsterAnim.move())
            {
                return true;
            }
            Vector2 v = _move_target.position - transform.position;
            v.x *= -1;
            v.y *= 3f;
            v = v.normalized * _monster.MoveSpeed * 1.2f;
            _monster.moveHandler.offset_x = v.x;
            _monster.moveHandler.offset_y = v.y;
            if ((_move_target.position.x - transform.position.x) * _monster.getDir() < 0) _monster.moveHandler.needTurn = true;

            _move_type_timer -= Time.deltaTime;
            if (_move_type_timer < 0)
            {
                _state = FishPrincess_State.Rest;
                _state_timer = Random.Range(0.5f, 1);
                _move_type = MoveType.None;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks at 1.2x speed toward the picked grid point while facing the move target. It stops
        /// on arrival within 0.2 or when the timer runs out.
        /// </summary>
        bool UpdateMoveType_SelectPos(float dist_2_target, float diff_2_target_x_abs, float diff_2_target_y_abs)
        {
            if (!_monsterAnim.move())
            {
                return true;
            }
            Vector2 v = _move_2_pos - (Vector2)transform.position;
            v.y *= 4f;
            v = v.normalized * _monster.MoveSpeed * 1.2f;
            _monster.moveHandler.offset_x = v.x;
            _monster.moveHandler.offset_y = v.y;
            if ((_move_target.position.x - transform.position.x) * _monster.getDir() < 0) _monster.moveHandler.needTurn = true;

            if (MyMath.DistanceYHalf(_move_2_pos, transform.position) < 0.2f)
            {
                _move_type = MoveType.None;
                return true;
            }

            _move_type_timer -= Time.deltaTime;
            if (_move_type_timer < 0)
            {
                _move_type = MoveType.None;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sprints at 2x MoveSpeed and restores animator speed to 1 while running. It stops within
        /// 1 unit of the target or when the timer runs out.
        /// </summary>
        bool UpdateMoveType_Run(float dist_2_target, float diff_2_target_x_abs, float diff_2_target_y_abs)
        {
            if (!_monsterAnim.run())
            {
                return true;
            }
            _monsterAnim.animator.speed = 1f;
            Vector2 v = _move_target.position - transform.position;
            v.y *= 3f;
            v = v.normalized * _monster.MoveSpeed * 2f;
            _monster.moveHandler.offset_x = v.x;
            _monster.moveHandler.offset_y = v.y;
            if ((_move_target.position.x - transform.position.x) * _monster.getDir() < 0) _monster.moveHandler.needTurn = true;

            if (dist_2_target < 1f)
            {
                _move_type = MoveType.None;
                return true;
            }

            _move_type_timer -= Time.deltaTime;
            if (_move_type_timer < 0)
            {
                _move_type = MoveType.None;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches the current animator state's full path hash against each named attack state. Any
        /// other state resets the dash sync flag, so the next dash sends its direction once.
        /// </summary>
        void UpdateAttackingMove()
        {
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                UpdateAttackingMove_0();
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
                UpdateAttackingMove_1();
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
            {
                UpdateAttackingMove_2();
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack3"))
            {
                UpdateAttackingMove_3();
            }

            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill"))
            {
                UpdateAttackingMove_skill();
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillA"))
            {
                UpdateAttackingMove_skillA();
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillB"))
            {
                UpdateAttackingMove_skillB();
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillC"))
            {
                UpdateAttackingMove_skillC();
            }

            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
            {
                UpdateAttackingMove_dash();
            }
            else
            {
                _sync_dash_info_flag = true;
            }
        }

        /// <summary>
        /// Elapsed seconds are normalizedTime times the clip length. Between 0.25 s and 0.9 s the
        /// boss lunges at _attack0_speed. The aim point follows the hero until 0.5 s and is then
        /// held. A dir_factor of -1 aims one unit past the hero: when getDir() is 1, a hero at x 5
        /// gives a target x of 6.
        /// </summary>
        void UpdateAttackingMove_0()
        {
            float cur_time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
            if (cur_time > 0.25 && cur_time < 0.9f)
            {
                if (cur_time < 0.5f)
                {
                    _attack0_target_pos = UpdateAttackingMove_RefreshTargetPos(_front_dash_hit_target, -1f);
                }
                Vector2 diff = UpdateAttackingMove_GetDist(_attack0_target_pos);
                float spd = _attack0_speed;
                UpdateAttackingMove_SetMoveHandler(diff, spd);
            }
            else
            {
                _attack0_target_pos = UpdateAttackingMove_RefreshTargetPos(_front_dash_hit_target, -1f);
            }
        }

        void UpdateAttackingMove_1()
        {

        }

        /// <summary>
        /// During attack2 the dash direction tracks the home-run target.
        /// </summary>
        void UpdateAttackingMove_2()
        {
            UpdateAttackingMove_DashDir(_home_run_attack_target);
        }

        void UpdateAttackingMove_3()
        {

        }

        /// <summary>
        /// During skill the dash direction tracks the step-back target.
        /// </summary>
        void UpdateAttackingMove_skill()
        {
            UpdateAttackingMove_DashDir(_step_back_target);
        }

        void UpdateAttackingMove_skillA()
        {
        }

        void UpdateAttackingMove_skillB()
        {
        }

        void UpdateAttackingMove_skillC()
        {
        }

        /// <summary>
        /// The lunge runs between 0.23 s and 0.53 s, and the aim stops tracking at 0.35 s. A
        /// dir_factor of 0 aims at the hero's own position.
        /// </summary>
        void UpdateAttackingMove_dash()
        {
            float cur_time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
            if (cur_time > 0.23f && cur_time < 0.53f)
            {
                if (cur_time < 0.35)
                {
                    _dash_target_pos = UpdateAttackingMove_RefreshTargetPos(_dash_attack_target, 0);
                }
                Vector2 diff = UpdateAttackingMove_GetDist(_dash_target_pos);
                float spd = _dash_speed;
                UpdateAttackingMove_SetMoveHandler(diff, spd);
            }
            else
            {
                _dash_target_pos = UpdateAttackingMove_RefreshTargetPos(_dash_attack_target, 0);
            }
        }
        
        /// <summary>
        /// Within 0.2 units of the aim point the handler offsets are not written, so the previous
        /// values stay in place.
        /// </summary>
        void UpdateAttackingMove_SetMoveHandler(Vector2 diff, float speed)
        {
            if (diff.magnitude > 0.2f)
            {
                Vector2 v = diff.normalized * speed;
                _monster.moveHandler.offset_x = v.x;
                _monster.moveHandler.offset_y = v.y;
            }
        }

        /// <summary>
        /// A null target aims null_factor units ahead in the facing direction. The result is then
        /// clamped into the arena, but only out-of-range values are moved, and they are moved inset
        /// by corner_factor. For example, with LB.x at 0, an x of -1 becomes 0.3, while an x of 0.1
        /// is left unchanged.
        /// </summary>
        Vector3 UpdateAttackingMove_RefreshTargetPos(Transform target, float dir_factor, float null_factor = 3, float corner_factor = 0.3f)
        {
            Vector3 pos = transform.position;
            if (target == null)
            {
                pos = transform.position + Vector3.right * (float)_monster.getDir() * null_factor;
            }
            else
            {
                Vector3 v = target.position;
                v.x -= _monster.getDir() * dir_factor;
                pos = v;
            }
            if (pos.x < LB_corner.x) pos.x = LB_corner.x + corner_factor;
            if (pos.x > RT_corner.x) pos.x = RT_corner.x - corner_factor;
            if (pos.y < LB_corner.y) pos.y = LB_corner.y + corner_factor;
            if (pos.y > RT_corner.y) pos.y = RT_corner.y - corner_factor;
            return pos;
        }

        Vector2 UpdateAttackingMove_GetDist(Vector3 target)
        {
            // The subtraction gives a Vector3, and the conversion to the Vector2 return type drops
            // z.
            return target - transform.position;
        }

        /// <summary>
        /// True when the offset is longer than factor (0.2 by default).
        /// </summary>
        bool UpdateAttackingMove_CanRefreshSpeed(Vector2 diff, float factor = 0.2f)
        {
            if (diff.magnitude > factor)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// While isDashFont is true and the target is more than 2 units ahead in the facing
        /// direction, the dash aims at the target. The vertical part is capped at the horizontal
        /// size, which limits the angle to 45 degrees: a gap of (3,5) becomes (3,3). Other clients
        /// receive the direction once per dash through the RPC.
        /// </summary>
        void UpdateAttackingMove_DashDir(Transform target)
        {
            if (_monster.isDashFont)
            {
                if (target != null)
                {
                    Vector2 diff = target.position - transform.position;
                    if (_monster.getDir() * diff.x > 2f)
                    {
                        if (Mathf.Abs(diff.x) < Mathf.Abs(diff.y))
                        {
                            diff.y = Mathf.Abs(diff.x) * (diff.y > 0 ? 1 : -1);
                        }
                        _monster.dash_dir = new Vector2(diff.x, diff.y).normalized;

                        if (_sync_dash_info_flag)
                        {
                            _sync_dash_info_flag = false;
                            photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others
                            , _monster.dash_dir
                            );
                        }
                    }
                }
            }
            else
            {
                _sync_dash_info_flag = true;
            }
        }

        /// <summary>
        /// After the cooldown, and when an attack can start, it draws Count random picks from the
        /// list. Picks are with replacement, so a hero may be tried twice and another not at all. A
        /// hero 1.5–5 away in x and under 3 in y triggers attack0 and resets the cooldown to
        /// 0.8–1.2 of the interval, so 8 s gives 6.4–9.6 s. When no pick fits, the timer stays at
        /// or below zero and the check retries next frame.
        /// </summary>
        void UpdateFrontDashHit()
        {
            if (!isCanUpdateFrontDashHit) return;
            if (_front_dash_hit_timer > 0)
            {
                _front_dash_hit_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk()) return;
            for (int i = 0; i < _attack_target_list.Count; i++)
            {
                int index = Random.Range(0, _attack_target_list.Count);
                Creature hero = _attack_target_list[index];
                if (hero != null && hero.IsAlive)
                {
                    float dist_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                    float dist_y = Mathf.Abs(hero.transform.position.y - transform.position.y);
                    if (dist_x > 1.5f && dist_x < 5f && dist_y < 3)
                    {
                        TurnToTransform(hero.transform);
                        _front_dash_hit_timer = _front_dash_hit_interval * Random.Range(0.8f, 1.2f);
                        _front_dash_hit_target = hero.transform;
                        _monsterAnim.attack0();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Needs a hero very close and almost level (x under 2.2, y under 0.3). It plays attack2
        /// and resets the cooldown to 4–6 s from the 5 s base.
        /// </summary>
        void UpdateHomeRunAttack()
        {
            if (!isCanUpdateHomeRunAttack) return;
            if (_home_run_attack_timer > 0)
            {
                _home_run_attack_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk()) return;
            for (int i = 0; i < _attack_target_list.Count; i++)
            {
                int index = Random.Range(0, _attack_target_list.Count);
                Creature hero = _attack_target_list[index];
                if (hero != null && hero.IsAlive)
                {
                    float dist_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                    float dist_y = Mathf.Abs(hero.transform.position.y - transform.position.y);
                    if (dist_x < 2.2f && dist_y < 0.3f)
                    {
                        TurnToTransform(hero.transform);
                        _home_run_attack_timer = _home_run_attack_interval * Random.Range(0.8f, 1.2f);
                        _home_run_attack_target = hero.transform;
                        _monsterAnim.attack2();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Needs a hero within 1.5 in x and 1 in y. It plays skill, whose dash direction then
        /// tracks that hero.
        /// </summary>
        void UpdateStepBack()
        {
            if (!isCanUpdateStepBack) return;
            if (_step_back_timer > 0)
            {
                _step_back_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk()) return;
            for (int i = 0; i < _attack_target_list.Count; i++)
            {
                int index = Random.Range(0, _attack_target_list.Count);
                Creature hero = _attack_target_list[index];
                if (hero != null && hero.IsAlive)
                {
                    float dist_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                    float dist_y = Mathf.Abs(hero.transform.position.y - transform.position.y);
                    if (dist_x < 1.5f && dist_y < 1f)
                    {
                        TurnToTransform(hero.transform);
                        _step_back_timer = _step_back_interval * Random.Range(0.8f, 1.2f);
                        _step_back_target = hero.transform;
                        _monsterAnim.skill();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Needs a hero 1–2.5 away in x and under 2.5 in y. It plays dashAttack and resets the
        /// cooldown to 0.8–1.2 of the interval.
        /// </summary>
        void UpdateDashAttack()
        {
            if (!isCanUpdateDashAttack) return;
            if (_dash_attack_timer > 0)
            {
                _dash_attack_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk()) return;
            for (int i = 0; i < _attack_target_list.Count; i++)
            {
                int index = Random.Range(0, _attack_target_list.Count);
                Creature hero = _attack_target_list[index];
                if (hero != null && hero.IsAlive)
                {
                    float dist_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                    float dist_y = Mathf.Abs(hero.transform.position.y - transform.position.y);
                    if (dist_x > 1f && dist_x < 2.5f && dist_y < 2.5f)
                    {
                        TurnToTransform(hero.transform);
                        _dash_attack_timer = _dash_attack_interval * Random.Range(0.8f, 1.2f);
                        _dash_attack_target = hero.transform;
                        _monsterAnim.dashAttack();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the global Random state, reseeds it, picks a spawn point and restores the state,
        /// so other users of Random keep their sequence. With a seed of 100, the rocks of a batch
        /// use 100, 110, …, 190. After 10 rocks the owner draws a new Sync_Seed while the seeded
        /// state is still active, and every instance resets its index.
        /// </summary>
        void AnimEvtFallRock()
        {
            Vector2 born_p = transform.position;
            if (AnimEvtFallRock_index == 0) AnimEvtFallRock_seed = _monster.Sync_Seed;
            Random.State r = Random.state;
            Random.InitState(AnimEvtFallRock_seed + AnimEvtFallRock_index * 10);

            float chance = UnityEngine.Random.value;
            AnimEvtFallRock_index++;
            if (chance < m_player_around_rate)
            {
                // Near-hero placement lands within ±3 in x and ±1.5 in y of a random child of the
                // hero layer.
                Transform trans = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(Random.Range(0, _ddSystem.stageCtrl.cur_stage.hero_layer.childCount));
                born_p.x = trans.transform.position.x + Random.Range(-3f, 3f);
                born_p.y = trans.transform.position.y + Random.Range(-1.5f, 1.5f);
            }
            else if(chance > m_player_around_rate && chance < m_player_around_rate + m_boss_around_rate)
            {
                // Near-boss placement covers ±1.5 in x and -2 to +1 in y around the boss.
                born_p.x = transform.position.x + Random.Range(-1.5f, 1.5f);
                born_p.y = transform.position.y + Random.Range(-2f, 1f);
            }
            else
            {
                // Arena placement truncates to whole numbers.
                born_p.x = (int)Random.Range(LB_corner.x, RT_corner.x);
                born_p.y = (int)Random.Range(LB_corner.y, RT_corner.y);
            }

            if (_monster.IsOwner && AnimEvtFallRock_index >= 10)
            {
                _monster.Sync_Seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
                AnimEvtFallRock_index = 0;
            }
            else if (AnimEvtFallRock_index >= 10)
            {
                AnimEvtFallRock_index = 0;
            }

            Random.state = r;

            StartCoroutine(FallRock_Process(born_p));
        }

        /// <summary>
        /// All setup runs right away when StartCoroutine is called. The only yield comes after the
        /// rock is tagged, parented, placed, given the boss's attack as damage, set to the Enemy
        /// team and started on its activate animation.
        /// </summary>
        IEnumerator FallRock_Process(Vector2 born_p)
        {
            GameObject temp = Instantiate(m_fallRock);
            temp.transform.Find("noumenon/damageObject").tag = "eDamage_collider";
            temp.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            temp.transform.position = born_p;
            DamageInfo di = temp.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            di.damage = _monster.propertiesInspector.attack;
            Animator ani = temp.GetComponent<Animator>();
            ani.Play("activate");

            di.attacker_team_type = Creature.TeamType.Enemy;
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Needs a hero within 2 in x and 1 in y, a living pet more than 5 in x from the boss, and
        /// a pet that reports it can go back. It then plays skillA, calls the pet back, and zeroes
        /// the pet-attack cooldown so that check is ready at once.
        /// </summary>
        void UpdatePetBackAttack()
        {
            if (!isCanUpdatePetBack) return;
            if (_pet_back_attack_timer > 0)
            {
                _pet_back_attack_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk()) return;
            for (int i = 0; i < _attack_target_list.Count; i++)
            {
                int index = Random.Range(0, _attack_target_list.Count);
                Creature hero = _attack_target_list[index];
                Creature pet = _fishPet.creature;
                if (hero != null && hero.IsAlive && pet != null && pet.IsAlive)
                {
                    float dist_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                    float dist_y = Mathf.Abs(hero.transform.position.y - transform.position.y);
                    float pet_diff_x = Mathf.Abs(pet.transform.position.x - transform.position.x);
                    float pet_diff_y = Mathf.Abs(pet.transform.position.y - transform.position.y);
                    if (dist_x < 2f && dist_y < 1f && pet_diff_x > 5 && _fishPet.IsCanGoBack())
                    {
                        TurnToTransform(hero.transform);
                        _pet_back_attack_timer = _pet_back_attack_interval * Random.Range(0.8f, 1.2f);
                        _pet_do_attack_timer = 0;
                        _monsterAnim.skillA();
                        _fishPet.DoGoBack();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other attack checks, this one does not turn the boss toward the hero before
        /// playing skillB and ordering the pet attack.
        /// </summary>
        void UpdatePetDoAttack()
        {
            if (!isCanUpdatePetAttack) return;
            if (_pet_do_attack_timer > 0)
            {
                _pet_do_attack_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk()) return;
            for (int i = 0; i < _attack_target_list.Count; i++)
            {
                int index = Random.Range(0, _attack_target_list.Count);
                Creature hero = _attack_target_list[index];
                Creature pet = _fishPet.creature;
                if (hero != null && hero.IsAlive && pet != null && pet.IsAlive)
                {
                    float dist_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                    float dist_y = Mathf.Abs(hero.transform.position.y - transform.position.y);

                    float pet_diff_x = Mathf.Abs(pet.transform.position.x - transform.position.x);
                    float pet_diff_y = Mathf.Abs(pet.transform.position.y - transform.position.y);
                    float pet_diff_x2 = Mathf.Abs(pet.transform.position.x - hero.transform.position.x);
                    float pet_diff_y2 = Mathf.Abs(pet.transform.position.y - hero.transform.position.y);
                    if (CanUpdatePetDoAttack(dist_x, dist_y, pet_diff_x, pet_diff_y, pet_diff_x2, pet_diff_y2))
                    {
                        _pet_do_attack_timer = _pet_do_attack_interval * Random.Range(0.8f, 1.2f);
                        _monsterAnim.skillB();
                        _fishPet.DoPetAttack();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only the x gaps and the pet's readiness decide. With the boss at x 0, a pet at -2 and a
        /// hero at 6.5, the gaps are 6.5 &lt; 7, 2 &lt; 4 and 8.5 &gt; 4, so the check passes. With
        /// the pet at 3 and the hero at 6, the pet-to-hero gap of 3 fails.
        /// </summary>
        bool CanUpdatePetDoAttack(float diff_x_abs, float diff_y_abs
        , float diff_x_abs_pet, float diff_y_abs_pet
        , float diff_x_abs_target, float diff_y_abs_target
        )
        {
            return diff_x_abs < 7f
                && diff_x_abs_pet < 4f
                && diff_x_abs_target > 4f
                && _fishPet.IsCanPetAttack()
            ;
        }

        /// <summary>
        /// A product of zero, with the target straight above or below, requests no turn.
        /// </summary>
        void TurnToTransform(Transform t)
        {
            if (_monster.getDir() * (t.position.x - transform.position.x) < 0) _monster.moveHandler.needTurn = true;
        }

        /// <summary>
        /// 取得合适的位置
        /// </summary>
        /// <param name="target">目标</param>
        /// <param name="away_2_target_max">距离目标的最大距离</param>
        /// <param name="away_2_self_min">距离自身的最小距离</param>
        Vector2 GetSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            // Tries up to 10 random grid points and returns the first one that is more than 4 but
            // less than away_2_target_max from the target, more than away_2_self_min from the
            // boss, and offset from the target more in x than twice in y. When all tries fail, it
            // returns the arena centre.
            Vector2 result = new Vector2((LB_corner.x + RT_corner.x) / 2, (LB_corner.y + RT_corner.y) / 2);
            for (int i = 0; i < 10; i++)
            {
                int n = Random.Range(0, move_points_list.Count);
                Vector2 v = move_points_list[n];
                float dist_2_target = MyMath.DistanceYHalf(target.position, v);
                float dist_2_self = MyMath.DistanceYHalf(transform.position, v);
                float diff_2_target_x_abs = Mathf.Abs(target.position.x - v.x);
                float diff_2_target_y_abs = Mathf.Abs(target.position.y - v.y);
                if (dist_2_target < away_2_target_max && dist_2_target > 4f
                    && dist_2_self > away_2_self_min
                    && diff_2_target_x_abs > diff_2_target_y_abs * 2f)
                {
                    return v;
                }
            }
            return result;
        }

        /// <summary>
        /// Keys must match RestoreState exactly. Enums are written as ints and _move_2_pos is
        /// widened to Vector3. Target transforms, the hero list and the pet reference are not
        /// written.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("_state", (int)_state);
            saveDict.SetAttribute("_state_timer", _state_timer);
            saveDict.SetAttribute("_reset_target_list_timer", _reset_target_list_timer);

            saveDict.SetAttribute("_reset_move_target_timer", _reset_move_target_timer);
            saveDict.SetAttribute("_move_type", (int)_move_type);
            saveDict.SetAttribute("_move_type_timer", _move_type_timer);
            saveDict.SetAttribute("_move_2_pos", (Vector3)_move_2_pos);
            saveDict.SetAttribute("_move_block_timer", _move_block_timer);

            saveDict.SetAttribute("_sync_dash_info_flag", _sync_dash_info_flag);

            saveDict.SetAttribute("_attack0_target_pos", _attack0_target_pos);

            saveDict.SetAttribute("_dash_target_pos", _dash_target_pos);

            saveDict.SetAttribute("_front_dash_hit_timer", _front_dash_hit_timer);
            saveDict.SetAttribute("_home_run_attack_timer", _home_run_attack_timer);
            saveDict.SetAttribute("_step_back_timer", _step_back_timer);

            saveDict.SetAttribute("_dash_attack_timer", _dash_attack_timer);

            saveDict.SetAttribute("AnimEvtFallRock_seed", AnimEvtFallRock_seed);
            saveDict.SetAttribute("AnimEvtFallRock_index", AnimEvtFallRock_index);


            saveDict.SetAttribute("_pet_back_attack_timer", _pet_back_attack_timer);
            saveDict.SetAttribute("_pet_do_attack_timer", _pet_do_attack_timer);
        }

        /// <summary>
        /// Reads each key back with the same name. The enums are cast from the stored ints, and
        /// _move_2_pos goes through a Vector3 temporary before narrowing to Vector2.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            int int_temp;

            saveDict.TryGetAttribute("_state", out int_temp);
            _state = (FishPrincess_State)int_temp;
            saveDict.TryGetAttribute("_state_timer", out _state_timer);
            saveDict.TryGetAttribute("_reset_target_list_timer", out _reset_target_list_timer);

            saveDict.TryGetAttribute("_reset_move_target_timer", out _reset_move_target_timer);
            saveDict.TryGetAttribute("_move_type", out int_temp);
            _move_type = (MoveType)int_temp;
            saveDict.TryGetAttribute("_move_type_timer", out _move_type_timer);
            Vector3 v = Vector3.zero;
            saveDict.TryGetAttribute("_move_2_pos", ref v);
            _move_2_pos = v;
            saveDict.TryGetAttribute("_move_block_timer", out _move_block_timer);

            saveDict.TryGetAttribute("_sync_dash_info_flag", out _sync_dash_info_flag);

            saveDict.TryGetAttribute("_attack0_target_pos", ref _attack0_target_pos);

            saveDict.TryGetAttribute("_dash_target_pos", ref _dash_target_pos);

            saveDict.TryGetAttribute("_front_dash_hit_timer", out _front_dash_hit_timer);
            saveDict.TryGetAttribute("_home_run_attack_timer", out _home_run_attack_timer);
            saveDict.TryGetAttribute("_step_back_timer", out _step_back_timer);

            saveDict.TryGetAttribute("_dash_attack_timer", out _dash_attack_timer);

            saveDict.TryGetAttribute("AnimEvtFallRock_seed", out AnimEvtFallRock_seed);
            saveDict.TryGetAttribute("AnimEvtFallRock_index", out AnimEvtFallRock_index);


            saveDict.TryGetAttribute("_pet_back_attack_timer", out _pet_back_attack_timer);
            saveDict.TryGetAttribute("_pet_do_attack_timer", out _pet_do_attack_timer);
        }
    }
}

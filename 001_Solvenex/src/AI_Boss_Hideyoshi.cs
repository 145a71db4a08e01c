/*
 * Runs a networked boss's AI on the master client: each frame Update passes a series of gates,
 * then a small state machine (Ready, Battle, Rest) decides whether to move and which attacks to
 * try. Movement works by writing per-frame offsets into the monster's move handler and choosing
 * animator states. UpdateAttackingMove adds dashes timed to the elapsed seconds of the current
 * clip, and skill landings are done as RPC teleports. A hero list rebuilt once per second feeds
 * every attack check. Skill A also reacts to jumping heroes and to hits reported through the
 * observer callback, and save/restore copy timers and movement state by field name.
 */
using DrareRix;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solvenex
{
    /// <summary>
    /// Registers itself with MonsterBeAttackedSub in Start so that hit events reach onNotify;
    /// ClearSelfFromSub is the matching removal.
    /// </summary>
    public class AI_Boss_Hideyoshi : BossAI, Observer
    {
        /// <summary>
        /// Lower-left and upper-right corners of the area that movement points are drawn from;
        /// Start adds one point per whole-unit step between them, so if RT_corner is below
        /// LB_corner on either axis no points are added.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;

        private DDSystem _ddSystem;
        private Monster _monster;
        private DamageSourceInfo _damageSourceInfo;
        private MonsterAnim _monsterAnim;
        private DamageInfo _damageInfo;

        /// <summary>
        /// Ready waits for a hero to come near or for damage, Battle moves and attacks, and Rest
        /// idles but still attacks. Rampage has an empty case, so while in it the switch does
        /// nothing.
        /// </summary>
        private enum YakshaState { Ready, Rest, Battle, Rampage, }
        private YakshaState _state;
        /// <summary>
        /// Seconds left in the current Battle or Rest period; Ready does not use it.
        /// </summary>
        private float _stateTimer;
        /// <summary>
        /// Latched the first frame the monster is found dead; after that Update returns before any
        /// AI work.
        /// </summary>
        private bool _isBossDied = false;

        /// <summary>
        /// Candidate destinations for the SelectPos move mode, built once in Start from the two
        /// corners.
        /// </summary>
        private List<Vector2> _movePointsList;
        /// <summary>
        /// Living Creatures under the stage's hero layer; UpdateAttackTargetList rebuilds it every
        /// second, and every attack and skill check reads it.
        /// </summary>
        private List<Creature> _attackTargetList;

        /// <summary>
        /// Set when StartAnim plays the birth animation, so that StopPainting plays it only if it
        /// has not already been played.
        /// </summary>
        private bool _isHadStartAnim;
        /// <summary>
        /// None means UpdateBattleMove picks a new mode on its next call; each other mode runs
        /// until it arrives, its timer expires, or skill C resets it.
        /// </summary>
        private enum MoveType { None, Direct, Away, SelectPos, Run, }
        /// <summary>
        /// Hero being moved toward or around; at most once per second it is re-picked or dropped if
        /// dead.
        /// </summary>
        private Transform _moveTarget;
        private float _resetMoveTargetTimer;
        private MoveType _moveType;
        /// <summary>
        /// Seconds left in the current move mode.
        /// </summary>
        private float _moveTypeTimer;
        /// <summary>
        /// Destination used only by SelectPos, chosen by GETSuitMoveP.
        /// </summary>
        private Vector2 _move2P;
        /// <summary>
        /// Seconds spent blocked; grows while the move handler reports a block, shrinks while it
        /// does not, and triggers a SelectPos detour past 2 seconds.
        /// </summary>
        private float _moveBlockTimer;

        /// <summary>
        /// Each attack and skill has a countdown and a base interval. When the countdown reaches
        /// zero the attack is ready, and firing it resets the countdown to the interval times a
        /// random 0.8 to 1.2.
        /// </summary>
        private float _attack0Timer;
        private float _attack0Interval = 6f;
        private Transform _attack0Target;

        private float _attack1Timer;
        private float _attack1Interval = 8f;
        private Transform _attack1Target;
        /// <summary>
        /// Prefab shown for attack1 and also for the skill A landing.
        /// </summary>
        [SerializeField] private GameObject _attack1Effect;

        private float _skillATimer;
        private float _skillAInterval = 6;
        /// <summary>
        /// Where the skill A teleport lands, taken from a jumping hero or from whoever hit the
        /// boss.
        /// </summary>
        private Vector3 _skillATempPos = Vector3.zero;
        /// <summary>
        /// Keeps skill A to one landing effect at a time; it is cleared when that effect is
        /// destroyed 3 seconds later.
        /// </summary>
        private bool _isSkillAEffected;

        private float _skillBTimer;
        private float _skillBInterval = 12;
        private Transform _skillBTarget;

        private float _skillCTimer;
        private float _skillCInterval = 6f;
        private Transform _skillCTarget;
        /// <summary>
        /// Chosen at random on each skill C cast: true makes the zigzag dash go up first, false
        /// makes it go down first.
        /// </summary>
        private bool _skillCFirstUp;
        /// <summary>
        /// Effect spawned by AnimEvt_SkillC at the boss's position.
        /// </summary>
        [FormerlySerializedAs("_skillCEffect")] public GameObject skillCEffect;

        private Transform _attack03Target;
        private bool _isIaidoNeedChoice;
        private bool _syncDashInfoFlag;
        /// <summary>
        /// Base dash speed; UpdateAttackingMove multiplies it by 1.6 or 6 for attack1 and by 5 for
        /// skill C.
        /// </summary>
        private readonly float _atk2_move_speed = 5f;
        /// <summary>
        /// Direction of the dash currently being applied by UpdateAttackingMove.
        /// </summary>
        private Vector2 _atk2MoveDir;

        /// <summary>
        /// Countdown to the next rebuild of the attack target list.
        /// </summary>
        private float _resetTargetListTimer;

        protected override void Start()
        {
            // base.Start runs first. After that, the observer registration and the component
            // lookups set up everything Update reads.
            base.Start();
            MonsterBeAttackedSub.Instance.addObserver(this);
            this._monster = GetComponent<Monster>();
            this._monsterAnim = GetComponent<MonsterAnim>();
            // Both lookups need the named objects to exist; if Find returns null, the GetComponent
            // call throws.
            this._ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            this._damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Holds the inactive pose until StartAnim or StopPainting plays the birth animation.
            _monsterAnim.unactivated();

            // One point per whole unit in each axis, corners included; for example, LB (0,0) and
            // RT (3,2) give 4 × 3 = 12 points.
            this._movePointsList = new List<Vector2>();
            for (float i = LB_corner.x; i <= RT_corner.x; i += 1)
            {
                for (float j = LB_corner.y; j <= RT_corner.y; j += 1)
                {
                    _movePointsList.Add(new Vector2(i, j));
                }
            }

            this._attackTargetList = new List<Creature>();

            // Global cooldown scale from the game settings. With CD_Interval 0.5, the 8-second
            // attack1 interval becomes 4 seconds.
            _attack0Interval *= GameSettingMgr.singleton.CD_Interval;
            _attack1Interval *= GameSettingMgr.singleton.CD_Interval;
            _skillAInterval *= GameSettingMgr.singleton.CD_Interval;
            _skillBInterval *= GameSettingMgr.singleton.CD_Interval;
            _skillCInterval *= GameSettingMgr.singleton.CD_Interval;

            // Each first countdown is a random fraction of its interval, so the five attacks do
            // not all become ready on the same frame.
            _attack0Timer = Random.Range(0, _attack0Interval);
            _attack1Timer = Random.Range(0, _attack1Interval);
            _skillATimer = Random.Range(0, _skillAInterval);
            _skillBTimer = Random.Range(0, _skillBInterval);
            _skillCTimer = Random.Range(0, _skillCInterval);

            // Nightmare shortens attack1, skill B and skill C by 20%. It runs after the first
            // timers are drawn, so it only affects later cooldowns: with CD_Interval 1, attack1
            // goes from 8 to 6.4 seconds. Attack0 and skill A are unchanged.
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                _attack1Interval *= 0.8f;
                _skillBInterval *= 0.8f;
                _skillCInterval *= 0.8f;
            }
        }

        public override void StartAnim()
        {
            base.StartAnim();
            // Records that the birth animation has played so StopPainting does not repeat it.
            _isHadStartAnim = true;
            _monsterAnim.born();
        }

        public override void StopPainting()
        {
            base.StopPainting();

            // Plays the birth animation only if StartAnim has not already done so.
            if (!_isHadStartAnim)
            {
                _monsterAnim.born();
            }
        }

        public override void BossDie()
        {
            base.BossDie();
            // Runs the base boss death handling, then the monster's own death.
            _monster.die();
        }

        private void Update()
        {
            // The gates run in this order: an inactive view, a non-master client, the inherited
            // start delay, a dead boss, and dead heroes each end the frame before any AI logic
            // runs.
            if (!photonView.isActived)
            {
                return;
            }

            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // While the inherited delay_ai_timer is positive the AI only counts it down. On the
            // frame it reaches zero, it asks the move handler to reset direction.
            if (delay_ai_timer > 0)
            {
                delay_ai_timer -= Time.deltaTime;

                if (delay_ai_timer <= 0)
                {
                    _monster.moveHandler.needResetDir = true;
                }

                return;
            }

            if (_isBossDied)
            {
                return;
            }
            // Death is detected once here; the flag then makes the earlier check stop all later
            // frames.
            if (!_monster.IsAlive)
            {
                _isBossDied = true;
                return;
            }
            if (_ddSystem.isHerosDie())
            {
                return;
            }

            // Reset every frame because the Away and SelectPos modes raise the animator speed to
            // 1.3.
            _monsterAnim.animator.speed = 1f;

            switch (_state)
            {
                case YakshaState.Ready:
                    // A hero counts as discovered within 11 units horizontally, whatever the
                    // vertical gap.
                    bool isHeroDiscovered = _ddSystem.heros.Any(hero => Mathf.Abs(hero.transform.position.x - transform.position.x) < 11f);
                    if (isHeroDiscovered)
                    {
                        _state = YakshaState.Battle;
                        // A Battle period lasts 3 to 10 seconds before the boss rests.
                        _stateTimer = Random.Range(3f, 10f);
                        return;
                    }
                    else
                    {
                        // Any damage taken also wakes the boss, even if no hero is near.
                        if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
                        {
                            _state = YakshaState.Battle;
                            _stateTimer = Random.Range(3f, 10f);
                            return;
                        }
                    }
                    break;
                case YakshaState.Rest:
                    // Rest plays idle and does no movement, but all attack checks still run, so a
                    // hero who walks into range can still be hit.
                    _monsterAnim.idle();

                    UpdateAttack0();
                    UpdateSkillC();
                    UpdateSkillA();
                    UpdateSkillB();
                    UpdateAttack1();

                    _stateTimer -= Time.deltaTime;
                    if (_stateTimer < 0)
                    {
                        _state = YakshaState.Battle;
                        _stateTimer = Random.Range(3f, 10f);
                    }
                    break;
                case YakshaState.Battle:
                    // Movement is updated before the attacks, and the attack checks run in a fixed
                    // order, so when several are ready the earlier one gets the first chance to
                    // start.
                    UpdateBattleMove();
                    UpdateAttack0();
                    UpdateSkillC();
                    UpdateSkillA();
                    UpdateSkillB();
                    UpdateAttack1();

                    _stateTimer -= Time.deltaTime;
                    if (_stateTimer < 0)
                    {
                        // Rest periods from Battle are short, 0.5 to 1 second; the Away and Run
                        // modes can also end Battle early with a 0.3 to 1 second rest.
                        _state = YakshaState.Rest;
                        _stateTimer = Random.Range(0.5f, 1);
                    }
                    break;
                case YakshaState.Rampage:
                    break;
            }

            // These three run in every state that passes the gates, including Ready and Rest. That
            // way the target list stays fresh and dash or counter windows in a playing clip still
            // apply.
            UpdateAttackTargetList();
            UpdateAttackingMove();
            UpdateSkillA_WaitForJumpOrAttack();
        }

        private void UpdateBattleMove()
        {
            // A new target is chosen when the one-second timer runs out or when there is no
            // target.
            _resetMoveTargetTimer -= Time.deltaTime;

            if (_resetMoveTargetTimer < 0 || _moveTarget == null)
            {
                // A dead target is dropped only when the timer expires, not on every frame.
                if (_resetMoveTargetTimer < 0 && _moveTarget != null)
                {
                    Creature c = _moveTarget.GetComponent<Creature>();
                    if (c != null)
                    {
                        if (!c.IsAlive)
                        {
                            _moveTarget = null;
                        }
                    }
                }

                _resetMoveTargetTimer = 1.0f;

                if (_moveTarget == null)
                {
                    // With no target, the nearest transform under the hero layer is taken.
                    _moveTarget = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
                else
                {
                    // With a target, MyAI.getRandomTransformDiscovered is asked for a random one
                    // using 6; if it returns null, the current target stays.
                    Transform t = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6);

                    if (t != null)
                    {
                        _moveTarget = t;
                    }
                }
            }

            if (_moveTarget == null)
            {
                return;
            }

            // After more than 2 seconds of accumulated blocking, the boss heads for a point less
            // than 10 units from the target and more than 4 from itself.
            if (_monster.moveHandler.isBlock())
            {
                _moveBlockTimer += Time.deltaTime;

                if (_moveBlockTimer > 2.0f)
                {
                    _moveBlockTimer = 0.0f;
                    _moveType = MoveType.SelectPos;
                    _moveTypeTimer = Random.Range(3f, 4f);
                    _move2P = GETSuitMoveP(_moveTarget, 10, 4);
                }
            }
            else
            {
                if (_moveBlockTimer > 0)
                {
                    _moveBlockTimer -= Time.deltaTime;
                }
            }

            Vector3 targetPos = _moveTarget.position;
            Vector3 selfPos = transform.position;
            // distanceAbs comes from MyMath.DistanceYHalf and decides arrival. The separate X and
            // Y gaps decide which move mode to pick.
            float distanceAbs = MyMath.DistanceYHalf(targetPos, selfPos);
            float distanceAbsX = Mathf.Abs(targetPos.x - selfPos.x);
            float distanceAbsY = Mathf.Abs(targetPos.y - selfPos.y);

            if (_moveType == MoveType.None)
            {
                // The target counts as mostly horizontal when the X gap is more than twice the Y
                // gap and over 3 units. For example, a gap of (5, 1) qualifies, but (5, 3) does
                // not.
                if (distanceAbsX > distanceAbsY * 2.0f && distanceAbsX > 3)
                {
                    // It runs rather than walks when the gap is over 4 units and either both basic
                    // attacks are ready or skill C is ready, so it closes in fast when it has
                    // something to use.
                    if (distanceAbsX > 4 && ((_attack0Timer <= 0 && _attack1Timer <= 0) || _skillCTimer < 0))
                    {
                        _moveType = MoveType.Run;
                        _moveTypeTimer = Random.Range(2f, 3f);
                    }
                    else
                    {
                        _moveType = MoveType.Direct;
                        _moveTypeTimer = Random.Range(3f, 4f);
                    }
                }
                else
                {
                    // When the target is not mostly horizontal, the boss picks a repositioning
                    // point 20% of the time and backs away 80% of the time.
                    if (Random.Range(0, 10) < 2)
                    {
                        _moveType = MoveType.SelectPos;
                        _move2P = GETSuitMoveP(_moveTarget, 7, 4);
                        _moveTypeTimer = Random.Range(3f, 4f);
                    }
                    else
                    {
                        _moveType = MoveType.Away;
                        _moveTypeTimer = Random.Range(0.5f, 1.5f);
                    }
                }
            }

            switch (_moveType)
            {
                case MoveType.Direct:
                    // If the animator does not accept the move state, no offset is written this
                    // frame.
                    if (!_monsterAnim.move())
                    {
                        return;
                    }
                    _monsterAnim.animator.speed = 1;

                    Vector3 moveVec = _moveTarget.position - transform.position;
                    // Vertical error is weighted by 4 before normalizing, so the boss lines up in
                    // Y early. A gap of (4, 1) becomes (4, 4), which moves diagonally at about
                    // 0.71 × MoveSpeed on each axis.
                    moveVec.y *= 4;
                    moveVec = moveVec.normalized * _monster.MoveSpeed;
                    _monster.moveHandler.offset_x = moveVec.x;
                    _monster.moveHandler.offset_y = moveVec.y;
                    
                    // A negative product means the target is on the side opposite the facing, so a
                    // turn is requested.
                    if ((_moveTarget.position.x - transform.position.x) * _monster.getDir() < 0)
                    {
                        _monster.moveHandler.needTurn = true;
                    }

                    if (distanceAbs < 1)
                    {
                        _moveType = MoveType.None;
                        return;
                    }

                    _moveTypeTimer -= Time.deltaTime;
                    if (_moveTypeTimer < 0)
                    {
                        _moveType = MoveType.None;
                    }
                    break;
                case MoveType.Away:
                    // Within 5 units, the boss first plays its discover animation. This only
                    // happens when it is not blending between states and not already in discover,
                    // and each such frame returns without moving.
                    if (distanceAbs < 5 && !_monsterAnim.animator.IsInTransition(0) && _monsterAnim.isNotInState("discover"))
                    {
                        // Only the listed states are cut into discover, so an attack or skill clip
                        // already playing is not interrupted.
                        if (!_monsterAnim.isNotInState("idle") || !_monsterAnim.isNotInState("move") || !_monsterAnim.isNotInState("beAttackedA") || !_monsterAnim.isNotInState("beAttackedB") || !_monsterAnim.isNotInState("run"))
                        {
                            _monsterAnim.animator.CrossFade("discover", 0.05f);
                            TurnToTransform(_moveTarget);
                        }
                        return;
                    }

                    // While discover plays, the mode timer drains at double rate; when it expires,
                    // there is a 50% chance to rest.
                    if (!_monsterAnim.isNotInState("discover"))
                    {
                        _moveTypeTimer -= Time.deltaTime * 2;
                        if (_moveTypeTimer < 0)
                        {
                            if (Random.Range(0, 10) < 5)
                            {
                                _state = YakshaState.Rest;
                                _stateTimer = Random.Range(0.3f, 1f);
                            }
                            _moveType = MoveType.None;
                            return;
                        }
                    }

                    if (!_monsterAnim.move())
                    {
                        return;
                    }
                    _monsterAnim.animator.speed = 1.3f;

                    Vector3 moveVec2 = _moveTarget.position - transform.position;
                    // Negating X makes the boss retreat horizontally while the Y weight of 3 still
                    // draws it toward the target's row, at 1.3 times its move speed.
                    moveVec2.x *= -1;
                    moveVec2.y *= 3;
                    moveVec2 = moveVec2.normalized * (_monster.MoveSpeed * 1.3f);
                    _monster.moveHandler.offset_x = moveVec2.x;
                    _monster.moveHandler.offset_y = moveVec2.y;
                    // The facing check still points at the target, so the boss backs off while
                    // facing it.
                    if ((_moveTarget.position.x - transform.position.x) * _monster.getDir() < 0)
                    {
                        _monster.moveHandler.needTurn = true;
                    }

                    _moveTypeTimer -= Time.deltaTime;
                    if (_moveTypeTimer < 0)
                    {
                        if (Random.Range(0, 10) < 5)
                        {
                            _state = YakshaState.Rest;
                            _stateTimer = Random.Range(0.3f, 1f);
                        }
                        _moveType = MoveType.None;
                        return;
                    }
                    break;
                case MoveType.SelectPos:
                    if (!_monsterAnim.move())
                    {
                        return;
                    }
                    _monsterAnim.animator.speed = 1.3f;

                    // Steers toward the chosen point with the same ×4 vertical weighting as
                    // Direct, but 1.3 times faster.
                    Vector3 moveVec3 = _move2P - (Vector2)transform.position;
                    moveVec3.y *= 4;
                    moveVec3 = moveVec3.normalized * (_monster.MoveSpeed * 1.3f);
                    _monster.moveHandler.offset_x = moveVec3.x;
                    _monster.moveHandler.offset_y = moveVec3.y;
                    // It faces the target rather than the destination while repositioning.
                    if ((_moveTarget.position.x - transform.position.x) * _monster.getDir() < 0)
                    {
                        _monster.moveHandler.needTurn = true;
                    }

                    // It counts as arrived within 0.2 by DistanceYHalf; otherwise the 3 to 4
                    // second timer ends the mode.
                    if (MyMath.DistanceYHalf(_move2P, transform.position) < 0.2f)
                    {
                        _moveType = MoveType.None;
                        return;
                    }

                    _moveTypeTimer -= Time.deltaTime;
                    if (_moveTypeTimer < 0)
                    {
                        _moveType = MoveType.None;
                        return;
                    }
                    break;
                case MoveType.Run:
                    if (!_monsterAnim.run())
                    {
                        return;
                    }
                    _monsterAnim.animator.speed = 1;

                    Vector2 moveVec4 = _moveTarget.position - transform.position;
                    moveVec4.y *= 3;
                    // Run uses double move speed and a vertical weight of 3. Reaching the target
                    // ends the mode, with a 50% chance of a short rest.
                    moveVec4 = moveVec4.normalized * (_monster.MoveSpeed * 2);
                    _monster.moveHandler.offset_x = moveVec4.x;
                    _monster.moveHandler.offset_y = moveVec4.y;
                    if ((_moveTarget.position.x - transform.position.x) * _monster.getDir() < 0)
                    {
                        _monster.moveHandler.needTurn = true;
                    }

                    if (distanceAbs < 1)
                    {
                        _moveType = MoveType.None;
                        if (Random.Range(0, 10) < 5)
                        {
                            _state = YakshaState.Rest;
                            _stateTimer = Random.Range(0.3f, 1f);
                        }
                        return;
                    }

                    _moveTypeTimer -= Time.deltaTime;
                    if (_moveTypeTimer < 0)
                    {
                        _moveType = MoveType.None;
                        return;
                    }

                    break;
            }
        }

        private Vector2 GETSuitMoveP(Transform target, float away2TargetMAX, float away2SelfMIN)
        {
            // If no sample fits, the centre of the corner rectangle is returned. For LB (0,0) and
            // RT (10,4), that is (5,2).
            Vector2 defaultResult = new Vector2((LB_corner.x + RT_corner.x) / 2, (LB_corner.y + RT_corner.y) / 2);

            // Draws up to 10 random grid points and returns the first that fits.
            for (int i = 0; i < 10; i++)
            {
                int index = Random.Range(0, _movePointsList.Count);
                Vector2 moveP = _movePointsList[index];
                Vector3 targetPos = target.position;
                float away2Target = MyMath.DistanceYHalf(targetPos, moveP);
                float away2Self = MyMath.DistanceYHalf(transform.position, moveP);
                float away2TargetX = Mathf.Abs(targetPos.x - moveP.x);
                float away2TargetY = Mathf.Abs(targetPos.y - moveP.y);

                // A point fits when it is more than 3 and less than away2TargetMAX from the
                // target, more than away2SelfMIN from the boss, and mostly horizontal to the
                // target. For example, with the target at (0,0), (5,1) passes the X > 2Y test but
                // (5,3) does not.
                if (away2Target < away2TargetMAX && away2Target > 3 && away2Self > away2SelfMIN
                    && away2TargetX > away2TargetY * 2)
                {
                    return moveP;
                }
            }

            return defaultResult;
        }

        private void UpdateAttack0()
        {
            // While cooling down, the timer only counts down; the attack is tried from the frame
            // after it reaches zero.
            if (_attack0Timer > 0)
            {
                _attack0Timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            // Each pass picks a random entry, not the loop variable. So there are as many tries as
            // list entries, one hero may be tried twice and another never, and an empty list means
            // no try.
            foreach (Creature c in _attackTargetList)
            {
                int i = Random.Range(0, _attackTargetList.Count);
                Creature c2 = _attackTargetList[i];

                if (c2 != null && c2.IsAlive)
                {
                    Vector3 targetPos = c2.transform.position;
                    Vector3 selfPos = transform.position;
                    float xDIst = Mathf.Abs(targetPos.x - selfPos.x);
                    float yDist = Mathf.Abs(targetPos.y - selfPos.y);

                    // Attack0 needs the hero between 1 and 8 units away horizontally and almost on
                    // the same row, within 0.2 vertically.
                    if (xDIst > 1 && xDIst < 8 && yDist < 0.2f)
                    {
                        _attack0Timer = _attack0Interval * Random.Range(0.8f, 1.2f);
                        TurnToTransform(c2.transform);

                        // If the boss is running, the clip is cross-faded in directly and the
                        // attack is triggered by name; otherwise the animation helper starts it.
                        if (!_monsterAnim.isNotInState("run"))
                        {
                            _monsterAnim.animator.CrossFade("attack0", 0.1f);
                            _monster.DoAttack("attack0");
                        }
                        else
                        {
                            _monsterAnim.attack0();
                        }

                        _attack0Target = c2.transform;

                        return;
                    }
                }
            }
        }

        private void UpdateAttack1()
        {
            // Same pattern as attack0, but with a shorter reach: 1 to 6 units horizontally and
            // within 0.3 vertically.
            if (_attack1Timer > 0)
            {
                _attack1Timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            foreach (Creature c in _attackTargetList)
            {
                int i = Random.Range(0, _attackTargetList.Count);
                Creature c2 = _attackTargetList[i];

                if (c2 != null && c2.IsAlive)
                {
                    Vector3 targetPos = c2.transform.position;
                    Vector3 selfPos = transform.position;
                    float xDIst = Mathf.Abs(targetPos.x - selfPos.x);
                    float yDist = Mathf.Abs(targetPos.y - selfPos.y);

                    if (xDIst > 1 && xDIst < 6 && yDist < 0.3f)
                    {
                        _attack1Timer = _attack1Interval * Random.Range(0.8f, 1.2f);
                        TurnToTransform(c2.transform);

                        if (!_monsterAnim.isNotInState("run"))
                        {
                            _monsterAnim.animator.CrossFade("attack1", 0.1f);
                            _monster.DoAttack("attack1");
                        }
                        else
                        {
                            _monsterAnim.attack1();
                        }

                        // The effect appears 1 second after the attack starts, at the boss's
                        // position at that moment.
                        this.StartAttack1Effect(1f);
                        // UpdateAttackingMove reads this target to drive the two attack1 dashes.
                        _attack1Target = c2.transform;

                        return;
                    }
                }
            }
        }

        private void StartAttack1Effect(float delayTime)
        {
            StartCoroutine(Attack1Effect_Delay(delayTime));
        }

        private IEnumerator Attack1Effect_Delay(float delayTime)
        {
            // The effect is parented under the stage's temporary-objects layer with its world
            // position kept, raised 0.125 above the boss, and destroyed 3 seconds later.
            yield return new WaitForSeconds(delayTime);
            GameObject effect = GameObject.Instantiate(_attack1Effect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer, true);
            effect.transform.position = transform.position + new Vector3(0, 0.125f, 0);

            yield return new WaitForSeconds(3);
            Destroy(effect);
        }

        private void RpcAttack1Effect(Vector3 pos) { }

        private void UpdateSkillA()
        {
            // Skill A has no target or range check: it starts whenever it is ready, the animator
            // allows attacks, and the boss is not running. Its effect comes from the counter logic
            // below.
            if (_skillATimer > 0)
            {
                _skillATimer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            if (!_monsterAnim.isNotInState("run"))
            {
                return;
            }

            _monsterAnim.skillA();
            _skillATimer = _skillAInterval * Random.Range(0.8f, 1.2f);
        }

        private void UpdateSkillA_WaitForJumpOrAttack()
        {
            // Elapsed clip seconds are normalizedTime × length. Between 0.216 and 1.06 seconds
            // into skillA, a jumping hero makes the boss switch to the skill clip.
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillA"))
            {
                float cur_anim_sec = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;

                if (cur_anim_sec > 0.216f && cur_anim_sec < 1.06f)
                {
                    // Every live target is checked, so if several are jumping the last one in the
                    // list sets the landing point.
                    foreach (Creature c in _attackTargetList)
                    {
                        if (c != null && c.IsAlive)
                        {
                            Vector3 targetPos = c.transform.position;
                            Vector3 selfPos = transform.position;
                            float xDIst = Mathf.Abs(targetPos.x - selfPos.x);
                            float yDist = Mathf.Abs(targetPos.y - selfPos.y);

                            if (xDIst > 0 && xDIst < 8 && yDist < 10 && c.GetComponent<Hero>().IsJumping)
                            {
                                _skillATempPos = c.transform.position;
                                _monsterAnim.animator.Play("Base Layer.skill");
                            }
                        }
                    }
                }
            }

            // Between 0.06 and 0.11 seconds into the skill clip, the teleport is sent to all
            // clients. Because that window can span more than one frame, it may be sent more than
            // once, but _isSkillAEffected keeps the landing effect to one.
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill"))
            {
                float cur_anim_sec = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;

                if (cur_anim_sec > 0.06f && cur_anim_sec < 0.11f)
                {
                    if (!PhotonNetwork.IsMasterClient)
                    {
                        return;
                    }

                    DDSystem.FuncRpcVector3 d = RpcMoveToPos;
                    DDSystem.Instance.CallRpcByViewID(RpcTarget.All, d, photonView.ViewID, _skillATempPos);
                }
            }
        }

        private void RpcMoveToPos(Vector3 pos)
        {
            // Lands one unit behind the point relative to facing. With getDir() = 1 and a point at
            // (4,0), the boss ends up at (3,0).
            _monster.transform.position = pos + new Vector3(_monster.getDir() * -1, 0, 0);
            StartSkillAAttackEffect(pos, 0);
        }

        private void StartSkillAAttackEffect(Vector3 pos, float delayTime)
        {
            // A second call while an effect is alive does nothing.
            if (!_isSkillAEffected)
            {
                _isSkillAEffected = true;
                StartCoroutine(SkillAEffect_Delay(pos, delayTime));
            }
        }

        private IEnumerator SkillAEffect_Delay(Vector3 pos, float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            GameObject effect = GameObject.Instantiate(_attack1Effect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer, true);
            effect.transform.position = pos + new Vector3(0, 0.125f, 0);
            yield return new WaitForSeconds(3);
            // The flag is cleared before the effect is destroyed, 3 seconds after it appears.
            _isSkillAEffected = false;
            Destroy(effect);
        }

        private void UpdateSkillB()
        {
            // Skill B uses the standard cooldown, animator and not-running gates.
            if (_skillBTimer > 0)
            {
                _skillBTimer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            if (!_monsterAnim.isNotInState("run"))
            {
                return;
            }

            foreach (Creature c in _attackTargetList)
            {
                int i = Random.Range(0, _attackTargetList.Count);
                Creature c2 = _attackTargetList[i];

                if (c2 != null && c2.IsAlive)
                {
                    Vector3 targetPos = c2.transform.position;
                    Vector3 selfPos = transform.position;
                    float xDIst = Mathf.Abs(targetPos.x - selfPos.x);
                    float yDist = Mathf.Abs(targetPos.y - selfPos.y);

                    // Skill B needs the hero between 2 and 6 units away horizontally and within 2
                    // vertically.
                    if (xDIst > 2 && xDIst < 6 && yDist < 2)
                    {
                        _skillBTimer = _skillBInterval * Random.Range(0.8f, 1.2f);
                        TurnToTransform(c2.transform);
                        _monsterAnim.skillB();
                        _skillBTarget = c2.transform;

                        // Only the master starts the teleport coroutine, since it broadcasts the
                        // move to all clients.
                        if (!PhotonNetwork.IsMasterClient)
                        {
                            return;
                        }

                        // The target's position is copied at cast time, so the boss lands where
                        // the hero stood then, even if the hero has moved.
                        StartCoroutine(MoveToTarget_SkillB_Process(_skillBTarget.position));

                        return;
                    }
                }
            }
        }

        private void RpcMoveToPos_SkillB(Vector3 pos)
        {
            // Unlike skill A's landing, this places the boss exactly on the point with no offset.
            _monster.transform.position = pos;
        }

        private IEnumerator MoveToTarget_SkillB_Process(Vector3 pos)
        {
            // The teleport is sent 1.05 seconds after skill B starts.
            yield return new WaitForSeconds(1.05f);

            DDSystem.FuncRpcVector3 d = RpcMoveToPos_SkillB;
            DDSystem.Instance.CallRpcByViewID(RpcTarget.All, d, photonView.ViewID, pos);

            yield return new WaitForEndOfFrame();
        }

        private void UpdateSkillC()
        {
            // Skill C does not check isCanAtk. It only needs a ready timer and a hero in front.
            if (_skillCTimer > 0)
            {
                _skillCTimer -= Time.deltaTime;
                return;
            }

            foreach (Creature c in _attackTargetList)
            {
                int i = Random.Range(0, _attackTargetList.Count);
                Creature c2 = _attackTargetList[i];

                if (c2 != null && c2.IsAlive)
                {
                    // X distance is signed by facing, so only heroes in front count. Facing left
                    // (getDir() = -1) with a hero 5 units to the left gives (-5) × (-1) = 5, which
                    // passes.
                    float xDist = (c2.transform.position.x - transform.position.x) * _monster.getDir();
                    if (xDist > 0)
                    {
                        float yDist = Mathf.Abs(c2.transform.position.y - transform.position.y);

                        if (xDist > 3 && xDist < 8 && yDist < 2)
                        {
                            // The chosen direction is kept for the whole cast, so the three dash
                            // legs in UpdateAttackingMove alternate from it.
                            _skillCFirstUp = Random.value > 0.5f ? true : false;

                            _skillCTimer = _skillCInterval * Random.Range(0.8f, 1.2f);
                            _monsterAnim.skillC();
                            _skillCTarget = c2.transform;
                            // Clearing the move mode makes UpdateBattleMove choose afresh after
                            // the skill.
                            _moveType = MoveType.None;

                            return;
                        }
                    }
                }
            }
        }

        private void AnimEvt_SkillC()
        {
            // Spawns skillCEffect through a coroutine under the stage's temporary-objects layer,
            // at the boss's position when it runs.
            StartCoroutine(AnimEvt_SkillC_Process());
        }

        private IEnumerator AnimEvt_SkillC_Process()
        {
            yield return new WaitForSeconds(0f);
            GameObject effect = GameObject.Instantiate(skillCEffect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            effect.transform.position = _monster.transform.position;
        }

        private IEnumerator SkillCAttack_Process()
        {
            yield return new WaitForSeconds(0f);
        }

        private void TurnToTransform(Transform t)
        {
            // A negative product means the target is behind. Facing left (-1) with the target 2
            // units to the right gives -2, so a turn is requested.
            float angle = _monster.getDir() * (t.position.x - transform.position.x);

            if (angle < 0)
            {
                _monster.moveHandler.needTurn = true;
            }
        }

        private void UpdateAttackingMove()
        {
            // Attack1 has two dash phases, keyed to elapsed clip seconds, and both need
            // _attack1Target.
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
                if (_attack1Target != null)
                {
                    float cur_anim_sec = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;

                    // From 0.2 to 0.62 seconds, the boss closes on the target at 5 × 1.6 = 8 along
                    // the normalized direction.
                    if (cur_anim_sec > 0.2f && cur_anim_sec < 0.62f)
                    {
                        Vector3 endPos = _attack1Target.position;
                        _atk2MoveDir = (endPos - transform.position).normalized;
                        // Within 1 unit horizontally the dash stops, so the boss does not overrun
                        // the target.
                        if (Mathf.Abs((endPos - transform.position).x) <= 1)
                        {
                            return;
                        }

                        if ((endPos - transform.position).magnitude < 0.1f)
                        {
                            _atk2MoveDir = Vector2.zero;
                        }

                        Vector2 vec = _atk2MoveDir * _atk2_move_speed * 1.6f;
                        _monster.moveHandler.offset_x = vec.x;
                        _monster.moveHandler.offset_y = vec.y;
                    }
                    else if (cur_anim_sec > 0.98f && cur_anim_sec < 1.13f)
                    {
                        // From 0.98 to 1.13 seconds, the boss lunges toward a point 2 units past
                        // the target in its facing direction, at 5 × 6 = 30, after turning to face
                        // it.
                        Vector3 endPos = _attack1Target.position;
                        endPos.x += _monster.getDir() * 2;
                        TurnToTransform(_attack1Target);


                        _atk2MoveDir = (endPos - transform.position).normalized;
                        if ((endPos - transform.position).magnitude < 0.1f)
                        {
                            _atk2MoveDir = Vector2.zero;
                        }

                        Vector2 vec = _atk2MoveDir * _atk2_move_speed * 6;
                        _monster.moveHandler.offset_x = vec.x;
                        _monster.moveHandler.offset_y = vec.y;
                    }
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillC"))
            {
                // Skill C is a three-leg zigzag toward the target's row, each leg at 5 × 5 = 25.
                // The first and third legs share a direction and the second is the opposite.
                float cur_anim_sec = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;

                if (cur_anim_sec > 0.5f && cur_anim_sec < 0.6f)
                {
                    // Between 0.5 and 0.6 seconds the boss turns to face the target before
                    // dashing.
                    TurnToTransform(_skillCTarget);
                }

                if (cur_anim_sec > 0.77f && cur_anim_sec < 0.98f)
                {
                    // The end point is 3 units forward, at the target's height plus 3.5 (up) or
                    // minus 2.5 (down). For example, at (0,0) facing right with the target at y =
                    // 1 and up first, it aims at (3, 4.5), giving a direction of about (0.55,
                    // 0.83) and offsets of about (13.9, 20.8).
                    Vector3 endPos = transform.position;
                    endPos.y = _skillCTarget.transform.position.y;
                    if (_skillCFirstUp)
                    {
                        endPos+= new Vector3(3 * _monster.getDir(), 3.5f, 0);
                    }
                    else
                    {
                        endPos += new Vector3(3 * _monster.getDir(), -2.5f, 0);
                    }
                    _atk2MoveDir = (endPos - transform.position).normalized;
                    if ((endPos - transform.position).magnitude < 0.1f)
                    {
                        _atk2MoveDir = Vector2.zero;
                    }

                    Vector2 vec = _atk2MoveDir * _atk2_move_speed * 5;
                    _monster.moveHandler.offset_x = vec.x;
                    _monster.moveHandler.offset_y = vec.y;
                }
                else if (cur_anim_sec > 1.01f && cur_anim_sec < 1.2f)
                {
                    // The second leg, from 1.01 to 1.2 seconds, reverses the vertical choice of
                    // the first.
                    Vector3 endPos = transform.position;
                    endPos.y = _skillCTarget.transform.position.y;
                    if (_skillCFirstUp)
                    {
                        endPos += new Vector3(3 * _monster.getDir(), -2.5f, 0);
                    }
                    else
                    {
                        endPos += new Vector3(3 * _monster.getDir(), 3.5f, 0);
                    }
                    _atk2MoveDir = (endPos - transform.position).normalized;
                    if ((endPos - transform.position).magnitude < 0.1f)
                    {
                        _atk2MoveDir = Vector2.zero;
                    }

                    Vector2 vec = _atk2MoveDir * _atk2_move_speed * 5;
                    _monster.moveHandler.offset_x = vec.x;
                    _monster.moveHandler.offset_y = vec.y;
                }
                else if (cur_anim_sec > 1.23f && cur_anim_sec < 1.41f)
                {
                    // The third leg, from 1.23 to 1.41 seconds, repeats the first leg's direction.
                    Vector3 endPos = transform.position;
                    endPos.y = _skillCTarget.transform.position.y;
                    if (_skillCFirstUp)
                    {
                        endPos += new Vector3(3 * _monster.getDir(), 3.5f, 0);
                    }
                    else
                    {
                        endPos += new Vector3(3 * _monster.getDir(), -2.5f, 0);
                    }
                    _atk2MoveDir = (endPos - transform.position).normalized;
                    if ((endPos - transform.position).magnitude < 0.1f)
                    {
                        _atk2MoveDir = Vector2.zero;
                    }

                    Vector2 vec = _atk2MoveDir * _atk2_move_speed * 5;
                    _monster.moveHandler.offset_x = vec.x;
                    _monster.moveHandler.offset_y = vec.y;
                }
            }
        }

        private void UpdateAttackTargetList()
        {
            // The list is rebuilt at most once per second; in between, entries may have died,
            // which is why every use checks IsAlive.
            if (_resetTargetListTimer > 0)
            {
                _resetTargetListTimer -= Time.deltaTime;
                return;
            }

            _resetTargetListTimer = 1;
            _attackTargetList.Clear();

            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                // Children of the hero layer without a Creature component are skipped.
                Creature c = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();

                if (c != null && c.IsAlive)
                {
                    _attackTargetList.Add(c);
                }
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            // Comparing this to null uses Unity's destroyed-object check, so events arriving after
            // the boss is destroyed are ignored.
            if (obEvent.obj == null || null == this)
            {
                return;
            }

            if (obEvent.type == ObEventType.MonsterBeAttackedBefore)
            {
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;

                // Only before-attack events whose injurer field is this boss's transform are
                // passed on.
                if (attackInfo.injurer == transform)
                {
                    monsterBeAttackedBefore(attackInfo);
                }
            }
        }

        public void ClearSelfFromSub()
        {
            // Removes the registration made in Start.
            MonsterBeAttackedSub.Instance.removeObserver(this);
        }

        private void monsterBeAttackedBefore(AttackInfo attackInfo)
        {
            // Hits taken during the same skillA window used for jumping heroes also trigger the
            // counter. The landing point becomes the attacker's position.
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillA"))
            {
                float cur_anim_sec = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;

                if (cur_anim_sec > 0.216f && cur_anim_sec < 1.06f)
                {
                    _skillATempPos = attackInfo.attacker.transform.position;
                    _monsterAnim.animator.Play("Base Layer.skill");
                }
            }
        }

        // 存檔
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            // Each field is stored under its own name via nameof, so renaming a field changes its
            // key. Enums are stored as ints and Vector2 values are widened to Vector3.
            base.SetSaveState(saveDict);
            saveDict.SetAttribute(nameof(_state), (int) _state);
            saveDict.SetAttribute(nameof(_stateTimer), _stateTimer);
            saveDict.SetAttribute(nameof(_isBossDied), _isBossDied);
            saveDict.SetAttribute(nameof(_isHadStartAnim), _isHadStartAnim);
            saveDict.SetAttribute(nameof(_resetMoveTargetTimer), _resetMoveTargetTimer);
            saveDict.SetAttribute(nameof(_moveType), (int) _moveType);
            saveDict.SetAttribute(nameof(_moveTypeTimer), _moveTypeTimer);
            saveDict.SetAttribute(nameof(_move2P), (Vector3) _move2P);
            saveDict.SetAttribute(nameof(_moveBlockTimer), _moveBlockTimer);
            saveDict.SetAttribute(nameof(_attack0Timer), _attack0Timer);
            saveDict.SetAttribute(nameof(_attack1Timer), _attack1Timer);
            saveDict.SetAttribute(nameof(_skillATimer), _skillATimer);
            saveDict.SetAttribute(nameof(_isSkillAEffected), _isSkillAEffected);
            saveDict.SetAttribute(nameof(_skillATempPos), _skillATempPos);
            saveDict.SetAttribute(nameof(_skillBTimer), _skillBTimer);
            saveDict.SetAttribute(nameof(_skillCTimer), _skillCTimer);
            saveDict.SetAttribute(nameof(_skillCFirstUp), _skillCFirstUp);
            saveDict.SetAttribute(nameof(_atk2MoveDir), (Vector3) _atk2MoveDir);
            saveDict.SetAttribute(nameof(_resetTargetListTimer), _resetTargetListTimer);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            // Mirrors SetSaveState key by key. Targets, the point grid and the intervals are not
            // stored: Start rebuilds the grid and intervals, and the targets are found again by
            // the movement and attack updates.
            base.RestoreState(saveDict);
            int stateValue;
            saveDict.TryGetAttribute(nameof(_state), out stateValue);
            _state = (YakshaState) stateValue;
            saveDict.TryGetAttribute(nameof(_stateTimer), out _stateTimer);
            saveDict.TryGetAttribute(nameof(_isBossDied), out _isBossDied);
            
            saveDict.TryGetAttribute(nameof(_isHadStartAnim), out _isHadStartAnim);
            saveDict.TryGetAttribute(nameof(_resetMoveTargetTimer), out _resetMoveTargetTimer);
            int moveType;
            saveDict.TryGetAttribute(nameof(_moveType), out moveType);
            _moveType = (MoveType) moveType;
            saveDict.TryGetAttribute(nameof(_moveTypeTimer), out _moveTypeTimer);
            Vector3 move2P;
            // The Vector3 read back is narrowed to Vector2, dropping z, for the two vector fields
            // saved in widened form.
            saveDict.TryGetAttribute(nameof(_move2P), out move2P);
            _move2P = move2P;
            saveDict.TryGetAttribute(nameof(_moveBlockTimer), out _moveBlockTimer);
            saveDict.TryGetAttribute(nameof(_attack0Timer), out _attack0Timer);
            saveDict.TryGetAttribute(nameof(_attack1Timer), out _attack1Timer);
            saveDict.TryGetAttribute(nameof(_skillATimer), out _skillATimer);
            saveDict.TryGetAttribute(nameof(_isSkillAEffected), out _isSkillAEffected);
            saveDict.TryGetAttribute(nameof(_skillATempPos), out _skillATempPos);
            saveDict.TryGetAttribute(nameof(_skillBTimer), out _skillBTimer);
            saveDict.TryGetAttribute(nameof(_skillCTimer), out _skillCTimer);
            saveDict.TryGetAttribute(nameof(_skillCFirstUp), out _skillCFirstUp);
            Vector3 atk2MoveDir;
            saveDict.TryGetAttribute(nameof(_atk2MoveDir), out atk2MoveDir);
            _atk2MoveDir = atk2MoveDir;
            saveDict.TryGetAttribute(nameof(_resetTargetListTimer), out _resetTargetListTimer);
        }
    }
}

/*
 * Runs a two-body boss: a main monster and a companion "stander" object whose animations are
 * triggered together and whose position is tied to the boss each frame. Update runs on every
 * client to keep the stander placed during movement and attack animations. Only the master client
 * runs the Ready, Battle and Rest state machine, the movement logic and the attack choice. Each
 * attack counts down its own cooldown, checks a distance window against a target list rebuilt once
 * per second, and calls FlushAttackCD on start so the other attacks wait at least a second.
 * Animation events spawn effects, and effects every player must see go through CallRpcByViewID;
 * SetSaveState and RestoreState carry the timers and movement flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DrareRix;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Implements Observer so that Start can register it with CharacterBeAttackedSub; onNotify then
    /// reacts to hits during skillC. BossDie calls ClearSelfFromSub, which removes the
    /// registration.
    /// </summary>
    public class AI_Boss_Lilith : BossAI, Observer
    {
        /// <summary>
        /// No shown code assigns None. The field starts as Ready because that member's value is 0,
        /// the default for a new enum field. Ready waits for a hero to come near or for damage.
        /// Battle moves and attacks, and Rest idles but can still start attacks.
        /// </summary>
        protected enum Lilith_State
        {
            None = -1,
            Ready = 0,
            Rest,
            Battle,
        }

        /// <summary>
        /// The code drives this object as a live companion: Start reads its components, the
        /// movement code sets its transform position directly, and the attack code plays its
        /// Animator.
        /// </summary>
        [SerializeField] private GameObject _standerPrefab;
        Monster _standerMonster;
        Animator _standerAnimator;
        MonsterAnim _standerMonsterAnim;
        DamageInfo _standerDamageInfo;
        bool _standerKnockDown = false;
        [SerializeField] private GameObject _bornEffect;
        [SerializeField] private GameObject _bat_Prefab;
        [SerializeField] private GameObject _gateEffect;
        [SerializeField] private GameObject _gateAttackEffect;
        [SerializeField] private GameObject _fireBallBig;
        [SerializeField] private GameObject _fireBallSmall;

        /// <summary>
        /// Together with RT_corner, bounds the arena. Start builds a grid of whole-unit move points
        /// from these two corners, and Rpc_SkillA draws gate heights from their y range.
        /// getSuitMoveP indexes into that grid, so the corners must produce at least one point.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;
        DDSystem _ddSystem;
        Monster _monster;
        MonsterAnim _monsterAnim;
        BodyCollideDetector _bodyCollideDetector;
        Extra_DamageObject _extraDamageObject;
        DamageInfo _damageInfo;
        Animator _animator;


        bool _isStartAI = false;
        bool _isBossDead = false;
        /// <summary>
        /// Holds the candidate points for getSuitMoveP. For example, LB (0,0) and RT (2,1) give x
        /// 0,1,2 times y 0,1, which is six points.
        /// </summary>
        List<Vector2> _move_points_list;
        /// <summary>
        /// Holds live heroes taken from the stage hero layer. UpdateAttackTargetList rebuilds it at
        /// most once a second, so entries can die or be destroyed between refreshes, and the attack
        /// methods test them again.
        /// </summary>
        List<Creature> _attack_target_list;
        private Lilith_State _state;
        /// <summary>
        /// Holds the time left in the current phase. Battle counts it down to switch to Rest, and
        /// Rest counts it down to switch to Battle. FlushAttackCD raises it to at least 1 whenever
        /// an attack starts.
        /// </summary>
        float _state_timer = 0;
        bool _isHadStartAnim = false;
        /// <summary>
        /// Each attack has a timer and interval pair. The timer counts down every frame. When an
        /// attack starts, the timer is set to the interval times a random factor between 0.8 and
        /// 1.2, so an interval of 5 gives 4 to 6 seconds.
        /// </summary>
        float _attack0_timer = 0;
        float _attack0_interval = 0;
        Transform _attack0_target;
        float _attack1_timer = 0;
        float _attack1_interval = 0;
        Transform _attack1_target;
        float _attack2_timer = 0;
        float _attack2_interval = 0;
        Transform _attack2_target;
        float _attack3_timer = 0;
        float _attack3_interval = 0;
        Transform _attack3_target;
        float _skill_timer = 0;
        float _skill_interval = 0;
        Transform _skill_target;
        /// <summary>
        /// Records which distance window started the last skill. AnimEvt_Skill_Effect uses it to
        /// choose the dash argument, and it is saved with the state.
        /// </summary>
        bool _skill_is_far = false;
        float _skillA_timer = 0;
        float _skillA_interval = 0;
        Transform _skillA_target;
        float _skillB_timer = 0;
        float _skillB_interval = 0;
        Transform _skillB_target;
        /// <summary>
        /// Holds the big fireball that AnimEvt_SkillB_Effect spawns locally. UpdateAttackingMove
        /// raises it each frame during skillB. The stander event hides it, and the fireball
        /// coroutine destroys it once the three small fireballs have spawned.
        /// </summary>
        GameObject _skillB_effect;
        Extra_DamageObject _standerExtraDmgObj;
        float _skillC_timer = 0;
        float _skillC_interval = 0;
        Transform _skillC_target;
        /// <summary>
        /// The target list is rebuilt only when this countdown reaches zero, and it is then reset
        /// to 1 second.
        /// </summary>
        float _reset_target_list_timer = 0;
        /// <summary>
        /// Sets the base speed for attack-time dashes. The stander's attack2 approach uses 1.2
        /// times this value (6), and the boss's skillC lunge uses 2 times it (10).
        /// </summary>
        float _atk_move_speed = 5f;
        Vector2 _atk_move_dir;
        /// <summary>
        /// Holds the hero that UpdateBattleMove walks toward. It is chosen again whenever
        /// reset_move_target_timer runs out, which happens every 1 to 2 seconds.
        /// </summary>
        Transform move_target;
        float reset_move_target_timer = 0;
        /// <summary>
        /// Holds the movement sub-state flags. When isNeedResetMoveP is set, a new point is picked.
        /// While isMoveToP is set, the boss walks to move_2_p. While isMoveAway is set, it backs
        /// off until moveAway_timer runs out and then enters Rest.
        /// </summary>
        bool isNeedResetMoveP = true;
        Vector2 move_2_p;
        bool isMoveToP = false;
        bool isMoveAway = false;
        float moveAway_timer = 0;
        /// <summary>
        /// Sets how far the stander sits behind the boss, on the side opposite the boss's facing.
        /// </summary>
        private float _offset_x_to_lilith = 1f;


        private void Awake()
        {
            Awake_Hotfix();
        }

        private void Awake_Hotfix()
        {
        }

        private void Awake_Hotfix_Param(string param)
        {
        }

        /// <summary>
        /// Step order matters here. Components are cached before they are used, and the stander's
        /// components come from _standerPrefab. Both animators are unactivated until the born
        /// animation plays. The move grid is built from the corners, the intervals and difficulty
        /// stats are set next, and Start_HotFix runs last.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            // Registers for hit events used by onNotify. The matching removal happens in
            // ClearSelfFromSub, which BossDie calls.
            CharacterBeAttackedSub.GetInstance().addObserver(this);

            // Requires a scene object named "system" that carries a DDSystem component; otherwise
            // this line throws and the rest of Start does not run.
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            _monster = GetComponent<Monster>();
            _monsterAnim = GetComponent<MonsterAnim>();
            _animator = GetComponent<Animator>();

            _standerMonster = _standerPrefab.GetComponent<Monster>();
            _standerMonsterAnim = _standerPrefab.GetComponent<MonsterAnim>();
            _standerAnimator = _standerPrefab.GetComponent<Animator>();
            _standerExtraDmgObj = _standerPrefab.GetComponent<Extra_DamageObject>();
            _standerDamageInfo = _standerPrefab.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            // Both animation controllers are unactivated here. StartAnim or StopPainting later
            // plays born on both.
            _monsterAnim.unactivated();
            _standerMonsterAnim.unactivated();

            _bodyCollideDetector = transform.Find("noumenon").GetComponent<BodyCollideDetector>();

            _extraDamageObject = GetComponent<Extra_DamageObject>();
            _damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            _move_points_list = new List<Vector2>();
            // The loops step by one unit and stop once the coordinate passes RT, so a corner that
            // is not a whole number of units away from LB is left out of the grid.
            for (float x = LB_corner.x; x <= RT_corner.x; x++)
            {
                for (float y = LB_corner.y; y <= RT_corner.y; y++)
                {
                    _move_points_list.Add(new Vector2(x, y));
                }
            }
            _attack_target_list = new List<Creature>();

            InitializeInterval();
            InitializeBossProperties();

            Start_HotFix();
        }

        /// <summary>
        /// On Nightmare, scales the boss's max HP and attack and the stander's attack by 1.2,
        /// truncating each result through the int cast. For example, max HP 1000 becomes 1200 and
        /// attack 55 becomes 66. CurrentHp is refilled to the new max. Calling this again would
        /// compound the increase, so it runs once from Start.
        /// </summary>
        private void InitializeBossProperties()
        {
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                _monster.propertiesInspector.maxHp = (int)(_monster.propertiesInspector.maxHp * 1.2f);
                _monster.propertiesInspector.CurrentHp = _monster.propertiesInspector.maxHp;
                _monster.propertiesInspector.attack = (int)(_monster.propertiesInspector.attack * 1.2f);
                _standerMonster.propertiesInspector.attack = (int)(_standerMonster.propertiesInspector.attack * 1.2f);
            }
        }

        /// <summary>
        /// Sets the base cooldowns and, on Nightmare, multiplies each by 0.6, so 8 becomes 4.8 and
        /// 5 becomes 3. Each first timer is a random value between 0 and its interval, which
        /// spreads the first uses of the attacks apart.
        /// </summary>
        private void InitializeInterval()
        {
            _attack0_interval = 8f;
            _attack1_interval = 5f;
            _attack2_interval = 7f;
            _attack3_interval = 5f;
            _skill_interval = 10f;
            _skillA_interval = 8f;
            _skillB_interval = 6f;
            _skillC_interval = 30f;
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                _attack0_interval *= 0.6f;
                _attack1_interval *= 0.6f;
                _attack2_interval *= 0.6f;
                _attack3_interval *= 0.6f;
                _skill_interval *= 0.6f;
                _skillA_interval *= 0.6f;
                _skillB_interval *= 0.6f;
                _skillC_interval *= 0.6f;
            }
            _attack0_timer = UnityEngine.Random.Range(0, _attack0_interval);
            _attack1_timer = UnityEngine.Random.Range(0, _attack1_interval);
            _attack2_timer = UnityEngine.Random.Range(0, _attack2_interval);
            _attack3_timer = UnityEngine.Random.Range(0, _attack3_interval);
            _skill_timer = UnityEngine.Random.Range(0, _skill_interval);
            _skillA_timer = UnityEngine.Random.Range(0, _skillA_interval);
            _skillB_timer = UnityEngine.Random.Range(0, _skillB_interval);
            _skillC_timer = UnityEngine.Random.Range(0, _skillC_interval);
        }

        /// <summary>
        /// Runs after InitializeInterval, so it sets the skillC interval to 45 on every difficulty
        /// and replaces any Nightmare scaling. Later skillC cooldowns are 36 to 54 seconds. The
        /// first skillC timer was already drawn from the earlier interval.
        /// </summary>
        private void Start_HotFix()
        {
            _skillC_interval = 45f;
        }

        private void Start_HotFix_Param(string param)
        {
        }

        /// <summary>
        /// The gates run in a fixed order: the AI must have started, the photon view must be
        /// active, the boss must be alive, the stander sync runs on every client, and then only the
        /// master client goes on to decide movement and attacks.
        /// </summary>
        void Update()
        {
            if (!_isStartAI)
            {
                return;
            }

            if (!photonView.isActived)
            {
                return;
            }
            // Once the boss is dead, every frame starts KillBats, so bats that appear after death
            // are also told to die.
            if (_isBossDead)
            {
                KillBats();
                return;
            }
            // Runs once, on the first frame that finds the monster not alive. It schedules the
            // disabling of the movement collider, turns off the shadow collider and sets
            // needResetDir on every non-null hero's move handler.
            if (!_monster.IsAlive)
            {
                _isBossDead = true;
                var outOfMoveCD = GetComponentInChildren<OthersOut_MoveCollideDetector>();
                if (outOfMoveCD != null)
                {
                    outOfMoveCD.DisableDelay(5);
                }
                if (_monster.ShadowCollider != null)
                {
                    _monster.ShadowCollider.enabled = false;
                }
                foreach (var hero in _ddSystem.heros)
                {
                    if (hero != null)
                    {
                        hero.moveHandler.needResetDir = true;
                    }
                }
                return;
            }

            // While the boss walks, the stander is snapped behind it each frame.
            if (_monsterAnim.IsMoving())
            {
                UpdateStanderPositionToLilith();
            }
            // Runs on every client before the master check, so each client places the stander from
            // its own animator state.
            UpdateAttackingMove();

            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            // delay_ai_timer is inherited and holds the AI paused. On the frame it runs out, the
            // boss's move handler gets needResetDir, and AI decisions resume on the next frame.
            if (delay_ai_timer > 0)
            {
                delay_ai_timer -= Time.deltaTime;
                if (delay_ai_timer <= 0)
                {
                    _monster.moveHandler.needResetDir = true;
                }
                return;
            }
            // While every hero is dead, nothing below runs, including the target list refresh.
            if (_ddSystem.isHerosDie())
            {
                return;
            }
            // In Ready, any hero within 12 units horizontally starts Battle with a 3 to 10 second
            // timer.
            if (_state == Lilith_State.Ready)
            {
                foreach (var hero in _ddSystem.heros)
                {
                    if (Mathf.Abs(hero.transform.position.x - transform.position.x) < 12)
                    {
                        _state = Lilith_State.Battle;
                        _state_timer = UnityEngine.Random.Range(3, 10f);
                        break;
                    }
                }
                // Any damage also starts Battle. This check runs after the hero scan, so when both
                // apply it draws the timer a second time.
                if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
                {
                    _state = Lilith_State.Battle;
                    _state_timer = UnityEngine.Random.Range(3, 10f);
                }
            }
            else if (_state == Lilith_State.Rest)
            {
                // In Rest, idle is requested for both bodies every frame, but attacks can still
                // start. The attack calls are ordered: the first one to start calls FlushAttackCD,
                // which raises every expired timer to 1, so the calls after it in the same frame
                // only count down. SkillC therefore has first pick, then attack0 and the rest in
                // order.
                _monsterAnim.idle();
                _standerMonsterAnim.idle();

                UpdateSkillC();
                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                UpdateAttack3();
                UpdateSkill();
                UpdateSkillA();
                UpdateSkillB();

                // The Rest timer pauses while the boss is in its die state. When it expires,
                // Battle runs for 10 to 15 seconds.
                if (_monsterAnim.isNotInState("die"))
                {
                    _state_timer -= Time.deltaTime;
                    if (_state_timer < 0)
                    {
                        _state_timer = UnityEngine.Random.Range(10, 15f);
                        _state = Lilith_State.Battle;
                    }
                }
            }
            else if (_state == Lilith_State.Battle)
            {
                // Battle first moves the boss and then tries the attacks, in the same order of
                // precedence as in Rest.
                UpdateBattleMove();

                UpdateSkillC();
                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                UpdateAttack3();
                UpdateSkill();
                UpdateSkillA();
                UpdateSkillB();

                _state_timer -= Time.deltaTime;
                // Battle ends only when the timer has run out and neither body is attacking.
                // Because FlushAttackCD holds the timer at 1 or more, each attack that starts
                // keeps Battle going for at least a second.
                if (_state_timer < 0 && !_monsterAnim.isAttacking() && !_standerMonsterAnim.isAttacking())
                {
                    _state = Lilith_State.Rest;
                    _state_timer = UnityEngine.Random.Range(1, 2f);
                }
            }
            // Runs for every state, Ready included, but only on the master client, since the
            // earlier returns skip it elsewhere.
            UpdateAttackTargetList();

            Update_HotFix();
        }

        private void Update_HotFix()
        {
        }

        private void Update_HotFix_Param(string param)
        {
        }





        /// <summary>
        /// Animation event that knocks the stander down and sets its isDead animator integer to 1.
        /// </summary>
        void AnimEvt_MakeStanderKnockDown()
        {
            _standerMonsterAnim.beKnockedDown();
            _standerMonsterAnim.SetIntParament("isDead", 1);
        }





        /// <summary>
        /// The coroutine is started by its string name so that StopPainting can stop it by the same
        /// name.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            _isHadStartAnim = true;
            StartCoroutine("StartAnimProcess");
        }

        /// <summary>
        /// Both bodies cross-fade into born, and the born door effect is placed at the boss under
        /// the stage's temporary layer. The camera and joystick shake follows after half a second.
        /// </summary>
        IEnumerator StartAnimProcess()
        {
            _animator.CrossFade("born", 0.5f);
            _standerAnimator.CrossFade("born", 0.5f);

            var effect = GameObject.Instantiate(_bornEffect);
            effect.GetComponent<Animator>().Play("lilith_born_door");
            effect.transform.position = transform.position;
            effect.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            yield return new WaitForSeconds(0.5f);
            _ddSystem.camCtrl.Shake(0.5f, 0.05f);
            _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
        }

        /// <summary>
        /// If StartAnim never ran, this plays born on both bodies at once and shakes immediately,
        /// with no half-second wait, so the entrance still happens when the intro is skipped.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            StopCoroutine("StartAnimProcess");

            if (!_isHadStartAnim)
            {
                _monsterAnim.born();
                _standerMonsterAnim.born();

                var effect = GameObject.Instantiate(_bornEffect);
                effect.GetComponent<Animator>().Play("lilith_born_door");
                effect.transform.position = transform.position;
                effect.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                _ddSystem.camCtrl.Shake(0.5f, 0.05f);
                _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
            }
        }

        /// <summary>
        /// The AI starts half a second after the painting ends; Update does nothing until
        /// _isStartAI is set.
        /// </summary>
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

        /// <summary>
        /// Kills both bodies and unregisters from hit events. Update finds the dead monster on its
        /// next frame and sets _isBossDead.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();
            _monster.die();

            _standerMonsterAnim.die();
            _standerMonster.die();

            ClearSelfFromSub();
        }





        /// <summary>
        /// Raises every cooldown below 1 second to exactly 1 and leaves longer ones alone. For
        /// example, -0.02 becomes 1 and 3.5 stays 3.5. The calling attack then sets its own timer,
        /// so starting one attack blocks all the others for at least a second. _state_timer is
        /// raised in the same way.
        /// </summary>
        void FlushAttackCD()
        {
            if (_attack0_timer < 1)
            {
                _attack0_timer = 1;
            }
            if (_attack1_timer < 1)
            {
                _attack1_timer = 1;
            }
            if (_attack2_timer < 1)
            {
                _attack2_timer = 1;
            }
            if (_attack3_timer < 1)
            {
                _attack3_timer = 1;
            }
            if (_skill_timer < 1)
            {
                _skill_timer = 1;
            }
            if (_skillA_timer < 1)
            {
                _skillA_timer = 1;
            }
            if (_skillB_timer < 1)
            {
                _skillB_timer = 1;
            }
            if (_skillC_timer < 1)
            {
                _skillC_timer = 1;
            }
            if (_state_timer < 1)
            {
                _state_timer = 1;
            }
        }

        /// <summary>
        /// Picks one random target per frame instead of scanning the list, and fires only when the
        /// target is 2 to 6 units away horizontally and within 0.4 vertically. The animations play
        /// only if both bodies can still attack after turning, but the cooldown and target are set
        /// either way.
        /// </summary>
        void UpdateAttack0()
        {
            if (_attack0_timer > 0)
            {
                _attack0_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || !_standerMonsterAnim.isCanAtk())
            {
                return;
            }
            // The list is empty until its first refresh and while no live hero is in the hero layer.
            if (_attack_target_list.Count == 0)
            {
                return;
            }
            // The int overload excludes the upper bound, so the index is always within the list.
            var index = UnityEngine.Random.Range(0, _attack_target_list.Count);
            var target = _attack_target_list[index];
            // A dead or destroyed pick skips this frame with the cooldown still expired, so the
            // next frame tries another random target.
            if (target == null || !target.IsAlive)
            {
                return;
            }
            var dis_x = Mathf.Abs(target.transform.position.x - transform.position.x);
            var dis_y = Mathf.Abs(target.transform.position.y - transform.position.y);
            if (dis_x > 2f && dis_x < 6f && dis_y < 0.4f)
            {
                FlushAttackCD();
                _attack0_timer = _attack0_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                TurnToTransform(target.transform);
                if (_monsterAnim.isCanAtk() && _standerMonsterAnim.isCanAtk())
                {
                    _monsterAnim.attack0();
                    _standerMonsterAnim.attack0();
                }
                _attack0_target = target.transform;
            }
        }




        /// <summary>
        /// Uses the same single-random-target pattern as attack0, with a window of 1.5 to 4.5 units
        /// horizontally and under 0.4 vertically.
        /// </summary>
        void UpdateAttack1()
        {
            if (_attack1_timer > 0)
            {
                _attack1_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || !_standerMonsterAnim.isCanAtk())
            {
                return;
            }
            if (_attack_target_list.Count == 0)
            {
                return;
            }
            var index = UnityEngine.Random.Range(0, _attack_target_list.Count);
            var target = _attack_target_list[index];
            if (target == null || !target.IsAlive)
            {
                return;
            }
            var dis_x = Mathf.Abs(target.transform.position.x - transform.position.x);
            var dis_y = Mathf.Abs(target.transform.position.y - transform.position.y);
            if (dis_x > 1.5f && dis_x < 4.5f && dis_y < 0.4f)
            {
                FlushAttackCD();
                _attack1_timer = _attack1_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                TurnToTransform(target.transform);
                if (_monsterAnim.isCanAtk() && _standerMonsterAnim.isCanAtk())
                {
                    _monsterAnim.attack1();
                    _standerMonsterAnim.attack1();
                }
                _attack1_target = target.transform;
            }
        }

        /// <summary>
        /// Scans every target in list order for a window of 3 to 6.5 units horizontally and under
        /// 0.3 vertically. A null entry ends the scan for this frame. The loop does not break, so
        /// when several targets qualify, the last one becomes _attack2_target and its timer is
        /// drawn last. UpdateAttackingMove steers the stander toward that target.
        /// </summary>
        void UpdateAttack2()
        {
            if (_attack2_timer > 0)
            {
                _attack2_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || !_standerMonsterAnim.isCanAtk())
            {
                return;
            }
            foreach (var target in _attack_target_list)
            {
                if (target == null)
                {
                    return;
                }
                var dis_x = Mathf.Abs(target.transform.position.x - transform.position.x);
                var dis_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                if (dis_x > 3f && dis_x < 6.5f && dis_y < 0.3f)
                {
                    FlushAttackCD();
                    _attack2_timer = _attack2_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    TurnToTransform(target.transform);
                    if (_monsterAnim.isCanAtk() && _standerMonsterAnim.isCanAtk())
                    {
                        _monsterAnim.attack2();
                        _standerMonsterAnim.attack2();
                    }
                    _attack2_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Fires on the window of 1 to 5.5 units horizontally and under 0.4 vertically, with the
        /// same scan rules as attack2. The chosen target is the one the stander jumps next to in
        /// the attack3 windows of UpdateAttackingMove.
        /// </summary>
        void UpdateAttack3()
        {
            if (_attack3_timer > 0)
            {
                _attack3_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || !_standerMonsterAnim.isCanAtk())
            {
                return;
            }
            foreach (var target in _attack_target_list)
            {
                if (target == null)
                {
                    return;
                }
                var dis_x = Mathf.Abs(target.transform.position.x - transform.position.x);
                var dis_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                if (dis_x > 1f && dis_x < 5.5f && dis_y < 0.4f)
                {
                    FlushAttackCD();
                    _attack3_timer = _attack3_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    TurnToTransform(target.transform);
                    if (_monsterAnim.isCanAtk() && _standerMonsterAnim.isCanAtk())
                    {
                        _monsterAnim.attack3();
                        _standerMonsterAnim.attack3();
                    }
                    _attack3_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Has two windows that play the same animation. Near is 0.5 to 2 units horizontally within
        /// 1 vertically, and far is 4 to 8 units within 2. _skill_is_far records which one matched,
        /// and AnimEvt_Skill_Effect reads it to choose the dash argument.
        /// </summary>
        void UpdateSkill()
        {
            if (_skill_timer > 0)
            {
                _skill_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || !_standerMonsterAnim.isCanAtk())
            {
                return;
            }
            foreach (var target in _attack_target_list)
            {
                if (target == null)
                {
                    return;
                }
                var dis_x = Mathf.Abs(target.transform.position.x - transform.position.x);
                var dis_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                if (dis_x > 0.5f && dis_x < 2f && dis_y < 1f)
                {
                    FlushAttackCD();
                    _skill_timer = _skill_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    TurnToTransform(target.transform);
                    if (_monsterAnim.isCanAtk() && _standerMonsterAnim.isCanAtk())
                    {
                        _monsterAnim.skill();
                        _standerMonsterAnim.skill();
                    }
                    _skill_target = target.transform;
                    _skill_is_far = false;
                }
                else if (dis_x > 4f && dis_x < 8f && dis_y < 2f)
                {
                    FlushAttackCD();
                    _skill_timer = _skill_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    TurnToTransform(target.transform);
                    if (_monsterAnim.isCanAtk() && _standerMonsterAnim.isCanAtk())
                    {
                        _monsterAnim.skill();
                        _standerMonsterAnim.skill();
                    }
                    _skill_target = target.transform;
                    _skill_is_far = true;
                }
            }
        }

        /// <summary>
        /// Animation event that runs only on the master client. It dashes the boss and then summons
        /// bats, unless the monster layer already holds the cap of children: 18 on Nightmare and 12
        /// otherwise. Bats count toward this cap because they are parented to that layer.
        /// </summary>
        void AnimEvt_Skill_Effect()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if (_skill_is_far)
            {
                _monster.DashFront("10_0.43");
            }
            else
            {
                _monster.DashFront("-10_0.43");
            }

            int maxChildCount;
            int minChildCount;
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                maxChildCount = 18;
                minChildCount = 2;
                if (_ddSystem.stageCtrl.cur_stage.monster_layer.childCount >= maxChildCount)
                {
                    return;
                }
            }
            else
            {
                maxChildCount = 12;
                minChildCount = 2;
                if (_ddSystem.stageCtrl.cur_stage.monster_layer.childCount >= maxChildCount)
                {
                    return;
                }
            }


            // The int overload excludes 6, so n is 2 to 5. With one player, n is halved with
            // rounding down, so 2 becomes 1 and 5 becomes 2.
            var n = UnityEngine.Random.Range(minChildCount, 6);
            if (GameSettingMgr.singleton.player_num == 1)
            {
                n = Mathf.FloorToInt(n / 2);
            }
            Skill_Effect_Delegate(n);
        }

        private void Skill_Effect_Delegate(int times)
        {
            StartCoroutine(Skill_Effect_Process(times));
        }
        /// <summary>
        /// Spawns one bat every 0.2 seconds through the network instantiate call, using the
        /// prefab's name. The int Range calls give offsets of only -1 or 0 on each axis. Playing
        /// born at time 0 and calling Update(0) applies the first pose on the spawn frame.
        /// </summary>
        IEnumerator Skill_Effect_Process(int times)
        {
            for (int i = 0; i < times; i++)
            {
                var pos = transform.position + new Vector3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1));
                var bat = PunGameLobbyCtrl.InstantiateMasterObject(_bat_Prefab.name, pos, Quaternion.identity, 0, null);
                bat.transform.parent = _ddSystem.stageCtrl.cur_stage.monster_layer;
                bat.transform.position = pos;
                bat.GetComponent<Animator>().Play("born",0,0);
                bat.GetComponent<Animator>().Update(0);
                yield return new WaitForSeconds(0.2f);
            }
            yield return new WaitForEndOfFrame();
        }

        void KillBats()
        {
            StartCoroutine(KillBatsProcessHolder());
        }
        /// <summary>
        /// Scans the monster layer for children whose names contain "bat" and calls die on each one
        /// that has a MonsterAnim. The whole scan finishes within one frame.
        /// </summary>
        IEnumerator KillBatsProcessHolder()
        {
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
            {
                if (_ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i).name.Contains("bat"))
                {
                    var monsterAnim = _ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i).GetComponent<MonsterAnim>();
                    if (monsterAnim != null)
                    {
                        monsterAnim.die();
                    }
                }
            }
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Fires on the window of 1 to 6 units horizontally and under 1 vertically, with the same
        /// scan rules as attack2.
        /// </summary>
        void UpdateSkillA()
        {
            if (_skillA_timer > 0)
            {
                _skillA_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || !_standerMonsterAnim.isCanAtk())
            {
                return;
            }
            foreach (var target in _attack_target_list)
            {
                if (target == null)
                {
                    return;
                }
                var dis_x = Mathf.Abs(target.transform.position.x - transform.position.x);
                var dis_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                if (dis_x > 1f && dis_x < 6f && dis_y < 1f)
                {
                    FlushAttackCD();
                    _skillA_timer = _skillA_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    TurnToTransform(target.transform);
                    if (_monsterAnim.isCanAtk() && _standerMonsterAnim.isCanAtk())
                    {
                        _monsterAnim.skillA();
                        _standerMonsterAnim.skillA();
                    }
                    _skillA_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Every client spawns the gate visual 1.25 units in front of the boss. Only the master
        /// sends the strike RPC, because _skillA_target is set only there.
        /// </summary>
        void AnimEvt_SkillA_Effect()
        {
            var gateEffect = GameObject.Instantiate(_gateEffect);
            gateEffect.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            gateEffect.transform.position = transform.position + new Vector3(_monster.getDir() * 1.25f, 0, 0);

            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            DDSystem.FuncRpcVector3 func = Rpc_SkillA;
            _ddSystem.CallRpcByViewID(RpcTarget.All, func, photonView.ViewID, _skillA_target.transform.position);
        }
        /// <summary>
        /// Runs on all clients. It places one gate strike near the target, jittered by up to 0.5
        /// units in x and 0.2 in y, and nine more at random spots. Each strike's damage comes from
        /// the stander's attack, with hard value 25 and width 0.8.
        /// </summary>
        void Rpc_SkillA(Vector3 pos)
        {
            var gateAtkEffect = GameObject.Instantiate(_gateAttackEffect);
            gateAtkEffect.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            gateAtkEffect.transform.position = pos + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(-0.2f, 0.2f), 0);
            gateAtkEffect.GetComponent<Animator>().Play("Skill_soulGate");
            var gateAtkDmgInfo = gateAtkEffect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            gateAtkDmgInfo.damage = _standerMonster.propertiesInspector.attack;
            gateAtkDmgInfo.hard_value = 25;
            gateAtkDmgInfo.damage_width = 0.8f;

            for (int i = 0; i < 9; i++)
            {
                var gateAtkEffect2 = GameObject.Instantiate(_gateAttackEffect);
                gateAtkEffect2.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                // The int Range gives whole-unit offsets from -6 to 5. An offset of 0 falls inside
                // the half-unit band around the boss, so that strike is moved 2 units to the
                // right.
                var random_x = transform.position.x + UnityEngine.Random.Range(-6, 6);
                var random_y = UnityEngine.Random.Range(LB_corner.y, RT_corner.y);
                gateAtkEffect2.transform.position = new Vector3(random_x, random_y);
                gateAtkEffect2.GetComponent<Animator>().Play("Skill_soulGate");
                if (gateAtkEffect2.transform.position.x > transform.position.x - 0.5f && gateAtkEffect2.transform.position.x < transform.position.x + 0.5f)
                {
                    gateAtkEffect2.transform.position += new Vector3(2, 0, 0);
                }
                var gateAtkDmgInfo2 = gateAtkEffect2.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                gateAtkDmgInfo2.damage = _standerMonster.propertiesInspector.attack;
                gateAtkDmgInfo2.hard_value = 25;
                gateAtkDmgInfo2.damage_width = 0.8f;
            }
        }


        /// <summary>
        /// Fires on the window of 4 to 10 units horizontally and under 2 vertically, with the same
        /// scan rules as attack2.
        /// </summary>
        void UpdateSkillB()
        {
            if (_skillB_timer > 0)
            {
                _skillB_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || !_standerMonsterAnim.isCanAtk())
            {
                return;
            }
            foreach (var target in _attack_target_list)
            {
                if (target == null)
                {
                    return;
                }
                var dis_x = Mathf.Abs(target.transform.position.x - transform.position.x);
                var dis_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                if (dis_x > 4f && dis_x < 10f && dis_y < 2)
                {
                    FlushAttackCD();
                    _skillB_timer = _skillB_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    TurnToTransform(target.transform);
                    if (_monsterAnim.isCanAtk() && _standerMonsterAnim.isCanAtk())
                    {
                        _monsterAnim.skillB();
                        _standerMonsterAnim.skillB();
                    }
                    _skillB_target = target.transform;
                }
            }
        }
        /// <summary>
        /// Animation event that spawns the big fireball one unit in front of the boss on each
        /// client. UpdateAttackingMove then lifts it 0.1 units per frame during the skillB window.
        /// </summary>
        void AnimEvt_SkillB_Effect()
        {
            _skillB_effect = GameObject.Instantiate(_fireBallBig);
            _skillB_effect.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            _skillB_effect.transform.position = transform.position + new Vector3(_monster.getDir(), 0, 0);
        }
        /// <summary>
        /// Hides the big fireball on every client, and the master then sends the target position so
        /// that every client fires the three small fireballs.
        /// </summary>
        void AnimEvt_SkillB_Effect_Stander()
        {
            if (_skillB_effect != null)
            {
                _skillB_effect.SetActive(false);
            }

            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            DDSystem.FuncRpcVector3 func = RpcSkillBEffect;
            _ddSystem.CallRpcByViewID(RpcTarget.All, func, photonView.ViewID, _skillB_target.transform.position);
        }
        void RpcSkillBEffect(Vector3 pos)
        {
            StartCoroutine(AnimEvt_SkillB_Effect_Stander_Process(pos));
        }
        /// <summary>
        /// Fires three fireballs 0.1 seconds apart through the stander's extra damage object.
        /// Before each spawn, it sets start_height and target_pos on the template's component: the
        /// first uses offset (-60*dir, 27) with height 1.8, the second the target itself with
        /// height 1.5, and the third offset (60*dir, -27) with height 1.2. The big fireball is
        /// destroyed at the end of the frame.
        /// </summary>
        IEnumerator AnimEvt_SkillB_Effect_Stander_Process(Vector3 pos)
        {
            _standerExtraDmgObj.extra_damageObject.GetComponent<Anim_FireBallOfLilith>().start_height = 1.8f;
            _standerExtraDmgObj.extra_damageObject.GetComponent<Anim_FireBallOfLilith>().target_pos = pos + new Vector3(-60 * _monster.getDir(), 27, 0);
            _standerExtraDmgObj.bornExtraDamageObj(Creature.CreatureType.Enemy);

            yield return new WaitForSeconds(0.1f);
            _standerExtraDmgObj.extra_damageObject.GetComponent<Anim_FireBallOfLilith>().start_height = 1.5f;
            _standerExtraDmgObj.extra_damageObject.GetComponent<Anim_FireBallOfLilith>().target_pos = pos;
            _standerExtraDmgObj.bornExtraDamageObj(Creature.CreatureType.Enemy);

            yield return new WaitForSeconds(0.1f);
            _standerExtraDmgObj.extra_damageObject.GetComponent<Anim_FireBallOfLilith>().start_height = 1.2f;
            _standerExtraDmgObj.extra_damageObject.GetComponent<Anim_FireBallOfLilith>().target_pos = pos + new Vector3(60 * _monster.getDir(), -27, 0);
            _standerExtraDmgObj.bornExtraDamageObj(Creature.CreatureType.Enemy);

            yield return new WaitForEndOfFrame();
            if (_skillB_effect != null)
            {
                Destroy(_skillB_effect);
            }
        }

        /// <summary>
        /// Fires only while HP is at least half of max, using integer division, so a max of 1001
        /// needs 500 or more. The window is 1 to 4 units horizontally and under 0.3 vertically,
        /// with the same scan rules as attack2.
        /// </summary>
        void UpdateSkillC()
        {
            if (_skillC_timer > 0)
            {
                _skillC_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || !_standerMonsterAnim.isCanAtk())
            {
                return;
            }
            if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp / 2)
            {
                return;
            }
            foreach (var target in _attack_target_list)
            {
                if (target == null)
                {
                    return;
                }
                var dis_x = Mathf.Abs(target.transform.position.x - transform.position.x);
                var dis_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                if (dis_x > 1f && dis_x < 4f && dis_y < 0.3f)
                {
                    FlushAttackCD();
                    _skillC_timer = _skillC_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    TurnToTransform(target.transform);
                    if (_monsterAnim.isCanAtk() && _standerMonsterAnim.isCanAtk())
                    {
                        _monsterAnim.skillC();
                        _standerMonsterAnim.skillC();
                    }
                    _skillC_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Flips the facing when the facing sign and the target's x offset disagree. For example,
        /// facing 1 with the target 3 units to the left gives -3, so the boss turns to -1. A target
        /// at exactly the same x gives 0 and causes no turn.
        /// </summary>
        void TurnToTransform(Transform target)
        {
            if (_monster.getDir() * (target.position.x - transform.position.x) < 0)
            {
                _monster.changeDir(_monster.getDir() * -1);
            }
        }

        /// <summary>
        /// Refreshes at most once per second and keeps only hero-layer children that have a living
        /// Creature.
        /// </summary>
        void UpdateAttackTargetList()
        {
            if (_reset_target_list_timer > 0)
            {
                _reset_target_list_timer -= Time.deltaTime;
                return;
            }
            _reset_target_list_timer = 1;
            _attack_target_list.Clear();
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                var creature = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (creature != null && creature.IsAlive)
                {
                    _attack_target_list.Add(creature);
                }
            }
        }

        /// <summary>
        /// Uses the current animator state and tpq, the seconds into the state (normalizedTime
        /// times length), to position the stander or the boss during attacks. Each branch snaps the
        /// stander back behind the boss after its own cutoff. States with no branch here leave the
        /// stander where it is.
        /// </summary>
        void UpdateAttackingMove()
        {
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                var tpq = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                // Between 0.583 and 0.933 seconds the stander is left alone; at any other time it
                // snaps behind the boss.
                if (tpq > 0.583 && tpq < 0.933)
                {
                }
                else
                {
                    UpdateStanderPositionToLilith();
                    return;
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
            {
                var tpq = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                // Between 0.033 and 0.9 seconds, moves the stander toward a spot 0.3 units short
                // of the attack2 target, at speed 6, and stops once within 0.1 units. Between 0.9
                // and 1.33 nothing changes. From 1.33 on, the stander snaps back.
                if (tpq > 0.033 && tpq < 0.9)
                {
                    if (_attack2_target != null)
                    {
                        var target_pos = _attack2_target.position;
                        target_pos.x -= _monster.getDir() * 0.3f;
                        _atk_move_dir = (target_pos - transform.position).normalized;
                        var dis = (Vector2)(target_pos - transform.position);
                        if (dis.magnitude < 0.1f)
                        {
                            _atk_move_dir = Vector2.zero;
                        }
                        var move = _atk_move_dir * _atk_move_speed * 1.2f;
                        _standerMonster.moveHandler.offset_x = move.x;
                        _standerMonster.moveHandler.offset_y = move.y;
                        return;
                    }
                }
                else if (tpq >= 1.33)
                {
                    UpdateStanderPositionToLilith();
                    return;
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack3"))
            {
                var tpq = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                if (tpq >= 3.73)
                {
                    UpdateStanderPositionToLilith();
                }
                // These three short windows each send the target position to every client, on
                // every frame inside the window. _attack3_target is assigned only by
                // UpdateAttack3, which runs only on the master, so on other clients it stays null
                // and only the master sends.
                if (tpq >= 0.267 && tpq <= 0.3)
                {
                    if (_attack3_target != null)
                    {
                        DDSystem.FuncRpcVector3 func = SendPositionData;
                        _ddSystem.CallRpcByViewID(RpcTarget.All, func, photonView.ViewID, _attack3_target.position);
                    }
                    return;
                }
                else if (tpq >= 0.88 && tpq <= 0.95)
                {
                    if (_attack3_target != null)
                    {
                        DDSystem.FuncRpcVector3 func = SendPositionData;
                        _ddSystem.CallRpcByViewID(RpcTarget.All, func, photonView.ViewID, _attack3_target.position);
                    }
                    return;
                }
                else if (tpq > 1.733 && tpq < 1.833)
                {
                    if (_attack3_target != null)
                    {
                        DDSystem.FuncRpcVector3 func = SendPositionData;
                        _ddSystem.CallRpcByViewID(RpcTarget.All, func, photonView.ViewID, _attack3_target.position);
                    }
                    return;
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill"))
            {
                var tpq = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                if (tpq >= 0.6)
                {
                    UpdateStanderPositionToLilith();
                    return;
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillA"))
            {
                var tpq = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                // During skillA, from 0.4 to 1.45 seconds, the stander is held behind the boss but
                // 0.75 units higher. After that, it snaps back to the normal offset.
                if (tpq > 0.4f && tpq < 1.45f)
                {
                    _standerMonster.changeDir(_monster.getDir());
                    _standerPrefab.transform.position = transform.position + new Vector3(_offset_x_to_lilith * -_monster.getDir(), 0.75f, 0);
                }
                if (tpq >= 1.45)
                {
                    UpdateStanderPositionToLilith();
                    return;
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillB"))
            {
                // Lifts the big fireball only during 0.28 to 0.75 seconds and reactivates it if it
                // was hidden while the window is still open. The stander snaps behind the boss on
                // every frame while the fireball exists.
                if (_skillB_effect != null)
                {
                    var tpp = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    if (tpp > 0.28f && tpp < 0.75f)
                    {
                        if (!_skillB_effect.activeSelf)
                        {
                            _skillB_effect.SetActive(true);
                        }
                        _skillB_effect.transform.position += new Vector3(0, 0.1f, 0);
                    }
                    UpdateStanderPositionToLilith();
                    return;
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillC"))
            {
                var tpq = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                // From 0.533 to 0.883 seconds, the boss itself lunges at speed 10 toward a spot
                // 0.1 units past the skillC target. _skillC_target is set only on the master, so
                // other clients skip this lunge.
                if (tpq > 0.533 && tpq < 0.883 && _skillC_target != null)
                {
                    var target_pos = _skillC_target.position;
                    target_pos.x += _monster.getDir() * 0.1f;
                    _atk_move_dir = (target_pos - transform.position).normalized;
                    if (((Vector2)(target_pos - transform.position)).magnitude < 0.1f)
                    {
                        _atk_move_dir = Vector2.zero;
                    }
                    var move = _atk_move_dir * _atk_move_speed * 2;
                    _monster.moveHandler.offset_x = move.x;
                    _monster.moveHandler.offset_y = move.y;
                }
                if (tpq >= 0.533)
                {
                    UpdateStanderPositionToLilith();
                    return;
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.beKnockedDown"))
            {
                var tpq = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                if (tpq >= 0.2f)
                {
                    UpdateStanderPositionToLilith();
                    return;
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.discover"))
            {
                var tpq = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                if (tpq >= 0.05f)
                {
                    UpdateStanderPositionToLilith();
                    return;
                }
            }
        }

        /// <summary>
        /// Runs on all clients through RPC. It turns both bodies toward the position, comparing it
        /// with the stander's x, and then places the stander 2 units short of it, 0.2 higher. For
        /// example, with the stander at x 0 and the target at (5,1), both face 1 and the stander
        /// moves to (3,1.2).
        /// </summary>
        void SendPositionData(Vector3 pos)
        {
            if (_standerMonster.transform.position.x < pos.x)
            {
                _monster.changeDir(1);
                _standerMonster.changeDir(1);
            }
            else
            {
                _monster.changeDir(-1);
                _standerMonster.changeDir(-1);
            }
            _standerPrefab.transform.position = pos - new Vector3(_standerMonster.getDir() * 2f, -0.2f, 0);
        }

        /// <summary>
        /// The stander follows the boss only when neither body is attacking, so it does not
        /// interrupt the attack placement in UpdateAttackingMove.
        /// </summary>
        void UpdateStanderAttackingMove()
        {
            if (!_monsterAnim.isAttacking() && !_standerMonsterAnim.isAttacking())
            {
                UpdateStanderPositionToLilith();
            }
        }

        /// <summary>
        /// Faces the stander the same way as the boss and places it one offset behind. For example,
        /// a boss at (4,2) facing 1 puts the stander at (3,2).
        /// </summary>
        void UpdateStanderPositionToLilith()
        {
            _standerMonster.changeDir(_monster.getDir());
            _standerPrefab.transform.position = transform.position + new Vector3(_offset_x_to_lilith * -_monster.getDir(), 0, 0);
        }

        /// <summary>
        /// Every 1 to 2 seconds, drops a dead target and then either takes the nearest hero or, if
        /// a target remains, may switch to a random discovered hero. The boss then walks to a
        /// chosen arena point, chases the target, and alternates between picking a new point and
        /// backing off.
        /// </summary>
        void UpdateBattleMove()
        {
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0 || move_target == null)
            {
                if (reset_move_target_timer < 0 && move_target != null)
                {
                    var creature = move_target.GetComponent<Creature>();
                    if (creature != null)
                    {
                        if (!creature.IsAlive)
                        {
                            move_target = null;
                        }
                    }
                }

                reset_move_target_timer = UnityEngine.Random.Range(1, 2f);
                if (move_target == null)
                {
                    move_target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
                else
                {
                    var nearbyHero = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6);
                    if (nearbyHero != null)
                    {
                        move_target = nearbyHero;
                    }
                }
            }
            if (move_target == null)
            {
                return;
            }
            if (isNeedResetMoveP)
            {
                isNeedResetMoveP = false;
                isMoveToP = true;
                // Asks for a point less than 8 and more than 3 from the target, and more than 4
                // from the boss.
                move_2_p = getSuitMoveP(move_target, 8, 4);
            }

            // No movement is set while either body is attacking, knocked down or being hit, but a
            // new point may already have been chosen above.
            if (_monsterAnim.isAttacking() ||
            _standerMonsterAnim.isAttacking() ||
            _monsterAnim.isBeKnockedDown() ||
            _standerMonsterAnim.isBeKnockedDown() ||
            _monsterAnim.isBeAttacked() ||
            _standerMonsterAnim.isBeAttacked())
            {
                return;
            }

            // With &&, the stander's move is not requested when the boss's move returns false.
            if (_monsterAnim.move() && _standerMonsterAnim.move())
            {
                if (isMoveToP)
                {
                    // Weighting y by 4 before normalizing favors vertical alignment. For example,
                    // a delta of (3,0.5) becomes (3,2), which gives a direction of about
                    // (0.83,0.55) before it is scaled by 1.2 times the move speed.
                    var long_dir = (move_2_p - (Vector2)transform.position);
                    long_dir.y *= 4;
                    long_dir = long_dir.normalized * _monster.MoveSpeed * 1.2f;
                    _monster.moveHandler.offset_x = long_dir.x;
                    _monster.moveHandler.offset_y = long_dir.y;
                    UpdateStanderAttackingMove();
                    if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
                    {
                        _monster.changeDir(_monster.getDir() * -1);
                        _standerMonster.changeDir(_monster.getDir() * -1);
                    }
                    // Arrival at the point is judged with a 0.2 tolerance, and the boss then
                    // switches to chasing the target.
                    if (MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
                    {
                        isMoveToP = false;
                    }
                }
                else
                {
                    var distance_y = MyMath.DistanceYHalf(move_target.position, transform.position);
                    var dis_x = Mathf.Abs(move_target.position.x - transform.position.x);
                    var dis_y = Mathf.Abs(move_target.position.y - transform.position.y);
                    if (isMoveAway)
                    {
                        // Negating x makes the boss move away from the target horizontally, while
                        // y, scaled by 3, still closes the vertical gap, at 1.3 times the move
                        // speed.
                        var away_dir = (Vector2)(move_target.position - transform.position);
                        away_dir.x *= -1;
                        away_dir.y *= 3;
                        away_dir = away_dir.normalized * _monster.MoveSpeed * 1.3f;
                        _monster.moveHandler.offset_x = away_dir.x;
                        _monster.moveHandler.offset_y = away_dir.y;
                        UpdateStanderAttackingMove();
                        if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
                        {
                            _monster.changeDir(_monster.getDir() * -1);
                            _standerMonster.changeDir(_monster.getDir() * -1);
                        }
                        moveAway_timer -= Time.deltaTime;
                        // When the back-off ends, the boss enters Rest; coming from Battle, Rest
                        // lasts 0.5 to 1.5 seconds.
                        if (moveAway_timer < 0)
                        {
                            isMoveAway = false;
                            if (_state == Lilith_State.Battle)
                            {
                                _state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                            }
                            _state = Lilith_State.Rest;
                        }
                    }
                    else
                    {
                        var long_dir = (Vector2)(move_target.position - transform.position);
                        long_dir.y *= 4;
                        long_dir = long_dir.normalized * _monster.MoveSpeed;
                        _monster.moveHandler.offset_x = long_dir.x;
                        _monster.moveHandler.offset_y = long_dir.y;
                        UpdateStanderAttackingMove();
                        if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
                        {
                            _monster.changeDir(_monster.getDir() * -1);
                            _standerMonster.changeDir(_monster.getDir() * -1);
                        }

                        // Once the boss is close or the target is more vertical than horizontal
                        // from it, Range(0,10) below 4 gives a 40 percent chance of picking a new
                        // point. Otherwise the boss backs off for 0.5 to 2 seconds.
                        if (distance_y < 4 || dis_x < dis_y)
                        {
                            if (UnityEngine.Random.Range(0, 10) < 4)
                            {
                                isNeedResetMoveP = true;
                            }
                            else
                            {
                                isMoveAway = true;
                                moveAway_timer = UnityEngine.Random.Range(0.5f, 2f);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes up to 10 random picks from the grid. A pick is accepted if its distance from the
        /// target is between 3 and away_2_target_max, its distance from the boss exceeds
        /// away_2_self_min, and its horizontal offset from the target exceeds its vertical offset.
        /// If every pick fails, it returns the arena center; for example, LB (0,0) and RT (10,4)
        /// give (5,2).
        /// </summary>
        Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            var center_pos = new Vector2((LB_corner.x + RT_corner.x) / 2, (LB_corner.y + RT_corner.y) / 2);
            for (int i = 0; i < 10; i++)
            {
                var index = UnityEngine.Random.Range(0, _move_points_list.Count);
                var p = _move_points_list[index];
                var target_dis = MyMath.DistanceYHalf(target.position, p);
                var self_dis = MyMath.DistanceYHalf(transform.position, p);
                var dis_x = Mathf.Abs(target.position.x - p.x);
                var dis_y = Mathf.Abs(target.position.y - p.y);
                if (target_dis < away_2_target_max && target_dis > 3 && self_dis > away_2_self_min && dis_x > dis_y)
                {
                    return p;
                }
            }
            Debug.Log("boss to center");
            return center_pos;
        }

        /// <summary>
        /// Only the event type is checked, so any CharacterBeAttacked event counts. If it arrives
        /// while the boss is in skillC, the boss heals by 20 percent of max HP, truncated; for
        /// example, max 1200 adds 240. Both bodies then jump to discover, and Update(0) applies the
        /// change at once.
        /// </summary>
        public void onNotify(ObEvent obEvent)
        {
            switch (obEvent.type)
            {
                case ObEventType.CharacterBeAttacked:
                    if (Animator.StringToHash("Base Layer.skillC") == _monsterAnim.cur_stateInfo.fullPathHash)
                    {
                        _monster.propertiesInspector.CurrentHp += (int)(_monster.propertiesInspector.maxHp * 0.2f);
                        _monsterAnim.animator.Play("discover", 0, 0);
                        _monsterAnim.animator.Update(0);
                        _standerMonsterAnim.animator.Play("discover", 0, 0);
                        _standerMonsterAnim.animator.Update(0);
                    }
                    break;
                default:
                    break;
            }
        }

        public void ClearSelfFromSub()
        {
            CharacterBeAttackedSub.GetInstance().removeObserver(this);
        }

        /// <summary>
        /// Saves the flags, the state as an int, every cooldown timer and the movement fields. The
        /// Vector2 fields are widened to Vector3 for storage. Target transforms and intervals are
        /// not saved, and the keys must match those read in RestoreState.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("_standerKnockDown", _standerKnockDown);
            saveDict.SetAttribute("_isStartAI", _isStartAI);
            saveDict.SetAttribute("_isBossDead", _isBossDead);

            saveDict.SetAttribute("_state", (int)_state);
            saveDict.SetAttribute("_state_timer", _state_timer);

            saveDict.SetAttribute("_isHadStartAnim", _isHadStartAnim);

            saveDict.SetAttribute("_attack0_timer", _attack0_timer);
            saveDict.SetAttribute("_attack1_timer", _attack1_timer);
            saveDict.SetAttribute("_attack2_timer", _attack2_timer);
            saveDict.SetAttribute("_attack3_timer", _attack3_timer);

            saveDict.SetAttribute("_skill_timer", _skill_timer);

            saveDict.SetAttribute("_skill_is_far", _skill_is_far);

            saveDict.SetAttribute("_skillA_timer", _skillA_timer);

            saveDict.SetAttribute("_skillB_timer", _skillB_timer);

            saveDict.SetAttribute("_skillC_timer", _skillC_timer);

            saveDict.SetAttribute("_reset_target_list_timer", _reset_target_list_timer);

            saveDict.SetAttribute("_atk_move_dir", (Vector3)_atk_move_dir);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);

            saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
            saveDict.SetAttribute("isNeedResetMoveP", isNeedResetMoveP);

            saveDict.SetAttribute("isMoveToP", isMoveToP);
            saveDict.SetAttribute("isMoveAway", isMoveAway);
            saveDict.SetAttribute("moveAway_timer", moveAway_timer);
        }

        /// <summary>
        /// Reads the keys written by SetSaveState. The state is read back as an int and cast to the
        /// enum, and the two vectors are read into Vector3 locals and narrowed back to Vector2,
        /// which drops z. Target transforms keep whatever they held before.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("_standerKnockDown", out _standerKnockDown);
            saveDict.TryGetAttribute("_isStartAI", out _isStartAI);
            saveDict.TryGetAttribute("_isBossDead", out _isBossDead);

            int _saveState;
            saveDict.TryGetAttribute("_state", out _saveState);
            _state = (Lilith_State)_saveState;
            saveDict.TryGetAttribute("_state_timer", out _state_timer);

            saveDict.TryGetAttribute("_isHadStartAnim", out _isHadStartAnim);

            saveDict.TryGetAttribute("_attack0_timer", out _attack0_timer);
            saveDict.TryGetAttribute("_attack1_timer", out _attack1_timer);
            saveDict.TryGetAttribute("_attack2_timer", out _attack2_timer);
            saveDict.TryGetAttribute("_attack3_timer", out _attack3_timer);

            saveDict.TryGetAttribute("_skill_timer", out _skill_timer);

            saveDict.TryGetAttribute("_skill_is_far", out _skill_is_far);

            saveDict.TryGetAttribute("_skillA_timer", out _skillA_timer);

            saveDict.TryGetAttribute("_skillB_timer", out _skillB_timer);

            saveDict.TryGetAttribute("_skillC_timer", out _skillC_timer);

            saveDict.TryGetAttribute("_reset_target_list_timer", out _reset_target_list_timer);
            Vector3 savedAtkMoveDir = default;
            saveDict.TryGetAttribute("_atk_move_dir", ref savedAtkMoveDir);
            _atk_move_dir = savedAtkMoveDir;
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            Vector3 savedMoveP = default;
            saveDict.TryGetAttribute("move_2_p", ref savedMoveP);
            move_2_p = savedMoveP;
            saveDict.TryGetAttribute("isNeedResetMoveP", out isNeedResetMoveP);
            saveDict.TryGetAttribute("isMoveToP", out isMoveToP);
            saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
            saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
        }
    }
}

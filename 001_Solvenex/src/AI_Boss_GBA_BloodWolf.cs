/*
 * Runs a networked boss enemy's combat AI. On the master client, each frame drives a Ready, Battle
 * and Rest state machine, picks among four distance-gated attacks and a marking skill against
 * creatures from a list rebuilt every second, and steers the boss over a grid of points spanned by
 * LB_corner and RT_corner. Attack animations call back into the AnimEvt_ methods, which spawn
 * projectiles, chain clips and send RPCs so all clients spawn missiles or apply the mark. BossAI
 * lifecycle overrides play the intro, enable the AI five seconds after PaintingEnd and swap the
 * death clips. SetSaveState and RestoreState persist timers and flags keyed by field name.
 */
using Newtonsoft.Json.Linq;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class AI_Boss_GBA_BloodWolf : BossAI
    {
        /// <summary>
        /// Local position and scale given to the dizzy effect once it is parented under the
        /// "noumenon" child in SetDizzy.
        /// </summary>
        Vector3 dizzy_offset = new Vector3(-0.523f, -0.46f, 0.0f);
        Vector3 dizzy_scale = new Vector3(0.72f, 0.72f, 0.72f);
        [SerializeField] private GameObject m_effectGBA_huntersMark;
        [SerializeField] AnimationClip m_dieAnimation;
        [SerializeField] AnimationClip m_dieLoopAnimation;
        [SerializeField] AI_Boss_GBA_Athena m_athena;
        [SerializeField] AI_Boss_GBA_Adventurer m_adventurer;
        [SerializeField] GameObject dizzy_prefab;
        public Vector2 LB_corner;
        public Vector2 RT_corner;
        private DDSystem _ddSystem;
        private Monster _monster;
        private MonsterAnim _monsterAnim;
        private BodyCollideDetector _bodyCollideDetector;
        private Extra_DamageObject _extraDamageObject;
        private DamageInfo _damageInfo;
        private Animator _animator;
        private bool _isStartAI = false;
        private bool _isBossDead = false;
        /// <summary>
        /// Candidate destinations for getSuitMoveP, filled once in Start with one point per whole
        /// unit between LB_corner and RT_corner.
        /// </summary>
        private List<Vector2> _move_points_list;
        private List<Creature> _attack_target_list;
        /// <summary>
        /// Never assigned before the first Update, so it starts at the enum default 0, which is
        /// Ready.
        /// </summary>
        private GBA_BloodWolf_State _state;
        private float _state_timer = 0.0f;
        public GameObject fireWolfMissile_prefab;
        public GameObject spark_prefab;
        public GameObject bullet_prefab;
        private bool _isHadStartAnim = false;
        private float _attack0_timer = 0;
        private float _attack0_interval;
        /// <summary>
        /// Number of missiles one attack0 sequence spawns; attack0Count counts them across the
        /// looping animation events.
        /// </summary>
        private int _attack0_times = 5;
        private Transform _attack0_target;
        private int attack0Count = 0;
        private float _attack1_timer = 0;
        private float _attack1_interval;
        private int _attack1_times = 3;
        private Transform _attack1_target;
        private int attack1Count = 0;
        private float _attack2_timer = 0;
        private float _attack2_interval;
        private Transform _attack2_target;
        private float _attack3_timer = 0;
        private float _attack3_interval;
        private Transform _attack3_target;
        private float _skill_timer = 0;
        private float _skill_interval;
        private Transform _skill_target;
        private int _skill_target_index;
        /// <summary>
        /// Multiplier applied to the marked hero's damage_factor for up to _skill_duration seconds,
        /// then divided back out.
        /// </summary>
        private float _skill_damage_factor = 1.3f;
        private float _skill_duration = 5f;
        private Animator effectAnim;
        private float _reset_target_list_timer = 0;
        private Vector2 _atk3_move_dir = Vector2.zero;
        private float _atk3_move_speed = 8f;
        private bool _magic_loopOnce = false;
        /// <summary>
        /// Set while the boss is not in its front dash so the dash direction is sent to other
        /// clients once, on the first dashing frame.
        /// </summary>
        private bool _sync_dash_info_flag = false;
        private Transform move_target;
        private float reset_move_target_timer = 0;
        /// <summary>
        /// Starts true so the first Battle frame picks a grid point to move to before anything
        /// else.
        /// </summary>
        private bool isNeedResetMoveP = true;
        private Vector2 move_2_p = Vector2.zero;
        private bool isMoveToP;
        private bool isMoveAway = false;
        private float moveAway_timer;

        protected override void Start()
        {
            base.Start();
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            _monster = base.GetComponent<Monster>();
            _monsterAnim = base.GetComponent<MonsterAnim>();
            _monsterAnim.unactivated();
            _bodyCollideDetector = base.transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            _extraDamageObject = base.GetComponent<Extra_DamageObject>();
            _damageInfo = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            _animator = this.GetComponent<Animator>();
            // Steps by 1 from LB_corner up to RT_corner on each axis; the list stays empty unless
            // LB_corner is at most RT_corner on both axes. With LB (0,0) and RT (2,1) it holds six
            // points: x 0, 1, 2 times y 0, 1.
            _move_points_list = new List<Vector2>();
            for (float i = LB_corner.x; i <= RT_corner.x; i += 1f)
            {
                for (float j = LB_corner.y; j <= RT_corner.y; j += 1f)
                {
                    _move_points_list.Add(new Vector2(i, j));
                }
            }
            _attack_target_list = new List<Creature>();
            _attack0_interval = 10f;
            _attack1_interval = 8f;
            _attack2_interval = 5f;
            _attack3_interval = 5f;
            _skill_interval = 10f;
            // Each cooldown starts at a random point in [0, interval), so the first uses of the
            // attacks are spread out rather than all opening on the first frame.
            _attack0_timer = UnityEngine.Random.Range(0f, _attack0_interval);
            _attack1_timer = UnityEngine.Random.Range(0f, _attack1_interval);
            _attack2_timer = UnityEngine.Random.Range(0f, _attack2_interval);
            _attack3_timer = UnityEngine.Random.Range(0f, _attack3_interval);
            _skill_timer = UnityEngine.Random.Range(0f, _skill_interval);
            Start_HotFix();
        }

        private void Start_HotFix()
        {
        }

        /// <summary>
        /// Guard order matters: death handling runs on every client before the master-client check,
        /// so all peers disable colliders and reset hero directions once. Only the master client
        /// runs targeting, movement and attacks after that.
        /// </summary>
        private void Update()
        {
            if (!_isStartAI)
            {
                return;
            }
            if (!base.photonView.isActived)
            {
                return;
            }
            if (_isBossDead)
            {
                return;
            }
            if (!_monster.IsAlive)
            {
                // Set first so this death branch runs only once; later frames return at the check
                // above.
                _isBossDead = true;
                OthersOut_MoveCollideDetector _OthersOut_MoveCollideDetector = base.GetComponentInChildren<OthersOut_MoveCollideDetector>();
                if (_OthersOut_MoveCollideDetector != null)
                {
                    _OthersOut_MoveCollideDetector.DisableDelay(5.0f);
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
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            // delay_ai_timer comes from BossAI. While it is positive the AI is paused, and the
            // frame it runs out the monster is told to reset its facing.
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
            if (_state == GBA_BloodWolf_State.Ready)
            {
                Update_Ready();
            }
            else if (_state == GBA_BloodWolf_State.Rest)
            {
                Update_Rest();
            }
            else if (_state == GBA_BloodWolf_State.Battle)
            {
                Update_Battle();
            }
            // These run every frame after the state update whatever the state, including Ready.
            // This keeps the target list and the attack0 dash direction current.
            UpdateAttackTargetList();
            UpdateAttackingMove();
            Update_GBA_Link();
            Update_GBA_Link_With_Adventurer();
            Update_GBA_Link_With_Athena();
            Update_HotFix();
            Update_HotFix_0();
            Update_HotFix_1();
            Update_HotFix_2();
            Update_HotFix_3();
            Update_HotFix_4();
        }

        /// <summary>
        /// Leaves Ready for Battle when any hero is within 30 units horizontally or when the boss
        /// has taken any damage. Either way Battle gets a 3 to 10 second timer.
        /// </summary>
        private void Update_Ready()
        {
            foreach (Hero hero in _ddSystem.heros)
            {
                if (hero != null && Mathf.Abs(hero.transform.position.x - base.transform.position.x) < 30)
                {
                    _state = GBA_BloodWolf_State.Battle;
                    _state_timer = UnityEngine.Random.Range(3f, 10f);
                    break;
                }
            }
            if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
            {
                _state = GBA_BloodWolf_State.Battle;
                _state_timer = UnityEngine.Random.Range(3f, 10f);
            }
            Update_Ready_HotFix();
        }

        /// <summary>
        /// Attacks stay available while resting, with no movement. The rest timer only counts down
        /// while the die state is not playing, and on expiry it switches back to Battle for another
        /// 3 to 10 seconds.
        /// </summary>
        private void Update_Rest()
        {
            _monsterAnim.idle();
            UpdateAttack0();
            UpdateAttack1();
            UpdateAttack2();
            UpdateAttack3();
            UpdateSkill();
            Update_Rest_HotFix();
            if (_monsterAnim.isNotInState(_monsterAnim.str_die))
            {
                _state_timer -= Time.deltaTime;
                if (_state_timer < 0)
                {
                    _state_timer = UnityEngine.Random.Range(3f, 10f);
                    _state = GBA_BloodWolf_State.Battle;
                }
            }
        }

        /// <summary>
        /// Moves and attacks until the 3 to 10 second timer expires, then rests for 0.5 to 2
        /// seconds. FlushAttackCD raises this timer to at least 1 second whenever an attack starts.
        /// </summary>
        private void Update_Battle()
        {
            UpdateBattleMove();
            UpdateAttack0();
            UpdateAttack1();
            UpdateAttack2();
            UpdateAttack3();
            UpdateSkill();
            Update_Battle_HotFix();
            _state_timer -= Time.deltaTime;
            if (_state_timer < 0)
            {
                _state = GBA_BloodWolf_State.Rest;
                _state_timer = UnityEngine.Random.Range(0.5f, 2f);
            }
        }

        private void Update_HotFix()
        {
        }

        private void Update_Ready_HotFix()
        {

        }

        private void Update_Rest_HotFix()
        {

        }

        private void Update_Battle_HotFix()
        {

        }

        private void Update_HotFix_0()
        {

        }

        private void Update_HotFix_1()
        {

        }

        private void Update_HotFix_2()
        {

        }

        private void Update_HotFix_3()
        {

        }

        private void Update_HotFix_4()
        {

        }

        private void Anim_HotFix_0(string value)
        {

        }

        private void Anim_HotFix_1(string value)
        {

        }

        private void Anim_HotFix_2(string value)
        {

        }

        private void Anim_HotFix_3(string value)
        {

        }

        private void Anim_HotFix_4(string value)
        {

        }

        private void Anim_HotFix_5(string value)
        {

        }

        private void Anim_HotFix_6(string value)
        {

        }

        /// <summary>
        /// Starts the coroutine by name so StopPainting can stop it with StopCoroutine of the same
        /// string. Unity only stops string-started coroutines that way.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            _isHadStartAnim = true;
            StartCoroutine("StartAnimProcess");
        }

        private IEnumerator StartAnimProcess()
        {
            // The camera shake and joystick shake wait 0.5 seconds so they land after the
            // cross-fade into "born".
            _animator.CrossFade("born", 0.5f);
            yield return new WaitForSeconds(0.5f);
            _ddSystem.camCtrl.Shake(0.5f, 0.05f);
            _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
        }

        /// <summary>
        /// If StartAnim never ran, the intro is played directly here through _monsterAnim.born with
        /// the same shakes, so the boss always gets an entrance.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            StopCoroutine("StartAnimProcess");
            if (_isHadStartAnim == false)
            {
                _monsterAnim.born();
                _ddSystem.camCtrl.Shake(0.5f, 0.05f);
                _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
            }
        }

        [DoNotRename]
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            StartCoroutine(DelayStartAI());
        }

        /// <summary>
        /// The AI stays idle for 5 seconds after PaintingEnd. The die state's clip is replaced with
        /// m_dieAnimation only at this point.
        /// </summary>
        private IEnumerator DelayStartAI()
        {
            yield return new WaitForSeconds(5f);
            _isStartAI = true;
            _monsterAnim.ChangeStateClip(_monsterAnim.str_die, m_dieAnimation);
        }

        public override void BossDie()
        {
            base.BossDie();
            _monster.die();
            StartCoroutine(ChangeBossDieLoopAnim());
        }

        /// <summary>
        /// After one second of the normal death clip, the die state is switched to
        /// m_dieLoopAnimation and the dizzy effect is attached.
        /// </summary>
        private IEnumerator ChangeBossDieLoopAnim()
        {
            yield return new WaitForSeconds(1f);
            _monsterAnim.ChangeStateClip(_monsterAnim.str_die, m_dieLoopAnimation);
            SetDizzy();
        }

        /// <summary>
        /// Does nothing when no dizzy prefab is assigned or the boss has no "noumenon" child.
        /// </summary>
        void SetDizzy()
        {
            if (dizzy_prefab != null)
            {
                Transform noumenon_tr = base.transform.Find("noumenon");
                if (noumenon_tr == null)
                {
                    return;
                }
                Transform tMarkInstance = GameObject.Instantiate<GameObject>(dizzy_prefab).transform;
                tMarkInstance.parent = noumenon_tr;
                tMarkInstance.localPosition = dizzy_offset;
                tMarkInstance.localScale = dizzy_scale;
            }
        }

        /// <summary>
        /// The cooldown only counts down while positive. Once it reaches zero, one random creature
        /// is tried each frame, and the cooldown stays at zero until that creature's range check
        /// passes.
        /// </summary>
        private void UpdateAttack0()
        {
            if (_attack0_timer > 0)
            {
                _attack0_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false || _attack_target_list.Count == 0)
            {
                return;
            }
            int index = UnityEngine.Random.Range(0, _attack_target_list.Count);
            Creature creature = _attack_target_list[index];
            if (creature == null || !creature.IsAlive)
            {
                return;
            }
            if (isCanDoAttack0(creature))
            {
                DoAttack0(creature);
            }
        }

        /// <summary>
        /// Hits only in a horizontal band: more than 2 and less than 5.5 units away on x, and under
        /// 0.4 on y. A hero 3 units away at the same height qualifies; one 1.5 units away does not.
        /// </summary>
        private bool isCanDoAttack0(Creature tmp_hero)
        {
            float xw = Math.Abs(tmp_hero.transform.position.x - base.transform.position.x);
            float yw = Math.Abs(tmp_hero.transform.position.y - base.transform.position.y);
            if (xw > 2.0f && xw < 5.5f && yw < 0.4f)
            {
                return true;
            }
            return false;
        }

        private void DoAttack0(Creature tmp_hero)
        {
            FlushAttackCD();
            // The next use waits 0.8 to 1.2 times the interval, so an interval of 10 gives 8 to 12
            // seconds.
            _attack0_timer = _attack0_interval * UnityEngine.Random.Range(0.8f, 1.2f);
            TurnToTransform(tmp_hero.transform);
            _monsterAnim.attack0();
            _attack0_target = tmp_hero.transform;
        }

        [DoNotRename]
        private void AnimEvt_Attack0_Start()
        {
            _extraDamageObject.Extra_damageObject_inNet = fireWolfMissile_prefab;
            if (_monster.IsOwner)
            {
                _monsterAnim.animator.Play("talking", 0, 0.0f);
            }
        }

        /// <summary>
        /// Spawns a missile on all clients through the RPC while fewer than _attack0_times have
        /// fired. The owner alone sends it, so each shot is created once per client.
        /// </summary>
        [DoNotRename]
        private void AnimEvt_Attack0_Attack()
        {
            if (attack0Count < _attack0_times)
            {
                if (_monster.IsOwner)
                {
                    DDSystem.FuncRpcVoid func = new DDSystem.FuncRpcVoid(RpcbornExtraDamageObj);
                    DDSystem.Instance.CallRpcByViewID(RpcTarget.All, func, base.photonView.ViewID);
                }
            }
            attack0Count++;
        }

        /// <summary>
        /// Loops back into "talking" until the count reaches _attack0_times, then plays "skillA"
        /// and resets the counter. With 5 times, Attack events at counts 0 to 4 spawn five
        /// missiles, and the End after the fifth sees 5 and finishes.
        /// </summary>
        [DoNotRename]
        private void AnimEvt_Attack0_End()
        {
            if (attack0Count < _attack0_times)
            {
                if (_monster.IsOwner)
                {
                    _monsterAnim.animator.Play("talking", 0, 0.0f);
                }
                return;
            }
            else
            {
                if (_monster.IsOwner)
                {
                    _monsterAnim.animator.Play("skillA", 0, 0.0f);
                }
                attack0Count = 0;
                return;
            }
        }

        /// <summary>
        /// Runs on every client via CallRpcByViewID and sets the prefab first, because
        /// Extra_damageObject_inNet is shared with the spark spawned by attack1.
        /// </summary>
        private void RpcbornExtraDamageObj()
        {
            _extraDamageObject.Extra_damageObject_inNet = fireWolfMissile_prefab;
            _extraDamageObject.bornExtraDamageObj_inNet(_monster.MyCreateureType);
        }

        private void UpdateAttack1()
        {
            if (_attack1_timer > 0)
            {
                _attack1_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false || _attack_target_list.Count == 0)
            {
                return;
            }
            int index = UnityEngine.Random.Range(0, _attack_target_list.Count);
            Creature creature = _attack_target_list[index];
            if (creature == null || !creature.IsAlive)
            {
                return;
            }
            if (isCanDoAttack1(creature))
            {
                DoAttack1(creature);
            }
        }

        /// <summary>
        /// Wide range: up to 12 units on x and under 1 on y. Exactly zero horizontal distance is
        /// excluded.
        /// </summary>
        private bool isCanDoAttack1(Creature tmp_hero)
        {
            float xw = Math.Abs(tmp_hero.transform.position.x - base.transform.position.x);
            float yw = Math.Abs(tmp_hero.transform.position.y - base.transform.position.y);
            if (xw > 0.0f && xw < 12 && yw < 1)
            {
                return true;
            }
            return false;
        }

        private void DoAttack1(Creature tmp_hero)
        {
            FlushAttackCD();
            _attack1_timer = _attack1_interval * UnityEngine.Random.Range(0.8f, 1.2f);
            TurnToTransform(tmp_hero.transform);
            _monsterAnim.attack1();
            _attack1_target = tmp_hero.transform;
        }

        /// <summary>
        /// Spawns the spark and counts one step toward the skillB loop before "skillB" starts.
        /// </summary>
        [DoNotRename]
        private void AnimEvt_Attack1_Pre()
        {
            _extraDamageObject.Extra_damageObject_inNet = spark_prefab;
            _extraDamageObject.bornExtraDamageObj_inNet(_monster.MyCreateureType);
            attack1Count++;
        }

        [DoNotRename]
        private void AnimEvt_Attack1_Start()
        {
            _monsterAnim.animator.Play("skillB", 0, 0.0f);
        }

        [DoNotRename]
        private void AnimEvt_Attack1_Attack()
        {
            attack1Count++;
        }

        /// <summary>
        /// Counts come from Pre and each Attack event. Pre makes 1 and the first Attack makes 2, so
        /// End replays skillB. At 3 it replays again. At 4, which exceeds 3, it plays "skillC" and
        /// resets, so skillB plays three times.
        /// </summary>
        [DoNotRename]
        private void AnimEvt_Attack1_End()
        {
            if (attack1Count > _attack1_times)
            {
                _monsterAnim.animator.Play("skillC", 0, 0.0f);
                attack1Count = 0;
                return;
            }
            else
            {
                _monsterAnim.animator.Play("skillB", 0, 0.0f);
                return;
            }
        }

        /// <summary>
        /// Unlike attack0 and attack1, this scans every listed creature rather than one random
        /// pick, and has no null or alive check of its own.
        /// </summary>
        private void UpdateAttack2()
        {
            if (_attack2_timer > 0)
            {
                _attack2_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false)
            {
                return;
            }
            foreach (Creature creature in _attack_target_list)
            {
                if (isCanDoAttack2(creature))
                {
                    DoAttack2(creature);
                }
            }
        }

        private bool isCanDoAttack2(Creature tmp_hero)
        {
            float xw = Math.Abs(tmp_hero.transform.position.x - base.transform.position.x);
            float yw = Math.Abs(tmp_hero.transform.position.y - base.transform.position.y);
            if (xw > 0.0f && xw < 10 && yw < 0.4f)
            {
                return true;
            }
            return false;
        }

        private void DoAttack2(Creature tmp_hero)
        {
            FlushAttackCD();
            _attack2_timer = _attack2_interval * UnityEngine.Random.Range(0.8f, 1.2f);
            TurnToTransform(tmp_hero.transform);
            _monsterAnim.attack2();
            _attack2_target = tmp_hero.transform;
        }

        private void UpdateAttack3()
        {
            if (_attack3_timer > 0)
            {
                _attack3_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false)
            {
                return;
            }
            foreach (Creature creature in _attack_target_list)
            {
                if (isCanDoAttack3(creature))
                {
                    DoAttack3(creature);
                }
            }
        }

        /// <summary>
        /// Close range: under 2 units on x and under 0.4 on y.
        /// </summary>
        private bool isCanDoAttack3(Creature tmp_hero)
        {
            float xw = Math.Abs(tmp_hero.transform.position.x - base.transform.position.x);
            float yw = Math.Abs(tmp_hero.transform.position.y - base.transform.position.y);
            if (xw > 0.0f && xw < 2 && yw < 0.4f)
            {
                return true;
            }
            return false;
        }

        private void DoAttack3(Creature tmp_hero)
        {
            FlushAttackCD();
            _attack3_timer = _attack3_interval * UnityEngine.Random.Range(0.8f, 1.2f);
            TurnToTransform(tmp_hero.transform);
            _monsterAnim.attack3();
            _attack3_target = tmp_hero.transform;
        }

        private void UpdateSkill()
        {
            if (_skill_timer > 0)
            {
                _skill_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false || _attack_target_list.Count == 0)
            {
                return;
            }
            int index = UnityEngine.Random.Range(0, _attack_target_list.Count);
            Creature creature = _attack_target_list[index];
            if (creature == null || !creature.IsAlive)
            {
                return;
            }
            if (isCanDoSkill(creature))
            {
                DoSkill(creature);
            }
        }

        /// <summary>
        /// Needs the target 3 to 8 units away on x and under 3 on y, a much looser vertical limit
        /// than the attacks.
        /// </summary>
        private bool isCanDoSkill(Creature tmp_hero)
        {
            float xw = Math.Abs(tmp_hero.transform.position.x - base.transform.position.x);
            float yw = Math.Abs(tmp_hero.transform.position.y - base.transform.position.y);
            if (xw > 3 && xw < 8 && yw < 3)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The target must carry a Hero component, because its PlayerIndex is stored for the RPC in
        /// AnimEvt_Skill.
        /// </summary>
        private void DoSkill(Creature tmp_hero)
        {
            FlushAttackCD();
            _skill_timer = _skill_interval * UnityEngine.Random.Range(0.8f, 1.2f);
            TurnToTransform(tmp_hero.transform);
            _monsterAnim.skill();
            _skill_target = tmp_hero.transform;
            _skill_target_index = tmp_hero.GetComponent<Hero>().PlayerIndex;
        }

        /// <summary>
        /// Only the master client sends the mark. It passes the player index, and each client looks
        /// up its own Hero from that index in RpcThiefMark.
        /// </summary>
        [DoNotRename]
        private void AnimEvt_Skill()
        {
            if (PhotonNetwork.IsMasterClient == false)
            {
                return;
            }
            DDSystem.FuncRpcInt func = new DDSystem.FuncRpcInt(RpcThiefMark);
            DDSystem.Instance.CallRpcByViewID(RpcTarget.All, func, base.photonView.ViewID, _skill_target_index);
        }

        /// <summary>
        /// If no hero has the index, _skill_target keeps its previous value and ThiefMark runs
        /// against that.
        /// </summary>
        private void RpcThiefMark(int index)
        {
            foreach (Hero hero in _ddSystem.heros)
            {
                if (hero.PlayerIndex == index)
                {
                    _skill_target = hero.transform;
                    break;
                }
            }
            StartCoroutine(ThiefMark());
        }

        /// <summary>
        /// Raises the hero's damage_factor by 1.3 times, so 1.0 becomes 1.3. It holds for 5 seconds
        /// or until the hero dies, then ThiefMarkEnd divides it back to 1.0. The icon gets 0.333
        /// seconds to play its "end" clip before it is destroyed.
        /// </summary>
        private IEnumerator ThiefMark()
        {
            if (_skill_target == null)
            {
                yield break;
            }
            Hero tHero = _skill_target.GetComponent<Hero>();
            if (tHero == null)
            {
                yield break;
            }
            if (!tHero.IsAlive)
            {
                yield break;
            }
            CreateMarkIcon(tHero);
            tHero.damage_factor *= _skill_damage_factor;
            float t = 0;
            while (t < _skill_duration)
            {
                if (tHero.IsAlive == false)
                {
                    break;
                }
                t += Time.deltaTime;
                // Waiting one frame per step and adding Time.deltaTime keeps the 5-second count in
                // real frame time.
                yield return new WaitForEndOfFrame();
            }
            ThiefMarkEnd();
            yield return new WaitForSeconds(0.333f);
            DestroyMark();
        }

        /// <summary>
        /// Parents the icon to the hero's NoumenonTransform at its origin, copying the prefab's
        /// name, scale and rotation. DestroyMark runs before effectAnim is replaced, so any earlier
        /// mark is destroyed and only the new one is tracked.
        /// </summary>
        private void CreateMarkIcon(Hero hero)
        {
            GameObject tMarkInstance = GameObject.Instantiate<GameObject>(m_effectGBA_huntersMark);
            tMarkInstance.transform.name = m_effectGBA_huntersMark.transform.name;
            tMarkInstance.transform.parent = hero.NoumenonTransform;
            tMarkInstance.transform.localPosition = Vector3.zero;
            tMarkInstance.transform.localScale = m_effectGBA_huntersMark.transform.localScale;
            tMarkInstance.transform.localRotation = m_effectGBA_huntersMark.transform.localRotation;
            DestroyMark();
            effectAnim = tMarkInstance.GetComponent<Animator>();
        }

        private void ThiefMarkEnd()
        {
            if (effectAnim != null)
            {
                effectAnim.Play("end");
            }
            Hero tHero = _skill_target.GetComponent<Hero>();
            if (tHero != null)
            {
                tHero.damage_factor /= _skill_damage_factor;
            }
        }

        private void DestroyMark()
        {
            if (effectAnim != null)
            {
                GameObject.Destroy(effectAnim.gameObject);
                effectAnim = null;
            }
        }

        private void Update_GBA_Link()
        {

        }

        private void Update_GBA_Link_With_Athena()
        {

        }

        private void Update_GBA_Link_With_Adventurer()
        {
            
        }

        /// <summary>
        /// A negative product means the target is on the side the boss is not facing. For example,
        /// getDir() of 1 and a target 3 units to the left give -3, so a turn is requested.
        /// </summary>
        private void TurnToTransform(Transform target)
        {
            if (_monster.getDir() * (target.position.x - base.transform.position.x) < 0)
            {
                _monster.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// Rebuilt at most once per second from the living Creatures under the stage's hero_layer.
        /// Between rebuilds, entries can die, which is why the random pickers recheck IsAlive.
        /// </summary>
        private void UpdateAttackTargetList()
        {
            if (_reset_target_list_timer > 0)
            {
                _reset_target_list_timer -= Time.deltaTime;
                return;
            }
            _reset_target_list_timer = 1.0f;
            _attack_target_list.Clear();
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Creature creature = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (creature != null && creature.IsAlive)
                {
                    _attack_target_list.Add(creature);
                }
            }
        }

        /// <summary>
        /// Only acts while the animator is in "Base Layer.attack0" with a target. During the front
        /// dash it aims the dash vertically at the target.
        /// </summary>
        private void UpdateAttackingMove()
        {
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0") && _attack0_target != null)
            {
                if (_monster.isDashFont)
                {
                    Vector2 tmp_dir = Vector2.zero;
                    tmp_dir.x = _monster.getDir();
                    tmp_dir.y = _attack0_target.position.y - base.transform.position.y;
                    // Keeps the vertical part no larger than the horizontal one. With getDir() of
                    // 1 and the target 2.5 units higher, y becomes 1, so the dash is at most a
                    // 45-degree diagonal.
                    if (Mathf.Abs(tmp_dir.y) > Mathf.Abs(tmp_dir.x))
                    {
                        tmp_dir.y = tmp_dir.y > 0 ? Mathf.Abs(tmp_dir.x) : -Mathf.Abs(tmp_dir.x);
                    }
                    _monster.dash_dir = tmp_dir;
                    if (_sync_dash_info_flag == true)
                    {
                        _sync_dash_info_flag = false;
                        _monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, _monster.dash_dir);
                    }
                }
                else
                {
                    _sync_dash_info_flag = true;
                }
                return;
            }
        }

        /// <summary>
        /// Starting any attack pushes every attack cooldown and the state timer up to at least 1
        /// second, so a second attack or state change cannot follow the same frame. For example,
        /// 0.3 becomes 1.0 and 6.0 is unchanged. _skill_timer is not touched.
        /// </summary>
        private void FlushAttackCD()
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
            if (_state_timer < 1.0f)
            {
                _state_timer = 1.0f;
            }
        }

        /// <summary>
        /// Picks or refreshes the target, then chooses one movement mode. It travels to a grid
        /// point first, then closes on the target, and near the target either picks a new point or
        /// backs off. Movement is only applied when _monsterAnim.move() returns true.
        /// </summary>
        private void UpdateBattleMove()
        {
            SelectTarget();
            if (isNeedResetMoveP)
            {
                isNeedResetMoveP = false;
                isMoveToP = true;
                move_2_p = getSuitMoveP(move_target, 8, 4);
            }
            if (_monsterAnim.move())
            {
                if (isMoveToP)
                {
                    MoveToP();
                }
                else if (isMoveAway)
                {
                    MoveAway();
                }
                else
                {
                    NotMoveAway();
                }
            }
        }

        private void MoveToP()
        {
            // Tripling the vertical gap before normalizing favors vertical travel. An offset of
            // (4, 1) becomes (4, 4) and normalizes to about (0.71, 0.71), which is then scaled by
            // 1.2 times MoveSpeed.
            Vector2 move_offset = move_2_p - (Vector2)base.transform.position;
            move_offset.y *= 4;
            move_offset = move_offset.normalized * _monster.MoveSpeed * 1.2f;
            _monster.moveHandler.offset_x = move_offset.x;
            _monster.moveHandler.offset_y = move_offset.y;
            if ((move_target.position.x - base.transform.position.x) * _monster.getDir() < 0)
            {
                _monster.moveHandler.needTurn = true;
            }
            // Arrival within 0.2 by MyMath.DistanceYHalf ends point travel and hands control to
            // NotMoveAway.
            if (MyMath.DistanceYHalf(move_2_p, base.transform.position) < 0.2f)
            {
                isMoveToP = false;
            }
        }

        private void MoveAway()
        {
            // Negating x moves away horizontally while still closing vertically with triple
            // weight. A target offset of (2, 1) becomes (-2, 3) before normalizing and the 1.3
            // speed factor.
            Vector2 dis = move_target.position - base.transform.position;
            Vector2 move_offset = dis;
            move_offset.x *= -1;
            move_offset.y *= 3;
            move_offset = move_offset.normalized * _monster.MoveSpeed * 1.3f;
            _monster.moveHandler.offset_x = move_offset.x;
            _monster.moveHandler.offset_y = move_offset.y;
            if ((move_target.position.x - base.transform.position.x) * _monster.getDir() < 0)
            {
                _monster.moveHandler.needTurn = true;
            }
            moveAway_timer -= Time.deltaTime;
            // When the back-off time ends, the boss rests. If it was in Battle, the rest lasts 0.5
            // to 1.5 seconds instead of the usual 0.5 to 2.
            if (moveAway_timer < 0)
            {
                isMoveAway = false;
                if (_state == GBA_BloodWolf_State.Battle)
                {
                    _state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                }
                _state = GBA_BloodWolf_State.Rest;
            }
        }

        private void NotMoveAway()
        {
            float distance = MyMath.DistanceYHalf(move_target.position, base.transform.position);
            float dis_x = Mathf.Abs(move_target.position.x - base.transform.position.x);
            float dis_y = Mathf.Abs(move_target.position.y - base.transform.position.y);
            Vector2 dis = move_target.position - base.transform.position;
            Vector2 move_offset = dis;
            move_offset.y *= 4;
            move_offset = move_offset.normalized * _monster.MoveSpeed;
            _monster.moveHandler.offset_x = move_offset.x;
            _monster.moveHandler.offset_y = move_offset.y;
            if ((move_target.position.x - base.transform.position.x) * _monster.getDir() < 0)
            {
                _monster.moveHandler.needTurn = true;
            }
            // Once within 4 units, or when the target is offset more vertically than horizontally,
            // Random.Range(0, 10) yields 0 to 9. Values 0 to 3, 40 percent, pick a new grid point.
            // Otherwise the boss backs off for 0.5 to 2 seconds.
            if (distance < 4 || dis_x < dis_y)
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

        /// <summary>
        /// Re-evaluates every 1 to 2 seconds, or at once when there is no target. A dead target is
        /// dropped so the nearest hero is chosen. A living one may be swapped for whatever
        /// MyAI.getRandomTransformDiscovered returns for a 6.0 radius, and is kept when that
        /// returns null.
        /// </summary>
        private void SelectTarget()
        {
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0 || move_target == null)
            {
                if (reset_move_target_timer < 0 && move_target != null)
                {
                    Creature d = move_target.GetComponent<Creature>();
                    if (d != null && d.IsAlive == false)
                    {
                        move_target = null;
                    }
                }
                reset_move_target_timer = UnityEngine.Random.Range(1f, 2f);
                if (move_target == null)
                {
                    move_target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, base.transform);
                }
                else
                {
                    Transform tmp_transform = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, base.transform, 6.0f);
                    if (tmp_transform != null)
                    {
                        move_target = tmp_transform;
                    }
                }
            }
        }

        /// <summary>
        /// Tries up to 10 random grid points. It accepts one more than 3 and less than
        /// away_2_target_max from the target, more than away_2_self_min from the boss, and offset
        /// more horizontally than vertically from the target. Otherwise it returns the rectangle's
        /// center; LB (0,0) and RT (10,4) give (5, 2).
        /// </summary>
        private Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            Vector2 center = new Vector2((LB_corner.x + RT_corner.x) / 2f, (LB_corner.y + RT_corner.y) / 2f);
            for (int i = 0; i < 10; i++)
            {
                int rd_index = UnityEngine.Random.Range(0, _move_points_list.Count);
                Vector2 tmp_pos = _move_points_list[rd_index];
                float d1 = MyMath.DistanceYHalf(target.position, tmp_pos);
                float d2 = MyMath.DistanceYHalf(base.transform.position, tmp_pos);
                float x1 = Mathf.Abs(target.position.x - tmp_pos.x);
                float y1 = Mathf.Abs(target.position.y - tmp_pos.y);
                if (d1 < away_2_target_max && d1 > 3 && d2 > away_2_self_min && x1 > y1)
                {
                    return tmp_pos;
                }
            }
            Debug.Log("boss to center");
            return center;
        }

        /// <summary>
        /// Keys are the field names via nameof, so renaming a field changes its key and older saves
        /// no longer restore it. Transforms such as move_target and the target lists are not stored
        /// here.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute(nameof(_isStartAI), _isStartAI);
            saveDict.SetAttribute(nameof(_isBossDead), _isBossDead);
            saveDict.SetAttribute(nameof(_state), (int)_state);
            saveDict.SetAttribute(nameof(_state_timer), _state_timer);
            saveDict.SetAttribute(nameof(_isHadStartAnim), _isHadStartAnim);
            saveDict.SetAttribute(nameof(_attack0_timer), _attack0_timer);
            saveDict.SetAttribute(nameof(attack0Count), attack0Count);
            saveDict.SetAttribute(nameof(_attack1_timer), _attack1_timer);
            saveDict.SetAttribute(nameof(attack1Count), attack1Count);
            saveDict.SetAttribute(nameof(_attack2_timer), _attack2_timer);
            saveDict.SetAttribute(nameof(_attack3_timer), _attack3_timer);
            saveDict.SetAttribute(nameof(_skill_timer), _skill_timer);
            saveDict.SetAttribute(nameof(_skill_target_index), _skill_target_index);
            saveDict.SetAttribute(nameof(_reset_target_list_timer), _reset_target_list_timer);
            saveDict.SetAttribute(nameof(_sync_dash_info_flag), _sync_dash_info_flag);
            saveDict.SetAttribute(nameof(reset_move_target_timer), reset_move_target_timer);
            saveDict.SetAttribute(nameof(move_2_p), (Vector3)move_2_p);
            saveDict.SetAttribute(nameof(isNeedResetMoveP), isNeedResetMoveP);
            saveDict.SetAttribute(nameof(isMoveToP), isMoveToP);
            saveDict.SetAttribute(nameof(isMoveAway), isMoveAway);
            saveDict.SetAttribute(nameof(moveAway_timer), moveAway_timer);
        }

        /// <summary>
        /// TryGetAttribute leaves a field at the value it gets when a key is absent. The state is
        /// read as an int and cast back to GBA_BloodWolf_State.
        /// </summary>
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute(nameof(_isStartAI), out _isStartAI);
            saveDict.TryGetAttribute(nameof(_isBossDead), out _isBossDead);
            int _attach_State = 0;
            saveDict.TryGetAttribute(nameof(_state), out _attach_State);
            _state = (GBA_BloodWolf_State)_attach_State;
            saveDict.TryGetAttribute(nameof(_state_timer), out _state_timer);
            saveDict.TryGetAttribute(nameof(_isHadStartAnim), out _isHadStartAnim);
            saveDict.TryGetAttribute(nameof(_attack0_timer), out _attack0_timer);
            saveDict.TryGetAttribute(nameof(attack0Count), out attack0Count);
            saveDict.TryGetAttribute(nameof(_attack1_timer), out _attack1_timer);
            saveDict.TryGetAttribute(nameof(attack1Count), out attack1Count);
            saveDict.TryGetAttribute(nameof(_attack2_timer), out _attack2_timer);
            saveDict.TryGetAttribute(nameof(_attack3_timer), out _attack3_timer);
            saveDict.TryGetAttribute(nameof(_skill_timer), out _skill_timer);
            saveDict.TryGetAttribute(nameof(_skill_target_index), out _skill_target_index);
            saveDict.TryGetAttribute(nameof(_reset_target_list_timer), out _reset_target_list_timer);
            saveDict.TryGetAttribute(nameof(_reset_target_list_timer), out _reset_target_list_timer);
            saveDict.TryGetAttribute(nameof(_sync_dash_info_flag), out _sync_dash_info_flag);
            saveDict.TryGetAttribute(nameof(reset_move_target_timer), out reset_move_target_timer);
            saveDict.TryGetAttribute(nameof(move_2_p), out Vector3 tmp_move_2_p);
            move_2_p = tmp_move_2_p;
            saveDict.TryGetAttribute(nameof(isNeedResetMoveP), out isNeedResetMoveP);
            saveDict.TryGetAttribute(nameof(isMoveToP), out isMoveToP);
            saveDict.TryGetAttribute(nameof(isMoveToP), out isMoveToP);
            saveDict.TryGetAttribute(nameof(isMoveAway), out isMoveAway);
            saveDict.TryGetAttribute(nameof(moveAway_timer), out moveAway_timer);
        }

        protected enum GBA_BloodWolf_State
        {
            None = -1,
            Ready = 0,
            Rest = 1,
            Battle = 2,
        }
    }
}

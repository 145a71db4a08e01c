/*
 * Drives one boss of a three-creature encounter over Photon: after the intro and a 5 s delay, the
 * master client runs a Ready/Rest/Battle state machine each frame, roams a grid of points between
 * two corners, and fires three skills on cooldowns. The blessing multiplies a creature's attack
 * damage factor for about 15 s. Divine grace heals the boss or one of its two allies, which are
 * found under the same parent, mostly whichever has the lowest HP share. A close-range strike
 * targets nearby heroes. Animation events drive the chant loops and apply the skill effects, the
 * blessing's random choice travels by RPC, and SetSaveState/RestoreState carry timers and flags
 * under matching keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using DrareRix;

namespace Solvenex
{
    public class AI_Boss_GBA_Athena : BossAI
    {
        // Blessing (Attack0) state
        [SerializeField] private int m_blessing_chant_countNum = 4;
        /// <summary>
        /// Prefab instantiated once per blessing; each instance copies this prefab's local scale
        /// and rotation after being parented to the creature that receives the buff.
        /// </summary>
        [SerializeField] private GameObject m_effectGBA_blessing;
        /// <summary>
        /// Total buff length as AnimEvtAttack0End_Process uses it: it waits 0.8 s and then
        /// blessing_duration_time - 1, so with 15 the multiplier is held for 0.8 + 14 = 14.8 s.
        /// </summary>
        private float blessing_duration_time = 15f;
        /// <summary>
        /// Turned into a multiplier of 1 + 0.5 = 1.5; the buff multiplies the recipient's
        /// attack_damage_factor by it and later divides by it, so a factor of 2.0 becomes 3.0 and
        /// returns to 2.0 if nothing else changed it in between.
        /// </summary>
        private float blessing_up_percent = 0.5f;
        /// <summary>
        /// Counts chant replays in AnimEvtAttack0Loop_Process against m_blessing_chant_countNum and
        /// goes back to 0 when the closing clip starts; Start_HotFix sets that limit to 2.
        /// </summary>
        private int m_blessing_chant_counter = 0;

        // Divine Grace (Attack1) state
        [SerializeField] private int m_divineGrace_chant_countNum = 6;
        /// <summary>
        /// Prefab for the heal effect; each instance sits on the healed creature for one second
        /// before it is destroyed.
        /// </summary>
        [SerializeField] private GameObject m_effectGBA_divineGrace;
        private float divineGrace_recovery_percent = 0.2f;
        /// <summary>
        /// Same role as the blessing counter, for the divine grace chant; Start_HotFix sets its
        /// limit m_divineGrace_chant_countNum to 3.
        /// </summary>
        private int m_divineGrace_chant_counter = 0;
        /// <summary>
        /// Current/max HP ratios of the adventurer, the blood wolf and the boss, refreshed by
        /// UpdateAttack1 and AnimEvtAttack1End_Process. UpdateAttack0 only reads these cached
        /// values, so they hold 0 until UpdateAttack1 first gets past its timer and target checks.
        /// </summary>
        private float adventurer_hp_percent = 0;

        private float bloodWolf_hp_percent = 0;

        private float self_hp_percent = 0;

        // life cycle
        [SerializeField] private AnimationClip m_dieAnimation;
        [SerializeField] private AnimationClip m_dieLoopAnimation;
        /// <summary>
        /// Both ally references are replaced in Start by a search under this object's parent, so
        /// values assigned here in the inspector are overwritten.
        /// </summary>
        [SerializeField] private AI_Boss_GBA_Adventurer m_adventurer;
        [SerializeField] private AI_Boss_GBA_BloodWolf m_bloodwolf;
        /// <summary>
        /// Attached under the "noumenon" child by SetDizzy once the death loop begins, placed at
        /// dizzy_offset with dizzy_scale in that child's local space.
        /// </summary>
        [SerializeField] private GameObject dizzy_prefab;
        private Vector3 dizzy_offset = new Vector3(-0.523f, -0.46f, 0);
        private Vector3 dizzy_scale = new Vector3(0.72f, 0.72f, 0.72f);


        // Attack3
        private float _atk3_move_speed = 8f;

        /// <summary>
        /// Lower-left and upper-right corners of the walking area in world units; Start builds
        /// _move_points_list from them and getSuitMoveP falls back to their midpoint.
        /// </summary>
        public Vector2 LB_corner ;
        public Vector2 RT_corner ;

        private DDSystem _ddSystem;
        private Monster _monster;
        private MonsterAnim _monsterAnim;
        private BodyCollideDetector _bodyCollideDetector;
        private Extra_DamageObject _extraDamageObject;
        private DamageInfo _damageInfo;
        private Animator _animator;

        private bool _isStartAI;
        private bool _isBossDead;
        /// <summary>
        /// Candidate destinations, one per whole-unit step from LB_corner to RT_corner inclusive;
        /// corners (0,0) and (2,1) give 3 x 2 = 6 points.
        /// </summary>
        private List<Vector2> _move_points_list;
        /// <summary>
        /// Live creatures under the stage's hero_layer, rebuilt once per second by
        /// UpdateAttackTargetList; the skill checks draw their targets from it.
        /// </summary>
        private List<Creature> _attack_target_list;

        /// <summary>
        /// Ready waits for a hero within 30 units horizontally or for the boss to lose HP; Battle
        /// moves and attacks for a timed spell; Rest idles but still runs the skill checks. Update
        /// switches only between these three.
        /// </summary>
        protected enum GBA_Athena_State
        {
            None = -1,
            Ready = 0,
            Rest = 1,
            Battle = 2,
        }
        /// <summary>
        /// An enum field starts at 0, so the boss begins in Ready.
        /// </summary>
        private GBA_Athena_State _state;
        /// <summary>
        /// Seconds left in the current Battle or Rest phase; FlushAttackCD lifts it to at least 1
        /// after every cast.
        /// </summary>
        private float _state_timer;
        /// <summary>
        /// Set by StartAnim; StopPainting plays the born animation with camera and joystick shake
        /// only when the intro never began.
        /// </summary>
        private bool _isHadStartAnim;

        // skill trigger
        private float _attack0_timer; // blessing
        /// <summary>
        /// Base cooldowns are set in Start (15, 10 and 3 s); each cast sets its timer to the
        /// interval times a random factor from 0.8 to 1.2.
        /// </summary>
        private float _attack0_interval;
        private Transform _attack0_target;
        /// <summary>
        /// True while a blessing buff is held, from the start of AnimEvtAttack0End_Process until
        /// the multiplier is divided back out; UpdateAttack0 refuses a new cast meanwhile, so the
        /// factor is not multiplied twice.
        /// </summary>
        private bool _is_attack0_ing;

        private float _attack1_timer; // divineGrace
        private float _attack1_interval;
        private Transform _attack1_target;

        private float _attack2_timer; // splash damage
        private float _attack2_interval;
        private Transform _attack2_target;

        /// <summary>
        /// Counts down to the next rebuild of _attack_target_list.
        /// </summary>
        private float _reset_target_list_timer;

        // attack3 - charge
        private Vector2 _atk3_move_dir;
        private bool _magic_loopOnce;
        private bool _sync_dash_info_flag;

        /// <summary>
        /// Hero transform the movement code steers toward and faces; picked and refreshed by
        /// SelectTarget.
        /// </summary>
        private Transform move_target = null;
        private float reset_move_target_timer;
        /// <summary>
        /// Starts true so the first Battle frame picks a destination through getSuitMoveP;
        /// NotMoveAway sets it again to ask for a new point.
        /// </summary>
        private bool isNeedResetMoveP = true;

        /// <summary>
        /// Destination from getSuitMoveP; isMoveToP stays true until MoveToP gets within 0.2 of it.
        /// </summary>
        private Vector2 move_2_p;
        private bool isMoveToP = false;
        /// <summary>
        /// While isMoveAway is true, MoveAway runs until moveAway_timer drops below 0, then the
        /// boss switches to Rest.
        /// </summary>
        private bool isMoveAway = false;
        private float moveAway_timer;

        /// <summary>
        /// Needs a scene object named "system" carrying DDSystem and children at "noumenon" and
        /// "noumenon/damageObject"; the references cached here are used by the later methods.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            _monster = GetComponent<Monster>();
            _monsterAnim = GetComponent<MonsterAnim>();
            _bodyCollideDetector = transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            _extraDamageObject = GetComponent<Extra_DamageObject>();
            _damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            _animator = GetComponent<Animator>();

            // init move point list
            _move_points_list = new List<Vector2>();
            // Float loops stepping by 1; if LB_corner exceeds RT_corner on either axis, no points
            // are added.
            for (float x = LB_corner.x; x <= RT_corner.x; x += 1)
            {
                for (float y = LB_corner.y; y <= RT_corner.y; y += 1)
                {
                    _move_points_list.Add(new Vector2(x, y));
                }
            }

            _attack_target_list = new List<Creature>();
            _attack0_interval = 15;
            _attack1_interval = 10;
            _attack2_interval = 3;
            // The float overload of Random.Range includes both ends; starting each timer at a
            // random share of its interval staggers the first casts instead of letting all three
            // come due together.
            _attack0_timer = UnityEngine.Random.Range(0, _attack0_interval);
            _attack1_timer = UnityEngine.Random.Range(0, _attack1_interval);
            _attack2_timer = UnityEngine.Random.Range(0, _attack2_interval);


            // GetComponentInChildren on the parent searches the parent and its descendants, so the
            // allies are expected as siblings of this object; the code below assumes both were
            // found.
            m_adventurer = transform.parent.GetComponentInChildren<AI_Boss_GBA_Adventurer>();
            m_bloodwolf = transform.parent.GetComponentInChildren<AI_Boss_GBA_BloodWolf>();

            // Runs after the ally lookup because it scales both allies' HP.
            Start_HotFix();
        }

        /// <summary>
        /// Rewrites the tuning: the chant counts drop to 2 and 3, this boss's damage_factor falls
        /// to 70%, and the boss and both allies get their max HP scaled and refilled.
        /// </summary>
        private void Start_HotFix()
        {
            m_blessing_chant_countNum = 2; // blessing
            m_divineGrace_chant_countNum = 3; // divineGrace

            // For example, a factor of 2.0 becomes 1.4.
            _monster.damage_factor = _monster.damage_factor * 0.7f;

            float hotfix_hp_ratio = 1f;
            // An exact match on the current stage name picks 1.5; any other stage uses 1.8.
            if (_ddSystem.stageCtrl.cur_stage.stageName == "boss_GBA_level3")
            {
                hotfix_hp_ratio = 1.5f;
            }
            else
            {
                hotfix_hp_ratio = 1.8f;
            }

            Monster bloodwolf_monster_hotfix_par = m_bloodwolf.GetComponent<Monster>();
            Monster ad_monster_hotfix_par = m_adventurer.GetComponent<Monster>();

            // The max is scaled first, and current HP is then set to the already scaled max.
            // With ratio 1.5 and max 1000, max becomes 1500 and current
            // becomes 1500.
            _monster.propertiesInspector.maxHp = (int)(_monster.propertiesInspector.maxHp * hotfix_hp_ratio);
            _monster.propertiesInspector.CurrentHp = _monster.propertiesInspector.maxHp;

            // The int cast truncates, so a max of 999 at ratio 1.5 gives 1498.5 and is stored as
            // 1498.
            bloodwolf_monster_hotfix_par.propertiesInspector.maxHp = (int)(bloodwolf_monster_hotfix_par.propertiesInspector.maxHp * hotfix_hp_ratio);
            bloodwolf_monster_hotfix_par.propertiesInspector.CurrentHp = bloodwolf_monster_hotfix_par.propertiesInspector.maxHp;

            ad_monster_hotfix_par.propertiesInspector.maxHp = (int)(ad_monster_hotfix_par.propertiesInspector.maxHp * hotfix_hp_ratio);
            ad_monster_hotfix_par.propertiesInspector.CurrentHp = ad_monster_hotfix_par.propertiesInspector.maxHp;

        }

        /// <summary>
        /// The guards run in a fixed order: nothing happens before DelayStartAI sets _isStartAI,
        /// the death cleanup below runs on every client, and only the master client goes on to make
        /// decisions.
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
            if (_isBossDead)
            {
                return;
            }
            if (!_monster.IsAlive)
            {
                // Set before the cleanup so that it runs just once; later frames return at the
                // _isBossDead check.
                _isBossDead = true;

                // Cleanup: the move collider detector is disabled after a delay of 5, the shadow
                // collider is switched off, and every hero is told to reset its facing.
                OthersOut_MoveCollideDetector mcd = GetComponentInChildren<OthersOut_MoveCollideDetector>();
                if (mcd != null)
                    mcd.DisableDelay(5);

                if (_monster.ShadowCollider != null)
                    _monster.ShadowCollider.enabled = false;

                foreach (var x in _ddSystem.heros)
                {
                    if (x != null)
                    {
                        x.moveHandler.needResetDir = true;
                    }
                }
                return;
            }
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // delay_ai_timer comes from the base class; while it is positive all decisions pause,
            // and on the frame it runs out the boss is told to re-evaluate its facing.
            if (delay_ai_timer > 0f)
            {
                delay_ai_timer -= Time.deltaTime;
                if (delay_ai_timer <= 0)
                {
                    _monster.moveHandler.needResetDir = true;
                }
                return;
            }
            // No decisions are made while all heroes are dead.
            if (_ddSystem.isHerosDie())
            {
                return;
            }

            if (_state == GBA_Athena_State.Ready)
            {
                // Either check can move Ready to Battle with a 3 to 10 s timer; if both pass in
                // one frame, the second simply draws a new timer.
                foreach (var hero in _ddSystem.heros)
                {
                    if (hero != null && Mathf.Abs(hero.transform.position.x - transform.position.x) < 30)
                    {
                        _state = GBA_Athena_State.Battle;
                        _state_timer = Random.Range(3f, 10f);
                        break;
                    }
                }

                if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
                {
                    _state = GBA_Athena_State.Battle;
                    _state_timer = Random.Range(3f, 10f);
                }
                Update_Ready_HotFix();
            }
            else if (_state == GBA_Athena_State.Rest)
            {
                // Rest still runs all three skill checks, so the boss can cast while standing
                // idle.
                _monsterAnim.idle();

                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                Update_Rest_HotFix();

                // The Rest countdown pauses while the animator is in the "die" state.
                if (_monsterAnim.isNotInState("die"))
                {
                    _state_timer -= Time.deltaTime;
                    if (_state_timer < 0)
                    {
                        _state_timer = Random.Range(3f, 10f);
                        _state = GBA_Athena_State.Battle;
                    }
                }
            }
            else if (_state == GBA_Athena_State.Battle)
            {
                // Battle adds movement before the skill checks; when its 3 to 10 s timer runs out,
                // the boss rests for 0.5 to 2 s.
                UpdateBattleMove();

                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                Update_Battle_HotFix();

                _state_timer -= Time.deltaTime;
                if (_state_timer < 0)
                {
                    _state = GBA_Athena_State.Rest;
                    _state_timer = Random.Range(0.5f, 2f);
                }
            }
            // These run on every master frame in any state, including Ready, after the state
            // branch.
            UpdateAttackTargetList();
            UpdateAttackingMove();

            Update_GBA_Link();
            Update_GBA_Link_With_Adventurer();
            Update_GBA_Link_With_BloodWolf();
            Update_HotFix();
            Update_HotFix_0();
            Update_HotFix_1();
            Update_HotFix_2();
            Update_HotFix_3();
            Update_HotFix_4();
        }

        private void Update_HotFix() { }
        private void Update_Ready_HotFix() { }
        private void Update_Rest_HotFix() { }
        private void Update_Battle_HotFix() { }
        private void Update_HotFix_0() { }
        private void Update_HotFix_1() { }
        private void Update_HotFix_2() { }
        private void Update_HotFix_3() { }
        private void Update_HotFix_4() { }
        private void Anim_HotFix_0(string value) { }
        private void Anim_HotFix_1(string value) { }
        private void Anim_HotFix_2(string value) { }
        private void Anim_HotFix_3(string value) { }
        private void Anim_HotFix_4(string value) { }
        private void Anim_HotFix_5(string value) { }
        private void Anim_HotFix_6(string value) { }



        /// <summary>
        /// Started by name so StopPainting can stop it with StopCoroutine("StartAnimProcess");
        /// Unity stops a coroutine by string only when it was started by string.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            _isHadStartAnim = true;
            StartCoroutine("StartAnimProcess");
        }
        /// <summary>
        /// Intro: for 1.2 s the boss heads toward the adventurer, re-aiming each frame, at a speed
        /// fixed from the starting gap (6 units away gives 6 / 1.2 = 5). It then waits 1 s and
        /// walks back at that speed until within 0.5 of where it began. The velocity goes to
        /// moveHandler.offset_x/offset_y.
        /// </summary>
        IEnumerator StartAnimProcess()
        {
            _animator.CrossFade("born", 0.5f);
            Vector2 originPos = transform.position;
            float timer = 0;
            float time = 1.2f;
            Vector2 distance = m_adventurer.transform.position - transform.position;
            float moveSpeed = distance.magnitude / time;
            while (timer < time)
            {
                distance = m_adventurer.transform.position - transform.position;
                Vector2 dir = distance.normalized * moveSpeed;
                _monster.moveHandler.offset_x = dir.x;
                _monster.moveHandler.offset_y = dir.y;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(1f);
            _animator.CrossFade("move", 0.1f);
            distance = originPos - (Vector2)transform.position;
            while (distance.magnitude > 0.5f)
            {
                distance = originPos - (Vector2)transform.position;
                Vector2 dir = distance.normalized * moveSpeed;
                _monster.moveHandler.offset_x = dir.x;
                _monster.moveHandler.offset_y = dir.y;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            _animator.CrossFade("idle", 0.1f);
        }
        /// <summary>
        /// Stops the intro; if StartAnim never ran, the born animation plays with a 0.5 camera
        /// shake and a joystick shake instead.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            StopCoroutine("StartAnimProcess");
            if (!_isHadStartAnim)
            {
                _monsterAnim.born();
                _ddSystem.camCtrl.Shake(0.5f, 0.05f);
                _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
            }
        }
        /// <summary>
        /// Entry point that turns the AI on after the intro: DelayStartAI waits 5 s, then enables
        /// Update through _isStartAI and sets the "die" state clip to m_dieAnimation.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            StartCoroutine(DelayStartAI());
        }
        IEnumerator DelayStartAI()
        {
            yield return new WaitForSeconds(5);
            _isStartAI = true;
            _monsterAnim.ChangeStateClip("die", m_dieAnimation);
        }

        /// <summary>
        /// Plays the death, then after 1 s ChangeBossDieLoopAnim swaps the "die" clip for the loop
        /// clip and adds the dizzy effect.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();
            _monster.die();
            StartCoroutine(ChangeBossDieLoopAnim());
        }
        IEnumerator ChangeBossDieLoopAnim()
        {
            yield return new WaitForSeconds(1);
            _monsterAnim.ChangeStateClip("die", m_dieLoopAnimation);
            SetDizzy();
        }

        /// <summary>
        /// Does nothing without a prefab or a "noumenon" child; parenting under that child makes
        /// the effect follow the body.
        /// </summary>
        private void SetDizzy()
        {
            if (dizzy_prefab != null)
            {
                Transform noumenon_tra = transform.Find("noumenon");
                if (noumenon_tra == null)
                    return;

                Transform dizzy_tra = Instantiate(dizzy_prefab).transform;
                dizzy_tra.parent = noumenon_tra;
                dizzy_tra.localPosition = dizzy_offset;
                dizzy_tra.localScale = dizzy_scale;
            }
        }
        /// <summary>
        /// Cast gate for the blessing. The timer only counts down in Rest and Battle, because only
        /// those branches call this.
        /// </summary>
        private void UpdateAttack0()
        {
            if (_attack0_timer > 0)
            {
                _attack0_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || _attack_target_list.Count == 0)
            {
                return;
            }
            if (_is_attack0_ing)
            {
                return;
            }
            // No blessing is cast when both allies are dead.
            if (!m_adventurer.GetComponent<Monster>().IsAlive && !m_bloodwolf.GetComponent<Monster>().IsAlive)
            {
                return;
            }
            // Uses the ratios cached by UpdateAttack1: with the adventurer at 0.4, the wolf at 0.7
            // and the boss at 0.9 the cast is skipped; raise the adventurer to 0.6 and it goes
            // ahead.
            if (adventurer_hp_percent <= 0.5f && bloodWolf_hp_percent <= 0.8f && self_hp_percent < 1f)
            {
                return;
            }
            // Random.Range with int bounds excludes the maximum; an empty target list returned above.
            int rnd = Random.Range(0, _attack_target_list.Count);
            // Only one random target is tried per frame; if it is dead or out of range, the timer
            // stays at 0 and the check repeats next frame.
            Creature e = _attack_target_list[rnd];
            if (e == null || !e.IsAlive)
            {
                return;
            }
            float distance = Mathf.Abs(e.transform.position.x - transform.position.x);
            float y_distance = Mathf.Abs(e.transform.position.y - transform.position.y);
            // The target must be more than 2 and less than 20 units away horizontally, and less
            // than 10 vertically.
            if (distance > 2 && distance < 20 && y_distance < 10)
            {
                // FlushAttackCD runs first so its 1 s floor lands on the other timers; this
                // skill's own timer is then set to 12 to 18 s.
                FlushAttackCD();
                _attack0_timer = _attack0_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(e.transform);
                _monsterAnim.attack0();
                _attack0_target = e.transform;
            }
        }
        /// <summary>
        /// Animation event at the end of each chant clip: the "attack1" state replays from time 0,
        /// and Update(0) applies it at once, until the counter reaches m_blessing_chant_countNum;
        /// then "attack2" is faded in and the counter resets. With a limit of 2, the third event
        /// ends the chant.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        private void AnimEvtAttack0Loop()
        {
            StartCoroutine(AnimEvtAttack0Loop_Process());
        }
        IEnumerator AnimEvtAttack0Loop_Process()
        {
            if (m_blessing_chant_counter < m_blessing_chant_countNum)
            {
                m_blessing_chant_counter++;
                _monsterAnim.animator.Play("attack1", 0, 0);
                _monsterAnim.animator.Update(0);
            }
            else
            {
                _monsterAnim.animator.CrossFade("attack2", 0.5f);
                m_blessing_chant_counter = 0;
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }
        /// <summary>
        /// Animation event after the chant. Only the master draws a value in [0, 1] and sends it by
        /// RPC to all clients, itself included, so each runs AnimEvtAttack0End_Process with the
        /// same value and buffs the same creature.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        private void AnimEvtAttack0End()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            float OtherPlayerAttackRandom = UnityEngine.Random.value;
            DDSystem.FuncRpcFloat func = RpcBlessing;
            DDSystem.Instance.CallRpcByViewID(RpcTarget.All, func, base.photonView.ViewID, new object[] { OtherPlayerAttackRandom });
        }

        private void RpcBlessing(float tmp)
        {
            StartCoroutine(AnimEvtAttack0End_Process(tmp));
        }
        /// <summary>
        /// Recipient choice: with both allies alive, a value below 0.2 picks the adventurer (about
        /// one cast in five) and the rest pick the blood wolf; with one alive, that one is chosen;
        /// with neither, the boss buffs itself. Each branch parents the effect to the recipient and
        /// multiplies its damage factor. After 0.8 s it moves the effect to (1000, 1000) under the
        /// stage's temp_objs_layer, where it stays until the buff ends.
        /// </summary>
        IEnumerator AnimEvtAttack0End_Process(float tmp)
        {
            // instantiate effect
            GameObject effectGBA = Instantiate(m_effectGBA_blessing);

            // Set on every client; only the master's copy is read by UpdateAttack0.
            _is_attack0_ing = true;
            Debug.LogWarning($"GBA ATHENA Tmp : " + tmp);
            if (m_adventurer.GetComponent<Monster>().IsAlive && m_bloodwolf.GetComponent<Monster>().IsAlive)
            {
                if (tmp < 0.2f)
                {
                    effectGBA.transform.name = "m_effectGBA_blessing.transform.name";
                    effectGBA.transform.parent = m_adventurer.transform;
                    effectGBA.transform.localPosition = new Vector3(0, 0.16f, 0.1f);
                    effectGBA.transform.localScale = m_effectGBA_blessing.transform.localScale;
                    effectGBA.transform.localRotation = m_effectGBA_blessing.transform.localRotation;

                    m_adventurer.GetComponent<Monster>().attack_damage_factor *= (1 + blessing_up_percent);
                    yield return new WaitForSeconds(0.8f);
                    effectGBA.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                    effectGBA.transform.position = new Vector3(1000, 1000);
                    Debug.LogWarning($"GBA ATHENA parent : " + effectGBA.transform.parent);
                    Debug.LogWarning($"GBA ATHENA FOR T : " + m_adventurer.GetComponent<Monster>().attack_damage_factor);
                    yield return new WaitForSeconds(blessing_duration_time - 1f);
                    // Divides by the same 1 + blessing_up_percent it multiplied by, then clears
                    // the flag and destroys the parked effect.
                    m_adventurer.GetComponent<Monster>().attack_damage_factor /= (1 + blessing_up_percent);
                    Debug.LogWarning($"GBA ATHENA FOR T 15s: " + m_adventurer.GetComponent<Monster>().attack_damage_factor);
                    _is_attack0_ing = false;
                    effectGBA.transform.parent = null;
                    Destroy(effectGBA);
                }
                else if (tmp >= 0.2f)
                {
                    effectGBA.transform.name = "m_effectGBA_blessing.transform.name";
                    effectGBA.transform.parent = m_bloodwolf.transform;
                    effectGBA.transform.localPosition = new Vector3(0, 0.16f, 0.1f);
                    effectGBA.transform.localScale = m_effectGBA_blessing.transform.localScale;
                    effectGBA.transform.localRotation = m_effectGBA_blessing.transform.localRotation;

                    m_bloodwolf.GetComponent<Monster>().attack_damage_factor *= (1 + blessing_up_percent);
                    yield return new WaitForSeconds(0.8f);
                    effectGBA.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                    effectGBA.transform.position = new Vector3(1000, 1000);
                    Debug.LogWarning($"GBA ATHENA parent : " + effectGBA.transform.parent);
                    Debug.LogWarning($"GBA ATHENA FOR C : " + m_bloodwolf.GetComponent<Monster>().attack_damage_factor);
                    yield return new WaitForSeconds(blessing_duration_time - 1f);
                    m_bloodwolf.GetComponent<Monster>().attack_damage_factor /= (1 + blessing_up_percent);
                    Debug.LogWarning($"GBA ATHENA FOR C 15s: " + m_bloodwolf.GetComponent<Monster>().attack_damage_factor);
                    _is_attack0_ing = false;
                    effectGBA.transform.parent = null;
                    Destroy(effectGBA);
                }
            }
            else if (m_adventurer.GetComponent<Monster>().IsAlive == false && m_bloodwolf.GetComponent<Monster>().IsAlive == true)
            {
                effectGBA.transform.name = "m_effectGBA_blessing.transform.name";
                effectGBA.transform.parent = m_bloodwolf.transform;
                effectGBA.transform.localPosition = new Vector3(0, 0.16f, 0.1f);
                effectGBA.transform.localScale = m_effectGBA_blessing.transform.localScale;
                effectGBA.transform.localRotation = m_effectGBA_blessing.transform.localRotation;

                m_bloodwolf.GetComponent<Monster>().attack_damage_factor *= (1 + blessing_up_percent);
                yield return new WaitForSeconds(0.8f);
                effectGBA.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                effectGBA.transform.position = new Vector3(1000, 1000);
                Debug.LogWarning($"GBA ATHENA parent : " + effectGBA.transform.parent);
                Debug.LogWarning($"GBA ATHENA FOR C : " + m_bloodwolf.GetComponent<Monster>().attack_damage_factor);
                yield return new WaitForSeconds(blessing_duration_time - 1f);
                m_bloodwolf.GetComponent<Monster>().attack_damage_factor /= (1 + blessing_up_percent);
                Debug.LogWarning($"GBA ATHENA FOR C 15s: " + m_bloodwolf.GetComponent<Monster>().attack_damage_factor);
                _is_attack0_ing = false;
                effectGBA.transform.parent = null;
                Destroy(effectGBA);
            }
            else if (m_adventurer.GetComponent<Monster>().IsAlive == true && m_bloodwolf.GetComponent<Monster>().IsAlive == false)
            {
                effectGBA.transform.name = "m_effectGBA_blessing.transform.name";
                effectGBA.transform.parent = m_adventurer.transform;
                effectGBA.transform.localPosition = new Vector3(0, 0.16f, 0.1f);
                effectGBA.transform.localScale = m_effectGBA_blessing.transform.localScale;
                effectGBA.transform.localRotation = m_effectGBA_blessing.transform.localRotation;

                m_adventurer.GetComponent<Monster>().attack_damage_factor *= (1 + blessing_up_percent);
                yield return new WaitForSeconds(0.8f);
                effectGBA.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                effectGBA.transform.position = new Vector3(1000, 1000);
                Debug.LogWarning($"GBA ATHENA parent : " + effectGBA.transform.parent);
                Debug.LogWarning($"GBA ATHENA FOR T : " + m_adventurer.GetComponent<Monster>().attack_damage_factor);
                yield return new WaitForSeconds(blessing_duration_time - 1f);
                m_adventurer.GetComponent<Monster>().attack_damage_factor /= (1 + blessing_up_percent);
                Debug.LogWarning($"GBA ATHENA FOR T 15s: " + m_adventurer.GetComponent<Monster>().attack_damage_factor);
                _is_attack0_ing = false;
                effectGBA.transform.parent = null;
                Destroy(effectGBA);
            }
            else
            {
                effectGBA.transform.name = "m_effectGBA_blessing.transform.name";
                effectGBA.transform.parent = this.transform;
                effectGBA.transform.localPosition = new Vector3(0, 0.16f, 0.1f);
                effectGBA.transform.localScale = m_effectGBA_blessing.transform.localScale;
                effectGBA.transform.localRotation = m_effectGBA_blessing.transform.localRotation;

                GetComponent<Monster>().attack_damage_factor *= (1 + blessing_up_percent);
                yield return new WaitForSeconds(0.8f);
                effectGBA.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                effectGBA.transform.position = new Vector3(1000, 1000);
                Debug.LogWarning($"GBA ATHENA parent : " + effectGBA.transform.parent);
                Debug.LogWarning($"GBA ATHENA FOR T : " + GetComponent<Monster>().attack_damage_factor);
                yield return new WaitForSeconds(blessing_duration_time - 1f);
                GetComponent<Monster>().attack_damage_factor /= (1 + blessing_up_percent);
                Debug.LogWarning($"GBA ATHENA FOR T 15s: " + GetComponent<Monster>().attack_damage_factor);
                _is_attack0_ing = false;
                effectGBA.transform.parent = null;
                Destroy(effectGBA);
            }
        }

        /// <summary>
        /// Divine grace gate; past the timer and target checks, it refreshes the three cached HP
        /// ratios that UpdateAttack0 also relies on.
        /// </summary>
        private void UpdateAttack1()
        {
            if (_attack1_timer > 0)
            {
                _attack1_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || _attack_target_list.Count == 0)
            {
                return;
            }

            // The float cast keeps the division from being integer division: 450 of 1500 gives
            // 0.3, not 0.
            adventurer_hp_percent = (float)m_adventurer.GetComponent<Monster>().propertiesInspector.CurrentHp / m_adventurer.GetComponent<Monster>().propertiesInspector.maxHp;
            bloodWolf_hp_percent = (float)m_bloodwolf.GetComponent<Monster>().propertiesInspector.CurrentHp / m_bloodwolf.GetComponent<Monster>().propertiesInspector.maxHp;
            self_hp_percent = (float)GetComponent<Monster>().propertiesInspector.CurrentHp / GetComponent<Monster>().propertiesInspector.maxHp;

            // With all three at full HP, no heal is cast and the blessing timer is zeroed so the
            // blessing may come due at once; this skill's own timer is not reset here, so the
            // check repeats each frame until someone is hurt.
            if (adventurer_hp_percent == 1 && bloodWolf_hp_percent == 1 && self_hp_percent == 1)
            {
                _attack0_timer = 0;
                return;
            }
            int rnd = Random.Range(0, _attack_target_list.Count);
            Creature e = _attack_target_list[rnd];
            if (e == null || !e.IsAlive)
            {
                return;
            }
            float distance = Mathf.Abs(e.transform.position.x - transform.position.x);
            float y_distance = Mathf.Abs(e.transform.position.y - transform.position.y);
            // Same range window as the blessing; the timer then becomes 8 to 12 s.
            if (distance > 2 && distance < 20 && y_distance < 10)
            {
                FlushAttackCD();
                _attack1_timer = _attack1_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(e.transform);
                _monsterAnim.skill();
                _attack1_target = e.transform;
            }
        }
        /// <summary>
        /// Same chant loop as the blessing, replaying "skillA" and ending with "skillB" once
        /// m_divineGrace_chant_countNum is reached.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        private void AnimEvtAttack1Loop()
        {
            StartCoroutine(AnimEvtAttack1Loop_Process());
        }
        IEnumerator AnimEvtAttack1Loop_Process()
        {
            if (m_divineGrace_chant_counter < m_divineGrace_chant_countNum)
            {
                m_divineGrace_chant_counter++;
                _monsterAnim.animator.Play("skillA", 0, 0);
                _monsterAnim.animator.Update(0);
            }
            else
            {
                _monsterAnim.animator.CrossFade("skillB", 0.5f);
                m_divineGrace_chant_counter = 0;
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }
        /// <summary>
        /// The heal share is passed as 0.3. Unlike the blessing, this is not sent through an RPC;
        /// it runs wherever the animation event fires.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        private void AnimEvtAttack1End()
        {
            StartCoroutine(AnimEvtAttack1End_Process(0.3f));
        }

        /// <summary>
        /// Picks the creature to heal in this order: the boss, if its ratio is strictly below both
        /// allies' and both are alive; the adventurer, if both are alive and it is below the wolf,
        /// or if only it is alive and below the boss; the wolf, by the mirror rule; otherwise the
        /// boss. &amp;&amp; binds tighter than ||, so each condition splits into those two cases.
        /// Boss 0.6, adventurer 0.5, wolf 0.9 heals the adventurer; equal ally ratios below the
        /// boss fall through to the boss.
        /// </summary>
        IEnumerator AnimEvtAttack1End_Process(float percent)
        {
            GameObject effectGBA = Instantiate(m_effectGBA_divineGrace);
            adventurer_hp_percent = (float)m_adventurer.GetComponent<Monster>().propertiesInspector.CurrentHp / (float)m_adventurer.GetComponent<Monster>().propertiesInspector.maxHp;
            bloodWolf_hp_percent = (float)m_bloodwolf.GetComponent<Monster>().propertiesInspector.CurrentHp / (float)m_bloodwolf.GetComponent<Monster>().propertiesInspector.maxHp;
            self_hp_percent = (float)GetComponent<Monster>().propertiesInspector.CurrentHp / (float)GetComponent<Monster>().propertiesInspector.maxHp;

            if (self_hp_percent < bloodWolf_hp_percent && self_hp_percent < adventurer_hp_percent && m_adventurer.GetComponent<Monster>().IsAlive && m_bloodwolf.GetComponent<Monster>().IsAlive)
            {
                effectGBA.transform.name = m_effectGBA_blessing.transform.name;
                effectGBA.transform.parent = this.transform;
                effectGBA.transform.localPosition = new Vector3(0, 0.16f, 0.1f);
                effectGBA.transform.localScale = m_effectGBA_blessing.transform.localScale;
                effectGBA.transform.localRotation = m_effectGBA_blessing.transform.localRotation;
                
                // The heal is maxHp times percent, truncated to int: a max of 1500 at 0.3 adds
                // 450.
                GetComponent<Monster>().propertiesInspector.CurrentHp += (int)(GetComponent<Monster>().propertiesInspector.maxHp * percent);
            }
            else if (m_adventurer.GetComponent<Monster>().IsAlive && m_bloodwolf.GetComponent<Monster>().IsAlive && adventurer_hp_percent < bloodWolf_hp_percent || m_adventurer.GetComponent<Monster>().IsAlive && !m_bloodwolf.GetComponent<Monster>().IsAlive && self_hp_percent > adventurer_hp_percent)
            {
                effectGBA.transform.name = m_effectGBA_blessing.transform.name;
                effectGBA.transform.parent = m_adventurer.transform;
                effectGBA.transform.localPosition = new Vector3(0, 0.16f, 0.1f);
                effectGBA.transform.localScale = m_effectGBA_blessing.transform.localScale;
                effectGBA.transform.localRotation = m_effectGBA_blessing.transform.localRotation;

                m_adventurer.GetComponent<Monster>().propertiesInspector.CurrentHp += (int)(m_adventurer.GetComponent<Monster>().propertiesInspector.maxHp * percent);
            }
            else if (m_bloodwolf.GetComponent<Monster>().IsAlive && m_adventurer.GetComponent<Monster>().IsAlive && bloodWolf_hp_percent < adventurer_hp_percent || m_bloodwolf.GetComponent<Monster>().IsAlive && !m_adventurer.GetComponent<Monster>().IsAlive && self_hp_percent > bloodWolf_hp_percent)
            {
                effectGBA.transform.name = m_effectGBA_blessing.transform.name;
                effectGBA.transform.parent = m_bloodwolf.transform;
                effectGBA.transform.localPosition = new Vector3(0, 0.16f, 0.1f);
                effectGBA.transform.localScale = m_effectGBA_blessing.transform.localScale;
                effectGBA.transform.localRotation = m_effectGBA_blessing.transform.localRotation;

                m_bloodwolf.GetComponent<Monster>().propertiesInspector.CurrentHp += (int)(m_bloodwolf.GetComponent<Monster>().propertiesInspector.maxHp * percent);
            }
            else
            {
                effectGBA.transform.name = m_effectGBA_blessing.transform.name;
                effectGBA.transform.parent = this.transform;
                effectGBA.transform.localPosition = new Vector3(0, 0.16f, 0.1f);
                effectGBA.transform.localScale = m_effectGBA_blessing.transform.localScale;
                effectGBA.transform.localRotation = m_effectGBA_blessing.transform.localRotation;

                GetComponent<Monster>().propertiesInspector.CurrentHp += (int)(GetComponent<Monster>().propertiesInspector.maxHp * percent);
            }
            // The effect stays on the healed creature for 1 s, then is destroyed.
            yield return new WaitForSeconds(1f);
            effectGBA.transform.parent = null;
            Destroy(effectGBA);
            yield return null;
        }
        /// <summary>
        /// Close-range strike: any listed target less than 1 unit away horizontally, but not at
        /// exactly the same x, and under 0.4 vertically triggers attack3. The loop does not stop at
        /// a match, so with several close targets each one triggers again and the last match sets
        /// the facing and _attack2_target. An empty list does nothing.
        /// </summary>
        private void UpdateAttack2()
        {
            if (_attack2_timer > 0)
            {
                _attack2_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            foreach (var hero in _attack_target_list)
            {
                float distance = Mathf.Abs(hero.transform.position.x - transform.position.x);
                float y_distance = Mathf.Abs(hero.transform.position.y - transform.position.y);
                if (distance > 0 && distance < 1 && y_distance < 0.4f)
                {
                    FlushAttackCD();
                    _attack2_timer = _attack2_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(hero.transform);
                    _monsterAnim.attack3();
                    _attack2_target = hero.transform;
                }
            }
        }

        // ------------------------------------- GBA Athena Link Different GBA Monsters ------------------------------------- //

        private void Update_GBA_Link()
        {

        }
        private void Update_GBA_Link_With_Adventurer()
        {

        }
        private void Update_GBA_Link_With_BloodWolf()
        {

        }

        /// <summary>
        /// The product is negative when the target lies on the side opposite to the sign of getDir,
        /// and that is when a turn is requested; getDir 1 with the target 3 units toward negative x
        /// gives -3.
        /// </summary>
        private void TurnToTransform(Transform target)
        {
            if (_monster.getDir() * (target.position.x - transform.position.x) < 0)
            {
                _monster.moveHandler.needTurn = true;
            }
        }
        /// <summary>
        /// Rebuilds at most once per second from the direct children of hero_layer, keeping those
        /// with a Creature that is alive; a target that dies in between stays listed until the next
        /// rebuild.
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
                Creature tmp_attackTarget = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();

                if (tmp_attackTarget != null && tmp_attackTarget.IsAlive) _attack_target_list.Add(tmp_attackTarget);

            }
        }


        // ------------------------------------- Attacking Move ------------------------------------- //
        void UpdateAttackingMove()
        {
        }


        /// <summary>
        /// Shared floor after any cast: each skill timer and the phase timer are raised to at least
        /// 1 s, so an attack1 timer at 0.3 becomes 1. No other skill starts and the phase timer
        /// cannot expire within that second.
        /// </summary>
        private void FlushAttackCD()
        {
            if (_attack0_timer < 1) _attack0_timer = 1;
            if (_attack1_timer < 1) _attack1_timer = 1;
            if (_attack2_timer < 1) _attack2_timer = 1;
            if (_state_timer < 1) _state_timer = 1;
        }



        /// <summary>battle状态下，控制移动 </summary>
        void UpdateBattleMove()
        {
            // The target is reselected first on every frame; a new destination is chosen only when
            // flagged. Movement is applied only when _monsterAnim.move() returns true, in priority
            // order: head to the point, back away, or approach the target.
            SelectTarget();
            if (isNeedResetMoveP == true)
            {
                isNeedResetMoveP = false;
                isMoveToP = true;
                // The arguments ask for a point within 8 of the target and more than 4 from the
                // boss.
                move_2_p = getSuitMoveP(move_target, 8f, 4f);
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

        /// <summary>
        /// The vertical part is multiplied by 4 before normalising, so vertical gaps get more of
        /// the speed: a gap of (4, 1) becomes (4, 4), a 45-degree heading. Speed is 1.2 x
        /// MoveSpeed, and the boss keeps facing move_target, not the destination.
        /// </summary>
        void MoveToP()
        {
            Vector2 dir = move_2_p - (Vector2)transform.position;
            dir.y *= 4;
            dir = dir.normalized * _monster.MoveSpeed * 1.2f;
            _monster.moveHandler.offset_x = dir.x;
            _monster.moveHandler.offset_y = dir.y;

            if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
            {
                _monster.moveHandler.needTurn = true;
            }

            if (MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
            {
                isMoveToP = false;
            }
        }
        /// <summary>
        /// The horizontal component is flipped and the vertical one tripled, so the boss retreats
        /// sideways from the target while closing the vertical gap, at 1.3 x MoveSpeed and still
        /// facing it. When moveAway_timer runs out, it switches to Rest for 0.5 to 1.5 s.
        /// </summary>
        void MoveAway()
        {
            Vector2 dir = (Vector2)(move_target.position - transform.position);
            dir.x *= -1;
            dir.y *= 3;
            dir = dir.normalized * _monster.MoveSpeed * 1.3f;
            _monster.moveHandler.offset_x = dir.x;
            _monster.moveHandler.offset_y = dir.y;

            if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
            {
                _monster.moveHandler.needTurn = true;
            }

            moveAway_timer -= Time.deltaTime;
            if (moveAway_timer < 0)
            {
                isMoveAway = false;
                if (_state == GBA_Athena_State.Battle)
                {
                    _state_timer = Random.Range(0.5f, 1.5f);
                }
                _state = GBA_Athena_State.Rest;
            }
        }

        /// <summary>
        /// Walks straight at the target at MoveSpeed, with the vertical part weighted by 4. Once
        /// within 4 by DistanceYHalf, or when the vertical gap exceeds the horizontal one,
        /// Random.Range(0, 10) &lt; 4 gives a 40% chance of choosing a new destination; otherwise
        /// it backs away for 0.5 to 2 s.
        /// </summary>
        void NotMoveAway()
        {
            float distance = MyMath.DistanceYHalf(move_target.position, transform.position);
            float dis_x = Mathf.Abs(move_target.position.x - transform.position.x);
            float dis_y = Mathf.Abs(move_target.position.y - transform.position.y);

            Vector2 dir = (Vector2)(move_target.position - transform.position);
            dir.y *= 4;
            dir = dir.normalized * _monster.MoveSpeed;
            _monster.moveHandler.offset_x = dir.x;
            _monster.moveHandler.offset_y = dir.y;

            if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
            {
                _monster.moveHandler.needTurn = true;
            }

            if (distance < 4 || dis_x < dis_y)
            {
                if (Random.Range(0, 10) < 4)
                {
                    isNeedResetMoveP = true;
                }
                else
                {
                    isMoveAway = true;
                    moveAway_timer = Random.Range(0.5f, 2f);
                }
            }
        }

        /// <summary>选中一个目标（近相，或随机）运动到、保持一定的位置 </summary>
        void SelectTarget()
        {
            // When the 1 to 2 s timer expires, a dead target is dropped. With no target, the
            // nearest transform under hero_layer is taken; otherwise the result of
            // getRandomTransformDiscovered with 6f replaces it, but only when that result is
            // non-null. A null target forces a pick at once.
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0 || move_target == null)
            {
                if (reset_move_target_timer < 0 && move_target != null)
                {
                    Creature target_poss_monster = move_target.GetComponent<Creature>();
                    if (target_poss_monster != null && !target_poss_monster.IsAlive)
                    {
                        move_target = null;
                    }
                }

                reset_move_target_timer = Random.Range(1, 2f);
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
        }
        /// <summary>选中一个位置P运动到，保证距离目标较近，距离自己较远。如果实在找不到，返回中央 </summary>
        Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            // Up to 10 random grid points are tried. A point is accepted when its DistanceYHalf to
            // the target is between 3 and away_2_target_max, its distance from the boss exceeds
            // away_2_self_min, and its horizontal offset from the target is larger than the
            // vertical one. As a fallback, corners (0,0) and (10,4) give the centre (5,2).
            Vector2 restore = new Vector2((LB_corner.x + RT_corner.x) / 2, (LB_corner.y + RT_corner.y) / 2);

            for (int i = 0; i < 10; i++)
            {
                int index = Random.Range(0, _move_points_list.Count);
                Vector2 p = _move_points_list[index];
                float away_2_target = MyMath.DistanceYHalf(target.position, p);
                float away_2_self = MyMath.DistanceYHalf(transform.position, p);
                float dx = Mathf.Abs(target.position.x - p.x);
                float dy = Mathf.Abs(target.position.y - p.y);
                if (away_2_target < away_2_target_max && away_2_target > 3 && away_2_self > away_2_self_min && dx > dy)
                {
                    return p;
                }
            }
            Debug.Log("boss to center");
            return restore;
        }

        /// <summary>
        /// Each key written here must match the one RestoreState reads; the enum is stored as its
        /// int value.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("m_blessing_chant_countNum", m_blessing_chant_countNum);
            saveDict.SetAttribute("m_blessing_chant_counter", m_blessing_chant_counter);

            saveDict.SetAttribute("m_divineGrace_chant_countNum", m_divineGrace_chant_countNum);
            saveDict.SetAttribute("m_divineGrace_chant_counter", m_divineGrace_chant_counter);

            saveDict.SetAttribute("adventurer_hp_percent", adventurer_hp_percent);

            saveDict.SetAttribute("bloodWolf_hp_percent", bloodWolf_hp_percent);

            saveDict.SetAttribute("self_hp_percent", self_hp_percent);

            saveDict.SetAttribute("_isStartAI", _isStartAI);
            saveDict.SetAttribute("_isBossDead", _isBossDead);

            saveDict.SetAttribute("_state", (int)_state);
            saveDict.SetAttribute("_state_timer", _state_timer);

            saveDict.SetAttribute("_isHadStartAnim", _isHadStartAnim);

            saveDict.SetAttribute("_attack0_timer", _attack0_timer);
            saveDict.SetAttribute("_is_attack0_ing", _is_attack0_ing);

            saveDict.SetAttribute("_attack1_timer", _attack1_timer);

            saveDict.SetAttribute("_attack2_timer", _attack2_timer);

            saveDict.SetAttribute("_reset_target_list_timer", _reset_target_list_timer);

            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            saveDict.SetAttribute("isNeedResetMoveP", isNeedResetMoveP);

            saveDict.SetAttribute("isMoveToP", isMoveToP);
            saveDict.SetAttribute("isMoveAway", isMoveAway);
            saveDict.SetAttribute("moveAway_timer", moveAway_timer);
        }

        /// <summary>
        /// Reads back the keys written by SetSaveState; _state comes back as an int and is cast to
        /// the enum, so the numbering of GBA_Athena_State has to stay stable for saved values to
        /// map to the same states.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("m_blessing_chant_countNum", out m_blessing_chant_countNum);
            saveDict.TryGetAttribute("m_blessing_chant_counter", out m_blessing_chant_counter);

            saveDict.TryGetAttribute("m_divineGrace_chant_countNum", out m_divineGrace_chant_countNum);
            saveDict.TryGetAttribute("m_divineGrace_chant_counter", out m_divineGrace_chant_counter);

            saveDict.TryGetAttribute("adventurer_hp_percent", out adventurer_hp_percent);

            saveDict.TryGetAttribute("bloodWolf_hp_percent", out bloodWolf_hp_percent);

            saveDict.TryGetAttribute("self_hp_percent", out self_hp_percent);

            saveDict.TryGetAttribute("_isStartAI", out _isStartAI);
            saveDict.TryGetAttribute("_isBossDead", out _isBossDead);

            int _state_int;
            saveDict.TryGetAttribute("_state", out _state_int);
            _state = (GBA_Athena_State)_state_int;
            saveDict.TryGetAttribute("_state_timer", out _state_timer);

            saveDict.TryGetAttribute("_isHadStartAnim", out _isHadStartAnim);

            saveDict.TryGetAttribute("_attack0_timer", out _attack0_timer);
            saveDict.TryGetAttribute("_is_attack0_ing", out _is_attack0_ing);

            saveDict.TryGetAttribute("_attack1_timer", out _attack1_timer);

            saveDict.TryGetAttribute("_attack2_timer", out _attack2_timer);

            saveDict.TryGetAttribute("_reset_target_list_timer", out _reset_target_list_timer);

            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            saveDict.TryGetAttribute("isNeedResetMoveP", out isNeedResetMoveP);

            saveDict.TryGetAttribute("isMoveToP", out isMoveToP);
            saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
            saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
        }
    }
}

/*
 * Drives a two-body boss on the master client: the boss and a separate stander object play every
 * attack animation in step. It runs a Ready/Battle/Rest state machine, and eight cooldown-gated
 * attack choosers compare target distances against fixed ranges. Start must run before Update,
 * since it caches components, builds a grid of move points and seeds the cooldowns. Update then
 * stays idle until PaintingEnd's delayed flag turns the AI on. Timers and flags go through
 * SetSaveState/RestoreState, and skill effects and fall-down angles reach every client through
 * DDSystem view-ID RPCs.
 */
using DrareRix;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Every attack trigger calls the same method on both this object's MonsterAnim and the
    /// stander's MonsterAnim, so the two bodies start each move together.
    /// </summary>
    public class AI_Boss_LilithStander : BossAI
    {
        #region 額外的設計
        /// <summary>
        /// Start reads a MonsterAnim and an Animator from this object, so it has to be assigned in
        /// the inspector before the scene starts.
        /// </summary>
        [SerializeField]
        private GameObject _standerPrefab = null;
        private Animator _standerAnimator;
        private MonsterAnim _standerMonsterAnim = null;

        /// <summary>
        /// Ready only waits for a trigger to enter Battle; after that the boss alternates between
        /// Battle and Rest for as long as the shown code runs.
        /// </summary>
        protected enum Lilith_State
        {
            None = -1,
            Ready = 0,

            #region BAT
            Rest,
            Battle,
            #endregion
        }

        /// <summary>
        /// These two corners bound a rectangle. Start samples it at steps of 1 to build the
        /// move-point grid, and getSuitMoveP falls back to its midpoint.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;

        private DDSystem _ddSystem;

        private Monster _monster = null;
        private MonsterAnim _monsterAnim = null;
        private BodyCollideDetector _bodyCollideDetector = null;
        private Extra_DamageObject _extraDamageObject = null;
        private DamageInfo _damageInfo = null;

        private Animator _animator = null;
        private bool _isStartAI = false;
        private bool _isBossDead = false;
        /// <summary>
        /// Built once in Start from the corner rectangle; getSuitMoveP picks random entries from
        /// it.
        /// </summary>
        private List<Vector2> _move_points_list = null;
        /// <summary>
        /// Every attack chooser reads this list, and an empty list blocks Attack0 and Attack1
        /// outright. UpdateAttackTargetList is the method that rebuilds it.
        /// </summary>
        private List<Creature> _attack_target_list = null;

        /// <summary>
        /// What the timer means depends on the state: time left in Battle before resting, or time
        /// left in Rest before fighting again.
        /// </summary>
        private Lilith_State _state;
        private float _state_timer = 0;

        /// <summary>
        /// Set when the intro coroutine starts, so that StopPainting does not replay the born
        /// animation a second time.
        /// </summary>
        private bool _isHadStartAnim = false;

        /// <summary>
        /// Each attack uses one trio of fields: a timer that counts down to zero, a base cooldown
        /// from InitializeInterval, and the Transform that last triggered that attack.
        /// </summary>
        private float _attack0_timer = 0;
        private float _attack0_interval = 0;
        private Transform _attack0_target = null;

        private float _attack1_timer = 0;
        private float _attack1_interval = 0;
        private Transform _attack1_target = null;

        private float _attack2_timer = 0;
        private float _attack2_interval = 0;
        private Transform _attack2_target = null;

        private float _attack3_timer = 0;
        private float _attack3_interval = 0;
        private Transform _attack3_target = null;

        private float _skill_timer = 0;
        private float _skill_interval = 0;
        private Transform _skill_target = null;

        private float _skillA_timer = 0;
        private float _skillA_interval = 0;
        private Transform _skillA_target = null;

        private float _skillB_timer = 0;
        private float _skillB_interval = 0;
        private Transform _skillB_target = null;

        private float _skillC_timer = 0;
        private float _skillC_interval = 0;
        private Transform _skillC_target = null;

        #region 設定各種攻擊的CD
        /// <summary>
        /// Sets each base cooldown in seconds. Each live timer then starts at a random point
        /// between 0 and its cooldown, so the attacks do not all become ready on the same frame.
        /// </summary>
        private void InitializeInterval()
        {
            _attack0_interval = 5;      // 短時 低angle
            _attack1_interval = 12;     // 遠距 直線AOE 比較長時間
            _attack2_interval = 5;      // 短時 瞬間位移
            _attack3_interval = 15;     // 瞬發的連續技 有個跳動
            _skill_interval = 10;       // 距離較遠 比較中短時間
            _skillA_interval = 6;       // 短時 高angle
            _skillB_interval = 6;       // 持續型 位移 不用CD太久
            _skillC_interval = 3;       // 短時 瞬間位移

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
        /// Throttles UpdateAttackTargetList; the list is rebuilt only after this falls to zero.
        /// </summary>
        private float _reset_target_list_timer = 0;
        #endregion

        /// <summary>
        /// Shared steering direction for the attack2 dash and the skillB/skillC approach. It is
        /// saved and restored with the other state.
        /// </summary>
        private Vector2 _atk2_move_dir = Vector2.zero;
        private float _atk2_move_speed = 5;

        private Transform move_target;
        private float reset_move_target_timer;
        private Vector2 move_2_p;
        private bool isNeedResetMoveP = true;
        private bool isMoveToP = false;
        private bool isMoveAway = false;
        private float moveAway_timer;
        #endregion

        #region 產生中立系統
        /// <summary>
        /// Writes the live timers, flags and state under fixed string keys. RestoreState must read
        /// back exactly the same keys, so rename both together. The base cooldowns and target
        /// Transforms are not saved; Start sets the cooldowns again.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("_isStartAI", this._isStartAI);
            saveDict.SetAttribute("_isBossDead", this._isBossDead);
            saveDict.SetAttribute("_state", (int)this._state);
            saveDict.SetAttribute("_state_timer", this._state_timer);
            saveDict.SetAttribute("_isHadStartAnim", this._isHadStartAnim);
            saveDict.SetAttribute("_attack0_timer", this._attack0_timer);
            saveDict.SetAttribute("_attack1_timer", this._attack1_timer);
            saveDict.SetAttribute("_attack2_timer", this._attack2_timer);
            saveDict.SetAttribute("_attack3_timer", this._attack3_timer);
            saveDict.SetAttribute("_skill_timer", this._skill_timer);
            saveDict.SetAttribute("_skillA_timer", this._skillA_timer);
            saveDict.SetAttribute("_skillB_timer", this._skillB_timer);
            saveDict.SetAttribute("_skillC_timer", this._skillC_timer);
            saveDict.SetAttribute("_reset_target_list_timer", this._reset_target_list_timer);
            // Stored as a Vector3 and read back as a Vector3 in RestoreState; converting back to
            // Vector2 drops the zero z.
            saveDict.SetAttribute("_atk2_move_dir", (Vector3)this._atk2_move_dir);
        }

        /// <summary>
        /// Reads back what SetSaveState wrote after the base class restores its own part. Keys must
        /// match the writer one for one.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("_isStartAI", out this._isStartAI);
            saveDict.TryGetAttribute("_isBossDead", out this._isBossDead);
            // The enum travels as an int, so renumbering Lilith_State would change which state a
            // saved value maps to.
            saveDict.TryGetAttribute("_state", out int _state);
            this._state = (Lilith_State)_state;
            saveDict.TryGetAttribute("_state_timer", out this._state_timer);
            saveDict.TryGetAttribute("_isHadStartAnim", out this._isHadStartAnim);
            saveDict.TryGetAttribute("_attack0_timer", out this._attack0_timer);
            saveDict.TryGetAttribute("_attack1_timer", out this._attack1_timer);
            saveDict.TryGetAttribute("_attack2_timer", out this._attack2_timer);
            saveDict.TryGetAttribute("_attack3_timer", out this._attack3_timer);
            saveDict.TryGetAttribute("_skill_timer", out this._skill_timer);
            saveDict.TryGetAttribute("_skillA_timer", out this._skillA_timer);
            saveDict.TryGetAttribute("_skillB_timer", out this._skillB_timer);
            saveDict.TryGetAttribute("_skillC_timer", out this._skillC_timer);
            saveDict.TryGetAttribute("_reset_target_list_timer", out this._reset_target_list_timer);
            saveDict.TryGetAttribute("_atk2_move_dir", out Vector3 _atk2_move_dir);
            this._atk2_move_dir = _atk2_move_dir;
        }
        #endregion

        #region 起始化
        /// <summary>
        /// Awake only forwards to the hotfix hook, and the hook's body is empty here.
        /// </summary>
        private void Awake()
        {
            this.Awake_Hotfix();
        }
        private void Awake_Hotfix_Param(string param)
        {
        }
        private void Awake_Hotfix()
        {
        }
        /// <summary>
        /// The base Start runs first, then components are cached, the grid is built and cooldowns
        /// are seeded. Update reads all of these fields as soon as _isStartAI becomes true.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Depends on a scene object named "system" that carries a DDSystem; every hero,
            // camera, stage and RPC call goes through this reference.
            this._ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            this._monster = this.GetComponent<Monster>();
            this._monsterAnim = this.GetComponent<MonsterAnim>();
            this._animator = this.GetComponent<Animator>();

            // The stander's animation components come from the serialized object, not from this
            // GameObject.
            this._standerMonsterAnim = this._standerPrefab.GetComponent<MonsterAnim>();
            this._standerAnimator = this._standerPrefab.GetComponent<Animator>();

            // Both bodies start unactivated; the born animation is played later by
            // StartAnimProcess or StopPainting.
            this._monsterAnim.unactivated();
            this._standerMonsterAnim.unactivated();

            // Depends on a child named "noumenon" and a grandchild "noumenon/damageObject" in the
            // boss hierarchy.
            this._bodyCollideDetector = this.transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            this._extraDamageObject = this.GetComponent<Extra_DamageObject>();
            this._damageInfo = this.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            // Steps of 1 from LB to RT inclusive. For example, LB (0,0) and RT (2,1) give x 0,1,2
            // times y 0,1, which is six points. If LB is larger than RT on either axis, the list
            // stays empty.
            this._move_points_list = new List<Vector2>();
            for (float x = LB_corner.x; x <= RT_corner.x; x++)
            {
                for (float y = LB_corner.y; y <= RT_corner.y; y++)
                {
                    this._move_points_list.Add(new Vector2(x, y));
                }
            }
            this._attack_target_list = new List<Creature>();

            // Seeds every cooldown timer with a random start value.
            this.InitializeInterval();

            this.Start_HotFix();
        }
        private void Start_HotFix_Param(string param)
        {
        }
        private void Start_HotFix()
        {
        }
        #endregion

        #region 狀態
        /// <summary>
        /// The guards run in order: the AI flag, then the active-view check, then the dead flag,
        /// then death handling, then master client, then the startup delay, then heroes alive. Only
        /// after all of them does the state machine run.
        /// </summary>
        private void Update()
        {
            if (!this._isStartAI)
            {
                return;
            }

            if (!this.photonView.isActived)
            {
                // slave不做判斷
                return;
            }


            if (this._isBossDead)
            {
                return;
            }

            // The dead flag is set at the start of this block, so the block runs only once. It is
            // above the master-client check, so each client whose view passes the activity check
            // runs this cleanup for itself.
            if (!this._monster.IsAlive)
            {
                // === Boss死亡處理
                this._isBossDead = true;
                var moc = this.GetComponentInChildren<OthersOut_MoveCollideDetector>();
                if (moc != null)
                {
                    moc.DisableDelay(5);
                }
                if (this._monster.ShadowCollider != null)
                {
                    this._monster.ShadowCollider.enabled = false;
                }

                // Every live hero gets needResetDir so its movement direction is worked out again
                // once the boss is gone.
                foreach (var h in this._ddSystem.heros)
                {
                    if (h != null)
                    {
                        h.moveHandler.needResetDir = true;
                    }
                }

                return;
            }


            // From here on only the master client makes decisions. The others just mirror
            // animations and RPCs.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }


            // === AI 的延遲window 讓初始化時間較長的client時間追上
            if (this.delay_ai_timer > 0)
            {
                // Counts down the inherited delay_ai_timer. On the frame it runs out, the boss's
                // direction is reset, and that frame still returns without acting.
                this.delay_ai_timer -= Time.deltaTime;
                if (this.delay_ai_timer <= 0)
                {
                    this._monster.moveHandler.needResetDir = true;
                }
                return;
            }

            if (this._ddSystem.isHerosDie())
            {
                return;
            }


            #region === 普通職業沒死
            // === 狀態自動切換
            if (this._state == Lilith_State.Ready)
            {
                // Battle begins as soon as any hero is less than 12 units away horizontally.
                // Height difference is ignored.
                foreach (var h in this._ddSystem.heros)
                {
                    if (h != null && Mathf.Abs(h.transform.position.x - transform.position.x) < 12)
                    {
                        this._state = Lilith_State.Battle;
                        this._state_timer = UnityEngine.Random.Range(3f, 10f);
                        break;
                    }
                }

                // Checked after the proximity scan, so taking any damage forces Battle. In that
                // case it overwrites the 3–10 second timer with 10–15 seconds even when a hero was
                // also close.
                if (this._monster.propertiesInspector.CurrentHp < this._monster.propertiesInspector.maxHp)
                {
                    this._state = Lilith_State.Battle;
                    this._state_timer = UnityEngine.Random.Range(10f, 15f);
                }
            }
            else if (this._state == Lilith_State.Rest)
            {
                // Rest plays idle but still runs every attack chooser, so a ready attack can fire
                // during rest as well.
                this._monsterAnim.idle();

                this.UpdateAttack0();
                this.UpdateAttack1();
                this.UpdateAttack2();
                this.UpdateAttack3();
                this.UpdateSkill();
                this.UpdateSkillA();
                this.UpdateSkillB();
                this.UpdateSkillC();

                // The rest timer freezes while the animator is in the die state, so the boss
                // cannot switch back to Battle in the middle of dying.
                if (this._monsterAnim.isNotInState("die"))
                {
                    this._state_timer -= Time.deltaTime;
                    if (this._state_timer < 0)
                    {
                        this._state_timer = UnityEngine.Random.Range(10f, 15f);
                        this._state = Lilith_State.Battle;
                    }
                }
            }
            else if (this._state == Lilith_State.Battle)
            {
                // The call order sets priority. If an earlier chooser fires, its FlushAttackCD
                // raises the later timers to at least 1, and those later calls return early on the
                // same frame.
                this.UpdateAttack0();
                this.UpdateAttack1();
                this.UpdateAttack2();
                this.UpdateAttack3();
                this.UpdateSkill();
                this.UpdateSkillA();
                this.UpdateSkillB();
                this.UpdateSkillC();

                // Battle lasts the rolled time (3–15 s depending on the trigger), then Rest lasts
                // 1–3 s before the next 10–15 s of Battle.
                this._state_timer -= Time.deltaTime;
                if (this._state_timer < 0)
                {
                    this._state = Lilith_State.Rest;
                    this._state_timer = UnityEngine.Random.Range(1f, 3f);
                }
            }
            #endregion

            this.Update_HotFix();
        }
        private void Update_HotFix_Param(string param)
        {
        }
        private void Update_HotFix()
        {
        }


        #endregion
        /// <summary>
        /// Marks the intro as played before starting it, so StopPainting knows to skip its fallback
        /// born animation.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            this._isHadStartAnim = true;
            // Started by name because StopPainting stops it with StopCoroutine by name, and in
            // Unity that only stops coroutines that were started with the string form.
            this.StartCoroutine("StartAnimProcess");
        }
        /// <summary>
        /// Cross-fades both bodies into "born" together. The camera and joystick shake 0.5 seconds
        /// later, timed to land partway into the fade.
        /// </summary>
        private IEnumerator StartAnimProcess()
        {
            this._animator.CrossFade("born", 0.5f);
            this._standerAnimator.CrossFade("born", 0.5f);

            yield return new WaitForSeconds(0.5f);
            this._ddSystem.camCtrl.Shake(0.5f, 0.05f);
            this._ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
        }
        /// <summary>
        /// If the intro coroutine never ran, this plays born on both bodies right away with the
        /// same shakes, so the boss appears either way.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            this.StopCoroutine("StartAnimProcess");
            if (!this._isHadStartAnim)
            {
                this._monsterAnim.born();
                this._standerMonsterAnim.born();
                this._ddSystem.camCtrl.Shake(0.5f, 0.05f);
                this._ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
            }
        }
        /// <summary>
        /// The AI turns on 0.5 seconds after the painting ends, through DelayStartAI; until then
        /// Update returns at its first check.
        /// </summary>
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            this.StartCoroutine(this.DelayStartAI());
        }
        private IEnumerator DelayStartAI()
        {
            yield return new WaitForSeconds(0.5f);
            this._isStartAI = true;
        }
        /// <summary>
        /// Puts the monster into its die handling; Update's IsAlive check and _isBossDead flag then
        /// control the rest of the shutdown.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();
            this._monster.die();
        }
        #region 四連技 主動觸發
        /// <summary>
        /// Raises every attack timer and the state timer to at least 1 second. After one attack
        /// fires, no other chooser can start a move, and the state cannot flip, for about one
        /// second. The attack that fired then overwrites its own timer with its full cooldown.
        /// </summary>
        private void FlushAttackCD()
        {
            if (this._attack0_timer < 1)
            {
                this._attack0_timer = 1;
            }
            if (this._attack1_timer < 1)
            {
                this._attack1_timer = 1;
            }
            if (this._attack2_timer < 1)
            {
                this._attack2_timer = 1;
            }
            if (this._attack3_timer < 1)
            {
                this._attack3_timer = 1;
            }
            if (this._skill_timer < 1)
            {
                this._skill_timer = 1;
            }
            if (this._skillA_timer < 1)
            {
                this._skillA_timer = 1;
            }
            if (this._skillB_timer < 1)
            {
                this._skillB_timer = 1;
            }
            if (this._skillC_timer < 1)
            {
                this._skillC_timer = 1;
            }
            if (this._state_timer < 1)
            {
                this._state_timer = 1;
            }
        }

        /// <summary>
        /// A chooser only acts once its timer is at or below zero. The frame on which the timer
        /// crosses zero only decrements, so the earliest attack comes on the next frame.
        /// </summary>
        private void UpdateAttack0()
        {
            if (this._attack0_timer > 0)
            {
                this._attack0_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }
            if (this._attack_target_list.Count == 0)
            {
                return;
            }


            // Picks one target at random. A null or dead pick returns without touching the timer,
            // so a new random pick is tried on the next frame.
            int _index = UnityEngine.Random.Range(0, this._attack_target_list.Count);
            var target = this._attack_target_list[_index];
            if (target == null || !target.IsAlive)
            {
                return;
            }
            float _dist = Mathf.Abs(target.transform.position.x - transform.position.x);
            float _dist_y = Mathf.Abs(target.transform.position.y - transform.position.y);
            // Fires when the target is more than 2 and less than 5.5 away horizontally and less
            // than 0.4 away vertically. For example, dx 4.5 with dy 0.2 also fits Attack1, Attack3
            // and SkillC, and Attack0 wins because Update calls it first.
            if (_dist > 2 &&
                _dist < 5.5f &&
                _dist_y < 0.4f
                )
            {
                // The flush comes first and then this attack's own cooldown is set. With an
                // interval of 5 that gives 4 to 6 seconds, rolled as 0.8–1.2 times the base.
                this.FlushAttackCD();
                this._attack0_timer = this._attack0_interval * UnityEngine.Random.Range(0.8f, 1.2f);

                this.TurnToTransform(target.transform);
                this._monsterAnim.attack0();
                this._standerMonsterAnim.attack0();
                this._attack0_target = target.transform;
            }
        }

        private void AnimEvt_Attack0_Effect()
        {

        }

        /// <summary>
        /// Same flow as Attack0 with one random target, but for longer-range lanes.
        /// </summary>
        private void UpdateAttack1()
        {
            if (this._attack1_timer > 0)
            {
                this._attack1_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }
            if (this._attack_target_list.Count == 0)
            {
                return;
            }

            int _index = UnityEngine.Random.Range(0, this._attack_target_list.Count);
            var target = this._attack_target_list[_index];
            if (target == null || !target.IsAlive)
            {
                return;
            }
            float _dist = Mathf.Abs(target.transform.position.x - transform.position.x);
            float _dist_y = Mathf.Abs(target.transform.position.y - transform.position.y);

            // Window: horizontal 4–7, vertical below 0.6 (both ends exclusive). Cooldown 12 ×
            // 0.8–1.2, so 9.6–14.4 seconds.
            if (_dist > 4 && _dist < 7 && _dist_y < 0.6f)
            {
                this.FlushAttackCD();
                this._attack1_timer = this._attack1_interval * UnityEngine.Random.Range(0.8f, 1.2f);

                this.TurnToTransform(target.transform);
                this._monsterAnim.attack1();
                this._standerMonsterAnim.attack1();
                this._attack1_target = target.transform;
            }
        }

        /// <summary>
        /// Instead of one random pick, this walks the whole target list in order and triggers for a
        /// target that matches the window. The stored target is the last one that matched.
        /// </summary>
        private void UpdateAttack2()
        {
            if (this._attack2_timer > 0)
            {
                this._attack2_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }


            foreach (var target in this._attack_target_list)
            {
                float _dist = Mathf.Abs(target.transform.position.x - transform.position.x);
                float _dist_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                // Close window: horizontal 1–3, vertical below 0.3. The stored target steers the
                // attack2 dash in UpdateAttackingMove.
                if (_dist > 1 && _dist < 3 && _dist_y < 0.3f)
                {
                    this.FlushAttackCD();
                    this._attack2_timer = this._attack2_interval * UnityEngine.Random.Range(0.8f, 1.2f);

                    this.TurnToTransform(target.transform);
                    this._monsterAnim.attack2();
                    this._standerMonsterAnim.attack2();
                    this._attack2_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Walks the list like Attack2, with the widest vertical tolerance of the close attacks.
        /// </summary>
        private void UpdateAttack3()
        {
            if (this._attack3_timer > 0)
            {
                this._attack3_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }


            foreach (var target in this._attack_target_list)
            {
                float _dist = Mathf.Abs(target.transform.position.x - transform.position.x);
                float _dist_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                // Horizontal greater than 0 and below 5, vertical below 1. A target at exactly the
                // same x never matches.
                if (_dist > 0 && _dist < 5 && _dist_y < 1f)
                {
                    this.FlushAttackCD();
                    this._attack3_timer = this._attack3_interval * UnityEngine.Random.Range(0.8f, 1.2f);

                    this.TurnToTransform(target.transform);
                    this._monsterAnim.attack3();
                    this._standerMonsterAnim.attack3();
                    this._attack3_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Long-range chooser. The stored target is the position sent by AnimEvt_Skill_Effect.
        /// </summary>
        private void UpdateSkill()
        {
            if (this._skill_timer > 0)
            {
                this._skill_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }

            foreach (var target in this._attack_target_list)
            {
                float _dist = Mathf.Abs(target.transform.position.x - transform.position.x);
                float _dist_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                // Horizontal 6–12, vertical below 3. Cooldown 10 × 0.8–1.2, so 8–12 seconds.
                if (_dist > 6 && _dist < 12 && _dist_y < 3f)
                {
                    this.FlushAttackCD();
                    this._skill_timer = this._skill_interval * UnityEngine.Random.Range(0.8f, 1.2f);

                    this.TurnToTransform(target.transform);
                    this._monsterAnim.skill();
                    this._standerMonsterAnim.skill();
                    this._skill_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Sends the position of the target that UpdateSkill stored to every client, by the boss's
        /// view ID, so the effect spawns at the same point everywhere. It relies on _skill_target
        /// having been set by UpdateSkill.
        /// </summary>
        private void AnimEvt_Skill_Effect()
        {
            DDSystem.FuncRpcVector3 Skill_Effect_Delegate = new DDSystem.FuncRpcVector3(this.Skill_Effect_Delegate);
            DDSystem.Instance.CallRpcByViewID(RpcTarget.All, Skill_Effect_Delegate, this.photonView.ViewID, this._skill_target.position);
        }
        /// <summary>
        /// Runs on each client when the RPC arrives and starts the effect coroutine there with the
        /// position it received.
        /// </summary>
        private void Skill_Effect_Delegate(Vector3 pos)
        {
            this.StartCoroutine(this.AnimEvt_Skill_Effect_Process(pos));
        }
        /// <summary>
        /// Right now the coroutine only waits one frame.
        /// </summary>
        private IEnumerator AnimEvt_Skill_Effect_Process(Vector3 pos)
        {
            yield return null;
        }

        /// <summary>
        /// Closest-range chooser: horizontal 0.5–2, vertical below 0.3, cooldown 6 × 0.8–1.2.
        /// </summary>
        private void UpdateSkillA()
        {
            if (this._skillA_timer > 0)
            {
                this._skillA_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }


            foreach (var target in this._attack_target_list)
            {
                float _dist = Mathf.Abs(target.transform.position.x - transform.position.x);
                float _dist_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                if (_dist > 0.5f && _dist < 2f && _dist_y < 0.3f)
                {
                    this.FlushAttackCD();
                    this._skillA_timer = this._skillA_interval * UnityEngine.Random.Range(0.8f, 1.2f);

                    this.TurnToTransform(target.transform);
                    this._monsterAnim.skillA();
                    this._standerMonsterAnim.skillA();
                    this._skillA_target = target.transform;
                }
            }
        }

        private void AnimEvt_SkillA_Effect()
        {

        }

        /// <summary>
        /// Horizontal 6–9, vertical below 0.6. The stored target is what skillB's approach in
        /// UpdateAttackingMove steers toward.
        /// </summary>
        private void UpdateSkillB()
        {
            if (this._skillB_timer > 0)
            {
                this._skillB_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }

            foreach (var target in this._attack_target_list)
            {
                float _dist = Mathf.Abs(target.transform.position.x - transform.position.x);
                float _dist_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                if (_dist > 6 && _dist < 9 && _dist_y < 0.6f)
                {
                    this.FlushAttackCD();
                    this._skillB_timer = this._skillB_interval * UnityEngine.Random.Range(0.8f, 1.2f);

                    this.TurnToTransform(target.transform);
                    this._monsterAnim.skillB();
                    this._standerMonsterAnim.skillB();
                    this._skillB_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Horizontal 4–5.5, vertical below 0.4, shortest cooldown at 3 × 0.8–1.2, so 2.4–3.6
        /// seconds. The stored target guides skillC's approach.
        /// </summary>
        private void UpdateSkillC()
        {
            if (this._skillC_timer > 0)
            {
                this._skillC_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }

            foreach (var target in this._attack_target_list)
            {
                float _dist = Mathf.Abs(target.transform.position.x - transform.position.x);
                float _dist_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                if (_dist > 4 && _dist < 5.5f && _dist_y < 0.4f)
                {
                    this.FlushAttackCD();
                    this._skillC_timer = this._skillC_interval * UnityEngine.Random.Range(0.8f, 1.2f);

                    this.TurnToTransform(target.transform);
                    this._monsterAnim.skillC();
                    this._standerMonsterAnim.skillC();
                    this._skillC_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Lets skillC chain into a follow-up attack when a hero is still near. It does nothing
        /// once the boss is dead or flagged dead.
        /// </summary>
        private void AnimEvt_SkillC_ComboCheck()
        {
            if (!this._monster.IsAlive)
            {
                return;
            }
            if (this._isBossDead)
            {
                return;
            }


            // Looks up the hero layer with a limit of 3.5 around the boss; any result counts as a
            // chance to continue the combo.
            if (MyAI.getNearestTransform(this._ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, 3.5f) != null)
            {
                // Random.Range with ints excludes the upper bound, so 30 of the values 0–99 pick
                // attack0 (30%) and the other 70 pick attack2.
                if (UnityEngine.Random.Range(0, 100) < 30)
                {
                    this._attack0_timer = this._attack0_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    // Only the boss's own animator is cross-faded and only that attack's timer is
                    // reset. The stander is not driven here, and FlushAttackCD is not called.
                    this._monsterAnim.animator.CrossFade("attack0", 0.2f);
                    this._monster.DoAttack("attack0", false);
                }
                else
                {
                    this._attack2_timer = this._attack2_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    this._monsterAnim.animator.CrossFade("attack2", 0.3f);
                    this._monster.DoAttack("attack2", false);
                }
            }
        }

        /// <summary>
        /// Requests a turn when getDir() and the target's horizontal offset have opposite signs.
        /// For example, getDir 1 with the target 3 units to the lower x gives 1 × -3 &lt; 0, so the
        /// boss turns. An offset of 0 gives 0 and no turn.
        /// </summary>
        private void TurnToTransform(Transform target)
        {
            // 攻擊前先轉向
            if (this._monster.getDir() * (target.position.x - this.transform.position.x) < 0)
            {
                this._monster.moveHandler.needTurn = true;
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the target list from the current stage's hero layer, keeping children that have
        /// a Creature component and are alive.
        /// </summary>
        private void UpdateAttackTargetList()
        {
            if (this._reset_target_list_timer > 0)
            {
                this._reset_target_list_timer -= Time.deltaTime;
                return;
            }
            this._reset_target_list_timer = 1;//自我檢查 不用過度頻繁
            // Cleared before refilling, so heroes that died or left the layer drop out at the next
            // rebuild.
            this._attack_target_list.Clear();
            for (int i = 0; i < this._ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Creature hero = this._ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (hero != null && hero.IsAlive)
                {
                    this._attack_target_list.Add(hero);
                }
            }
        }

        #region moveHandler control
        /// <summary>
        /// Pushes the boss through moveHandler offsets while certain attack states are playing. It
        /// compares the animator's full-path hash with each named state and only moves inside each
        /// state's time window.
        /// </summary>
        private void UpdateAttackingMove()
        {
            if (this._monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
            {
                // ATK2 直線衝刺
                if (this._attack2_target != null)
                {
                    // Converts normalized progress into seconds into the clip, so the windows
                    // below are in seconds and not fractions.
                    float this_clipTime = this._monsterAnim.cur_stateInfo.normalizedTime * this._monsterAnim.cur_stateInfo.length;
                    if (this_clipTime > 0.5f && this_clipTime < 0.6f)
                    {
                        Vector3 atk2_target = this._attack2_target.position;

                        this._atk2_move_dir = (atk2_target - this.transform.position).normalized;
                        Vector2 offset_pos = atk2_target - this.transform.position;
                        // Within 2 units horizontally the dash stops adding offset, so the boss
                        // does not overrun a target that is already close. The direction field has
                        // already been updated by then.
                        if (Mathf.Abs(offset_pos.x) <= 2)
                        {
                            return;
                        }
                        if (offset_pos.magnitude < 0.1f)
                        {
                            this._atk2_move_dir = Vector2.zero;
                        }
                        // Dash speed is 5 × 3 = 15 along the unit direction. For a target straight
                        // ahead at dx 6, dy 0, offset_x is 15 and offset_y is 0 for each frame of
                        // the 0.5–0.6 s window.
                        Vector2 _align = this._atk2_move_dir * this._atk2_move_speed * 3;
                        this._monster.moveHandler.offset_x = _align.x;
                        this._monster.moveHandler.offset_y = _align.y;
                    }
                }
            }
            else if (this._monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillB"))
            {
                // skillB 目標身前攻擊
                if (this._skillB_target != null)
                {
                    float this_clipTime = this._monsterAnim.cur_stateInfo.normalizedTime * this._monsterAnim.cur_stateInfo.length;
                    // Steers during 0.217–0.8 seconds of skillB. The aim point is the target's x
                    // moved back along the facing direction, so the boss stops in front of the
                    // target rather than on it.
                    if (this_clipTime > 0.217f && this_clipTime < 0.8f)
                    {
                        Vector3 skillpos = this._skillB_target.position;
                        // A target closer than 2 units horizontally gets a larger standoff of 1.6,
                        // and a farther one gets 0.4. For example, with getDir 1 and the target at
                        // x 10, the aim is x 8.4 when close and x 9.6 when far.
                        if (Mathf.Abs(skillpos.x - this.transform.position.x) < 2)
                        {
                            skillpos.x -= this._monster.getDir() * 1.6f;

                            // Both branches send the same angle string to SetFallDownObjAngle on
                            // every client, through the boss's view ID, on each frame of the
                            // window.
                            DDSystem.FuncRpcString SetFallDownObjAngle_Delegate = new DDSystem.FuncRpcString(this._extraDamageObject.SetFallDownObjAngle);
                            DDSystem.Instance.CallRpcByViewID(RpcTarget.All, SetFallDownObjAngle_Delegate, this.photonView.ViewID, "-80_0.1");
                        }
                        else
                        {
                            skillpos.x -= this._monster.getDir() * 0.4f;
                            DDSystem.FuncRpcString SetFallDownObjAngle_Delegate = new DDSystem.FuncRpcString(this._extraDamageObject.SetFallDownObjAngle);
                            DDSystem.Instance.CallRpcByViewID(RpcTarget.All, SetFallDownObjAngle_Delegate, this.photonView.ViewID, "-80_0.1");
                        }

                        this._atk2_move_dir = (skillpos - this.transform.position).normalized;
                        Vector2 offset_pos = skillpos - this.transform.position;
                        // Inside 0.1 of the aim point the direction becomes zero, so the boss
                        // stops instead of jittering around the point.
                        if (offset_pos.magnitude < 0.1f)
                        {
                            this._atk2_move_dir = Vector2.zero;
                        }
                        // Approach speed is 5 × 1.8 = 9 per unit direction, slower than the
                        // attack2 dash.
                        Vector2 _align = this._atk2_move_dir * this._atk2_move_speed * 1.8f;
                        this._monster.moveHandler.offset_x = _align.x;
                        this._monster.moveHandler.offset_y = _align.y;
                    }
                }
            }
            else if (this._monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillC"))
            {
                // skillC 目標身前攻擊
                if (this._skillC_target != null)
                {
                    float this_clipTime = this._monsterAnim.cur_stateInfo.normalizedTime * this._monsterAnim.cur_stateInfo.length;
                    // Steers during 0.167–0.8 seconds of skillC toward a point 1.2 back from the
                    // target along the facing direction, at the same speed of 9.
                    if (this_clipTime > 0.167f && this_clipTime < 0.8f)
                    {
                        Vector3 skillpos = this._skillC_target.position;
                        skillpos.x -= this._monster.getDir() * 1.2f;

                        this._atk2_move_dir = (skillpos - this.transform.position).normalized;
                        Vector2 offset_pos = skillpos - this.transform.position;
                        if (offset_pos.magnitude < 0.1f)
                        {
                            this._atk2_move_dir = Vector2.zero;
                        }
                        Vector2 _align = this._atk2_move_dir * this._atk2_move_speed * 1.8f;
                        this._monster.moveHandler.offset_x = _align.x;
                        this._monster.moveHandler.offset_y = _align.y;
                    }
                }
            }

        }
        /// <summary>
        /// Only switches the boss into its move animation; no position is chosen here.
        /// </summary>
        private void UpdateBattleMove()
        {
            this._monsterAnim.move();
        }




        /// <summary>
        /// Makes up to 10 random tries on the point grid for a spot that is near the target but not
        /// too near, and far enough from the boss. If none passes, it returns the middle of the
        /// corner rectangle. It needs a non-empty grid, so LB must not exceed RT on either axis.
        /// </summary>
        private Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            Vector2 center_p = new Vector2((this.LB_corner.x + this.RT_corner.x) / 2, (this.LB_corner.y + this.RT_corner.y) / 2);
            for (int i = 0; i < 10; i++)
            {
                int p_index = UnityEngine.Random.Range(0, this._move_points_list.Count);
                Vector2 p = this._move_points_list[p_index];
                float _away_2_target = MyMath.DistanceYHalf(target.position, p);
                float _away_2_self = MyMath.DistanceYHalf(transform.position, p);

                var x_dist = Mathf.Abs(target.position.x - p.x);
                var y_dist = Mathf.Abs(target.position.y - p.y);

                // A point is accepted when its distance to the target is above 3 and below
                // away_2_target_max, its distance to the boss is above away_2_self_min, and it
                // lies farther from the target horizontally than vertically.
                if (_away_2_target < away_2_target_max && _away_2_target > 3 && _away_2_self > away_2_self_min && x_dist > y_dist)
                {
                    // 傳遠
                    return p;
                }
            }
            // Fallback after ten misses. For example, corners (-4,-1) and (4,1) give a center of
            // (0,0).
            Debug.Log("boss to center");
            return center_p;
        }
        #endregion //moveHandler control END
    }
}

/*
 * Drives a networked boss as a timer-driven state machine. Start caches components, builds a grid
 * of movement points between LB_corner and RT_corner, and randomizes every attack cooldown. Update
 * does nothing until DelayStartAI sets _isStartAI, which happens five seconds after PaintingEnd.
 * From then on the master client cycles Ready, Battle and Rest, and every frame it checks each
 * attack's cooldown and range. Once the sibling Athena monster dies, UpdateWeak sends an RPC that
 * swaps the animator controller, move speed and action data, and Rest then alternates with Weak
 * instead of Battle. SetSaveState and RestoreState write and read the AI fields under matching
 * string keys.
 */
using UnityEngine;
using System.Collections;

namespace Solvenex
{
    /// <summary>
    /// Boss AI built on BossAI. It keeps its own state and cooldown timers and drives the sibling
    /// Monster, MonsterAnim and move handler components.
    /// </summary>
    public class AI_Boss_GBA_Adventurer : BossAI
    {
        /// <summary>
        /// Start overwrites this with a lookup among the parent's children, so the inspector value
        /// is replaced. Update needs it to be non-null, because the Athena's death is what triggers
        /// phase 2.
        /// </summary>
        [SerializeField]
        private AI_Boss_GBA_Athena m_athena;
        [SerializeField]
        private AI_Boss_GBA_BloodWolf m_bloodwolf;
        /// <summary>
        /// Assigned to the "die" state when the AI starts, so a death before that point still uses
        /// the controller's own die clip.
        /// </summary>
        [SerializeField]
        private AnimationClip m_dieAnimation;
        /// <summary>
        /// Replaces the "die" clip one second after BossDie, after the first death clip has had
        /// time to play.
        /// </summary>
        [SerializeField]
        private AnimationClip m_dieLoopAnimation;
        /// <summary>
        /// Only this object's Animator controller is used. It is the controller installed for phase
        /// 2, and UpdateWeak also compares against it to tell whether the swap has already
        /// happened.
        /// </summary>
        [SerializeField]
        private GameObject m_change_object;
        /// <summary>
        /// Applied to Monster.MoveSpeed at the very start of the phase-2 transition, before the
        /// half-second wait.
        /// </summary>
        [SerializeField]
        private float moveSpeedPhase2;
        /// <summary>
        /// Handed to Monster.SetActionDatas half a second into the phase-2 transition.
        /// </summary>
        [SerializeField]
        private System.Collections.Generic.List<MonsterData.ActionData> actionsPhase2;
        /// <summary>
        /// Optional effect shown over the body after death; SetDizzy does nothing when it is null.
        /// </summary>
        [SerializeField]
        private GameObject dizzy_prefab;
        private DDSystem _ddSystem;
        private Monster _monster;
        private MonsterAnim _monsterAnim;
        private BodyCollideDetector _bodyCollideDetector;
        private Extra_DamageObject _extraDamageObject;
        private DamageInfo _damageInfo;
        private Animator _animator;
        //metods
        protected override void Start()
        {
            base.Start();
            // Needs a scene object named "system" that carries a DDSystem. Hero lists, camera
            // shake and stage layers are all reached through it.
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            _monster = this.GetComponent<Monster>();
            _monsterAnim = this.GetComponent<MonsterAnim>();
            // The child "noumenon" and its child "damageObject" must exist. SetDizzy also looks up
            // "noumenon" again by name.
            _bodyCollideDetector = this.transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            _extraDamageObject = this.GetComponent<Extra_DamageObject>();
            _damageInfo = this.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            _monsterAnim.unactivated();
            _animator = this.GetComponent<Animator>();
            // The controller and its clips are cached here because ChangeAnimClipWhenStart and
            // ChangeAnimClipWhenDie check these fields.
            ac = _animator.runtimeAnimatorController;
            tAnimationClips = ac.animationClips;
            // Phase 1 deals half damage. ChangeToPhase2_Process divides by 0.5, which restores the
            // original value; for example 1.0 becomes 0.5 here and 1.0 again in phase 2.
            _monster.damage_factor *= 0.5f;

            {// AI属性初始化
                // One point per whole unit step from LB_corner up to RT_corner, inclusive. For
                // example LB (0,0) and RT (3,1.5) give x 0,1,2,3 and y 0,1, which is 8 points. If
                // LB is greater than RT on either axis the list stays empty.
                _move_points_list = new System.Collections.Generic.List<Vector2>();
                for (float x = LB_corner.x; x <= RT_corner.x; ++x)
                {
                    for (float y = LB_corner.y; y <= RT_corner.y; ++y)
                    {
                        _move_points_list.Add(new Vector2(x, y));
                    }
                }
                _attack_target_list = new System.Collections.Generic.List<Creature>();
                // Base cooldowns in seconds. Each attack multiplies its own value by a random
                // factor when it fires.
                _attack0_interval = 4f;
                _attack1_interval = 7f;
                _attack2_interval = 3f;
                _attack3_interval = 4f;
                _weak_attack0_interval = 6f;
                _weak_attack1_interval = 4f;
                _weak_attack2_interval = 6f;
                // The first cooldowns are spread randomly between zero and the interval, so the
                // first attacks do not all become ready on the same frame.
                _attack0_timer = UnityEngine.Random.Range(0f, _attack0_interval);
                _attack1_timer = UnityEngine.Random.Range(0f, _attack1_interval);
                _attack2_timer = UnityEngine.Random.Range(0f, _attack2_interval);
                _attack3_timer = UnityEngine.Random.Range(0f, _attack3_interval);
                _weak_attack0_timer = UnityEngine.Random.Range(0f, _weak_attack0_interval);
                _weak_attack1_timer = UnityEngine.Random.Range(0f, _weak_attack1_interval);
                _weak_attack2_timer = UnityEngine.Random.Range(0f, _weak_attack2_interval);
            }

            // The boss and its siblings must share a parent for these lookups to find them.
            m_athena = transform.parent.GetComponentInChildren<AI_Boss_GBA_Athena>();
            m_bloodwolf = transform.parent.GetComponentInChildren<AI_Boss_GBA_BloodWolf>();
            Start_HotFix();
        }

        private void Start_HotFix()
        {
        }

        /// <summary>
        /// Set by DelayStartAI and saved by SetSaveState. Until it is true, Update returns
        /// immediately.
        /// </summary>
        bool _isStartAI = false;
        /// <summary>
        /// Latches after the first frame that sees the monster dead, so the death clean-up below
        /// runs only once.
        /// </summary>
        bool _isBossDead = false;
        private void Update()
        {
            if (_isStartAI == false)
            {
                return;
            }
            if (photonView.isActived == false)
            {
                return;
            }
            if (_isBossDead == true)
            {
                return;
            }
            // This check runs before the master-client check, so every client does the clean-up
            // itself: the collide detector is disabled after a 5-second delay, the shadow collider
            // is turned off, and each hero has its facing direction reset.
            if (_monster.IsAlive == false)
            {
                _isBossDead = true;
                OthersOut_MoveCollideDetector othersOut_MoveCollideDetector = GetComponentInChildren<OthersOut_MoveCollideDetector>();
                if (othersOut_MoveCollideDetector != null)
                {
                    othersOut_MoveCollideDetector.DisableDelay(5f);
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
            // Decisions, movement and attacks run only on the master client. The phase change
            // reaches all clients through the RPC sent by UpdateWeak.
            if (Photon.Pun.PhotonNetwork.IsMasterClient == false)
            {
                return;
            }
            // delay_ai_timer is counted down here and pauses the whole AI. When it runs out, the
            // monster's direction is reset once before normal updates resume on the next frame.
            if (delay_ai_timer > 0f)
            {
                delay_ai_timer -= Time.deltaTime;
                if (delay_ai_timer <= 0f)
                {
                    _monster.moveHandler.needResetDir = true;
                }
                return;
            }
            if (_ddSystem.isHerosDie() == true)
            {
                return;
            }
            // While still in phase 1, the Athena's death forces Rest and starts the phase change.
            // UpdateWeak sets _isPhase2 on the master, so this normally fires only once.
            if (_isPhase2 == false && m_athena.GetComponent<Monster>().IsAlive == false)
            {
                _state = GBA_Adventurer_State.Rest;
                UpdateWeak();
            }
            switch (_state)
            {
                // Engages when any hero is within 30 units horizontally, or when the boss has
                // already lost HP. The break only leaves the foreach, so the HP check still runs;
                // both paths set Battle with a 3–10 s timer.
                case GBA_Adventurer_State.Ready: {
                    foreach (Hero hero in _ddSystem.heros)
                    {
                        if (Mathf.Abs(hero.transform.position.x - this.transform.position.x) < 30f)
                        {
                            _state = GBA_Adventurer_State.Battle;
                            _state_timer = UnityEngine.Random.Range(3f, 10f);
                            break;
                        }
                    }
                    if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
                    {
                        _state = GBA_Adventurer_State.Battle;
                        _state_timer = UnityEngine.Random.Range(3f, 10f);
                    }
                } Update_Ready_HotFix(); break;
                // Idle plays, but attacks are still checked every frame, so a hero in range can
                // still be struck while the boss rests.
                case GBA_Adventurer_State.Rest: {
                    _monsterAnim.idle();
                    UpdateAttack0();
                    UpdateAttack1();
                    UpdateAttack2();
                    UpdateAttack3();
                    Update_Rest_HotFix();
                    // 条件状态变换
                    if (_monsterAnim.isNotInState("die"))
                    {
                        _state_timer -= Time.deltaTime;
                        if (_state_timer < 0f)
                        {
                            _state_timer = UnityEngine.Random.Range(3f, 10f);
                            if (_isPhase2)
                            {
                                _state = GBA_Adventurer_State.Weak;
                            }
                            else
                            {
                                _state = GBA_Adventurer_State.Battle;
                            }
                        }
                    }
                } break;
                // Moves and attacks until the timer, set on entering Battle, runs out. It then
                // rests for 0.5–2 s.
                case GBA_Adventurer_State.Battle: {
                    UpdateBattleMove();
                    UpdateAttack0();
                    UpdateAttack1();
                    UpdateAttack2();
                    UpdateAttack3();
                    Update_Battle_HotFix();
                    // 条件状态变换
                    _state_timer -= Time.deltaTime;
                    if (_state_timer < 0f)
                    {
                        _state = GBA_Adventurer_State.Rest;
                        _state_timer = UnityEngine.Random.Range(0.5f, 2f);
                    }
                } break;
                // Phase-2 counterpart of Battle: the same movement with the weak attack set, then
                // Rest for 0.5–2 s.
                case GBA_Adventurer_State.Weak: {
                    UpdateBattleMove();
                    UpdateWeakAttack0();
                    UpdateWeakAttack1();
                    UpdateWeakAttack2();
                    Update_Weak_HotFix();
                    // 条件状态变换
                    _state_timer -= Time.deltaTime;
                    if (_state_timer < 0f)
                    {
                        _state = GBA_Adventurer_State.Rest;
                        _state_timer = UnityEngine.Random.Range(0.5f, 2f);
                    }
                } break;
            }
            {// 无条件攻击状态
                // These run every frame whatever the state: the target list refreshes on its own 1
                // s timer, and the attack1 dash moves the boss only while that animation is
                // playing.
                UpdateAttackTargetList();
                UpdateAttackingMove();
            }
            Update_GBA_Link();
            Update_GBA_Link_With_Athena();
            Update_GBA_Link_With_BloodWolf();
            Update_HotFix();
            Update_HotFix_0();
            Update_HotFix_1();
            Update_HotFix_2();
            Update_HotFix_3();
            Update_HotFix_4();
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

        private void Update_Weak_HotFix()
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

        private bool _isHadStartAnim;
        /// <summary>
        /// Recording that StartAnim ran lets StopPainting tell whether the entrance effects still
        /// need to play.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            _isHadStartAnim = true;
            // The coroutine is started by name, which Unity requires for StopPainting's
            // StopCoroutine with the same string to stop it.
            StartCoroutine("StartAnimProcess");
        }

        /// <summary>
        /// Plays the birth animation, then shakes the camera and joystick half a second later.
        /// </summary>
        private IEnumerator StartAnimProcess()
        {
            _monsterAnim.born();
            yield return new WaitForSeconds(0.5f);
            _ddSystem.camCtrl.Shake(0.5f, 0.05f);
            _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
            yield break;
        }

        /// <summary>
        /// Cancels any pending entrance coroutine. If StartAnim never ran, it plays the birth
        /// animation and shakes at once with no delay. If it did run and is stopped before 0.5 s,
        /// the shakes are skipped.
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

        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            StartCoroutine(DelayStartAI());
        }

        private IEnumerator DelayStartAI()
        {
            yield return new WaitForSeconds(5f);
            _isStartAI = true;
            _monsterAnim.ChangeStateClip("die", m_dieAnimation);
            yield break;
        }

        /// <summary>
        /// Runs the base death handling and the monster's die, then swaps in the looping death clip
        /// and the dizzy effect one second later.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();
            _monster.die();
            StartCoroutine(ChangeBossDieLoopAnim());
        }

        private IEnumerator ChangeBossDieLoopAnim()
        {
            yield return new WaitForSeconds(1f);
            _monsterAnim.ChangeStateClip("die", m_dieLoopAnimation);
            // 眩晕
            SetDizzy();
            yield break;
        }

        /// <summary>
        /// Local offset and scale of the dizzy effect relative to the "noumenon" child.
        /// </summary>
        private Vector3 dizzy_offset = new Vector3(-0.523f, -0.46f, 0);
        private Vector3 dizzy_scale = new Vector3(0.72f, 0.72f, 0.72f);
        /// <summary>
        /// Creates a new instance under "noumenon" on each call. It does nothing if the prefab is
        /// unset or the child is missing.
        /// </summary>
        private void SetDizzy()
        {
            if (dizzy_prefab != null)
            {
                Transform noumenon = this.transform.Find("noumenon");
                if (noumenon == null)
                {
                    return;
                }
                Transform _dizzy_t = GameObject.Instantiate(dizzy_prefab).transform;
                // Setting the parent keeps the world position, so the local position and scale are
                // assigned afterwards to place the effect relative to the body.
                _dizzy_t.parent = noumenon;
                _dizzy_t.localPosition = dizzy_offset;
                _dizzy_t.localScale = dizzy_scale;
            }
        }

        RuntimeAnimatorController ac;
        AnimationClip[] tAnimationClips;
        private void ChangeAnimClipWhenStart()
        {
            if (tAnimationClips == null || tAnimationClips.Length == 0)
            {
                return;
            }
            if (ac.name == "Lv2_adventurerGBA")
            {
                foreach (AnimationClip tAnimationClip in tAnimationClips)
                {
                    if (tAnimationClip.name == " ")
                    {
                    }
                }
                return;
            }
            if (ac.name == "adventurerGBA")
            {
                foreach (AnimationClip tAnimationClip in tAnimationClips)
                {
                    if (tAnimationClip.name == " ")
                    {
                    }
                }
                return;
            }
        }

        private void ChangeAnimClipWhenDie()
        {
            if (tAnimationClips != null && tAnimationClips.Length != 0)
            {
            }
        }

        /// <summary>
        /// The states are saved as ints: Ready 0, Rest 1, Battle 2, Weak 3. None is -1 and no case
        /// in Update handles it.
        /// </summary>
        protected enum GBA_Adventurer_State
        {
            None = -1, Ready, Rest, Battle, Weak
        }

        private GBA_Adventurer_State _state = GBA_Adventurer_State.Ready;
        /// <summary>
        /// Seconds left in the current Rest, Battle or Weak state. FlushAttackCD raises it to at
        /// least 1 after each attack.
        /// </summary>
        private float _state_timer;
        private float _attack0_timer;
        private float _attack0_interval;
        private Transform _attack0_target;
        private float _attack1_timer;
        private float _attack1_interval;
        private Transform _attack1_target;
        private float _attack2_timer;
        private float _attack2_interval;
        private Transform _attack2_target;
        private float _attack3_timer;
        private float _attack3_interval;
        private Transform _attack3_target;
        private bool _isPhase2;
        private float _weak_attack0_timer;
        private float _weak_attack0_interval;
        private Transform _weak_attack0_target;
        private float _weak_attack1_timer;
        private float _weak_attack1_interval;
        private Transform _weak_attack1_target;
        private float _weak_attack2_timer;
        private float _weak_attack2_interval;
        private Transform _weak_attack2_target;
        private float _weak_attack3_timer;
        private float _weak_attack3_interval;
        private Transform _weak_attack3_target;
        /// <summary>
        /// Counts down to the next rebuild of _attack_target_list. It starts at zero, so the first
        /// call builds the list at once.
        /// </summary>
        private float _reset_target_list_timer;
        private System.Collections.Generic.List<Vector2> _move_points_list;
        private System.Collections.Generic.List<Creature> _attack_target_list;
        /// <summary>
        /// Dash direction during attack1. It is re-aimed early in the dash and then kept fixed.
        /// </summary>
        private Vector2 _atk1_move_dir;
        private float _atk1_move_speed = 10f;
        private bool _magic_loopOnce;
        private bool _sync_dash_info_flag;
        /// <summary>
        /// World-space arena bounds. The movement grid is built from them once in Start, and
        /// getSuitMoveP falls back to their midpoint.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;
        /// <summary>
        /// Shared attack pattern: count the cooldown down, wait until the animator allows an
        /// attack, pick a random live target, and fire only if it is in range. Failing the range
        /// check leaves the timer at zero, so the next frame retries with a new random pick.
        /// </summary>
        private void UpdateAttack0()
        {
            if (_attack0_timer > 0f)
            {
                _attack0_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false)
            {
                return;
            }
            // The int overload of Random.Range excludes the upper bound, so the index is always
            // below Count.
            int target_index = UnityEngine.Random.Range(0, _attack_target_list.Count);
            Creature target = _attack_target_list[target_index];
            if (target == null||target.IsAlive==false)
            {
                return;
            }
            float dx = Mathf.Abs(target.transform.position.x - this.transform.position.x);
            float dy = Mathf.Abs(target.transform.position.y - this.transform.position.y);
            // Mid-range, almost level with the boss. For example dx 2.5 and dy 0.2 fires, while dx
            // 0.5 is too close.
            if (dx > 1f && dx < 4f && dy < 0.4f)
            {
                {
                    // Flushing first raises every other cooldown and the state timer to at least 1
                    // s. The line after it then gives this attack its full cooldown: 4 × 0.8–1.2
                    // gives 3.2–4.8 s.
                    FlushAttackCD();
                    _attack0_timer = _attack0_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                }
                TurnToTransform(target.transform);
                _monsterAnim.attack0();
                _attack0_target = target.transform;
            }
        }

        /// <summary>
        /// Longer reach: dx between 3 and 6 with a loose vertical limit of 4. The cooldown is 7 ×
        /// 1–1.5, which is 7–10.5 s. The stored target is what UpdateAttackingMove dashes toward.
        /// </summary>
        private void UpdateAttack1()
        {
            if (_attack1_timer > 0f)
            {
                _attack1_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false)
            {
                return;
            }
            int target_index = UnityEngine.Random.Range(0, _attack_target_list.Count);
            Creature target = _attack_target_list[target_index];
            if (target == null || target.IsAlive == false)
            {
                return;
            }
            float dx = Mathf.Abs(target.transform.position.x - this.transform.position.x);
            float dy = Mathf.Abs(target.transform.position.y - this.transform.position.y);
            if (dx > 3f && dx < 6f && dy < 4f)
            {
                {
                    FlushAttackCD();
                    _attack1_timer = _attack1_interval * UnityEngine.Random.Range(1f, 1.5f);
                }
                TurnToTransform(target.transform);
                _monsterAnim.attack1();
                _attack1_target = target.transform;
            }
        }

        /// <summary>
        /// Checks targets in list order instead of picking one at random. Any target offset
        /// horizontally by less than 5 and vertically by less than 2 qualifies. The cooldown is
        /// 2.4–3.6 s.
        /// </summary>
        private void UpdateAttack2()
        {
            if (_attack2_timer > 0f)
            {
                _attack2_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false)
            {
                return;
            }
            foreach (Creature target in _attack_target_list)
            {
                float dx = Mathf.Abs(target.transform.position.x - this.transform.position.x);
                float dy = Mathf.Abs(target.transform.position.y - this.transform.position.y);
                if (dx > 0f && dx < 5f && dy < 2f)
                {
                    {
                        FlushAttackCD();
                        _attack2_timer = _attack2_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    }
                    TurnToTransform(target.transform);
                    _monsterAnim.attack2();
                    _attack2_target = target.transform;
                }
            }
        }

        [OPS.Obfuscator.Attribute.DoNotRename]
        private void AnimEvtSkillAfterAttack2()
        {
            if (_monster.IsAlive == false)
            {
                return;
            }
            if (_isBossDead == true)
            {
                return;
            }
            Transform target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, 3.5f);
            if (target != null)
            {
                // Random.Range(0, 100) returns 0 to 99, so values below 60 give a 60% chance of
                // attack0 and the rest a 40% chance of attack3. Each branch resets only its own
                // cooldown.
                int rand_index = UnityEngine.Random.Range(0, 100);
                if (rand_index < 60)
                {
                    _attack0_timer = _attack0_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    // CrossFade with DoAttack starts the attack directly and skips the isCanAtk
                    // check used by the Update attacks.
                    _monsterAnim.animator.CrossFade("attack0", 0.1f);
                    _monster.DoAttack("attack0", false);
                }
                else
                {
                    _attack3_timer = _attack3_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    _monsterAnim.animator.CrossFade("attack3", 0.1f);
                    _monster.DoAttack("attack3", false);
                }
            }
        }

        /// <summary>
        /// Close range, almost level: dx between 1 and 2.5 and dy below 0.4. The cooldown is 4 ×
        /// 0.8–1.2, which is 3.2–4.8 s.
        /// </summary>
        private void UpdateAttack3()
        {
            if (_attack3_timer > 0f)
            {
                _attack3_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false)
            {
                return;
            }
            foreach (Creature target in _attack_target_list)
            {
                float dx = Mathf.Abs(target.transform.position.x - this.transform.position.x);
                float dy = Mathf.Abs(target.transform.position.y - this.transform.position.y);
                if (dx > 1f && dx < 2.5f && dy < 0.4f)
                {
                    {
                        FlushAttackCD();
                        _attack3_timer = _attack3_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    }
                    TurnToTransform(target.transform);
                    _monsterAnim.attack3();
                    _attack3_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Runs on the master only. If the phase-2 controller is already installed, it returns
        /// without setting _isPhase2. Otherwise it sets the flag and sends the RPC to all clients,
        /// including this one.
        /// </summary>
        private void UpdateWeak()
        {
            if (_animator.runtimeAnimatorController == m_change_object.GetComponent<Animator>().runtimeAnimatorController)
            {
                return;
            }
            _isPhase2 = true;
            DDSystem.FuncRpcVoid ob = new DDSystem.FuncRpcVoid(RpcChangeToPhase2);
            DDSystem.Instance.CallRpcByViewID(Photon.Pun.RpcTarget.All, ob, base.photonView.ViewID);
        }

        /// <summary>
        /// The RPC entry point on every client. It starts the transition as a coroutine so the
        /// half-second wait can happen.
        /// </summary>
        private void RpcChangeToPhase2()
        {
            StartCoroutine(ChangeToPhase2_Process());
        }

        /// <summary>
        /// The controller, birth animation and speed change take effect at once. After 0.5 s the
        /// damage factor is restored and the phase-2 action data is installed.
        /// </summary>
        private IEnumerator ChangeToPhase2_Process()
        {
            _animator.runtimeAnimatorController = m_change_object.GetComponent<Animator>().runtimeAnimatorController;
            _monsterAnim.born();
            _monster.MoveSpeed = moveSpeedPhase2;
            yield return new WaitForSeconds(0.5f);
            _monster.damage_factor /= 0.5f;
            _monster.SetActionDatas(actionsPhase2);
            // Forces idle on layer 0 from time 0, and Update(0f) applies it immediately so the new
            // controller does not show its default state for a frame.
            _monsterAnim.animator.Play("idle", 0, 0f);
            _monsterAnim.animator.Update(0f);
            yield return null;
            yield break;
        }

        /// <summary>
        /// Phase-2 melee: dx between 1 and 3 and dy below 0.6. The cooldown is 6 × 0.8–1.2, which
        /// is 4.8–7.2 s.
        /// </summary>
        private void UpdateWeakAttack0()
        {
            if (_weak_attack0_timer > 0f)
            {
                _weak_attack0_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false)
            {
                return;
            }
            int target_index = UnityEngine.Random.Range(0, _attack_target_list.Count);
            Creature target = _attack_target_list[target_index];
            if (target == null || target.IsAlive == false)
            {
                return;
            }
            float dx = Mathf.Abs(target.transform.position.x - this.transform.position.x);
            float dy = Mathf.Abs(target.transform.position.y - this.transform.position.y);
            if (dx > 1f && dx < 3f && dy < 0.4f)
            {
                {
                    FlushAttackCD();
                    _weak_attack0_timer = _weak_attack0_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                }
                TurnToTransform(target.transform);
                _monsterAnim.attack0();
                _weak_attack0_target = target.transform;
            }
        }

        /// <summary>
        /// dx between 1 and 5 and dy below 0.6. The long multiplier gives 4 × 2–2.5, which is 8–10
        /// s between uses.
        /// </summary>
        private void UpdateWeakAttack1()
        {
            if (_weak_attack1_timer > 0f)
            {
                _weak_attack1_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false)
            {
                return;
            }
            int target_index = UnityEngine.Random.Range(0, _attack_target_list.Count);
            Creature target = _attack_target_list[target_index];
            if (target == null || target.IsAlive == false)
            {
                return;
            }
            float dx = Mathf.Abs(target.transform.position.x - this.transform.position.x);
            float dy = Mathf.Abs(target.transform.position.y - this.transform.position.y);
            if (dx > 1f && dx < 5f && dy < 0.6f)
            {
                {
                    FlushAttackCD();
                    _weak_attack1_timer = _weak_attack1_interval * UnityEngine.Random.Range(2f, 2.5f);
                }
                TurnToTransform(target.transform);
                _monsterAnim.attack1();
            }
        }

        /// <summary>
        /// Scans targets in list order like UpdateAttack2. dx between 1 and 4 and dy below 0.6. The
        /// cooldown is 6 × 2–2.5, which is 12–15 s.
        /// </summary>
        private void UpdateWeakAttack2()
        {
            if (_weak_attack2_timer > 0f)
            {
                _weak_attack2_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false)
            {
                return;
            }
            foreach (Creature target in _attack_target_list)
            {
                float dx = Mathf.Abs(target.transform.position.x - this.transform.position.x);
                float dy = Mathf.Abs(target.transform.position.y - this.transform.position.y);
                if (dx > 1f && dx < 4f && dy < 0.6f)
                {
                    {
                        FlushAttackCD();
                        _weak_attack2_timer = _weak_attack2_interval * UnityEngine.Random.Range(2f, 2.5f);
                    }
                    TurnToTransform(target.transform);
                    _monsterAnim.attack2();
                    _weak_attack2_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Random-target check with dx between 2 and 5.5 and dy below 1.2. The cooldown is its
        /// interval times 0.8–1.2.
        /// </summary>
        private void UpdateWeakAttack3()
        {
            if (_weak_attack3_timer > 0f)
            {
                _weak_attack3_timer -= Time.deltaTime;
                return;
            }
            if (_monsterAnim.isCanAtk() == false)
            {
                return;
            }
            int target_index = UnityEngine.Random.Range(0, _attack_target_list.Count);
            Creature target = _attack_target_list[target_index];
            if (target == null || target.IsAlive == false)
            {
                return;
            }
            float dx = Mathf.Abs(target.transform.position.x - this.transform.position.x);
            float dy = Mathf.Abs(target.transform.position.y - this.transform.position.y);
            if (dx > 2f && dx < 5.5f && dy < 1.2f)
            {
                {
                    FlushAttackCD();
                    _weak_attack3_timer = _weak_attack3_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                }
                TurnToTransform(target.transform);
                _monsterAnim.attack3();
                _weak_attack3_target = target.transform;
            }
        }

        private void Update_GBA_Link()
        {
        }

        private void Update_GBA_Link_With_Athena()
        {
        }

        private void Update_GBA_Link_With_BloodWolf()
        {
        }

        /// <summary>
        /// A negative product means the target lies on the side opposite getDir. For example, with
        /// getDir 1 and the target 2 units to the left, 1 × -2 &lt; 0 sets needTurn.
        /// </summary>
        private void TurnToTransform(Transform target)
        {
            if (_monster.getDir() * (target.position.x - this.transform.position.x) < 0f)
            {
                _monster.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// Rebuilt at most once per second from the hero layer's children, keeping only live
        /// Creatures. Between rebuilds an entry may die, which is why the random-pick attacks check
        /// IsAlive.
        /// </summary>
        private void UpdateAttackTargetList()
        {
            if (_reset_target_list_timer > 0f)
            {
                _reset_target_list_timer -= Time.deltaTime;
                return;
            }
            else
            {
                _reset_target_list_timer = 1f;
            }
            _attack_target_list.Clear();
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Creature c = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (c != null && c.IsAlive == true)
                {
                    _attack_target_list.Add(c);
                }
            }
        }

        /// <summary>
        /// In phase 1 only, this dashes toward the stored attack1 target during a fixed window of
        /// the attack1 clip. Phase 2 never moves here.
        /// </summary>
        private void UpdateAttackingMove()
        {
            if (_isPhase2 == false)
            {// 一阶段动态，跟踪移动
                if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
                {
                    if (_attack1_target != null)
                    {
                        // Elapsed clip time in seconds. For example normalizedTime 0.3 on a 1 s
                        // clip gives 0.3 s, which is inside the 0.231–0.604 dash window.
                        float attack_processtime = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                        float attack_move_time_min = 0.231f;
                        float attack_move_time_max = 0.604f;
                        if (attack_processtime > attack_move_time_min && attack_processtime < attack_move_time_max)
                        {
                            Vector3 dash_target_pos = _attack1_target.position;
                            // The aim point sits 0.7 units short of the target on the side the
                            // boss faces, so the dash stops in front of the target instead of on
                            // it.
                            dash_target_pos.x -= _monster.getDir() * 0.7f;
                            // The direction keeps tracking the target until 0.4 s and is then
                            // locked for the rest of the window.
                            if (attack_processtime < 0.4f)
                            {
                                _atk1_move_dir = (dash_target_pos - this.transform.position).normalized;
                            }
                            Vector2 vector_target_to_self = dash_target_pos - this.transform.position;
                            // Within 0.1 units of the aim point, the dash stops. The zero
                            // direction stays stored for the rest of the window.
                            if (vector_target_to_self.magnitude < 0.1f)
                            {
                                _atk1_move_dir = Vector2.zero;
                            }
                            Vector2 move_offset = _atk1_move_dir * _atk1_move_speed;
                            _monster.moveHandler.offset_x = move_offset.x;
                            _monster.moveHandler.offset_y = move_offset.y;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises every cooldown, including the phase-2 ones, and the state timer to at least 1 s.
        /// Larger values are left alone: 0.2 becomes 1, but 5 stays 5. This keeps about a
        /// one-second gap after any attack before another can start.
        /// </summary>
        private void FlushAttackCD()
        {
            {
                if (_attack0_timer < 1f)
                {
                    _attack0_timer = 1f;
                }
            }
            {
                if (_attack1_timer < 1f)
                {
                    _attack1_timer = 1f;
                }
            }
            {
                if (_attack2_timer < 1f)
                {
                    _attack2_timer = 1f;
                }
            }
            {
                if (_attack3_timer < 1f)
                {
                    _attack3_timer = 1f;
                }
            }
            {
                if (_weak_attack0_timer < 1f)
                {
                    _weak_attack0_timer = 1f;
                }
            }
            {
                if (_weak_attack1_timer < 1f)
                {
                    _weak_attack1_timer = 1f;
                }
            }
            {
                if (_weak_attack2_timer < 1f)
                {
                    _weak_attack2_timer = 1f;
                }
            }
            {
                if (_weak_attack3_timer < 1f)
                {
                    _weak_attack3_timer = 1f;
                }
            }
            // 硬直状态
            if (_state_timer < 1f)
            {// 疑难杂症，无法自动恢复，强硬兜底
                _state_timer = 1f;
            }
        }

        /// <summary>
        /// Seconds until SelectTarget reconsiders the movement target.
        /// </summary>
        private float reset_move_target_timer = 0;
        private Vector2 move_2_p;
        private UnityEngine.Transform move_target = null;
        /// <summary>
        /// When true, UpdateBattleMove picks a new grid point and switches into MoveToP mode.
        /// </summary>
        private bool isNeedResetMoveP = true;
        private bool isMoveToP = false;
        private bool isMoveAway = false;
        private float moveAway_timer = 0f;
        /// <summary>
        /// Chooses a movement mode each frame after refreshing the target. MoveToP takes priority,
        /// then MoveAway, then the default approach in NotMoveAway. Nothing moves unless
        /// MonsterAnim.move() returns true.
        /// </summary>
        private void UpdateBattleMove()
        {
            // 获取移动目标
            SelectTarget();
            if (isNeedResetMoveP == true)
            {
                isNeedResetMoveP = false;
                isMoveToP = true;
                // The point must lie within 8 units of the target and more than 4 from the boss.
                move_2_p = getSuitMoveP(move_target, 8f, 4f);
            }
            // 开始移动
            if (_monsterAnim.move())
            {
                if (isMoveToP == true)
                {
                    MoveToP();
                }
                else if (isMoveAway == true)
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
        /// The vertical offset is weighted ×4 before normalizing, so vertical lining-up dominates.
        /// For example an offset of (4, 0.5) becomes (4, 2) before scaling to 1.2× move speed. The
        /// mode ends within 0.2 of the point.
        /// </summary>
        private void MoveToP()
        {
            Vector2 move_vec = move_2_p - (Vector2)transform.position;
            move_vec.y *= 4f;
            move_vec = move_vec.normalized * _monster.MoveSpeed * 1.2f;
            _monster.moveHandler.offset_x = move_vec.x;
            _monster.moveHandler.offset_y = move_vec.y;
            if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
            {// 算一下转向
                _monster.moveHandler.needTurn = true;
            }
            if (MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
            {
                isMoveToP = false;
            }
        }

        /// <summary>
        /// The horizontal offset is mirrored but the vertical one is not. The boss backs away
        /// horizontally while closing vertically, at 1.3× speed, and keeps facing the target. For
        /// example a target at (+3, +1) gives (-3, 3).
        /// </summary>
        private void MoveAway()
        {
            Vector2 move_vec = move_target.position - transform.position;
            move_vec.x *= -1f;
            move_vec.y *= 3f;
            move_vec = move_vec.normalized * _monster.MoveSpeed * 1.3f;
            _monster.moveHandler.offset_x = move_vec.x;
            _monster.moveHandler.offset_y = move_vec.y;
            if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0f)
            {// 算一下转向
                _monster.moveHandler.needTurn = true;
            }
            moveAway_timer -= Time.deltaTime;
            // When the retreat ends the state becomes Rest. Only a retreat during Battle also
            // resets the timer to 0.5–1.5 s; a retreat during Weak keeps the current timer.
            if (moveAway_timer < 0f)
            {
                isMoveAway = false;
                if (_state == GBA_Adventurer_State.Battle)
                {
                    _state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                }
                _state = GBA_Adventurer_State.Rest;
            }
        }

        /// <summary>
        /// Walks straight at the target at base speed with the same ×4 vertical weighting. Being
        /// within 4 units, or having a larger vertical than horizontal offset, counts as too close.
        /// </summary>
        private void NotMoveAway()
        {
            float dis = MyMath.DistanceYHalf(move_target.position, transform.position);
            float dx = Mathf.Abs(move_target.position.x - transform.position.x);
            float dy = Mathf.Abs(move_target.position.y - transform.position.y);
            Vector2 move_vec = move_target.position - transform.position;
            move_vec.y *= 4f;
            move_vec = move_vec.normalized * _monster.MoveSpeed;
            _monster.moveHandler.offset_x = move_vec.x;
            _monster.moveHandler.offset_y = move_vec.y;
            if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0f)
            {// 算一下转向
                _monster.moveHandler.needTurn = true;
            }
            if (dis < 4f || dx < dy)
            {// 太近了
                // Random.Range(0, 10) returns 0 to 9, so values 0 to 3 give a 40% chance of
                // picking a new grid point. Otherwise, 60% of the time, it retreats for 0.5–2 s.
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
        /// Every 1–2 s, or whenever there is no target, it reconsiders. A dead target is dropped
        /// and replaced by the nearest hero. A living one can be swapped for a random hero found
        /// within 6 units.
        /// </summary>
        private void SelectTarget()
        {
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0 || move_target == null)
            {// 需要更换目标
                if (reset_move_target_timer < 0 && move_target != null)
                {
                    Creature m_target = move_target.GetComponent<Creature>();
                    if (m_target != null && !m_target.IsAlive)
                    {
                        move_target = null;
                    }
                }
                reset_move_target_timer = UnityEngine.Random.Range(1f, 2f);
                if (move_target == null)
                {// 当没有目标的时候
                    move_target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, this.transform);
                }
                else
                {// 有目标的概率维持，同时要概率转火
                    Transform new_target = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, 6f);
                    if (new_target != null)
                    {
                        move_target = new_target;
                    }
                }
            }
        }

        /// <summary>
        /// Tries up to 10 random grid points. A point is accepted when its distance to the target
        /// is more than 3 and less than the maximum, its distance from the boss exceeds the
        /// minimum, and it is offset from the target more horizontally than vertically. Otherwise
        /// it falls back to the middle of the arena.
        /// </summary>
        private Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            Vector2 boundary_center = new Vector2((LB_corner.x + RT_corner.x) / 2f, (LB_corner.y + RT_corner.y) / 2f);
            for (int i = 0; i < 10; ++i)
            {
                int move_p_index = UnityEngine.Random.Range(0, _move_points_list.Count);
                Vector2 lp = _move_points_list[move_p_index];
                float dis2target = MyMath.DistanceYHalf(target.position, lp);
                float dis2self = MyMath.DistanceYHalf(this.transform.position, lp);
                float dx2target = Mathf.Abs(target.position.x - lp.x);
                float dy2target = Mathf.Abs(target.position.y - lp.y);
                // For example, with the target at (0,0) and a candidate at (5,1), dx 5 is greater
                // than dy 1. The candidate is accepted if its distance falls between 3 and 8 and
                // it is more than 4 away from the boss.
                if (dis2target < away_2_target_max && dis2target > 3f && dis2self > away_2_self_min && dx2target > dy2target)
                {
                    return lp;
                }
            }
            Debug.Log("boss to center");
            return boundary_center;
        }

        /// <summary>
        /// Each key must match the one RestoreState reads. Vector2 fields are widened to Vector3
        /// because that is the type stored.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("moveSpeedPhase2", moveSpeedPhase2);
            saveDict.SetAttribute("_isStartAI", _isStartAI);
            saveDict.SetAttribute("_isBossDead", _isBossDead);
            saveDict.SetAttribute("_state", (int)_state);
            saveDict.SetAttribute("_state_timer", _state_timer);
            saveDict.SetAttribute("_isHadStartAnim", _isHadStartAnim);
            saveDict.SetAttribute("_attack0_timer", _attack0_timer);
            saveDict.SetAttribute("_attack1_timer", _attack1_timer);
            saveDict.SetAttribute("_attack2_timer", _attack2_timer);
            saveDict.SetAttribute("_attack3_timer", _attack3_timer);
            saveDict.SetAttribute("_isPhase2", _isPhase2);
            saveDict.SetAttribute("_weak_attack0_timer", _weak_attack0_timer);
            saveDict.SetAttribute("_weak_attack1_timer", _weak_attack1_timer);
            saveDict.SetAttribute("_weak_attack2_timer", _weak_attack2_timer);
            saveDict.SetAttribute("_weak_attack3_timer", _weak_attack3_timer);
            saveDict.SetAttribute("_reset_target_list_timer", _reset_target_list_timer);
            saveDict.SetAttribute("_atk1_move_dir", (Vector3)_atk1_move_dir);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
            saveDict.SetAttribute("isNeedResetMoveP", isNeedResetMoveP);
            saveDict.SetAttribute("isMoveToP", isMoveToP);
            saveDict.SetAttribute("isMoveAway", isMoveAway);
            saveDict.SetAttribute("moveAway_timer", moveAway_timer);
        }

        /// <summary>
        /// Reads the same keys back. The state comes back as an int cast to the enum, and the
        /// stored Vector3 values lose their z when assigned to the Vector2 fields.
        /// </summary>
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("moveSpeedPhase2", out moveSpeedPhase2);
            saveDict.TryGetAttribute("_isStartAI", out _isStartAI);
            saveDict.TryGetAttribute("_isBossDead", out _isBossDead);
            int tmp;
            saveDict.TryGetAttribute("_state", out tmp);
            _state = (GBA_Adventurer_State)tmp;
            saveDict.TryGetAttribute("_state_timer", out _state_timer);
            saveDict.TryGetAttribute("_isHadStartAnim", out _isHadStartAnim);
            saveDict.TryGetAttribute("_attack0_timer", out _attack0_timer);
            saveDict.TryGetAttribute("_attack1_timer", out _attack1_timer);
            saveDict.TryGetAttribute("_attack2_timer", out _attack2_timer);
            saveDict.TryGetAttribute("_attack3_timer", out _attack3_timer);
            saveDict.TryGetAttribute("_isPhase2", out _isPhase2);
            saveDict.TryGetAttribute("_weak_attack0_timer", out _weak_attack0_timer);
            saveDict.TryGetAttribute("_weak_attack1_timer", out _weak_attack1_timer);
            saveDict.TryGetAttribute("_weak_attack2_timer", out _weak_attack2_timer);
            saveDict.TryGetAttribute("_weak_attack2_timer", out _weak_attack2_timer);
            saveDict.TryGetAttribute("_weak_attack3_timer", out _weak_attack3_timer);
            saveDict.TryGetAttribute("_reset_target_list_timer", out _reset_target_list_timer);
            Vector3 c;
            saveDict.TryGetAttribute("_atk1_move_dir", out c);
            _atk1_move_dir = c;
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            Vector3 p;
            saveDict.TryGetAttribute("move_2_p", out p);
            move_2_p = p;
            saveDict.TryGetAttribute("isNeedResetMoveP", out isNeedResetMoveP);
            saveDict.TryGetAttribute("isMoveToP", out isMoveToP);
            saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
            saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
        }
    }
}

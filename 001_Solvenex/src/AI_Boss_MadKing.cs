/*
 * Drives a boss monster through the states Ready, Rest, Battle and Rampage on the master client,
 * one frame at a time. It picks attacks through per-attack cooldown timers and distance windows to
 * living heroes. It moves the boss around a grid of arena points between two corners, and at half
 * HP it runs a two-step switch to phase two over RPC: first a die animation, then a swap of the
 * animator controller. Animation events call back into the class to spawn explosion prefabs, heal,
 * or chain a dash, and the whole AI stays idle until PaintingEnd has run and 0.5 s have passed.
 * Plain fields are written and read back by key through SetSaveState and RestoreState.
 */
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Death cleanup runs on every client, and so do the animation-event and RPC handlers that are
    /// called there. State choice, attack choice and movement run only on the master client.
    /// </summary>
    public class AI_Boss_MadKing : BossAI
    {
        /// <summary>
        /// Prefab that SummonFire creates for each small explosion. It needs a DamageInfo on the
        /// child "noumenon/damageObject" and an Animator with an "explode" state on its root.
        /// </summary>
        [SerializeField] private GameObject m_explode_effect;
        /// <summary>
        /// Larger explosion prefab, used for the hero-targeted big fire and for the impact burst
        /// under the boss. It needs the same child path and the same "explode" animator state.
        /// </summary>
        [SerializeField] private GameObject m_explode_effect_big;
        /// <summary>
        /// Only this object's Animator controller is used. Phase two copies that controller onto
        /// the boss, and UpdateRampage compares against it to see whether the swap has already
        /// happened.
        /// </summary>
        [SerializeField] private GameObject m_change_object;
        /// <summary>
        /// Particle halo turned on during the phase-two swap and off by BossDie. Its active flag is
        /// saved and restored with the rest of the state.
        /// </summary>
        [SerializeField] private GameObject _anger_halo;

        /// <summary>
        /// Speed given to the monster 2 s after the die animation that leads into phase two has
        /// finished.
        /// </summary>
        [SerializeField] private float moveSpeedPhase2;
        /// <summary>
        /// Action data handed to the monster 3 s after the controller swap, in the same step that
        /// sets damage_factor back to 1.
        /// </summary>
        [SerializeField] private List<MonsterData.ActionData> actionsPhase2;

        /// <summary>
        /// Lower-left and upper-right corners of the area the boss moves in. Start fills
        /// _move_points_list from them, and getSuitMoveP falls back to their midpoint.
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
        BossMadKingAnim _madking_anim;

        /// <summary>
        /// Set 0.5 s after PaintingEnd. Until then Update returns at once on every client.
        /// </summary>
        bool _isStartAI;
        /// <summary>
        /// Latched on the first frame the monster is found dead, so the death cleanup in Update
        /// runs only once.
        /// </summary>
        bool _isBossDead;

        List<Vector2> _move_points_list;
        List<Creature> _attack_target_list;

        /// <summary>
        /// Ready waits for a hero to come near. Rest idles between bouts. Battle uses attacks 0–3,
        /// and Rampage uses the rampage set, which Rest picks while HP is below half.
        /// </summary>
        protected enum MadKing_State
        {
            None = -1,
            Ready,
            Rest,
            Battle,
            Rampage,
        }

        /// <summary>
        /// Current state and the seconds left in it. FlushAttackCD and the move-away branch of
        /// UpdateBattleMove also write this timer.
        /// </summary>
        MadKing_State _state;
        float _state_timer;

        bool _isHadStartAnim;

        /// <summary>
        /// Each attack has three fields: a countdown, a base interval that the countdown is reset
        /// to after a random 0.8–1.2 scale, and the Transform it last aimed at. The rampage groups
        /// below work the same way.
        /// </summary>
        float _attack0_timer;
        float _attack0_interval;
        Transform _attack0_target;

        float _attack1_timer;
        float _attack1_interval;
        Transform _attack1_target;

        float _attack2_timer;
        float _attack2_interval;
        Transform _attack2_target;

        float _attack3_timer;
        float _attack3_interval;
        Transform _attack3_target;

        float _rampage_attack0_timer;
        float _rampage_attack0_interval;
        Transform _rampage_attack0_target;

        float _rampage_attack1_timer;
        float _rampage_attack1_interval;
        Transform _rampage_attack1_target;

        float _rampage_attack2_timer;
        float _rampage_attack2_interval;
        Transform _rampage_attack2_target;

        float _rampage_attack3_timer;
        float _rampage_attack3_interval;
        Transform _rampage_attack3_target;

        /// <summary>
        /// The heal skill is cast at most once, tracked by _hasCastRecovery. _isPhase2 becomes true
        /// on the master once the die animation that leads into phase two has finished.
        /// </summary>
        float _recovery_timer;
        float _recovery_interval;
        bool _hasCastRecovery;
        bool _isPhase2;

        /// <summary>
        /// Seconds until _attack_target_list is rebuilt. The rebuild happens at most once per
        /// second.
        /// </summary>
        float _reset_target_list_timer;

        /// <summary>
        /// Speed and direction of the phase-two attack3 lunge. The direction is fixed during a
        /// short window early in the animation.
        /// </summary>
        private float _atk3_move_speed = 8f;
        private Vector2 _atk3_move_dir;
        private bool _magic_loopOnce;

        /// <summary>
        /// Armed on attack0 and dashAttack frames that are not a dash front. This makes the dash
        /// direction go to other clients once for each dash front.
        /// </summary>
        bool _sync_dash_info_flag;

        /// <summary>
        /// Caches the components, builds the movement grid and gives each cooldown a random
        /// starting value. The Update methods rely on all of these being set.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            Debug.Log(m_change_object.name);

            // These lookups need a scene object named "system" holding a DDSystem, and children
            // "noumenon" and "noumenon/damageObject" under the boss.
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            _monster = GetComponent<Monster>();
            _monsterAnim = GetComponent<MonsterAnim>();
            _bodyCollideDetector = transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            _extraDamageObject = GetComponent<Extra_DamageObject>();
            _damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            _animator = GetComponent<Animator>();
            _madking_anim = GetComponent<BossMadKingAnim>();

            _move_points_list = new List<Vector2>();
            // Adds every point from LB_corner to RT_corner, both included, in steps of 1. For
            // example, LB (0,0) and RT (2,1) give x 0,1,2 times y 0,1, which is 6 points.
            for (float i = LB_corner.x; i <= RT_corner.x; ++i)
            {
                for (float j = LB_corner.y; j <= RT_corner.y; ++j)
                {
                    _move_points_list.Add(new Vector2(i, j));
                }
            }
            _attack_target_list = new List<Creature>();

            // Base intervals: the four normal attacks and the heal come about every 5 s, the
            // rampage attacks every 6–8 s.
            _attack0_interval = 5f;
            _attack1_interval = 5f;
            _attack2_interval = 5f;
            _attack3_interval = 5f;
            _rampage_attack0_interval = 8f;
            _rampage_attack1_interval = 6f;
            _rampage_attack2_interval = 8f;
            _rampage_attack3_interval = 8f;
            _recovery_interval = 5f;

            // Each first countdown is a random float in [0, interval], so the first cast of each
            // attack comes at its own time. For example, attack0 first becomes ready somewhere
            // between 0 and 5 s in.
            _attack0_timer = Random.Range(0, _attack0_interval);
            _attack1_timer = Random.Range(0, _attack1_interval);
            _attack2_timer = Random.Range(0, _attack2_interval);
            _attack3_timer = Random.Range(0, _attack3_interval);
            _rampage_attack0_timer = Random.Range(0, _rampage_attack0_interval);
            _rampage_attack1_timer = Random.Range(0, _rampage_attack1_interval);
            _rampage_attack2_timer = Random.Range(0, _rampage_attack2_interval);
            _rampage_attack3_timer = Random.Range(0, _rampage_attack3_interval);
            _recovery_timer = Random.Range(0, _recovery_interval);

            Start_HotFix();
        }

        void Start_HotFix()
        {

        }

        /// <summary>
        /// Runs the death check on every client. The master then runs the state machine, and after
        /// it always rebuilds the target list and steers any attack that is playing.
        /// </summary>
        void Update()
        {
            if (!_isStartAI) return;
            if (!photonView.isActived) return;

            if (_isBossDead) return;
            // On the first dead frame it calls DisableDelay(5f) on a child move detector if there
            // is one, turns off the shadow collider, and sets needResetDir on every hero.
            // _isBossDead then stops this from running again.
            if (!_monster.IsAlive)
            {
                _isBossDead = true;
                var odd = GetComponentInChildren<OthersOut_MoveCollideDetector>();
                if (odd != null) odd.DisableDelay(5f);
                if (_monster.ShadowCollider != null) _monster.ShadowCollider.enabled = false;

                foreach (var hero in _ddSystem.heros)
                {
                    if (hero != null) hero.moveHandler.needResetDir = true;
                }
                return;
            }

            // Everything below runs only on the master. Other clients receive the results through
            // the RPCs sent from here.
            if (!PhotonNetwork.IsMasterClient) return;

            // delay_ai_timer comes from the base class. While it is positive the AI pauses, and
            // the frame it runs out the monster is asked to reset its direction.
            if (delay_ai_timer > 0)
            {
                delay_ai_timer -= Time.deltaTime;
                if (delay_ai_timer <= 0f) _monster.moveHandler.needResetDir = true;
                return;
            }

            // With every hero dead the boss stops choosing states, attacks and moves.
            if (_ddSystem.isHerosDie()) return;

            // 在此判断怪物是否该进入狂暴①阶段
            if (!_isPhase2 && _monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp * 0.5f)
            {
                _state = MadKing_State.Rest;
                UpdateRampage();
            }

            /* ------------------------------------------------------------------ */
            // 开始UPDATE
            // 状态图
            if (_state == MadKing_State.Ready)
            {
                // Ready goes to Battle as soon as any hero is within 12 units horizontally, or as
                // soon as the boss has lost any HP. The Battle bout lasts a random 3–10 s.
                foreach (var hero in _ddSystem.heros)
                {
                    if (Mathf.Abs(hero.transform.position.x - transform.position.x) < 12f)
                    {
                        _state = MadKing_State.Battle;
                        _state_timer = Random.Range(3f, 10f);
                        break;
                    }
                }
                if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
                {
                    _state = MadKing_State.Battle;
                    _state_timer = Random.Range(3f, 10f);
                }
            }
            else if (_state == MadKing_State.Rest)
            {
                // Rest plays idle but still checks attacks 0–3, so a hero who walks into range can
                // still be hit.
                _monsterAnim.idle();

                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                UpdateAttack3();

                // The Rest timer stands still while the die state plays. Because of this, Rest
                // cannot end during the die animation that leads into phase two.
                if (_monsterAnim.isNotInState("die"))
                {
                    _state_timer -= Time.deltaTime;
                    if (_state_timer < 0f)
                    {
                        _state_timer = Random.Range(3f, 10f);
                        // Rest leads to Rampage while HP is below half, and to Battle otherwise.
                        // After the one-time heal sets HP to exactly half, this check fails and
                        // the boss goes back to Battle.
                        if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp * 0.5f)
                        {
                            _state = MadKing_State.Rampage;
                        }
                        else
                        {
                            _state = MadKing_State.Battle;
                        }
                    }
                }
            }
            else if (_state == MadKing_State.Battle)
            {
                // A successful attack or heal calls FlushAttackCD, which pushes every later timer
                // in this frame to at least 1 s. So at most one of the attack methods fires in a
                // frame.
                UpdateBattleMove();
                UpdateRecovery();

                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                UpdateAttack3();

                // A Battle bout ends in a short Rest of 0.5–2 s.
                _state_timer -= Time.deltaTime;
                if (_state_timer < 0f)
                {
                    _state = MadKing_State.Rest;
                    _state_timer = Random.Range(0.5f, 2f);
                }
            }
            else if (_state == MadKing_State.Rampage)
            {
                // Same order as Battle, but with the rampage attacks. It also ends in a 0.5–2 s
                // Rest.
                UpdateBattleMove();
                UpdateRecovery();

                UpdateRampageAttack0();
                UpdateRampageAttack1();
                UpdateRampageAttack2();
                UpdateRampageAttack3();

                _state_timer -= Time.deltaTime;
                if (_state_timer < 0f)
                {
                    _state = MadKing_State.Rest;
                    _state_timer = Random.Range(0.5f, 2f);
                }
            }
            // 状态图
            /* ------------------------------------------------------------------ */
            // 辅助型状态机
            UpdateAttackTargetList();
            // Runs every master frame in any state, after the state machine. It steers attacks
            // that are already playing.
            UpdateAttackingMove();

            Update_HotFix();
        }

        void Update_HotFix()
        {

        }

        /// <summary>
        /// Starts the born sequence by its string name so that StopPainting can stop it by the same
        /// name. Unity's StopCoroutine(string) only stops coroutines that were started by name.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();

            _isHadStartAnim = true;
            StartCoroutine("StartAnimProcess");
        }

        IEnumerator StartAnimProcess()
        {
            // Cross-fades into "born" over 0.5 s, then shakes the camera and the joystick for 0.5
            // s.
            _animator.CrossFade("born", 0.5f);
            yield return new WaitForSeconds(0.5f);
            _ddSystem.camCtrl.Shake(0.5f, 0.05f);
            _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
        }

        /// <summary>
        /// Stops the born sequence if it is still running. If StartAnim never ran, it plays born
        /// now with the same camera and joystick shake.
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

        [DoNotRenameAttribute]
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
        /// Plays the monster's die and hides the phase-two halo.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();

            _monster.die();
            _anger_halo.SetActive(false);
        }

        /// <summary>
        /// When the countdown is done and the animator allows an attack, picks one random target.
        /// It fires only if the target is 2–5.5 units away horizontally and less than 0.4 units
        /// away vertically. Otherwise the countdown stays at or below zero and the check runs again
        /// next frame.
        /// </summary>
        void UpdateAttack0()
        {
            if (_attack0_timer > 0f)
            {
                _attack0_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk()) return;

            // A null or dead entry from the last rebuild skips this frame.
            int index = Random.Range(0, _attack_target_list.Count);
            Creature target = _attack_target_list[index];
            if (target == null || !target.IsAlive) return;

            float distance_x = Mathf.Abs(target.transform.position.x - transform.position.x);
            float distance_y = Mathf.Abs(target.transform.position.y - transform.position.y);
            if (distance_x > 2f && distance_x < 5.5f && distance_y < 0.4f)
            {
                // FlushAttackCD runs first and this timer is set after it. That way this attack
                // gets its full 4–6 s cooldown, not the 1 s floor.
                FlushAttackCD();
                _attack0_timer = _attack0_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(target.transform);
                _monsterAnim.attack0();
                _attack0_target = target.transform;
            }
        }

        /// <summary>
        /// Long-range attack with the same steps as UpdateAttack0. Its window is 6–10 units
        /// horizontally and less than 6 vertically.
        /// </summary>
        void UpdateAttack1()
        {
            if (_attack1_timer > 0f)
            {
                _attack1_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk()) return;

            int index = Random.Range(0, _attack_target_list.Count);
            Creature target = _attack_target_list[index];
            if (target == null || !target.IsAlive) return;

            float distance_x = Mathf.Abs(target.transform.position.x - transform.position.x);
            float distance_y = Mathf.Abs(target.transform.position.y - transform.position.y);
            if (distance_x > 6f && distance_x < 10f && distance_y < 6f)
            {
                FlushAttackCD();
                _attack1_timer = _attack1_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(target.transform);
                _monsterAnim.attack1();
                _attack1_target = target.transform;
            }
        }

        /// <summary>
        /// Close attack that checks every listed target, not a random one. The loop has no break,
        /// so if several targets are in range the last one sets the facing and _attack2_target.
        /// </summary>
        void UpdateAttack2()
        {
            if (_attack2_timer > 0f)
            {
                _attack2_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk()) return;

            foreach (var target in _attack_target_list)
            {
                float distance_x = Mathf.Abs(target.transform.position.x - transform.position.x);
                float distance_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                // distance_x must be strictly above 0, so a target at exactly the same x does not
                // count.
                if (distance_x > 0f && distance_x < 2f && distance_y < 2f)
                {
                    FlushAttackCD();
                    _attack2_timer = _attack2_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(target.transform);
                    _monsterAnim.attack2();
                    _attack2_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Works like UpdateAttack2, with a window of 1–2.5 units horizontally and less than 0.4
        /// vertically. The last matching target wins here as well.
        /// </summary>
        void UpdateAttack3()
        {
            if (_attack3_timer > 0f)
            {
                _attack3_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk()) return;

            foreach (var target in _attack_target_list)
            {
                float distance_x = Mathf.Abs(target.transform.position.x - transform.position.x);
                float distance_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                if (distance_x > 1f && distance_x < 2.5f && distance_y < 0.4f)
                {
                    FlushAttackCD();
                    _attack3_timer = _attack3_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(target.transform);
                    _monsterAnim.attack3();
                    _attack3_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Rampage attack0 targets a random hero 1–6 units away horizontally and less than 0.4
        /// vertically. Its target is kept for the dash steering in UpdateAttackingMove and for
        /// AnimEvtAdjustAtkPlus.
        /// </summary>
        void UpdateRampageAttack0()
        {
            if (_rampage_attack0_timer > 0f)
            {
                _rampage_attack0_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk()) return;

            int index = Random.Range(0, _attack_target_list.Count);
            Creature target = _attack_target_list[index];
            if (target == null || !target.IsAlive) return;

            float distance_x = Mathf.Abs(target.transform.position.x - transform.position.x);
            float distance_y = Mathf.Abs(target.transform.position.y - transform.position.y);
            if (distance_x > 1f && distance_x < 6f && distance_y < 0.4f)
            {
                FlushAttackCD();
                _rampage_attack0_timer = _rampage_attack0_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(target.transform);
                _monsterAnim.attack0();
                _rampage_attack0_target = target.transform;

                // Chains a dashAttack in the same frame, but only if the animator is already in
                // attack0 past normalized time 1.4 and the target is 2–4.5 units away
                // horizontally.
                if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
                {
                    distance_x = Mathf.Abs(target.transform.position.x - transform.position.x);
                    distance_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                    if (_monsterAnim.cur_stateInfo.normalizedTime >= 1.4f)
                    {
                        if (distance_x > 2f && distance_x < 4.5f && distance_y < 0.4f)
                        {
                            _monsterAnim.dashAttack();
                        }
                    }
                }
            }
        }

        [DoNotRenameAttribute]
        void AnimEvtAdjustAtkPlus(float adjust_duration)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                StartCoroutine(AnimEvtAdjustAtkPlus_Process(adjust_duration));
            }
        }

        /// <summary>
        /// For up to adjust_duration seconds while attack0 plays, it decides whether to chain a
        /// dash. The dash is certain when the rampage target is 1.5–4.5 units away horizontally and
        /// less than 1 unit vertically, and otherwise depends on a coin flip made each frame until
        /// one succeeds.
        /// </summary>
        IEnumerator AnimEvtAdjustAtkPlus_Process(float adjust_duration)
        {
            float timer = 0f;
            bool canPlus = false;
            while (timer < adjust_duration)
            {
                timer += Time.deltaTime;
                if (!canPlus
                    && _monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0")
                    && _rampage_attack0_target != null)
                {

                    float distance_x = Mathf.Abs(_rampage_attack0_target.position.x - transform.position.x);
                    float distance_y = Mathf.Abs(_rampage_attack0_target.position.y - transform.position.y);

                    // Random.Range(0, 1000) returns 0–999, so this passes for 501 values, about
                    // 50.1% on each frame.
                    if (Random.Range(0, 1000) <= 500) canPlus = true;

                    if (distance_x > 1.5f && distance_x < 4.5f && distance_y < 1f)
                    {
                        canPlus = true;
                    }
                }
                // Stops waiting once the dash is decided and half the time is gone. For example, a
                // duration of 1 s ends after about 0.5 s.
                if (canPlus && timer > adjust_duration * 0.5f) break;
                yield return new WaitForEndOfFrame();
            }
            // Checked again after the wait, because the boss may have died or left attack0 in the
            // meantime. Only then does it jump the animator straight to dashAttack and face the
            // target.
            if (canPlus && _monster.IsAlive && _monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                FlushAttackCD();
                _monsterAnim.animator.Play("dashAttack");
                _monster.DoAttack("dashAttack", false);
                if (_rampage_attack0_target != null) TurnToTransform(_rampage_attack0_target);

                canPlus = false;
            }
        }

        /// <summary>
        /// Rampage attack1 fires at a random target 3–6 units away horizontally and less than 0.4
        /// vertically. No target is stored, so UpdateAttackingMove does not steer this attack.
        /// </summary>
        void UpdateRampageAttack1()
        {
            if (_rampage_attack1_timer > 0f)
            {
                _rampage_attack1_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk()) return;

            int index = Random.Range(0, _attack_target_list.Count);
            Creature target = _attack_target_list[index];
            if (target == null || !target.IsAlive) return;

            float distance_x = Mathf.Abs(target.transform.position.x - transform.position.x);
            float distance_y = Mathf.Abs(target.transform.position.y - transform.position.y);
            if (distance_x > 3f && distance_x < 6f && distance_y < 0.4f)
            {
                FlushAttackCD();
                _rampage_attack1_timer = _rampage_attack1_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(target.transform);
                _monsterAnim.attack1();
            }
        }

        /// <summary>
        /// Checks every listed target for a window of 1–3 units horizontally and less than 0.6
        /// vertically. As in UpdateAttack2, the last match decides.
        /// </summary>
        void UpdateRampageAttack2()
        {
            if (_rampage_attack2_timer > 0f)
            {
                _rampage_attack2_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk()) return;

            foreach (var target in _attack_target_list)
            {
                float distance_x = Mathf.Abs(target.transform.position.x - transform.position.x);
                float distance_y = Mathf.Abs(target.transform.position.y - transform.position.y);
                if (distance_x > 1f && distance_x < 3f && distance_y < 0.6f)
                {
                    FlushAttackCD();
                    _rampage_attack2_timer = _rampage_attack2_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(target.transform);
                    _monsterAnim.attack2();
                    _rampage_attack2_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Fires at a random target 2–5.5 units away horizontally and less than 1.2 vertically. The
        /// stored target is where the phase-two attack3 lunge steers to.
        /// </summary>
        void UpdateRampageAttack3()
        {
            if (_rampage_attack3_timer > 0f)
            {
                _rampage_attack3_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk()) return;

            int index = Random.Range(0, _attack_target_list.Count);
            Creature target = _attack_target_list[index];
            if (target == null || !target.IsAlive) return;

            float distance_x = Mathf.Abs(target.transform.position.x - transform.position.x);
            float distance_y = Mathf.Abs(target.transform.position.y - transform.position.y);
            if (distance_x > 2f && distance_x < 5.5f && distance_y < 1.2f)
            {
                FlushAttackCD();
                Debug.LogWarning("RampageAttack3" + Time.frameCount);
                _rampage_attack3_timer = _rampage_attack3_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(target.transform);
                _monsterAnim.attack3();
                _rampage_attack3_target = target.transform;
            }
        }

        /// <summary>
        /// One-time heal skill. It needs its countdown done, an animator that allows attacks, and
        /// HP at or below 30% of max. Only Battle and Rampage call it, and the forced Rest below
        /// half HP means this can happen only after _isPhase2 is set.
        /// </summary>
        void UpdateRecovery()
        {
            if (_hasCastRecovery)
                return;

            if (_recovery_timer > 0f)
            {
                _recovery_timer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk()) return;
            // With maxHp 1000, the heal is only possible at 300 HP or less.
            if (_monster.propertiesInspector.CurrentHp > _monster.propertiesInspector.maxHp * 0.3f)
                return;

            // The flag is set before the skill plays, so a failed heal (AnimEvtRecoveryFail) is
            // never tried again. Being knocked down stays off until one of the two recovery events
            // turns it back on.
            _hasCastRecovery = true;
            FlushAttackCD();
            _recovery_timer = _recovery_interval * Random.Range(0.8f, 1.2f);
            _monsterAnim.skill();
            _monster.m_isCanFellDown = false;
        }

        [DoNotRenameAttribute]
        void AnimEvtRecoverySuccess()
        {
            if (_monster.IsAlive)
            {
                // The cast to int drops the fraction. For example, maxHp 1001 gives 500.5, which
                // becomes 500.
                _monster.propertiesInspector.CurrentHp = (int)(_monster.propertiesInspector.maxHp * 0.5f);
            }

            _monster.m_isCanFellDown = true;
            //回复道具特效
            _ddSystem.effectsMgr.getEffectByName("getSupplyEffect", transform.position + new Vector3(0f, -0.2f, 0f), 3);
            _ddSystem.effectsMgr.getEffectByName("getSupplyEffect", transform.position + new Vector3(1f, -0.2f, 0f), 3);
            _ddSystem.effectsMgr.getEffectByName("getSupplyEffect", transform.position + new Vector3(-1f, -0.2f, 0f), 3);
        }

        [DoNotRenameAttribute]
        void AnimEvtRecoveryFail()
        {
            _monster.m_isCanFellDown = true;
        }

        /// <summary>
        /// Two RPC steps lead into phase two: first make every client play die, then, once die has
        /// finished, swap to the phase-two controller.
        /// </summary>
        void UpdateRampage()
        {
            // The controllers already match once phase two is in place, so there is nothing left
            // to do.
            if (_animator.runtimeAnimatorController == m_change_object.GetComponent<Animator>().runtimeAnimatorController)
                return;

            // Sent on every frame where the animator allows an attack, until the die state stops
            // allowing it.
            if (_monsterAnim.isCanAtk())
            {
                DDSystem.FuncRpcVoid mFunc = RpcDieToPhase2;
                DDSystem.Instance.CallRpcByViewID(RpcTarget.All, mFunc, photonView.ViewID);
            }

            // During die, damage_factor is 0. It stays 0 until the phase-two coroutine sets it
            // back to 1, about 5 s after die finishes.
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.die"))
            {
                _monster.damage_factor = 0;
                // A normalized time of 1 or more means the die clip has played through once.
                // _isPhase2 makes sure this sends only one RPC, and it also ends the phase-two
                // check in Update.
                if (_monsterAnim.cur_stateInfo.normalizedTime >= 1f && !_isPhase2)
                {
                    _isPhase2 = true;
                    DDSystem.FuncRpcVoid mFunc = RpcChangeToPhase2;
                    DDSystem.Instance.CallRpcByViewID(RpcTarget.All, mFunc, photonView.ViewID);
                }
            }
        }

        /// <summary>
        /// Called by RPC on all clients, the master included.
        /// </summary>
        void RpcDieToPhase2()
        {
            _monsterAnim.die();
        }

        void RpcChangeToPhase2()
        {
            StartCoroutine(ChangeToPhase2_Process());
        }

        /// <summary>
        /// Timeline after die finishes: at 2 s the controller, halo, born animation and phase-two
        /// speed are applied, and at 5 s damage_factor returns to 1 and the phase-two actions are
        /// installed.
        /// </summary>
        IEnumerator ChangeToPhase2_Process()
        {
            yield return new WaitForSeconds(2f);
            _animator.runtimeAnimatorController = m_change_object.GetComponent<Animator>().runtimeAnimatorController;
            _anger_halo.SetActive(true);
            _anger_halo.GetComponent<ParticleSystem>().Play();
            _monsterAnim.born();
            _monster.MoveSpeed = moveSpeedPhase2;
            yield return new WaitForSeconds(3f);
            _monster.damage_factor = 1;
            _monster.SetActionDatas(actionsPhase2);
        }

        public void SummonFire(Vector2 pos)
        {
            GameObject temp_ = Instantiate(m_explode_effect);
            temp_.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            temp_.transform.position = pos;
            temp_.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = _monster.propertiesInspector.attack;
            temp_.GetComponent<Animator>().Play("explode");
        }

        [DoNotRenameAttribute]
        public void AnimEvtSummonFireBig()
        {
            // The global Random state is saved here and put back below, so the seeded draws do not
            // change any other random use.
            var randomState = Random.state;

            Random.InitState(_monster.Sync_Seed);

            // Remove dead players
            var availablePlayers = new List<Hero>(_ddSystem.heros);
            // Walks the list backwards so that removing an entry does not skip the one after it.
            for (int i = availablePlayers.Count - 1; i >= 0; --i)
            {
                if (!availablePlayers[i].IsAlive)
                    availablePlayers.Remove(availablePlayers[i]);
            }

            // All players are dead, target them all.
            if (availablePlayers.Count == 0)
                availablePlayers = _ddSystem.heros;

            int rd = Random.Range(0, availablePlayers.Count);
            Hero target = availablePlayers[rd];

            // Only the owner writes a new seed for the next cast, drawn from the int range without
            // its two ends.
            if (_monster.IsOwner) _monster.Sync_Seed = Random.Range(int.MinValue + 1, int.MaxValue - 1);

            Random.state = randomState;

            if (target != null)
            {
                GameObject temp_ = Instantiate(m_explode_effect_big);
                temp_.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                temp_.transform.position = target.transform.position;
                temp_.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = _monster.propertiesInspector.attack;

                temp_.GetComponent<Animator>().Play("explode");
            }
        }

        [DoNotRenameAttribute]
        void AnimEvtSummonImpact()
        {
            StartCoroutine(AnimEvtSummonImpact_Process());
        }

        IEnumerator AnimEvtSummonImpact_Process()
        {
            GameObject temp_ = Instantiate(m_explode_effect_big);
            temp_.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            temp_.transform.position = transform.position + new Vector3(0f, -0.2f, 0f);
            temp_.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = _monster.propertiesInspector.attack;

            Animator temp_animator = temp_.GetComponent<Animator>();
            // A normalized start of 1/length starts the clip one second in. For example, a 2 s
            // clip starts at 0.5. The Play call is repeated on the next two frames, reading the
            // length again each time.
            temp_animator.Play("explode", 0, 1f / temp_animator.GetCurrentAnimatorStateInfo(0).length);
            yield return new WaitForEndOfFrame();

            temp_animator.Play("explode", 0, 1f / temp_animator.GetCurrentAnimatorStateInfo(0).length);
            yield return new WaitForEndOfFrame();

            temp_animator.Play("explode", 0, 1f / temp_animator.GetCurrentAnimatorStateInfo(0).length);
        }

        [DoNotRenameAttribute]
        void AnimEvtSummonSurroundedExplosion()
        {
            List<Vector2> posList = new List<Vector2>();
            posList.Add(transform.position + new Vector3(-2f, 0f));
            posList.Add(transform.position + new Vector3(-1f, 0.5f));
            posList.Add(transform.position + new Vector3(0f, 1f));
            posList.Add(transform.position + new Vector3(1f, 0.5f));
            posList.Add(transform.position + new Vector3(2f, 0f));
            posList.Add(transform.position + new Vector3(1f, -0.5f));
            posList.Add(transform.position + new Vector3(0f, -1f));
            posList.Add(transform.position + new Vector3(-1f, -0.5f));

            foreach (var item in posList)
            {
                SummonFire(item);
            }
        }

        [DoNotRenameAttribute]
        void AnimEvtSummonOuterInnerFire()
        {
            StartCoroutine(CastExplosionOuter_Process());
        }

        IEnumerator CastExplosionOuter_Process()
        {
            // Outer ring at ±2 horizontally and ±1 vertically. The points (0,1) and (0,-1) are hit
            // again by the inner wave.
            List<Vector2> posList = new List<Vector2>();
            posList.Add(transform.position + new Vector3(2f, 0.5f));
            posList.Add(transform.position + new Vector3(2f, -0.5f));
            posList.Add(transform.position + new Vector3(0f, 1f));
            posList.Add(transform.position + new Vector3(-2f, 0.5f));
            posList.Add(transform.position + new Vector3(-2f, -0.5f));
            posList.Add(transform.position + new Vector3(0f, -1f));

            for (int i = 0; i < posList.Count; ++i)
            {
                SummonFire(posList[i]);
            }

            yield return new WaitForSeconds(0.5f);
            // Yielding the inner enumerator makes Unity run it as a nested coroutine after the 0.5
            // s wait.
            yield return CastExplosionInner_Process();
        }

        IEnumerator CastExplosionInner_Process()
        {
            // Inner wave: one unit left, right, up and down, measured from the boss's position
            // when this wave starts.
            List<Vector2> posList = new List<Vector2>();
            posList.Add(transform.position + new Vector3(1f, 0f));
            posList.Add(transform.position + new Vector3(0f, 1f));
            posList.Add(transform.position + new Vector3(0f, -1f));
            posList.Add(transform.position + new Vector3(-1f, 0f));

            for (int i = 0; i < posList.Count; ++i)
            {
                SummonFire(posList[i]);
            }

            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Asks for a turn when the facing sign times the horizontal gap is negative, meaning the
        /// target is behind the boss. A gap of exactly 0 never turns it.
        /// </summary>
        void TurnToTransform(Transform target)
        {
            if (_monster.getDir() * (target.position.x - transform.position.x) < 0)
            {
                _monster.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// Once per second, clears the list and refills it with every living Creature among the
        /// hero layer's children. Between rebuilds, entries can die. Only the random-pick attacks
        /// check IsAlive.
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
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; ++i)
            {
                Creature creature = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (creature != null && creature.IsAlive)
                    _attack_target_list.Add(creature);
            }
        }

        /// <summary>
        /// While attack0 or dashAttack plays, sets the dash direction at the dash front. In phase
        /// two it also moves the boss during attack3. The phase-one branch uses _attack0_target,
        /// and phase two uses the rampage targets.
        /// </summary>
        void UpdateAttackingMove()
        {
            if (!_isPhase2)
            {
                if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
                {
                    if (_attack0_target != null)
                    {
                        // isDashFont is read on every frame of the state. The direction is
                        // recomputed each frame while it holds.
                        if (_monster.isDashFont) // 此状态量指示前冲的起点
                        {
                            Vector2 dir = Vector2.zero;
                            dir.x = _monster.getDir();
                            dir.y = _attack0_target.position.y - transform.position.y;
                            // Keeps the vertical part no larger than the horizontal part, so a
                            // dash is never steeper than 45°. For example, facing 1 with a gap of
                            // 3 gives (1,3), which is clamped to (1,1).
                            if (Mathf.Abs(dir.y) > Mathf.Abs(dir.x)) dir.y = dir.y > 0 ? Mathf.Abs(dir.x) : -Mathf.Abs(dir.x);
                            _monster.dash_dir = dir;
                            if (_sync_dash_info_flag)
                            {
                                _sync_dash_info_flag = false;
                                // Sent only on the first front frame after the flag was re-armed,
                                // so other clients get one direction for each dash front.
                                _monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, _monster.dash_dir);
                            }
                        }
                        else
                        {
                            _sync_dash_info_flag = true;
                        }
                    }
                }
            }
            else
            {
                // Phase-two attack0 dash, steered toward the rampage attack0 target.
                if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
                {
                    if (_rampage_attack0_target != null)
                    {
                        if (_monster.isDashFont) // 此状态量指示前冲的起点
                        {
                            Vector2 dir = Vector2.zero;
                            dir.x = _monster.getDir();
                            dir.y = _rampage_attack0_target.position.y - transform.position.y;
                            if (Mathf.Abs(dir.y) > Mathf.Abs(dir.x)) dir.y = dir.y > 0 ? Mathf.Abs(dir.x) : -Mathf.Abs(dir.x);
                            _monster.dash_dir = dir;
                            if (_sync_dash_info_flag)
                            {
                                _sync_dash_info_flag = false;
                                _monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, _monster.dash_dir);
                            }
                        }
                        else
                        {
                            _sync_dash_info_flag = true;
                        }
                    }
                }
                else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack3"))
                {
                    if (_rampage_attack3_target != null)
                    {
                        // Seconds into the state: normalized time times clip length. The lunge
                        // runs from 0.35 s to 0.8 s.
                        float cur_time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                        if (cur_time > 0.35f && cur_time < 0.8f)
                        {
                            Vector3 target_pos = _rampage_attack3_target.position;
                            // Aims 3 units back from the target along the boss's facing. For
                            // example, facing +1 with the target at x 5 aims at x 2.
                            target_pos.x -= _monster.getDir() * 3; // 在目标对面3个offset单位

                            // The direction is fixed during 0.35–0.4 s and then kept. After that
                            // the boss no longer follows the target as it moves.
                            if (cur_time < 0.4f)
                            {
                                _atk3_move_dir = (target_pos - transform.position).normalized;
                            }
                            Vector2 dir = target_pos - transform.position;
                            // Within 0.2 units of the point, the lunge stops by clearing the fixed
                            // direction.
                            if (dir.magnitude < 0.2)
                            {
                                _atk3_move_dir = Vector2.zero;
                            }

                            // Moves at a fixed speed of 8 in the fixed direction. The early return
                            // skips the dashAttack branch in this frame.
                            Vector2 final_val = _atk3_move_dir * _atk3_move_speed;
                            _monster.moveHandler.offset_x = final_val.x;
                            _monster.moveHandler.offset_y = final_val.y;
                            return;
                        }
                    }
                }
                else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
                {
                    if (_rampage_attack0_target != null)
                    {
                        if (_monster.isDashFont) // 此状态量指示前冲的起点
                        {
                            Vector2 dir = Vector2.zero;
                            dir.x = _monster.getDir();
                            dir.y = _rampage_attack0_target.position.y - transform.position.y;
                            if (Mathf.Abs(dir.y) > Mathf.Abs(dir.x)) dir.y = dir.y > 0 ? Mathf.Abs(dir.x) : -Mathf.Abs(dir.x);
                            _monster.dash_dir = dir;
                            if (_sync_dash_info_flag)
                            {
                                _sync_dash_info_flag = false;
                                _monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, _monster.dash_dir);
                            }
                        }
                        else
                        {
                            _sync_dash_info_flag = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises every attack cooldown, the heal cooldown and the state timer to at least 1 s, and
        /// leaves longer ones as they are. For example, a timer at 0.3 becomes 1, while one at 4.0
        /// stays 4.0. So after any attack there is at least a 1 s gap before the next attack, heal
        /// or state change.
        /// </summary>
        void FlushAttackCD()
        {
            if (_recovery_timer < 1f)
            {
                _recovery_timer = 1f;
            }
            if (_attack0_timer < 1f)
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

            if (_rampage_attack0_timer < 1f)
            {
                _rampage_attack0_timer = 1f;
            }

            if (_rampage_attack1_timer < 1f)
            {
                _rampage_attack1_timer = 1f;
            }

            if (_rampage_attack2_timer < 1f)
            {
                _rampage_attack2_timer = 1f;
            }

            if (_rampage_attack3_timer < 1f)
            {
                _rampage_attack3_timer = 1f;
            }

            if (_state_timer < 1f)
            {
                _state_timer = 1f;
            }
        }

        /// <summary>
        /// Movement state for UpdateBattleMove: the hero being chased, when to pick again, a chosen
        /// grid point, and whether the boss is walking to that point, chasing, or backing off.
        /// </summary>
        Transform move_target;
        float reset_move_target_timer;
        Vector2 move_2_p;
        bool isNeedResetMoveP = true; // 标记此状态指导一次姿态转变
        bool isMoveToP;
        bool isMoveAway;
        float moveAway_timer;

        /// <summary>
        /// Picks again which hero to follow, then moves in one of three ways: walking to a chosen
        /// grid point, chasing the hero, or backing off for a short time that ends in Rest.
        /// </summary>
        void UpdateBattleMove()
        {
            reset_move_target_timer -= Time.deltaTime;
            // Picks again every 1–2 s, or right away when there is no target. A dead current
            // target is dropped first.
            if (reset_move_target_timer < 0f || move_target == null)
            {
                if (reset_move_target_timer < 0f && move_target != null)
                {
                    Creature creature = move_target.GetComponent<Creature>();
                    if (creature != null && !creature.IsAlive)
                    {
                        move_target = null;
                    }
                }

                reset_move_target_timer = Random.Range(1f, 2f);
                if (move_target == null)
                {
                    // With no target, takes the hero nearest to the boss according to
                    // MyAI.getNearestTransform.
                    move_target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
                else
                {
                    // With a target, asks MyAI for a random hero with argument 6. If that returns
                    // null, the current target is kept.
                    Transform temp_ = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6);
                    if (temp_ != null)
                    {
                        move_target = temp_;
                    }
                }
            }

            if (move_target == null)
                return;

            // Chooses a new grid point 3–8 units from the target and more than 4 units from the
            // boss, then walks there.
            if (isNeedResetMoveP)
            {
                isNeedResetMoveP = false;
                isMoveToP = true;

                // 为什么要8与4 : 理想纵深外参考系
                move_2_p = getSuitMoveP(move_target, 8f, 4f);
            }

            // Moves only while _monsterAnim.move() returns true.
            if (_monsterAnim.move())
            {
                if (isMoveToP)
                {
                    // The vertical gap is multiplied by 4 before normalizing, so depth changes
                    // quickly. For example, a gap of (2, 0.5) becomes (2, 2), which is a diagonal
                    // step at 1.2 times the move speed.
                    Vector2 temp_ = move_2_p - (Vector2)transform.position;
                    temp_.y *= 4f;
                    temp_ = temp_.normalized * _monster.MoveSpeed * 1.2f;
                    _monster.moveHandler.offset_x = temp_.x;
                    _monster.moveHandler.offset_y = temp_.y;

                    if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
                    {
                        _monster.moveHandler.needTurn = true;
                    }

                    // Once within 0.2 of the point, by MyMath.DistanceYHalf, the boss switches to
                    // chasing.
                    if (MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
                    {
                        isMoveToP = false;
                    }
                }
                else
                {
                    float d_dis = MyMath.DistanceYHalf(move_target.position, transform.position);
                    float d_x = Mathf.Abs(move_target.position.x - transform.position.x);
                    float d_y = Mathf.Abs(move_target.position.y - transform.position.y);
                    if (isMoveAway)
                    {
                        // Reverses the horizontal gap and triples the vertical one. The boss backs
                        // away horizontally while lining up vertically, at 1.3 times speed. For
                        // example, a gap of (3, 1) becomes (-3, 3).
                        Vector2 temp_ = move_target.position - transform.position;

                        temp_.x *= -1;
                        temp_.y *= 3;
                        temp_ = temp_.normalized * _monster.MoveSpeed * 1.3f;
                        _monster.moveHandler.offset_x = temp_.x;
                        _monster.moveHandler.offset_y = temp_.y;

                        if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
                        {
                            _monster.moveHandler.needTurn = true;
                        }

                        // When the back-off ends, the boss rests for 0.5–1.5 s from Battle or
                        // 0.5–0.8 s from Rampage. This overrides the bout timer.
                        moveAway_timer -= Time.deltaTime;
                        if (moveAway_timer < 0f)
                        {
                            isMoveAway = false;
                            if (_state == MadKing_State.Battle)
                            {
                                _state_timer = Random.Range(0.5f, 1.5f);
                            }
                            else if (_state == MadKing_State.Rampage)
                            {
                                _state_timer = Random.Range(0.5f, 0.8f);
                            }
                            _state = MadKing_State.Rest;
                        }
                    }
                    else
                    {
                        // Chases with the vertical gap weighted by 4 at normal speed, and turns to
                        // face the target.
                        Vector2 temp_ = move_target.position - transform.position;
                        temp_.y *= 4;
                        temp_ = temp_.normalized * _monster.MoveSpeed;
                        _monster.moveHandler.offset_x = temp_.x;
                        _monster.moveHandler.offset_y = temp_.y;

                        if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
                        {
                            _monster.moveHandler.needTurn = true;
                        }

                        // Reacts when the target is nearer than 4 units, or when the gap is more
                        // vertical than horizontal. Values 0–3 of 0–9 (40%) pick a new grid point,
                        // and the other 60% back off for 0.5–2 s.
                        if (d_dis < 4f || d_x < d_y)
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
                }
            }
        }

        /// <summary>
        /// Tries up to 10 random grid points and returns the first that fits. If none fits, it
        /// returns the middle of the corner rectangle.
        /// </summary>
        Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            Vector2 center_point = new Vector2((LB_corner.x + RT_corner.x) / 2, (LB_corner.y + RT_corner.y) / 2);
            for (int i = 0; i < 10; ++i)
            {
                int rd = Random.Range(0, _move_points_list.Count);
                Vector2 temp_ = _move_points_list[rd];
                float d_dis_2_target = MyMath.DistanceYHalf(target.position, temp_);
                float d_dis_2_self = MyMath.DistanceYHalf(transform.position, temp_);
                float d_x = Mathf.Abs(target.position.x - temp_.x);
                float d_y = Mathf.Abs(target.position.y - temp_.y);
                // A point fits if, by DistanceYHalf, it is more than 3 and less than
                // away_2_target_max from the target and more than away_2_self_min from the boss,
                // and its offset from the target is more horizontal than vertical.
                if (d_dis_2_target < away_2_target_max && d_dis_2_target > 3f && d_dis_2_self > away_2_self_min && d_x > d_y)
                {
                    return temp_;
                }
            }
            Debug.Log("boss to center");
            return center_point;
        }

        /// <summary>
        /// Writes the halo flag, the state, every timer and the movement flags under string keys.
        /// Vector2 fields are stored as Vector3 with z 0. The keys have to match the ones
        /// RestoreState reads.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            if (_anger_halo) saveDict.SetAttribute("_anger_halo.activeSelf", _anger_halo.activeSelf);
            saveDict.SetAttribute("_isStartAI", _isStartAI);
            saveDict.SetAttribute("_isBossDead", _isBossDead);
            saveDict.SetAttribute("_state", (int)_state);
            saveDict.SetAttribute("_state_timer", _state_timer);
            saveDict.SetAttribute("_isHadStartAnim", _isHadStartAnim);
            saveDict.SetAttribute("_attack0_timer", _attack0_timer);
            saveDict.SetAttribute("_attack1_timer", _attack1_timer);
            saveDict.SetAttribute("_attack2_timer", _attack2_timer);
            saveDict.SetAttribute("_attack3_timer", _attack3_timer);
            saveDict.SetAttribute("_rampage_attack0_timer", _rampage_attack0_timer);
            saveDict.SetAttribute("_rampage_attack1_timer", _rampage_attack1_timer);
            saveDict.SetAttribute("_rampage_attack2_timer", _rampage_attack2_timer);
            saveDict.SetAttribute("_rampage_attack3_timer", _rampage_attack3_timer);
            saveDict.SetAttribute("_recovery_timer", _recovery_timer);
            saveDict.SetAttribute("_hasCastRecovery", _hasCastRecovery);
            saveDict.SetAttribute("_isPhase2", _isPhase2);
            saveDict.SetAttribute("_reset_target_list_timer", _reset_target_list_timer);
            saveDict.SetAttribute("_atk3_move_dir", (Vector3)_atk3_move_dir);
            saveDict.SetAttribute("_sync_dash_info_flag", _sync_dash_info_flag);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
            saveDict.SetAttribute("isNeedResetMoveP", isNeedResetMoveP);
            saveDict.SetAttribute("isMoveToP", isMoveToP);
            saveDict.SetAttribute("isMoveAway", isMoveAway);
            saveDict.SetAttribute("moveAway_timer", moveAway_timer);
        }

        /// <summary>
        /// Reads back the same keys as SetSaveState. The state comes back as an int and is cast to
        /// the enum, and the Vector3 values are narrowed back to Vector2. The halo is only set when
        /// its reference is assigned.
        /// </summary>
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            if (_anger_halo) { bool aH; saveDict.TryGetAttribute("_anger_halo.activeSelf", out aH); _anger_halo.SetActive(aH); }
            saveDict.TryGetAttribute("_isStartAI", out _isStartAI);
            saveDict.TryGetAttribute("_isBossDead", out _isBossDead);
            saveDict.TryGetAttribute("_state", out int state); _state = (MadKing_State)state;
            saveDict.TryGetAttribute("_state_timer", out _state_timer);
            saveDict.TryGetAttribute("_isHadStartAnim", out _isHadStartAnim);
            saveDict.TryGetAttribute("_attack0_timer", out _attack0_timer);
            saveDict.TryGetAttribute("_attack1_timer", out _attack1_timer);
            saveDict.TryGetAttribute("_attack2_timer", out _attack2_timer);
            saveDict.TryGetAttribute("_attack3_timer", out _attack3_timer);
            saveDict.TryGetAttribute("_rampage_attack0_timer", out _rampage_attack0_timer);
            saveDict.TryGetAttribute("_rampage_attack1_timer", out _rampage_attack1_timer);
            saveDict.TryGetAttribute("_rampage_attack2_timer", out _rampage_attack2_timer);
            saveDict.TryGetAttribute("_rampage_attack3_timer", out _rampage_attack3_timer);
            saveDict.TryGetAttribute("_recovery_timer", out _recovery_timer);
            saveDict.TryGetAttribute("_hasCastRecovery", out _hasCastRecovery);
            saveDict.TryGetAttribute("_isPhase2", out _isPhase2);
            saveDict.TryGetAttribute("_reset_target_list_timer", out _reset_target_list_timer);
            saveDict.TryGetAttribute("_atk3_move_dir", out Vector3 aMd3); _atk3_move_dir = aMd3;
            saveDict.TryGetAttribute("_sync_dash_info_flag", out _sync_dash_info_flag);
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            saveDict.TryGetAttribute("move_2_p", out Vector3 aMp2); move_2_p = aMp2;
            saveDict.TryGetAttribute("isNeedResetMoveP", out isNeedResetMoveP);
            saveDict.TryGetAttribute("isMoveToP", out isMoveToP);
            saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
            saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
        }
    }
}

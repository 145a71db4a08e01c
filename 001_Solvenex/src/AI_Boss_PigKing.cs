/*
 * Runs a boss monster's fight in a Photon-networked Unity scene: an entrance sequence, a
 * Ready/Rest/Battle state machine and four cooldown-gated attacks, with decisions made only on the
 * master client. Each frame Update passes a chain of gates, then calls the attack checks for the
 * current state. Each check picks a target from a list rebuilt once a second from the stage's hero
 * layer. A fired attack starts an animation, records its target and raises every other cooldown
 * through FlushAttackCD. UpdateAttackingMove then reads the animator's current state and elapsed
 * time to push the boss toward that recorded target, while the AnimEvt_ methods spawn fart
 * effects, set the damage direction and chain repeated falls. SetSaveState and RestoreState write
 * the timers and flags into a save record and read them back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using DrareRix;

namespace Solvenex {
    public class AI_Boss_PigKing : BossAI {

        private DDSystem _ddSystem;
        private Monster _monster;
        private MonsterAnim _monsterAnim;
        private BodyCollideDetector _bodyCollideDetector;
        private Extra_DamageObject _extraDamageObject;

        /// <summary>
        /// Damage settings of the body hitbox; the attack code rewrites its atk_dir and debuff_obj,
        /// and each value stays in place until the next rewrite.
        /// </summary>
        private DamageInfo _damageInfo;
        private Animator _animator;

        /// <summary>
        /// Prefab instantiated for every fart effect; it must carry an Entity component, because
        /// changeDir is called on it right after spawning.
        /// </summary>
        public GameObject fart_effect;

        private bool _isStartAI; // 是否开始AI逻辑
        private bool _isBossDead; // 是否死亡

        /// <summary>
        /// Together with RT_corner, bounds the integer grid of move points and gives the fallback
        /// point used by getSuitMoveP.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;
        private List<Vector2> _move_points_list; // 移动点列表，当场景中的可达点，用于判断移动位置

        private List<Creature> _attack_target_list; // 攻击目标列表

        /// <summary>
        /// Ready waits for a hero to come near or for damage, Battle moves and attacks, and Rest
        /// idles but still runs the attack checks; an unassigned field holds 0, so the boss starts
        /// in Ready.
        /// </summary>
        protected enum PigKing_State {
            None = -1,
            Ready = 0,
            Rest = 1, // 休息
            Battle = 2, // 战斗

        }
        private PigKing_State _state;
        /// <summary>
        /// Seconds left in the current Rest or Battle phase; the fall chain holds it at 3 and
        /// FlushAttackCD raises it to at least 1.
        /// </summary>
        private float _state_timer;

        /// <summary>
        /// Tells StopPainting whether the timed entrance was started, so the entrance is not
        /// repeated.
        /// </summary>
        private bool _isHadStartAnim;

        /// <summary>
        /// Base speed scaled per animation window in UpdateAttackingMove: ×2 for attack0, ×5 for
        /// attack1, and ×0.9 then ×1.8 for the two skill windows.
        /// </summary>
        private float _atk0_move_speed = 5f;
        private float _dsh_move_speed = 5f;

        /// <summary>
        /// Each attack keeps a countdown, a base interval and the Transform it last aimed at;
        /// UpdateAttackingMove steers toward that Transform.
        /// </summary>
        private float _attack0_timer;
        private float _attack0_interval;
        private Transform _attack0_target;
        private float _attack1_timer;
        private float _attack1_interval;
        /// <summary>
        /// Repeat count of the fall chain, redrawn by AnimEvt_Attack1Loop each time a chain starts.
        /// </summary>
        private int _fellDown_times = 3;
        /// <summary>
        /// Also a lock: it is false while a fall chain runs and for 3 s after it, which blocks both
        /// a second chain and UpdateBattleMove.
        /// </summary>
        private bool _is_first_fellDown = true;
        private Transform _attack1_target;
        private float _attack2_timer;
        private float _attack2_interval;
        private Transform _attack2_target;

        private float _skill_timer;
        private float _skill_interval;
        private Transform _skill_target;

        private float _run_timer;
        private float _run_interval;
        private float _dashAttack_timer;
        private float _dashAttack_interval;
        private Transform _run_target;

        /// <summary>
        /// Starts at 0, so the first call of UpdateAttackTargetList fills the list at once.
        /// </summary>
        private float _reset_target_list_timer;
        
        protected override void Start() {
            // base.Start runs first so the BossAI setup is in place before this class adds its
            // own.
            base.Start();

            // Looks up a scene object named "system", children "noumenon" and
            // "noumenon/damageObject", and sibling components by type; each lookup assumes the
            // object exists.
            _ddSystem = GameObject.Find ("system").GetComponent<DDSystem>();
            _monster = GetComponent<Monster> ();
            _monsterAnim = GetComponent<MonsterAnim> ();
            _bodyCollideDetector = transform.Find("noumenon").GetComponent<BodyCollideDetector> ();
            _extraDamageObject = GetComponent<Extra_DamageObject> ();
            _damageInfo = transform.Find ("noumenon/damageObject").GetComponent<DamageInfo> ();

            _monsterAnim.unactivated ();

            _animator = GetComponent<Animator> ();

            // Builds every whole-step point from LB_corner to RT_corner inclusive; for example LB
            // (0,-2) and RT (2,0) give 3×3 = 9 points. LB_corner must not exceed RT_corner on
            // either axis, or the grid has no points.
            _move_points_list = new List<Vector2>();
            for (float i= LB_corner.x; i<=RT_corner.x; i++) {
                for (float j=LB_corner.y; j<=RT_corner.y; j++) {
                    _move_points_list.Add(new Vector2(i,j));
                }
            }

            _attack_target_list = new List<Creature>();

            // Base cooldowns in seconds; each firing later scales them by a random factor.
            _attack0_interval = 5f;
            _attack1_interval = 20f;
            _attack2_interval = 3f;
            _skill_interval = 6f;

            // Random starting values stagger the first use of each attack; attack1, for instance,
            // may first be ready anywhere from 0 to 20 s in. These timers only count down while
            // Rest or Battle runs the attack checks, not during Ready.
            _attack0_timer = Random.Range (0f, _attack0_interval);
            _attack1_timer = Random.Range (0f, _attack1_interval);
            _attack2_timer = Random.Range (0f, _attack2_interval);
            _skill_timer = Random.Range (0f, _skill_interval);

            Start_HotFix ();
        }
        private void Start_HotFix () {

        }

        void Update () {
            // _isStartAI turns true 2 s after PaintingEnd, so nothing below runs during the
            // entrance.
            if (!_isStartAI) {
                return;
            }
            if (!photonView.isActived) {
                return;
            }

            // 死亡
            if (_isBossDead) {
                return;
            }
            // This block runs once: it sets _isBossDead, and from then on the check above returns
            // early every frame.
            if (!_monster.IsAlive) {
                _isBossDead = true;

                OthersOut_MoveCollideDetector othersOut_MoveCollideDetector = GetComponentInChildren<OthersOut_MoveCollideDetector> ();
                if (othersOut_MoveCollideDetector != null) {
                    othersOut_MoveCollideDetector.DisableDelay (5f);
                }
                if (_monster.ShadowCollider != null) {
                    _monster.ShadowCollider.enabled = false;
                }

                // Heroes in the list may be null, so each one is checked before its move handler
                // is flagged.
                foreach (Hero hero_item in _ddSystem.heros) {
                    if (hero_item != null) {
                        hero_item.moveHandler.needResetDir = true;
                    }
                }
                return;
            }

            // The death handling above runs on every client, while all AI decisions below run only
            // on the master client.
            if (!PhotonNetwork.IsMasterClient) {
                return;
            }
            // delay_ai_timer comes from BossAI; on the frame it crosses zero the boss's move
            // direction is flagged for reset, and the AI resumes on the next frame.
            if (delay_ai_timer > 0) {
                delay_ai_timer -= Time.deltaTime;
                if (delay_ai_timer <= 0) {
                    _monster.moveHandler.needResetDir = true;
                }
                return;
            }

            // 英雄全部死亡就不工作
            if (_ddSystem.isHerosDie ()) {
                // While every hero is dead, no timers, targets or moves change.
                return;
            }

            // 战斗状态准备时
            if (_state == PigKing_State.Ready) {
                // 侦测是否需要开启已经别的玩家打
                foreach (Hero hero_item in _ddSystem.heros) {
                    // Only the horizontal gap counts here; a hero within 12 units on x, at any
                    // height, starts Battle for 7–15 s.
                    if (hero_item != null && Mathf.Abs (hero_item.transform.position.x - transform.position.x) < 12f) {
                        _state = PigKing_State.Battle;
                        _state_timer = Random.Range (7f, 15f);
                        break;
                    }
                }
                // Any damage also starts Battle, even with no hero near; this check runs after the
                // loop, so it applies whatever the loop found.
                if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp) {
                    _state = PigKing_State.Battle;
                    _state_timer = Random.Range (7f, 15f);
                }

                Update_Ready_HotFix ();

            } else if (_state == PigKing_State.Rest) {
                // 休息状态
                _monsterAnim.idle ();

                // Rest still fires attacks; only the steering of UpdateBattleMove is left out.
                UpdateAttack0 ();
                UpdateAttack1 ();
                UpdateAttack2 ();
                UpdateSkill ();

                Update_Rest_HotFix ();

                // The phase timer stops while the "die" state plays. The switch back to Battle
                // also needs _run_timer above zero, and among the methods Update calls only
                // FlushAttackCD writes it, raising it to 1. In a fresh run the boss therefore
                // returns to Battle only after some attack has fired.
                if (_monsterAnim.isNotInState("die")) {
                    _state_timer -= Time.deltaTime;
                    if (_state_timer < 0 && _run_timer > 0) {
                        _state_timer = Random.Range (3f, 10f);
                        _state = PigKing_State.Battle;
                    }
                }
            } else if (_state == PigKing_State.Battle) {

                // Steering runs before the attack checks, so an attack fired in this frame starts
                // from the updated movement.
                UpdateBattleMove();

                UpdateAttack0 ();
                UpdateAttack1 ();
                UpdateAttack2 ();
                UpdateSkill ();

                Update_Battle_HotFix ();

                // When Battle ends the boss rests for 0.5–2 s, unless FlushAttackCD or the fall
                // chain has lengthened the timer.
                _state_timer -= Time.deltaTime;
                if (_state_timer < 0) {
                    _state = PigKing_State.Rest;
                    _state_timer = Random.Range (0.5f, 2f);
                }
            }

            // Both calls run in every state that reaches this point. UpdateAttackingMove comes
            // last, so inside an attack window its offsets replace the ones UpdateBattleMove wrote
            // in the same frame.
            UpdateAttackTargetList ();
            UpdateAttackingMove ();

            Update_HotFix ();

            Update_HotFix_0 ();
            Update_HotFix_1 ();
            Update_HotFix_2 ();
            Update_HotFix_3 ();
            Update_HotFix_4 ();
        }
        /// <summary>
        /// Each of these hook methods has an empty body, so the calls from Update change no state.
        /// </summary>
        private void Update_HotFix () {

        }
        private void Update_Ready_HotFix () {

        }
        private void Update_Rest_HotFix () {

        }
        private void Update_Battle_HotFix () {

        }
        private void Update_Weak_HotFix () {
            
        }
        private void Update_HotFix_0 () {

        }
        private void Update_HotFix_1 () {

        }
        private void Update_HotFix_2 () {

        }
        private void Update_HotFix_3 () {

        }
        private void Update_HotFix_4 () {

        }

        // ========

        private void Anim_HotFix_0 (string value) {

        }
        private void Anim_HotFix_1 (string value) {

        }
        private void Anim_HotFix_2 (string value) {

        }
        private void Anim_HotFix_3 (string value) {

        }
        private void Anim_HotFix_4 (string value) {

        }
        private void Anim_HotFix_5 (string value) {

        }
        private void Anim_HotFix_6 (string value) {

        }

        // ================开场

        public override void StartAnim() {
            // The base class runs its own entrance handling before the boss's timed entrance
            // starts.
            base.StartAnim ();

            _isHadStartAnim = true;

            // Started by its string name so that StopPainting's StopCoroutine("StartAnimProcess")
            // can stop it; Unity only stops a coroutine by name if it was started by name.
            StartCoroutine ("StartAnimProcess");
        }
        private IEnumerator StartAnimProcess() {
            _monsterAnim.born ();
            yield return new WaitForSeconds (0.1f);
            // Fixed spawn point; StopPainting uses the same position.
            transform.position = new Vector3 (10f, 0, 0);

            yield return new WaitForSeconds (0.5f);

            _ddSystem.camCtrl.Shake (0.5f, 0.05f);
            _ddSystem.joystickCtrl.SoftShakeJoystick (0.5f);
        }
        public override void StopPainting() {
            base.StopPainting ();

            StopCoroutine ("StartAnimProcess");

            // If the timed entrance never started, StopPainting plays the same born animation,
            // placement and shakes at once, with no waits.
            if (!_isHadStartAnim) {
                _monsterAnim.born ();
                transform.position = new Vector3 (10f, 0, 0);

                _ddSystem.camCtrl.Shake (0.5f, 0.05f);
                _ddSystem.joystickCtrl.SoftShakeJoystick (0.5f);
            }
        }
        public override void PaintingEnd() {
            base.PaintingEnd ();

            // 开场转场之后才能开始AI
            StartCoroutine(DelayStartAI());
        }
        /// <summary>
        /// Keeps the AI off for 2 s after the transition ends; Update checks the flag this
        /// coroutine sets.
        /// </summary>
        private IEnumerator DelayStartAI() {
            yield return new WaitForSeconds(2f);
            _isStartAI = true;
        }
        public override void BossDie() {
            base.BossDie ();
            // base.BossDie runs first, then the monster's die call; Update runs the death cleanup
            // on its next frame, once IsAlive is false.
            _monster.die ();
        }

        // ================攻击1 拿起

        private void UpdateAttack0() {

            // Cooldown pattern shared by every attack: the timer counts down only while positive,
            // and once it reaches zero or below the attack is ready and is checked every frame
            // until a target fits.
            if (_attack0_timer > 0) {
                _attack0_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || _attack_target_list.Count == 0)
                return;

            // 寻找相应的目标
            int tId = Random.Range (0, _attack_target_list.Count);
            // A random pick; a null or dead pick returns with the timer still ready, so the next
            // frame tries again with a new pick.
            Creature enemy_3D = _attack_target_list[tId];
            if (enemy_3D == null || !enemy_3D.IsAlive) {
                return;
            }
            float distanceX = Mathf.Abs(enemy_3D.transform.position.x - transform.position.x);
            float distanceY = Mathf.Abs(enemy_3D.transform.position.y - transform.position.y);
            // A narrow horizontal band on almost the same row: a target 3 units away and 0.1 units
            // higher fits, but one 1.5 units away does not.
            if (distanceX > 2 && distanceX < 4 && distanceY < 0.3f) {
                //攻击目标
                FlushAttackCD ();
                // The next use comes 4–6 s later (5 × 0.8..1.2).
                _attack0_timer = _attack0_interval * Random.Range (0.8f, 1.2f);

                TurnToTransform(enemy_3D.transform);

                _monsterAnim.attack0 ();
                // UpdateAttackingMove steers toward this Transform while the attack0 animation
                // plays.
                _attack0_target = enemy_3D.transform;
            }
        }

        // ================攻击2 落体

        private void UpdateAttack1() {

            if (_attack1_timer > 0) {
                _attack1_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || _attack_target_list.Count == 0)
                return;

            // 寻找相应的目标
            int tId = Random.Range (0, _attack_target_list.Count);
            Creature enemy_3D = _attack_target_list[tId];
            if (enemy_3D == null || !enemy_3D.IsAlive) {
                return;
            }
            float distanceX = Mathf.Abs(enemy_3D.transform.position.x - transform.position.x);
            float distanceY = Mathf.Abs(enemy_3D.transform.position.y - transform.position.y);
            // A much wider window (1–10 on x, under 5 on y); the cooldown is 20–30 s, since the
            // factor here is 1..1.5.
            if (distanceX > 1 && distanceX < 10 && distanceY < 5) {
                //攻击目标
                FlushAttackCD ();
                _attack1_timer = _attack1_interval * Random.Range (1f, 1.5f);

                TurnToTransform(enemy_3D.transform);

                _monsterAnim.attack1 ();
                // Kept for the attack1 lunge and for every repeat of the fall chain.
                _attack1_target = enemy_3D.transform;
            }
        }

        // 显示落体效果
        private void AnimEvt_Attack1FellDown() {

            // Two effects 1 unit to either side of the boss, each facing the boss; with dir 1 at x
            // 10, one sits at 9 facing +1 and the other at 11 facing -1.
            GameObject fartDown_eff1 = Instantiate (fart_effect);
            fartDown_eff1.transform.parent = _ddSystem.stageCtrl.cur_stage.effect_layer;
            fartDown_eff1.transform.position = transform.position - new Vector3(_monster.getDir()*1f,0,0);
            fartDown_eff1.GetComponent<Entity> ().changeDir (_monster.getDir ());

            GameObject fartDown_eff2 = Instantiate (fart_effect);
            fartDown_eff2.transform.parent = _ddSystem.stageCtrl.cur_stage.effect_layer;
            fartDown_eff2.transform.position = transform.position - new Vector3(- _monster.getDir()*1f,0,0);
            fartDown_eff2.GetComponent<Entity> ().changeDir (- _monster.getDir ());

            // Damage now hits both sides and stays that way until UpdateAttack2 sets Back again.
            _damageInfo.atk_dir = ActionInfo.AttackDir.Both;
        }
        // 循环展示落体效果
        private void AnimEvt_Attack1Loop() {
            // Runs only when no chain is active, so later loop events during a chain do nothing.
            if (_is_first_fellDown) {
                // Integer Random.Range excludes its upper bound, so the count is 2–7; the chain
                // loop runs count + 1 times.
                _fellDown_times = Random.Range (2, 8);
                _is_first_fellDown = false;

                // 自动接上！
                if (_monsterAnim.isNotInState ("die")) {
                    // StartCoroutine runs the coroutine up to its first yield at once, so
                    // "attack1" replaces "idle" within this same call.
                    _monsterAnim.animator.Play ("idle");
                    StartCoroutine(AnimEvt_Attack1FellDown_Process (_fellDown_times));
                }
            }
        }
        private IEnumerator AnimEvt_Attack1FellDown_Process(int times) {
            // Inclusive bound: with times = 4, attack1 plays 5 times, 1.35 s apart, about 6.75 s
            // in all.
            for (int i = 0; i <= times; i++) {
                if (_isBossDead) {
                    break;
                }
                // Faces the stored target again before every repeat; a destroyed target makes
                // TurnToTransform return without turning.
                TurnToTransform(_attack1_target);
                _monsterAnim.animator.Play ("attack1");

                // Resetting the phase timer on every repeat keeps Battle or Rest from ending
                // mid-chain.
                _state_timer = 3f;

                yield return new WaitForSeconds (1.35f);
            }
            // The lock stays on for 3 s more; a death that breaks the loop still waits out this
            // pause before the flag is reset.
            yield return new WaitForSeconds (3f);

            _is_first_fellDown = true;
        }

        // ================攻击0 突进

        private void UpdateAttack2() {

            // Same cooldown pattern as the other attacks, but no random pick: the whole list is
            // scanned in order.
            if (_attack2_timer > 0) {
                _attack2_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
                return;

            // The first target in range gets the setup. The boss flips once, and that target
            // becomes _attack2_target.
            foreach (Creature enemy_3D in _attack_target_list) {
                float distanceX = Mathf.Abs(enemy_3D.transform.position.x - transform.position.x);
                float distanceY = Mathf.Abs(enemy_3D.transform.position.y - transform.position.y);
                // Targets already knocked down are skipped; the window is 1.5–3 units on x and
                // under 0.3 on y.
                if (distanceX > 1.5f && distanceX < 3 && distanceY < 0.3f && !enemy_3D.IsFellDown) {
                    //攻击目标
                    FlushAttackCD ();
                    // Cooldown of 2.4–3.6 s (3 × 0.8..1.2).
                    _attack2_timer = _attack2_interval * Random.Range (0.8f, 1.2f);
                    // Flips the boss so its back faces the target, matching the Back damage
                    // direction.
                    _monster.changeDir (-_monster.getDir ());
                    _damageInfo.atk_dir = ActionInfo.AttackDir.Back;

                    _monsterAnim.attack2 ();

                    // The poison debuff rides on the damage object until AnimEvt_Fart clears it.
                    Debuff.DebuffInfo debuffData = Debuff.DebuffInfo.GetDebuffInfoByType (Debuff.DebuffType.Poisoned, 6, 5f, 3f);
                    _damageInfo.debuff_obj = debuffData;

                    _attack2_target = enemy_3D.transform;
                    break;
                }
            }
        }

        private void AnimEvt_Fart() {
            // The coroutine spawns its effect before its first yield, so the effect appears before
            // the debuff is cleared on the next line.
            StartCoroutine (Fart1_Process ());

            _damageInfo.debuff_obj = null;
        }

        private IEnumerator Fart1_Process() {
            // One effect 1 unit behind the boss, facing the boss's own direction.
            GameObject fart_eff = Instantiate (fart_effect);
            fart_eff.transform.parent = _ddSystem.stageCtrl.cur_stage.effect_layer;
            fart_eff.transform.position = transform.position - new Vector3(_monster.getDir()*1f,0,0);
            fart_eff.GetComponent<Entity> ().changeDir (_monster.getDir ());

            // Damage then hits both sides and stays that way until the next UpdateAttack2.
            _damageInfo.atk_dir = ActionInfo.AttackDir.Both;

            yield return new WaitForSeconds (5f);
        }

        // ================技能 闪烁

        private void UpdateSkill() {

            if (_skill_timer > 0) {
                _skill_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
                return;

            // Every matching target repeats the skill setup, and the last one
            // is kept as _skill_target.
            foreach (Creature enemy_3D in _attack_target_list) {
                float distanceX = Mathf.Abs(enemy_3D.transform.position.x - transform.position.x);
                float distanceY = Mathf.Abs(enemy_3D.transform.position.y - transform.position.y);
                // Window of 2–3.5 units on x and under 0.4 on y.
                if (distanceX > 2 && distanceX < 3.5f && distanceY < 0.4f) {
                    //攻击目标
                    FlushAttackCD ();
                    // Cooldown of 4.8–7.2 s; repeating this for several targets in the scan still
                    // leaves one cooldown value.
                    _skill_timer = _skill_interval * Random.Range (0.8f, 1.2f);

                    TurnToTransform(enemy_3D.transform);

                    _monsterAnim.skill ();

                    _skill_target = enemy_3D.transform;
                }
            }
        }

        // ================Battle 移动

        private Vector2 _dsh_move_dir;
        /// <summary>
        /// Scratch direction written by all three attack-movement branches, not only attack0.
        /// </summary>
        private Vector2 _atk0_move_dir;

        /// <summary>
        /// Hero the battle movement steers around; it is re-chosen every 1–3 s or as soon as it is
        /// null.
        /// </summary>
        private Transform move_target;
        private float reset_move_target_timer;
        private Vector2 move_2_p;
        /// <summary>
        /// A request for a new move point; UpdateBattleMove handles it on its next call.
        /// </summary>
        private bool isNeedResetMoveP;
        /// <summary>
        /// True while the boss walks to move_2_p instead of steering around move_target.
        /// </summary>
        private bool isMoveToP;
        /// <summary>
        /// True during a retreat from move_target, which lasts moveAway_timer seconds.
        /// </summary>
        private bool isMoveAway;
        private float moveAway_timer;

        private void UpdateRun() {

            if (_run_timer > 0) {
                _run_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
                return;

            // 寻找相应的目标
            int tId = Random.Range (0, _attack_target_list.Count);
            Creature enemy_3D = _attack_target_list[tId];
            if (enemy_3D == null || !enemy_3D.IsAlive) {
                return;
            }
            float distanceX = Mathf.Abs(enemy_3D.transform.position.x - transform.position.x);
            float distanceY = Mathf.Abs(enemy_3D.transform.position.y - transform.position.y);
            if (distanceX > 5 && distanceX < 10 && distanceY < 3) {
                //攻击目标
                FlushAttackCD ();
                _run_timer = _run_interval * Random.Range (0.8f, 1.2f);

                TurnToTransform(enemy_3D.transform);

                _monsterAnim.run ();
                _run_target = enemy_3D.transform;
            }

            // 跑起来才能放大
            if (!_monsterAnim.isNotInState("run")) {
                
                if (_dashAttack_timer > 0) {
                    _dashAttack_timer -= Time.deltaTime;
                    return;
                }

                float distanceX1 = Mathf.Abs(enemy_3D.transform.position.x - transform.position.x);
                float distanceY1 = Mathf.Abs(enemy_3D.transform.position.y - transform.position.y);
                if (distanceX1 > 1 && distanceX1 < 4 && distanceY1 < 2) {
                    _monsterAnim.dashAttack ();
                    _dashAttack_timer = _dashAttack_interval * Random.Range (0.8f, 1.2f);
                    _state = PigKing_State.Rest;
                    _state_timer = Random.Range (1f, 2f);
                }
            }
        }

        /// <summary>
        /// A null target leaves the facing unchanged.
        /// </summary>
        private void TurnToTransform(Transform target) {
            if (target == null) {
                return;
            }

            // A negative product means the target is behind: with dir 1, boss x 10 and target x 8
            // it is 1 × -2 < 0, so a turn is flagged. A target at exactly the same x causes no
            // turn.
            if (_monster.getDir () * (target.position.x - transform.position.x) < 0) {
                _monster.moveHandler.needTurn = true;
            }
        }

        // ================攻击处理



        private void UpdateAttackTargetList() {

            // Rebuilt at most once per second; between rebuilds an entry can die, which is why the
            // random-pick attacks check IsAlive again.
            if (_reset_target_list_timer > 0) {
                _reset_target_list_timer -= Time.deltaTime;
                return;
            }
            _reset_target_list_timer = 1f;

            _attack_target_list.Clear ();
            // Only direct children of hero_layer that have a living Creature component are kept.
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++) {
                Creature hero = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild (i).GetComponent<Creature>();
                if (hero != null && hero.IsAlive) {
                    _attack_target_list.Add (hero);
                }
            }
        }

        private void UpdateAttackingMove() {
            // Compares the full path hash of the current animator state; only the three named
            // states move the boss here.
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash ("Base Layer.attack0")) {
                if (_attack0_target != null) {
                    // Seconds since the state began: normalizedTime × length.
                    float time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    // The lunge runs from 0.4 to 0.975 s into attack0; outside that window this
                    // method writes no offsets.
                    if (time > 0.4f && time < 0.975f) {
                        Vector3 target_p = _attack0_target.position;
                        // Aims 0.2 units short of the target on the facing side: with dir 1 and
                        // the target at x 5, the aim is x 4.8.
                        target_p.x = target_p.x - _monster.getDir () * 0.2f;
                        _atk0_move_dir = (target_p - transform.position).normalized;
                        Vector2 temp_dis = target_p - transform.position;
                        // Within 0.1 units of the aim point the boss stops instead of jittering
                        // around it.
                        if (temp_dis.magnitude < 0.1f) {
                            _atk0_move_dir = Vector2.zero;
                        }
                        // A speed of 10 (5 × 2); the return keeps the later branches from also
                        // writing offsets.
                        Vector2 temp_move = _atk0_move_dir * _atk0_move_speed * 2f;
                        _monster.moveHandler.offset_x = temp_move.x;
                        _monster.moveHandler.offset_y = temp_move.y;
                        return;
                    }
                }
            } else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash ("Base Layer.attack1")) {
                if (_attack1_target != null) {
                    float time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    // The attack1 lunge window runs from 0.35 to 0.73 s, and each repeat of the
                    // fall chain replays it.
                    if (time > 0.35f && time < 0.73f) {
                        Vector3 target_p = _attack1_target.position;
                        // Aims 0.3 units past the target in the facing direction, so the boss
                        // lands over or beyond it.
                        target_p.x = target_p.x + _monster.getDir () * 0.3f;
                        _atk0_move_dir = (target_p - transform.position).normalized;
                        Vector2 temp_dis = target_p - transform.position;
                        if (temp_dis.magnitude < 0.1f) {
                            _atk0_move_dir = Vector2.zero;
                        }
                        // The fastest movement here: 25 units (5 × 5).
                        Vector2 temp_move = _atk0_move_dir * _atk0_move_speed * 5f;
                        _monster.moveHandler.offset_x = temp_move.x;
                        _monster.moveHandler.offset_y = temp_move.y;
                        return;
                    }
                }
            } else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash ("Base Layer.skill")) {
                // The skill moves toward _skill_target. With no skill target set, the skill
                // does not move the boss.
                if (_skill_target != null) {
                    float time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    // The skill has two windows with a short gap between them, 0.45–0.483 s, in
                    // which no offsets are written.
                    if (time > 0.1f && time < 0.45f) {
                        Vector3 target_p = _skill_target.position;
                        // The first window aims 1.2 units past the target at speed 4.5 (5 × 0.9).
                        target_p.x = target_p.x + _monster.getDir () * 1.2f;
                        _atk0_move_dir = (target_p - transform.position).normalized;
                        Vector2 temp_dis = target_p - transform.position;
                        if (temp_dis.magnitude < 0.1f) {
                            _atk0_move_dir = Vector2.zero;
                        }
                        Vector2 temp_move = _atk0_move_dir * _atk0_move_speed * 0.9f;
                        _monster.moveHandler.offset_x = temp_move.x;
                        _monster.moveHandler.offset_y = temp_move.y;
                        return;
                    } else if (time > 0.483f && time < 0.6f) {
                        Vector3 target_p = _skill_target.position;
                        // The second window aims 1.1 units short of the target, on the side the
                        // boss faces, at speed 9 (5 × 1.8).
                        target_p.x = target_p.x - _monster.getDir () * 1.1f;
                        _atk0_move_dir = (target_p - transform.position).normalized;
                        Vector2 temp_dis = target_p - transform.position;
                        if (temp_dis.magnitude < 0.1f) {
                            _atk0_move_dir = Vector2.zero;
                        }
                        Vector2 temp_move = _atk0_move_dir * _atk0_move_speed * 1.8f;
                        _monster.moveHandler.offset_x = temp_move.x;
                        _monster.moveHandler.offset_y = temp_move.y;
                        return;
                        }
                }
            }
        }

        // 确保自己不会提前进攻
        private void FlushAttackCD() {
            // Raises every cooldown and the phase timer to at least 1 s, so attacks cannot fire
            // back to back. For example, attack2 at 0.3 becomes 1, while attack1 at 12 stays 12.
            // The checks later in the same frame therefore only count down.
            if (_attack0_timer < 1f)
                _attack0_timer = 1f;
            if (_attack1_timer < 1f)
                _attack1_timer = 1f;
            if (_attack2_timer < 1f)
                _attack2_timer = 1f;
            if (_skill_timer < 1f)
                _skill_timer = 1f;

            if (_run_timer < 1f)
                _run_timer = 1f;
            if (_dashAttack_timer < 1f)
                _dashAttack_timer = 1f;

            // Also makes the current Rest or Battle phase last at least 1 s after an attack.
            if (_state_timer < 1f)
                _state_timer = 1f;
        }


        private void UpdateBattleMove() {

            // No steering while a fall chain or its 3 s pause is active.
            if (!_is_first_fellDown) {
                return;
            }

            // The countdown runs every call, so a null target triggers an immediate new choice.
            reset_move_target_timer -= Time.deltaTime;
            // 更新移动目标
            if (reset_move_target_timer < 0 || move_target == null) {
                // A dead current target is dropped here, so the nearest living hero is looked up
                // below.
                if (reset_move_target_timer < 0 && move_target != null) {
                    Creature create_comp = move_target.GetComponent<Creature> ();
                    if (create_comp != null && !create_comp.IsAlive) {
                        move_target = null;
                    }
                }

                // The next new choice comes 1–3 s later.
                reset_move_target_timer = Random.Range (1f, 3f);
                if (move_target == null) {
                    move_target = MyAI.getNearestTransform (_ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                } else {
                    // A live target is swapped for a random one that MyAI finds within 8 units; a
                    // null result keeps the current one.
                    Transform new_t = MyAI.getRandomTransformDiscovered (_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 8f);
                    if (new_t != null) {
                        move_target = new_t;
                    }
                }
            }
            // With no hero found, no movement offsets are written this frame.
            if (move_target == null) {
                return;
            }

            // 首先靠近理想位置
            if (isNeedResetMoveP) {
                isNeedResetMoveP = false;
                isMoveToP = true;

                // Picks a grid point from getSuitMoveP with limit 8 from the target and 4 from the
                // boss.
                move_2_p = getSuitMoveP (move_target, 8f, 4f);
            }


            // 移动
            if (_monsterAnim.move ()) {

                // Offsets are written only when _monsterAnim.move() returns true.
                if (isMoveToP) {
                    

                    Vector2 temp_dis = move_2_p - (Vector2)transform.position;
                    // The vertical gap is weighted ×4 before normalizing: a gap of (4,1) becomes
                    // (4,4), a 45° heading, so the boss lines up in depth early.
                    temp_dis.y = temp_dis.y * 4;
                    temp_dis = temp_dis.normalized * _monster.MoveSpeed*1.2f;
                    _monster.moveHandler.offset_x = temp_dis.x;
                    _monster.moveHandler.offset_y = temp_dis.y;

                    if ((move_target.position.x - transform.position.x) * _monster.getDir () < 0) {
                        _monster.moveHandler.needTurn = true;
                    }

                    // Arrival is judged by MyMath.DistanceYHalf under 0.2.
                    if (MyMath.DistanceYHalf (move_2_p, transform.position) < 0.2f) {
                        isMoveToP = false;
                    }
                } 
                else {
                    

                    // These distances are measured once and used by the close-range check further
                    // down.
                    float distanceYHalf = MyMath.DistanceYHalf (move_target.position, transform.position);
                    float distanceX = Mathf.Abs(move_target.position.x - transform.position.x);
                    float distanceY = Mathf.Abs(move_target.position.y - transform.position.y);

                    if (isMoveAway) {
                        
                        // Flees on x but closes in on y (y × 3), while the facing still follows
                        // the target.
                        Vector2 new_dir = move_target.position - transform.position;
                        new_dir.x *= -1;
                        new_dir.y *= 3;

                        new_dir = new_dir.normalized * _monster.MoveSpeed*1.3f;
                        _monster.moveHandler.offset_x = new_dir.x;
                        _monster.moveHandler.offset_y = new_dir.y;

                        if ((move_target.position.x - transform.position.x) * _monster.getDir () < 0) {
                            _monster.moveHandler.needTurn = true;
                        }

                        moveAway_timer -= Time.deltaTime;
                        // After the retreat the boss always drops to Rest; the 0.5–1.5 s timer is
                        // set only if it was in Battle.
                        if (moveAway_timer < 0) {
                            isMoveAway = false;
                            if (_state == PigKing_State.Battle) {
                                _state_timer = Random.Range (0.5f, 1.5f);
                            }
                            _state = PigKing_State.Rest;
                        }

                    } 
                    else {
                        // Same ×4 depth weighting as the walk to the move point, at plain
                        // MoveSpeed.
                        Vector2 new_dir = move_target.position - transform.position;
                        new_dir.y = new_dir.y * 4;
                        new_dir = new_dir.normalized * _monster.MoveSpeed;
                        _monster.moveHandler.offset_x = new_dir.x;
                        _monster.moveHandler.offset_y = new_dir.y;

                        if ((move_target.position.x - transform.position.x) * _monster.getDir () < 0) {
                            _monster.moveHandler.needTurn = true;
                        }

                        // 如果离敌人太近，那么就躲远一点
                        if (distanceYHalf < 3 || distanceX < distanceY) {
                            // Integer 0–9, so 4 of 10 outcomes choose a new move point and 6 of 10
                            // start a 0.5–1.5 s retreat.
                            if (Random.Range (0, 10) < 4) {
                                isNeedResetMoveP = true;
                                isMoveAway = false;
                            } else {
                                isMoveAway = true;
                                moveAway_timer = Random.Range (0.5f, 1.5f);
                            }
                        }
                    }

                }
            }

        }

        private void UpdateRunToTarget() {

            if (_run_target == null) {
                _state = PigKing_State.Rest;
                _state_timer = 1f;
                return;
            }
            if (_run_target.GetComponent<Creature> ().IsFellDown) {
                _state = PigKing_State.Rest;
                _state_timer = 1f;
                return;
            }
            _state_timer -= Time.deltaTime;
            if (_state_timer < 0) {
                _state = PigKing_State.Rest;
                _state_timer = Random.Range (1f, 2f);
            }

            if ((_run_target.position.x - transform.position.x) * _monster.getDir () < 0) {
                _state = PigKing_State.Rest;
                _state_timer = Random.Range (1f, 2f);
                return;
            }

            // 朝着目标方向追击敌人
            if (_monsterAnim.run ()) {

                Vector3 new_dir = _run_target.position - transform.position;

                new_dir.y = new_dir.y * 3;

                // 如果拐弯到边缘
                if (!_monster.moveHandler.canLeft || !_monster.moveHandler.canRight) {
                    if (transform.position.y < -1f) {
                        new_dir.y = 4;
                    } else if (transform.position.y > 1f) {
                        new_dir.y = -4;
                    }
                }

                new_dir = new_dir.normalized * _monster.MoveSpeed*1.3f;

                _monster.moveHandler.offset_x = new_dir.x;
                _monster.moveHandler.offset_y = new_dir.y;

                if (new_dir.x * _monster.getDir () < 0) {
                    _monster.moveHandler.needTurn = true;
                }
            }

            if (!_monsterAnim.isNotInState("beAttackedA") || !_monsterAnim.isNotInState("beAttackedB") || !_monsterAnim.isNotInState("beKnockedDown")) {
                _state = PigKing_State.Rest;
                    _state_timer = Random.Range (1f, 2f);
            }
        }

        /// <summary>
        /// 移动理想点：距离敌人3~away_2_target_max,且距离自己大于away_2_self_min
        /// </summary>
        /// <returns>The suit move p.</returns>
        private Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min) {
            // Fallback is the middle of the corner rectangle, e.g. LB (-8,-3) and RT (8,3) give
            // (0,0).
            Vector2 suit = new Vector2((LB_corner.x+RT_corner.x)/2f, (LB_corner.y+RT_corner.y)/2f);
            // At most 10 random samples; duplicates are possible, and if none fit, the fallback is
            // returned.
            for (int ii = 0; ii < 10; ii++) {
                int index = Random.Range (0, _move_points_list.Count);
                Vector2 test = _move_points_list [index];

                float test_2_target_DY = MyMath.DistanceYHalf (target.position, test);
                float test_2_self_DY = MyMath.DistanceYHalf (transform.position, test);

                float test_2_target_DX = Mathf.Abs (target.position.x - test.x);
                float test_2_target_DY1 = Mathf.Abs (target.position.y - test.y);

                // Accepts a point whose distance to the target lies between 3 and the limit, that
                // is far enough from the boss, and that is more beside the target than above or
                // below it.
                if (test_2_target_DY < away_2_target_max && test_2_target_DY > 3 && test_2_self_DY > away_2_self_min
                    && test_2_target_DX > test_2_target_DY1) {
                    return test;
                }
            }

            return suit;
        }

        /// <summary>
        /// base.SetSaveState writes its own record first; Transform targets, the target list and
        /// the move grid are not saved.
        /// </summary>
        public override void SetSaveState (TorritroStateObject saveDict) {
            base.SetSaveState (saveDict);
            saveDict.SetAttribute ("_isStartAI", this._isStartAI);
            saveDict.SetAttribute ("_isBossDead", this._isBossDead);
            // The enum is stored as its int value, and RestoreState casts it back.
            saveDict.SetAttribute ("_state", (int) this._state);
            saveDict.SetAttribute ("_state_timer", this._state_timer);
            saveDict.SetAttribute ("_isHadStartAnim", this._isHadStartAnim);
            saveDict.SetAttribute ("_attack0_timer", this._attack0_timer);
            saveDict.SetAttribute ("_attack1_timer", this._attack1_timer);
            saveDict.SetAttribute ("_fellDown_times", this._fellDown_times);
            saveDict.SetAttribute ("_is_first_fellDown", this._is_first_fellDown);
            saveDict.SetAttribute ("_attack2_timer", this._attack2_timer);
            saveDict.SetAttribute ("_skill_timer", this._skill_timer);
            saveDict.SetAttribute ("_run_timer", this._run_timer);
            saveDict.SetAttribute ("_dashAttack_timer", this._dashAttack_timer);
            saveDict.SetAttribute ("_reset_target_list_timer", this._reset_target_list_timer);
            // Vector2 fields are widened to Vector3 with z = 0 for storage.
            saveDict.SetAttribute ("_atk0_move_dir", (Vector3) this._atk0_move_dir);
            saveDict.SetAttribute ("_dsh_move_dir", (Vector3) this._dsh_move_dir);
            saveDict.SetAttribute ("reset_move_target_timer", this.reset_move_target_timer);
            saveDict.SetAttribute ("move_2_p", (Vector3) this.move_2_p);
            saveDict.SetAttribute ("isNeedResetMoveP", this.isNeedResetMoveP);
            saveDict.SetAttribute ("isMoveToP", this.isMoveToP);
            saveDict.SetAttribute ("isMoveAway", this.isMoveAway);
            saveDict.SetAttribute ("moveAway_timer", this.moveAway_timer);
        }
        /// <summary>
        /// Each key must match the one SetSaveState writes; fields without a key here, such as the
        /// targets, keep whatever this instance already holds.
        /// </summary>
        public override void RestoreState (TorritroStateObjectRestore saveDict) {
            base.RestoreState (saveDict);
            saveDict.TryGetAttribute ("_isStartAI", out this._isStartAI);
            saveDict.TryGetAttribute ("_isBossDead", out this._isBossDead);
            // The local int shadows the field name and is cast back to PigKing_State on the next
            // line.
            saveDict.TryGetAttribute ("_state", out int _state);
            this._state = (AI_Boss_PigKing.PigKing_State) _state;
            saveDict.TryGetAttribute ("_state_timer", out this._state_timer);
            saveDict.TryGetAttribute ("_isHadStartAnim", out this._isHadStartAnim);
            saveDict.TryGetAttribute ("_attack0_timer", out this._attack0_timer);
            saveDict.TryGetAttribute ("_attack1_timer", out this._attack1_timer);
            saveDict.TryGetAttribute ("_fellDown_times", out this._fellDown_times);
            saveDict.TryGetAttribute ("_is_first_fellDown", out this._is_first_fellDown);
            saveDict.TryGetAttribute ("_attack2_timer", out this._attack2_timer);
            saveDict.TryGetAttribute ("_skill_timer", out this._skill_timer);
            saveDict.TryGetAttribute ("_run_timer", out this._run_timer);
            saveDict.TryGetAttribute ("_dashAttack_timer", out this._dashAttack_timer);
            saveDict.TryGetAttribute ("_reset_target_list_timer", out this._reset_target_list_timer);
            // The stored Vector3 is narrowed back to Vector2 when it is assigned, dropping z.
            saveDict.TryGetAttribute ("_atk0_move_dir", out Vector3 _atk0_move_dir);
            this._atk0_move_dir = _atk0_move_dir;
            saveDict.TryGetAttribute ("_dsh_move_dir", out Vector3 _dsh_move_dir);
            this._dsh_move_dir = _dsh_move_dir;
            saveDict.TryGetAttribute ("reset_move_target_timer", out this.reset_move_target_timer);
            saveDict.TryGetAttribute ("move_2_p", out Vector3 move_2_p);
            this.move_2_p = move_2_p;
            saveDict.TryGetAttribute ("isNeedResetMoveP", out this.isNeedResetMoveP);
            saveDict.TryGetAttribute ("isMoveToP", out this.isMoveToP);
            saveDict.TryGetAttribute ("isMoveAway", out this.isMoveAway);
            saveDict.TryGetAttribute ("moveAway_timer", out this.moveAway_timer);
        }
    }
}

/*
 * Runs a boss enemy under Photon as a per-frame state machine. After the intro and painting
 * callbacks finish and a two-second delay passes, only the master client moves it through Ready,
 * Battle and Rest, and from Rest into Run, Recovery and back to Battle. Each state calls
 * cooldown-gated checks that take living creatures from a target list refreshed every second, turn
 * toward one and start an animation. UpdateAttackingMove then steers the body toward that target
 * during fixed time windows of those animations. FlushAttackCD links all cooldowns and the state
 * timer so any action delays the rest, and SetSaveState/RestoreState copy timers and flags to and
 * from a state object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using DrareRix;

namespace Solvenex
{
    public class AI_Boss_PigKingRed : BossAI
    {
        /// <summary>
        /// SetSaveState stores these as integers and RestoreState casts them back, so changing the
        /// numbers would misread states that are already saved.
        /// </summary>
        protected enum PigKing_State
        {
            None = -1,
            Ready = 0,
            Rest = 1,
            Battle = 2,
            Run = 3,
            Recovery = 4,
        }

        /// <summary>
        /// Prefab spawned by the wind animation event; its DamageInfo takes its damage from the
        /// body's own DamageInfo.
        /// </summary>
        public GameObject _wind_Effect;

        /// <summary>
        /// Corners of the walkable rectangle; Start fills a one-unit grid between them, and its
        /// centre is the fallback in getSuitMoveP. For example, corners (0,-2) and (2,0) give a 3
        /// by 3 grid of 9 points.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;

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
        /// Candidate destinations for repositioning in Battle; empty if a left-bottom coordinate is
        /// larger than the right-top one on either axis.
        /// </summary>
        private List<Vector2> _move_points_list;
        /// <summary>
        /// Alive creatures under the hero layer, rebuilt at most once per second by
        /// UpdateAttackTargetList and read by every attack check.
        /// </summary>
        private List<Creature> _attack_target_list;

        /// <summary>
        /// The default value 0 is Ready, and Start never assigns it, so a new boss waits in Ready
        /// until a hero comes near or it takes damage.
        /// </summary>
        private PigKing_State _state;
        /// <summary>
        /// Counts down the time left in the current state; FlushAttackCD raises it to at least one
        /// second whenever an action starts.
        /// </summary>
        private float _state_timer;

        /// <summary>
        /// Set by StartAnim so that StopPainting does not play the birth animation and shake a
        /// second time.
        /// </summary>
        private bool _isHadStartAnim;

        private float _attack0_timer;
        private float _attack0_interval;
        private Transform _attack0_target;
        private float _atk0_move_speed = 5f;
        /// <summary>
        /// Direction shared by every lunge window in UpdateAttackingMove, for attack0, attack1 and
        /// dashAttack alike, and recomputed each frame inside a window.
        /// </summary>
        private Vector2 _atk0_move_dir;

        private float _attack1_timer;
        private float _attack1_interval;
        private Transform _attack1_target;

        private float _attack3_timer;
        private float _attack3_interval;
        private Transform _attack3_target;

        private float _skill_timer;
        private float _skill_interval;

        private float _run_timer;
        private float _run_interval;

        private float _dashAttack_timer;
        private float _dashAttack_interval;
        private Transform _run_target;
        private float _dsh_move_speed = 5f;
        private Vector2 _dsh_move_dir;
        /// <summary>
        /// Number of times the boss turned to face its target during the current Run;
        /// UpdateRunToTarget ends the run when the target is behind it again after three turns.
        /// </summary>
        private int _run_turn_times;

        /// <summary>
        /// Throttles target list rebuilds to one per second.
        /// </summary>
        private float _reset_target_list_timer;

        /// <summary>
        /// 移动的目标
        /// </summary>
        private Transform move_target;
        /// <summary>
        /// 重置目标
        /// </summary>
        private float reset_move_target_timer;
        /// <summary>
        /// 需要移动到的位置
        /// </summary>
        private Vector2 move_2_p;
        /// <summary>
        /// 需要重置移动位置
        /// </summary>
        private bool isNeedResetMoveP;
        /// <summary>
        /// 移动中
        /// </summary>
        private bool isMoveToP;
        /// <summary>
        /// 远离目标
        /// </summary>
        private bool isMoveAway;
        /// <summary>
        /// Time left to back away before UpdateBattleMove drops into Rest.
        /// </summary>
        private float moveAway_timer;

        protected override void Start()
        {
            base.Start();

            // Depends on a scene object named "system" that carries the DDSystem holding the
            // heroes, stage and camera controllers.
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            _monster = GetComponent<Monster>();
            _monsterAnim = GetComponent<MonsterAnim>();
            // The body child "noumenon" supplies the collide detector, and its "damageObject"
            // child supplies the damage values copied to wind effects and changed during attack1.
            _bodyCollideDetector = transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            _extraDamageObject = GetComponent<Extra_DamageObject>();
            _damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            _animator = GetComponent<Animator>();

            // Steps of 1 from each lower corner coordinate up to the upper one, inclusive on both
            // axes.
            _move_points_list = new List<Vector2>();
            for (float i = LB_corner.x; i <= RT_corner.x; i += 1f)
            {
                for (float j = LB_corner.y; j <= RT_corner.y; j += 1f)
                {
                    _move_points_list.Add(new Vector2(i, j));
                }
            }
            _attack_target_list = new List<Creature>();

            // Base cooldowns in seconds. Each attack that fires scales its interval by a random
            // factor, so the pauses between uses vary.
            _attack0_interval = 8f;
            _attack1_interval = 5f;
            _attack3_interval = 5f;
            _skill_interval = 1f;
            _dashAttack_interval = 3f;
            _run_interval = 30f;

            // Random starting phases keep the attacks from all becoming ready on the same first
            // frame; only the skill starts ready.
            _attack0_timer = Random.Range(0f, _attack0_interval);
            _attack1_timer = Random.Range(0f, _attack1_interval);
            _attack3_timer = Random.Range(0f, _attack3_interval);
            _skill_timer = 0f;
            _dashAttack_timer = Random.Range(0f, _dashAttack_interval);
            _run_timer = Random.Range(0f, _run_interval);

            Start_HotFix();
        }

        private void Start_HotFix() { }

        private void Update()
        {
            // Nothing runs until DelayStartAI sets _isStartAI, two seconds after PaintingEnd, and
            // once death has been handled _isBossDead stops all further work.
            if (!_isStartAI) { return; }
            if (!photonView.isActived) { return; }
            if (_isBossDead) { return; }
            // Placed before the master-client check so every client tears down its local colliders
            // and resets hero facing; _isBossDead makes this run once.
            if (!_monster.IsAlive)
            {
                _isBossDead = true;

                OthersOut_MoveCollideDetector otherCom = GetComponentInChildren<OthersOut_MoveCollideDetector>();
                if (null != otherCom) { otherCom.DisableDelay(5f); }
                if (null != _monster.ShadowCollider) { _monster.ShadowCollider.enabled = false; }
                foreach (Hero item in _ddSystem.heros)
                {
                    if (null != item)
                    {
                        item.moveHandler.needResetDir = true;
                    }
                }
                return;
            }
            // From here on only the master client decides movement and attacks.
            if (!PhotonNetwork.IsMasterClient) { return; }
            // While the inherited delay is positive the master only counts it down. On the frame
            // it reaches zero the move handler is told to reset direction, and the state logic
            // resumes on the next frame.
            if (delay_ai_timer > 0f)
            {
                delay_ai_timer -= Time.deltaTime;
                if (delay_ai_timer <= 0f)
                {
                    _monster.moveHandler.needResetDir = true;
                }
                return;
            }
            if (_ddSystem.isHerosDie()) { return; }

            // Enters Battle, for 3 to 10 seconds, when any hero is within 12 units horizontally or
            // the boss has lost any HP. The HP check also covers damage taken at range.
            if (_state == PigKing_State.Ready)
            {       
                foreach (Hero item in _ddSystem.heros)
                {
                    if (item != null && Mathf.Abs(item.transform.position.x - transform.position.x) < 12f)
                    {
                        _state = PigKing_State.Battle;
                        _state_timer = Random.Range(3f, 10f);
                        break;
                    }
                }
                if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
                {
                    _state = PigKing_State.Battle;
                    _state_timer = Random.Range(3f, 10f);
                }
                Update_Ready_HotFix();
            }
            else if (_state == PigKing_State.Rest)
            {
                // Rest stands still but can still use its three attacks at targets in range.
                _monsterAnim.idle();
                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack3();
                Update_Rest_HotFix();

                if (_monsterAnim.isNotInState("die"))//不能覆盖die动画
                {
                    _state_timer -= Time.deltaTime;
                    // When Rest runs out, the boss goes to Run only if the run cooldown has
                    // elapsed, and to Battle otherwise. UpdateRun is called right after the switch
                    // so skillB can start on that frame if a target is 5 to 10 units away.
                    if (_state_timer < 0f)
                    {
                        if (_run_timer > 0f)
                        {
                            _state_timer = Random.Range(3f, 10f);
                            _state = PigKing_State.Battle;
                        }
                        else
                        {
                            _state_timer = Random.Range(15f, 17f);
                            _state = PigKing_State.Run;
                            _run_turn_times = 0;
                            UpdateRun();
                        }
                    }
                }
            }
            else if (_state == PigKing_State.Battle)
            {
                // UpdateRun here only counts the run cooldown down, because it returns unless the
                // state is Run. Rest reads that cooldown when it decides whether to run.
                UpdateBattleMove();
                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack3();
                UpdateRun();
                Update_Battle_HotFix();
                // Battle ends in a short Rest of 0.5 to 2 seconds. UpdateBattleMove can also
                // switch to Rest on its own after backing away.
                _state_timer -= Time.deltaTime;
                if (_state_timer < 0f)
                {
                    _state = PigKing_State.Rest;
                    _state_timer = Random.Range(0.5f, 2f);
                }
            }
            else if (_state == PigKing_State.Run)
            {     
                // Retargets on every Run frame to the transform MyAI.getFarthestTransform returns
                // for the hero layer, replacing the target UpdateRun set.
                _run_target = MyAI.getFarthestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                UpdateRunToTarget();
                // A run lasts 15 to 17 seconds unless UpdateRunToTarget ends it early by switching
                // to Recovery or Rest.
                _state_timer -= Time.deltaTime;
                if (_state_timer < 0f)
                {
                    _state = PigKing_State.Recovery;
                    _state_timer = Random.Range(2f, 2.5f);
                    _run_turn_times = 0;
                }
            }
            else if (_state == PigKing_State.Recovery)
            {
                // Recovery plays skillA on its own cooldown. After an early end of a run the state
                // timer is 0, so Recovery ends on the next frame unless a skill cast raises the
                // timer to 1 through FlushAttackCD.
                UpdateSkill();
                _state_timer -= Time.deltaTime;
                if (_state_timer < 0f)
                {
                    _state = PigKing_State.Battle;
                    _state_timer = Random.Range(0.5f, 2f);
                }
            }

            // These run in every state past the early returns, Ready included, so targets are
            // tracked and lunges are applied whatever the current state is.
            UpdateAttackTargetList();
            UpdateAttackingMove();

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
        private void Update_Weak_HotFix() { }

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

        public override void StartAnim()
        {
            // Marks the intro as played so StopPainting will not repeat the birth animation and
            // the shake.
            base.StartAnim();
            _isHadStartAnim = true;
            StartCoroutine("StartAnimProcess");
        }
        /// <summary>
        /// Walks the boss toward x=10 for 1.8 seconds at a speed sized for the 8 units from x=18 to
        /// x=10, so 8 / 1.8 ≈ 4.44 units per second. The direction comes from the current position
        /// each frame, so the walk aims at x=10 even if it starts elsewhere. Half a second later it
        /// shakes the camera and the joystick.
        /// </summary>
        IEnumerator StartAnimProcess()
        {
            _monsterAnim.born();
            Vector2 startPos = new Vector2(18f, 0f);
            float timer = 0f;
            float time = 1.8f;
            Vector2 targetPos = new Vector2(10f, 0f);
            float moveSpeed = (targetPos - startPos).magnitude / time;
            while (timer < time)
            {
                Vector2 moveV = (targetPos - (Vector2)transform.position).normalized * moveSpeed;
                _monster.moveHandler.offset_x = moveV.x;
                _monster.moveHandler.offset_y = moveV.y;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(0.5f);
            _ddSystem.camCtrl.Shake(0.5f, 0.05f);
            _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
        }

        public override void StopPainting()
        {
            // Stopping the coroutine by its string name matches how StartAnim started it; if the
            // intro never ran, the birth animation and shake are played at once instead.
            base.StopPainting();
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
            // The AI starts two seconds after the painting ends, through DelayStartAI setting
            // _isStartAI.
            StartCoroutine(DelayStartAI());
        }
        IEnumerator DelayStartAI()
        {
            yield return new WaitForSeconds(2f);
            _isStartAI = true;
        }

        public override void BossDie()
        {
            base.BossDie();
            _monster.die();
        }

        /// <summary>
        /// After its cooldown expires it tries once per frame: it picks one random target and fires
        /// only if that target is 1 to 5 units away horizontally and under 0.4 vertically. For
        /// example, a target 3 units to the side and 0.2 up fires, and the next cooldown is 8 × 0.8
        /// to 1.2, which is 6.4 to 9.6 seconds. A random pick that is out of range just waits for
        /// the next frame.
        /// </summary>
        private void UpdateAttack0()
        {
            if (_attack0_timer > 0f)
            {
                _attack0_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || _attack_target_list.Count == 0)
            {
                return;
            }
            int idx = Random.Range(0, _attack_target_list.Count);
            Creature tar = _attack_target_list[idx];
            if (null == tar || !tar.IsAlive)
            {
                return;
            }
            float xDis = Mathf.Abs(tar.transform.position.x - transform.position.x);
            float yDis = Mathf.Abs(tar.transform.position.y - transform.position.y);
            if (xDis > 1f && xDis < 5f && yDis < 0.4f)
            {
                // Flushing first puts every other action on at least one second of cooldown;
                // attack0's own timer is then set to its full random cooldown.
                FlushAttackCD();
                _attack0_timer = _attack0_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(tar.transform);
                _monsterAnim.attack0();
                // Stored so UpdateAttackingMove can lunge toward this target while attack0 plays.
                _attack0_target = tar.transform;
            }
        }

        /// <summary>
        /// 对应动画事件
        /// </summary>
        void AnimEvt_CreateWindEffect()
        {
            // Animation event handler. The spawn runs in a coroutine and finishes within the same
            // frame, before its single yield.
            StartCoroutine(AnimEvt_CreateWindEffect_Process());
        }
        IEnumerator AnimEvt_CreateWindEffect_Process()
        {
            GameObject windEffect = Instantiate(_wind_Effect);
            windEffect.transform.SetParent(_ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            // Spawned 2 × getDir() along x from the boss, with the effect's direction set to match
            // the boss's.
            windEffect.transform.position = transform.position + new Vector3(2 * _monster.getDir(), 0f, 0f);
            windEffect.GetComponent<Entity>().changeDir(_monster.getDir());
            DamageInfo info = windEffect.GetComponentInChildren<DamageInfo>();
            info.attacker_team_type = Creature.TeamType.Enemy;
            info.damage = _damageInfo.damage;
            // Team, damage and hard value are set here so the effect hits heroes with the body's
            // current damage and a fixed hard value of 25.
            info.hard_value = 25;
            yield return null;
        }

        /// <summary>
        /// Same scheme as attack0 with a tighter window of 1.5 to 4 horizontally and under 0.5
        /// vertically, and a longer cooldown of 5 × 1 to 1.5, which is 5 to 7.5 seconds.
        /// </summary>
        private void UpdateAttack1()
        {
            if (_attack1_timer > 0f)
            {
                _attack1_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || _attack_target_list.Count == 0)
            {
                return;
            }
            int idx = Random.Range(0, _attack_target_list.Count);
            Creature tar = _attack_target_list[idx];
            if (null == tar || !tar.IsAlive)
            {
                return;
            }
            float xDis = Mathf.Abs(tar.transform.position.x - transform.position.x);
            float yDis = Mathf.Abs(tar.transform.position.y - transform.position.y);
            if (xDis > 1.5f && xDis < 4f && yDis < 0.5f)
            {
                FlushAttackCD();
                _attack1_timer = _attack1_interval * Random.Range(1f, 1.5f);
                TurnToTransform(tar.transform);
                _monsterAnim.attack1();
                _attack1_target = tar.transform;
            }
        }

        /// <summary>
        /// Unlike attack0 and attack1 it checks every target in list order rather than one random
        /// pick, and it does not turn the boss first. Its window is 0.5 to 6 horizontally and under
        /// 0.3 vertically, with a cooldown of 4 to 6 seconds; later matches overwrite
        /// _attack3_target.
        /// </summary>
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
            foreach (Creature tarItem in _attack_target_list)
            {
                float xDis = Mathf.Abs(tarItem.transform.position.x - transform.position.x);
                float yDis = Mathf.Abs(tarItem.transform.position.y - transform.position.y);
                if (xDis > 0.5f && xDis < 6f && yDis < 0.3f)
                {
                    FlushAttackCD();
                    _attack3_timer = _attack3_interval * Random.Range(0.8f, 1.2f);
                    _monsterAnim.attack3();
                    _attack3_target = tarItem.transform;
                }
            }
        }

        /// <summary>
        /// Needs no target. It is called only in Recovery and cross-fades to skillA over 0.1
        /// seconds with a cooldown of 0.8 to 1.2 seconds.
        /// </summary>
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
            FlushAttackCD();
            _skill_timer = _skill_interval * Random.Range(0.8f, 1.2f);
            _monsterAnim.animator.CrossFade("skillA", 0.1f);
        }

        /// <summary>
        /// Acts only in the Run state. It starts skillB when a random target is 5 to 10 units away
        /// horizontally and under 3 vertically, then sets a run cooldown of 30 × 0.8 to 1.2, which
        /// is 24 to 36 seconds.
        /// </summary>
        private void UpdateRun()
        {
            if (_run_timer > 0f)
            {
                _run_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk() || _attack_target_list.Count == 0)
            {
                return;
            }
            if (_state != PigKing_State.Run) { return; }

            int idx = Random.Range(0, _attack_target_list.Count);
            Creature tar = _attack_target_list[idx];
            if (null == tar || !tar.IsAlive)
            {
                return;
            }
            float xDis = Mathf.Abs(tar.transform.position.x - transform.position.x);
            float yDis = Mathf.Abs(tar.transform.position.y - transform.position.y);
            if (xDis > 5f && xDis < 10f && yDis < 3f)
            {
                FlushAttackCD();
                _run_timer = _run_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(tar.transform);
                _monsterAnim.skillB();
                _run_target = tar.transform;
            }
        }

        /// <summary>
        /// 对应动画事件
        /// </summary>
        void AnimEvt_Run()
        {
            if (!_monster.IsAlive) { return; }
            if (_isBossDead) { return; }
            Transform far = MyAI.getFarthestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 10f);
            if (far)
            {
                _monsterAnim.animator.CrossFade("run", 0.1f);
            }
        }

        /// <summary>
        /// 向目标转身
        /// </summary>
        private void TurnToTransform(Transform target)
        {
            // A negative product means the target lies on the side opposite the facing direction.
            // For example, with getDir() of 1 and a target 3 units lower in x, the product is -3
            // and a turn is requested; a target level in x never triggers a turn.
            if (_monster.getDir() * (target.position.x - transform.position.x) < 0f)
            {
                _monster.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// The list is rebuilt at most once per second, and between rebuilds the attack checks may
        /// see creatures that have since died. Attack0, attack1 and UpdateRun skip a random pick
        /// that is null or not alive.
        /// </summary>
        private void UpdateAttackTargetList()
        {
            if (_reset_target_list_timer > 0f)
            {
                _reset_target_list_timer -= Time.deltaTime;
                return;
            }
            _reset_target_list_timer = 1f;

            _attack_target_list.Clear();
            // Any child of the hero layer with a live Creature component is a target, not only
            // Hero objects.
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Creature heroItem = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (null != heroItem && heroItem.IsAlive)
                {
                    _attack_target_list.Add(heroItem);
                }
            }
        }

        /// <summary>
        /// Steers lunges by how far the current animation state has run: normalizedTime × length
        /// gives seconds into the clip. Each window aims at a point a fixed distance short of the
        /// target along the facing axis and stops once within 0.1 of it, so the boss does not
        /// jitter on the spot.
        /// </summary>
        private void UpdateAttackingMove()
        {
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                if (null != _attack0_target)
                {
                    float time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    // Between 0.217 and 0.283 seconds into attack0 the boss moves at 5 × 1.5 = 7.5
                    // units per second toward a point 1.5 units short of the target.
                    if (time > 0.217f && time < 0.283f)
                    {
                        Vector3 targetPos = _attack0_target.position;
                        targetPos.x = targetPos.x - _monster.getDir() * 1.5f;
                        _atk0_move_dir = (targetPos - transform.position).normalized;
                        Vector2 dout = targetPos - transform.position;
                        if (dout.magnitude < 0.1f)
                        {
                            _atk0_move_dir = Vector2.zero;
                        }
                        Vector2 moveV = _atk0_move_dir * _atk0_move_speed * 1.5f;
                        _monster.moveHandler.offset_x = moveV.x;
                        _monster.moveHandler.offset_y = moveV.y;
                    }
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
                if(null != _attack1_target)
                {
                    float time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;

                    // Attack1 has three lunges: 0.183 to 0.533 seconds at 6.5 units per second
                    // stopping 1.3 units short, 0.767 to 0.817 seconds at 5.5 stopping 1.1 short,
                    // and 1.45 to 1.85 seconds at 7.5 stopping 1.1 short.
                    if (time > 0.183f && time < 0.533f)
                    {
                        Vector3 targetPos = _attack1_target.position;
                        targetPos.x = targetPos.x - _monster.getDir() * 1.3f;
                        _atk0_move_dir = (targetPos - transform.position).normalized;
                        Vector2 dout = targetPos - transform.position;
                        if (dout.magnitude < 0.1f)
                        {
                            _atk0_move_dir = Vector2.zero;
                        }
                        Vector2 moveV = _atk0_move_dir * _atk0_move_speed * 1.3f;
                        _monster.moveHandler.offset_x = moveV.x;
                        _monster.moveHandler.offset_y = moveV.y;
                    }
                    else if (time >= 0.767f && time < 0.817f)
                    {
                        Vector3 targetPos = _attack1_target.position;
                        targetPos.x = targetPos.x - _monster.getDir() * 1.1f;
                        _atk0_move_dir = (targetPos - transform.position).normalized;
                        Vector2 dout = targetPos - transform.position;
                        if (dout.magnitude < 0.1f)
                        {
                            _atk0_move_dir = Vector2.zero;
                        }
                        Vector2 moveV = _atk0_move_dir * _atk0_move_speed * 1.1f;
                        _monster.moveHandler.offset_x = moveV.x;
                        _monster.moveHandler.offset_y = moveV.y;
                    }
                    else if (time >= 1.45f && time < 1.85f)
                    {
                        Vector3 targetPos = _attack1_target.position;
                        targetPos.x = targetPos.x - _monster.getDir() * 1.1f;
                        // The last window also sets the body's hard value to 25 and turns the boss
                        // back toward the target before it lunges.
                        _damageInfo.hard_value = 25;
                        TurnToTransform(_attack1_target.transform);
                        _atk0_move_dir = (targetPos - transform.position).normalized;
                        Vector2 dout = targetPos - transform.position;
                        if (dout.magnitude < 0.1f)
                        {
                            _atk0_move_dir = Vector2.zero;
                        }
                        Vector2 moveV = _atk0_move_dir * _atk0_move_speed * 1.5f;
                        _monster.moveHandler.offset_x = moveV.x;
                        _monster.moveHandler.offset_y = moveV.y;
                    }
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
            {
                if (null != _run_target)
                {
                    float time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    // The dash aims at the run target from 0.05 to 0.5 seconds in, at 5 × 1.7 =
                    // 8.5 units per second, stopping 1.4 units short.
                    if (time > 0.05f && time < 0.5f)
                    {
                        Vector3 targetPos = _run_target.position;
                        targetPos.x = targetPos.x - _monster.getDir() * 1.4f;
                        _atk0_move_dir = (targetPos - transform.position).normalized;
                        Vector2 dout = targetPos - transform.position;
                        if (dout.magnitude < 0.1f)
                        {
                            _atk0_move_dir = Vector2.zero;
                        }
                        Vector2 moveV = _atk0_move_dir * _atk0_move_speed * 1.7f;
                        _monster.moveHandler.offset_x = moveV.x;
                        _monster.moveHandler.offset_y = moveV.y;
                    }
                }
            }
        }

        /// <summary>
        /// Raises every cooldown and the state timer to at least one second and never lowers one.
        /// For example, an attack1 timer of 0.3 becomes 1, while an attack0 timer of 6.2 stays as
        /// it is. The current state therefore also lasts at least another second after any action
        /// starts.
        /// </summary>
        private void FlushAttackCD()
        {
            if (_attack0_timer < 1f)
            {
                _attack0_timer = 1f;
            }
            if (_attack1_timer < 1f)
            {
                _attack1_timer = 1f;
            }
            if (_attack3_timer < 1f)
            {
                _attack3_timer = 1f;
            }
            if (_skill_timer < 1f)
            {
                _skill_timer = 1f;
            }
            if (_run_timer < 1f)
            {
                _run_timer = 1f;
            }
            if (_dashAttack_timer < 1f)
            {
                _dashAttack_timer = 1f;
            }
            if (_state_timer < 1f)
            {
                _state_timer = 1f;
            }
        }

        private void UpdateBattleMove()
        {
            // Every 1 to 3 seconds, or at once when there is no target, a dead target is dropped.
            // The boss then takes MyAI.getNearestTransform if it has no target, and otherwise
            // switches to MyAI.getRandomTransformDiscovered within 8 when that returns one.
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0f || null == move_target)
            {
                if (reset_move_target_timer < 0f && null != move_target)
                {
                    Creature targetCreature = move_target.GetComponent<Creature>();
                    if (null != targetCreature && !targetCreature.IsAlive) { move_target = null; }
                }
                reset_move_target_timer = Random.Range(1f, 3f);
                if (null == move_target)
                {
                    move_target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
                else
                {
                    Transform randomTarget = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 8f);
                    if (randomTarget) { move_target = randomTarget; }
                }
            }
            if (null == move_target) { return; }

            // Picks a spot 3 to 8 units from the target and more than 4 from the boss, and starts
            // walking there.
            if (isNeedResetMoveP)
            {
                isNeedResetMoveP = false;
                isMoveToP = true;
                move_2_p = getSuitMoveP(move_target, 8f, 4f);
            }

            // Steering only happens on frames when _monsterAnim.move() returns true.
            if (_monsterAnim.move())
            {
                if (isMoveToP)
                {
                    Vector2 moveV = move_2_p - (Vector2)(transform.position);
                    // Stretching y by 4 before normalising gives vertical alignment more weight.
                    // The boss walks at 1.2 times its move speed while still facing the target,
                    // and it stops once within 0.2 of the chosen point.
                    moveV.y = moveV.y * 4f;
                    moveV = moveV.normalized * _monster.MoveSpeed * 1.2f;
                    _monster.moveHandler.offset_x = moveV.x;
                    _monster.moveHandler.offset_y = moveV.y;
                    if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0f)
                    {
                        _monster.moveHandler.needTurn = true;
                    }
                    if (MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
                    {
                        isMoveToP = false;
                    }
                }
                else
                {
                    float yxDis = MyMath.DistanceYHalf(move_target.position, transform.position);
                    float xDis = Mathf.Abs(move_target.position.x - transform.position.x);
                    float yDis = Mathf.Abs(move_target.position.y - transform.position.y);
                    // Backing away flips x and triples y, so the boss retreats horizontally while
                    // still closing the vertical gap, at 1.3 times its move speed. When the timer
                    // ends it drops into Rest, and a Battle rest is then set to 0.5 to 1.5
                    // seconds.
                    if (isMoveAway)
                    {
                        Vector2 moveV = move_target.position - transform.position;
                        moveV.x *= -1f;
                        moveV.y *= 3f;
                        moveV = moveV.normalized * _monster.MoveSpeed * 1.3f;
                        _monster.moveHandler.offset_x = moveV.x;
                        _monster.moveHandler.offset_y = moveV.y;
                        if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0f)
                        {
                            _monster.moveHandler.needTurn = true;
                        }
                        moveAway_timer -= Time.deltaTime;
                        if (moveAway_timer < 0f)
                        {
                            isMoveAway = false;
                            if (_state == PigKing_State.Battle)
                            {
                                _state_timer = Random.Range(0.5f, 1.5f);
                            }
                            _state = PigKing_State.Rest;
                        }
                    }
                    else
                    {
                        // Approaching weights y by 4. For example, an offset of (4, 0.5) becomes
                        // (4, 2), which normalises to about (0.89, 0.45) rather than the raw
                        // (0.99, 0.12).
                        Vector2 moveV = move_target.position - transform.position;
                        moveV.y = moveV.y * 4f;
                        moveV = moveV.normalized * _monster.MoveSpeed;
                        _monster.moveHandler.offset_x = moveV.x;
                        _monster.moveHandler.offset_y = moveV.y;
                        if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0f)
                        {
                            _monster.moveHandler.needTurn = true;
                        }
                        // When the boss is close (under 3) or the target is offset more vertically
                        // than horizontally, Random.Range(0,10) < 4 gives a 40% chance to pick a
                        // new spot; otherwise it backs away for 0.5 to 1.5 seconds.
                        if (yxDis < 3f || xDis < yDis)
                        {
                            if (Random.Range(0, 10) < 4)
                            {
                                isNeedResetMoveP = true;
                                isMoveAway = false;
                            }
                            else
                            {
                                isMoveAway = true;
                                moveAway_timer = Random.Range(0.5f, 1.5f);
                            }
                        }
                    }
                }
            }
        }

        private void UpdateRunToTarget()
        {
            // With no run target the run stops and the boss rests for one second.
            if (null == _run_target)
            {
                _state = PigKing_State.Rest;
                _state_timer = 1f;
                return;
            }

            // A fallen target ends the run only once the state timer is at most 7, which is 8 to
            // 10 seconds into a 15 to 17 second run. The run then becomes Recovery with skillA,
            // and the run cooldown is reset to 24 to 36 seconds.
            if (_run_target.GetComponent<Creature>().IsFellDown && _state_timer <= 7f)
            {       
                _monsterAnim.animator.CrossFade("skillA", 0.1f);
                _state = PigKing_State.Recovery;
                _state_timer = 0f;
                _run_timer = _run_interval * Random.Range(0.8f, 1.2f);
                return;
            }

            // Dash checks happen only while the run animation plays. When the dash timer drops
            // below zero, dashAttack starts if the target is 2 to 4 units away horizontally and
            // under 1 vertically, and the timer resets to 2.4 to 3.6 seconds whether or not the
            // dash fired.
            if (!_monsterAnim.isNotInState("run"))
            {
                if (_dashAttack_timer < 0f)
                {
                    float xDis = Mathf.Abs(_run_target.transform.position.x - transform.position.x);
                    float yDis = Mathf.Abs(_run_target.transform.position.y - transform.position.y);
                    if (xDis > 2f && xDis < 4f && yDis < 1f)
                    {
                        _monsterAnim.dashAttack();
                    }
                    _dashAttack_timer = _dashAttack_interval * Random.Range(0.8f, 1.2f);
                }
                else
                {
                    _dashAttack_timer -= Time.deltaTime;
                }
            }

            // Each time the target ends up behind the boss a turn is counted. On the fourth time
            // the run ends in Recovery instead of turning again.
            if ((_run_target.position.x - transform.position.x) * _monster.getDir() < 0f)
            {
                if (_run_turn_times >= 3)
                {
                    _monsterAnim.animator.CrossFade("skillA", 0.1f);
                    _state = PigKing_State.Recovery;
                    _state_timer = 0f;
                    _run_timer = _run_interval * Random.Range(0.8f, 1.2f);
                    return;
                }
                _run_turn_times++;
                TurnToTransform(_run_target);
            }

            if (_monsterAnim.run())
            {
                Vector3 moveV = _run_target.position - transform.position;
                // Y is weighted by 3. When movement left or right is blocked and the boss is
                // outside the band from -1 to 1, y is replaced by 4 or -4 so it slides back toward
                // that band; at y=-1.5 for example, y becomes 4. The boss runs at 1.5 times its
                // move speed.
                moveV.y = moveV.y * 3f;
                if (!_monster.moveHandler.canLeft || !_monster.moveHandler.canRight)
                {
                    if (transform.position.y < -1f)
                    {
                        moveV.y = 4f;
                    }
                    else if (transform.position.y > 1f)
                    {
                        moveV.y = -4f;
                    }
                }
                moveV = moveV.normalized * _monster.MoveSpeed * 1.5f;
                _monster.moveHandler.offset_x = moveV.x;
                _monster.moveHandler.offset_y = moveV.y;
                if (moveV.x * _monster.getDir() < 0f)
                {
                    _monster.moveHandler.needTurn = true;
                }
            }

            // Being hit or knocked down interrupts the run in the same way as a fallen target:
            // skillA, then Recovery, and a fresh run cooldown.
            if (!_monsterAnim.isNotInState("beAttackedA") || !_monsterAnim.isNotInState("beAttackedB") || !_monsterAnim.isNotInState("beKnockedDown"))
            {
                _monsterAnim.animator.CrossFade("skillA", 0.1f);
                _state = PigKing_State.Recovery;
                _state_timer = 0f;
                _run_timer = _run_interval * Random.Range(0.8f, 1.2f);
            }
        }

        /// <summary>
        /// 获取一个适合的攻击坐标
        /// </summary>
        Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            // Fallback spot, the centre of the rectangle. For example, corners (-8,-3) and (8,1)
            // give (0,-1).
            Vector2 dv = new Vector2((LB_corner.x + RT_corner.x) / 2f, (LB_corner.y + RT_corner.y) / 2f);
            // Tries at most 10 random grid points. A point qualifies if it is farther than 3 and
            // closer than away_2_target_max to the target, farther than away_2_self_min from the
            // boss, and offset from the target more in x than in y.
            for (int i = 0; i < 10; i++)
            {
                int idx = Random.Range(0, _move_points_list.Count);
                Vector2 item = _move_points_list[idx];
                float yxDis = MyMath.DistanceYHalf(target.position, item);
                float yxSelfDis = MyMath.DistanceYHalf(transform.position, item);
                float xDis = Mathf.Abs(target.position.x - item.x);
                float yDis = Mathf.Abs(target.position.y - item.y);
                if (yxDis < away_2_target_max && yxDis > 3f && yxSelfDis > away_2_self_min && xDis > yDis)
                {
                    return item;
                }
            }
            return dv;
        }
        /// <summary>
        /// Writes the timers, flags and movement state under their field names, with Vector2 values
        /// widened to Vector3. Target transforms, the target lists and the constant intervals from
        /// Start are not written.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("_isStartAI", this._isStartAI);
            saveDict.SetAttribute("_isBossDead", this._isBossDead);
            saveDict.SetAttribute("_state", (int)(this._state));
            saveDict.SetAttribute("_state_timer", this._state_timer);
            saveDict.SetAttribute("_isHadStartAnim", this._isHadStartAnim);
            saveDict.SetAttribute("_attack0_timer", this._attack0_timer);
            saveDict.SetAttribute("_attack1_timer", this._attack1_timer);
            saveDict.SetAttribute("_attack3_timer", this._attack3_timer);
            saveDict.SetAttribute("_skill_timer", this._skill_timer);
            saveDict.SetAttribute("_run_timer", this._run_timer);
            saveDict.SetAttribute("_dashAttack_timer", this._dashAttack_timer);
            saveDict.SetAttribute("_run_turn_times", this._run_turn_times);
            saveDict.SetAttribute("_reset_target_list_timer", this._reset_target_list_timer);
            saveDict.SetAttribute("_atk0_move_dir", (Vector3)this._atk0_move_dir);
            saveDict.SetAttribute("reset_move_target_timer", this.reset_move_target_timer);
            saveDict.SetAttribute("move_2_p", (Vector3)this.move_2_p);
            saveDict.SetAttribute("isNeedResetMoveP", this.isNeedResetMoveP);
            saveDict.SetAttribute("isMoveToP", this.isMoveToP);
            saveDict.SetAttribute("isMoveAway", this.isMoveAway);
            saveDict.SetAttribute("moveAway_timer", this.moveAway_timer);
        }

        /// <summary>
        /// Reads the same keys back. The state integer is cast to the enum, and the Vector3 values
        /// are narrowed to Vector2, which drops z.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("_isStartAI", out this._isStartAI);
            saveDict.TryGetAttribute("_isBossDead", out this._isBossDead);
            int stateValue;
            saveDict.TryGetAttribute("_state", out stateValue);
            this._state = (PigKing_State)stateValue;
            saveDict.TryGetAttribute("_state_timer", out this._state_timer);
            saveDict.TryGetAttribute("_isHadStartAnim", out this._isHadStartAnim);
            saveDict.TryGetAttribute("_attack0_timer", out this._attack0_timer);
            saveDict.TryGetAttribute("_attack1_timer", out this._attack1_timer);
            saveDict.TryGetAttribute("_attack3_timer", out this._attack3_timer);
            saveDict.TryGetAttribute("_skill_timer", out this._skill_timer);
            saveDict.TryGetAttribute("_run_timer", out this._run_timer);
            saveDict.TryGetAttribute("_dashAttack_timer", out this._dashAttack_timer);
            saveDict.TryGetAttribute("_run_turn_times", out this._run_turn_times);
            saveDict.TryGetAttribute("_reset_target_list_timer", out this._reset_target_list_timer);
            Vector3 atk0MoveDir;
            saveDict.TryGetAttribute("_atk0_move_dir", out atk0MoveDir);
            this._atk0_move_dir = atk0MoveDir;
            saveDict.TryGetAttribute("reset_move_target_timer", out this.reset_move_target_timer);
            Vector3 move2P;
            saveDict.TryGetAttribute("move_2_p", out move2P);
            this.move_2_p = move2P;
            saveDict.TryGetAttribute("isNeedResetMoveP", out this.isNeedResetMoveP);
            saveDict.TryGetAttribute("isMoveToP", out this.isMoveToP);
            saveDict.TryGetAttribute("isMoveAway", out this.isMoveAway);
            saveDict.TryGetAttribute("moveAway_timer", out this.moveAway_timer);
        }
    }
}

/*
 * Runs a boss enemy that fights inside a rectangle set by two corner fields. The AI logic runs
 * only on the master client, and only once the AI has been started. A state machine moves from
 * Ready to Battle, alternates between Battle and Rest, and uses Rampage instead of Battle when HP
 * is below half. Per-skill countdown timers pick a random living hero from a list that is rebuilt
 * once per second, then trigger an attack animation. Summoned cirrus objects, a replayed skill
 * animation and the end of altar damage immunity reach every client through RPCs. Battle movement
 * chooses waypoints from an integer grid built in Start. Timers and flags can be written to, and
 * read back from, a save-state object.
 */
using DrareRix;
using Newtonsoft.Json;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Uses members inherited from BossAI, including photonView and delay_ai_timer. Start must run
    /// before Update, because Update reads the lists and components that Start sets up.
    /// </summary>
    public class AI_Boss_WoodKnight : BossAI
    {
        /// <summary>
        /// The lower-left and upper-right corners of the arena. Start walks from LB_corner in steps
        /// of 1 up to RT_corner, inclusive on both axes, to build _move_points_list. For example,
        /// LB (0,0) and RT (2,1) give 3 × 2 = 6 points. The middle of these two corners is the
        /// center line used by the bullet, cirrus and recovery range checks.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;

        /// <summary>
        /// A new instance is created by CastSummonCirrus_RPC on every client that receives the RPC.
        /// </summary>
        public GameObject m_cirrus_prefab;
        /// <summary>
        /// Two instances are created on each altar summon, one on each side of the boss.
        /// </summary>
        public GameObject m_altar_prefab;

        DDSystem _ddSystem;
        Monster _monster;
        MonsterAnim _monsterAnim;
        BodyCollideDetector _bodyCollideDetector;
        Extra_DamageObject _extraDamageObject;
        DamageInfo _damageInfo;
        /// <summary>
        /// Becomes true 0.5 s after PaintingEnd. Until then Update does nothing.
        /// </summary>
        bool _isStartAI;
        /// <summary>
        /// Set once, the first time Update finds the monster dead. After that Update returns at
        /// once on every frame.
        /// </summary>
        bool _isBossDied;
        List<Vector2> _move_points_list;
        /// <summary>
        /// Rebuilt every second from the hero layer, so it can hold creatures that have died since
        /// the last rebuild. Each cast method checks IsAlive again before using an entry.
        /// </summary>
        List<Creature> _attack_target_list;
        /// <summary>
        /// Starts as Ready, the first enum member, so the boss waits until a hero comes near or the
        /// boss takes damage.
        /// </summary>
        WoodKnight_State _state;
        float _state_timer;
        bool _isHadStartAnim;
        /// <summary>
        /// Each skill has a timer and an interval. The timer counts down to zero. On a cast it is
        /// reset to the interval times a random factor from 0.8 to 1.2, so a 5 s interval gives a
        /// delay of 4–6 s.
        /// </summary>
        float _cast_smash_timer;
        float _cast_smash_interval;
        /// <summary>
        /// Remembered so that UpdateAttackingMove can lunge toward this target while attack0 plays.
        /// </summary>
        Transform _cast_smash_target;  
        float _cast_magic_timer;
        float _cast_magic_interval;
        float _cast_cirrus_timer;
        float _cast_cirrus_interval;
        float _cast_recovery_timer;
        float _cast_recovery_interval;
        /// <summary>
        /// Start overwrites this value based on the hero count and the difficulty.
        /// </summary>
        float _cast_recover_hp_value = 30;
        /// <summary>
        /// While both altars are null or broken, UpdateSummonAltar clears the damage immunity that
        /// the altar summon turned on.
        /// </summary>
        BreakableEntity _altar_ent_left;
        BreakableEntity _alter_ent_right;
        float _reset_target_list_timer;
        float _atk_move_speed = 4;
        /// <summary>
        /// Set when attack1 hands over to the skill state. It lets that skill play back exactly one
        /// extra time.
        /// </summary>
        bool _magic_loopOnce;

        Transform move_target;
        float reset_move_target_timer;
        /// <summary>
        /// Starts true, so the first battle move picks a waypoint before the boss closes on its
        /// target.
        /// </summary>
        bool isNeedResetMoveP = true;
        Vector2 move_2_p;
        bool isMoveToP;
        bool isMoveAway;
        float moveAway_timer;

        protected override void Start()
        {
            base.Start();
            // Requires a scene object named "system" that carries a DDSystem, plus child objects
            // "noumenon" and "noumenon/damageObject" on this boss.
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            _monster = GetComponent<Monster>();
            _monsterAnim = GetComponent<MonsterAnim>();
            _monsterAnim.unactivated();
            _bodyCollideDetector = transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            _extraDamageObject = GetComponent<Extra_DamageObject>();
            _damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            _move_points_list = new List<Vector2>();
            for (float i = LB_corner.x; i <= RT_corner.x; i++)
            {
                for (float j = LB_corner.y; j <= RT_corner.y; j++)
                {
                    _move_points_list.Add(new Vector2(i, j));
                }
            }
            _attack_target_list = new List<Creature>();
            _cast_smash_interval = 5;
            _cast_cirrus_interval = 10;
            _cast_magic_interval = 10;
            _cast_recovery_interval = 30;
            // The first cooldowns start at random values so the skills do not all become ready on
            // the same frame. A recovery timer of 0 means recovery is available as soon as its
            // conditions are met.
            _cast_smash_timer = Random.Range(0, _cast_smash_interval);
            _cast_cirrus_timer = Random.Range(0, _cast_cirrus_interval);
            _cast_magic_timer = Random.Range(0, _cast_magic_interval);
            _cast_recovery_timer = 0;
            // For example, 3 heroes give 20 + 15 = 35. On Nightmare the value is multiplied by 1.4
            // and truncated toward zero.
            _cast_recover_hp_value = 20 + 5 * _ddSystem.heros.Count;
            if (_ddSystem.gameDataMgr.GetGameMode() == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                _cast_recover_hp_value = (int)(_cast_recover_hp_value * 1.4f);
            }
        }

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
            if (_isBossDied)
            {
                return;
            }
            if (!_monster.IsAlive)
            {
                _isBossDied = true;
                return;
            }

            #region master
            // Clients that are not the master stop here. The state machine, target choice and
            // casts run on the master alone.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            // While the inherited delay counts down, the AI is paused. On the frame it runs out,
            // the move handler is asked to reset its facing.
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

            if (_state == WoodKnight_State.Ready)
            {
                // The boss wakes if any hero is less than 12 units away horizontally, or if it has
                // already lost HP. Either way Battle then lasts a random 3–10 s.
                foreach (var item in _ddSystem.heros)
                {
                    if (Mathf.Abs(item.transform.position.x - transform.position.x) < 12)
                    {
                        _state = WoodKnight_State.Battle;
                        _state_timer = Random.Range(3f, 10f);
                        break;
                    }
                }
                if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
                {
                    _state = WoodKnight_State.Battle;
                    _state_timer = Random.Range(3f, 10f);
                }
            }
            else if (_state == WoodKnight_State.Rest)
            {
                // Rest keeps the boss in place but still casts. Below 50% HP it can also start
                // recovery. When the rest timer ends, the next phase is Rampage below half HP and
                // Battle otherwise.
                _monsterAnim.idle();
                if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp * 0.5f)
                {
                    UpdateCastRecovery();
                }
                UpdateCastSmash();
                UpdateCastCirrus();
                UpdateCastBullet();
                _state_timer -= Time.deltaTime;
                if (_state_timer < 0)
                {
                    _state_timer = Random.Range(3f, 10f);
                    if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp * 0.5f)
                    {
                        _state = WoodKnight_State.Rampage;
                    }
                    else
                    {
                        _state = WoodKnight_State.Battle;
                    }
                }
            }
            else if (_state == WoodKnight_State.Battle)
            {
                // Battle moves and casts until its timer runs out, then rests for 0.3–0.8 s.
                // UpdateBattleMove can also cut this short by switching to Rest itself.
                UpdateBattleMove();
                UpdateCastSmash();
                UpdateCastCirrus();
                UpdateCastBullet();
                _state_timer -= Time.deltaTime;
                if (_state_timer < 0)
                {
                    _state = WoodKnight_State.Rest;
                    _state_timer = Random.Range(0.3f, 0.8f);
                }
            }
            else if (_state == WoodKnight_State.Rampage)
            {
                // Rampage is Battle with recovery added, whatever the current HP. It also drops
                // back to Rest when its timer runs out.
                UpdateBattleMove();
                UpdateCastRecovery();
                UpdateCastSmash();
                UpdateCastCirrus();
                UpdateCastBullet();
                _state_timer -= Time.deltaTime;
                if (_state_timer < 0)
                {
                    _state = WoodKnight_State.Rest;
                    _state_timer = Random.Range(0.3f, 0.8f);
                }
            }

            // These three calls run in every state, Ready included, so the target list is filled
            // before the first cast. The cast timers do not tick during Ready, because no cast
            // method is called in that state.
            UpdateSummonAltar();
            UpdateAttackTargetList();
            UpdateAttackingMove();
            #endregion
        }

        public override void StartAnim()
        {
            base.StartAnim();
            _isHadStartAnim = true;
            // Started by name so that StopPainting can stop it by the same string.
            StartCoroutine("StartAnimProcess");
        }
        IEnumerator StartAnimProcess()
        {
            _monsterAnim.born();
            yield return new WaitForSeconds(0.5f);
            _ddSystem.camCtrl.Shake(0.5f, 0.05f);
            _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
        }

        /// <summary>
        /// Stopping the coroutine before its 0.5 s wait ends skips the camera and joystick shake.
        /// If StartAnim never ran, the birth animation and shake are played here straight away.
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

        [DoNotRename]
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            // The AI switches on only after a further 0.5 s delay.
            StartCoroutine(DelayStartAI());
        }
        IEnumerator DelayStartAI()
        {
            yield return new WaitForSeconds(0.5f);
            _isStartAI = true;
        }

        public override void BossDie()
        {
            base.BossDie();
            _monster.die();
        }

        /// <summary>
        /// While the timer is above zero it only counts down. Once it is ready, the method makes as
        /// many random picks as there are targets. Picks can repeat, so a valid target can be
        /// missed on one frame and found on a later one. The cast needs a horizontal gap between 1
        /// and 6 and a vertical gap below 0.4. For example, a hero 3 units ahead and 0.2 units off
        /// vertically triggers attack0.
        /// </summary>
        void UpdateCastSmash()
        {
            if (_cast_smash_timer > 0)
            {
                _cast_smash_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            for (int i = 0; i < _attack_target_list.Count; i++)
            {
                int j = UnityEngine.Random.Range(0, _attack_target_list.Count);
                Creature creature = _attack_target_list[j];
                if (creature != null && creature.IsAlive)
                {
                    var distance_x = Mathf.Abs(creature.transform.position.x - transform.position.x);
                    var distance_y = Mathf.Abs(creature.transform.position.y - transform.position.y);
                    if (distance_x > 1 && distance_x < 6 && distance_y < 0.4f)
                    {
                        _cast_smash_timer = _cast_smash_interval * Random.Range(0.8f, 1.2f);
                        turnToTransform(creature.transform);
                        _monsterAnim.attack0();
                        _cast_smash_target = creature.transform;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Needs a horizontal gap between 3 and 8, a vertical gap below 1, and a target within 1
        /// unit of the arena's vertical center line. Before attack1 plays, it sets the projectile
        /// start height to 6. Recovery sets the same field to 8, so whichever ran last decides the
        /// height.
        /// </summary>
        void UpdateCastBullet()
        {
            if (_cast_magic_timer > 0)
            {
                _cast_magic_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            for (int i = 0; i < _attack_target_list.Count; i++)
            {
                int j = UnityEngine.Random.Range(0, _attack_target_list.Count);
                Creature creature = _attack_target_list[j];
                if (creature != null && creature.IsAlive)
                {
                    var distance_x = Mathf.Abs(creature.transform.position.x - transform.position.x);
                    var distance_y = Mathf.Abs(creature.transform.position.y - transform.position.y);
                    var distance2center_y = Mathf.Abs(creature.transform.position.y - (LB_corner.y + RT_corner.y) * 0.5f);
                    if (distance_x > 3 && distance_x < 8 && distance_y < 1 && distance2center_y < 1)
                    {
                        _cast_magic_timer = _cast_magic_interval * Random.Range(0.8f, 1.2f);
                        turnToTransform(creature.transform);
                        _monsterAnim.attack1();
                        _extraDamageObject.extra_damageObject.GetComponent<Anim_SpiderPoisonBullet_DevilSpider>().start_height = 6;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Needs a horizontal gap between 1 and 4, a vertical gap below 0.8, and a target within
        /// 1.5 units of the center line. Only attack2 is played here. The cirrus objects themselves
        /// come from AnimEvt_CastSummonCirrus.
        /// </summary>
        void UpdateCastCirrus()
        {
            if (_cast_cirrus_timer > 0)
            {
                _cast_cirrus_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            for (int i = 0; i < _attack_target_list.Count; i++)
            {
                int j = UnityEngine.Random.Range(0, _attack_target_list.Count);
                Creature creature = _attack_target_list[j];
                if (creature != null && creature.IsAlive)
                {
                    var distance_x = Mathf.Abs(creature.transform.position.x - transform.position.x);
                    var distance_y = Mathf.Abs(creature.transform.position.y - transform.position.y);
                    var distance2center_y = Mathf.Abs(creature.transform.position.y - (LB_corner.y + RT_corner.y) * 0.5f);
                    if (distance_x > 1 && distance_x < 4 && distance_y < 0.8f && distance2center_y < 1.5f)
                    {
                        _cast_cirrus_timer = _cast_cirrus_interval * Random.Range(0.8f, 1.2f);
                        turnToTransform(creature.transform);
                        _monsterAnim.attack2();
                        return;
                    }
                }
            }
        }

        [DoNotRename]
        void AnimEvt_CastSummonCirrus()
        {
            StartCoroutine(CastSummonCirrus_Process());
        }
        /// <summary>
        /// Runs 8 + 2 × (current target count) waves, and the count is read again on each loop. For
        /// example, 3 targets give 14 waves. Each wave tries up to 10 random points at a distance
        /// of 1–5 units from the boss, with the vertical part squashed by 0.35. The first point
        /// that falls inside the corners widened by 1 in x and 0.3 in y is sent to all clients,
        /// followed by a 0.3 s wait. If all 10 tries fail, that wave ends without a spawn or a
        /// wait.
        /// </summary>
        IEnumerator CastSummonCirrus_Process()
        {
            for (int process = 0; process < (8 + _attack_target_list.Count * 2); process++)
            {
                for (int i = 0; i < 10; i++)
                {
                    Vector3 random_pos = transform.position;
                    var ang = Random.Range(0, 360);
                    var len = Random.Range(1f, 5);
                    random_pos.x += Mathf.Cos(Mathf.Deg2Rad * ang) * len;
                    random_pos.y += Mathf.Sin(Mathf.Deg2Rad * ang) * len * 0.35f;
                    if (random_pos.x > LB_corner.x - 1 && random_pos.x < RT_corner.x + 1 && random_pos.y > LB_corner.y - 0.3f && random_pos.y < RT_corner.y + 0.3f)
                    {
                        photonView.RPC(nameof(CastSummonCirrus_RPC), RpcTarget.All, random_pos);
                        yield return new WaitForSeconds(0.3f);
                        break;
                    }
                }
            }
        }

        [PunRPC]
        void CastSummonCirrus_RPC(Vector3 pos)
        {
            // A position with x and y both at least 1000 is a signal rather than a spawn point.
            // UpdateSummonAltar sends (1111,1111,111) to turn damage back on and clear the altar
            // hit effect. Real cirrus positions lie near the arena, so they spawn normally.
            if (pos.y >= 1000 && pos.x >= 1000)
            {
                _monster.damage_factor = 1;
                _monster.m_isCalculHardValue = true;
                _bodyCollideDetector.special_beAtkEffect = "";
                return;
            }
            var cirrus = Instantiate(m_cirrus_prefab);
            cirrus.transform.position = pos;
            cirrus.transform.parent = _ddSystem.stageCtrl.cur_stage.other_layer;
            var WKcirrus = cirrus.GetComponent<WoodKnight_Cirrus>();
            if (_ddSystem.gameDataMgr.GetGameMode() == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                // On Nightmare the cirrus damage is multiplied by 1.5 and truncated toward zero.
                WKcirrus.m_damage = (int)(WKcirrus.m_damage * 1.5f);
            }
        }

        /// <summary>
        /// Needs a target that is not exactly level with the boss and within 8 units horizontally,
        /// a vertical gap below 3, and a target within 1 unit of the center line. The target must
        /// also be more than 5 units inside either side wall. For example, a 30-unit-wide arena
        /// gives a limit of 15 − 5 = 10 from the center. An arena narrower than 10 units makes the
        /// limit negative, so this cast never fires.
        /// </summary>
        void UpdateCastRecovery()
        {
            if (_cast_recovery_timer > 0)
            {
                _cast_recovery_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            for (int i = 0; i < _attack_target_list.Count; i++)
            {
                int j = UnityEngine.Random.Range(0, _attack_target_list.Count);
                Creature creature = _attack_target_list[j];
                if (creature != null && creature.IsAlive)
                {
                    var distance_x = Mathf.Abs(creature.transform.position.x - transform.position.x);
                    var distance_y = Mathf.Abs(creature.transform.position.y - transform.position.y);
                    var distance2center_y = Mathf.Abs(creature.transform.position.y - (LB_corner.y + RT_corner.y) * 0.5f);
                    var distance2center_x = Mathf.Abs(creature.transform.position.x - (LB_corner.x + RT_corner.x) * 0.5f);
                    if (distance_x > 0 && distance_x < 8 && distance_y < 3 && distance2center_y < 1 && distance2center_x < (RT_corner.x - LB_corner.x) * 0.5f - 5)
                    {
                        _cast_recovery_timer = _cast_recovery_interval * Random.Range(0.8f, 1.2f);
                        turnToTransform(creature.transform);
                        // Plays dashAttack, which UpdateSummonAltar later turns into a talking
                        // hold. It also turns off the hard-value calculation until the altars are
                        // broken.
                        _monsterAnim.animator.CrossFade("dashAttack", 0.1f);
                        _monster.DoAttack("dashAttack", false);
                        _monster.m_isCalculHardValue = false;
                        _extraDamageObject.extra_damageObject.GetComponent<Anim_SpiderPoisonBullet_DevilSpider>().start_height = 8;
                        return;
                    }
                }
            }
        }

        [DoNotRename]
        void AnimEvt_CastSummonAltar()
        {
            // Each altar is placed 5 units to one side of the boss and 0.2 units lower, clamped to
            // the arena's x range. The boss then takes no damage, through damage_factor 0, and
            // shows the poison-resist hit effect until both altars break.
            var altar_left = Instantiate(m_altar_prefab);
            var altar_right = Instantiate(m_altar_prefab);

            Vector3 pos = transform.position;
            pos.x -= 5;
            if (pos.x <= LB_corner.x)
            {
                pos.x = LB_corner.x;
            }
            pos.y -= 0.2f;
            altar_left.transform.position = pos;

            pos = transform.position;
            pos.x += 5;
            if (pos.x >= RT_corner.x)
            {
                pos.x = RT_corner.x;
            }
            pos.y -= 0.2f;
            altar_right.transform.position = pos;

            altar_left.transform.parent = _ddSystem.stageCtrl.cur_stage.other_layer;
            altar_right.transform.parent = _ddSystem.stageCtrl.cur_stage.other_layer;

            _monster.damage_factor = 0;
            _monster.m_isCalculHardValue = false;
            _bodyCollideDetector.special_beAtkEffect = "resist_poison_effect";
            _altar_ent_left = altar_left.GetComponent<BreakableEntity>();
            _alter_ent_right = altar_right.GetComponent<BreakableEntity>();
            // Altar HP is 80 plus 40 for each child of the hero layer. For example, 2 heroes give
            // 160, and on Nightmare 160 × 1.2 truncates to 192. The right altar always copies the
            // left altar's value.
            _altar_ent_left.m_blood = 80 + _ddSystem.stageCtrl.cur_stage.hero_layer.childCount * 40;
            _alter_ent_right.m_blood = _altar_ent_left.m_blood;
            if (_ddSystem.gameDataMgr.GetGameMode() == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                _altar_ent_left.m_blood = (int)(_altar_ent_left.m_blood * 1.2f);
                _alter_ent_right.m_blood = _altar_ent_left.m_blood;
            }

            var anim_left = _altar_ent_left.GetComponent<Animator>();
            // Starts "born" at time 0 and evaluates it at once, so the altar shows its first birth
            // frame on the same frame it is created.
            anim_left.Play("born", 0, 0);
            anim_left.Update(Time.deltaTime);
            var anim_right = _alter_ent_right.GetComponent<Animator>();
            anim_right.Play("born", 0, 0);
            anim_right.Update(Time.deltaTime);
        }
        void RpcRecoverOver()
        {
            // Applies the same reset as the sentinel branch of CastSummonCirrus_RPC.
            _monster.damage_factor = 1;
            _monster.m_isCalculHardValue = true;
            _bodyCollideDetector.special_beAtkEffect = "";
        }

        void UpdateSummonAltar()
        {
            // Both fields start as null, so this branch also runs when no altars have been
            // summoned yet. The reset RPC is sent to all clients on every master frame in which
            // neither altar stands. A boss held in talking then moves on to skillB.
            if (_altar_ent_left == null || _altar_ent_left.IsBreak)
            {
                if (_alter_ent_right == null || _alter_ent_right.IsBreak)
                {
                    Vector3 pos = new Vector3(1111, 1111, 111);
                    photonView.RPC(nameof(CastSummonCirrus_RPC), RpcTarget.All, pos);
                    if (!_monsterAnim.animator.IsInTransition(0) &&
                        _monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.talking"))
                    {
                        _monsterAnim.animator.CrossFade("Base Layer.skillB", 0.1f);
                    }
                }
            }

            // Once dashAttack is 67% done, the animator jumps to talking. While no transition is
            // under way and talking is past 87%, Play is called on talking again, which keeps the
            // boss in that state until the altar branch above cross-fades it out.
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
            {
                if (_monsterAnim.cur_stateInfo.normalizedTime > 0.67f)
                {
                    _monsterAnim.animator.Play("Base Layer.talking");
                }
            }
            else if (!_monsterAnim.animator.IsInTransition(0) && _monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.talking"))
            {
                if (_monsterAnim.cur_stateInfo.normalizedTime > 0.87f)
                {
                    _monsterAnim.animator.Play("Base Layer.talking");
                }
            }
        }

        [DoNotRename]
        private void AnimEvt_RecoverHP()
        {
            if (!_monster.IsAlive)
            {
                return;
            }
            _monster.propertiesInspector.CurrentHp = _monster.propertiesInspector.CurrentHp + (int)_cast_recover_hp_value;
            if (_monster.propertiesInspector.CurrentHp > _monster.propertiesInspector.maxHp)
            {
                _monster.propertiesInspector.CurrentHp = _monster.propertiesInspector.maxHp;
            }
        }

        /// <summary>
        /// getDir() times the horizontal offset is negative only when their signs differ, meaning
        /// the target is on the other side from the current direction. In that case a turn is
        /// requested. An offset of 0 requests no turn.
        /// </summary>
        void turnToTransform(Transform t)
        {
            if (_monster.getDir() * (t.position.x - transform.position.x) < 0)
            {
                _monster.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// Runs at most once per second. It rebuilds the list from the living Creature components
        /// on the direct children of the hero layer.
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
                Creature creature = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (creature != null && creature.IsAlive)
                {
                    _attack_target_list.Add(creature);
                }
            }
        }

        void UpdateAttackingMove()
        {
            // While attack0 is between 0.5 s and 1.35 s into the clip (normalized time × length),
            // the boss lunges at _atk_move_speed toward a point 4 units short of the target along
            // the current direction. Movement stops within 0.2 units. The Vector2 conversion drops
            // z.
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                if (_cast_smash_target != null)
                {
                    var cur_time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    if (cur_time > 0.5f && cur_time < 1.35f)
                    {
                        turnToTransform(_cast_smash_target);

                        Vector3 pos = _cast_smash_target.position;
                        pos.x -= _monster.getDir() * 4;
                        Vector2 offset = pos - transform.position;
                        if (offset.magnitude > 0.2f)
                        {
                            offset = offset.normalized * _atk_move_speed;
                            _monster.moveHandler.offset_x = offset.x;
                            _monster.moveHandler.offset_y = offset.y;
                        }
                    }
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
                // Near the end of attack1, control passes to the skill state with the one-time
                // flag set. Partway through skill, the flag is cleared and every client is told to
                // restart skill, so it plays twice in total.
                if (!_monsterAnim.animator.IsInTransition(0) && _monsterAnim.cur_stateInfo.normalizedTime > 0.87f)
                {
                    _magic_loopOnce = true;
                    _monsterAnim.animator.Play("Base Layer.skill");
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill"))
            {
                if (_magic_loopOnce && _monsterAnim.cur_stateInfo.normalizedTime > 0.67f)
                {
                    _magic_loopOnce = false;
                    var rpc_func = new DDSystem.FuncRpcVoid(RpcSkillAgain);
                    DDSystem.Instance.CallRpcByViewID(RpcTarget.All, rpc_func, photonView.ViewID);
                }
            }
        }
        void RpcSkillAgain()
        {
            _monsterAnim.animator.Play("Base Layer.skill", 0, 0);
        }

        void UpdateBattleMove()
        {
            // The target is re-chosen when the 1–2 s timer expires or when there is no target. A
            // dead target is dropped only on timer expiry. With no target the boss takes the
            // nearest hero. Otherwise it takes a random one found within 6 units, keeping the
            // current target if none is found.
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0 || move_target == null)
            {
                if (reset_move_target_timer < 0 && move_target != null)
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
                    move_target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
                else
                {
                    var t = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6);
                    if (t != null)
                    {
                        move_target = t;
                    }
                }
            }
            if (move_target == null)
            {
                return;
            }
            // Picks a waypoint 3–8 units from the target and more than 4 units from the boss. The
            // boss heads there before closing in.
            if (isNeedResetMoveP)
            {
                isNeedResetMoveP = false;
                isMoveToP = true;
                move_2_p = getSuitMoveP(move_target, 8, 4);
            }
            // Movement offsets are written only on frames where _monsterAnim.move() returns true.
            if (_monsterAnim.move())
            {
                if (isMoveToP)
                {
                    // The vertical gap is multiplied by 4 before normalizing, so the path is
                    // weighted toward closing the vertical gap first. Speed is 1.2 × MoveSpeed.
                    // The boss faces the target, not the waypoint, and counts as arrived once
                    // DistanceYHalf falls below 0.2.
                    Vector2 offset = move_2_p - (Vector2)transform.position;
                    offset.y *= 4;
                    offset = offset.normalized * _monster.MoveSpeed * 1.2f;
                    _monster.moveHandler.offset_x = offset.x;
                    _monster.moveHandler.offset_y = offset.y;
                    if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
                    {
                        _monster.moveHandler.needTurn = true;
                    }
                    var dy = MyMath.DistanceYHalf(move_2_p, transform.position);
                    if (dy < 0.2f)
                    {
                        isMoveToP = false;
                    }
                }
                else
                {
                    var dy = MyMath.DistanceYHalf(move_target.position, transform.position);
                    var dx = Mathf.Abs(move_target.position.x - transform.position.x);
                    var dy2 = Mathf.Abs(move_target.position.y - transform.position.y);
                    // When close enough, the code chooses either a new waypoint or a retreat, each
                    // with a 50% chance. The retreat flips the horizontal direction and triples
                    // the vertical part, so the boss backs off sideways while lining up
                    // vertically. After 0.5–1 s it sets Rest with a shorter timer: 0.5–1.5 s after
                    // Battle, 0.5–0.8 s after Rampage.
                    if (isMoveAway)
                    {
                        Vector2 offset = move_target.position - transform.position;
                        offset.x *= -1;
                        offset.y *= 3;
                        offset = offset.normalized * _monster.MoveSpeed;
                        _monster.moveHandler.offset_x = offset.x;
                        _monster.moveHandler.offset_y = offset.y;
                        if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
                        {
                            _monster.moveHandler.needTurn = true;
                        }
                        moveAway_timer -= Time.deltaTime;
                        if (moveAway_timer < 0)
                        {
                            isMoveAway = false;
                            if (_state == WoodKnight_State.Battle)
                            {
                                _state_timer = Random.Range(0.5f, 1.5f);
                            }
                            else if (_state == WoodKnight_State.Rampage)
                            {
                                _state_timer = Random.Range(0.5f, 0.8f);
                            }
                            _state = WoodKnight_State.Rest;
                        }
                    }
                    else
                    {
                        Vector2 offset = move_target.position - transform.position;
                        offset.y *= 4;
                        offset = offset.normalized * _monster.MoveSpeed;
                        _monster.moveHandler.offset_x = offset.x;
                        _monster.moveHandler.offset_y = offset.y;
                        if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
                        {
                            _monster.moveHandler.needTurn = true;
                        }
                        //为了攻击
                        if (dy < 2 || dx < dy2)
                        {
                            //如果在移动到一半的情况，这个if可能就会为true
                            if (UnityEngine.Random.Range(0, 10) < 5)
                            {
                                isNeedResetMoveP = true;
                            }
                            else
                            {
                                isMoveAway = true;
                                moveAway_timer = Random.Range(0.5f, 1f);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries up to 10 random grid points. A point is accepted when it is 3 to away_2_target_max
        /// from the target, farther than away_2_self_min from the boss, and more to the side of the
        /// target than above or below it. If no try succeeds, the arena center is returned.
        /// </summary>
        Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            Vector2 center = new Vector2((LB_corner.x + RT_corner.x) / 2, (LB_corner.y + RT_corner.y) / 2);
            for (int i = 0; i < 10; i++)
            {
                int random = UnityEngine.Random.Range(0, _move_points_list.Count);
                Vector2 p = _move_points_list[random];
                var away_2_target = MyMath.DistanceYHalf(target.position, p);
                var away_2_self = MyMath.DistanceYHalf(transform.position, p);
                var dx = Mathf.Abs(target.position.x - p.x);
                var dy = Mathf.Abs(target.position.y - p.y);
                if (away_2_target < away_2_target_max && away_2_target > 3 && away_2_self > away_2_self_min && dx > dy)
                {
                    return p;
                }
            }
            Debug.Log("boss to center");
            return center;
        }

        /// <summary>
        /// Writes the flags, timers and waypoint under their field names, with _state as an int and
        /// move_2_p widened to Vector3. Object references such as move_target, the altars, the
        /// target list and _cast_smash_target are not written.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("_isStartAI", _isStartAI);
            saveDict.SetAttribute("_isBossDied", _isBossDied);
            saveDict.SetAttribute("_state", (int)_state);
            saveDict.SetAttribute("_state_timer", _state_timer);
            saveDict.SetAttribute("_isHadStartAnim", _isHadStartAnim);
            saveDict.SetAttribute("_cast_smash_timer", _cast_smash_timer);
            saveDict.SetAttribute("_cast_magic_timer", _cast_magic_timer);
            saveDict.SetAttribute("_cast_cirrus_timer", _cast_cirrus_timer);
            saveDict.SetAttribute("_cast_recovery_timer", _cast_recovery_timer);
            saveDict.SetAttribute("_cast_recover_hp_value", _cast_recover_hp_value);
            saveDict.SetAttribute("_reset_target_list_timer", _reset_target_list_timer);
            saveDict.SetAttribute("_magic_loopOnce", _magic_loopOnce);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
            saveDict.SetAttribute("isNeedResetMoveP", isNeedResetMoveP);
            saveDict.SetAttribute("isMoveToP", isMoveToP);
            saveDict.SetAttribute("isMoveAway", isMoveAway);
            saveDict.SetAttribute("moveAway_timer", moveAway_timer);
        }
        /// <summary>
        /// Reads back the same keys. _state is cast from its stored int, and move_2_p is narrowed
        /// from Vector3 back to Vector2.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("_isStartAI", out _isStartAI);
            saveDict.TryGetAttribute("_isBossDied", out _isBossDied);
            saveDict.TryGetAttribute("_state", out int tint);
            _state = (WoodKnight_State)tint;
            saveDict.TryGetAttribute("_state_timer", out _state_timer);
            saveDict.TryGetAttribute("_isHadStartAnim", out _isHadStartAnim);
            saveDict.TryGetAttribute("_cast_smash_timer", out _cast_smash_timer);
            saveDict.TryGetAttribute("_cast_magic_timer", out _cast_magic_timer);
            saveDict.TryGetAttribute("_cast_cirrus_timer", out _cast_cirrus_timer);
            saveDict.TryGetAttribute("_cast_recovery_timer", out _cast_recovery_timer);
            saveDict.TryGetAttribute("_cast_recover_hp_value", out _cast_recover_hp_value);
            saveDict.TryGetAttribute("_reset_target_list_timer", out _reset_target_list_timer);
            saveDict.TryGetAttribute("_magic_loopOnce", out _magic_loopOnce);
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            saveDict.TryGetAttribute("move_2_p", out Vector3 tv3);
            move_2_p = tv3;
            saveDict.TryGetAttribute("isNeedResetMoveP", out isNeedResetMoveP);
            saveDict.TryGetAttribute("isMoveToP", out isMoveToP);
            saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
            saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
        }

        /// <summary>
        /// Update handles each member in its own branch. Ready is the default value.
        /// </summary>
        enum WoodKnight_State
        {
            Ready,
            Rest,
            Battle,
            Rampage
        }
    }
}

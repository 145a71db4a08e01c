/*
 * Runs a boss monster's fight. A state machine with Ready, Rest, Battle and Rampage states decides
 * each frame which attack checks run and whether the boss walks around a grid of points bounded by
 * two corners. Each attack has its own countdown. When a countdown has run out and the animation
 * allows an attack, a target is taken from a hero list rebuilt once a second and checked against
 * that attack's distance band. A hit plays the attack, and FlushAttackCD keeps the other
 * countdowns from firing within the next second. Animation-driven methods summon maggots and pick
 * dash follow-ups, and UpdateAttackingMove pushes the boss during the two dash skills. The AI
 * waits for PaintingEnd plus half a second, decisions run only on the Photon master client, and
 * SetSaveState and RestoreState carry timers and movement state under named keys.
 */
using DrareRix;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{

    /// <summary>
    /// A BossAI subclass that overrides the start, painting, death and save/restore hooks and adds
    /// its own per-frame Update loop.
    /// </summary>
    public class AI_Boss_Nightmare : BossAI
    {




        /// <summary>
        /// Base speed for the dash skills. UpdateAttackingMove multiplies it by 1.3 for skillA
        /// (10.4) and by 1.5 for skillB (12).
        /// </summary>
        private float _atk_move_speed = 8f;




        /// <summary>
        /// Only the prefab's name is used, as the key passed to
        /// PunGameLobbyCtrl.InstantiateMasterObject in SummonMaggot_Process.
        /// </summary>
        [SerializeField]
        private GameObject m_maggot_obj;
        



        /// <summary>
        /// Lower-left and upper-right corners of the boss's walking area. Start_Hotfix fills
        /// _move_points_list with every whole-unit step between them, so the list only has points
        /// when LB_corner is at or below RT_corner on both axes. getSuitMoveP falls back to the
        /// midpoint of the two corners.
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
        /// Candidate waypoints, one per unit step. For example, LB (0,0) and RT (2,1) give x in
        /// {0,1,2} times y in {0,1}, which is six points.
        /// </summary>
        private List<Vector2> _move_points_list;
        /// <summary>
        /// Living heroes read from the stage's hero layer. It is rebuilt by UpdateAttackTargetList
        /// at most once a second, so between rebuilds an entry can be stale.
        /// </summary>
        private List<Creature> _attack_target_list;




        /// <summary>
        /// None is -1, so Ready has the value 0 and is the state an unset _state field starts in.
        /// </summary>
        protected enum Nightmare_State
        {
            None = -1,
            Ready,
            Rest,
            Battle,
            Rampage
        }
        private Nightmare_State _state;
        /// <summary>
        /// Seconds left in the current state. It is counted down in Rest, Battle and Rampage,
        /// raised to at least 1 by FlushAttackCD, and shortened when a retreat in UpdateBattleMove
        /// ends.
        /// </summary>
        private float _state_timer;
        /// <summary>
        /// Set by StartAnim so that StopPainting does not play the born animation and shakes a
        /// second time.
        /// </summary>
        private bool _isHadStartAnim;
        /// <summary>
        /// Each attack and skill has a matching trio of fields. The timer counts down in seconds
        /// and the attack may fire only at or below zero. The interval is the base cooldown, scaled
        /// by 0.8–1.2 on each use. The target is the hero transform last chosen.
        /// </summary>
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
        private float _skillA_timer;
        private float _skillA_interval;
        private Transform _skillA_target;
        private float _skillB_timer;
        private float _skillB_interval;
        private Transform _skillB_target;
        private float _skillC_timer;
        private float _skillC_interval;
        private Transform _skillC_target;
        /// <summary>
        /// Countdown until UpdateAttackTargetList next rebuilds the target list. It is reset to 1
        /// second on each rebuild.
        /// </summary>
        private float _reset_target_list_timer;
        private bool _magic_loopOnce;
        private bool _sync_dash_info_flag;
        /// <summary>
        /// Destination of the skillA dash: the target's position moved 8 units along x by minus the
        /// boss's getDir value at the moment of the pick. With getDir 1 and a target at x 5, it
        /// gives x -3.
        /// </summary>
        private Vector3 _skillA_to_pos;




        



        


        /// <summary>
        /// Runs the base setup first, then caches this class's components and timers in
        /// Start_Hotfix.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            Start_Hotfix();
            
        }
        private void Start_Hotfix()
        {
            // Components are looked up by fixed object names: a scene object "system" and the
            // child paths "noumenon" and "noumenon/damageObject".
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            _monster = this.GetComponent<Monster>();
            _monsterAnim = this.GetComponent<MonsterAnim>();
            _bodyCollideDetector = transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            _extraDamageObject = this.GetComponent<Extra_DamageObject>();
            _damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            _animator = this.GetComponent<Animator>();
            _move_points_list = new List<Vector2>();
            // Builds the waypoint grid with a step of 1 unit from the lower-left corner.
            // Non-integer corners still work, and the last row stops at the last step not past
            // RT_corner.
            for (float i = LB_corner.x; i <= RT_corner.x; i++)
            {
                for (float j = LB_corner.y; j <= RT_corner.y; j++)
                {
                    _move_points_list.Add(new Vector2(i, j));
                }
            }
            _attack_target_list = new List<Creature>();
            // Base cooldowns in seconds. attack2, which summons maggots, is the slowest at 20 s.
            // The dash skills A and B are the fastest at 3 s.
            _attack0_interval = 5f;
            _attack1_interval = 5f;
            _attack2_interval = 20f;
            _attack3_interval = 5f;
            _skillA_interval = 3f;
            _skillB_interval = 3f;
            _skillC_interval = 5f;
            // Each first cooldown is a random value in [0, interval], so the attacks do not all
            // become ready on the same frame.
            _attack0_timer = UnityEngine.Random.Range(0f, _attack0_interval);
            _attack1_timer = UnityEngine.Random.Range(0f, _attack1_interval);
            _attack2_timer = UnityEngine.Random.Range(0f, _attack2_interval);
            _attack3_timer = UnityEngine.Random.Range(0f, _attack3_interval);
            _skillA_timer = UnityEngine.Random.Range(0f, _skillA_interval);
            _skillB_timer = UnityEngine.Random.Range(0f, _skillB_interval);
            _skillC_timer = UnityEngine.Random.Range(0f, _skillC_interval);
        }

        private void Update()
        {
            // The order of the checks below matters. The start flag comes first, then the Photon
            // view. Death handling runs on every client. Only after those does the master-client
            // gate let the decision logic run.
            Update_Begin_Hotfix();
            if (!this._isStartAI)
            {
                return; 
            }
            if(!this.photonView.isActived)
            {
                return;
            }
            // Once the boss is marked dead, every frame only starts killMaggots and returns, so no
            // movement or attack code runs again.
            if (this._isBossDead)
            {
                this.StartCoroutine(killMaggots());
                return;
            }
            // Death is detected on the first frame IsAlive is false. The body detector is switched
            // off after 5 s, the shadow collider is disabled and every hero is told to reset its
            // direction. killMaggots starts from the next frame on.
            if (!_monster.IsAlive)
            {
                this._isBossDead = true;
                var _ooCD = this.GetComponentInChildren<OthersOut_MoveCollideDetector>();
                if (_ooCD != null)
                {
                    _ooCD.DisableDelay(5f);
                }
                if (_monster.ShadowCollider != null)
                {
                    _monster.ShadowCollider.enabled = false;
                }
                foreach (var item in _ddSystem.heros)
                {
                    if (item != null)
                    {
                        item.moveHandler.needResetDir = true;
                    }
                }
                return;
            }
            // Non-master clients stop here. Only the master picks states, targets and attacks.
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }
            // While delay_ai_timer is positive the AI is paused. needResetDir is set once, on the
            // frame the countdown crosses zero.
            if(this.delay_ai_timer > 0f)
            {
                this.delay_ai_timer -= Time.deltaTime;
                if(this.delay_ai_timer <= 0f)
                {
                    _monster.moveHandler.needResetDir = true;
                }
                return;
            }
            // Nothing is decided while _ddSystem reports the heroes as dead.
            if (_ddSystem.isHerosDie())
            {
                return;
            }
            // Ready leaves for Battle, with 3–10 s on the clock, when any hero is within 12 units
            // horizontally.
            if(_state == Nightmare_State.Ready)
            {
                foreach (var _hero in _ddSystem.heros)
                {
                    if (_hero != null && Mathf.Abs(_hero.transform.position.x - transform.position.x) < 12f)
                    {
                        this._state = Nightmare_State.Battle;
                        this._state_timer = UnityEngine.Random.Range(3f, 10f);
                        break;
                    }
                }
                // Taking any damage also starts Battle, even when no hero is within 12 units.
                if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
                {
                    this._state = Nightmare_State.Battle;
                    this._state_timer = UnityEngine.Random.Range(3f, 10f);
                }
            }
            else if(_state == Nightmare_State.Rest)
            {
                // Rest plays idle but still runs the four basic attack checks, so the boss can
                // strike a hero who walks into range while it rests.
                this._monsterAnim.idle();
                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                UpdateAttack3();
                // The Rest countdown is held while the monster is in its die animation state.
                if(_monsterAnim.isNotInState("die"))
                {
                    this._state_timer -= Time.deltaTime;
                    if (_state_timer < 0f)
                    {
                        _state_timer = UnityEngine.Random.Range(3f, 10f);
                        // Below half health the next active phase is Rampage. With maxHp 1000,
                        // CurrentHp 499 gives Rampage and 500 gives Battle.
                        if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp * 0.5f)
                        {
                            this._state = Nightmare_State.Rampage;
                        }
                        else
                        {
                            this._state = Nightmare_State.Battle;
                        }
                    }
                }
            }
            else if(_state == Nightmare_State.Battle)
            {
                // Battle walks toward heroes and uses attacks 0–3, then rests for 0.5–2 s when its
                // timer expires.
                UpdateBattleMove();
                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                UpdateAttack3();
                this._state_timer -= Time.deltaTime;
                if (_state_timer < 0f)
                {
                    this._state = Nightmare_State.Rest;
                    this._state_timer = UnityEngine.Random.Range(0.5f, 2f);
                }
            }
            else if (_state == Nightmare_State.Rampage)
            {
                // Rampage is Battle plus the three skills A, B and C. UpdateskillC is called with
                // combo false, so it also waits for isCanAtk.
                UpdateBattleMove();
                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                UpdateAttack3();
                UpdateSkillA();
                UpdateSkillB();
                UpdateskillC();
                this._state_timer -= Time.deltaTime;
                if (_state_timer < 0f)
                {
                    this._state = Nightmare_State.Rest;
                    this._state_timer = UnityEngine.Random.Range(0.5f, 2f);
                }
            }


            // These run after every state branch, Ready included. The target list keeps
            // refreshing, and dash movement follows whatever animation is playing.
            UpdateAttackTargetList();
            UpdateAttackingMove();


            Update_End_Hotfix();
        }
        private void Update_Begin_Hotfix()
        {

        }
        private void Update_End_Hotfix()
        {

        }




        /// <summary>
        /// Starts the entrance by string name, so StopPainting can stop it with StopCoroutine of
        /// the same name. Unity only stops string-started coroutines that way.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            this._isHadStartAnim = true;
            this.StartCoroutine("StartAnimProcess");
        }
        /// <summary>
        /// Crossfades into "born" over 0.5 s, then shakes the camera and the joystick for 0.5 s.
        /// </summary>
        private IEnumerator StartAnimProcess()
        {
            this._animator.CrossFade("born", 0.5f);
            yield return new WaitForSeconds(0.5f);
            this._ddSystem.camCtrl.Shake(0.5f, 0.05f);
            _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
        }
        /// <summary>
        /// Cuts the entrance coroutine short. If StartAnim never ran, it plays born and both shakes
        /// directly, so the entrance effects still happen.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            this.StopCoroutine("StartAnimProcess");
            if (!this._isHadStartAnim)
            {
                _monsterAnim.born();
                this._ddSystem.camCtrl.Shake(0.5f, 0.05f);
                _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
            }
        }


        /// <summary>
        /// Hands control to the AI half a second after the painting ends, through DelayStartAI
        /// setting _isStartAI.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            this.StartCoroutine(DelayStartAI());
        }

        IEnumerator DelayStartAI()
        {
            yield return new WaitForSeconds(0.5f);
            this._isStartAI = true;
        }

        /// <summary>
        /// Kills the monster component as well, which Update then sees as IsAlive false on its next
        /// frame.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();
            this._monster.die();
        }


        /// <summary>
        /// Picks one random target per frame. If that hero is out of band, nothing fires and
        /// another random pick is tried next frame. Band: 1–3.5 units horizontally and under 0.4
        /// vertically. A hit sets the cooldown to 4–6 s (5 × 0.8–1.2).
        /// </summary>
        private void UpdateAttack0()
        {
            if (_attack0_timer > 0f)
            {
                _attack0_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            if (_attack_target_list.Count == 0)
            {
                return;
            }
            int atk_target_id = Random.Range(0, _attack_target_list.Count);
            Creature atk_target = _attack_target_list[atk_target_id];
            if (atk_target == null || !atk_target.IsAlive)
            {
                return;
            }
            float dis_x = Mathf.Abs(atk_target.transform.position.x - transform.position.x);
            float dis_y = Mathf.Abs(atk_target.transform.position.y - transform.position.y);
            if (dis_x > 1f && dis_x < 3.5f && dis_y < 0.4f)
            {
                FlushAttackCD();
                _attack0_timer = _attack0_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(atk_target.transform);
                _monsterAnim.attack0();
                _attack0_target = atk_target.transform;
            }
        }
        /// <summary>
        /// Same single-random-pick pattern as attack0, with a wider band of 3–8 units horizontally
        /// and under 4 vertically. The chosen target is also handed to Extra_DamageObject, fetched
        /// fresh with GetComponent.
        /// </summary>
        private void UpdateAttack1()
        {
            if (_attack1_timer > 0f)
            {
                _attack1_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            if (_attack_target_list.Count == 0)
            {
                return;
            }
            int atk_target_id = Random.Range(0, _attack_target_list.Count);
            Creature atk_target = _attack_target_list[atk_target_id];
            if (atk_target == null || !atk_target.IsAlive)
            {
                return;
            }
            float dis_x = Mathf.Abs(atk_target.transform.position.x - transform.position.x);
            float dis_y = Mathf.Abs(atk_target.transform.position.y - transform.position.y);
            if (dis_x > 3f && dis_x < 8f && dis_y < 4f)
            {
                FlushAttackCD();
                _attack1_timer = _attack1_interval * Random.Range(0.8f, 1.2f);
                TurnToTransform(atk_target.transform);
                _monsterAnim.attack1();
                this.GetComponent<Extra_DamageObject>().MsgSetupAttackTarget(atk_target.transform);
                _attack1_target = atk_target.transform;
            }
        }
        /// <summary>
        /// Checks every target in list order rather than one random pick. Band: 2–7 horizontally
        /// and under 2 vertically. The cooldown is 16–24 s.
        /// </summary>
        private void UpdateAttack2()
        {
            if (_attack2_timer > 0f)
            {
                _attack2_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            // The attack is skipped while the stage's monster layer holds more than 14 children,
            // so at 15 spawned or existing monsters no new summon starts.
            if (_ddSystem.stageCtrl.cur_stage.monster_layer.childCount > 14)
            {
                return;
            }

            foreach (var atk_target in _attack_target_list)
            {
                float dis_x = Mathf.Abs(atk_target.transform.position.x - transform.position.x);
                float dis_y = Mathf.Abs(atk_target.transform.position.y - transform.position.y);
                if (dis_x > 2f && dis_x < 7f && dis_y < 2f)
                {
                    FlushAttackCD();
                    _attack2_timer = _attack2_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(atk_target.transform);
                    _monsterAnim.attack2();
                    _attack2_target = atk_target.transform;
                }
            }
        }
        /// <summary>
        /// Only the master client spawns maggots; other clients return at once.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        public void AnimEvtSummonMaggot()
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }
            this.StartCoroutine(SummonMaggot_Process());
        }
        /// <summary>
        /// Spawns two waves of three maggots, 0.3 s apart, so six in about 1.8 s. The first wave
        /// scatters ±1.5 in x and ±0.5 in y around the boss, the second ±3 and ±1. Each maggot is
        /// parented to the monster layer counted by UpdateAttack2, marked discovered and aimed at a
        /// random hero index from 0 to Count-1.
        /// </summary>
        IEnumerator SummonMaggot_Process()
        {
            for (int i = 0; i < 3; i++)
            {
                GameObject maggot_obj = PunGameLobbyCtrl.InstantiateMasterObject(this.m_maggot_obj.name, this.transform.position, Quaternion.identity);
                maggot_obj.transform.position += new Vector3(UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(-0.5f, 0.5f), 0f);
                maggot_obj.transform.SetParent(_ddSystem.stageCtrl.cur_stage.monster_layer);
                MonsterAI _ai = maggot_obj.GetComponent<MonsterAI>();
                _ai.IsDiscover = true;
                int _id = Random.Range(0, _ddSystem.heros.Count);
                _ai.setAttackTarget(_ddSystem.heros[_id].transform);
                yield return new WaitForSeconds(0.3f);
            }

            for (int i = 0; i < 3; i++)
            {
                GameObject maggot_obj = PunGameLobbyCtrl.InstantiateMasterObject(this.m_maggot_obj.name, this.transform.position, Quaternion.identity);
                maggot_obj.transform.position += new Vector3(UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(-1f, 1f), 0f);
                maggot_obj.transform.SetParent(_ddSystem.stageCtrl.cur_stage.monster_layer);
                MonsterAI _ai = maggot_obj.GetComponent<MonsterAI>();
                _ai.IsDiscover = true;
                int _id = Random.Range(0, _ddSystem.heros.Count);
                _ai.setAttackTarget(_ddSystem.heros[_id].transform);
                yield return new WaitForSeconds(0.3f);
            }
            yield return new WaitForEndOfFrame();
        }


        /// <summary>
        /// A close strike with band 1–2.5 horizontally and under 0.4 vertically, narrower than
        /// attack0's 1–3.5. All targets are checked in list order.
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

            foreach (var atk_target in _attack_target_list)
            {
                float dis_x = Mathf.Abs(atk_target.transform.position.x - transform.position.x);
                float dis_y = Mathf.Abs(atk_target.transform.position.y - transform.position.y);
                if (dis_x > 1f && dis_x < 2.5f && dis_y < 0.4f)
                {
                    FlushAttackCD();
                    _attack3_timer = _attack3_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(atk_target.transform);
                    _monsterAnim.attack3();
                    _attack3_target = atk_target.transform;
                }
            }
        }
        /// <summary>
        /// Starts the skillA dash when a target is within 4 units horizontally and under 1
        /// vertically. The strict dis_x &gt; 0 excludes a hero at exactly the same x. It plays the
        /// state by full path, which is the hash UpdateAttackingMove compares, and records the dash
        /// end point. The cooldown is 2.4–3.6 s.
        /// </summary>
        private void UpdateSkillA()
        {
            if (_skillA_timer > 0f)
            {
                _skillA_timer -= Time.deltaTime;
                return;
            }
            if (!_monsterAnim.isCanAtk())
            {
                return;
            }
            foreach (var atk_target in _attack_target_list)
            {
                float dis_x = Mathf.Abs(atk_target.transform.position.x - transform.position.x);
                float dis_y = Mathf.Abs(atk_target.transform.position.y - transform.position.y);
                if (dis_x > 0f && dis_x < 4f && dis_y < 1f)
                {
                    FlushAttackCD();
                    _skillA_timer = _skillA_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(atk_target.transform);
                    _monsterAnim.animator.CrossFade("Base Layer.skillA", 0.1f);
                    _skillA_target = atk_target.transform;
                    this._skillA_to_pos = this._skillA_target.position;
                    this._skillA_to_pos.x -= this._monster.getDir() * 8;
                }
            }
        }
        /// <summary>
        /// Starts the skillB lunge against a far target, 5–10 horizontally and under 2 vertically.
        /// The cooldown is 2.4–3.6 s, and UpdateAttackingMove steers the lunge toward this target.
        /// </summary>
        private void UpdateSkillB()
        {
            if(_skillB_timer > 0f)
            {
                _skillB_timer -= Time.deltaTime;
                return;
            }
            if(!_monsterAnim.isCanAtk())
            {
                return;
            }
            foreach (var atk_target in _attack_target_list)
            {
                float dis_x = Mathf.Abs(atk_target.transform.position.x - transform.position.x);
                float dis_y = Mathf.Abs(atk_target.transform.position.y - transform.position.y);
                if (dis_x > 5f && dis_x < 10f && dis_y < 2f)
                {
                    FlushAttackCD();
                    _skillB_timer = _skillB_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(atk_target.transform);
                    _monsterAnim.animator.CrossFade("Base Layer.skillB", 0.1f);
                    _skillB_target = atk_target.transform;
                }
            }
        }
        /// <summary>
        /// Returns early once the monster or boss is dead. If skillA is nearly ready (under 1 s),
        /// it first adds 0–3 s to that countdown. It then looks for a hero within 3.5 units of the
        /// boss to follow up on.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        private void AnimEvtSkillDashComboCheck()
        {
            if(!this._monster.IsAlive)
            {
                return;
            }
            if (_isBossDead)
            {
                return;
            }
            if (_skillA_timer < 1f)
            {
                _skillA_timer += _skillA_interval * Random.Range(0f, 1f);
            }
            

            Transform target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, 3.5f);
            if(target != null)
            {
                // The roll is 0–99. Values 0–49 (50%) chain skillC, 50–74 (25%) attack0 and 75–99
                // (25%) attack3, and the chosen attack's cooldown restarts.
                int _combo_id = Random.Range(0, 100);
                if(_combo_id < 50)
                {
                    _skillC_timer = _skillC_interval * Random.Range(0.8f, 1.2f);
                    _monsterAnim.animator.CrossFade("skillC", 0.1f);
                    _monster.DoAttack("skillC");
                }
                else if(_combo_id < 75)
                {
                    _attack0_timer = _attack0_interval * Random.Range(0.8f, 1.2f);
                    _monsterAnim.animator.CrossFade("attack0", 0.1f);
                    _monster.DoAttack("attack0");
                }
                else
                {
                    _attack3_timer = _attack3_interval * Random.Range(0.8f, 1.2f);
                    _monsterAnim.animator.CrossFade("attack3", 0.1f);
                    _monster.DoAttack("attack3");
                }
            }
        }
        /// <summary>
        /// When combo is true, only the monster being alive is required instead of isCanAtk. Band:
        /// 0–2.5 horizontally and under 0.5 vertically. The cooldown is 4–6 s.
        /// </summary>
        private void UpdateskillC(bool combo=false)
        {
            if(_skillC_timer > 0f)
            {
                _skillC_timer -= Time.deltaTime;
                return;
            }
            if (combo)
            {
                if (!_monster.IsAlive)
                {
                    return;
                }
            }
            else if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            foreach (var atk_target in _attack_target_list)
            {
                float dis_x = Mathf.Abs(atk_target.transform.position.x - transform.position.x);
                float dis_y = Mathf.Abs(atk_target.transform.position.y - transform.position.y);
                if (dis_x > 0f && dis_x < 2.5f && dis_y < 0.5f)
                {
                    FlushAttackCD();
                    _skillC_timer = _skillC_interval * Random.Range(0.8f, 1.2f);
                    TurnToTransform(atk_target.transform);
                    _monsterAnim.animator.CrossFade("skillC", 0.1f);
                    _monster.DoAttack("skillC");
                    _skillC_target = atk_target.transform;
                }
            }
        }


        /// <summary>
        /// A negative product means the target is behind the current facing. With getDir 1 and a
        /// target 2 units to the left, 1 × -2 &lt; 0 sets needTurn. The turn itself is left to the
        /// move handler.
        /// </summary>
        private void TurnToTransform(Transform target)
        {
            if (_monster.getDir() * (target.position.x - transform.position.x) < 0f)
            {
                _monster.moveHandler.needTurn = true;
            }
        }
        /// <summary>
        /// Rebuilds the list at most once per second from the hero layer's children. It keeps only
        /// children with a Creature component that are alive.
        /// </summary>
        private void UpdateAttackTargetList()
        {
            if(_reset_target_list_timer > 0f)
            {
                _reset_target_list_timer -= Time.deltaTime;
                return;
            }
            _reset_target_list_timer = 1f;


            _attack_target_list.Clear();
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Creature temp_hero = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (temp_hero != null && temp_hero.IsAlive)
                {
                    this._attack_target_list.Add(temp_hero);
                }
            }
        }

        
        /// <summary>
        /// Converts the animator's normalized time to seconds (normalizedTime × length), so the
        /// windows below are in seconds. For example, 0.5 × 1.0 s = 0.5 s falls inside skillA's
        /// 0.278–0.778 window. Outside a window the move offsets are left untouched here.
        /// </summary>
        private void UpdateAttackingMove()
        {
            if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillA"))
            {
                if(_skillA_target != null)
                {
                    float cur_time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    if (cur_time > 0.278f && cur_time < 0.778f)
                    {
                        // Vertical distance is tripled before normalising, so the dash closes the
                        // y gap faster than the x gap. If the remaining x distance has the same
                        // sign as getDir, the facing is flipped. Motion stops once the scaled
                        // distance is within 0.2.
                        Vector2 _target = _skillA_to_pos-this.transform.position;
                        _target.y *= 3f;
                        if (_target.x * _monster.getDir() > 0f)
                        {
                            _monster.changeDir(-1 * _monster.getDir());
                        }
                        if (_target.magnitude > 0.2f)
                        {
                            _target = _target.normalized * _atk_move_speed * 1.3f;
                            _monster.moveHandler.offset_x = _target.x;
                            _monster.moveHandler.offset_y = _target.y;
                        }
                    }
                }
            }
            else if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillB"))
            {
                if(_skillB_target != null)
                {
                    float cur_time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
                    if (cur_time > 0.352f && cur_time < 0.833f)
                    {
                        // The skillB end point sits 1.5 units off the target along x by minus
                        // getDir. Unlike skillA there is no vertical scaling, and the speed is 12.
                        Vector3 _to_pos = _skillB_target.position;
                        _to_pos.x -= _monster.getDir() * 1.5f;
                        Vector2 _target = _to_pos - this.transform.position;
                        if (_target.magnitude > 0.2f)
                        {
                            _target = _target.normalized * _atk_move_speed * 1.5f;
                            _monster.moveHandler.offset_x = _target.x;
                            _monster.moveHandler.offset_y = _target.y;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Pushes every basic attack, skillC and the state timer up to at least 1 s. A timer at 0.3
        /// becomes 1, and one at 4.2 stays 4.2. skillA and skillB are not included, so a dash can
        /// still follow within that second.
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
            if (_attack2_timer < 1f)
            {
                _attack2_timer = 1f;
            }
            if (_attack3_timer < 1f)
            {
                _attack3_timer = 1f;
            }
            if (_skillC_timer < 1f)
            {
                _skillC_timer = 1f;
            }
            if (_state_timer < 1f)
            {
                _state_timer = 1f;
            }
        }


        /// <summary>
        /// Starts true so the first battle move picks a waypoint.
        /// </summary>
        private bool isNeedResetMoveP = true;
        private float reset_move_target_timer;
        private Transform move_target;
        /// <summary>
        /// Current waypoint from getSuitMoveP. It is followed while isMoveToP is true. isMoveAway
        /// with moveAway_timer drives a timed retreat.
        /// </summary>
        private Vector2 move_2_p;
        private bool isMoveToP;
        private bool isMoveAway;
        private float moveAway_timer;

        /// <summary>
        /// Re-picks the move target every 1–2 s, or at once when there is none. A dead target is
        /// dropped only when the timer expires. With no target the nearest hero is taken; otherwise
        /// a random discovered hero within 6 replaces it, and the current one is kept if none is
        /// found. Movement only happens when _monsterAnim.move() returns true.
        /// </summary>
        private void UpdateBattleMove()
        {
            this.reset_move_target_timer -= Time.deltaTime;
            if (this.reset_move_target_timer < 0f || this.move_target == null)
            {
                if (this.reset_move_target_timer < 0f && this.move_target != null)
                {
                    Creature temp = move_target.GetComponent<Creature>();
                    if (temp != null && !temp.IsAlive)
                    {
                        this.move_target = null;
                    }
                }
                this.reset_move_target_timer = UnityEngine.Random.Range(1f, 2f);
                if (move_target == null)
                {
                    this.move_target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, this.transform);
                }
                else
                {
                    Transform _target = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, 6f);
                    if (_target != null)
                    {
                        this.move_target = _target;
                    }
                }
            }
            if (this.move_target == null)
            {
                return;
            }


            if (this.isNeedResetMoveP)
            {
                this.isNeedResetMoveP = false;
                this.isMoveToP = true;
                this.move_2_p = getSuitMoveP(this.move_target, 8f, 4f);
            }
            if(this._monsterAnim.move())
            {
                if (this.isMoveToP)
                {
                    // Walks to the waypoint at 1.2 × MoveSpeed, with vertical distance weighted
                    // ×4. It faces the move target, not the waypoint. Arrival is when
                    // MyMath.DistanceYHalf is under 0.2.
                    Vector2 _target = this.move_2_p - (Vector2)this.transform.position;
                    _target.y *= 4f;
                    _target = _target.normalized * this._monster.MoveSpeed * 1.2f;
                    this._monster.moveHandler.offset_x = _target.x;
                    this._monster.moveHandler.offset_y = _target.y;
                    if ((this.move_target.position.x - this.transform.position.x) * this._monster.getDir() < 0f)
                    {
                        this._monster.moveHandler.needTurn = true;
                    }
                    if (MyMath.DistanceYHalf(this.move_2_p, this.transform.position) < 0.2f)
                    {
                        this.isMoveToP = false;
                    }
                }
                else
                {
                    float dis_Y = MyMath.DistanceYHalf(this.move_target.position, this.transform.position);
                    float dis_X = Mathf.Abs(this.move_target.position.x - this.transform.position.x);
                    float dis_Y2 = Mathf.Abs(this.move_target.position.y - this.transform.position.y);
                    if (this.isMoveAway)
                    {
                        // The retreat flips x so the boss backs off horizontally, while y still
                        // heads toward the target (weighted ×3), at 1.3 × MoveSpeed.
                        Vector2 _target = this.move_target.position - this.transform.position;
                        _target.x *= -1f;
                        _target.y *= 3f;
                        _target = _target.normalized * this._monster.MoveSpeed * 1.3f;
                        this._monster.moveHandler.offset_x = _target.x;
                        this._monster.moveHandler.offset_y = _target.y;
                        if ((this.move_target.position.x - this.transform.position.x) * this._monster.getDir() < 0f)
                        {
                            this._monster.moveHandler.needTurn = true;
                        }
                        this.moveAway_timer -= Time.deltaTime;
                        // When the retreat ends the boss rests. The rest lasts 0.5–1.5 s coming
                        // from Battle or 0.5–0.8 s from Rampage, which is why the timer is set
                        // before _state is changed.
                        if(this.moveAway_timer < 0f)
                        {
                            this.isMoveAway = false;
                            if (_state == Nightmare_State.Battle)
                            {
                                _state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                            }
                            else if (_state == Nightmare_State.Rampage)
                            {
                                _state_timer = UnityEngine.Random.Range(0.5f, 0.8f);
                            }
                            this._state = Nightmare_State.Rest;
                        }
                    }
                    else
                    {
                        // Approaches the target at plain MoveSpeed with vertical distance weighted
                        // ×4.
                        Vector2 _target = this.move_target.position - this.transform.position;
                        _target.y *= 4f;
                        _target = _target.normalized * this._monster.MoveSpeed;
                        this._monster.moveHandler.offset_x = _target.x;
                        this._monster.moveHandler.offset_y = _target.y;
                        if ((this.move_target.position.x - this.transform.position.x) * this._monster.getDir() < 0)
                        {
                            this._monster.moveHandler.needTurn = true;
                        }
                        // Once close enough (DistanceYHalf under 4, or the x gap smaller than the
                        // y gap), Random.Range(0, 10) gives 0–9. So 4 in 10 pick a new waypoint
                        // and 6 in 10 retreat for 0.5–2 s.
                        if (dis_Y < 4f || dis_X < dis_Y2)
                        {
                            int rand = Random.Range(0, 10);
                            if (rand < 4)
                            {
                                this.isNeedResetMoveP = true;
                            }
                            else
                            {
                                this.isMoveAway = true;
                                this.moveAway_timer = UnityEngine.Random.Range(0.5f, 2f);
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Tries up to 10 random grid points. A point is kept when its DistanceYHalf to the target
        /// is between 3 and away_2_target_max, its DistanceYHalf to the boss exceeds
        /// away_2_self_min, and it is farther from the target in x than in y. Otherwise it returns
        /// the area's centre; corners (-10,-2) and (10,2) give (0,0).
        /// </summary>
        private Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            Vector2 default_pos = new Vector2((this.LB_corner.x + this.RT_corner.x) / 2, (this.LB_corner.y + this.RT_corner.y) / 2);
            for (int i = 0; i < 10; i++)
            {
                int rand = Random.Range(0, this._move_points_list.Count);
                Vector2 temp = this._move_points_list[rand];
                float dis_y = MyMath.DistanceYHalf(target.position, temp);
                float dis_y2 = MyMath.DistanceYHalf(this.transform.position, temp);
                float dis_x = Mathf.Abs(target.position.x - temp.x);
                float dis_y3 = Mathf.Abs(target.position.y - temp.y);
                if (dis_y < away_2_target_max && dis_y > 3f && dis_y2 > away_2_self_min && dis_x > dis_y3)
                {
                    return temp;
                }
            }
            Debug.Log("boss to center");
            return default_pos;
        }




        /// <summary>
        /// Calls die on every child of the stage's monster layer that has a MonsterAnim, summoned
        /// maggots included. It then yields to the end of the frame.
        /// </summary>
        IEnumerator killMaggots()
        {
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
            {
                MonsterAnim _temp = _ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i).GetComponent<MonsterAnim>();
                if (_temp != null)
                {
                    _temp.die();
                }
            }
            yield return new WaitForEndOfFrame();
        }






        /// <summary>
        /// Keys are the field names. Targets, lists and intervals are not written. move_2_p is
        /// stored as a Vector3 with z 0.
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
            saveDict.SetAttribute("_skillA_timer", this._skillA_timer);
            saveDict.SetAttribute("_skillB_timer", this._skillB_timer);
            saveDict.SetAttribute("_skillC_timer", this._skillC_timer);
            saveDict.SetAttribute("_reset_target_list_timer", this._reset_target_list_timer);
            saveDict.SetAttribute("_skillA_to_pos", this._skillA_to_pos);

            saveDict.SetAttribute("reset_move_target_timer", this.reset_move_target_timer);
            saveDict.SetAttribute("move_2_p", (Vector3)this.move_2_p);
            saveDict.SetAttribute("isNeedResetMoveP", this.isNeedResetMoveP);
            saveDict.SetAttribute("isMoveToP", this.isMoveToP);
            saveDict.SetAttribute("isMoveAway", this.isMoveAway);
            saveDict.SetAttribute("moveAway_timer", this.moveAway_timer);
        }
        /// <summary>
        /// Reads back the keys SetSaveState writes, so the two methods must use matching names. The
        /// state is cast back from its int value. Vectors are read through the ref overload, and
        /// move_2_p goes through a Vector3 before dropping z.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("_isStartAI", out this._isStartAI);
            saveDict.TryGetAttribute("_isBossDead", out this._isBossDead);
            int _state;
            saveDict.TryGetAttribute("_state", out _state);
            this._state = (Nightmare_State)_state;
            saveDict.TryGetAttribute("_state_timer", out this._state_timer);
            saveDict.TryGetAttribute("_isHadStartAnim", out this._isHadStartAnim);

            saveDict.TryGetAttribute("_attack0_timer", out this._attack0_timer);
            saveDict.TryGetAttribute("_attack1_timer", out this._attack1_timer);
            saveDict.TryGetAttribute("_attack2_timer", out this._attack2_timer);
            saveDict.TryGetAttribute("_attack3_timer", out this._attack3_timer);
            saveDict.TryGetAttribute("_skillA_timer", out this._skillA_timer);
            saveDict.TryGetAttribute("_skillB_timer", out this._skillB_timer);
            saveDict.TryGetAttribute("_skillC_timer", out this._skillC_timer);
            saveDict.TryGetAttribute("_reset_target_list_timer", out this._reset_target_list_timer);
            saveDict.TryGetAttribute("_skillA_to_pos", ref this._skillA_to_pos);

            saveDict.TryGetAttribute("reset_move_target_timer", out this.reset_move_target_timer);
            Vector3 _move_2_p = new Vector3();
            saveDict.TryGetAttribute("move_2_p", ref _move_2_p);
            this.move_2_p = _move_2_p;
            saveDict.TryGetAttribute("isNeedResetMoveP", out this.isNeedResetMoveP);
            saveDict.TryGetAttribute("isMoveToP", out this.isMoveToP);
            saveDict.TryGetAttribute("isMoveAway", out this.isMoveAway);
            saveDict.TryGetAttribute("moveAway_timer", out this.moveAway_timer);
        }

    }
}

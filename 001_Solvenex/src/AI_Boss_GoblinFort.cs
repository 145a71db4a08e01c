/*
 * Runs a boss's fight logic: it waits in Ready, then loops between Battle and Rest on random
 * timers, and on the master client fires cooldown-driven attacks at heroes picked from a list it
 * rebuilds every second. The calls run in this order: Start, then StartAnim or StopPainting, then
 * PaintingEnd, which turns the AI on after 0.5 s, and after that Update. Attack animations spawn
 * damage effects and arm a follow-up bomb skill. DoSkill launches it, and BornBomb sends the bomb
 * lane to every client by RPC. Death cleanup runs on each client. SetSaveState and RestoreState
 * save and load the same keys for the whole state machine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DrareRix;
using Newtonsoft.Json;
using Ns;
using Photon.Pun;
using Solvenex;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Solvenex
{
    /// <summary>
    /// Boss controller: it decides with timers and ranges, and lets animation events and RPCs spawn
    /// the damage objects.
    /// </summary>
    public class AI_Boss_GoblinFort : BossAI
    {
        /// <summary>
        /// Effect prefab cloned by the effect-spawning methods; each clone's DamageInfo gets the
        /// boss's attack as damage and a hard_value of 25.
        /// </summary>
        [SerializeField] private GameObject m_skill_effect;

        private DDSystem _ddSystem;
        private Monster _monster;
        private MonsterAnim _monsterAnim;
        private BodyCollideDetector _bodyCollideDetector;
        private Extra_DamageObject _extraDamageObject;
        private DamageInfo _damageInfo;

        /// <summary>
        /// Y coordinates of the bomb lanes. CheckNearestLine picks the lane nearest the skill
        /// target, and BornBomb reads its y from here.
        /// </summary>
        public List<float> lineSet = new List<float>() { 2.7f, 1.2f, 0.8f, -0.2f, -1.9f };

        private Animator _animator;
        private bool _isStartAI;
        private bool _isBossDead;

        /// <summary>
        /// Living heroes taken from the stage's hero_layer, rebuilt at most once per second by
        /// UpdateAttackTargetList.
        /// </summary>
        private List<Creature> _attack_target_list;

        /// <summary>
        /// Starts as Ready, because an enum field defaults to 0 and Ready is 0.
        /// </summary>
        private GoblinFort_State _state;
        /// <summary>
        /// Seconds left in the current Battle or Rest phase; FlushAttackCD also raises it.
        /// </summary>
        private float _state_timer;
        private bool _isHadStartAnim;

        /// <summary>
        /// Enabled in Start and disabled at the end of BossDieProcess.
        /// </summary>
        private Collider2D _wallCollider;
        
        /// <summary>
        /// Moved far left by CancelWallLeft when the boss dies.
        /// </summary>
        public BoxCollider2D wall_left_collider;

        private float _attack0_timer;
        private float _attack0_interval;
        private Transform _attack0_target;

        private float _attack1_timer;
        private float _attack1_interval;
        private Transform _attack1_target;

        private float _skill_timer;
        private float _skill_interval;
        private Transform _skill_target;
        private Vector3 _skill_pos;
        private int _skill_index;
        
        /// <summary>
        /// Set by SetDoSkill when an attack effect is spawned; cleared by DoSkill once a target in
        /// range starts the skill.
        /// </summary>
        private bool isReadyToDoSkill = false;
        private int doSkillFist = -1;
        private int doSkillIndex = -1;

        private float _skillA_timer;
        private float _skillA_interval;
        private Transform _skillA_target;

        /// <summary>
        /// Zero at first, so the first Update that reaches the refresh rebuilds the target list at
        /// once.
        /// </summary>
        private float _reset_target_list_timer;
        
        

        /// <summary>
        /// Phases of Update's switch; None has no case, so in that state only the target-list
        /// refresh runs.
        /// </summary>
        protected enum GoblinFort_State
        {
            None = -1,
            Ready = 0,
            Rest = 1,
            Battle = 2
        }

        /// <summary>
        /// Looks up child objects by fixed path ("noumenon", "noumenon/damageObject",
        /// "wall_collide") and a scene object named "system"; if one is missing, Find returns null
        /// and the GetComponent call throws.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            this._ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            this._monster = base.GetComponent<Monster>();
            this._monsterAnim = base.GetComponent<MonsterAnim>();
            this._monsterAnim.unactivated();
            this._bodyCollideDetector = base.transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            this._extraDamageObject = base.GetComponent<Extra_DamageObject>();
            this._damageInfo = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            this._animator = base.GetComponent<Animator>();
            this._wallCollider = base.transform.Find("wall_collide").GetComponent<Collider2D>();
            this._wallCollider.enabled = true;

            this._attack_target_list = new List<Creature>();

            // Timers are set only after the components are cached, so Update never sees the zero
            // intervals of a new instance.
            this.InitializeInterval();
            this.Start_HotFix();
        }

        /// <summary>
        /// Sets each cooldown length and gives each timer a random first delay. For example,
        /// attack0 might first fire after 4.2 s and skillA after 9 s, so the attacks do not all
        /// open together.
        /// </summary>
        private void InitializeInterval()
        {
            this._attack0_interval = 6f;
            this._attack1_interval = 6f;
            this._skill_interval = 6f;
            this._skillA_interval = 10f;

            this._attack0_timer = Random.Range(0f, this._attack0_interval);
            this._attack1_timer = Random.Range(0f, this._attack1_interval);
            this._skill_timer = Random.Range(0f, this._skill_interval);
            this._skillA_timer = Random.Range(0f, this._skillA_interval);
        }

        private void Start_HotFix()
        {
        }

        // Update is called once per frame
        private void Update()
        {
            // Nothing runs until DelayStartAI sets this flag, 0.5 s after PaintingEnd.
            if (!this._isStartAI)
            {
                return;
            }

            if (!base.photonView.isActived)
            {
                return;
            }

            if (this._isBossDead)
            {
                return;
            }

            // The death branch sits before the master-client check, so it runs on each client
            // whose view is active; _isBossDead makes it run once per client.
            if (!this._monster.IsAlive)
            {
                this._isBossDead = true;
                // Sends OnEventCancelWallLeft to all clients, so every client removes the left
                // barrier and the camera's left limit.
                _ddSystem.CallRpcByViewID(RpcTarget.All, OnEventCancelWallLeft, photonView.ViewID);
                var othersOut = GetComponentInChildren<OthersOut_MoveCollideDetector>();
                if (othersOut != null)
                {
                    othersOut.DisableDelay(5f);
                }

                if (_monster.ShadowCollider != null)
                {
                    _monster.ShadowCollider.enabled = false;
                }

                // Each hero is flagged to reset its facing after the fight ends.
                foreach (var h in this._ddSystem.heros)
                {
                    if (h != null) h.moveHandler.needResetDir = true;
                }

                return;
            }

            // All decisions below are made only by the master client; the others just show the
            // results.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // While this delay counts down, the AI is paused. On the frame it reaches zero, the
            // monster is flagged to reset its facing once.
            if (this.delay_ai_timer > 0f)
            {
                this.delay_ai_timer -= Time.deltaTime;
                if (this.delay_ai_timer <= 0f)
                {
                    this._monster.moveHandler.needResetDir = true;
                }

                return;
            }

            if (this._ddSystem.isHerosDie())
            {
                return;
            }

            switch (this._state)
            {
                // Any hero within 20 units on x starts Battle for 3 to 10 s. For example, a hero
                // at x=12 and the boss at x=30 are 18 apart. The break leaves only the foreach,
                // not the switch.
                case GoblinFort_State.Ready:
                {
                    foreach (var h in this._ddSystem.heros)
                    {
                        if (h != null && Mathf.Abs(h.transform.position.x - this.transform.position.x) < 20)
                        {
                            this._state = GoblinFort_State.Battle;
                            this._state_timer = Random.Range(3f, 10f);
                            break;
                        }
                    }

                    // A damaged boss also enters Battle. Because this runs after the proximity
                    // check, it replaces that timer with 10 to 15 s.
                    if (this._monster.propertiesInspector.CurrentHp < this._monster.propertiesInspector.maxHp)
                    {
                        this._state = GoblinFort_State.Battle;
                        this._state_timer = Random.Range(10f, 15f);
                    }

                    break;
                }
                // Rest plays idle but still runs every attack update, and it is the only state
                // that retries an armed follow-up skill through UpdateCheckSkill.
                case GoblinFort_State.Rest:
                {
                    this._monsterAnim.idle();


                    this.UpdateCheckSkill();
                    this.UpdateAttack0();
                    this.UpdateAttack1();
                    this.UpdateSkill();
                    this.UpdateSkillA();

                    // The Rest timer stops while the death animation plays, so the boss never
                    // switches back to Battle while dying.
                    if (this._monsterAnim.isNotInState("die"))
                    {
                        this._state_timer -= Time.deltaTime;
                        if (this._state_timer < 0f)
                        {
                            this._state_timer = Random.Range(10f, 15f);
                            this._state = GoblinFort_State.Battle;
                        }
                    }

                    break;
                }
                // Battle lasts 10 to 15 s (3 to 10 s on the first entry from proximity), then Rest
                // lasts 1 to 3 s.
                case GoblinFort_State.Battle:
                {
                    this.UpdateAttack0();
                    this.UpdateAttack1();
                    this.UpdateSkill();
                    this.UpdateSkillA();
                    this._state_timer -= Time.deltaTime;
                    if (this._state_timer < 0f)
                    {
                        this._state = GoblinFort_State.Rest;
                        this._state_timer = Random.Range(1f, 3f);
                    }

                    break;
                }
            }

            // The list is refreshed after the attack updates. On the first active frame the list
            // is still empty, so Attack0 and Attack1 return, and the foreach loops in DoSkill and
            // UpdateSkillA do nothing.
            this.UpdateAttackTargetList();

            this.Update_HotFix();
        }


        private void Update_HotFix()
        {
        }

        /// <summary>
        /// RPC target used from Update's death branch; it runs on every client.
        /// </summary>
        protected void OnEventCancelWallLeft()
        {
            this.CancelWallLeft();
        }

        /// <summary>
        /// Pushes the left wall collider 100 units left and drops the camera's minimum x to -100,
        /// which opens the area to the left.
        /// </summary>
        private void CancelWallLeft()
        {
            this.wall_left_collider.offset = new Vector2(-100, 0);
            this._ddSystem.camCtrl.cam_min_x = -100f;
        }

        /// <summary>
        /// Records that the intro ran, so StopPainting does not play born a second time.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            this._isHadStartAnim = true;
            // Started by name so that StopPainting can cancel it with the same string.
            base.StartCoroutine("StartAnimProcess");
        }

        /// <summary>
        /// Plays the born animation, then shakes the camera and joystick 0.5 s later.
        /// </summary>
        private IEnumerator StartAnimProcess()
        {
            this._monsterAnim.born();
            yield return new WaitForSeconds(0.5f);
            this._ddSystem.camCtrl.Shake(0.5f, 0.05f);
            this._ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
        }

        /// <summary>
        /// Cancels the pending shake of StartAnimProcess. If StartAnim never ran, it plays born and
        /// shakes at once with no delay.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            StopCoroutine("StartAnimProcess");
            if (!this._isHadStartAnim)
            {
                this._monsterAnim.born();
                this._ddSystem.camCtrl.Shake(0.5f, 0.05f);
                this._ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
            }
        }

        /// <summary>
        /// The AI switch turns on 0.5 s after this call, through DelayStartAI.
        /// </summary>
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            base.StartCoroutine(this.DelayStartAI());
        }

        private IEnumerator DelayStartAI()
        {
            yield return new WaitForSeconds(0.5f);
            this._isStartAI = true;
        }

        /// <summary>
        /// Freezes the monster and starts its death animation before the timed camera and wall
        /// steps.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();
            this._monster.CanNotMove();
            this._monster.die();
            base.StartCoroutine(this.BossDieProcess());
        }

        /// <summary>
        /// Pans the camera toward the boss, then back. For example, a boss at x=20 and the local
        /// player at x=5 give an offset of (10,0,0). After 2 s in all, items unlock and the wall
        /// collider turns off.
        /// </summary>
        private IEnumerator BossDieProcess()
        {
            yield return new WaitForSeconds(0.5f);
            this._ddSystem.camCtrl.follow_offset = transform.position - this._ddSystem.GetLocalPlayer().transform.position +
                                 new Vector3(-5f, 0f, 0f);
            yield return new WaitForSeconds(0.5f);
            this._ddSystem.camCtrl.follow_offset = Vector2.zero;
            yield return new WaitForSeconds(1f);
            this._monster.ItemUnLock();
            this._wallCollider.enabled = false;
        }

        /// <summary>
        /// Lower attack. After its cooldown it picks one random target each frame. If that target
        /// fails the checks, the timer stays at or below zero and the next frame tries again.
        /// </summary>
        private void UpdateAttack0()
        {
            if (this._attack0_timer > 0)
            {
                this._attack0_timer -= Time.deltaTime;
                return;
            }

            if (!this._monsterAnim.isCanAtk() || this._attack_target_list.Count == 0)
            {
                return;
            }

            var index = Random.Range(0, this._attack_target_list.Count);
            var target = this._attack_target_list[index];
            if ((target == null) || (target.IsAlive == false))
            {
                return;
            }

            var dis_x = Mathf.Abs(target.transform.position.x - this.transform.position.x);
            var dis_y = Mathf.Abs(target.transform.position.y - this.transform.position.y);
            // Fires only at a target below the boss and between 0 and 14 units away on x; a target
            // at exactly the same x is skipped.
            if ((dis_x > 0) && (dis_x < 14) && (target.transform.position.y < this.transform.position.y))
            {
                // The global lockout runs first, so setting this timer afterwards is not
                // overwritten. The new cooldown is 6 × 0.8 to 1.2, which is 4.8 to 7.2 s.
                this.FlushAttackCD();
                this._attack0_timer = this._attack0_interval * Random.Range(0.8f, 1.2f);
                this.TurnToTransform(target.transform);
                this._monsterAnim.attack0();
                this._attack0_target = target.transform;
            }
        }

        /// <summary>
        /// Spawns two effects at the lower heights (y offsets -2.5 and -1, x offset -5.5), which
        /// matches the below-the-boss target of attack0, then arms the bomb skill.
        /// </summary>
        private void AnimEvent_BornAttack0Effect()
        {
            // Clones go under the current stage's temp_objs_layer, not under the boss.
            GameObject go = Instantiate(m_skill_effect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            go.transform.position = this.transform.position + new Vector3(-5.5f, -2.5f);
            var di = go.GetComponentInChildren<DamageInfo>();
            di.damage = _monster.propertiesInspector.attack;
            di.hard_value = 25;
            GameObject go2 = Instantiate(m_skill_effect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            go2.transform.position = this.transform.position + new Vector3(-5.5f, -1f);
            var di2 = go2.GetComponentInChildren<DamageInfo>();
            di2.damage = _monster.propertiesInspector.attack;
            di2.hard_value = 25;
            SetDoSkill(1);
        }


        /// <summary>
        /// Upper attack: the same flow as UpdateAttack0, but only for targets above the boss.
        /// </summary>
        private void UpdateAttack1()
        {
            if (this._attack1_timer > 0)
            {
                this._attack1_timer -= Time.deltaTime;
                return;
            }

            if (!this._monsterAnim.isCanAtk() || this._attack_target_list.Count == 0)
            {
                return;
            }

            var index = Random.Range(0, this._attack_target_list.Count);
            var target = this._attack_target_list[index];
            if ((target == null) || (target.IsAlive == false))
            {
                return;
            }

            var dis_x = Mathf.Abs(target.transform.position.x - this.transform.position.x);
            var dis_y = Mathf.Abs(target.transform.position.y - this.transform.position.y);
            if ((dis_x > 0) && (dis_x < 14) && (target.transform.position.y > this.transform.position.y))
            {
                this.FlushAttackCD();
                this._attack1_timer = this._attack1_interval * Random.Range(0.8f, 1.2f);
                this.TurnToTransform(target.transform);
                this._monsterAnim.attack1();
                this._attack1_target = target.transform;
            }
        }

        /// <summary>
        /// Spawns two effects at the upper heights (y offsets 0.5 and 2), which matches the
        /// above-the-boss target of attack1, then arms the bomb skill.
        /// </summary>
        private void AnimEvent_BornAttack1Effect()
        {
            GameObject go = Instantiate(m_skill_effect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            go.transform.position = this.transform.position + new Vector3(-5.5f, .5f);
            var di = go.GetComponentInChildren<DamageInfo>();
            di.damage = _monster.propertiesInspector.attack;
            di.hard_value = 25;
            GameObject go2 = Instantiate(m_skill_effect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            go2.transform.position = this.transform.position + new Vector3(-5.5f, 2f);
            var di2 = go2.GetComponentInChildren<DamageInfo>();
            di2.damage = _monster.propertiesInspector.attack;
            di2.hard_value = 25;
            SetDoSkill(0);
        }

        /// <summary>
        /// Once the cooldown ends, it arms the skill and tries to launch it. If no target is in
        /// range, the skill stays armed and the timer stays expired, so it retries each frame.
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

            SetDoSkill();
            DoSkill();
        }

        /// <summary>
        /// Launches a skill armed by an attack effect once the animation allows an attack; it is
        /// called only from the Rest state.
        /// </summary>
        private void UpdateCheckSkill()
        {
            if (isReadyToDoSkill)
            {
                if (!this._monsterAnim.isCanAtk())
                {
                    return;
                }

                DoSkill();
            }
        }

        /// <summary>
        /// Only raises the ready flag; DoSkill clears it.
        /// </summary>
        void SetDoSkill(int pos = -1)
        {
            isReadyToDoSkill = true;
        }

        /// <summary>
        /// Looks for targets 3 to 25 units away on x and less than 5 on y. For each match it stores
        /// the target position and nearest lane, sets a cooldown of 4.8 to 7.2 s, faces the target
        /// and starts the skill animation.
        /// </summary>
        void DoSkill()
        {
            foreach (var target in this._attack_target_list)
            {
                var dis_x = Mathf.Abs(target.transform.position.x - this.transform.position.x);
                var dis_y = Mathf.Abs(target.transform.position.y - this.transform.position.y);
                if ((dis_x > 3) && (dis_x < 25) && (dis_y < 5))
                {
                    this._skill_target = target.transform;
                    this._skill_pos = target.transform.position;
                    // The lane is chosen from the y position stored just above, so _skill_pos must
                    // be set first.
                    this._skill_index = this.CheckNearestLine();
                    this.FlushAttackCD();
                    this._skill_timer = this._skill_interval * Random.Range(0.8f, 1.2f);
                    this.TurnToTransform(this._skill_target);
                    this._monsterAnim.skill();

                    isReadyToDoSkill = false;
                    doSkillFist = -1;
                }
            }
        }

        /// <summary>
        /// Returns the index of the lane nearest _skill_pos.y, keeping the first lane on a tie. For
        /// y=1.0, lanes 1.2 and 0.8 are both 0.2 away, so the result is 1. It returns -1 only if no
        /// lane is within 100.
        /// </summary>
        private int CheckNearestLine()
        {
            var max = 100f;
            var index = -1;
            for (var i = 0; i < this.lineSet.Count; i++)
            {
                var dis = Mathf.Abs(this._skill_pos.y - this.lineSet[i]);
                if (dis < max)
                {
                    max = dis;
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Only the master client chooses the bomb spot. A missing lane falls back to a random one,
        /// and x is clamped to [-5, 5]. The bomb number i goes in z so that one Vector3 carries it
        /// through the RPC. For example, x=8, lane 2 and i=2 give (5, 0.8, 2).
        /// </summary>
        private void BornBomb(int i)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            if (this._extraDamageObject == null)
                return;

            if (this._skill_index < 0)
            {
                _skill_index = Random.Range(0, lineSet.Count);
            }

            var target_y = this.lineSet[this._skill_index];
            var target_x = Mathf.Clamp(this._skill_pos.x, -5f, 5f);

            var pos = new Vector3(target_x, target_y, i);

            _ddSystem.CallRpcByViewID(RpcTarget.All, RpcBornBomb, photonView.ViewID, pos);
        }

        /// <summary>
        /// Runs on every client. Each spawned bomb's attack x is x + 2 - z × 1.2, so each later
        /// bomb number lands 1.2 units further left. For example, x=5 and z=2 give 4.6.
        /// </summary>
        void RpcBornBomb(Vector3 pos_x_y_i)
        {
            var gos = this._extraDamageObject.bornExtraDamageObj_returnObj(Creature.CreatureType.Enemy);
            // The property pattern rejects both a null list and an empty one.
            if (gos is { Count: > 0 })
            {
                foreach (var go in gos)
                {
                    go.GetComponent<Anim_GoblinFortBomb>()
                        .MsgSetupAttackPos(new Vector3(pos_x_y_i.x + 2 - (pos_x_y_i.z * 1.2f), pos_x_y_i.y, 0));
                    Debug.Log("BornBomb: ;" + (pos_x_y_i.z.ToString() + " ;" +
                                               new Vector3(pos_x_y_i.x + 1 - (pos_x_y_i.z * 1.2f), pos_x_y_i.y, 0)
                                                   .ToString()));
                }
            }
        }

        /// <summary>
        /// Fires at targets 0.5 to 14 units away on x and less than 5 on y. The cooldown is 10 ×
        /// 0.8 to 1.2, which is 8 to 12 s.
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
                var dis_x = Mathf.Abs(target.transform.position.x - this.transform.position.x);
                var dis_y = Mathf.Abs(target.transform.position.y - this.transform.position.y);
                if ((dis_x > 0.5f) && (dis_x < 14) && (dis_y < 5))
                {
                    this.FlushAttackCD();
                    this._skillA_timer = this._skillA_interval * Random.Range(0.8f, 1.2f);
                    this.TurnToTransform(target.transform);
                    this._monsterAnim.skillA();
                    this._skillA_target = target.transform;
                }
            }
        }

        /// <summary>
        /// Spawns four effects at y offsets 2, 0.5, -1 and -2.5, covering the heights of both
        /// attacks, then arms the bomb skill.
        /// </summary>
        private void AnimEvent_BornSkillEffect()
        {
            GameObject go = Instantiate(m_skill_effect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            go.transform.position = this.transform.position + new Vector3(-5.5f, 2f);
            var di = go.GetComponentInChildren<DamageInfo>();
            di.damage = _monster.propertiesInspector.attack;
            di.hard_value = 25;

            GameObject go2 = Instantiate(m_skill_effect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            go2.transform.position = this.transform.position + new Vector3(-5.5f, .5f);
            var di2 = go2.GetComponentInChildren<DamageInfo>();
            di2.damage = _monster.propertiesInspector.attack;
            di2.hard_value = 25;

            GameObject go3 = Instantiate(m_skill_effect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            go3.transform.position = this.transform.position + new Vector3(-5.5f, -1f);
            var di3 = go3.GetComponentInChildren<DamageInfo>();
            di3.damage = _monster.propertiesInspector.attack;
            di3.hard_value = 25;

            GameObject go4 = Instantiate(m_skill_effect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            go4.transform.position = this.transform.position + new Vector3(-5.5f, -2.5f);
            var di4 = go4.GetComponentInChildren<DamageInfo>();
            di4.damage = _monster.propertiesInspector.attack;
            di4.hard_value = 25;

            SetDoSkill(2);
        }


        /// <summary>
        /// A negative product means the facing sign and the target's x offset differ, so the
        /// monster is flagged to turn; a target at the same x never causes a turn.
        /// </summary>
        private void TurnToTransform(Transform target)
        {
            if (this._monster.getDir() * (target.position.x - this.transform.position.x) < 0)
            {
                this._monster.moveHandler.needTurn = true;
            }
        }

        private void UpdateAttackTargetList()
        {
            if (this._reset_target_list_timer > 0)
            {
                this._reset_target_list_timer -= Time.deltaTime;
                return;
            }

            // Rebuilds at most once per second; the target list is stale for up to 1 s between
            // rebuilds.
            this._reset_target_list_timer = 1f;

            this._attack_target_list.Clear();
            // Only children with a Creature component that are alive are kept; everything else
            // under hero_layer is skipped.
            for (var i = 0; i < this._ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                var trans = this._ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i);
                var target = trans.GetComponent<Creature>();
                if ((target != null) && target.IsAlive)
                {
                    this._attack_target_list.Add(target);
                }
            }
        }

        /// <summary>
        /// A shared lockout: starting any attack pushes every cooldown, and the state timer, up to
        /// at least 1 s. A timer at 0.3 becomes 1, and one at 4 is left alone, so no two attacks
        /// start within 1 s and the phase cannot switch right away.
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

            if (this._skill_timer < 1)
            {
                this._skill_timer = 1;
            }

            if (this._skillA_timer < 1)
            {
                this._skillA_timer = 1;
            }

            if (this._state_timer < 1)
            {
                this._state_timer = 1;
            }
        }

        /// <summary>
        /// Saves the state machine and cooldowns under fixed string keys; RestoreState reads the
        /// same keys, so a renamed key must change in both methods.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("_isStartAI", _isStartAI);
            saveDict.SetAttribute("_isBossDead", _isBossDead);

            // The enum is stored as int, and RestoreState casts it back.
            saveDict.SetAttribute("_state", (int)_state);
            saveDict.SetAttribute("_state_timer", _state_timer);

            if (_wallCollider)
            {
                saveDict.SetAttribute("_wallCollider.enabled", _wallCollider.enabled);
            }

            if (wall_left_collider)
            {
                // The Vector2 offset is stored as a Vector3 with z set to 0.
                saveDict.SetAttribute("wall_left_collider.offset", (Vector3)wall_left_collider.offset);
            }

            saveDict.SetAttribute("_isHadStartAnim", _isHadStartAnim);

            saveDict.SetAttribute("_attack0_timer", _attack0_timer);

            saveDict.SetAttribute("_attack1_timer", _attack1_timer);

            saveDict.SetAttribute("_skill_timer", _skill_timer);
            saveDict.SetAttribute("_skill_pos", _skill_pos);
            saveDict.SetAttribute("_skill_index", _skill_index);

            saveDict.SetAttribute("isReadyToDoSkill", isReadyToDoSkill);
            saveDict.SetAttribute("doSkillFist", doSkillFist);
            saveDict.SetAttribute("doSkillIndex", doSkillIndex);

            saveDict.SetAttribute("_skillA_timer", _skillA_timer);

            saveDict.SetAttribute("_reset_target_list_timer", _reset_target_list_timer);
        }

        /// <summary>
        /// Loads the values written by SetSaveState. The collider parts run only when those
        /// references exist, as in saving.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("_isStartAI", out _isStartAI);
            saveDict.TryGetAttribute("_isBossDead", out _isBossDead);

            saveDict.TryGetAttribute("_state", out int i__state);
            _state = (GoblinFort_State)i__state;
            saveDict.TryGetAttribute("_state_timer", out _state_timer);

            if (_wallCollider)
            {
                // The current collider state is read into the local before the lookup and written
                // back afterwards.
                var enabled=_wallCollider.enabled;
                saveDict.TryGetAttribute("_wallCollider.enabled", out enabled);
                _wallCollider.enabled = enabled;
            }

            if (wall_left_collider)
            {
                var offset=(Vector3)wall_left_collider.offset;
                saveDict.TryGetAttribute("wall_left_collider.offset",ref offset);

                // Assigning to the Vector2 offset drops the z of the stored Vector3.
                wall_left_collider.offset = offset;
            }

            saveDict.TryGetAttribute("_isHadStartAnim", out _isHadStartAnim);

            saveDict.TryGetAttribute("_attack0_timer", out _attack0_timer);

            saveDict.TryGetAttribute("_attack1_timer", out _attack1_timer);

            saveDict.TryGetAttribute("_skill_timer", out _skill_timer);
            saveDict.TryGetAttribute("_skill_pos",ref _skill_pos);
            saveDict.TryGetAttribute("_skill_index", out _skill_index);

            saveDict.TryGetAttribute("isReadyToDoSkill", out isReadyToDoSkill);
            saveDict.TryGetAttribute("doSkillFist", out doSkillFist);
            saveDict.TryGetAttribute("doSkillIndex", out doSkillIndex);

            saveDict.TryGetAttribute("_skillA_timer", out _skillA_timer);

            saveDict.TryGetAttribute("_reset_target_list_timer", out _reset_target_list_timer);
        }
    }
}

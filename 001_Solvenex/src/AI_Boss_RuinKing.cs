/*
 * Runs a multiplayer boss fight as a timer-driven state machine that only makes decisions on the
 * Photon master client. The boss moves from Ready to Battle when a hero comes near or it takes
 * damage, and after that it switches back and forth between Battle and Rest on random timers. In
 * Battle and Rest, eight cooldown timers tick down. When one has expired and a hero in the cached
 * target list is inside that attack's x/y distance window, the boss turns, plays the matching
 * animation and stores the target. Animation-event handlers then spawn damage effects under the
 * stage's temp object layer, and UpdateAttackingMove pushes the boss forward during timed parts of
 * some animations. The AI only starts after PaintingEnd, and SetSaveState/RestoreState save and
 * restore the flags and timers by field name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Photon.Pun;
using DrareRix;


namespace Solvenex{
    public class AI_Boss_RuinKing:BossAI
    {
	    /// <summary>
	    /// Effect prefabs used by the spawning handlers below. Each one they use must have a
	    /// noumenon/damageObject child holding a DamageInfo, plus an Animator with the state name
	    /// that handler plays.
	    /// </summary>
	    [SerializeField]private GameObject m_attack0_effect;
	    [SerializeField]private GameObject m_attack1_effect;
	    [SerializeField]private GameObject m_attack3_effect;
	    [SerializeField] private GameObject m_skill_effect;
	    [SerializeField]private GameObject m_skillA_effect;
	    [SerializeField]private GameObject m_skillB_effect;
	    [SerializeField]private GameObject m_discover_effect;
	    
	    /// <summary>
	    /// Switched on in Start and off again in BossDie.
	    /// </summary>
	    [SerializeField]private GameObject m_eye_effect;
	    
	    /// <summary>
	    /// Opposite corners of the grid of destinations built in Start. Their midpoint is the
	    /// fallback destination in getSuitMoveP.
	    /// </summary>
	    public Vector2 LB_corner;
	    public Vector2 RT_corner;
	    
	    /// <summary>
	    /// Components found and cached once in Start; the rest of the class uses them without null
	    /// checks.
	    /// </summary>
	    private DDSystem _ddSystem;
	    private Monster _monster;
	    private MonsterAnim _monsterAnim;
	    private BodyCollideDetector _bodyCollideDetector;
	    private Extra_DamageObject _extraDamageObject;
	    private DamageInfo _damageInfo;
	    
	    private Animator _animator;
	    /// <summary>
	    /// Set only by DelayStartAI. Until then Update returns at once, so neither timers nor
	    /// targeting advance.
	    /// </summary>
	    private bool _isStartAI = false;
	    /// <summary>
	    /// Set once, on the first frame where the monster is found not alive. From then on Update
	    /// and both combo checks exit early.
	    /// </summary>
	    private bool _isBossDead = false;
	    
	    /// <summary>
	    /// Candidate destinations with integer steps, sampled at random by getSuitMoveP.
	    /// </summary>
	    private List<Vector2> _move_points_list;
	    /// <summary>
	    /// Rebuilt at most once a second by UpdateAttackTargetList, so it can still hold a hero
	    /// that died since the last rebuild.
	    /// </summary>
	    private List<Creature> _attack_target_list;

	    /// <summary>
	    /// _state_timer counts down the time left in the current Rest or Battle phase, and
	    /// FlushAttackCD keeps it from dropping under 1 s when an attack starts.
	    /// </summary>
	    private RuinKing_State _state = RuinKing_State.Ready;
	    private float _state_timer = 0;

	    /// <summary>
	    /// Lets StopPainting know whether StartAnim already began the born animation.
	    /// </summary>
	    private bool _isHadStartAnim = false;
	    
	    /// <summary>
	    /// Each attack has a timer, an interval and a target. The timer counts down to zero, the
	    /// interval is the base cooldown (randomised by ±20% each time it is reapplied), and the
	    /// target is the last transform chosen. Of the target fields, only attack2, skill, skillB
	    /// and skillC are read again.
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

	    /// <summary>
	    /// Countdown to the next rebuild of _attack_target_list. Because it starts at 0, the first
	    /// call rebuilds straight away.
	    /// </summary>
	    private float _reset_target_list_timer = 0;
	    
	    /// <summary>
	    /// Movement direction shared by the attack2, skillB and skillC pushes in
	    /// UpdateAttackingMove.
	    /// </summary>
	    private Vector2 _atk2_move_dir;
	    /// <summary>
	    /// Base push speed, multiplied by 3 for attack2 and by 1.8 for skillB and skillC.
	    /// </summary>
	    private float _atk2_move_speed = 5f;
	    
	    /// <summary>
	    /// Movement state for UpdateBattleMove: move_target is the hero being followed and move_2_p
	    /// the chosen reposition point. The flags select between walking to the point, approaching
	    /// and retreating, and moveAway_timer sets how long a retreat lasts.
	    /// </summary>
	    private Transform move_target = null;
	    private float reset_move_target_timer = 0;
	    private Vector2 move_2_p;
	    private bool isNeedResetMoveP = true;
	    private bool isMoveToP = false;
	    private bool isMoveAway = false;
	    private float moveAway_timer = 0;

	    /// <summary>
	    /// base.Start runs first. The lookups that follow need a scene object named "system" and
	    /// child paths noumenon and noumenon/damageObject under this boss.
	    /// </summary>
	    protected override void Start ()
	    {
		    base.Start();
		    _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
		    _monster = GetComponent<Monster>();
		    _monsterAnim = GetComponent<MonsterAnim>();
		    // Called before any born animation, which StartAnim or StopPainting trigger later.
		    _monsterAnim.unactivated();
		    _bodyCollideDetector = transform.Find("noumenon").GetComponent<BodyCollideDetector>();
		    _extraDamageObject = GetComponent<Extra_DamageObject>();
		    _damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		    _animator = GetComponent<Animator>();
		    
		    m_eye_effect.SetActive(true);

		    _move_points_list = new List<Vector2>();
		    // Steps in whole units from LB_corner to RT_corner, both ends included. For example,
		    // corners (0,0) and (2,1) give the six points (0,0), (0,1), (1,0), (1,1), (2,0) and
		    // (2,1).
		    for(var x = LB_corner.x; x <= RT_corner.x; x ++)
		    {
			    for(var y = LB_corner.y; y <= RT_corner.y; y ++)
			    {
				    _move_points_list.Add(new Vector2(x, y));
			    }
		    }
		    
		    _attack_target_list = new List<Creature>();
		    
		    // Cooldowns need to be set before the first Update can tick them.
		    InitializeInterval();
		    
		    Start_HotFix();
	    }

	    void InitializeInterval()
	    {
		    // Base cooldowns in seconds for the eight attacks and skills.
		    _attack0_interval = 5f;
		    _attack1_interval = 12f;
		    _attack2_interval = 5f;
		    _attack3_interval = 15f;
		    _skill_interval = 10f;
		    _skillA_interval = 6f;
		    _skillB_interval = 6f;
		    _skillC_interval = 3f;
		    
		    // Each first cooldown is a random value between 0 and its interval, so the attacks do
		    // not all become ready on the same frame. For example, attack1 can first become ready
		    // anywhere from 0 to 12 s into Rest or Battle.
		    _attack0_timer = UnityEngine.Random.Range(0f, _attack0_interval);
		    _attack1_timer = UnityEngine.Random.Range(0f, _attack1_interval);
		    _attack2_timer = UnityEngine.Random.Range(0f, _attack2_interval);
		    _attack3_timer = UnityEngine.Random.Range(0f, _attack3_interval);
		    _skill_timer = UnityEngine.Random.Range(0f, _skill_interval);
		    _skillA_timer = UnityEngine.Random.Range(0f, _skillA_interval);
		    _skillB_timer = UnityEngine.Random.Range(0f, _skillB_interval);
		    _skillC_timer = UnityEngine.Random.Range(0f, _skillC_interval);
	    }
	    
	    //===============================
	    #region Start_HotFix

	    void Start_HotFix()
	    {
	    }

	    # endregion
	    
	    
	    //===============================
	    #region Update

	    private void Update()
	    {
		    // Nothing happens before DelayStartAI has finished, or while the photonView reports
		    // itself as not active.
		    if (!_isStartAI) return;
		    
		    if (!photonView.isActived) return;

		    if(_isBossDead) return;
		    // Death handling sits above the master-client check, so every client disables its own
		    // colliders and resets hero directions on the first frame the monster is dead.
		    if (!_monster.IsAlive)
		    {
			    _isBossDead = true;

			    OthersOut_MoveCollideDetector outMmoveCollideDetector = GetComponentInChildren<OthersOut_MoveCollideDetector>();
			    if(outMmoveCollideDetector != null)
				    outMmoveCollideDetector.DisableDelay(5f);
			    
			    if(_monster.ShadowCollider != null)
				    _monster.ShadowCollider.enabled = false;
			    
			    // Asks each living hero to recompute its facing direction once the boss is gone.
			    foreach (var hero in _ddSystem.heros)
			    {
				    if(hero != null)
					    hero.moveHandler.needResetDir = true;
			    }
			    
			    return;
		    }
		    
		    // Everything from here down, including targeting, attacks and movement, runs only on
		    // the master client.
		    if(!PhotonNetwork.IsMasterClient) return;

		    // While delay_ai_timer is positive the AI does nothing. On the frame it runs out, the
		    // monster's move direction is flagged to be reset.
		    if (delay_ai_timer > 0)
		    {
			    delay_ai_timer -= Time.deltaTime;
			    if (delay_ai_timer <= 0)
			    {
				    _monster.moveHandler.needResetDir = true;
			    }
			    
			    return;
		    }

		    // If all heroes are dead, the boss stops making decisions.
		    if (_ddSystem.isHerosDie()) return;
		    
		    // Ready ends when a hero is within 12 units on x, giving Battle for 3–10 s. If the
		    // boss has taken any damage, Battle is forced with 10–15 s instead, and that timer
		    // replaces the first because this check runs second.
		    if (_state == RuinKing_State.Ready)
		    {
			    foreach (var hero in _ddSystem.heros)
			    {
				    if(hero != null && Mathf.Abs(hero.transform.position.x - transform.position.x) < 12f)
				    {
					    _state = RuinKing_State.Battle;
					    _state_timer = UnityEngine.Random.Range(3f, 10f);
					    break;
				    }
			    }

			    if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
			    {
				    _state = RuinKing_State.Battle;
				    _state_timer = UnityEngine.Random.Range(10f, 15f);
			    }
		    }
		    else if (_state == RuinKing_State.Rest)
		    {
			    // Rest plays idle and does not call UpdateBattleMove, so the boss stands still,
			    // but its attacks still fire when heroes come into range.
			    _monsterAnim.idle();
				    
			    UpdateAttack0();
			    UpdateAttack1();
			    UpdateAttack2();
			    UpdateAttack3();
			    UpdateSkill();
			    UpdateSkillA();
			    UpdateSkillB();
			    UpdateSkillC();
				    
			    // The Rest timer is frozen while the die state plays.
			    if (_monsterAnim.isNotInState("die"))
			    {
				    _state_timer -= Time.deltaTime;
				    if (_state_timer < 0)
				    {
					    _state_timer = UnityEngine.Random.Range(10f, 15f);
					    _state = RuinKing_State.Battle;
				    }
			    }
		    }
		    else if (_state == RuinKing_State.Battle)
		    {
			    // Movement runs before the attack checks, so an attack that starts this frame
			    // takes over from the walk on the next frame.
			    UpdateBattleMove();
			    
			    UpdateAttack0();
			    UpdateAttack1();
			    UpdateAttack2();
			    UpdateAttack3();
			    UpdateSkill();
			    UpdateSkillA();
			    UpdateSkillB();
			    UpdateSkillC();
			    
			    _state_timer -= Time.deltaTime;
			    // When Battle runs out the boss rests for 1–3 s. UpdateBattleMove can also switch
			    // to Rest by itself when a retreat ends.
			    if (_state_timer < 0)
			    {
				    _state = RuinKing_State.Rest;
				    _state_timer = UnityEngine.Random.Range(1f, 3f);
			    }
		    }
		    
		    // These run on every master frame whatever the state, Ready included, so the target
		    // list stays current before the battle starts.
		    UpdateAttackTargetList();
		    UpdateAttackingMove();

		    Update_HotFix();
	    }

	    private void Update_HotFix()
	    {
		    
	    }
	    # endregion
	    
	    //===============================
	    #region StartAnim

	    public override void StartAnim()
	    {
		    // Puts every other monster under monster_layer whose name lacks "ruin_king" into
		    // stopAI with a very large duration, and DelayStartAI resumes them later. Each such
		    // child must have a MonsterAI.
		    base.StartAnim();
		    
		    foreach (Transform child in _ddSystem.stageCtrl.cur_stage.monster_layer)
		    {
			    if (!child.gameObject.name.Contains("ruin_king"))
				    child.GetComponent<MonsterAI>().stopAI(2147483647f);
		    }
		    
		    _isHadStartAnim = true;
		    // Started by name so that StopPainting can stop it by the same name.
		    StartCoroutine("StartAnimProcess");
	    }

	    private IEnumerator StartAnimProcess()
	    {
		    // Shakes the camera and joystick 0.5 s after the born crossfade begins.
		    _animator.CrossFade("born", 0.5f);
		    yield return new WaitForSeconds(0.5f);
		    _ddSystem.camCtrl.Shake(0.5f, 0.05f);
		    _ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
	    }
	    #endregion
	    
	    //===============================
	    #region StopPainting

	    public override void StopPainting()
	    {
		    // Stops the intro coroutine if it is still running. If StartAnim never ran, it plays
		    // born and the shake directly so the entrance still happens.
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
		    // The AI begins after a delay instead of in the same frame.
		    StartCoroutine(DelayStartAI());
	    }

	    private IEnumerator DelayStartAI()
	    {
		    // After 0.5 s, resumes every non-ruin_king monster paused by StartAnim. Only then is
		    // _isStartAI set, which makes the boss active in the same step as the others.
		    yield return new WaitForSeconds(0.5f);
		    
		    foreach (Transform child in _ddSystem.stageCtrl.cur_stage.monster_layer)
		    {
			    if (!child.gameObject.name.Contains("ruin_king"))
				    child.GetComponent<MonsterAI>().resumeAI(0f);
		    }
		    
		    _isStartAI = true;
	    }
	    #endregion

	    //===============================
	    #region BossDie

	    public override void BossDie()
	    {
		    // Runs the base handling, plays the monster's death, then hides the eye effect turned
		    // on in Start.
		    base.BossDie();
		    
		    _monster.die();
		    
		    m_eye_effect.SetActive(false);
	    }
	    #endregion
	    
	    
	    //===============================
	    #region 攻击方式0

	    private void UpdateAttack0()
	    {
		    // Pattern shared by the attack and skill updates. While the timer is positive it
		    // counts down. Once it has run out, each frame checks isCanAtk and a target until one
		    // fits the window. FlushAttackCD pushes every timer to at least 1 s, and then this
		    // attack's own timer is set to the full interval times 0.8–1.2; for example, 5 s gives
		    // 4–6 s.
		    if (_attack0_timer > 0)
		    {
			    _attack0_timer -= Time.deltaTime;
		    }
		    else
		    {
			    if (!_monsterAnim.isCanAtk()) return;
			    
			    if (_attack_target_list.Count == 0) return;
			    
			    // Picks one random target per frame. If that hero is out of range, the timer stays
			    // at zero and another random pick is made on the next frame.
			    int rand_index = UnityEngine.Random.Range(0, _attack_target_list.Count);
			    Creature target = _attack_target_list[rand_index];
			    if (target == null || !target.IsAlive) return;

			    float distX = Mathf.Abs(target.transform.position.x - transform.position.x);
			    float distY = Mathf.Abs(target.transform.position.y - transform.position.y);
			    
			    // Mid-range window: more than 2 and less than 5.5 on x, and within 0.4 on y.
			    if(distX > 2f && distX < 5.5f && distY < 0.4f)
			    {
				    FlushAttackCD();
				    _attack0_timer = _attack0_interval * UnityEngine.Random.Range(0.8f, 1.2f);
				    TurnToTransform(target.transform);
				    _monsterAnim.attack0();
				    _attack0_target = target.transform;
			    }
		    }
	    }

	    void AnimEvt_Attack0_Effect()
	    {
		    // Spawns the attack0 effect offset by getDir() on x, facing the same way as the boss.
		    GameObject effect = Instantiate(m_attack0_effect);
		    effect.transform.SetParent(_ddSystem.stageCtrl.cur_stage.temp_objs_layer);
		    effect.transform.position = transform.position + new Vector3(_monster.getDir(), 0, 0);
		    
		    DamageInfo damageInfo = effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		    damageInfo.attacker_team_type = Creature.TeamType.Enemy;
		    // 70% of attack, truncated toward zero: an attack of 15 gives 10.
		    damageInfo.damage = (int)(_monster.propertiesInspector.attack * 0.7f);

		    effect.transform.GetComponent<Entity>().changeDir(_monster.getDir());
		    
		    effect.GetComponent<Animator>().Play("Skill_EvilImpact");
	    }
	    
	    #endregion
	    
	    //===============================
	    #region 攻击方式1

	    private void UpdateAttack1()
	    {
		    // Same pattern as UpdateAttack0 with a 4–7 x window and 0.6 y tolerance. The 12 s base
		    // cooldown becomes 9.6–14.4 s.
		    if (_attack1_timer > 0)
		    {
			    _attack1_timer -= Time.deltaTime;
		    }
		    else
		    {
			    if (!_monsterAnim.isCanAtk()) return;
			    
			    if (_attack_target_list.Count == 0) return;
			    
			    int rand_index = UnityEngine.Random.Range(0, _attack_target_list.Count);
			    Creature target = _attack_target_list[rand_index];
			    if (target == null || !target.IsAlive) return;

			    float distX = Mathf.Abs(target.transform.position.x - transform.position.x);
			    float distY = Mathf.Abs(target.transform.position.y - transform.position.y);
			    
			    if(distX > 4f && distX < 7f && distY < 0.6f)
			    {
				    FlushAttackCD();
				    _attack1_timer = _attack1_interval * UnityEngine.Random.Range(0.8f, 1.2f);
				    TurnToTransform(target.transform);
				    _monsterAnim.attack1();
				    _attack1_target = target.transform;
			    }
		    }
	    }

	    void AnimEvt_Attack1_Effect()
	    {
		    // Spawns a networked effect three units ahead in the facing direction. Its owner id,
		    // team type and creature type are set through ExtraObjInNet messages.
		    GameObject effect = Instantiate(m_attack1_effect);
		    effect.transform.SetParent(_ddSystem.stageCtrl.cur_stage.temp_objs_layer);
		    effect.transform.position = transform.position + new Vector3(3f * _monster.getDir(), -0.02f, 0);
		    
		    DamageInfo damageInfo = effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		    damageInfo.attacker_team_type = Creature.TeamType.Enemy;
		    // Only 10% of attack, truncated: an attack of 25 gives 2.
		    damageInfo.damage = (int)(_monster.propertiesInspector.attack * 0.1f);

		    ExtraObjInNet extraObjInNet = effect.transform.GetComponent<ExtraObjInNet>();
		    extraObjInNet.MsgSetupOwner(_monster.NetId);
		    extraObjInNet.MsgSetupOwnerTeamType(Creature.TeamType.Enemy);
		    extraObjInNet.MsgSetupOwnerType(Creature.CreatureType.Enemy);
		    
		    extraObjInNet.changeDir(_monster.getDir());
		    
		    effect.GetComponent<Animator>().Play("ruin_skill_net_blackHole_active");
	    }

	    /// <summary>
	    /// Follow-up hit. If any hero is within 7 units, Range(0,100) returns 0–99: values 0–39
	    /// (40%) chain into attack0 and the rest into attack2. Only the chosen timer is reset,
	    /// FlushAttackCD is not called, and _attack2_target keeps its previous value, so the
	    /// attack2 push uses the last stored target.
	    /// </summary>
	    void AnimEvt_Attack1_ComboCheck()
	    {
		    if (!_monster.IsAlive) return;
		    
		    if(_isBossDead) return;
		    
		    var hero = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 7f);
		    if (hero != null)
		    {
			    int rand = UnityEngine.Random.Range(0, 100);
			    if (rand < 40)
			    {
				    _attack0_timer = _attack0_interval * UnityEngine.Random.Range(0.8f, 1.2f);
				    
				    _monsterAnim.animator.CrossFade("attack0", 0.1f);
				    _monster.DoAttack("attack0", false);
			    }
			    else
			    {
				    _attack2_timer = _attack2_interval * UnityEngine.Random.Range(0.8f, 1.2f);
				    
				    _monsterAnim.animator.CrossFade("attack2", 0.1f);
				    _monster.DoAttack("attack2", false);
			    }
		    }
	    }
	    #endregion
	    
	    
	    //===============================
	    #region 攻击方式2

	    private void UpdateAttack2()
	    {
		    if (_attack2_timer > 0)
		    {
			    _attack2_timer -= Time.deltaTime;
		    }
		    else
		    {
			    if (!_monsterAnim.isCanAtk()) return;
			    
			    // Goes through every cached target instead of a random one. Each target inside the
			    // 1–3 x, 0.3 y window runs the trigger again, so the last such hero in the list
			    // ends up as _attack2_target and sets the final turn.
			    foreach (Creature target in _attack_target_list)
			    {
				    float distX = Mathf.Abs(target.transform.position.x - transform.position.x);
				    float distY = Mathf.Abs(target.transform.position.y - transform.position.y);
			    
				    if(distX > 1f && distX < 3f && distY < 0.3f)
				    {
					    FlushAttackCD();
					    _attack2_timer = _attack2_interval * UnityEngine.Random.Range(0.8f, 1.2f);
					    TurnToTransform(target.transform);
					    _monsterAnim.attack2();
					    _attack2_target = target.transform;
				    }
			    }
		    }
	    }
	    #endregion
	    
	    
	    //===============================
	    #region 攻击方式3

	    private void UpdateAttack3()
	    {
		    if (_attack3_timer > 0)
		    {
			    _attack3_timer -= Time.deltaTime;
		    }
		    else
		    {
			    if (!_monsterAnim.isCanAtk()) return;
			    
			    // Close-area window: any x gap under 5 and y gap under 1. The 15 s base cooldown
			    // becomes 12–18 s.
			    foreach (Creature target in _attack_target_list)
			    {
				    float distX = Mathf.Abs(target.transform.position.x - transform.position.x);
				    float distY = Mathf.Abs(target.transform.position.y - transform.position.y);
			    
				    if(distX > 0f && distX < 5f && distY < 1f)
				    {
					    FlushAttackCD();
					    _attack3_timer = _attack3_interval * UnityEngine.Random.Range(0.8f, 1.2f);
					    TurnToTransform(target.transform);
					    _monsterAnim.attack3();
					    _attack3_target = target.transform;
				    }
			    }
		    }
	    }

	    void AnimEvt_Attack3_Effect()
	    {
		    // Eight crystals at random spots within ±2.5 on x and ±1 on y around the boss, each
		    // dealing the full attack value.
		    for (int i = 0; i < 8; i++)
		    {
			    float x = UnityEngine.Random.Range(transform.position.x - 2.5f, transform.position.x + 2.5f);
			    float y = UnityEngine.Random.Range(transform.position.y - 1f, transform.position.y + 1f);
			    GameObject effect = Instantiate(m_attack3_effect);
			    effect.transform.SetParent(_ddSystem.stageCtrl.cur_stage.temp_objs_layer);
			    effect.transform.position = new Vector3(x, y, 0);
		    
			    DamageInfo damageInfo = effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			    damageInfo.attacker_team_type = Creature.TeamType.Enemy;
			    damageInfo.damage = _monster.propertiesInspector.attack;

			    effect.GetComponent<Animator>().Play("Skill_lordCrystal");
		    }
	    }

	    #endregion
	    
	    
	    //===============================
	    #region 技能方式

	    private void UpdateSkill()
	    {
		    if (_skill_timer > 0)
		    {
			    _skill_timer -= Time.deltaTime;
		    }
		    else
		    {
			    if (!_monsterAnim.isCanAtk()) return;
			    
			    foreach (Creature target in _attack_target_list)
			    {
				    float distX = Mathf.Abs(target.transform.position.x - transform.position.x);
				    float distY = Mathf.Abs(target.transform.position.y - transform.position.y);
			    
				    // Long-range window: 6–12 on x with a generous 3 on y.
				    if(distX > 6f && distX < 12f && distY < 3f)
				    {
					    FlushAttackCD();
					    _skill_timer = _skill_interval * UnityEngine.Random.Range(0.8f, 1.2f);
					    TurnToTransform(target.transform);
					    _monsterAnim.skill();
					    _skill_target = target.transform;
				    }
			    }
		    }
	    }

	    void AnimEvt_Skill_Effect()
	    {
		    // Needs a stored skill target. Its position is sent by RPC to all clients, so each one
		    // spawns the boulder at the same point through Skill_Effect_Delegate.
		    if (_skill_target == null) return;

		    DDSystem.FuncRpcVector3 fun = Skill_Effect_Delegate;
		    
		    DDSystem.Instance.CallRpcByViewID(RpcTarget.All, fun, photonView.ViewID, _skill_target.position);
	    }

	    private void Skill_Effect_Delegate(Vector3 pos)
	    {
		    StartCoroutine(AnimEvt_Skill_Effect_Process(pos));
	    }

	    private IEnumerator AnimEvt_Skill_Effect_Process(Vector3 pos)
	    {
		    // Spawned at the given position, not relative to the boss, with full attack damage.
		    // The 0.3 s wait at the end is followed by nothing.
		    GameObject effect = Instantiate(m_skill_effect, pos, Quaternion.identity);
		    effect.transform.SetParent(_ddSystem.stageCtrl.cur_stage.temp_objs_layer);

		    DamageInfo damageInfo = effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		    damageInfo.attacker_team_type = Creature.TeamType.Enemy;
		    damageInfo.damage = _monster.propertiesInspector.attack;

		    effect.GetComponent<Animator>().Play("ruin_trap_hugeStone_quick_activied");
		    yield return new WaitForSeconds(0.3f);
	    }
	    #endregion
	    
	    
	    //===============================
	    #region 技能方式A

	    private void UpdateSkillA()
	    {
		    if (_skillA_timer > 0)
		    {
			    _skillA_timer -= Time.deltaTime;
		    }
		    else
		    {
			    if (!_monsterAnim.isCanAtk()) return;
			    
			    foreach (Creature target in _attack_target_list)
			    {
				    float distX = Mathf.Abs(target.transform.position.x - transform.position.x);
				    float distY = Mathf.Abs(target.transform.position.y - transform.position.y);
			    
				    // Point-blank window: 0.5–2 on x, within 0.3 on y. The 6 s base cooldown
				    // becomes 4.8–7.2 s.
				    if(distX > 0.5f && distX < 2f && distY < 0.3f)
				    {
					    FlushAttackCD();
					    _skillA_timer = _skillA_interval * UnityEngine.Random.Range(0.8f, 1.2f);
					    TurnToTransform(target.transform);
					    _monsterAnim.skillA();
					    _skillA_target = target.transform;
				    }
			    }
		    }
	    }

	    void AnimEvt_SkillA_Effect()
	    {
		    // Three fissures two units ahead in the facing direction, stacked at y offsets 0.48,
		    // -0.02 and -0.52. Each deals the full attack value, so they cover a vertical band in
		    // front of the boss.
		    GameObject effect = Instantiate(m_skillA_effect);
		    effect.transform.GetComponent<Entity>().changeDir(_monster.getDir());
		    effect.transform.SetParent(_ddSystem.stageCtrl.cur_stage.temp_objs_layer);
		    effect.transform.position = transform.position + new Vector3(2f * _monster.getDir(), 0.48f, 0);
		    
		    DamageInfo damageInfo = effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		    damageInfo.attacker_team_type = Creature.TeamType.Enemy;
		    damageInfo.damage = _monster.propertiesInspector.attack;

		    effect.GetComponent<Animator>().Play("Skill_evilFissure");
		    
		    GameObject effect1 = Instantiate(m_skillA_effect);
		    effect1.transform.GetComponent<Entity>().changeDir(_monster.getDir());
		    effect1.transform.SetParent(_ddSystem.stageCtrl.cur_stage.temp_objs_layer);
		    effect1.transform.position = transform.position + new Vector3(2f * _monster.getDir(), -0.02f, 0);
		    
		    DamageInfo damageInfo1 = effect1.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		    damageInfo1.attacker_team_type = Creature.TeamType.Enemy;
		    damageInfo1.damage = _monster.propertiesInspector.attack;

		    effect1.GetComponent<Animator>().Play("Skill_evilFissure");
		    
		    GameObject effect2 = Instantiate(m_skillA_effect);
		    effect2.transform.GetComponent<Entity>().changeDir(_monster.getDir());
		    effect2.transform.SetParent(_ddSystem.stageCtrl.cur_stage.temp_objs_layer);
		    effect2.transform.position = transform.position + new Vector3(2f * _monster.getDir(), -0.52f, 0);
		    
		    DamageInfo damageInfo2 = effect2.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		    damageInfo2.attacker_team_type = Creature.TeamType.Enemy;
		    damageInfo2.damage = _monster.propertiesInspector.attack;

		    effect2.GetComponent<Animator>().Play("Skill_evilFissure");
	    }
	    #endregion
	    
	    
	    //===============================
	    #region 技能方式B

	    private void UpdateSkillB()
	    {
		    if (_skillB_timer > 0)
		    {
			    _skillB_timer -= Time.deltaTime;
		    }
		    else
		    {
			    if (!_monsterAnim.isCanAtk()) return;
			    
			    foreach (Creature target in _attack_target_list)
			    {
				    float distX = Mathf.Abs(target.transform.position.x - transform.position.x);
				    float distY = Mathf.Abs(target.transform.position.y - transform.position.y);
			    
				    // 6–9 on x, within 0.6 on y. The lunge toward the target happens in
				    // UpdateAttackingMove while the skillB state plays.
				    if(distX > 6f && distX < 9f && distY < 0.6f)
				    {
					    FlushAttackCD();
					    _skillB_timer = _skillB_interval * UnityEngine.Random.Range(0.8f, 1.2f);
					    TurnToTransform(target.transform);
					    _monsterAnim.skillB();
					    _skillB_target = target.transform;
				    }
			    }
		    }
	    }
	    #endregion
	    
	    
	    //===============================
	    #region 技能方式C

	    private void UpdateSkillC()
	    {
		    if (_skillC_timer > 0)
		    {
			    _skillC_timer -= Time.deltaTime;
		    }
		    else
		    {
			    if (!_monsterAnim.isCanAtk()) return;
			    
			    foreach (Creature target in _attack_target_list)
			    {
				    float distX = Mathf.Abs(target.transform.position.x - transform.position.x);
				    float distY = Mathf.Abs(target.transform.position.y - transform.position.y);
			    
				    // 4–5.5 on x, within 0.4 on y. The 3 s base cooldown becomes 2.4–3.6 s. The
				    // dash toward the target happens in UpdateAttackingMove.
				    if(distX > 4f && distX < 5.5f && distY < 0.4f)
				    {
					    FlushAttackCD();
					    _skillC_timer = _skillC_interval * UnityEngine.Random.Range(0.8f, 1.2f);
					    TurnToTransform(target.transform);
					    _monsterAnim.skillC();
					    _skillC_target = target.transform;
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// Like AnimEvt_Attack1_ComboCheck but with a 3.5-unit range, a 30% chance of attack0 and
	    /// slower crossfades.
	    /// </summary>
	    void AnimEvt_SkillC_ComboCheck()
	    {
		    if (!_monster.IsAlive) return;
		    
		    if(_isBossDead) return;
		    
		    var hero = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 3.5f);
		    if (hero != null)
		    {
			    int rand = UnityEngine.Random.Range(0, 100);
			    if (rand < 30)
			    {
				    _attack0_timer = _attack0_interval * UnityEngine.Random.Range(0.8f, 1.2f);
				    
				    _monsterAnim.animator.CrossFade("attack0", 0.2f);
				    _monster.DoAttack("attack0", false);
			    }
			    else
			    {
				    _attack2_timer = _attack2_interval * UnityEngine.Random.Range(0.8f, 1.2f);
				    
				    _monsterAnim.animator.CrossFade("attack2", 0.3f);
				    _monster.DoAttack("attack2", false);
			    }
		    }
	    }
	    #endregion
	    
	    
	    //===============================
	    #region 更新攻击序列

	    void TurnToTransform(Transform target)
	    {
		    // A negative product means the target is behind the boss. With getDir() at 1 and the
		    // target 3 units to the left, 1 × -3 < 0, so the boss turns. A zero x gap does not
		    // cause a turn.
		    if (_monster.getDir() * (target.position.x - transform.position.x) < 0)
		    {
			    _monster.moveHandler.needTurn = true;
		    }
	    }

	    void UpdateAttackTargetList()
	    {
		    if (_reset_target_list_timer > 0) {
			    _reset_target_list_timer -= Time.deltaTime;
			    return;
		    }
		    
		    // Rebuilds the list from alive Creatures under hero_layer; children without a Creature
		    // are skipped.
		    _reset_target_list_timer = 1f;
		    _attack_target_list.Clear();
		    for (var i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i ++)
		    {
			    Creature target = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
			    if(target != null && target.IsAlive)
				    _attack_target_list.Add(target);
		    }
	    }

	    void UpdateAttackingMove()
	    {
		    // The push only applies inside a window of elapsed state time, computed as
		    // normalizedTime × length in seconds, for the named animator state.
		    if(_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
		    {
			    if(_attack2_target != null)
			    {
				    // Attack2 pushes from 0.5 to 0.6 s at 5 × 3 = 15 toward the target, skipped
				    // when the target is already within 2 units on x.
				    float state_time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
				    if(state_time > 0.5f && state_time < 0.6f)
				    {
					    var p1 = _attack2_target.position;
					    Vector2 bv = (p1 - transform.position).normalized;
					    _atk2_move_dir = bv;
					    Vector2 bv1 = p1 - transform.position;
					    if(Mathf.Abs(bv1.x) <= 2f)
						    return;
					    if(bv1.magnitude < 0.1f) 
					    {
						    _atk2_move_dir = Vector2.zero;
					    }
					    Vector2 b_v = _atk2_move_dir * _atk2_move_speed * 3;
					    _monster.moveHandler.offset_x = b_v.x;
					    _monster.moveHandler.offset_y = b_v.y;
				    }
			    }
		    }
		    else if(_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillB"))
		    {
			    if(_skillB_target != null)
			    {
				    float state_time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
				    // From 0.217 to 0.8 s into skillB, the boss aims at a point short of the
				    // target: 1.6 units when the target is within 2 on x, otherwise 0.4. Each
				    // frame in that window it also sends a string to SetFallDownObjAngle on all
				    // clients, and the string differs for the near and far cases.
				    if(state_time > 0.217f && state_time < 0.8f)
				    {
					    var p1 = _skillB_target.position;
					    if(Mathf.Abs(p1.x - transform.position.x) < 2f)
					    {
						    p1.x = p1.x - _monster.getDir() * 1.6f;
						    DDSystem.FuncRpcString fun = _extraDamageObject.SetFallDownObjAngle;
						    DDSystem.Instance.CallRpcByViewID(RpcTarget.All, fun, photonView.ViewID, "-80_0.1");
					    }
					    else
					    {
						    p1.x = p1.x - _monster.getDir() * 0.4f;
						    DDSystem.FuncRpcString fun = _extraDamageObject.SetFallDownObjAngle;
						    DDSystem.Instance.CallRpcByViewID(RpcTarget.All, fun, photonView.ViewID, "-60_0.1");
					    }
					    Vector2 bv = (p1 - transform.position).normalized;
					    _atk2_move_dir = bv;
					    Vector2 bv1 = p1 - transform.position;
					    if(bv1.magnitude < 0.1f) 
					    {
						    _atk2_move_dir = Vector2.zero;
					    }
					    // Moves at 5 × 1.8 = 9. Within 0.1 of the aim point the direction becomes
					    // zero, so the boss stops instead of overshooting.
					    Vector2 b_v = _atk2_move_dir * _atk2_move_speed * 1.8f;
					    _monster.moveHandler.offset_x = b_v.x;
					    _monster.moveHandler.offset_y = b_v.y;
				    }
			    }
		    }
		    else if(_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skillC"))
		    {
			    if(_skillC_target != null)
			    {
				    float state_time = _monsterAnim.cur_stateInfo.normalizedTime * _monsterAnim.cur_stateInfo.length;
				    // From 0.167 to 0.8 s into skillC, the boss dashes to a point 1.2 units short
				    // of the target in its facing direction, at the same speed of 9.
				    if(state_time > 0.167f && state_time < 0.8f)
				    {
					    var p1 = _skillC_target.position;
					    p1.x = p1.x - _monster.getDir() * 1.2f;
					    Vector2 bv = (p1 - transform.position).normalized;
					    _atk2_move_dir = bv;
					    Vector2 bv1 = p1 - transform.position;
					    if(bv1.magnitude < 0.1f) 
					    {
						    _atk2_move_dir = Vector2.zero;
					    }
					    Vector2 b_v = _atk2_move_dir * _atk2_move_speed * 1.8f;
					    _monster.moveHandler.offset_x = b_v.x;
					    _monster.moveHandler.offset_y = b_v.y;
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// Raises every cooldown and the phase timer to at least 1 s and leaves larger values
	    /// alone. A skill timer at 0.3 becomes 1, while one at 7 stays 7, so no second attack
	    /// starts, and no phase change happens, within a second of an attack starting.
	    /// </summary>
	    void FlushAttackCD()
	    {
		    if(_attack0_timer < 1f)
			    _attack0_timer = 1f;
		    if(_attack1_timer < 1f)
			    _attack1_timer = 1f;
		    if(_attack2_timer < 1f)
			    _attack2_timer = 1f;
		    if(_attack3_timer < 1f)
			    _attack3_timer = 1f;
		    if(_skill_timer < 1f)
			    _skill_timer = 1f;
		    if(_skillA_timer < 1f)
			    _skillA_timer = 1f;
		    if(_skillB_timer < 1f)
			    _skillB_timer = 1f;
		    if(_skillC_timer < 1f)
			    _skillC_timer = 1f;
		    if(_state_timer < 1f)
			    _state_timer = 1f;
	    }
	    
	    #endregion

	    /// <summary>
	    /// Every 1–2 s the move target is reviewed: a dead target is dropped, an empty slot takes
	    /// the nearest hero, and otherwise a random hero found within 6 units can replace it.
	    /// </summary>
	    void UpdateBattleMove()
	    {
		    reset_move_target_timer -= Time.deltaTime;
		    if(reset_move_target_timer < 0 || move_target == null)
		    {
			    if(reset_move_target_timer < 0 && move_target != null)
			    {
				    Creature moveTarget = move_target.GetComponent<Creature>();
				    if(moveTarget != null)
				    {
					    if(!moveTarget.IsAlive)
					    {
						    move_target = null;
					    }
				    }
			    }
			    reset_move_target_timer = UnityEngine.Random.Range(1f, 2f);
			    if(move_target == null)
			    {
				    move_target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform);
			    }
			    else
			    {
				    Transform target = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6f);
				    if(target != null)
				    {
					    move_target = target;
				    }
			    }
		    }
		    
		    if(move_target == null) return;
		    
		    // Picks a new reposition point 3–8 units from the target and more than 4 from the
		    // boss, then walks there before approaching.
		    if(isNeedResetMoveP)
		    {
			    isNeedResetMoveP = false;
			    isMoveToP = true;
			    move_2_p = getSuitMoveP(move_target, 8f, 4f);
		    }
		    
		    // Movement offsets are only set when _monsterAnim.move() returns true.
		    if(_monsterAnim.move())
		    {
			    if(isMoveToP)
			    {
				    Vector2 move_dir = move_2_p - (Vector2)transform.position;
				    // Multiplying the y gap by 4 before normalising weights vertical correction: a
				    // gap of (2, 0.5) becomes (2, 2), a 45° path.
				    move_dir.y = move_dir.y * 4;
				    move_dir = move_dir.normalized * _monster.MoveSpeed * 1.2f;
				    _monster.moveHandler.offset_x = move_dir.x;
				    _monster.moveHandler.offset_y = move_dir.y;
				    if((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
				    {
					    _monster.moveHandler.needTurn = true;
				    }
				    // Arriving within 0.2 of the point switches to approaching the target.
				    if(MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
				    {
					    isMoveToP = false;
					    return;
				    }
			    }
			    else
			    {
				    float dis_v_2_target = MyMath.DistanceYHalf(move_target.position, transform.position);
				    float distX = Mathf.Abs(move_target.position.x - transform.position.x);
				    float distY = Mathf.Abs(move_target.position.y - transform.position.y);
				    if(isMoveAway)
				    {
					    Vector2 move_dir = move_target.position - transform.position;
					    // Retreat flips the x component to move away horizontally while still
					    // closing the y gap, tripled, at 1.3× move speed, and keeps facing the
					    // target.
					    move_dir.x = -move_dir.x;
					    move_dir.y = move_dir.y * 3;
					    move_dir = move_dir.normalized * _monster.MoveSpeed * 1.3f;
					    _monster.moveHandler.offset_x = move_dir.x;
					    _monster.moveHandler.offset_y = move_dir.y;
					    if((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
					    {
						    _monster.moveHandler.needTurn = true;
					    }
					    moveAway_timer -= Time.deltaTime;
					    // When the retreat ends, the boss rests for 0.5–1.5 s.
					    if(moveAway_timer < 0)
					    {
						    isMoveAway = false;
						    if(_state == RuinKing_State.Battle)
						    {
							    _state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
						    }
						    _state = RuinKing_State.Rest;
						    return;
					    }
				    }
				    else
				    {
					    Vector2 move_dir = move_target.position - transform.position;
					    move_dir.y = move_dir.y * 4;
					    move_dir = move_dir.normalized * _monster.MoveSpeed;
					    _monster.moveHandler.offset_x = move_dir.x;
					    _monster.moveHandler.offset_y = move_dir.y;
					    if((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
					    {
						    _monster.moveHandler.needTurn = true;
					    }
					    // Once within 4 units, or more vertically than horizontally off, the boss
					    // draws an integer from 0 to 9. Values 0–3 (40%) choose a new reposition
					    // point; the other 60% start a 0.5–2 s retreat.
					    if(dis_v_2_target < 4f || distX < distY)
					    {
						    int rand = UnityEngine.Random.Range(0, 10);
						    if(rand < 4)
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
			    }
		    }
	    }

	    Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
	    {
		    // Falls back to the midpoint between the corners.
		    Vector2 move_2_p = new Vector2((LB_corner.x + RT_corner.x) / 2, (LB_corner.y + RT_corner.y) / 2);
		    // Up to ten random grid points are tried. A point is accepted when its distance to the
		    // target is between 3 and away_2_target_max, its distance to the boss is more than
		    // away_2_self_min, and its x gap to the target is larger than its y gap.
		    for(var i = 0; i < 10; i ++)
		    {
			    int rand = UnityEngine.Random.Range(0, _move_points_list.Count);
			    Vector2 move_2_p_temp = _move_points_list[rand];
			    float away_p_2_target = MyMath.DistanceYHalf(target.position, move_2_p_temp);
			    float away_p_2_self = MyMath.DistanceYHalf(transform.position, move_2_p_temp);
			    float dis_p_2_target_x = Mathf.Abs(target.position.x - move_2_p_temp.x);
			    float dis_p_2_target_y = Mathf.Abs(target.position.y - move_2_p_temp.y);
			    if(away_p_2_target < away_2_target_max && away_p_2_target > 3f && away_p_2_self > away_2_self_min && dis_p_2_target_x > dis_p_2_target_y)
				    return move_2_p_temp;
		    }
		    Debug.Log("boss to center");
		    return move_2_p;
	    }

	    /// <summary>
	    /// Stored as an int in saves. None is not assigned anywhere in this class.
	    /// </summary>
	    protected enum RuinKing_State
	    {
		    None = -1,
		    Ready = 0,
		    Rest = 1,
		    Battle = 2
	    }
	    #region 存档属性绑定

	    /// <summary>
	    /// Keys match the field names. Vector2 fields are stored as Vector3 and cast back on
	    /// restore. References such as move_target, the target list, the stored attack targets and
	    /// the intervals are not saved.
	    /// </summary>
	    public override void SetSaveState(TorritroStateObject saveDict)
	    {
		    base.SetSaveState(saveDict); 
		    saveDict.SetAttribute("_isStartAI",_isStartAI);
		    saveDict.SetAttribute("_isBossDead",_isBossDead);
		    saveDict.SetAttribute("_state",(int)_state);
		    saveDict.SetAttribute("_state_timer",_state_timer);
		    saveDict.SetAttribute("_isHadStartAnim",_isHadStartAnim);
		    saveDict.SetAttribute("_attack0_timer",_attack0_timer);
		    saveDict.SetAttribute("_attack1_timer",_attack1_timer);
		    saveDict.SetAttribute("_attack2_timer",_attack2_timer);
		    saveDict.SetAttribute("_attack3_timer",_attack3_timer);
		    saveDict.SetAttribute("_skill_timer",_skill_timer);
		    saveDict.SetAttribute("_skillA_timer",_skillA_timer);
		    saveDict.SetAttribute("_skillB_timer",_skillB_timer);
		    saveDict.SetAttribute("_skillC_timer",_skillC_timer);
		    saveDict.SetAttribute("_reset_target_list_timer",_reset_target_list_timer);
		    saveDict.SetAttribute("_atk2_move_dir",(Vector3)_atk2_move_dir);
		    saveDict.SetAttribute("reset_move_target_timer",reset_move_target_timer);
		    saveDict.SetAttribute("move_2_p",(Vector3)move_2_p);
		    saveDict.SetAttribute("isNeedResetMoveP",isNeedResetMoveP);
		    saveDict.SetAttribute("isMoveToP",isMoveToP);
		    saveDict.SetAttribute("isMoveAway",isMoveAway);
		    saveDict.SetAttribute("moveAway_timer",moveAway_timer);
	    }

	    /// <summary>
	    /// Reads the same keys SetSaveState writes, converting _state from int back to the enum and
	    /// the Vector3 values back to Vector2.
	    /// </summary>
	    public override void RestoreState(TorritroStateObjectRestore saveDict)
	    {
		    base.RestoreState(saveDict); 
		    saveDict.TryGetAttribute("_isStartAI", out _isStartAI);
		    saveDict.TryGetAttribute("_isBossDead", out _isBossDead);
		    saveDict.TryGetAttribute("_state", out int int__state);
		    _state = (RuinKing_State)int__state;
		    saveDict.TryGetAttribute("_state_timer", out _state_timer);
		    saveDict.TryGetAttribute("_isHadStartAnim", out _isHadStartAnim);
		    saveDict.TryGetAttribute("_attack0_timer", out _attack0_timer);
		    saveDict.TryGetAttribute("_attack1_timer", out _attack1_timer);
		    saveDict.TryGetAttribute("_attack2_timer", out _attack2_timer);
		    saveDict.TryGetAttribute("_attack3_timer", out _attack3_timer);
		    saveDict.TryGetAttribute("_skill_timer", out _skill_timer);
		    saveDict.TryGetAttribute("_skillA_timer", out _skillA_timer);
		    saveDict.TryGetAttribute("_skillB_timer", out _skillB_timer);
		    saveDict.TryGetAttribute("_skillC_timer", out _skillC_timer);
		    saveDict.TryGetAttribute("_reset_target_list_timer", out _reset_target_list_timer);
		    saveDict.TryGetAttribute("_atk2_move_dir", out Vector3 vector__atk2_move_dir);
		    _atk2_move_dir = (Vector2)vector__atk2_move_dir;
		    saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
		    saveDict.TryGetAttribute("move_2_p", out Vector3 vector_move_2_p);
		    move_2_p = (Vector2)vector_move_2_p;
		    saveDict.TryGetAttribute("isNeedResetMoveP", out isNeedResetMoveP);
		    saveDict.TryGetAttribute("isMoveToP", out isMoveToP);
		    saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
		    saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
	    }
	    #endregion
    }
}

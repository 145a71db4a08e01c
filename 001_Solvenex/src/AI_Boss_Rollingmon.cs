/*
 * Runs a boss monster's AI on the master client. Update passes a series of gates and then drives a
 * Ready/Rest/Battle state machine that chases or backs away from heroes and starts four
 * cooldown-timed attacks by playing animations. UpdateAttackingMove then reads the animator's
 * current state each frame to turn those animations into movement: a short dash, or a long roll
 * that bounces inside the LB_corner/RT_corner rectangle and drops rocks in its stronger form. Rock
 * spawns, animation restarts and damage changes are sent through DDSystem RPCs to all clients.
 * FlushAttackCD links the cooldowns so one attack delays the others, and SetSaveState and
 * RestoreState write and read the AI fields under matching keys.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using DrareRix;

namespace Solvenex {

public class AI_Boss_Rollingmon : BossAI {
	/// <summary>
	/// Base speed of the attack1 dash. UpdateAttackingMove multiplies it by 2.5, so the dash offset
	/// has magnitude 12.5 until the boss is within 0.1 of its aim point.
	/// </summary>
	private float _atk2_move_speed = 5f;
	/// <summary>
	/// Paired with RT_corner, it bounds the arena rectangle. Start builds a unit grid of move
	/// points from this corner up to RT_corner, and rolling reflects at these edges. Its x and y
	/// must not exceed RT_corner's, or no points are built.
	/// </summary>
	public Vector2 LB_corner; 
	public Vector2 RT_corner; 
	[SerializeField]
	GameObject m_fallRock;
	/// <summary>
	/// Each roll draws its length from this base. Skill B gives 5 × 0.85–1.15 = 4.25–5.75 s, and
	/// skill A multiplies that by 1.5 to give 6.375–8.625 s.
	/// </summary>
	float _rolling_duration_base = 5f; 
	float _rolling_duration = 5f;
	/// <summary>
	/// During the stronger roll the timer climbs to this value, then resets and drops one rock, so
	/// rocks fall about every 0.7 s plus one frame.
	/// </summary>
	float _rolling_fallRock_interval = 0.7f;
	/// <summary>
	/// Set in Start from the stage name. UpdateSkillA runs only when this is true.
	/// </summary>
	bool m_isInLevel3 = false;

	DDSystem _ddSystem;
	Monster _monster;
	MonsterAnim _monsterAnim;
	/// <summary>
	/// Damage object on the body. ChangeRollingParam rewrites its damage, hard_value and effect for
	/// each kind of roll.
	/// </summary>
	DamageInfo _damageInfo;
	Animator _animator;
	BodyCollideDetector _bodyCollideDetector;
	Extra_DamageObject _extraDamageObject;

	//AI 逻辑层
	Rollingmon_State _state = Rollingmon_State.Ready;
	/// <summary>
	/// Seconds left in the current Rest or Battle phase. FlushAttackCD raises it to at least 1
	/// whenever an attack starts.
	/// </summary>
	float _state_timer = 0f;
	/// <summary>
	/// Becomes true 0.5 s after PaintingEnd. Until then Update returns at once.
	/// </summary>
	bool _isStartAI = false;
	/// <summary>
	/// Latched on the first frame the monster is found dead, so the cleanup in Update runs only
	/// once.
	/// </summary>
	bool _isBossDied = false;

	//目标点
	List<Vector2> _move_points_list;
	/// <summary>
	/// Living heroes, rebuilt once per second by UpdateAtkTargetList. Every attack picks its target
	/// at random from this list.
	/// </summary>
	List<Creature> _attack_target_list;
	/// <summary>
	/// Rebuilt together with the hero list; it holds those heroes plus every other living monster
	/// except this one.
	/// </summary>
	List<Creature> _all_creatures_list;

	/// <summary>
	/// Records that StartAnim ran, so StopPainting plays the entrance effects only if StartAnim did
	/// not.
	/// </summary>
	bool isHadStatAnim = false;
	Transform move_target; //移动目标
	/// <summary>
	/// Counts down to the next target reselection in UpdateBattleMove, which sets it to a new value
	/// of 1–3 s each time.
	/// </summary>
	float reset_move_target_timer;

	/// <summary>
	/// Move mode flags. isNeedResetMoveP asks for a fresh point on the next battle move, isMoveToP
	/// holds while heading to move_2_p, and isMoveAway holds while retreating until moveAway_timer
	/// runs out.
	/// </summary>
	Vector2 move_2_p;
	bool isNeedResetMoveP=false;
	bool isMoveToP;
	bool isMoveAway=false;
	float moveAway_timer;

	/// <summary>
	/// Each attack keeps a countdown timer, an interval and the target it last chose. When the
	/// timer is at or below zero, its Update method tries the attack each frame.
	/// </summary>
	float _attack0_timer;
	float _attack0_interval;
	Transform _attack0_target;

	float _attack1_timer;
	float _attack1_interval;
	Transform _attack1_target;

	float _skillA_timer;
	float _skillA_interval;
	Transform _skillA_target;

	/// <summary>
	/// True for a skill A roll and false for skill B. It chooses the damage profile and whether
	/// rocks fall while rolling.
	/// </summary>
	bool _is_super_rolling;

	float _skillB_timer;
	float _skillB_interval;
	Transform _skillB_target;

	bool isRolling;
	/// <summary>
	/// Direction of the current roll. It is normalized when set and only ever has a sign flipped by
	/// the edge bounces.
	/// </summary>
	Vector2 rolling_dir;
	const float rolling_speed_factor = 7f;

	/// <summary>
	/// Cooldown of about 1 s between rebuilds of the target lists.
	/// </summary>
	float reset_target_list_timer;
	/// <summary>
	/// Unit direction of the attack1 dash. It is zero once the boss is within 0.1 of the aim point.
	/// </summary>
	Vector2 _atk2_move_dir;

	/// <summary>
	/// Time spent in the current roll, reset to 0 when the roll ends.
	/// </summary>
	float _rolling_timer;
	float _rolling_fallRock_timer;

	/// <summary>
	/// base.Start runs first. The scene must contain an object named "system" with a DDSystem, and
	/// the children "noumenon" and "noumenon/damageObject" must exist, because the lookups are not
	/// checked for null.
	/// </summary>
	protected override void Start () {
		base.Start ();
		_ddSystem = GameObject.Find ("system").GetComponent<DDSystem> ();
		_monster = GetComponent<Monster>();
		_monsterAnim = GetComponent<MonsterAnim>();
		_bodyCollideDetector = transform.Find ("noumenon").GetComponent<BodyCollideDetector> ();
		_extraDamageObject = GetComponent<Extra_DamageObject> ();
		_damageInfo = transform.Find ("noumenon/damageObject").GetComponent<DamageInfo> ();
		_animator = GetComponent<Animator> ();
		if(_ddSystem.stageCtrl.cur_stage.stageName.Contains("boss_Rollingmon_level3"))
		{
			m_isInLevel3 = true;
		}
		else
		{
			m_isInLevel3 = false;
		}

		//目标点
		_move_points_list = new List<Vector2>();
		// Unit steps from corner to corner, inclusive. For example, LB (0,0) and RT (2,1) give x
		// in {0,1,2} and y in {0,1}, which is 6 points.
		for(float i=LB_corner.x; i<=RT_corner.x; i+=1f )
		{
			for(float j=LB_corner.y;j<=RT_corner.y;j+=1f)
			{
				_move_points_list.Add(new Vector2(i,j));
			}
		}
		_attack_target_list = new List<Creature>();
		_all_creatures_list = new List<Creature>();
		_attack0_interval = 8f;
		_attack1_interval = 10f;
		_skillA_interval = 25f;
		_skillB_interval = 13f;

		// Starting timers are random below the interval, so the attacks do not all become ready
		// together. The draw uses the unscaled interval, because scaling happens just after.
		_attack0_timer = UnityEngine.Random.Range( 0f, _attack0_interval );
		_attack1_timer = UnityEngine.Random.Range( 0f, _attack1_interval );
		_skillA_timer = UnityEngine.Random.Range( 0f, _skillA_interval );
		_skillB_timer = UnityEngine.Random.Range( 0f, _skillB_interval );

		// Only later cooldowns use the scaled interval. With CD_Interval 0.5, attack0 reloads
		// after 8 × 0.5 × 0.8–1.2 = 3.2–4.8 s.
		_attack0_interval *= GameSettingMgr.singleton.CD_Interval;
		_attack1_interval *= GameSettingMgr.singleton.CD_Interval;
		_skillA_interval *= GameSettingMgr.singleton.CD_Interval;
		_skillB_interval *= GameSettingMgr.singleton.CD_Interval;

		Start_HotFix();
	}

	void Start_HotFix()
	{

	}

	/// <summary>
	/// The gates are ordered on purpose. The death check runs on every client before the master
	/// check, so each client cleans up locally. The AI logic itself runs only on the master client
	/// after any delay_ai_timer countdown.
	/// </summary>
	void Update ()
	{
		if (_isStartAI == false) {
			return;
		}
		if (photonView.isActived == false) {
			return;
		}
		if (_isBossDied == true) {
			return;
		}
		if (_monster.IsAlive == false) {
			_isBossDied = true;
			// On death the child move collide detector is disabled after 5 s, the shadow collider
			// is turned off, and each hero is told to reset its direction.
			OthersOut_MoveCollideDetector c_bcd = GetComponentInChildren<OthersOut_MoveCollideDetector> ();
			if (c_bcd != null) {
				c_bcd.DisableDelay (5f);
			}
			if (_monster.ShadowCollider != null) {
				_monster.ShadowCollider.enabled = false;
			}
			foreach (Hero t_hero in _ddSystem.heros) {
				if (t_hero != null) {
					t_hero.moveHandler.needResetDir = true;
				}
			}
			return;
		}
		if (PhotonNetwork.IsMasterClient == false) {
			return;
		}
		// While delay_ai_timer counts down the AI is paused. On the frame it reaches zero, the
		// monster's direction is flagged for reset.
		if (delay_ai_timer > 0f) {
			delay_ai_timer -= Time.deltaTime;
			if (delay_ai_timer <= 0f)
				_monster.moveHandler.needResetDir = true;
			return;
		}
		if (_ddSystem.isHerosDie()) {
			return;
		}

        // Ready waits until any hero is within 12 units horizontally or the boss has taken damage.
        // Either condition starts a Battle phase of 3–10 s.
        if (_state == Rollingmon_State.Ready)
        {
			foreach (Hero t_hero in _ddSystem.heros) {
				if (Mathf.Abs (t_hero.transform.position.x - transform.position.x) < 12f) {
					_state = Rollingmon_State.Battle;
					_state_timer = UnityEngine.Random.Range (3f, 10f);
				}
			}
			if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp) {
				_state = Rollingmon_State.Battle;
				_state_timer = UnityEngine.Random.Range (3f, 10f);
			}
        }
        else if (_state == Rollingmon_State.Rest)
        {
			_monsterAnim.idle ();
			UpdateNormalAttack0 ();
			UpdateNormalAttack1 ();
			if (m_isInLevel3) {
				UpdateSkillA ();
			}
			UpdateSkillB ();
			if (_monsterAnim.isNotInState ("die")) {
				_state_timer -= Time.deltaTime;
				if (_state_timer < 0f) {
					_state_timer = UnityEngine.Random.Range (3f, 8f);
					_state = Rollingmon_State.Battle;
				}
			}
        }
        else if (_state == Rollingmon_State.Battle)
        {
			UpdateBattleMove ();
			UpdateNormalAttack0 ();
			UpdateNormalAttack1 ();
			if (m_isInLevel3) {
				UpdateSkillA ();
			}
			UpdateSkillB ();
            _state_timer -= Time.deltaTime;
            if(_state_timer<0f)
			{
				_state = Rollingmon_State.Rest;
				_state_timer = UnityEngine.Random.Range (0.5f, 1.5f);
			}
        }
		// These run every frame in every state, Ready included. UpdateAttackingMove is what moves
		// the boss during dash and roll animations.
		UpdateAtkTargetList ();
		UpdateAttackingMove ();

		Update_HotFix();
    }
	void Update_HotFix()
	{
		
	}

	/// <summary>
	/// The coroutine is started by its string name so StopPainting can stop it by the same name.
	/// </summary>
	public override void StartAnim()
	{
		base.StartAnim ();
		isHadStatAnim = true;
		StartCoroutine ("StartAnimProcess");

	}
	IEnumerator StartAnimProcess()
	{
		yield return new WaitForSeconds (0.5f);
		_monsterAnim.born ();
		_ddSystem.camCtrl.Shake (0.5f, 0.05f);
		_ddSystem.joystickCtrl.SoftShakeJoystick (0.5f);
	}
	/// <summary>
	/// Any pending entrance coroutine is cancelled. If StartAnim never ran, the born animation and
	/// shakes are played at once.
	/// </summary>
	public override void StopPainting()
	{
		base.StopPainting ();
		StopCoroutine ("StartAnimProcess");
		if (isHadStatAnim == false) {
			_monsterAnim.born ();
			_ddSystem.camCtrl.Shake (0.5f, 0.05f);
			_ddSystem.joystickCtrl.SoftShakeJoystick (0.5f);
		}
	}

	public override void PaintingEnd()
	{
		base.PaintingEnd ();
		// The AI starts 0.5 s after the painting ends, through DelayStartAI.
		StartCoroutine (DelayStartAI());
	}
	IEnumerator DelayStartAI()
	{
		yield return new WaitForSeconds (0.5f);
		_isStartAI = true;
	}

	public override void BossDie()
	{
		base.BossDie ();
		_monster.die ();
	}

	/// <summary>
	/// Does the same local cleanup as Update's death path: shadow collider off and every hero's
	/// direction reset.
	/// </summary>
	protected override void OnEventBossDieOnLocal()
	{
		base.OnEventBossDieOnLocal ();
		_monster.ShadowCollider.enabled = false;
		foreach (Hero t_hero in _ddSystem.heros) {
			t_hero.moveHandler.needResetDir = true;
		}
	}

	/// <summary>
	/// Retargets every 1–3 s, or at once when there is no target. A dead target is dropped and
	/// replaced by the nearest transform in hero_layer. Otherwise getRandomTransformDiscovered is
	/// asked with 8 and its answer is used only if it is not null. Movement happens only while
	/// _monsterAnim.move() returns true.
	/// </summary>
	void UpdateBattleMove()
	{
		reset_move_target_timer -= Time.deltaTime;
		if (reset_move_target_timer < 0f || move_target == null) {
			if (reset_move_target_timer < 0f && move_target != null) {
				Creature t_clt = move_target.GetComponent<Creature> ();
				if (t_clt != null) {
					if (t_clt.IsAlive == false) {
						move_target = null;
					}
				}
			}
			reset_move_target_timer = UnityEngine.Random.Range (1f, 3f);
			if (move_target == null) {
				move_target = MyAI.getNearestTransform (_ddSystem.stageCtrl.cur_stage.hero_layer, this.transform); 
			} else {
				Transform t_tf = MyAI.getRandomTransformDiscovered (_ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, 8f); 
				if (t_tf != null) {
					move_target = t_tf;
				}
			}
		}
		if (move_target == null) {
			return;
		}
		if (isNeedResetMoveP == true) {
			isNeedResetMoveP = false;
			isMoveToP = true;
			// The new point must lie within 8 of the target and more than 4 from the boss, as
			// getSuitMoveP checks.
			move_2_p = getSuitMoveP (move_target, 8f, 4f);
		}
		if (_monsterAnim.move ()) {
			if (isMoveToP == true) {
				Vector2 dir = move_2_p - (Vector2)transform.position;
				// The y gap is weighted by 4 before normalizing, so vertical offsets dominate. For
				// example, (3,1) becomes (3,4) and then (0.6,0.8), which is scaled by 1.2 ×
				// MoveSpeed.
				dir.y *= 4f;
				dir= dir.normalized * _monster.MoveSpeed * 1.2f;
				_monster.moveHandler.offset_x = dir.x;
				_monster.moveHandler.offset_y = dir.y;
				// Requests a turn when the target lies on the side opposite the boss's facing, so
				// the boss keeps facing it while moving.
				if ((move_target.position.x - transform.position.x) * _monster.getDir () < 0) {
					_monster.moveHandler.needTurn = true; //开始移动，检测是否需要翻转
				}
				if (MyMath.DistanceYHalf (move_2_p, transform.position) < 0.2f) {
					isMoveToP = false;
				}
			} else {
				float distance = MyMath.DistanceYHalf (move_target.position, transform.position);
				float t_distance_x = Mathf.Abs (move_target.position.x - transform.position.x);
				float t_distance_y = Mathf.Abs (move_target.position.y - transform.position.y);
				// Retreat mirrors x but triples y, so the boss backs off horizontally while still
				// closing in vertically. A target offset (2,1) becomes (-2,3), at 1.3 × MoveSpeed.
				if (isMoveAway == true) {
					//远离目标
					Vector2 dir = move_target.position - transform.position;
					dir.x *= -1f;
					dir.y *= 3f;
					dir = dir.normalized * _monster.MoveSpeed*1.3f;
					_monster.moveHandler.offset_x = dir.x;
					_monster.moveHandler.offset_y = dir.y;
					if ((move_target.position.x - transform.position.x) * _monster.getDir () < 0) {
						_monster.moveHandler.needTurn = true; //开始移动，检测是否需要翻转
					}
					moveAway_timer -= Time.deltaTime;
					// When the retreat ends, the boss always goes to Rest. A fresh 0.5–1.5 s timer
					// is drawn only when coming from Battle; from Rest the old timer is kept.
					if(moveAway_timer<0f)
					{
						isMoveAway = false;
						if(_state==Rollingmon_State.Battle)
						{
							_state_timer = UnityEngine.Random.Range (0.5f, 1.5f);
						}
						_state = Rollingmon_State.Rest;
					}
				} else {
					Vector2 dir = move_target.position - transform.position;
					dir.y *= 4f;
					dir = dir.normalized * _monster.MoveSpeed;
					_monster.moveHandler.offset_x = dir.x;
					_monster.moveHandler.offset_y = dir.y;
					if ((move_target.position.x - transform.position.x) * _monster.getDir () < 0) {
						_monster.moveHandler.needTurn = true; //开始移动，检测是否需要翻转
					}
					// Too close (under 3) or more vertical than horizontal gap: Range(0,10) below
					// 4 gives a 40% chance of picking a new point and a 60% chance of retreating
					// for 0.5–1.5 s.
					if (distance < 3f || t_distance_x < t_distance_y) {
						if (UnityEngine.Random.Range (0, 10) < 4) {
							isNeedResetMoveP = true;
						} else {
							isMoveAway = true;
							moveAway_timer = UnityEngine.Random.Range (0.5f, 1.5f);
						}
					}
				}
			}

		}
	}
	/// <summary>
	/// Samples up to 10 random grid points. A point is accepted if its distance to the target is
	/// between 3 and away_2_target_max, its distance to the boss exceeds away_2_self_min, and it is
	/// wider than it is tall relative to the target. Otherwise the arena centre is returned, for
	/// example (5,2) for LB (0,0) and RT (10,4).
	/// </summary>
	Vector2 getSuitMoveP(Transform target ,float away_2_target_max ,float away_2_self_min )
	{
		Vector2 result = new Vector2((LB_corner.x+RT_corner.x)/2f,(LB_corner.y+RT_corner.y)/2f);
		for(int i=0;i<10;i++)
		{
			int random_id = UnityEngine.Random.Range(0, _move_points_list.Count);
			Vector2 t_point =  _move_points_list [random_id];
			if (MyMath.DistanceYHalf (target.position, t_point) < away_2_target_max) {
				if (MyMath.DistanceYHalf (target.position, t_point) > 3f) {
					if (MyMath.DistanceYHalf (transform.position, t_point) > away_2_self_min) {
						if (Mathf.Abs (target.position.x - t_point.x) > Mathf.Abs (target.position.y - t_point.y)) {
							return t_point; 
						}
					}
				}
			}
		}
		return result;
	}

	//普通攻击0
	void UpdateNormalAttack0()
	{
		if (_attack0_timer > 0f)
		{
			_attack0_timer -= Time.deltaTime;
		} 
		else
		{
			if (_monsterAnim.isCanAtk () == false) {
				return;
			}
			int randIndex = UnityEngine.Random.Range (0, _attack_target_list.Count);
			Creature t_creature = _attack_target_list [randIndex];
			if (t_creature == null) {
				return;
			}
			if (t_creature.IsAlive == false) {
				return;
			}
			float distance_x = Mathf.Abs (t_creature.transform.position.x - transform.position.x);
			float distance_y = Mathf.Abs (t_creature.transform.position.y - transform.position.y);

			if (distance_x > 2f && distance_x < 4f && distance_y < 0.4f) {
				// FlushAttackCD runs before this attack's own timer is set, so its 1 s floor is
				// overwritten here by the full 0.8–1.2 × interval.
				FlushAttackCD ();
				_attack0_timer = _attack0_interval * UnityEngine.Random.Range (0.8f, 1.2f);
				TurnToTransform (t_creature.transform);
				_monsterAnim.attack0 ();
				_attack0_target = t_creature.transform;
			}
		}
	}

	//冲刺
	void UpdateNormalAttack1()
	{
		if (_attack1_timer > 0f)
		{
			_attack1_timer -= Time.deltaTime;
		} 
		else
		{
			if (_monsterAnim.isCanAtk () == false) {
				return;
			}
			int randIndex = UnityEngine.Random.Range (0, _attack_target_list.Count);
			Creature t_creature = _attack_target_list [randIndex];
			if (t_creature == null) {
				return;
			}
			if (t_creature.IsAlive == false) {
				return;
			}
			float distance_x = Mathf.Abs (t_creature.transform.position.x - transform.position.x);
			float distance_y = Mathf.Abs (t_creature.transform.position.y - transform.position.y);

			if (distance_x > 0f && distance_x < 3f && distance_y < 1f) {
				FlushAttackCD ();
				_attack1_timer = _attack1_interval * UnityEngine.Random.Range (0.8f, 1.2f);
				TurnToTransform (t_creature.transform);
				_monsterAnim.attack1 ();
				_attack1_target = t_creature.transform;
			}
		}
	}
	/// <summary>
	/// Master only. The rock is centred on a random living hero with x jittered ±2.5 and y jittered
	/// ±1, and the position is sent by RPC so every client spawns it at the same place.
	/// </summary>
	void AnimEvtFallRock()
	{
		if (PhotonNetwork.IsMasterClient == false) {
			return;
		}
		int randIndex = UnityEngine.Random.Range (0, _attack_target_list.Count);
		Vector3 born_p = _attack_target_list [randIndex].transform.position + new Vector3 (UnityEngine.Random.Range (-2.5f, 2.5f), UnityEngine.Random.Range (-1f, 1f), 0f);
		DDSystem.FuncRpcVector3 func = FallRock;
		_ddSystem.CallRpcByViewID (RpcTarget.All, func, photonView.ViewID, born_p);
	}
	void AnimEvtFallRock_AroundBoss()
	{
		if (PhotonNetwork.IsMasterClient == false) {
			return;
		}
		// Same as AnimEvtFallRock, but the rock is centred on the boss with x jittered ±2.
		Vector3 born_p = this.transform.position + new Vector3 (UnityEngine.Random.Range (-2f, 2f), UnityEngine.Random.Range (-1f, 1f), 0f);
		DDSystem.FuncRpcVector3 func = FallRock;
		_ddSystem.CallRpcByViewID (RpcTarget.All, func, photonView.ViewID, born_p);
	}
	/// <summary>
	/// Runs on each client through the RPC. The rock is parented to temp_objs_layer, deals the
	/// boss's attack value as enemy-team damage, and starts in its "activate" animation.
	/// </summary>
	void FallRock(Vector3 born_p)
	{
		GameObject newfRock = GameObject.Instantiate (m_fallRock);
		newfRock.transform.Find ("noumenon/damageObject").tag = "eDamage_collider";
		newfRock.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
		newfRock.transform.position = born_p;
		DamageInfo rock_damageInfo = newfRock.transform.Find ("noumenon/damageObject").GetComponent<DamageInfo> ();
		rock_damageInfo.damage = _monster.propertiesInspector.attack;
		newfRock.GetComponent<Animator> ().Play ("activate");
		rock_damageInfo.attacker_team_type = Creature.TeamType.Enemy;
	}

	//roll冲刺
	void UpdateSkillA()
	{
		if (_skillA_timer > 0f)
		{
			_skillA_timer -= Time.deltaTime;
		} 
		else
		{
			if (_monsterAnim.isCanAtk () == false) {
				return;
			}
			int randIndex = UnityEngine.Random.Range (0, _attack_target_list.Count);
			Creature t_creature = _attack_target_list [randIndex];
			if (t_creature == null) {
				return;
			}
			if (t_creature.IsAlive == false) {
				return;
			}
			float distance_x = Mathf.Abs (t_creature.transform.position.x - transform.position.x);
			float distance_y = Mathf.Abs (t_creature.transform.position.y - transform.position.y);

			if (distance_x > 1f && distance_x < 10f && distance_y <5f) {
				FlushAttackCD ();
				_skillA_timer = _skillA_interval * UnityEngine.Random.Range (0.8f, 1.2f);
				TurnToTransform (t_creature.transform);

				_rolling_duration = _rolling_duration_base * UnityEngine.Random.Range (0.85f, 1.15f);
				_rolling_duration = _rolling_duration*1.5f;
				_is_super_rolling = true;
				Debug.LogWarning ("ROLLING roll A duration : " + _rolling_duration);
				_animator.CrossFade ("Base Layer.skill", 0.1f);
				_skillA_target = t_creature.transform;

			}
		}
	}
	//roll滚动
	void UpdateSkillB()
	{
		if (_skillB_timer > 0f)
		{
			_skillB_timer -= Time.deltaTime;
		} 
		else
		{
			if (_monsterAnim.isCanAtk () == false) {
				return;
			}
			int randIndex = UnityEngine.Random.Range (0, _attack_target_list.Count);
			Creature t_creature = _attack_target_list [randIndex];
			if (t_creature == null) {
				return;
			}
			if (t_creature.IsAlive == false) {
				return;
			}
			float distance_x = Mathf.Abs (t_creature.transform.position.x - transform.position.x);
			float distance_y = Mathf.Abs (t_creature.transform.position.y - transform.position.y);

			if (distance_x > 1f && distance_x < 10f && distance_y <5f) {
				FlushAttackCD ();
				_skillB_timer = _skillB_interval * UnityEngine.Random.Range (0.8f, 1.2f);
				TurnToTransform (t_creature.transform);
				_rolling_duration = _rolling_duration_base * UnityEngine.Random.Range (0.85f, 1.15f);
				_is_super_rolling = false;
				Debug.LogWarning ("ROLLING roll B duration : " + _rolling_duration);
				_animator.CrossFade ("Base Layer.skillC", 0.1f);
				_skillB_target = t_creature.transform;
			}
		}
	}

	/// <summary>
	/// Reflects one component of the roll direction. For example, (0.6,0.8) hitting LEFT becomes
	/// (-0.6,0.8).
	/// </summary>
	void collideWall(DIR collide_dir)
	{
		if (collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT) {
			rolling_dir.x = -rolling_dir.x;
		}
		else if (collide_dir == DIR.UP || collide_dir == DIR.DOWN) {
			rolling_dir.y = -rolling_dir.y;
		}
	}

	/// <summary>
	/// Rebuilds at most once per second. Only Creature children of hero_layer that are alive count
	/// as targets; the second list adds living monsters from monster_layer except this object.
	/// </summary>
	void UpdateAtkTargetList()
	{
		if (reset_target_list_timer > 0f) {
			reset_target_list_timer -= Time.deltaTime;
			return;
		}
		reset_target_list_timer = 1f;
		_attack_target_list.Clear ();
		for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++) {
			Creature t_creature = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild (i).GetComponent<Creature> ();
			if (t_creature != null) {
				if (t_creature.IsAlive)
					_attack_target_list.Add (t_creature);
			}
		}

		_all_creatures_list.Clear();
		for(int i=0;i<_attack_target_list.Count;i++)
		{
			_all_creatures_list.Add (_attack_target_list[i]);
		}
		for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++) {
			Creature t_creature = _ddSystem.stageCtrl.cur_stage.monster_layer.GetChild (i).GetComponent<Creature> ();
			if (t_creature != null) {
				if (t_creature.IsAlive) {
					if (t_creature.gameObject != this.gameObject) {
						_all_creatures_list.Add (t_creature);
					}
				}
			}
		}
	}

	/// <summary>
	/// Checks the animator's current full-path hash each frame, and show_time is seconds into that
	/// state (normalizedTime × length).
	/// </summary>
	void UpdateAttackingMove()
	{
		if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash ("Base Layer.attack1")) {
			if (_attack1_target != null) {
				float show_time = _monsterAnim.cur_stateInfo.normalizedTime* _monsterAnim.cur_stateInfo.length;
				// The dash moves the boss only between 0.167 and 0.55 s of the attack1 clip. It
				// aims 0.8 short of the target on the boss's facing side; a target at x = 5 with
				// direction 1 gives an aim x of 4.2.
				if (show_time > 0.167f && show_time < 0.55f) {
					Vector3 move_t_pos = _attack1_target.position;
					move_t_pos.x = move_t_pos.x - _monster.getDir () * 0.8f;
					_atk2_move_dir = (move_t_pos - transform.position).normalized;
					Vector2 length_vec = move_t_pos - transform.position;
					if (length_vec.magnitude < 0.1f) {
						_atk2_move_dir = Vector2.zero;
					}
					Vector2 dir = _atk2_move_dir * _atk2_move_speed*2.5f;
					_monster.moveHandler.offset_x = dir.x;
					_monster.moveHandler.offset_y = dir.y;
				}
			}
		}
		//a
		if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash ("Base Layer.skill")) {
			if (_skillA_target != null) {
				if (_monsterAnim.cur_stateInfo.normalizedTime* _monsterAnim.cur_stateInfo.length>2.4f ) {
					_animator.CrossFade ("skillA", 0.1f);
					_monster.DoAttack ("skillA", false);
					Vector2 length_vec = _skillA_target.position - transform.position;
					// If |x| is smaller than |y|, |x| is raised to |y|, keeping the sign of x. For a target
					// offset of (1, 4) the aim becomes (4, 4), giving a diagonal instead of a near-vertical
					// roll; for (-1, 4) it becomes (-4, 4), still toward the target.
					if (Mathf.Abs(length_vec.x) < Mathf.Abs(length_vec.y)) {
						length_vec.x = length_vec.x > 0 ? Mathf.Abs(length_vec.y) : -Mathf.Abs(length_vec.y);
					}
					rolling_dir = length_vec.normalized;
					isRolling = true;
				}
			}
		}
		//b
		if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash ("Base Layer.skillC")) {
			if (_skillB_target != null) {
				if (_monsterAnim.cur_stateInfo.normalizedTime* _monsterAnim.cur_stateInfo.length>1f ) {
					_animator.CrossFade ("skillA", 0.1f);
					_monster.DoAttack ("skillA", false);
					// Uses the same widening of x as skill A before normalizing.
					Vector2 length_vec = _skillB_target.position - transform.position;
					if (Mathf.Abs(length_vec.x) < Mathf.Abs(length_vec.y)) {
						length_vec.x = length_vec.x > 0 ? Mathf.Abs(length_vec.y) : -Mathf.Abs(length_vec.y);
					}
					rolling_dir = length_vec.normalized;
					isRolling = true;
				}
			}
		}
		// Sets the roll's damage profile on all clients every frame, and in the stronger roll
		// drops a rock each time the 0.7 s timer fills.
		if (_monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash ("Base Layer.skillA")) {
			if (isRolling) {
				if (_is_super_rolling) {
					RPCChangeRollingParam(_is_super_rolling);
					if (_rolling_fallRock_timer < _rolling_fallRock_interval) {
						_rolling_fallRock_timer += Time.deltaTime;
					} else {
						_rolling_fallRock_timer = 0f;
						AnimEvtFallRock ();
					}
				}
				else{
					RPCChangeRollingParam(_is_super_rolling);
				}
				float show_time = _monsterAnim.cur_stateInfo.normalizedTime* _monsterAnim.cur_stateInfo.length;
				if (_rolling_timer < _rolling_duration) {
					
					// While time remains, the clip restarts from 0 on all clients each time it
					// passes 0.283 s, which keeps the roll looping. When time is up, "skillB"
					// plays once and rolling stops.
					if (show_time > 0.283f) {
						RPCDoAnimation ("skillA");
					}
					_rolling_timer += Time.deltaTime;
				} else {
					isRolling = false;
					RPCDoAnimation ("skillB");
					_rolling_timer = 0f;
				}
				// Velocity is taken before the edge checks below, so a bounce takes effect on the
				// next frame. With direction (0.6,0.8) and MoveSpeed 1, the offset is (4.2, 5.6 ×
				// 1.66 = 9.296).
				Vector2 dir = rolling_dir * 7f * _monster.MoveSpeed;
				// A component is flipped only when it points outward, so a boss already past an
				// edge does not flip back and forth every frame.
				if (_monster.transform.position.x <= LB_corner.x) {
					if (rolling_dir.x < 0)
						rolling_dir.x *= -1f;
				} else if (_monster.transform.position.x >= RT_corner.x) {
					if(rolling_dir.x >0)
						rolling_dir.x *= -1f;
				}
				if (_monster.transform.position.y <= LB_corner.y) {
					if(rolling_dir.y<0)
						rolling_dir.y *= -1f;
				} else if (_monster.transform.position.y >= RT_corner.y) {
					if(rolling_dir.y>0)
						rolling_dir.y *= -1f;
				}
				_monster.moveHandler.offset_x = dir.x;
				_monster.moveHandler.offset_y = dir.y*1.66f;
				if (dir.x * _monster.getDir () < 0) {
					_monster.moveHandler.needTurn = true;
				}
				// Farther than 10 from the target, the roll re-aims straight at it without
				// widening x. _skillA_target is checked first, and _skillB_target is used only
				// when the first is null.
				if (_skillA_target != null) {
					if (MyMath.Distance (transform.position, _skillA_target.transform.position) > 10f) {
						Vector2 length_vec = _skillA_target.position - transform.position;
						rolling_dir = length_vec.normalized;
					}
				} else if (_skillB_target != null) {
					if (MyMath.Distance (transform.position, _skillB_target.transform.position) > 10f) {
						Vector2 length_vec = _skillB_target.position - transform.position;
						rolling_dir = length_vec.normalized;
					}
				}
			}
		}
	}
	void RPCDoAnimation(string anim)
	{
		DDSystem.FuncRpcString func = DoAnimation;
		_ddSystem.CallRpcByViewID (RpcTarget.All, func, photonView.ViewID, anim);
	}
	/// <summary>
	/// The state is played from its start, and Update(0f) evaluates the animator at once so the new
	/// state applies this frame.
	/// </summary>
	void DoAnimation(string anim)
	{
		_animator.Play (anim, 0, 0f);
		_animator.Update (0f);
	}

	void RPCChangeRollingParam(bool isSuperRolling)
	{
		DDSystem.FuncRpcBool func = ChangeRollingParam;
		_ddSystem.CallRpcByViewID (RpcTarget.All, func, photonView.ViewID, isSuperRolling);
	}
	/// <summary>
	/// Sets the damage profile for the roll. The cast truncates: with attack 15, the stronger roll
	/// gives (int)22.5 = 22 at hard_value 15, and the normal roll gives 12 at hard_value 10.
	/// </summary>
	void ChangeRollingParam(bool isSuperRolling)
	{
		if (isSuperRolling) {
			_damageInfo.damage = (int)(_monster.propertiesInspector.attack * 1.5f);
			_damageInfo.hard_value = 15;
			_damageInfo.attack_effect = "beStab";
		}
		else {
			_damageInfo.damage = (int)(_monster.propertiesInspector.attack *0.8f);
			_damageInfo.hard_value = 10;
			_damageInfo.attack_effect = "beStab";
		}
	}

	/// <summary>
	/// Raises every cooldown and the phase timer to at least 1 s. For example, a skillB timer of
	/// 0.3 becomes 1, while 5 stays 5. No other attack can start, and no phase change can happen,
	/// within a second of an attack.
	/// </summary>
	void FlushAttackCD()
	{
		if(_attack0_timer<1f)
			_attack0_timer = 1f;
		if(_attack1_timer<1f)
			_attack1_timer = 1f;
		if(_skillA_timer<1f)
			_skillA_timer = 1f;
		if(_skillB_timer<1f)
			_skillB_timer = 1f;
		if(_state_timer<1f)
			_state_timer = 1f;

	}
	void TurnToTransform(Transform t)
	{
		// A negative product means the target is on the side opposite the current facing.
		if (_monster.getDir () * (t.position.x - transform.position.x) < 0) {
			_monster.moveHandler.needTurn = true;
		}
	}
    /// <summary>
    /// Keys must match those read in RestoreState, and vectors are stored as Vector3. The target
    /// lists, move_target, the attack targets and the intervals are not written.
    /// </summary>
    public override void SetSaveState(TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);
        saveDict.SetAttribute("m_isInLevel3", m_isInLevel3);
        saveDict.SetAttribute("_state", (int)_state);
        saveDict.SetAttribute("_state_timer", _state_timer);
        saveDict.SetAttribute("_isStartAI", _isStartAI);
        saveDict.SetAttribute("_isBossDied", _isBossDied);
        saveDict.SetAttribute("isHadStatAnim", isHadStatAnim);
        saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
        saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
        saveDict.SetAttribute("isNeedResetMoveP", isNeedResetMoveP);
        saveDict.SetAttribute("isMoveToP", isMoveToP);
        saveDict.SetAttribute("isMoveAway", isMoveAway);
        saveDict.SetAttribute("moveAway_timer", moveAway_timer);
        saveDict.SetAttribute("_attack0_timer", _attack0_timer);
        saveDict.SetAttribute("_attack1_timer", _attack1_timer);
        saveDict.SetAttribute("_skillA_timer", _skillA_timer);
        saveDict.SetAttribute("_is_super_rolling", _is_super_rolling);
        saveDict.SetAttribute("_skillB_timer", _skillB_timer);
        saveDict.SetAttribute("isRolling", isRolling);
        saveDict.SetAttribute("rolling_dir", (Vector3)rolling_dir);
        saveDict.SetAttribute("reset_target_list_timer", reset_target_list_timer);
        saveDict.SetAttribute("_atk2_move_dir", (Vector3)_atk2_move_dir);
        saveDict.SetAttribute("_rolling_duration", _rolling_duration);
        saveDict.SetAttribute("_rolling_timer", _rolling_timer);
        saveDict.SetAttribute("_rolling_fallRock_timer", _rolling_fallRock_timer);
    }

    /// <summary>
    /// The state enum is restored from its int, and Vector2 fields take the x and y of the stored
    /// Vector3.
    /// </summary>
    public override void RestoreState(TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);
        saveDict.TryGetAttribute("m_isInLevel3", out m_isInLevel3);
        int tmp_state;
        saveDict.TryGetAttribute("_state", out tmp_state);
        _state = (Rollingmon_State)tmp_state;
        saveDict.TryGetAttribute("_state_timer", out _state_timer);
        saveDict.TryGetAttribute("_isStartAI", out _isStartAI);
        saveDict.TryGetAttribute("_isBossDied", out _isBossDied);
        saveDict.TryGetAttribute("isHadStatAnim", out isHadStatAnim);
        saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
        Vector3 tmp_move_2_p;
        saveDict.TryGetAttribute("move_2_p", out tmp_move_2_p);
        move_2_p = tmp_move_2_p;
        saveDict.TryGetAttribute("isNeedResetMoveP", out isNeedResetMoveP);
        saveDict.TryGetAttribute("isMoveToP", out isMoveToP);
        saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
        saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
        saveDict.TryGetAttribute("_attack0_timer", out _attack0_timer);
        saveDict.TryGetAttribute("_attack1_timer", out _attack1_timer);
        saveDict.TryGetAttribute("_skillA_timer", out _skillA_timer);
        saveDict.TryGetAttribute("_is_super_rolling", out _is_super_rolling);
        saveDict.TryGetAttribute("_skillB_timer", out _skillB_timer);
        saveDict.TryGetAttribute("isRolling", out isRolling);
        Vector3 tmp_rolling_dir;
        saveDict.TryGetAttribute("rolling_dir", out tmp_rolling_dir);
        rolling_dir = tmp_rolling_dir;
        saveDict.TryGetAttribute("reset_target_list_timer", out reset_target_list_timer);
        Vector3 tmp__atk2_move_dir;
        saveDict.TryGetAttribute("_atk2_move_dir", out tmp__atk2_move_dir);
        _atk2_move_dir = tmp__atk2_move_dir;
        saveDict.TryGetAttribute("_rolling_duration", out _rolling_duration);
        saveDict.TryGetAttribute("_rolling_timer", out _rolling_timer);
        saveDict.TryGetAttribute("_rolling_fallRock_timer", out _rolling_fallRock_timer);
    }

	/// <summary>
	/// Stored as an int in saves, so the numeric values must stay as they are.
	/// </summary>
	enum Rollingmon_State
	{
		Ready = 0,
		Rest = 1,
		Battle = 2,
	}
}
} // end namespace

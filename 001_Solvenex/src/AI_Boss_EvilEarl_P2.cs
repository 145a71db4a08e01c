/*
 * Runs the second phase of a boss fight as a timer-driven state machine (Ready, Rest, Battle,
 * Rampage), with the decisions made only on the Photon master client. Start builds a grid of move
 * points between the two corners, seeds four skill cooldowns and resets the animator. Each Rest or
 * Battle frame, the four UpdateCast methods tick their cooldowns; when one is due and the animator
 * allows it, that method draws random live heroes from a list rebuilt once a second, plays an
 * attack and pushes the other cooldowns to at least one second. UpdateAtkingMove then steers the
 * body during those attack animations, and the position is clamped to a margin around the corners.
 * Methods named Evt spawn crystals, explosions and quakes and hand over to the third phase, and
 * the save pair writes and reads one shared set of keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
	public class AI_Boss_EvilEarl_P2 : BossAI
	{
		/// <summary>
		/// When true, the next UpdateBattleMove call draws a new point with getSuitMoveP and
		/// switches into move-to-point mode; the random branch in UpdateBattleMove sets it, and
		/// every Rest-to-Battle change clears it.
		/// </summary>
		private bool isNeedResetMoveP = true;

		/// <summary>
		/// EvtStartCrystal wires these two crystals to this boss and fades them in, and
		/// EvtHideCrystalBall fades them out.
		/// </summary>
		public AI_Boss_EvilEarl_P2_Crystal L_ball;
		public AI_Boss_EvilEarl_P2_Crystal R_ball;

		public Transform l_ball_t;
		public Transform r_ball_t;

		/// <summary>
		/// Corners of the arena. Start fills move_points_list by stepping one unit at a time from
		/// LB_corner to RT_corner, so LB (-4,-2) and RT (4,1) give 9 x values times 4 y values, or
		/// 36 points; Update clamps the boss 2 units outside them in x, 0.5 below and 0.8 above.
		/// </summary>
		public Vector2 LB_corner;
		public Vector2 RT_corner;


		//此脚本的核心模块
		private DDSystem ddSystem;
		private Monster monster;
		private MonsterAnim monsterAnim;
		private DamageInfo m_damageInfo;
		private Extra_DamageObject extra_damageObject;

		private EvilEarl_P2_State m_state;
		private float m_state_timer;

		private bool isBossDied;

		/// <summary>
		/// Candidate destinations for getSuitMoveP; it is filled once in Start and not changed
		/// afterwards.
		/// </summary>
		private List<Vector2> move_points_list; //对战的移动范围
		/// <summary>
		/// Rebuilt once a second by UpdateAttackTargetList, so between rebuilds it can hold heroes
		/// that have since died; the cast methods therefore check IsAlive again.
		/// </summary>
		private List<Creature> attack_target_list; //对战需要分析的目标列表

		/// <summary>
		/// Body renderer whose sortingOrder is copied into sort_order every frame, before the
		/// activation check, so the value stays current even while the boss is inactive; it is also
		/// saved.
		/// </summary>
		private SpriteRenderer sort_order_sample_sr;
		[System.NonSerialized]
		public int sort_order;

		//移动相关:
		private Transform move_target;
		/// <summary>
		/// Counts down to the next target re-check in UpdateBattleMove and is reset to 1–2 seconds
		/// each time the check runs.
		/// </summary>
		private float reset_move_target_timer;
		private Vector2 move_2_p;
		private bool isMoveToP;
		private bool isMoveAway;
		private float moveAway_timer;

		//技能相关:
		private float cast_shockwave_timer;
		/// <summary>
		/// Base cooldown in seconds, scaled in Start by CD_Interval and, on Nightmare, by 0.8; each
		/// cast then sets the live timer to this value times 0.8–1.2.
		/// </summary>
		private float cast_shockwave_interval;
		private Transform cast_shockwave_target;
		public GameObject shockwave_prefab;

		private float cast_laser_timer;
		private float cast_laser_interval;
		private Transform cast_laser_target;
		/// <summary>
		/// Stays 0 until the middle part of the laser animation first picks +1 (target above) or -1
		/// (target at or below); each laser cast resets it to 0, so the drift direction is chosen
		/// once per cast.
		/// </summary>
		private int cast_laser_move_up_or_down;

		public GameObject quake_ee_prefab;
		private float cast_heavy_clap_timer;
		private float cast_heavy_clap_interval;
		private Transform cast_heavy_clap_target;

		private float cast_shoot_bullet_timer;
		private float cast_shoot_bullet_interval;
		private Transform cast_shoot_bullet_target;
		public GameObject shoot_bullet_prefab;

		private float reset_target_list_timer;

		//第三阶段:
		public GameObject p3_environment;
		public Monster evil_earl_p3_monster;

		/// <summary>
		/// Ready is the first member and therefore the field's default, so Update does nothing
		/// beyond the early checks until StartAI moves the boss to Rest.
		/// </summary>
		private enum EvilEarl_P2_State
		{
			Ready,
			Rest,
			Battle,
			Rampage
		}


		#region 脚本主流程：
		/// <summary>
		/// Gets its components and child damage object by path, builds the move grid and sets up
		/// the skill timers; the animator is then forced back to its "unactivated" state at time 0.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			monster = GetComponent<Monster>();
			monsterAnim = GetComponent<MonsterAnim>();
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			m_damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			sort_order_sample_sr = transform.Find("noumenon/body").GetComponent<SpriteRenderer>();
			extra_damageObject = GetComponent<Extra_DamageObject>();

			//move point初始化:
			move_points_list = new List<Vector2>();
			// The counters are floats that step by 1, so RT_corner is included only when its
			// distance from LB_corner is a whole number.
			for(float tt_x = LB_corner.x; tt_x <= RT_corner.x; tt_x++)
			{
				for(float tt_y = LB_corner.y; tt_y <= RT_corner.y; tt_y++)
				{
					move_points_list.Add(new Vector2(tt_x, tt_y));
				}
			}

			//attack list初始化:
			attack_target_list = new List<Creature>();

			//技能相关初始化：
			cast_shockwave_interval = 6.0f; //目前：陷阱级8刀
			cast_laser_interval = 8.0f; //目前：陷阱级4刀
			cast_heavy_clap_interval = 5.0f;
			cast_shoot_bullet_interval = 4.0f;

			// The first delays are drawn from the unscaled base intervals, so the four skills
			// start out of step; a shockwave, for example, first becomes available after somewhere
			// between 0 and 6 seconds.
			cast_shockwave_timer = Random.Range(0.0f, cast_shockwave_interval);
			cast_laser_timer = Random.Range(0.0f, cast_laser_interval);
			cast_heavy_clap_timer = Random.Range(0.0f, cast_heavy_clap_interval);
			cast_shoot_bullet_timer = Random.Range(0.0f, cast_shoot_bullet_interval);

			// The scaling is applied after the first timers are drawn, so it affects only later
			// cooldowns; with CD_Interval 1.5, for example, the shockwave cooldown becomes 9
			// seconds.
			cast_shockwave_interval *= GameSettingMgr.singleton.CD_Interval;
			cast_laser_interval *= GameSettingMgr.singleton.CD_Interval;
			cast_heavy_clap_interval *= GameSettingMgr.singleton.CD_Interval;
			cast_shoot_bullet_interval *= GameSettingMgr.singleton.CD_Interval;

			// Nightmare shortens only shockwave and heavy clap: with CD_Interval 1, the shockwave
			// goes from 6 to 4.8 seconds and the clap from 5 to 4.
			if(GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
			{
				cast_shockwave_interval *= 0.8f;
				cast_heavy_clap_interval *= 0.8f;
			}

			//恢复到默认Animator状态:
			GetComponent<Animator>().Play("unactivated", 0, 0.0f);
		}

		/// <summary>
		/// Each frame, the order is: sort order, activation and death checks, the choice of
		/// projectile prefab (on every client), then the master-only steps of state logic, attack
		/// steering, target-list refresh and position clamping.
		/// </summary>
		private void Update()
		{
			sort_order = sort_order_sample_sr.sortingOrder;

			//不是“激活中”的状态，直接退出:
			if(!photonView.isActived)
				return;

			if(isBossDied)
				return;

			// Runs once, because isBossDied is set first. It stores the boss's offset from the
			// first hero in the camera's follow_offset and sends every hero back to idle. It reads
			// heros[0], so it needs at least one hero.
			if(!monster.IsAlive)
			{
				isBossDied = true;
				//摄像机恢复定点:
				Camera.main.GetComponent<CameraCtrl>().follow_offset = (Vector2)(monster.transform.position - ddSystem.heros[0].transform.position);
				foreach(Hero h in ddSystem.heros)
				{
					h.EndTalking();
					h.ToIdleState();
				}

				return;
			}

			// While the animator is in attack0, the extra damage object is the shockwave prefab;
			// in any other state it is the bullet prefab. This runs on every client, before the
			// master check.
			if(!monsterAnim.isNotInState("attack0"))
			{
				extra_damageObject.extra_damageObject = shockwave_prefab;
			}
			else
			{
				//暂时兼容两个不同技能的子弹:
				extra_damageObject.extra_damageObject = shoot_bullet_prefab;
			}

			//以下是所有逻辑，需要放到master去执行:
			if(!PhotonNetwork.IsMasterClient)
				return;

			//英雄已经全灭的话，也无响应:
			if(ddSystem.isHerosDie())
				return;

			// Ready returns before the clamp and the target-list refresh, so none of the later
			// steps run before StartAI.
			if(m_state == EvilEarl_P2_State.Ready)
				return;

			// Rest keeps the idle animation but still ticks all four skills, so the boss can
			// attack without moving.
			if(m_state == EvilEarl_P2_State.Rest)
			{
				monsterAnim.idle();
				UpdateCastShockwave();
				UpdateCastLaser();
				UpdateCastHeavyClap();
				UpdateCastShootBullet();

				m_state_timer -= Time.deltaTime;
				if(m_state_timer < 0.0f)
				{
					m_state = EvilEarl_P2_State.Battle;
					// Battle lasts a random 3–5 seconds unless a finished retreat in
					// UpdateBattleMove switches to Rest sooner.
					m_state_timer = Random.Range(3.0f, 5.0f);

					//`ready battle的状态值需要重置几个变量
					isNeedResetMoveP = false;
					isMoveToP = false;
					isMoveAway = false;
				}
			}
			else if(m_state == EvilEarl_P2_State.Battle)
			{
				UpdateBattleMove();
				UpdateCastShockwave();
				UpdateCastLaser();
				UpdateCastHeavyClap();
				UpdateCastShootBullet();

				m_state_timer -= Time.deltaTime;
				if(m_state_timer < 0.0f)
				{
					m_state = EvilEarl_P2_State.Rest;
					m_state_timer = Random.Range(0.5f, 1.5f);
				}
			}
			else if(m_state == EvilEarl_P2_State.Rampage)
			{
				// Rampage only counts down its timer; it has no movement or skills and then falls
				// back to Rest.
				m_state_timer -= Time.deltaTime;
				if(m_state_timer < 0.0f)
				{
					m_state = EvilEarl_P2_State.Rest;
					m_state_timer = Random.Range(0.5f, 1.2f);
				}
			}

			//其他通用逻辑:
			UpdateAtkingMove();
			UpdateAttackTargetList();

			//移动限制:
			Vector3 target_pos = transform.position;
			if(target_pos.x <= LB_corner.x  - 2.0f)
			{
				target_pos.x = LB_corner.x  - 2.0f;
			}
			else if(target_pos.x >= RT_corner.x + 2.0f)
			{
				target_pos.x = RT_corner.x + 2.0f;
			}

			if(target_pos.y <= LB_corner.y - 0.5f)
			{
				target_pos.y = LB_corner.y - 0.5f;
			}
			else if(target_pos.y >= RT_corner.y + 0.8f)
			{
				target_pos.y = RT_corner.y + 0.8f;
			}
			transform.position = target_pos;
		}
		#endregion

		#region 自身状态管理:
		/// <summary>
		/// Leaves Ready. The boss stands in Rest for 1 second, then the first Battle begins.
		/// </summary>
		public void StartAI()
		{
			m_state = EvilEarl_P2_State.Rest;
			m_state_timer = 1.0f;
		}
		/// <summary>
		/// Points both crystals back at this boss and at their anchor transforms, marks which one
		/// is the left one, gives each the monster's attack value as bullet damage and fades both
		/// in.
		/// </summary>
		[DoNotRename]
		private void EvtStartCrystal()
		{
			L_ball.m_boss = this;
			R_ball.m_boss = this;
			L_ball.ball_t = l_ball_t;
			R_ball.ball_t = r_ball_t;
			L_ball.is_L_Ball = true;
			R_ball.is_L_Ball = false;
			L_ball.bullet_damage = monster.propertiesInspector.attack;
			R_ball.bullet_damage = monster.propertiesInspector.attack;

			L_ball.FadeIn();
			R_ball.FadeIn();
		}
		#endregion

		#region 通用移动功能
		/// <summary>
		/// Battle steering for the master client. First the chase target is refreshed on a 1–2
		/// second timer, or at once when there is none. Then the boss follows one of three modes in
		/// order of priority: moving to a chosen point, retreating, or chasing the target. Movement
		/// offsets are written only when monsterAnim.move() returns true.
		/// </summary>
		private void UpdateBattleMove()
		{
			//寻找目标的逻辑:

			reset_move_target_timer -= Time.deltaTime;
			if(reset_move_target_timer < 0.0f || move_target == null)
			{
				// When the timer expires and the target is a Creature that has died, the target is
				// dropped, so the code below picks a new nearest target instead.
				if(reset_move_target_timer < 0.0f && move_target != null)
				{
					//判断move_target是否已经有了变化:
					Creature t_target = move_target.GetComponent<Creature>();
					if(t_target != null)
					{
						if(!t_target.IsAlive)
							move_target = null;
					}
				}

				reset_move_target_timer = Random.Range(1.0f, 2.0f);
				//如果赶上move target是null时，直接寻找新目标:
				if(move_target == null)
					move_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
				else
				{
					// getRandomTransformDiscovered is passed 6.0f; the old target is replaced only
					// when it returns non-null, so otherwise the boss keeps its current target.
					Transform temp_target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6.0f);
					if(temp_target != null)
						move_target = temp_target;
				}
			}

			if(move_target == null)
				return;

			if(isNeedResetMoveP)
			{
				isNeedResetMoveP = false;
				isMoveToP = true;
				// Asks for a point closer than 8 and farther than 3 from the target, and farther
				// than 4 from the boss itself.
				move_2_p = getSuitMoveP(move_target, 8.0f, 4.0f);
			}

			if(monsterAnim.move())
			{
				if(isMoveToP)
				{
					// Multiplying y by 4 before normalising tilts the path toward vertical: an
					// offset of (4,1) becomes (4,4) and normalises to about (0.71,0.71), which is
					// then scaled to 1.2 times MoveSpeed.
					Vector2 m = move_2_p - (Vector2)transform.position;
					m.y *= 4.0f;
					m = m.normalized * monster.MoveSpeed * 1.2f;
					monster.moveHandler.offset_x = m.x;
					monster.moveHandler.offset_y = m.y;

					//考虑目标位置在左边还是在右边:
					if((move_target.position.x - transform.position.x) * monster.getDir() < 0.0f)
					{
						monster.moveHandler.needTurn = true;
					}

					// Once within 0.2 of the point, MyMath.DistanceYHalf ends point mode, and the
					// next frame goes back to chasing or retreating.
					if(MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
					{
						isMoveToP = false;
						return;
					}
				}
				else
				{
					float relative_y_length = MyMath.DistanceYHalf(move_target.position, transform.position);
					float x_length = Mathf.Abs(move_target.position.x - transform.position.x);
					float y_length = Mathf.Abs(move_target.position.y - transform.position.y);

					//如果是isMoveAway，则朝反方向走:
					if(isMoveAway)
					{
						// Flipping x moves the boss away horizontally, while y is kept and
						// tripled, so it still lines up vertically with the target as it backs
						// off.
						Vector2 m = move_target.position - transform.position;
						m.x *= -1.0f;
						m.y *= 3.0f; //y轴上权重更强一点，要朝着y轴走，而不是朝着总体上的x轴走。
						m = m.normalized * monster.MoveSpeed;
						monster.moveHandler.offset_x = m.x;
						monster.moveHandler.offset_y = m.y;

						//考虑目标位置在左边还是在右边:
						if((move_target.position.x - transform.position.x) * monster.getDir() < 0.0f)
						{
							monster.moveHandler.needTurn = true;
						}

						//离开一段时间后，结束该行为:
						moveAway_timer -= Time.deltaTime;
						// When the 0.5–1 second retreat ends, Battle is cut short by a 0.3–1
						// second Rest.
						if(moveAway_timer < 0.0f)
						{
							isMoveAway = false;
							//同时进入rest状态:
							m_state = EvilEarl_P2_State.Rest;
							m_state_timer = Random.Range(0.3f, 1.0f);
						}

						return;
					}
					//如果没再进入到isMoveAway状态的话，就下判断:
					else
					{
						Vector2 m = move_target.position - transform.position;
						m.y *= 4.0f;
						m = m.normalized * monster.MoveSpeed;
						monster.moveHandler.offset_x = m.x;
						monster.moveHandler.offset_y = m.y;

						//考虑目标位置在左边还是在右边:
						if((move_target.position.x - transform.position.x) * monster.getDir() < 0.0f)
						{
							monster.moveHandler.needTurn = true;
						}

						// When the target is close by DistanceYHalf (under 2.5), or further apart
						// vertically than horizontally, the boss either picks a new point or
						// starts a retreat. Random.Range(0, 10) returns 0–9, so each branch has
						// five chances in ten.
						if(relative_y_length < 2.5f || x_length < y_length)
						{
							//判断是否需要move 2 p:
							if(Random.Range(0, 10) < 5) //平衡一下，大部分情况下，不进入到isMoveAway的状态中，只有事后才会运行到isMoveAway那一步
							{
								isNeedResetMoveP = true;
								return;
							}

							//进入到isMoveAway状态:
							isMoveAway = true;
							moveAway_timer = Random.Range(0.5f, 1.0f);
						}
					}
				}
			}
		}

		/// <summary>
		/// Makes up to 10 random draws from move_points_list and returns the first point inside the
		/// distance window. If all 10 draws fail, the tenth point is returned anyway, so the caller
		/// always gets a grid point that may not meet the limits.
		/// </summary>
		private Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
		{
			Vector2 p = Vector2.zero;
			for(int i = 0; i < 10; i++)
			{
				int r = Random.Range(0, move_points_list.Count);
				p = move_points_list[r];

				float d = MyMath.DistanceYHalf(target.position, p);
				float d2 = MyMath.DistanceYHalf(transform.position, p);

				if(d < away_2_target_max && d > 3.0f && d2 > away_2_self_min)
					return p;
			}

			return p;
		}
		#endregion

		#region 技能相关
		private void UpdateCastShockwave()
		{
			// The timer is decremented only while positive, so it can end slightly below zero and
			// stays there until a cast succeeds; the skill then tries again every frame.
			if(cast_shockwave_timer > 0.0f)
			{
				cast_shockwave_timer -= Time.deltaTime;
				return;
			}

			//先判断movement状态:
			if(!monsterAnim.isCanAtk())
				return;

			// Makes Count random draws, with repeats allowed, so a hero in range may be missed in
			// one frame and picked in a later one; an empty list makes no attempt.
			for(int i = 0; i < attack_target_list.Count; i++)
			{
				int r_index = Random.Range(0, attack_target_list.Count);
				Creature target_h = attack_target_list[r_index];

				if(target_h != null && target_h.IsAlive)
				{
					float delta_x = Mathf.Abs(target_h.transform.position.x - transform.position.x);
					float delta_y = Mathf.Abs(target_h.transform.position.y - transform.position.y);
					// The shockwave fires only when the target is within 4.5 horizontally and 1.0
					// vertically.
					if(delta_x < 4.5f && delta_y < 1.0f)
					{
						//释放设置为CD:
						cast_shockwave_timer = cast_shockwave_interval * Random.Range(0.8f, 1.2f);
						//播放动画:
						monsterAnim.attack0();
						//动画转向:
						turnToTransform(target_h.transform);
						cast_shockwave_target = target_h.transform;

						// Lifts the other three cooldowns to at least 1 second, so no second skill
						// starts right after this one; timers already above 1 are left as they
						// are.
						if(cast_laser_timer < 1.0f)
							cast_laser_timer = 1.0f;
						if(cast_heavy_clap_timer < 1.0f)
							cast_heavy_clap_timer = 1.0f;
						if(cast_shoot_bullet_timer < 1.0f)
							cast_shoot_bullet_timer = 1.0f;

						return; //执行技能后，直接返回:
					}
				}
			}
		}

		/// <summary>
		/// The laser follows the same pattern as the shockwave, but its band is a distance of 3 to
		/// 10 horizontally and under 0.5 vertically, so it targets heroes at mid range on nearly
		/// the same row.
		/// </summary>
		private void UpdateCastLaser()
		{
			if(cast_laser_timer > 0.0f)
			{
				cast_laser_timer -= Time.deltaTime;
				return;
			}

			//先判断movement状态:
			if(!monsterAnim.isCanAtk())
				return;

			for(int i = 0; i < attack_target_list.Count; i++)
			{
				int r_index = Random.Range(0, attack_target_list.Count);
				Creature target_h = attack_target_list[r_index];

				if(target_h != null && target_h.IsAlive)
				{
					float delta_x = Mathf.Abs(target_h.transform.position.x - transform.position.x);
					float delta_y = Mathf.Abs(target_h.transform.position.y - transform.position.y);
					if(delta_x > 3.0f && delta_x < 10.0f && delta_y < 0.5f)
					{
						//释放设置为CD:
						cast_laser_timer = cast_laser_interval * Random.Range(0.8f, 1.2f);
						//播放动画:
						monsterAnim.attack1();
						//动画转向:
						turnToTransform(target_h.transform);
						cast_laser_target = target_h.transform;
						// Resets the vertical drift choice, so the attack1 steering in
						// UpdateAtkingMove picks a direction again for this cast.
						cast_laser_move_up_or_down = 0;

						if(cast_shockwave_timer < 1.0f)
							cast_shockwave_timer = 1.0f;
						if(cast_heavy_clap_timer < 1.0f)
							cast_heavy_clap_timer = 1.0f;
						if(cast_shoot_bullet_timer < 1.0f)
							cast_shoot_bullet_timer = 1.0f;

						return; //执行技能后，直接返回:
					}
				}
			}
		}

		/// <summary>
		/// The heavy clap uses the same cooldown and lockout pattern. Its loop skips candidates
		/// that are dead or outside a horizontal distance under 3.5 and a vertical distance under
		/// 0.5.
		/// </summary>
		private void UpdateCastHeavyClap()
		{
			if(cast_heavy_clap_timer > 0.0f)
			{
				cast_heavy_clap_timer -= Time.deltaTime;
				return;
			}

			//先判断movement状态:
			if(!monsterAnim.isCanAtk())
				return;

			for(int i = 0; i < attack_target_list.Count; i++)
			{
				Creature target_h = attack_target_list[Random.Range(0, attack_target_list.Count)];
				if(target_h == null || !target_h.IsAlive)
					continue;

				float delta_x = Mathf.Abs(target_h.transform.position.x - transform.position.x);
				float delta_y = Mathf.Abs(target_h.transform.position.y - transform.position.y);
				if(delta_x >= 3.5f || delta_y >= 0.5f)
					continue;

				//释放设置为CD，并播放动画:
				cast_heavy_clap_timer = cast_heavy_clap_interval * Random.Range(0.8f, 1.2f);
				monsterAnim.attack2();
				turnToTransform(target_h.transform);
				cast_heavy_clap_target = target_h.transform;

				//其他技能至少间隔1s:
				if(cast_shockwave_timer < 1.0f)
					cast_shockwave_timer = 1.0f;
				if(cast_laser_timer < 1.0f)
					cast_laser_timer = 1.0f;
				if(cast_shoot_bullet_timer < 1.0f)
					cast_shoot_bullet_timer = 1.0f;

				return;
			}
		}

		/// <summary>
		/// Only the master sends the RPC. It passes the clap target's position and a random seed to
		/// all clients, so each client builds the same explosion pattern locally.
		/// </summary>
		[DoNotRename]
		private void EvtBornEvilExplosionAround()
		{
			//暂时找不到出现错误的时候:
			if(!PhotonNetwork.IsMasterClient)
				return;

			if(cast_heavy_clap_target != null)
			{
				photonView.RPC("OnEventBornEvilExplosionAround",
					RpcTarget.All, cast_heavy_clap_target.position, Random.Range(int.MinValue, int.MaxValue));
			}
		}

		[PunRPC]
		protected void OnEventBornEvilExplosionAround(Vector3 t_pos, int seed)
		{
			// Seeding UnityEngine.Random with the shared value makes the 60% rolls below come out
			// the same on every client; it also resets the shared Random state used by the rest of
			// the code.
			Random.InitState(seed);

			//目前的BOSS范围是图的周围两格外延伸；该技能伤害范围的格大小行走是0.8单位一行
			for(float tt_x = t_pos.x - 3.2f * 2.0f; tt_x <= t_pos.x + 3.2f * 2.0f; tt_x += 3.2f / 2.0f)
			{
				for(float tt_y = t_pos.y - 1.2f * 2.0f; tt_y <= t_pos.y + 1.2f * 2.0f; tt_y += 1.6f / 2.0f)
				{
					// A cell is used only if it lies within the corners widened by 3 in x and 1 in
					// y, and then only with a 60% chance; a full 63-cell grid therefore gives
					// about 38 explosions.
					if(tt_x > LB_corner.x - 3.0f && tt_x < RT_corner.x + 3.0f &&
						tt_y > LB_corner.y - 1.0f && tt_y < RT_corner.y + 1.0f &&
						Random.Range(0, 100) < 60) //减少子弹数量，不改prefab
						BornEvilExplosion(new Vector2(tt_x, tt_y), m_damageInfo.damage);
				}
			}
		}

		/// <summary>
		/// Fetches an effect named "demon_power_explode" from the effects manager and places it. It
		/// then writes the given damage and the "eDamage_collider" tag onto the effect's child
		/// damage object at noumenon/damageObject.
		/// </summary>
		private void BornEvilExplosion(Vector2 born_p, int explosion_damage)
		{
			GameObject obj = ddSystem.effectsMgr.getEffectByName("demon_power_explode");
			obj.transform.position = born_p;

			//爆炸的伤害值===怪的伤害值
			DamageInfo obj_D = obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			obj_D.damage = explosion_damage;
			obj_D.tag = "eDamage_collider";
		}

		/// <summary>
		/// Creates a quake under the stage's temporary-object layer, 1.5 units ahead in the facing
		/// direction and 0.1 lower. It deals 1.1 times the boss's damage, cast to int and so
		/// truncated: 47 gives 51.7, which becomes 51.
		/// </summary>
		[DoNotRename]
		private void EvtBornQuake()
		{
			//新实例:
			GameObject temp_obj = Instantiate(quake_ee_prefab);
			temp_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;

			//修正位置:
			Vector3 pos = transform.position;
			pos.x += 1.5f * monster.getDir();
			pos.y -= 0.1f;
			temp_obj.transform.position = pos;

			//获取prefab伤害:
			DamageInfo temp_damage = temp_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			temp_damage.damage = (int)(m_damageInfo.damage * 1.1f);
			temp_damage.tag = m_damageInfo.tag;
		}

		/// <summary>
		/// The bullet attack follows the shockwave pattern, but its band is a distance of 2 to 9
		/// horizontally and under 0.8 vertically, and it plays attack3.
		/// </summary>
		private void UpdateCastShootBullet()
		{
			if(cast_shoot_bullet_timer > 0.0f)
			{
				cast_shoot_bullet_timer -= Time.deltaTime;
				return;
			}

			//先判断movement状态:
			if(!monsterAnim.isCanAtk())
				return;

			for(int i = 0; i < attack_target_list.Count; i++)
			{
				int r_index = Random.Range(0, attack_target_list.Count);
				Creature target_h = attack_target_list[r_index];

				if(target_h != null && target_h.IsAlive)
				{
					float delta_x = Mathf.Abs(target_h.transform.position.x - transform.position.x);
					float delta_y = Mathf.Abs(target_h.transform.position.y - transform.position.y);
					if(delta_x > 2.0f && delta_x < 9.0f && delta_y < 0.8f)
					{
						//释放设置为CD:
						cast_shoot_bullet_timer = cast_shoot_bullet_interval * Random.Range(0.8f, 1.2f);
						//播放动画:
						monsterAnim.attack3();
						//动画转向:
						turnToTransform(target_h.transform);
						cast_shoot_bullet_target = target_h.transform;

						if(cast_shockwave_timer < 1.0f)
							cast_shockwave_timer = 1.0f;
						if(cast_laser_timer < 1.0f)
							cast_laser_timer = 1.0f;
						if(cast_heavy_clap_timer < 1.0f)
							cast_heavy_clap_timer = 1.0f;

						return; //执行技能后，直接返回:
					}
				}
			}
		}
		#endregion

		#region 其他流程
		/// <summary>
		/// The timer starts at 0, so the first master frame after Ready builds the list. After
		/// that, the list is cleared and refilled once a second with every living Creature directly
		/// under the hero layer.
		/// </summary>
		private void UpdateAttackTargetList()
		{
			if(reset_target_list_timer > 0.0f)
			{
				reset_target_list_timer -= Time.deltaTime;
				return;
			}
			else
				reset_target_list_timer = 1.0f; //1s执行一次AttackTargetList的初始化，是性能换取准确性的结果，但也别忘了其他措施（只是性能瓶颈的判定优先放在了list初始化上）

			attack_target_list.Clear();
			for(int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
			{
				Creature cr = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
				if(cr != null)
				{
					if(cr.IsAlive)
						attack_target_list.Add(cr);
				}
			}
		}

		/// <summary>
		/// Reads the animator's current state each frame and steers only during the early part of
		/// each attack. attack0, attack2 and attack3 keep the boss inside a distance band from
		/// their targets; attack1 turns early and then drifts vertically. Inside a band, the
		/// offsets are not written at all.
		/// </summary>
		private void UpdateAtkingMove()
		{
			if(monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
			{
				// During the first 60% of the shockwave, the boss moves at half speed toward a
				// target farther than 3.5, or at 0.6 speed and away in x from a target nearer than
				// 2.5.
				if(monsterAnim.cur_stateInfo.normalizedTime < 0.6f)
				{
					if(cast_shockwave_target != null)
					{
						//保持比目标要远一点:
						float d = MyMath.DistanceYHalf(cast_shockwave_target.position, transform.position);
						if(d > 3.5f)
						{
							Vector2 m = cast_shockwave_target.position - transform.position;
							m.y *= 2f;
							m = m.normalized * monster.MoveSpeed * 0.5f;
							monster.moveHandler.offset_x = m.x;
							monster.moveHandler.offset_y = m.y;
						}
						else if(d < 2.5f)
						{
							Vector2 m = cast_shockwave_target.position - transform.position;
							m.x *= -1.0f;
							m.y *= 2f;
							m = m.normalized * monster.MoveSpeed * 0.6f;
							monster.moveHandler.offset_x = m.x;
							monster.moveHandler.offset_y = m.y;
						}

						//考虑目标位置在左边还是在右边:
						if((cast_shockwave_target.position.x - transform.position.x) * monster.getDir() < 0.0f)
						{
							monster.moveHandler.needTurn = true;
							return;
						}
					}
				}
			}
			else if(monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
			{
				// During the first 40% of the laser, the boss only turns to face its target.
				// Between 60% and 90% it drifts vertically at 0.65 times MoveSpeed and may also
				// back away horizontally.
				if(monsterAnim.cur_stateInfo.normalizedTime < 0.4f)
				{
					if(cast_laser_target != null && (cast_laser_target.position.x - transform.position.x) * monster.getDir() < 0.0f)
						{
							monster.moveHandler.needTurn = true;
							return;
						}
				}
				else if(monsterAnim.cur_stateInfo.normalizedTime > 0.6f && monsterAnim.cur_stateInfo.normalizedTime < 0.9f)
				{
					if(cast_laser_target != null)
					{
						if(cast_laser_move_up_or_down == 0)
						{
							if(cast_laser_target.position.y > transform.position.y)
								cast_laser_move_up_or_down = 1;
							else
								cast_laser_move_up_or_down = -1;
						}

						Vector2 m = new Vector2(0f, cast_laser_move_up_or_down * monster.MoveSpeed * 0.65f);
						//往target的反方向走一点:
						float d = MyMath.DistanceYHalf(cast_laser_target.position, transform.position);
						if(d < 3.5f && (cast_laser_target.position.x - transform.position.x) * monster.getDir() > 0.0f)
						{
							// When the target is in front and nearer than 3.5, the boss backs off
							// harder the closer the target is. At d = 1.75, for example, (3.5 -
							// 1.75) / 3.5 + 0.3 gives 0.8 times MoveSpeed against the facing
							// direction.
							m.x = ((3.5f - d) / 3.5f + 0.3f) * monster.MoveSpeed * (-monster.getDir());
						}

						//边界问题:
						if (transform.position.y > RT_corner.y + 1.0f || transform.position.y < LB_corner.y - 1.0f)
						{
							m.y = 0.0f;
						}

						monster.moveHandler.offset_x = m.x;
						monster.moveHandler.offset_y = m.y;
						return;
					}
				}
			}
			else if(monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
			{
				// During the first half of attack2 and attack3, the boss keeps a distance of 1.5
				// to 2.5: it moves in at 0.6 speed from farther out, or backs away in x at 0.8
				// speed when closer.
				if(monsterAnim.cur_stateInfo.normalizedTime < 0.5f)
				{
					if(cast_heavy_clap_target != null)
					{
						//保持比目标要远一点:
						float d = MyMath.DistanceYHalf(cast_heavy_clap_target.position, transform.position);
						if(d > 2.5f)
						{
							Vector2 m = cast_heavy_clap_target.position - transform.position;
							m.y *= 2f;
							m = m.normalized * monster.MoveSpeed * 0.6f;
							monster.moveHandler.offset_x = m.x;
							monster.moveHandler.offset_y = m.y;
						}
						else if(d < 1.5f)
						{
							Vector2 m = cast_heavy_clap_target.position - transform.position;
							m.x *= -1.0f;
							m.y *= 2f;
							m = m.normalized * monster.MoveSpeed * 0.8f;
							monster.moveHandler.offset_x = m.x;
							monster.moveHandler.offset_y = m.y;
						}

						//考虑目标位置在左边还是在右边:
						if((cast_heavy_clap_target.position.x - transform.position.x) * monster.getDir() < 0.0f)
						{
							monster.moveHandler.needTurn = true;
							return;
						}
					}
				}
			}
			else if(monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack3"))
			{
				if(monsterAnim.cur_stateInfo.normalizedTime < 0.5f)
				{
					if(cast_shoot_bullet_target != null)
					{
						//保持比目标要远一点:
						float d = MyMath.DistanceYHalf(cast_shoot_bullet_target.position, transform.position);
						if(d > 2.5f)
						{
							Vector2 m = cast_shoot_bullet_target.position - transform.position;
							m.y *= 2f;
							m = m.normalized * monster.MoveSpeed * 0.6f;
							monster.moveHandler.offset_x = m.x;
							monster.moveHandler.offset_y = m.y;
						}
						else if(d < 1.5f)
						{
							Vector2 m = cast_shoot_bullet_target.position - transform.position;
							m.x *= -1.0f;
							m.y *= 2f;
							m = m.normalized * monster.MoveSpeed * 0.8f;
							monster.moveHandler.offset_x = m.x;
							monster.moveHandler.offset_y = m.y;
						}

						//考虑目标位置在左边还是在右边:
						if((cast_shoot_bullet_target.position.x - transform.position.x) * monster.getDir() < 0.0f)
						{
							monster.moveHandler.needTurn = true;
							return;
						}
					}
				}
			}
		}

		public override void BossDie()
		{
			base.BossDie();
			monsterAnim.die();
		}

		/// <summary>
		/// Switches on the third-phase surroundings, starts the phase-3 monster's "born" animation
		/// at a normalised time of 0.01, and leaves the rest of the hand-over to a coroutine.
		/// </summary>
		[DoNotRename]
		private void EvtTurnToP3()
		{
			//激活环境:
			p3_environment.SetActive(true);

			//born state:
			evil_earl_p3_monster.GetComponent<Animator>().Play("born", 0, 0.01f);

			//协程计时:
			StartCoroutine(TurnToP3Process());
		}
		/// <summary>
		/// After 0.1 seconds, it places the phase-3 monster 0.05 below this boss with the same
		/// facing, starts its AI and sets the camera offset to zero. After another 0.5 seconds, it
		/// moves this object to (0,100,0) and swaps the boss UI.
		/// </summary>
		private IEnumerator TurnToP3Process()
		{
			//从帧开始计时:
			yield return new WaitForSeconds(0.1f);
			Vector3 born_p = transform.position;
			born_p.y -= 0.05f;
			evil_earl_p3_monster.transform.position = born_p;
			evil_earl_p3_monster.changeDir(monster.getDir());
			evil_earl_p3_monster.GetComponent<AI_Boss_EvilEarl_P3>().StartAI();


			//摄像机恢复定点:
			Camera.main.GetComponent<CameraCtrl>().follow_offset = Vector3.zero;

			//计时结束，正式转进状态:
			yield return new WaitForSeconds(0.5f);
			transform.position = new Vector3(0, 100, 0);
			ChangeBossUI();
		}

		[DoNotRename]
		private void EvtHideCrystalBall()
		{
			L_ball.FadeOut();
			R_ball.FadeOut();
		}

		/// <summary>
		/// Looks up BossStageCtrl and UI_Root by object name and points both at a one-entry list
		/// holding the phase-3 monster. It then sets a 6 second input-recovery timer and hands
		/// input to the over menu if the game has ended, or to gameplay otherwise.
		/// </summary>
		private void ChangeBossUI()
		{
			//改变boss ui的头像，注意通过手动的方式来实现:
			BossStageCtrl bossStageCtrl = GameObject.Find("BossStageCtrl").GetComponent<BossStageCtrl>();
			List<Monster> bossList = new List<Monster>();
			bossList.Add(evil_earl_p3_monster);
			UIMgr uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();

			bossStageCtrl.ChanegBoss(bossList);
			uiMgr.bossUICtrl.ChangeBoss(bossList);

			//固定6f的无上限时间:
			bossStageCtrl.boss_die_recover_input_timer = 6.0f;

			//正式变化:
			if(GameSettingMgr.singleton.isGameOver)
			{
				ddSystem.inputCtrl.inputLayer = InputController.InputLayer.OverMenu;
				return;
			}
			else
			{
				ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
			}

		}

		/// <summary>
		/// Requests a turn only when the target is strictly behind. With facing 1, the boss at x 2
		/// and the target at x 0, the product is -2, so a turn is requested.
		/// </summary>
		private void turnToTransform(Transform t)
		{
			if(monster.getDir() * (t.position.x - transform.position.x) < 0.0f)
				monster.moveHandler.needTurn = true;
		}
		#endregion

		#region 存储接口

		/// <summary>
		/// Each key written here must match one read in RestoreState. Targets, the target list and
		/// intervals are not stored; Start rebuilds the intervals, and the targets are found again
		/// during play.
		/// </summary>
		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
			base.SetSaveState(saveDict);

			//状态：
			saveDict.SetAttribute("m_state", (int)m_state);
			saveDict.SetAttribute("m_state_timer", m_state_timer);
			saveDict.SetAttribute("isBossDied", isBossDied);
			saveDict.SetAttribute("sort_order", sort_order);

			//行为变量：
			saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
			saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
			saveDict.SetAttribute("isNeedResetMoveP", isNeedResetMoveP);
			saveDict.SetAttribute("isMoveToP", isMoveToP);
			saveDict.SetAttribute("isMoveAway", isMoveAway);
			saveDict.SetAttribute("moveAway_timer", moveAway_timer);

			//技能timer：
			saveDict.SetAttribute("cast_shockwave_timer", cast_shockwave_timer);
			saveDict.SetAttribute("cast_laser_timer", cast_laser_timer);
			saveDict.SetAttribute("cast_laser_move_up_or_down", cast_laser_move_up_or_down);
			saveDict.SetAttribute("cast_heavy_clap_timer", cast_heavy_clap_timer);
			saveDict.SetAttribute("cast_shoot_bullet_timer", cast_shoot_bullet_timer);

			//其他timer：
			saveDict.SetAttribute("reset_target_list_timer", reset_target_list_timer);
		}

		/// <summary>
		/// m_state is read as an int and cast back to the enum. move_2_p is read through a Vector3
		/// that starts at zero and is then narrowed to a Vector2.
		/// </summary>
		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);

			//状态：
			int temp_m_state;
			saveDict.TryGetAttribute("m_state", out temp_m_state); m_state = (EvilEarl_P2_State)temp_m_state;
			saveDict.TryGetAttribute("m_state_timer", out m_state_timer);
			saveDict.TryGetAttribute("isBossDied", out isBossDied);
			saveDict.TryGetAttribute("sort_order", out sort_order);

			//行为变量：
			saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
			Vector3 move_2_p_3 = Vector3.zero; saveDict.TryGetAttribute("move_2_p", ref move_2_p_3); move_2_p = move_2_p_3;
			saveDict.TryGetAttribute("isNeedResetMoveP", out isNeedResetMoveP);
			saveDict.TryGetAttribute("isMoveToP", out isMoveToP);
			saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
			saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);

			//技能timer：
			saveDict.TryGetAttribute("cast_shockwave_timer", out cast_shockwave_timer);
			saveDict.TryGetAttribute("cast_laser_timer", out cast_laser_timer);
			saveDict.TryGetAttribute("cast_laser_move_up_or_down", out cast_laser_move_up_or_down);
			saveDict.TryGetAttribute("cast_heavy_clap_timer", out cast_heavy_clap_timer);
			saveDict.TryGetAttribute("cast_shoot_bullet_timer", out cast_shoot_bullet_timer);

			//其他timer：
			saveDict.TryGetAttribute("reset_target_list_timer", out reset_target_list_timer);
		}
		#endregion
	}
}

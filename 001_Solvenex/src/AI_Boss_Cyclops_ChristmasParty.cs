/*
 * Runs a boss monster's AI on a Photon-networked stage. Update drives a phase machine on the
 * master client: Ready until a hero comes within 10 units on x or the boss takes damage, then
 * Battle and short Rest phases alternate. Battle steers the boss toward a chosen hero, and four
 * cooldown-gated casts each pick a random target from attack_target_list, turn to face it and
 * start an animator attack. UpdateAttackingMove then aims the dash during those attacks and sends
 * its direction to the other clients. EvtCallRockOrSoldier spawns a soldier or a falling rock.
 * SetSaveState and RestoreState persist the timers and phases under matching keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OPS.Obfuscator.Attribute;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
	/// <summary>
	/// 2024圣诞
	/// 沃思铁王，独眼巨人
	/// </summary>
	public class AI_Boss_Cyclops_ChristmasParty : BossAI
	{
		/// <summary>
		/// Top-level phase used by Update. Ready waits for a trigger, while Battle and Rest
		/// alternate as m_state_timer runs out.
		/// </summary>
		enum Cyclops_State
		{
			Ready,		// 醒着待机不动
			Rest,		// 休息待机
			Battle,		// 攻击
			Rampage,	// 狂暴待机
		}
		/// <summary>
		/// Bottom-left and top-right corners of the arena, in world units. Start builds its grid of
		/// move points from them, the tread cast requires the boss to stand inside them, and spawn
		/// points are bounded by them.
		/// </summary>
		public Vector2 LB_corner, RT_corner;

		DDSystem ddSystem;
		Monster monster;
		MonsterAnim monsterAnim;
		Cyclops_State m_state = Cyclops_State.Ready;
		/// <summary>
		/// Seconds left in the current Battle or Rest phase.
		/// </summary>
		float m_state_timer = 0;
		bool isBossDied = false;

		/// <summary>
		/// Grid of candidate destinations, built once in Start and sampled by getSuitMoveP.
		/// </summary>
		List<Vector2> move_points_list;
		/// <summary>
		/// Rebuilt at most once a second, so it can still hold creatures that have died since;
		/// every reader therefore checks IsAlive.
		/// </summary>
		List<Creature> attack_target_list;

		Transform move_target;
		/// <summary>
		/// The move target is re-chosen when this reaches zero (every 1 s) or when move_target is
		/// null.
		/// </summary>
		float reset_move_target_timer = 0;

		enum MoveType
		{
			None,
			Direct,
			Away,
			SelectPos,
		}
		/// <summary>
		/// Sub-state of Battle movement. move_type_timer caps how long one move lasts, and move_2_p
		/// is the SelectPos destination.
		/// </summary>
		MoveType move_type = MoveType.None;
		float move_type_timer = 0;
		Vector2 move_2_p;
		/// <summary>
		/// Time spent blocked. It builds up while blocked and decays while free, so only sustained
		/// blocking (over 2 s) forces a detour.
		/// </summary>
		float move_block_timer = 0;

		/// <summary>
		/// Each cast has a countdown timer and a base interval. After a cast fires, the timer is
		/// reset to the interval times a random factor between 0.8 and 1.2.
		/// </summary>
		float cast_smash_timer = 0, cast_smash_interval;
		Transform cast_smash_target;

		float cast_fist_timer = 0, cast_fist_interval;
		Transform cast_fist_target;

		float cast_tread_timer = 0, cast_tread_interval;
		Transform cast_tread_target;
		
		public GameObject soldier_fireStick_prefab;
		public GameObject soldier_stone_prefab;
		public GameObject fallen_rock_prefab;
		/// <summary>
		/// Soldier cap and soldier-versus-rock odds for EvtCallRockOrSoldier, tuned by player count
		/// in Start.
		/// </summary>
		int max_soldier_num;
		int isCallSoldierProb = 40;
		float cast_jumpAtk_timer = 0, cast_jumpAtk_interval;
		Transform cast_jumpAtk_target;
		/// <summary>
		/// Armed whenever no attack dash is in progress and cleared after one RPC, so each dash's
		/// direction is sent to the other clients once.
		/// </summary>
		bool _sync_dash_info_flag = false;
		protected override void Start()
		{
			base.Start();
			this.monster = this.GetComponent<Monster>();
			this.monsterAnim = this.GetComponent<MonsterAnim>();
			this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			move_points_list = new List<Vector2>();
			// Adds one point per whole unit starting at LB_corner. Example: LB (0,0) and RT (3,1)
			// give x 0..3 by y 0..1, which is 8 points.
			for (float x = LB_corner.x; x <= RT_corner.x; x++)
			{
				for (float y = LB_corner.y; y <= RT_corner.y; y++)
				{
					move_points_list.Add(new Vector2(x, y));
				}
			}
			attack_target_list = new List<Creature>();

			cast_smash_interval = 4f;
			cast_fist_interval = 4f;
			cast_jumpAtk_interval = 8f;
			cast_tread_interval = 11f;
			// Random starting timers make each attack's first use land at a random moment within
			// its interval instead of all at once.
			cast_smash_timer = UnityEngine.Random.Range(0f, cast_smash_interval);
			cast_fist_timer = UnityEngine.Random.Range(0f, cast_fist_interval);
			cast_jumpAtk_timer = UnityEngine.Random.Range(0f, cast_jumpAtk_interval);
			cast_tread_timer = UnityEngine.Random.Range(0f, cast_tread_interval);
			// Defaults are 4 soldiers and a 40% chance. Three players raise this to 5 and 55%.
			// Four players give 7 soldiers (9 on Nightmare), 70%, and scale the tread cooldown by
			// CD_Interval. Any other player count keeps the defaults.
			max_soldier_num = 4;
			if (GameSettingMgr.singleton.player_num == 3)
			{
				max_soldier_num = 5;
				isCallSoldierProb = 55;
			}
			else if (GameSettingMgr.singleton.player_num == 4)
			{
				if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
				{
					max_soldier_num = 9;
				}
				else
				{
					max_soldier_num = 7;
				}
				isCallSoldierProb = 70;
				cast_tread_interval *= GameSettingMgr.singleton.CD_Interval;
			}
		}

		public override void BossDie()
		{
			base.BossDie();
			monster.die();
			var move_collide = this.transform.Find("move_collide").GetComponent<BoxCollider2D>();
			// Moves the movement collider's box 100 units above the body, so it no longer sits
			// where the corpse lies.
			move_collide.offset = new Vector2(0, 100f);
		}

		public override void StartAnim()
		{
			base.StartAnim();
			// Cross-fades into "skill" over 0.1 s on layer 0, starting at 60% of that clip.
			monsterAnim.animator.CrossFade("skill", 0.1f, 0, 0.6f);
		}
		void Update()
		{
			if (!photonView.isActived)
			{
				return;
			}
			if (isBossDied)
			{
				return;
			}
			// Death handling comes before the master-client check, so every client with an active
			// view knocks down the remaining monsters itself.
			if (!monster.IsAlive)
			{
				isBossDied = true;
				// Every other live monster on the monster layer is marked dead and set to its
				// knocked-down animation, ending the fight together with the boss.
				for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
				{
					var c = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i).GetComponent<Monster>();
					if (c == monster)
					{
						continue;
					}
					if (c != null && c.IsAlive)
					{
						c.IsAlive = false;
						c.GetComponent<Animator>().Play("beKnockedDown");
						c.GetComponent<MonsterAnim>().SetIntParament("isDead", 2);
					}
				}
				return;
			}
			// Everything below this point is decided only by the master client.
			if (!PhotonNetwork.IsMasterClient)
			{
				return;
			}
			if (delay_ai_timer > 0)
			{
				delay_ai_timer -= Time.deltaTime;
				// When the inherited AI delay expires, the move handler is asked to reset its
				// direction before normal AI resumes on the next frame.
				if (delay_ai_timer <= 0)
				{
					monster.moveHandler.needResetDir = true;
				}
				return;
			}
			if (ddSystem.isHerosDie())
			{
				return;
			}

			if (m_state == Cyclops_State.Ready)
			{
				// A hero within 10 horizontal units, or any lost HP, wakes the boss into a Battle
				// phase of 3 to 10 s.
				foreach (var hero in ddSystem.heros)
				{
					if (Mathf.Abs(hero.transform.position.x - this.transform.position.x) < 10f)
					{
						{
							m_state = Cyclops_State.Battle;
							m_state_timer = UnityEngine.Random.Range(3f, 10f);
							return;
						}
					}
				}
				if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp)
				{
					m_state = Cyclops_State.Battle;
					m_state_timer = UnityEngine.Random.Range(3f, 10f);
					return;
				}
			}
			else if (m_state == Cyclops_State.Rest)
			{
				// Rest still allows the three ground casts, but it neither moves nor uses the jump
				// attack; only Battle calls those.
				monsterAnim.idle();
				UpdateCastSmash();
				UpdateCastFist();
				UpdateCastTread();
				m_state_timer -= Time.deltaTime;
				if (m_state_timer < 0)
				{
					m_state = Cyclops_State.Battle;
					m_state_timer = UnityEngine.Random.Range(3f, 10f);
				}
			}
			else if (m_state == Cyclops_State.Battle)
			{
				UpdateBattleMove();
				UpdateCastSmash();
				UpdateCastFist();
				UpdateCastTread();
				UpdateCastJumpAtk();
				m_state_timer -= Time.deltaTime;
				if (m_state_timer < 0)
				{
					// Battle falls back to a short Rest of 0.5 to 1 s. An Away move can also end
					// Battle early (see UpdateBattleMove).
					m_state = Cyclops_State.Rest;
					m_state_timer = UnityEngine.Random.Range(0.5f, 1f);
				}
			}
			else if (m_state == Cyclops_State.Rampage)
			{
			}
			// These run every master frame once the checks above pass, including Ready frames
			// without a trigger. The attack dash must be steered on every frame its animation
			// plays.
			UpdateAttackTargetList();
			UpdateAttackingMove();
		}

		void UpdateBattleMove()
		{
			reset_move_target_timer -= Time.deltaTime;
			if (reset_move_target_timer < 0 || move_target == null)
			{
				// A dead target is dropped only on the timed refresh. It is then replaced by the
				// nearest hero, while a live target may switch to a random hero found within 6
				// units. A helping hero overrides either choice.
				if (reset_move_target_timer < 0 && move_target != null)
				{
					Creature target_c = move_target.GetComponent<Creature>();
					if (target_c != null && !target_c.IsAlive)
					{
						move_target = null;
					}
				}
				reset_move_target_timer = 1f;

				if (move_target == null)
				{
					move_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform);
				}
				else
				{
					Transform atk_target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, 6f);
					if (atk_target != null)
					{
						move_target = atk_target;
					}
				}
				var hero = GetHelpingHero();
				if (hero != null)
				{
					move_target = hero;
				}
			}
			if (move_target == null)
			{
				return;
			}
			// After more than 2 s blocked, the boss detours to a point 4 to 10 units from the
			// target and over 4 from itself, for 3 to 4 s.
			if (monster.moveHandler.isBlock())
			{
				move_block_timer += Time.deltaTime;
				if (move_block_timer > 2f)
				{
					move_block_timer = 0f;
					move_type = MoveType.SelectPos;
					move_type_timer = UnityEngine.Random.Range(3f, 4f);
					move_2_p = getSuitMoveP(move_target, 10f, 4f);
				}
			}
			else
			{
				if (move_block_timer > 0)
				{
					move_block_timer -= Time.deltaTime;
				}
			}
			float dis_y = MyMath.DistanceYHalf(move_target.position, this.transform.position);
			float dis_x = Mathf.Abs(move_target.position.x - this.transform.position.x);
			// Despite its name, dis_x_f is the vertical gap between the target and the boss.
			float dis_x_f = Mathf.Abs(move_target.position.y - this.transform.position.y);

			if (move_type == MoveType.None)
			{
				// A target far off mainly horizontally gets a Direct approach. Example: dx 6 and
				// dy 2 satisfy 6 > 4 and 6 > 4, so the move is Direct. With dx 3, Range(0,10) < 3
				// gives 30% SelectPos and 70% Away.
				if (dis_x > dis_x_f * 2 && dis_x > 4)
				{
					move_type = MoveType.Direct;
					move_type_timer = UnityEngine.Random.Range(2, 4f);
				}
				else
				{
					if (UnityEngine.Random.Range(0, 10) < 3)
					{
						move_type = MoveType.SelectPos;
						move_type_timer = UnityEngine.Random.Range(2, 4f);
						move_2_p = getSuitMoveP(move_target, 8f, 4f);
					}
					else
					{
						move_type = MoveType.Away;
						move_type_timer = UnityEngine.Random.Range(0.5f, 1.5f);
					}
				}
			}
			if (move_type == MoveType.Direct)
			{
				// Movement is applied only on frames where the animator accepts a move.
				if (monsterAnim.move() == false)
				{
					return;
				}
				var vdir = (Vector2)(move_target.position - this.transform.position);
				// Weighting y by 4 before normalising lines the boss up vertically first. Example:
				// offset (4, 0.5) becomes (4, 2), which normalises to about (0.894, 0.447) times
				// MoveSpeed.
				vdir.y *= 4f;
				vdir = vdir.normalized * monster.MoveSpeed;
				monster.moveHandler.offset_x = vdir.x;
				monster.moveHandler.offset_y = vdir.y;
				if ((move_target.position.x - this.transform.position.x) * monster.getDir() < 0)
				{
					monster.moveHandler.needTurn = true;
				}
				// Direct ends once the boss is close and nearly level with the target, or when its
				// time runs out.
				if (dis_y < 2.5f && dis_x_f < 0.4f)
				{
					move_type = MoveType.None;
				}
				else
				{
					move_type_timer -= Time.deltaTime;
					if (move_type_timer < 0)
					{
						move_type = MoveType.None;
					}
				}
			}
			else if (move_type == MoveType.Away)
			{
				if (monsterAnim.move() == false)
				{
					return;
				}
				var vdir = (Vector2)(move_target.position - this.transform.position);
				// Mirroring x backs the boss away horizontally while it still closes the vertical
				// gap (weight 3), at 1.2 times speed. needTurn keeps it facing the target.
				vdir.x *= -1f;
				vdir.y *= 3f;
				vdir = vdir.normalized * monster.MoveSpeed * 1.2f;
				monster.moveHandler.offset_x = vdir.x;
				monster.moveHandler.offset_y = vdir.y;
				if ((move_target.position.x - this.transform.position.x) * monster.getDir() < 0)
				{
					monster.moveHandler.needTurn = true;
				}
				move_type_timer -= Time.deltaTime;
				if (move_type_timer < 0)
				{
					// When an Away move expires, Battle ends early with a 0.7 to 1.2 s Rest.
					m_state = Cyclops_State.Rest;
					m_state_timer = UnityEngine.Random.Range(0.7f, 1.2f);
					move_type = MoveType.None;
				}
			}
			else if (move_type == MoveType.SelectPos)
			{
				if (monsterAnim.move() == false)
				{
					return;
				}
				// Heads for move_2_p with vertical weight 4 at 1.2 times speed, while still
				// turning to face move_target. The move ends when the boss is within 0.2 of the
				// point or its timer runs out.
				var vdir = (Vector2)move_2_p - (Vector2)this.transform.position;
				vdir.y *= 4f;
				vdir = vdir.normalized * monster.MoveSpeed * 1.2f;
				monster.moveHandler.offset_x = vdir.x;
				monster.moveHandler.offset_y = vdir.y;
				if ((move_target.position.x - this.transform.position.x) * monster.getDir() < 0)
				{
					monster.moveHandler.needTurn = true;
				}
				if (MyMath.DistanceYHalf(move_2_p, this.transform.position) < 0.2f)
				{
					move_type = MoveType.None;
				}
				else
				{
					move_type_timer -= Time.deltaTime;
					if (move_type_timer < 0)
					{
						move_type = MoveType.None;
					}
				}
			}
		}
		Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
		{
			// Fallback point is the arena centre, e.g. (10,2) for LB (0,0) and RT (20,4).
			Vector2 sug_v_center = new Vector2((LB_corner.x + RT_corner.x) / 2, (LB_corner.y + RT_corner.y) / 2);
			// Makes up to 10 random picks. A point is accepted if it lies within away_2_target_max
			// of the target but over 4 from it, farther than away_2_self_min from the boss, and
			// offset from the target mainly horizontally.
			for (int i = 0; i < 10; i++)
			{
				int index = UnityEngine.Random.Range(0, move_points_list.Count);
				Vector2 p = move_points_list[index];
				float dis_to_target = MyMath.DistanceYHalf(target.position, p);
				float dis_to_self = MyMath.DistanceYHalf(this.transform.position, p);
				float dis_x = Mathf.Abs(target.position.x - p.x);
				float dis_x_f = Mathf.Abs(target.position.y - p.y);
				if (dis_to_target < away_2_target_max && dis_to_target > 4f && dis_to_self > away_2_self_min && dis_x > dis_x_f * 2)
				{
					return p;
				}
			}
			return sug_v_center;
		}
		void UpdateCastSmash()
		{
			// A timer at zero stays there until a cast succeeds, so the attack fires on the first
			// frame a target qualifies and the animator allows it.
			if (cast_smash_timer > 0)
			{
				cast_smash_timer -= Time.deltaTime;
				return;
			}
			if (!monsterAnim.isCanAtk())
			{
				return;
			}
			// Makes Count random picks with replacement, so some targets may be tried twice and
			// others never.
			for (int i = 0; i < attack_target_list.Count; i++)
			{
				int index = UnityEngine.Random.Range(0, attack_target_list.Count);
				var target = attack_target_list[index];
				if (target != null && target.IsAlive)
				{
					float dis_x = Mathf.Abs(target.transform.position.x - this.transform.position.x);
					float dis_x_f = Mathf.Abs(target.transform.position.y - this.transform.position.y);
					// Smash needs a target 2 to 4.5 units away horizontally and nearly level
					// (within 0.3 on y). Its dash is then steered by UpdateAttackingMove.
					if (dis_x > 2f && dis_x < 4.5f && dis_x_f < 0.3f)
					{
						cast_smash_timer = cast_smash_interval * UnityEngine.Random.Range(0.8f, 1.2f);
						turnToTransform(target.transform);
						cast_smash_target = target.transform;
						monsterAnim.attack0();
						break;
					}
				}
			}
		}
		void UpdateCastFist()
		{
			if (cast_fist_timer > 0)
			{
				cast_fist_timer -= Time.deltaTime;
				return;
			}
			if (!monsterAnim.isCanAtk())
			{
				return;
			}
			for (int i = 0; i < attack_target_list.Count; i++)
			{
				int index = UnityEngine.Random.Range(0, attack_target_list.Count);
				var target = attack_target_list[index];
				if (target != null && target.IsAlive)
				{
					float dis_x = Mathf.Abs(target.transform.position.x - this.transform.position.x);
					float dis_x_f = Mathf.Abs(target.transform.position.y - this.transform.position.y);
					// Fist uses a shorter band, 1.5 to 3.5 units, with a tighter 0.2 vertical
					// tolerance.
					if (dis_x > 1.5f && dis_x < 3.5f && dis_x_f < 0.2f)
					{
						cast_fist_timer = cast_fist_interval * UnityEngine.Random.Range(0.8f, 1.2f);
						turnToTransform(target.transform);
						cast_fist_target = target.transform;
						monsterAnim.attack1();
						break;
					}
				}
			}
		}
		void UpdateCastTread()
		{
			if (cast_tread_timer > 0)
			{
				cast_tread_timer -= Time.deltaTime;
				return;
			}
			if (!monsterAnim.isCanAtk())
			{
				return;
			}
			for (int i = 0; i < attack_target_list.Count; i++)
			{
				int index = UnityEngine.Random.Range(0, attack_target_list.Count);
				var target = attack_target_list[index];
				if (target != null && target.IsAlive)
				{
					float dis_x_f = Mathf.Abs(target.transform.position.y - this.transform.position.y);
					float dis_x = Mathf.Abs(target.transform.position.x - this.transform.position.x);
					// Tread reaches any target within 8 horizontally and 1 vertically. It is used
					// only while the boss stands at least 2 units inside the arena's x edges and
					// 0.5 inside its y edges.
					if (dis_x < 8f && dis_x_f < 1f)
					{
						if (this.transform.position.x > LB_corner.x + 2 && this.transform.position.x < RT_corner.x - 2 && this.transform.position.y > LB_corner.y + 0.5f && this.transform.position.y < RT_corner.y - 0.5f)
						{
							cast_tread_timer = cast_tread_interval * UnityEngine.Random.Range(0.8f, 1.2f);
							turnToTransform(target.transform);
							cast_tread_target = target.transform;
							monsterAnim.skill();
							break;
						}
					}
				}
			}
		}
		[DoNotRename]
		void EvtCallRockOrSoldier()
		{
			// Acts only on the master client and only after the boss has left Ready. Soldiers are
			// networked objects, and rocks reach all clients by RPC.
			if (!PhotonNetwork.IsMasterClient)
			{
				return;
			}
			if (m_state == Cyclops_State.Ready)
			{
				return;
			}
			bool isSoldier = false;
			// Counts every child of the monster layer. Example with max_soldier_num 4: fewer than
			// 3 always gives a soldier, more than 5 always gives a rock, and counts 3 to 5 roll
			// against isCallSoldierProb.
			if (ddSystem.stageCtrl.cur_stage.monster_layer.childCount < max_soldier_num / 2 + 1)
			{
				isSoldier = true;
			}
			else if (ddSystem.stageCtrl.cur_stage.monster_layer.childCount > max_soldier_num + 1)
			{
				isSoldier = false;
			}
			else if (UnityEngine.Random.Range(0, 100) < isCallSoldierProb)
			{
				isSoldier = true;
			}
			else
			{
				isSoldier = false;
			}
			Vector2 born_p = Vector2.zero;
			// 矩形活动范围
			float x0 = LB_corner.x - 3, x1 = RT_corner.x + 3;
			float y0 = LB_corner.y, y1 = RT_corner.y + 0.5f;
			// 最大活动范围
			if (x0 < this.transform.position.x - 10)
			{
				x0 = this.transform.position.x - 10;
			}
			else if (x1 > this.transform.position.x + 10)
			{
				x1 = this.transform.position.x + 10;
			}
			else if (y0 < this.transform.position.y - 2.5f)
			{
				y0 = this.transform.position.y - 2.5f;
			}
			else if (y0 > this.transform.position.y + 2.5f)
			{
				y0 = this.transform.position.y + 2.5f;
			}
			{
				born_p.x = UnityEngine.Random.Range(x0, x1);
				born_p.y = UnityEngine.Random.Range(y0, y1);
			}
			if (UnityEngine.Random.Range(0, 100) < 50)
			{
				// On a 50% roll, each live target picked within 11 of the boss overwrites born_p
				// with its position jittered by ±2 on x and ±0.5 on y. The last qualifying pick
				// wins, and a point outside the arena plus margin becomes Vector2.zero.
				for (int i = 0; i < attack_target_list.Count; i++)
				{
					int index = UnityEngine.Random.Range(0, attack_target_list.Count);
					var target = attack_target_list[index];
					if (target != null && target.IsAlive && MyMath.DistanceYHalf(target.transform.position, this.transform.position)<11)
					{
						born_p = target.transform.position;
						born_p.x += UnityEngine.Random.Range(-2f, 2f);
						born_p.y += UnityEngine.Random.Range(-0.5f, 0.5f);
						if (born_p.x < LB_corner.x-1 || born_p.x > RT_corner.x+1 || born_p.y < LB_corner.y-0.5f|| born_p.y > RT_corner.y+0.5f)
						{
							born_p = Vector2.zero;
						}
					}
				}
			}
			if (isSoldier)
			{
				GameObject prefab = null;
				if (UnityEngine.Random.Range(0, 100) < 50)
				{
					prefab = soldier_fireStick_prefab;
				}
				else
				{
					prefab = soldier_stone_prefab;
				}
				EntityToken token = new EntityToken();
				token.sync_seed = 1;
				// Spawned by prefab name as a master-owned network object, then parented under the
				// monster layer so the counts above include it.
				var go = PunGameLobbyCtrl.InstantiateMasterObject(prefab.name, born_p, Quaternion.identity, 0, token.data);
				go.transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
				go.transform.position = born_p;
				var anim = go.GetComponent<Animator>();
				// Playing "born" from frame 0 and stepping the animator at once shows the spawn
				// pose on the first rendered frame.
				anim.Play("born", 0, 0);
				anim.Update(Time.deltaTime);
				StartCoroutine(DelaySoldierRpcDoAtkInfo(go));
				MonsterData monsterData = go.GetComponent<MonsterData>();
				// Soldiers spawn with 80% of their prefab HP, truncated to an integer: 500 becomes
				// 400.
				monsterData.hp = (int)(monsterData.hp * 0.8f);
			}
			else
			{
				// RpcTarget.All includes the master, so every client instantiates its own local
				// rock through OnEventBornRock.
				photonView.RPC("OnEventBornRock", RpcTarget.All, new object[] { born_p });
			}
		}
		void BornRock(Vector2 born_p)
		{
			// The rock is a plain local instance under the temp-objects layer. Its damage object
			// uses the boss's current attack value.
			var rock = Instantiate(fallen_rock_prefab);
			rock.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
			rock.transform.position = born_p;
			var atkInfo = rock.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			atkInfo.damage = monster.propertiesInspector.attack;
			rock.GetComponent<Animator>().Play("activate");
		}
		IEnumerator DelaySoldierRpcDoAtkInfo(GameObject soldier_obj)
		{
			// Waits 0.2 s after spawning before the soldier sends its "born" attack by RPC.
			yield return new WaitForSeconds(0.2f);
			soldier_obj.GetComponent<Monster>().RpcDoAttack("born", false);
		}

		void UpdateCastJumpAtk()
		{
			if (cast_jumpAtk_timer > 0)
			{
				cast_jumpAtk_timer -= Time.deltaTime;
				return;
			}
			// Unlike the ground casts, the jump attack is gated by isCanSkill, and it is called
			// only during Battle.
			if (!monsterAnim.isCanSkill())
			{
				return;
			}
			for (int i = 0; i < attack_target_list.Count; i++)
			{
				int index = UnityEngine.Random.Range(0, attack_target_list.Count);
				var target = attack_target_list[index];
				if (target != null && target.IsAlive)
				{
					float dis_x = Mathf.Abs(target.transform.position.x - this.transform.position.x);
					float dis_x_f = Mathf.Abs(target.transform.position.y - this.transform.position.y);
					// Jump attack targets are 4 to 7 units away horizontally and within 0.4
					// vertically, beyond smash range.
					if (dis_x > 4f && dis_x < 7f && dis_x_f < 0.4f)
					{
						cast_jumpAtk_timer = cast_jumpAtk_interval * UnityEngine.Random.Range(0.8f, 1.2f);
						turnToTransform(target.transform);
						cast_jumpAtk_target = target.transform;
						monsterAnim.attack2();
						break;
					}
				}
			}
		}
		void turnToTransform(Transform t)
		{
			// A negative product means the target is on the side opposite the facing sign from
			// getDir, so a turn is requested.
			if (monster.getDir() * (t.position.x - this.transform.position.x) < 0)
			{
				monster.moveHandler.needTurn = true;
			}
		}
		void UpdateAttackingMove()
		{
			// The hash of the current animator state tells which attack is playing, and only its
			// dash phase (isDashFont) is steered.
			if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
			{
				if (monster.isDashFont)
				{
					if (cast_smash_target != null)
					{
						// Beyond 2.5 the dash keeps its forward facing (dir times |dx|) and aims
						// vertically with weight 3. Example: offset (-3, 0.5) facing +1 gives (3,
						// 1.5), which normalises to about (0.894, 0.447).
						if (MyMath.DistanceYHalf(cast_smash_target.position, this.transform.position) > 2.5f)
						{
							var vdir = (Vector2)(cast_smash_target.position - this.transform.position);
							vdir.y *= 3f;
							monster.dash_dir = new Vector2((float)monster.getDir() * Mathf.Abs(vdir.x), vdir.y).normalized;
						}
						else
						{
							// Once close enough the dash stops. The zero speed is sent to the
							// others only when it actually changes, which avoids an RPC on every
							// frame.
							if (0 != monster.dashFront_speed)
							{
								this.photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, 0f);
							}
							monster.dashFront_speed = 0;
						}
					}
					else
					{
						// Without a target the dash goes straight ahead.
						monster.dash_dir = new Vector2((float)monster.getDir(), 0);
					}
					if (_sync_dash_info_flag)
					{
						_sync_dash_info_flag = false;
						monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
					}
				}
				else
				{
					_sync_dash_info_flag = true;
				}
			}
			else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
			{
				if (monster.isDashFont)
				{
					if (cast_fist_target != null)
					{
						// Same steering as smash, with a 2.2 stop distance.
						if (MyMath.DistanceYHalf(cast_fist_target.position, this.transform.position) > 2.2f)
						{
							var vdir = (Vector2)(cast_fist_target.position - this.transform.position);
							vdir.y *= 3f;
							monster.dash_dir = new Vector2((float)monster.getDir() * Mathf.Abs(vdir.x), vdir.y).normalized;
						}
						else
						{
							if (0 != monster.dashFront_speed)
							{
								this.photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, 0f);
							}
							monster.dashFront_speed = 0;
						}
					}
					else
					{
						monster.dash_dir = new Vector2((float)monster.getDir(), 0);
					}
					if (_sync_dash_info_flag)
					{
						_sync_dash_info_flag = false;
						monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
					}
				}
				else
				{
					_sync_dash_info_flag = true;
				}
			}
			else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
			{
				if (monster.isDashFont)
				{
					if (cast_jumpAtk_target != null)
					{
						// The jump attack always aims at its target, with vertical weight 2 and no
						// stop distance.
						var vdir = (Vector2)(cast_jumpAtk_target.position - this.transform.position);
						vdir.y *= 2f;
						monster.dash_dir = new Vector2((float)monster.getDir() * Mathf.Abs(vdir.x), vdir.y).normalized;
					}
					else
					{
						monster.dash_dir = new Vector2((float)monster.getDir(), 0);
					}
					if (_sync_dash_info_flag)
					{
						_sync_dash_info_flag = false;
						monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
					}
				}
				else
				{
					_sync_dash_info_flag = true;
				}
			}
			else if (monsterAnim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.skill"))
			{
				_sync_dash_info_flag = true;
			}
		}

		float reset_target_list_timer = 0;
		void UpdateAttackTargetList()
		{
			if (reset_target_list_timer > 0)
			{
				reset_target_list_timer -= Time.deltaTime;
				return;
			}
			// Refreshed once per second. A helping hero becomes the sole target and holds that for
			// 10 s; otherwise every live creature in the hero layer is added.
			reset_target_list_timer = 1;
			this.attack_target_list.Clear();
			var helping_hero = GetHelpingHero();
			if (helping_hero != null)
			{
				this.attack_target_list.Add(helping_hero.GetComponent<Creature>());
				reset_target_list_timer = 10;
				return;
			}
			for (int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
			{
				var c = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
				if (c != null && c.IsAlive)
				{
					this.attack_target_list.Add(c);
				}
			}
		}

		/// <summary>
		/// Network entry point for the rock broadcast in EvtCallRockOrSoldier.
		/// </summary>
		[PunRPC]
		protected void OnEventBornRock(Vector2 born_p)
		{
			BornRock(born_p);
		}
		/// <summary>
		/// Keys must match RestoreState. Targets, target lists, intervals and isCallSoldierProb are
		/// not saved, so they keep whatever values they hold when RestoreState runs; targets are
		/// re-picked on their next refresh.
		/// </summary>
		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("m_state", (int)m_state);
			saveDict.SetAttribute("m_state_timer", m_state_timer);
			saveDict.SetAttribute("isBossDied", isBossDied);
			saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
			saveDict.SetAttribute("move_type", (int)move_type);
			saveDict.SetAttribute("move_type_timer", move_type_timer);
			// Stored as a Vector3; the z component is dropped again on restore.
			saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
			saveDict.SetAttribute("move_block_timer", move_block_timer);
			saveDict.SetAttribute("cast_smash_timer", cast_smash_timer);
			saveDict.SetAttribute("cast_fist_timer", cast_fist_timer);
			saveDict.SetAttribute("cast_tread_timer", cast_tread_timer);
			saveDict.SetAttribute("max_soldier_num", max_soldier_num);
			saveDict.SetAttribute("cast_jumpAtk_timer", cast_jumpAtk_timer);
			saveDict.SetAttribute("_sync_dash_info_flag", _sync_dash_info_flag);
			saveDict.SetAttribute("reset_target_list_timer", reset_target_list_timer);
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			int m_state_out;
			// Enums are saved and restored as their int values, so reordering Cyclops_State or
			// MoveType would change the meaning of existing saves.
			saveDict.TryGetAttribute("m_state", out m_state_out);
			m_state = (Cyclops_State)m_state_out;
			saveDict.TryGetAttribute("m_state_timer", out m_state_timer);
			saveDict.TryGetAttribute("isBossDied", out isBossDied);
			saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
			int move_type_out;
			saveDict.TryGetAttribute("move_type", out move_type_out);
			move_type = (MoveType)move_type_out;
			saveDict.TryGetAttribute("move_type_timer", out move_type_timer);
			Vector3 move_2_p_out = default;
			saveDict.TryGetAttribute("move_2_p", ref move_2_p_out);
			move_2_p = move_2_p_out;
			saveDict.TryGetAttribute("move_block_timer", out move_block_timer);
			saveDict.TryGetAttribute("cast_smash_timer", out cast_smash_timer);
			saveDict.TryGetAttribute("cast_fist_timer", out cast_fist_timer);
			saveDict.TryGetAttribute("cast_tread_timer", out cast_tread_timer);
			saveDict.TryGetAttribute("max_soldier_num", out max_soldier_num);
			saveDict.TryGetAttribute("cast_jumpAtk_timer", out cast_jumpAtk_timer);
			saveDict.TryGetAttribute("_sync_dash_info_flag", out _sync_dash_info_flag);
			saveDict.TryGetAttribute("reset_target_list_timer", out reset_target_list_timer);
		}
	}
}

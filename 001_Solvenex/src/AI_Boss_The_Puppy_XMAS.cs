/*
 * Drives a boss enemy's behaviour frame by frame, but only on the Photon master client. It does
 * this through a five-state machine held in m_state, with m_state_timer counting down how long a
 * state lasts. Battle chases the nearest hero and backs off when badly aligned. Dash runs at the
 * farthest living hero and ends in a dash attack. EatMeat walks to a chicken or dumpling supply
 * and eats it. Rest and Battle tick three attack cooldowns and a feeding cooldown; when an attack
 * fires it also holds another attack's cooldown for at least a second. Start scales the intervals
 * by hero count and difficulty, and SetSaveState and RestoreState persist the state machine under
 * matching keys.
 */
using System;
using System.Collections;
using DrareRix;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
	public class AI_Boss_The_Puppy_XMAS : BossAI
	{
		/// <summary>
		/// The attack1 animation is played only on the master client, the same client that runs the
		/// AI in Update.
		/// </summary>
		public override void StartAnim()
		{
			base.StartAnim();
			if (PhotonNetwork.IsMasterClient)
			{
				monsterAnim.attack1();
			}
			Debug.Log("puppy hungry");
		}

		/// <summary>
		/// Looks up a scene object by its exact name and stops its animation; if no such object
		/// exists, nothing happens.
		/// </summary>
		public override void StopPainting()
		{
			base.StopPainting();
			GameObject eatGoblinKingObj = GameObject.Find("ThePuppy_Eat_GoblinKing");
			if (eatGoblinKingObj != null)
			{
				eatGoblinKingObj.GetComponent<ThePuppyEatGoblinKing>().StopAnim();
			}
		}

		protected override void Start()
		{
			base.Start();
			// Start needs a scene object named system that carries a DDSystem; without it,
			// GetComponent is called on null and throws.
			this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			this.monster = base.GetComponent<Monster>();
			this.monsterAnim = base.GetComponent<MonsterAnim>();
			// The first feeding check comes after half the base interval, 12.5 s by default. The
			// hero-count scaling below runs afterwards, so it changes later waits but not this
			// first one.
			this.can_eat_timer = this.can_eat_interval / 2f;
			// With more than three heroes the intervals are multiplied by 0.65, with two or three
			// by 0.8, and with one they are left as they are. Nightmare stacks on top: with four
			// heroes the bite interval becomes 2 × 0.65 × 0.64 = 0.832 s.
			if (this.ddSystem.heros.Count > 3)
			{
				this.attack_bite_interval *= 0.65f;
				this.attack_trail_interval *= 0.65f;
				this.attack_breath_interval *= 0.65f;
				this.can_eat_interval *= 0.8f;
			}
			else if (this.ddSystem.heros.Count > 1)
			{
				this.attack_bite_interval *= 0.8f;
				this.attack_trail_interval *= 0.8f;
				this.attack_breath_interval *= 0.8f;
			}
			if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
			{
				this.attack_bite_interval *= 0.64f;
				this.attack_trail_interval *= 0.64f;
				this.attack_breath_interval *= 0.64f;
			}
		}

		public override void BossDie()
		{
			base.BossDie();
			this.monster.die();
		}

		/// <summary>
		/// The checks run in a fixed order. isBossDie is latched before the master-client check, so
		/// every client sees the death and LateUpdate can react, while only the master goes on to
		/// run the AI.
		/// </summary>
		protected virtual void Update()
		{
			if (!this.photonView.isActived)
			{
				return;
			}
			if (this.isBossDie)
			{
				return;
			}
			if (!this.monster.IsAlive)
			{
				this.isBossDie = true;
				return;
			}
			if (!PhotonNetwork.IsMasterClient)
			{
				return;
			}
			// While delay_ai_timer is positive the AI does nothing but count it down. On the frame
			// it reaches zero, the move handler is asked to reset its direction.
			if (this.delay_ai_timer > 0f)
			{
				this.delay_ai_timer -= Time.deltaTime;
				if (this.delay_ai_timer <= 0f)
				{
					this.monster.moveHandler.needResetDir = true;
				}
				return;
			}
			switch (this.m_state)
			{
			// Leaves Ready when any hero is within 10 units or the boss has lost any HP. The last
			// HP check overrides the 8–15 s timer with 8–10 s and returns.
			case AI_Boss_The_Puppy_XMAS.ThePuppyState.Ready:
			{
				for (int i = 0; i < this.ddSystem.heros.Count; i++)
				{
					if (MyMath.Distance(this.ddSystem.heros[i].transform.position, base.transform.position) < 10f)
					{
						this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Battle;
						this.m_state_timer = UnityEngine.Random.Range(8f, 15f);
					}
				}
				if (this.monster.propertiesInspector.CurrentHp < this.monster.propertiesInspector.maxHp)
				{
					this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Battle;
					this.m_state_timer = UnityEngine.Random.Range(8f, 15f);
				}
				if (this.monster.propertiesInspector.CurrentHp < this.monster.propertiesInspector.maxHp)
				{
					this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Battle;
					this.m_state_timer = UnityEngine.Random.Range(8f, 10f);
					return;
				}
				break;
			}
			// Idles while the timer runs, but attacks and the feeding check stay active during
			// that time. When the timer expires, any living hero more than 6 units away
			// horizontally sends the boss to Dash; otherwise it returns to Battle for 4–8 s.
			case AI_Boss_The_Puppy_XMAS.ThePuppyState.Rest:
			{
				this.monsterAnim.idle();
				this.m_state_timer -= Time.deltaTime;
				if (this.m_state_timer >= 0f)
				{
					this.UpdateTrailAttack();
					this.UpdateBiteAttack();
					this.UpdatebreathAttack();
					this.UpdateEatMeat();
					return;
				}
				bool allHeroesNear = true;
				for (int i = 0; i < this.ddSystem.heros.Count; i++)
				{
					if (this.ddSystem.heros[i].IsAlive && Mathf.Abs(this.ddSystem.heros[i].transform.position.x - base.transform.position.x) > 6f)
					{
						allHeroesNear = false;
						this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Dash;
						this.m_state_timer = UnityEngine.Random.Range(4f, 6f);
						this.attack_target = null;
						break;
					}
				}
				if (allHeroesNear)
				{
					this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Battle;
					this.attack_target = null;
					this.m_state_timer = UnityEngine.Random.Range(4f, 8f);
					return;
				}
				break;
			}
			// When the timer expires the state switches to Dash, but the movement and attack calls
			// below still run on that frame. UpdateBattleMove and UpdateEatMeat may overwrite
			// m_state again.
			case AI_Boss_The_Puppy_XMAS.ThePuppyState.Battle:
				this.m_state_timer -= Time.deltaTime;
				if (this.m_state_timer < 0f)
				{
					this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Dash;
					this.m_state_timer = UnityEngine.Random.Range(4f, 6f);
					this.attack_target = null;
				}
				this.UpdateBattleMove();
				this.UpdateBiteAttack();
				this.UpdateTrailAttack();
				this.UpdatebreathAttack();
				this.UpdateEatMeat();
				return;
			// Dash does not count m_state_timer down; it ends only when UpdateDashAttack switches
			// to Rest. The attack cooldowns are not ticked in this state.
			case AI_Boss_The_Puppy_XMAS.ThePuppyState.Dash:
				this.UpdateDashMove();
				this.UpdateDashAttack();
				return;
			// EatMeat ends only through UpdateEatMeatMove or the toRestStateDelay coroutine.
			case AI_Boss_The_Puppy_XMAS.ThePuppyState.EatMeat:
				this.UpdateEatMeatMove();
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Runs on every client once isBossDie is set. It turns off the damage collider and pushes
		/// the move collider's box 100 units away from the body.
		/// </summary>
		private void LateUpdate()
		{
			if (this.isBossDie)
			{
				base.transform.Find("noumenon/damageObject").GetComponent<BoxCollider2D>().enabled = false;
				base.transform.Find("move_collide").GetComponent<BoxCollider2D>().offset = new Vector2(100f, 100f);
			}
		}

		/// <summary>
		/// Re-picks the nearest hero every 0.5 s, but only while the boss is neither running nor
		/// dash attacking. If no target is found, the boss rests for 1 s.
		/// </summary>
		private void UpdateBattleMove()
		{
			if (this.monsterAnim.isAttacking())
			{
				return;
			}
			if (this.attack_target == null)
			{
				this.attack_target = MyAI.getNearestTransform(this.ddSystem.stageCtrl.cur_stage.hero_layer.transform, base.transform);
			}
			else if (this.monsterAnim.isNotInState("run") && this.monsterAnim.isNotInState("dashAttack"))
			{
				this.reset_target_timer -= Time.deltaTime;
				if (this.reset_target_timer < 0f)
				{
					this.reset_target_timer = 0.5f;
					this.attack_target = MyAI.getNearestTransform(this.ddSystem.stageCtrl.cur_stage.hero_layer.transform, base.transform);
				}
			}
			if (this.attack_target == null)
			{
				this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Rest;
				this.m_state_timer = 1f;
				return;
			}
			float distX = Mathf.Abs(this.attack_target.position.x - base.transform.position.x);
			float distY = Mathf.Abs(this.attack_target.position.y - base.transform.position.y);
			float dist = MyMath.DistanceYHalf(this.attack_target.position, base.transform.position);
			if (this.isBattleMoveAway)
			{
				// Backing away moves the boss away from the target horizontally, with a ±1 bias so
				// a zero x gap still has a direction, while it still closes the vertical gap at
				// double weight, at 1.2× speed.
				if (this.monsterAnim.move())
				{
					Vector2 velocity = this.attack_target.position - base.transform.position;
					if (velocity.x > 0f)
					{
						velocity.x += 1f;
					}
					else
					{
						velocity.x -= 1f;
					}
					velocity.y *= 2f;
					velocity = velocity.normalized * this.monster.MoveSpeed * 1.2f;
					this.monster.moveHandler.offset_x = -velocity.x;
					this.monster.moveHandler.offset_y = velocity.y;
					// The turn test uses the toward-target x, not the negated offset, so the boss
					// keeps facing the target while it backs away.
					if (velocity.x * this.monster.getDir() < 0f)
					{
						this.monster.moveHandler.needTurn = true;
					}
				}
				this.battleMoveAway_timer -= Time.deltaTime;
				if (this.battleMoveAway_timer < 0f)
				{
					this.isBattleMoveAway = false;
				}
			}
			else
			{
				Vector3 position = this.attack_target.position;
				if (this.monsterAnim.move())
				{
					Vector2 velocity = position - base.transform.position;
					// Weighting y by 4 before normalising makes the approach mostly vertical when
					// rows differ. For a gap of (3, 1) the direction comes from (3, 4), not (3,
					// 1).
					velocity.y *= 4f;
					velocity = velocity.normalized * this.monster.MoveSpeed;
					this.monster.moveHandler.offset_x = velocity.x;
					this.monster.moveHandler.offset_y = velocity.y;
					if (velocity.x * this.monster.getDir() < 0f)
					{
						this.monster.moveHandler.needTurn = true;
					}
				}
			}
			// Backs off for 0.5–1.5 s when the horizontal gap is under twice the vertical gap or
			// under 1.5. For example, distX 2 and distY 1.2 gives 2 < 2.4, which triggers it.
			if ((distX < distY * 2f || distX < 1.5f) && !this.isBattleMoveAway)
			{
				this.isBattleMoveAway = true;
				this.battleMoveAway_timer = UnityEngine.Random.Range(0.5f, 1.5f);
				return;
			}
			// Close in, the roll of 0–9 decides. Rolls 0–2 rest briefly, but only if the boss is
			// well aligned (distX > 1, distY < 0.5); otherwise those rolls fall through to Dash.
			// Rolls 3–5 dash, and rolls 6–9 back off.
			if (dist < 2.5f)
			{
				int roll = UnityEngine.Random.Range(0, 10);
				if (roll < 3 && distX > 1f && distY < 0.5f)
				{
					this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Rest;
					this.m_state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
					return;
				}
				if (roll < 6)
				{
					this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Dash;
					this.m_state_timer = UnityEngine.Random.Range(4f, 6f);
					this.attack_target = null;
					return;
				}
				this.isBattleMoveAway = true;
				this.battleMoveAway_timer = UnityEngine.Random.Range(0.5f, 1.5f);
			}
		}

		/// <summary>
		/// The cooldown only counts while it is positive, so the first eligible frame after it runs
		/// out attacks. Bite targets the first living hero in list order within 0.5 units
		/// vertically and 3 units horizontally.
		/// </summary>
		private void UpdateBiteAttack()
		{
			if (this.attack_bite_timer > 0f)
			{
				this.attack_bite_timer -= Time.deltaTime;
				return;
			}
			if (!this.monsterAnim.isCanAtk())
			{
				return;
			}
			for (int i = 0; i < this.ddSystem.heros.Count; i++)
			{
				Hero hero = this.ddSystem.heros[i];
				if (hero.IsAlive)
				{
					float distX = Mathf.Abs(hero.transform.position.x - base.transform.position.x);
					if (Mathf.Abs(hero.transform.position.y - base.transform.position.y) < 0.5f && distX < 3f)
					{
						// The next wait is randomised by ±20%: a 2 s interval gives 1.6–2.4 s.
						this.attack_bite_timer = this.attack_bite_interval * UnityEngine.Random.Range(0.8f, 1.2f);
						if (this.attack_trail_timer < 1f)
						{
							this.attack_trail_timer = 1f;
						}
						this.turnToTransform(hero.transform);
						this.monsterAnim.attack0();
						break;
					}
				}
			}
		}

		private void UpdateTrailAttack()
		{
			if (this.attack_trail_timer > 0f)
			{
				this.attack_trail_timer -= Time.deltaTime;
				return;
			}
			if (!this.monsterAnim.isCanAtk())
			{
				return;
			}
			for (int i = 0; i < this.ddSystem.heros.Count; i++)
			{
				Hero hero = this.ddSystem.heros[i];
				if (hero.IsAlive)
				{
					float distX = Mathf.Abs(hero.transform.position.x - base.transform.position.x);
					// Trail only hits heroes behind the boss: the x offset times the facing is
					// negative. For example, facing 1 with a hero at −1 gives −1. Unlike bite and
					// breath, it does not turn to face the hero.
					if (Mathf.Abs(hero.transform.position.y - base.transform.position.y) < 0.4f && distX < 2.5f && (hero.transform.position.x - base.transform.position.x) * (float)this.monster.getDir() < 0f)
					{
						this.attack_trail_timer = this.attack_trail_interval * UnityEngine.Random.Range(0.8f, 1.2f);
						if (this.attack_bite_timer < 1f)
						{
							this.attack_bite_timer = 1f;
						}
						this.monsterAnim.attack2();
						break;
					}
				}
			}
		}

		private void UpdatebreathAttack()
		{
			if (this.attack_breath_timer > 0f)
			{
				this.attack_breath_timer -= Time.deltaTime;
				return;
			}
			if (!this.monsterAnim.isCanAtk())
			{
				return;
			}
			for (int i = 0; i < this.ddSystem.heros.Count; i++)
			{
				Hero hero = this.ddSystem.heros[i];
				if (hero.IsAlive)
				{
					float distX = Mathf.Abs(hero.transform.position.x - base.transform.position.x);
					// Breath has the longest reach, 5 units horizontally, but needs a row match
					// within 0.4.
					if (Mathf.Abs(hero.transform.position.y - base.transform.position.y) < 0.4f && distX < 5f)
					{
						this.attack_breath_timer = this.attack_breath_interval * UnityEngine.Random.Range(0.8f, 1.2f);
						if (this.attack_bite_timer < 1f)
						{
							this.attack_bite_timer = 1f;
						}
						this.turnToTransform(hero.transform);
						this.monsterAnim.attack3();
						break;
					}
				}
			}
		}

		/// <summary>
		/// On entry it targets the farthest living hero by DistanceYHalf. If no hero is alive, it
		/// returns and the boss stays in Dash.
		/// </summary>
		private void UpdateDashMove()
		{
			if (this.monsterAnim.isAttacking())
			{
				return;
			}
			if (this.attack_target == null)
			{
				float farthestDist = 0f;
				for (int i = 0; i < this.ddSystem.heros.Count; i++)
				{
					if (this.ddSystem.heros[i].IsAlive)
					{
						float dist = MyMath.DistanceYHalf(this.ddSystem.heros[i].transform.position, base.transform.position);
						if (dist > farthestDist)
						{
							farthestDist = dist;
							this.attack_target = this.ddSystem.heros[i].transform;
						}
					}
				}
				if (this.attack_target != null)
				{
					// A target closer than 7 units horizontally is first moved away from for 2–3
					// s; a target farther off starts the run straight away.
					if (Mathf.Abs(this.attack_target.position.x - base.transform.position.x) < 7f)
					{
						this.isMoveAway = true;
						this.move_away_timer = UnityEngine.Random.Range(2f, 3f);
					}
					else
					{
						this.isMoveAway = false;
						this.run_timer = UnityEngine.Random.Range(2f, 3f);
						this.run_timer_add = 0f;
						this.monster.DoAttack("run", false);
					}
					// run_dir takes the facing from before turnToTransform, and it is re-aimed
					// below once the target lies ahead.
					this.run_dir = new Vector2((float)this.monster.getDir(), 0f);
					this.turnToTransform(this.attack_target);
				}
				else
				{
					return;
				}
			}
			if (this.isMoveAway)
			{
				if (this.monsterAnim.move())
				{
					Vector2 velocity = this.attack_target.position - base.transform.position;
					if (velocity.x > 0f)
					{
						velocity.x += 1f;
					}
					else
					{
						velocity.x -= 1f;
					}
					velocity.y *= 1.5f;
					// The boss moves away at 1.4× speed, with vertical pursuit weighted 1.5×.
					velocity = velocity.normalized * this.monster.MoveSpeed * 1.4f;
					this.monster.moveHandler.offset_x = -velocity.x;
					this.monster.moveHandler.offset_y = velocity.y;
					if (velocity.x * this.monster.getDir() < 0f)
					{
						this.monster.moveHandler.needTurn = true;
					}
				}
				// Once the gap exceeds 7.5 units, moving away stops and the run begins. If
				// move_away_timer expires first, isMoveAway is cleared without calling DoAttack.
				if (Mathf.Abs(this.attack_target.transform.position.x - base.transform.position.x) > 7.5f)
				{
					this.isMoveAway = false;
					this.run_dir = new Vector2((float)this.monster.getDir(), 0f);
					this.run_timer = UnityEngine.Random.Range(2f, 3f);
					this.run_timer_add = 0f;
					this.monster.DoAttack("run", false);
				}
				this.move_away_timer -= Time.deltaTime;
				if (this.move_away_timer < 0f)
				{
					this.isMoveAway = false;
				}
				return;
			}
			// run_dir is re-aimed only while the target is ahead of the facing. After passing the
			// target, the boss keeps its last direction.
			if ((this.attack_target.position - base.transform.position).x * (float)this.monster.getDir() > 0f)
			{
				this.run_dir = this.attack_target.position - base.transform.position;
				this.run_dir.y = this.run_dir.y * 1f;
				// Caps the run angle at 45°: for run_dir (1, 3) with facing 1, x becomes 3, and
				// (3, 3) normalises to about (0.707, 0.707).
				if (Mathf.Abs(this.run_dir.x) < Mathf.Abs(this.run_dir.y))
				{
					this.run_dir.x = (float)this.monster.getDir() * Mathf.Abs(this.run_dir.y);
				}
				this.run_dir = this.run_dir.normalized;
			}
			if (this.monsterAnim.run())
			{
				// The run goes at double move speed along the unit run_dir.
				this.monster.moveHandler.offset_x = this.run_dir.x * this.monster.MoveSpeed * 2f;
				this.monster.moveHandler.offset_y = this.run_dir.y * this.monster.MoveSpeed * 2f;
				if (this.monster.moveHandler.offset_x * (float)this.monster.getDir() < 0f)
				{
					this.monster.moveHandler.needTurn = true;
				}
			}
		}

		private void UpdateDashAttack()
		{
			if (this.attack_target != null)
			{
				Vector2 toTarget = this.attack_target.position - base.transform.position;
				if (!this.monsterAnim.isNotInState("run"))
				{
					// The dash attack fires early only after more than 1 s of running, with the
					// target 1–5 units ahead and within 1 unit vertically. It then rests for 3–4
					// s.
					if (this.run_timer_add > 1f && toTarget.x * (float)this.monster.getDir() < 5f && toTarget.x * (float)this.monster.getDir() > 1f && Mathf.Abs(toTarget.y) < 1f)
					{
						this.monsterAnim.dashAttack();
						this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Rest;
						this.m_state_timer = UnityEngine.Random.Range(3f, 4f);
					}
					// Each of these conditions drains run_timer one extra deltaTime on top of the
					// regular drain below. With the target both behind and within 2 units, the run
					// ends at three times the normal rate.
					if (toTarget.x * (float)this.monster.getDir() < 0f)
					{
						this.run_timer -= Time.deltaTime;
					}
					if (Mathf.Abs(toTarget.x) < 2f)
					{
						this.run_timer -= Time.deltaTime;
					}
				}
			}
			// When run_timer runs out, the dash attack fires regardless of position.
			if (!this.monsterAnim.isNotInState("run"))
			{
				this.run_timer_add += Time.deltaTime;
				this.run_timer -= Time.deltaTime;
				if (this.run_timer < 0f)
				{
					this.monsterAnim.dashAttack();
					this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Rest;
					this.m_state_timer = UnityEngine.Random.Range(3f, 4f);
				}
			}
			// While the dash attack is active and the monster reports isDashFont, dash_dir follows
			// run_dir every frame. The flag makes the RPC to the other clients go out only once
			// per dash, and it is re-armed as soon as this condition is false.
			if (!this.monsterAnim.isNotInState("dashAttack") && this.monster.isDashFont)
			{
				this.monster.dash_dir = this.run_dir;
				if (this._sync_dash_info_flag)
				{
					this._sync_dash_info_flag = false;
					this.monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[]
					{
						this.monster.dash_dir
					});
					return;
				}
			}
			else
			{
				this._sync_dash_info_flag = true;
			}
		}

		/// <summary>
		/// The countdown runs on every call. When it has elapsed and the boss is idle or moving,
		/// attack1 plays and eating is armed. Armed eating retries the search on each call until
		/// meat is found.
		/// </summary>
		private void UpdateEatMeat()
		{
			this.can_eat_timer -= Time.deltaTime;
			if (!this.can_eat && this.can_eat_timer < 0f && (!this.monsterAnim.isNotInState("idle") || !this.monsterAnim.isNotInState("move")))
			{
				this.monsterAnim.attack1();
				this.can_eat = true;
			}
			if (!this.can_eat)
			{
				return;
			}
			if (this.meat_transform == null)
			{
				// Takes the first unpicked chicken or dumpling in the item layer that is within 10
				// (DistanceYHalf) yet more than 3 units away horizontally. meat_transform is never
				// cleared here, so once set, the search is skipped while that object still exists.
				for (int i = 0; i < this.ddSystem.stageCtrl.cur_stage.item_layer.childCount; i++)
				{
					Transform child = this.ddSystem.stageCtrl.cur_stage.item_layer.GetChild(i);
					if (child != null)
					{
						Supply supply = child.GetComponent<Supply>();
						if (supply != null && !supply.isPickup && (supply.supplyType == Supply.SupplyType.Chicken || supply.supplyType == Supply.SupplyType.Dumpling) && MyMath.DistanceYHalf(supply.transform.position, base.transform.position) < 10f && Mathf.Abs(supply.transform.position.x - base.transform.position.x) > 3f)
						{
							this.meat_transform = supply.transform;
							break;
						}
					}
				}
			}
			if (this.meat_transform == null)
			{
				return;
			}
			// With the default 25 s interval, the next feeding window is 20–30 s away.
			this.can_eat_timer = UnityEngine.Random.Range(0.8f, 1.2f) * this.can_eat_interval;
			this.can_eat = false;
			this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.EatMeat;
			this.attack_target = null;
		}

		private void UpdateEatMeatMove()
		{
			// If the meat has been destroyed or picked up, the boss dashes for 3–6 s instead. A
			// destroyed Unity object compares equal to null.
			if (this.meat_transform == null || this.meat_transform.GetComponent<Supply>().isPickup)
			{
				this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Dash;
				this.m_state_timer = UnityEngine.Random.Range(3f, 6f);
				this.attack_target = null;
				return;
			}
			if (this.monsterAnim.move())
			{
				Vector2 velocity = this.meat_transform.position - base.transform.position;
				velocity = velocity.normalized * this.monster.MoveSpeed;
				this.monster.moveHandler.offset_x = velocity.x;
				// The vertical offset is tripled after normalising, so the boss speeds up
				// vertically relative to its horizontal speed.
				this.monster.moveHandler.offset_y = velocity.y * 3f;
				if (this.monster.moveHandler.offset_x * (float)this.monster.getDir() < 0f)
				{
					this.monster.moveHandler.needTurn = true;
				}
			}
			// Within 2.5 units, the skill animation plays; Rest follows after 0.5 s, and the meat
			// is removed after 1.5 s.
			if (MyMath.DistanceYHalf(this.meat_transform.position, base.transform.position) < 2.5f && this.monsterAnim.isCanSkill())
			{
				this.monsterAnim.skill();
				base.StartCoroutine(this.toRestStateDelay());
				base.StartCoroutine(this.DestroyMeatDelay());
			}
		}

		/// <summary>
		/// Destroys the supply only if nobody has picked it up or owns it. The achievement RPC is
		/// sent to all clients either way.
		/// </summary>
		private IEnumerator DestroyMeatDelay()
		{
			yield return new WaitForSeconds(1.5f);
			if (this.meat_transform != null)
			{
				Supply supply = this.meat_transform.GetComponent<Supply>();
				if (!supply.isPickup && supply.Owner == null)
				{
					supply.DestorySelf();
				}
			}
			base.photonView.RPC("RpcGainAchievement", RpcTarget.All, new object[0]);
			yield break;
		}

		[PunRPC]
		private void RpcGainAchievement()
		{
			this.ddSystem.achievementMgr.GainAchievement(AchievementType.Its_time_for_dinner);
		}

		private IEnumerator toRestStateDelay()
		{
			yield return new WaitForSeconds(0.5f);
			this.m_state = AI_Boss_The_Puppy_XMAS.ThePuppyState.Rest;
			this.m_state_timer = UnityEngine.Random.Range(3f, 4f);
			yield break;
		}

		/// <summary>
		/// Places the blood effect 2.5–3.5 units ahead in the facing direction and 0.05 lower, then
		/// parents it under the stage's effect layer.
		/// </summary>
		private void EvtBornEatBlood()
		{
			GameObject bloodEffect = this.ddSystem.effectsMgr.getEffectByName("blood_spread_effect");
			Vector3 position = base.transform.position;
			position.x += UnityEngine.Random.Range(2.5f, 3.5f) * (float)this.monster.getDir();
			position.y -= 0.05f;
			bloodEffect.transform.position = position;
			bloodEffect.transform.parent = this.ddSystem.stageCtrl.cur_stage.effect_layer;
		}

		/// <summary>
		/// When the x values are equal, the boss faces −1.
		/// </summary>
		private void turnToTransform(Transform t)
		{
			if (t.transform.position.x > base.transform.position.x)
			{
				this.monster.changeDir(1);
				return;
			}
			this.monster.changeDir(-1);
		}

		/// <summary>
		/// Every key written here is read back under the same name in RestoreState, so a new
		/// persisted field needs an entry in both. run_dir is stored as a Vector3.
		/// </summary>
		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("isBossDie", this.isBossDie);
			saveDict.SetAttribute("m_state", (int)this.m_state);
			saveDict.SetAttribute("m_state_timer", this.m_state_timer);
			saveDict.SetAttribute("reset_target_timer", this.reset_target_timer);
			saveDict.SetAttribute("isBattleMoveAway", this.isBattleMoveAway);
			saveDict.SetAttribute("battleMoveAway_timer", this.battleMoveAway_timer);
			saveDict.SetAttribute("attack_bite_timer", this.attack_bite_timer);
			saveDict.SetAttribute("attack_trail_timer", this.attack_trail_timer);
			saveDict.SetAttribute("attack_breath_timer", this.attack_breath_timer);
			saveDict.SetAttribute("isMoveAway", this.isMoveAway);
			saveDict.SetAttribute("move_away_timer", this.move_away_timer);
			saveDict.SetAttribute("run_timer", this.run_timer);
			saveDict.SetAttribute("run_timer_add", this.run_timer_add);
			saveDict.SetAttribute("run_dir", (Vector3)this.run_dir);
			saveDict.SetAttribute("_sync_dash_info_flag", this._sync_dash_info_flag);
			saveDict.SetAttribute("can_eat_timer", this.can_eat_timer);
			saveDict.SetAttribute("can_eat", this.can_eat);
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("isBossDie", out this.isBossDie);
			int state;
			saveDict.TryGetAttribute("m_state", out state);
			// If the key is missing, state stays 0, which casts to Ready.
			this.m_state = (AI_Boss_The_Puppy_XMAS.ThePuppyState)state;
			saveDict.TryGetAttribute("m_state_timer", out this.m_state_timer);
			saveDict.TryGetAttribute("reset_target_timer", out this.reset_target_timer);
			saveDict.TryGetAttribute("isBattleMoveAway", out this.isBattleMoveAway);
			saveDict.TryGetAttribute("battleMoveAway_timer", out this.battleMoveAway_timer);
			saveDict.TryGetAttribute("attack_bite_timer", out this.attack_bite_timer);
			saveDict.TryGetAttribute("attack_trail_timer", out this.attack_trail_timer);
			saveDict.TryGetAttribute("attack_breath_timer", out this.attack_breath_timer);
			saveDict.TryGetAttribute("isMoveAway", out this.isMoveAway);
			saveDict.TryGetAttribute("move_away_timer", out this.move_away_timer);
			saveDict.TryGetAttribute("run_timer", out this.run_timer);
			saveDict.TryGetAttribute("run_timer_add", out this.run_timer_add);
			// The stored Vector3 converts back to a Vector2, dropping z.
			Vector3 runDir;
			saveDict.TryGetAttribute("run_dir", out runDir);
			this.run_dir = runDir;
			saveDict.TryGetAttribute("_sync_dash_info_flag", out this._sync_dash_info_flag);
			saveDict.TryGetAttribute("can_eat_timer", out this.can_eat_timer);
			saveDict.TryGetAttribute("can_eat", out this.can_eat);
		}

		protected Monster monster;

		protected DDSystem ddSystem;

		protected MonsterAnim monsterAnim;

		private bool isBossDie;

		/// <summary>
		/// Saved as an int, so its value depends on the order of the ThePuppyState members.
		/// </summary>
		private AI_Boss_The_Puppy_XMAS.ThePuppyState m_state;

		/// <summary>
		/// Counts down the time left in the current state; Dash sets it but does not read it.
		/// </summary>
		private float m_state_timer;

		private Transform attack_target;

		private float reset_target_timer;

		private bool isBattleMoveAway;

		private float battleMoveAway_timer;

		/// <summary>
		/// Base intervals in seconds; Start scales them once by hero count and difficulty.
		/// </summary>
		protected float attack_bite_interval = 2f;

		private float attack_bite_timer;

		protected float attack_trail_interval = 2.5f;

		private float attack_trail_timer;

		protected float attack_breath_interval = 10f;

		private float attack_breath_timer;

		private bool isMoveAway;

		private float move_away_timer;

		private float run_timer;

		/// <summary>
		/// The time spent in the run state, used to hold back an early dash attack until it exceeds
		/// 1 s.
		/// </summary>
		private float run_timer_add;

		private Vector2 run_dir;

		/// <summary>
		/// True while the next dash may send its direction RPC.
		/// </summary>
		private bool _sync_dash_info_flag = true;

		protected float can_eat_interval = 25f;

		protected float can_eat_timer;

		/// <summary>
		/// Set once the feeding cooldown has elapsed; it stays set until meat is found.
		/// </summary>
		private bool can_eat;

		private Transform meat_transform;

		/// <summary>
		/// Values are persisted as ints, so reordering or inserting members changes what saved
		/// states restore to.
		/// </summary>
		private enum ThePuppyState
		{
			Ready,
			Rest,
			Battle,
			Dash,
			EatMeat
		}
	}
}

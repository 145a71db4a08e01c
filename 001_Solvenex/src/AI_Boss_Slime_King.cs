/*
 * Runs the slime king boss fight as a Photon-networked state machine. Start builds a grid of move
 * points and the attack intervals. The AI then waits for StartAIDelay, which runs after two
 * seconds on level 2 and through EvtStartAI otherwise; it scales stats to the number of players
 * and marks the boss alive. After that, Update on the master client alternates Battle (walk to a
 * grid point near the nearest hero) and Rest, while countdowns trigger ball throws and jumps. The
 * Evt handlers send one random seed by RPC so every client reseeds Unity's random and spawns the
 * same balls or falling stones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
	public class AI_Boss_Slime_King : BossAI
	{
		protected override void Start()
		{
			base.Start();
			// Needs a scene object named "system" with a DDSystem; GameObject.Find returns null
			// without it and the GetComponent call then throws.
			this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			this.m_monsterBoss = base.GetComponent<Monster>();
			this.m_monsterAnim = base.GetComponent<MonsterAnim>();
			this.move_pos = new List<Vector3>();
			// Destinations lie 1 unit apart in x and 0.5 apart in y between the two corners; LB
			// (0,0) and RU (2,1) give 3 × 3 = 9 points. If LB is above RU on either axis the list
			// stays empty and setMove2Pos throws when it indexes it.
			for (float gridX = this.move_p_LB.x; gridX <= this.move_p_RU.x; gridX += 1f)
			{
				for (float gridY = this.move_p_LB.y; gridY <= this.move_p_RU.y; gridY += 0.5f)
				{
					this.move_pos.Add(new Vector3(gridX, gridY, 0f));
				}
			}
			this.throwSlimeBall_interval = 5f;
			this.slimeJump_interval = 7.5f;
			// Three or more heroes shorten both intervals, and Nightmare shortens them again; with
			// both, 5 s and 7.5 s become 3.4 s and 5.4 s.
			if (this.ddSystem.heros.Count >= 3)
			{
				this.throwSlimeBall_interval *= 0.85f;
				this.slimeJump_interval *= 0.9f;
			}
			if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
			{
				this.throwSlimeBall_interval *= 0.8f;
				this.slimeJump_interval *= 0.8f;
			}
			// The first timers are drawn from the first half of each interval, so the opening
			// throw and jump come sooner than later ones; the jump waits at least 1 s.
			this.throwSlimeBall_timer = UnityEngine.Random.Range(0f, this.throwSlimeBall_interval / 2f);
			this.slimeJump_timer = UnityEngine.Random.Range(1f, this.slimeJump_interval / 2f);
			// Outside level 2 the boss stays unactivated and the camera is held to x -1..6.6 until
			// EvtStartAI runs; level 2 starts by itself after StartAIDelay's two seconds.
			if (!this.isLevel2)
			{
				this.m_monsterAnim.unactivated();
				this.ddSystem.camCtrl.cam_min_x = -1f;
				this.ddSystem.camCtrl.cam_max_x = 6.6f;
				return;
			}
			base.StartCoroutine(this.StartAIDelay());
		}

		/// <summary>
		/// Besides the base behaviour, stops the animation on the SlimeKing_break_Tank scene object
		/// when that object exists.
		/// </summary>
		public override void StopPainting()
		{
			base.StopPainting();
			GameObject breakTank = GameObject.Find("SlimeKing_break_Tank");
			if (breakTank != null)
			{
				breakTank.GetComponent<Slime_King_Break_Tank>().StopAnim();
			}
		}

		private void Update()
		{
			// The order of these returns matters: an inactive view, a fight not yet started, or a
			// boss already dead skips everything, and death detection runs on every client before
			// the master-only AI below.
			if (!base.photonView.isActived)
			{
				return;
			}
			if (!this.isStart)
			{
				return;
			}
			if (this.isBossDie)
			{
				return;
			}
			// The first frame after start that IsAlive is false latches isBossDie, so this block
			// runs once. Outside level 2 it then releases the camera's left bound and parks
			// way_collide_obj at (0, 100, 0), then starts killSlimes. BossDie repeats the same
			// reset, so it happens whichever path runs first.
			if (!this.isBossDie && !this.m_monsterBoss.IsAlive)
			{
				this.isBossDie = true;
				ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.BossKill);
				if (!this.isLevel2)
				{
					this.ddSystem.camCtrl.cam_min_x = -20f;
					this.way_collide_obj.transform.position = new Vector3(0f, 100f, 0f);
				}
				base.StartCoroutine(this.killSlimes());
				return;
			}
			if (!PhotonNetwork.IsMasterClient)
			{
				return;
			}
			// With every hero dead the boss only keeps walking from grid point to grid point; the
			// target stops updating and no attacks start.
			if (this.ddSystem.isHerosDie())
			{
				this.UpdateMove();
				return;
			}
			this.UpdateTarget();
			switch (this.m_state)
			{
			// Ready switches to Battle when any hero is within 10 units in x or when the boss has
			// lost any HP; Battle then gets a 5–8 s timer.
			case AI_Boss_Slime_King.SlimeKing_State.Ready:
				using (List<Hero>.Enumerator enumerator = this.ddSystem.heros.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						if (Mathf.Abs(base.transform.position.x - enumerator.Current.transform.position.x) < 10f)
						{
							this.m_state = AI_Boss_Slime_King.SlimeKing_State.Battle;
							this.m_state_timer = UnityEngine.Random.Range(5f, 8f);
							return;
						}
					}
				}
				if (this.m_monsterBoss.propertiesInspector.CurrentHp < this.m_monsterBoss.propertiesInspector.maxHp)
				{
					this.m_state = AI_Boss_Slime_King.SlimeKing_State.Battle;
					this.m_state_timer = UnityEngine.Random.Range(5f, 8f);
					return;
				}
				break;
			// Rest stands idle but keeps facing the target and keeps both attack countdowns
			// running; when its 1–3 s run out it sets needMoveChoic so Battle picks a fresh
			// destination.
			case AI_Boss_Slime_King.SlimeKing_State.Rest:
				this.m_monsterAnim.idle();
				// A negative product means the target is on the side opposite getDir. A target 3
				// units to the left (dx -3) with the boss facing right (1) gives -3, so a turn is
				// requested.
				if (this.move_target != null && (this.move_target.position.x - base.transform.position.x) * (float)this.m_monsterBoss.getDir() < 0f)
				{
					this.m_monsterBoss.moveHandler.needTurn = true;
				}
				this.UpdateThrowSlimeBall();
				this.UpdateSlimeJump();
				this.m_state_timer -= Time.deltaTime;
				if (this.m_state_timer < 0f)
				{
					this.needMoveChoic = true;
					this.m_state = AI_Boss_Slime_King.SlimeKing_State.Battle;
					this.m_state_timer = UnityEngine.Random.Range(5f, 8f);
					return;
				}
				break;
			// Battle ends when its 5–8 s timer runs out, or earlier when UpdateMove reaches the
			// destination and switches to Rest itself.
			case AI_Boss_Slime_King.SlimeKing_State.Battle:
				this.UpdateMove();
				this.UpdateThrowSlimeBall();
				this.UpdateSlimeJump();
				this.m_state_timer -= Time.deltaTime;
				if (this.m_state_timer < 0f)
				{
					this.m_state = AI_Boss_Slime_King.SlimeKing_State.Rest;
					this.m_state_timer = UnityEngine.Random.Range(1f, 3f);
					return;
				}
				break;
			case AI_Boss_Slime_King.SlimeKing_State.Rampge:
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// Repeats the camera and way_collide_obj reset when the object is destroyed; the null
		/// checks make it do nothing when the system, camera controller or object is missing.
		/// </summary>
		private void OnDestroy()
		{
			if (!this.isLevel2 && this.ddSystem != null && this.ddSystem.camCtrl != null)
			{
				this.ddSystem.camCtrl.cam_min_x = -20f;
				if (this.way_collide_obj != null)
				{
					this.way_collide_obj.transform.position = new Vector3(0f, 100f, 0f);
				}
			}
		}

		/// <summary>
		/// Plays the death animation, drops souls, and resets the camera bound and way_collide_obj
		/// as Update does. It also resizes the shadow/other_collide box to offset (0.8, 0) and size
		/// (2, 3.2), and flags each hero's moveHandler to reset its direction.
		/// </summary>
		public override void BossDie()
		{
			base.BossDie();
			this.m_monsterAnim.die();
			this.m_monsterBoss.SoulDrop();
			if (!this.isLevel2)
			{
				this.ddSystem.camCtrl.cam_min_x = -20f;
				this.way_collide_obj.transform.position = new Vector3(0f, 100f, 0f);
			}
			BoxCollider2D boxCollider2D = base.transform.Find("shadow/other_collide").GetComponent<BoxCollider2D>();
			boxCollider2D.offset = new Vector2(0.8f, 0f);
			boxCollider2D.size = new Vector2(2f, 3.2f);
			for (int i = 0; i < this.ddSystem.heros.Count; i++)
			{
				this.ddSystem.heros[i].moveHandler.needResetDir = true;
			}
			Debug.LogWarning("slime king  BossDie ");
		}

		/// <summary>
		/// Freezes every MonsterAI on the monster layer, waits 2 s, and makes sure the boss shows
		/// its die animation. For about 2 more seconds it then checks the layer every frame and
		/// kills each living non-boss monster, so monsters added to the layer during that window
		/// are caught too.
		/// </summary>
		private IEnumerator killSlimes()
		{
			for (int i = 0; i < this.ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
			{
				MonsterAI monsterAI = this.ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i).GetComponent<MonsterAI>();
				if (monsterAI != null)
				{
					monsterAI.enabled = false;
				}
			}
			yield return new WaitForSeconds(2f);
			if (this.m_monsterAnim.isNotInState("die"))
			{
				this.m_monsterAnim.die();
			}
			float delay = 2f;
			while (delay > 0f)
			{
				delay -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
				for (int f = 0; f < this.ddSystem.stageCtrl.cur_stage.monster_layer.childCount; f++)
				{
					Monster monster = this.ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(f).GetComponent<Monster>();
					if (monster != null && monster.IsAlive && !monster.m_isBoss)
					{
						monster.IsAlive = false;
						monster.die();
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// Starts the fight outside level 2, where Start leaves the AI waiting; it goes through the
		/// same two-second StartAIDelay as level 2.
		/// </summary>
		[DoNotRename]
		private void EvtStartAI()
		{
			base.StartCoroutine(this.StartAIDelay());
		}

		/// <summary>
		/// Scales the MonsterData stats by the heroes beyond the first. Three heroes give 2 extra:
		/// hp ×2.2 (1000 → 2200), defence and attack ×1.6, and, with m_isHardValueAddUp, the
		/// hard-value base ×2.6, all truncated to int. CurrentHp is filled to the new max. IsAlive
		/// is set in the same step as isStart, so Update's death check cannot fire before scaling.
		/// </summary>
		private IEnumerator StartAIDelay()
		{
			yield return new WaitForSeconds(2f);
			this.isStart = true;
			// Clamped so zero or one hero gives no bonus.
			int extraPlayers = this.ddSystem.heros.Count - 1;
			if (extraPlayers <= 0)
			{
				extraPlayers = 0;
			}
			float hpScale = (float)extraPlayers * 0.6f + 1f;
			float statScale = (float)extraPlayers * 0.3f + 1f;
			MonsterData monsterData = base.GetComponent<MonsterData>();
			this.m_monsterBoss.propertiesInspector.maxHp = (int)((float)monsterData.hp * hpScale);
			this.m_monsterBoss.propertiesInspector.CurrentHp = this.m_monsterBoss.propertiesInspector.maxHp;
			this.m_monsterBoss.propertiesInspector.defence = (int)((float)monsterData.defence * statScale);
			this.m_monsterBoss.propertiesInspector.attack = (int)((float)monsterData.attack * statScale);
			if (this.m_monsterBoss.m_isHardValueAddUp)
			{
				float hardValueScale = (float)extraPlayers * 0.8f + 1f;
				this.m_monsterBoss.m_beAttackedHardValueBase = (int)((float)this.m_monsterBoss.m_beAttackedHardValueBase * hardValueScale);
			}
			this.m_monsterBoss.IsAlive = true;
			yield break;
		}

		/// <summary>
		/// Keeps move_target on the nearest hero and picks again every 2 s; a null target forces
		/// the timer below zero, so a new pick happens in the same frame.
		/// </summary>
		private void UpdateTarget()
		{
			if (this.move_target == null)
			{
				this.reset_target_timer = 0f;
			}
			this.reset_target_timer -= Time.deltaTime;
			if (this.reset_target_timer < 0f)
			{
				this.reset_target_timer = 2f;
				this.move_target = MyAI.getNearestTransform(this.ddSystem.stageCtrl.cur_stage.hero_layer, base.transform);
			}
		}

		/// <summary>
		/// needMoveChoic makes the destination pick happen once per leg. Movement is applied only
		/// while MonsterAnim.move() returns true. Coming within 1 unit of the destination ends the
		/// leg: the next call picks a new point, and the state drops to Rest for 1–3 s.
		/// </summary>
		private void UpdateMove()
		{
			if (this.needMoveChoic)
			{
				this.needMoveChoic = false;
				this.setMove2Pos(5f);
			}
			if (this.m_monsterAnim.move())
			{
				// Doubling y before normalising gives vertical motion a larger share of MoveSpeed;
				// an offset of (3, 1) becomes (3, 2), about (0.83, 0.55) × MoveSpeed instead of
				// (0.95, 0.32).
				Vector2 velocity = this.move_2_pos - base.transform.position;
				velocity.y *= 2f;
				velocity = velocity.normalized * this.m_monsterBoss.MoveSpeed;
				this.m_monsterBoss.moveHandler.offset_x = velocity.x;
				this.m_monsterBoss.moveHandler.offset_y = velocity.y;
				if (velocity.x * (float)this.m_monsterBoss.getDir() < 0f)
				{
					this.m_monsterBoss.moveHandler.needTurn = true;
				}
			}
			if (MyMath.DistanceYHalf(base.transform.position, this.move_2_pos) < 1f)
			{
				this.needMoveChoic = true;
				this.m_state = AI_Boss_Slime_King.SlimeKing_State.Rest;
				this.m_state_timer = UnityEngine.Random.Range(1f, 3f);
			}
		}

		/// <summary>
		/// Tries up to 10 random grid points for one within dist of the target by
		/// MyMath.DistanceYHalf. It falls back to any random point when none is found or there is
		/// no target. A hit on the tenth try breaks with tries still at 9, so the fallback does not
		/// overwrite it.
		/// </summary>
		private void setMove2Pos(float dist)
		{
			if (this.move_target == null)
			{
				int index = UnityEngine.Random.Range(0, this.move_pos.Count);
				this.move_2_pos = this.move_pos[index];
				return;
			}
			int tries = 0;
			while (tries < 10)
			{
				int candidateIndex = UnityEngine.Random.Range(0, this.move_pos.Count);
				if (MyMath.DistanceYHalf(this.move_target.position, this.move_pos[candidateIndex]) < dist)
				{
					this.move_2_pos = this.move_pos[candidateIndex];
					break;
				}
				tries++;
			}
			if (tries >= 10)
			{
				int fallbackIndex = UnityEngine.Random.Range(0, this.move_pos.Count);
				this.move_2_pos = this.move_pos[fallbackIndex];
			}
		}

		/// <summary>
		/// Counts the throw timer down. At zero the throw waits for isCanAtk, then plays attack0
		/// and re-arms at 80–120% of the interval, which is 4–6 s for a 5 s interval.
		/// </summary>
		private void UpdateThrowSlimeBall()
		{
			if (this.throwSlimeBall_timer > 0f)
			{
				this.throwSlimeBall_timer -= Time.deltaTime;
				return;
			}
			if (this.m_monsterAnim.isCanAtk())
			{
				this.m_monsterAnim.attack0();
				this.throwSlimeBall_timer = UnityEngine.Random.Range(0.8f, 1.2f) * this.throwSlimeBall_interval;
			}
		}

		/// <summary>
		/// Only the master draws the seed; it sends it to all clients, itself included, so every
		/// client builds the same pattern of local bullets.
		/// </summary>
		[DoNotRename]
		private void EvtBornBullet()
		{
			if (!PhotonNetwork.IsMasterClient)
			{
				return;
			}
			base.photonView.RPC("OnEventBornBullet", RpcTarget.All, new object[]
			{
				UnityEngine.Random.Range(-2147483647, 2147483646)
			});
		}

		[PunRPC]
		protected void OnEventBornBullet(int seed)
		{
			base.StartCoroutine(this.BornBulletProcess(seed));
		}

		/// <summary>
		/// Reseeding Unity's shared random with the broadcast seed makes the counts, angles, speeds
		/// and spawn points match on every client; all the draws happen in one fixed order before
		/// the first yield.
		/// </summary>
		private IEnumerator BornBulletProcess(int seed)
		{
			UnityEngine.Random.InitState(seed);
			// 3 big plus 12–14 small balls (the int Range leaves out its upper bound). There are
			// no big balls when the monster layer already holds more than 15 children. Nightmare
			// adds 1–2 big and 3–4 small, for at most 23 balls.
			int big_count = 3;
			int small_count = UnityEngine.Random.Range(12, 15);
			if (this.ddSystem.stageCtrl.cur_stage.monster_layer.childCount > 15)
			{
				big_count = 0;
			}
			if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
			{
				big_count += UnityEngine.Random.Range(1, 3);
				small_count += UnityEngine.Random.Range(3, 5);
			}
			// Each ball removes one angle, so the list needs at least as many angles as balls.
			// With range 28 the loop yields the 29 angles -28°, -26°, … 28°, stored in radians.
			int angle_range = 28;
			if (angle_range < big_count + small_count + 1)
			{
				angle_range = big_count + small_count + 1;
			}
			List<float> list_angle = new List<float>();
			for (int i = -angle_range; i < angle_range + 1; i += 2)
			{
				list_angle.Add((float)i * Mathf.Deg2Rad);
			}
			List<float> list_speed = new List<float>();
			float speed = 2.5f;
			// Speeds run 2.5 to 5 in steps of 2.5/angle_range, giving about angle_range + 1 entries, so there is
			// one per ball.
			while (speed <= 5f)
			{
				list_speed.Add(speed);
				speed += 2.5f / (float)angle_range;
			}
			// 17 spawn points: eight ahead of the boss and eight behind it along getDir, 0.4–2
			// units out, plus one 0.3 below its centre. Unlike angles and speeds, points are not
			// removed, so balls may share one.
			List<Vector3> list_p = new List<Vector3>();
			list_p.Add(new Vector3(base.transform.position.x + 2f * (float)this.m_monsterBoss.getDir(), 1f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x + 1.8f * (float)this.m_monsterBoss.getDir(), 0f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x + 1.6f * (float)this.m_monsterBoss.getDir(), 0.8f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x + 1.4f * (float)this.m_monsterBoss.getDir(), 0.2f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x + 1.2f * (float)this.m_monsterBoss.getDir(), 1f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x + 1f * (float)this.m_monsterBoss.getDir(), 0f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x + 0.7f * (float)this.m_monsterBoss.getDir(), 0.8f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x + 0.4f * (float)this.m_monsterBoss.getDir(), 0.2f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x, -0.3f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x - 2f * (float)this.m_monsterBoss.getDir(), 0f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x - 1.8f * (float)this.m_monsterBoss.getDir(), 1f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x - 1.6f * (float)this.m_monsterBoss.getDir(), 0.2f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x - 1.4f * (float)this.m_monsterBoss.getDir(), 0.8f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x - 1.2f * (float)this.m_monsterBoss.getDir(), 0f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x - 1f * (float)this.m_monsterBoss.getDir(), 1f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x - 0.7f * (float)this.m_monsterBoss.getDir(), 0.2f + base.transform.position.y));
			list_p.Add(new Vector3(base.transform.position.x - 0.4f * (float)this.m_monsterBoss.getDir(), 0.8f + base.transform.position.y));
			for (int j = 0; j < small_count + big_count; j++)
			{
				int index = UnityEngine.Random.Range(0, list_angle.Count);
				float f = list_angle[index];
				list_angle.RemoveAt(index);
				Vector2 move_dir = Vector2.zero;
				move_dir.x = Mathf.Cos(f);
				move_dir.y = Mathf.Sin(f);
				index = UnityEngine.Random.Range(0, list_speed.Count);
				float ball_speed = list_speed[index];
				list_speed.RemoveAt(index);
				// Steeper angles fly slightly slower; the 28° extreme (0.489 rad) loses about
				// 0.033.
				ball_speed -= Mathf.Abs(f) / 15f;
				index = UnityEngine.Random.Range(0, list_p.Count);
				Vector3 born_p = list_p[index];
				// Balls born left of the boss get a negative speed, and BornBullet also uses that
				// sign to face them; a point level with the boss keeps a positive speed.
				if (born_p.x < base.transform.position.x)
				{
					ball_speed *= -1f;
				}
				// The first small_count balls are small and the remaining big_count are big.
				if (j < small_count)
				{
					this.BornBullet(born_p, move_dir, ball_speed, false);
				}
				else
				{
					this.BornBullet(born_p, move_dir, ball_speed, true);
				}
			}
			yield return new WaitForEndOfFrame();
			yield break;
		}

		/// <summary>
		/// Spawns one bullet locally, parents it to the stage's temporary layer and faces it by the
		/// sign of move_speed. Damage is 100% of attack for big balls and 85% for small ones;
		/// attack 100 gives 100 and 85, truncated to int. isServerObj is true only on the master's
		/// copy.
		/// </summary>
		private void BornBullet(Vector3 born_p, Vector2 move_dir, float move_speed, bool isBigBullet)
		{
			GameObject bullet = null;
			if (isBigBullet)
			{
				bullet = UnityEngine.Object.Instantiate<GameObject>(this.boss_bullet_prefab);
			}
			else
			{
				bullet = UnityEngine.Object.Instantiate<GameObject>(this.boss_bullet_s_prefab);
			}
			bullet.transform.position = born_p;
			bullet.transform.parent = this.ddSystem.stageCtrl.cur_stage.temp_objs_layer;
			if (move_speed > 0f)
			{
				bullet.GetComponent<Entity>().changeDir(1);
			}
			else
			{
				bullet.GetComponent<Entity>().changeDir(-1);
			}
			DamageInfo damage_info = bullet.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			damage_info.tag = "eDamage_collider";
			if (isBigBullet)
			{
				damage_info.damage = (int)((float)this.m_monsterBoss.propertiesInspector.attack * 1f);
			}
			else
			{
				damage_info.damage = (int)((float)this.m_monsterBoss.propertiesInspector.attack * 0.85f);
			}
			Anim_Throwing_Bullet throwing_bullet = bullet.GetComponent<Anim_Throwing_Bullet>();
			throwing_bullet.move_dir = move_dir;
			throwing_bullet.speed = move_speed;
			throwing_bullet.isServerObj = PhotonNetwork.IsMasterClient;
			bullet.AddComponent<FadeInObj>();
			bullet.GetComponent<FadeInObj>().fade_time = 0.3f;
		}

		/// <summary>
		/// Same countdown and re-arm pattern as the ball throw, but it plays skill() and uses the
		/// jump interval.
		/// </summary>
		private void UpdateSlimeJump()
		{
			if (this.slimeJump_timer > 0f)
			{
				this.slimeJump_timer -= Time.deltaTime;
				return;
			}
			if (this.m_monsterAnim.isCanAtk())
			{
				this.m_monsterAnim.skill();
				this.slimeJump_timer = UnityEngine.Random.Range(0.8f, 1.2f) * this.slimeJump_interval;
			}
		}

		/// <summary>
		/// As with bullets, the master sends one seed so all clients drop stones at the same spots.
		/// </summary>
		[DoNotRename]
		private void EvtJumpToGround()
		{
			if (!PhotonNetwork.IsMasterClient)
			{
				return;
			}
			base.photonView.RPC("OnEventBornFallenStone", RpcTarget.All, new object[]
			{
				UnityEngine.Random.Range(-2147483647, 2147483646)
			});
		}

		[PunRPC]
		protected void OnEventBornFallenStone(int seed)
		{
			base.StartCoroutine(this.bornStoneProcess(seed));
		}

		/// <summary>
		/// Runs four waves and reseeds each one with seed + 3, + 2, + 1 and + 0 in turn. That keeps
		/// clients in step even if other code draws from Unity's random during the 0.2–1 s wait
		/// between waves. Each wave drops one stone per living hero, up to 2 units off in x and 0.5
		/// in y, and the waves stop once the boss has died.
		/// </summary>
		private IEnumerator bornStoneProcess(int seed)
		{
			int loc_step = 4;
			while (loc_step > 0)
			{
				if (this.isBossDie)
				{
					break;
				}
				loc_step--;
				UnityEngine.Random.InitState(seed + loc_step);
				for (int i = 0; i < this.ddSystem.heros.Count; i++)
				{
					if (this.ddSystem.heros[i].IsAlive)
					{
						Vector3 drop_pos = this.ddSystem.heros[i].transform.position;
						drop_pos.x += UnityEngine.Random.Range(-2f, 2f);
						drop_pos.y += UnityEngine.Random.Range(-0.5f, 0.5f);
						// If the offset spot lands within 4 units in x and 1.2 in y of the boss,
						// it is dropped and the stone falls on the hero's own position instead.
						if (Mathf.Abs(base.transform.position.x - drop_pos.x) < 4f && Mathf.Abs(base.transform.position.y - drop_pos.y) < 1.2f)
						{
							drop_pos = this.ddSystem.heros[i].transform.position;
						}
						this.BornTrapStone(drop_pos);
					}
				}
				yield return new WaitForSeconds(UnityEngine.Random.Range(0.2f, 1f));
			}
			yield break;
		}

		/// <summary>
		/// Spawns a stone locally with 110% of attack as damage (attack 100 gives 110) and fires it
		/// at once through HugeAxeTrap.
		/// </summary>
		private void BornTrapStone(Vector3 born_p)
		{
			GameObject stone = UnityEngine.Object.Instantiate<GameObject>(this.trap_stone_prefab);
			stone.transform.position = born_p;
			stone.transform.parent = this.ddSystem.stageCtrl.cur_stage.temp_objs_layer;
			stone.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = (int)((float)this.m_monsterBoss.propertiesInspector.attack * 1.1f);
			stone.GetComponent<HugeAxeTrap>().triggerTrap();
		}

		/// <summary>
		/// Each key here must match the name RestoreState reads, and m_state is stored as its int
		/// value.
		/// </summary>
		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("isLevel2", this.isLevel2);
			saveDict.SetAttribute("isStart", this.isStart);
			saveDict.SetAttribute("isBossDie", this.isBossDie);
			saveDict.SetAttribute("m_state", (int)this.m_state);
			saveDict.SetAttribute("m_state_timer", this.m_state_timer);
			saveDict.SetAttribute("reset_target_timer", this.reset_target_timer);
			saveDict.SetAttribute("needMoveChoic", this.needMoveChoic);
			saveDict.SetAttribute("move_2_pos", this.move_2_pos);
			saveDict.SetAttribute("throwSlimeBall_timer", this.throwSlimeBall_timer);
			saveDict.SetAttribute("slimeJump_timer", this.slimeJump_timer);
		}

		/// <summary>
		/// m_state is cast back from the stored int, so the enum's member order must stay the same
		/// as when the state was saved.
		/// </summary>
		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("isLevel2", out this.isLevel2);
			saveDict.TryGetAttribute("isStart", out this.isStart);
			saveDict.TryGetAttribute("isBossDie", out this.isBossDie);
			int state;
			saveDict.TryGetAttribute("m_state", out state);
			this.m_state = (AI_Boss_Slime_King.SlimeKing_State)state;
			saveDict.TryGetAttribute("m_state_timer", out this.m_state_timer);
			saveDict.TryGetAttribute("reset_target_timer", out this.reset_target_timer);
			saveDict.TryGetAttribute("needMoveChoic", out this.needMoveChoic);
			saveDict.TryGetAttribute("move_2_pos", ref this.move_2_pos);
			saveDict.TryGetAttribute("throwSlimeBall_timer", out this.throwSlimeBall_timer);
			saveDict.TryGetAttribute("slimeJump_timer", out this.slimeJump_timer);
		}

		public GameObject boss_bullet_prefab;

		public GameObject boss_bullet_s_prefab;

		public GameObject trap_stone_prefab;

		/// <summary>
		/// Parked at (0, 100, 0) when the boss dies outside level 2.
		/// </summary>
		public GameObject way_collide_obj;

		/// <summary>
		/// Lower-left corner of the destination grid; move_p_RU is the upper-right one.
		/// </summary>
		public Vector3 move_p_LB;

		public Vector3 move_p_RU;

		/// <summary>
		/// Picks the automatic level-2 start, which leaves the camera alone, over the waiting start
		/// with camera limits.
		/// </summary>
		public bool isLevel2;

		private DDSystem ddSystem;

		private Monster m_monsterBoss;

		private MonsterAnim m_monsterAnim;

		/// <summary>
		/// Set by StartAIDelay; until then Update does nothing.
		/// </summary>
		private bool isStart;

		/// <summary>
		/// Latched once death is seen, so the death handling in Update runs only once.
		/// </summary>
		private bool isBossDie;

		private AI_Boss_Slime_King.SlimeKing_State m_state;

		/// <summary>
		/// Time left in the current Rest or Battle phase.
		/// </summary>
		private float m_state_timer;

		private List<Vector3> move_pos;

		private Transform move_target;

		private float reset_target_timer;

		private Vector3 move_2_pos;

		/// <summary>
		/// Starts true so the first UpdateMove picks a destination.
		/// </summary>
		private bool needMoveChoic = true;

		/// <summary>
		/// Seconds until the next throw may start, refilled from throwSlimeBall_interval.
		/// </summary>
		private float throwSlimeBall_timer;

		private float throwSlimeBall_interval;

		private float slimeJump_timer;

		private float slimeJump_interval;

		/// <summary>
		/// Ready waits for heroes, then Battle and Rest alternate on their timers.
		/// </summary>
		private enum SlimeKing_State
		{
			Ready,
			Rest,
			Battle,
			Rampge
		}
	}
}

/*
 * Runs a fixed-position boss fight. Start wires scene references and scales the spawn timers. The
 * intro coroutine, or StopPainting if it cuts the intro short, re-enables the stage's monsters and
 * switches to Battle. Update then drives mortar fire, soldier and bomber spawns, target assignment
 * and the armor break. Every client pushes heroes back and refreshes the target list, but only the
 * master advances timers and spawns, broadcasting mortar shots, the armor break and the wall
 * removal by RPC. Death plays a scripted sequence that kills the remaining monsters, drops souls
 * and unlocks items, and SetSaveState and RestoreState mirror the state, flags, visual toggles and
 * timers under matching keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using DrareRix;

namespace Solvenex
{
    public class AI_Boss_GoblinFortress_NewYear : BossAI
    {
        // 巨地魔堡垒的边界坐标
        public Vector2 lb_corner;
        public Vector2 rt_corner;

		public Animator stings_wall;
		public Animator king_animator;

		/// <summary>
		/// Soldier spawn points; Start stops them dropping things and zeroes their
		/// born_goblin_number, and UpdateBornGoblinSoldiers picks one at random.
		/// </summary>
		public AI_Goblin_Gate goblin_gate_1;
		public AI_Goblin_Gate goblin_gate_2;

		// system
		private DDSystem ddSystem;

		// anim
		private Monster        monster;
		private MonsterAnim    monsterAnim;

		// 攻击参数
		private DamageInfo m_damageInfo;

	    // 枚举: 当前巨地魔盒子的状态
	    enum GoblinFortress_State
	    {
		    Ready,
		    Battle,
		    Rampage   // 破防状态
		};
		/// <summary>
		/// Only Battle does any work in Update; Ready switches to Battle, and Rampage does nothing.
		/// It is saved as an int.
		/// </summary>
		private GoblinFortress_State m_state = GoblinFortress_State.Ready;

		/// <summary>
		/// Set by whichever of StartAnimProcess or StopPainting activates the fight first; until
		/// then the master runs no AI.
		/// </summary>
		private bool isStartAI = false; // 是起激活AI

		/// <summary>
		/// Latched once when the monster is found dead, so the wall-removal RPC is sent a single
		/// time.
		/// </summary>
		private bool isBossDied = false; // 巨魔是否死亡

		[System.NonSerialized]
		public bool isArmorBreak = false; // 盔甲是否被打破

		[System.NonSerialized]
		public bool isAchieveBlasterAchievement = true;// 杀开门成就是否达成

		// 攻击目标列表
		List<Creature> attack_target_list;

		public Transform armor_normal;
		public Transform armor_break;

		public Transform wood_board;
		public Transform armor_break_ps;

		public BreakableEntity be_1;
		public BreakableEntity be_2;
		public BreakableEntity be_3;

		// 迫击炮参数
		public GameObject mortar_bomb_prefab;
		/// <summary>
		/// Countdown in seconds; at zero a shot starts and the timer reloads to 0.8–1.2 times the
		/// interval.
		/// </summary>
		private float mortar_shoot_timer;
		private float mortar_shoot_interval;

		// 小兵召唤参数
		private float born_soldier_timer;
		private float born_soldier_interval;

		private float born_goblin_bomber_interval;
		private float born_goblin_bomber_timer;
		public  GameObject goblin_bomber_prefab;

		/// <summary>
		/// Starts at zero, so the first refresh runs on the first frame that has targets.
		/// </summary>
		private float refresh_atk_target_timer; // 刷新怪物攻击目标的timer

		private float reset_target_list_timer; // 重设攻击对象

		/// <summary>
		/// CancelWallLeft moves this collider's offset to x = -100.
		/// </summary>
		public BoxCollider2D wall_left_collider; // 左侧墙的碰撞

		protected override void Start()
		{
			base.Start();

			monster = GetComponent<Monster>();
			monsterAnim = GetComponent<MonsterAnim>();

			// Start depends on a scene object named "system" carrying a DDSystem.
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

			m_damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

			attack_target_list = new List<Creature>();

			goblin_gate_1.SetDontDropThing();
			goblin_gate_2.SetDontDropThing();

			goblin_gate_1.born_goblin_number = 0;
			goblin_gate_2.born_goblin_number = 0;

			// 设定各种计时器
			mortar_shoot_interval = 4f;
			born_soldier_interval = 8f;
			born_goblin_bomber_interval = 5f;

			// Mortar and soldier timers start at a random phase. The bomber timer starts at zero,
			// so the first bomber spawns on the first Battle frame.
			mortar_shoot_timer = Random.Range(0, mortar_shoot_interval);
			born_soldier_timer = Random.Range(0, born_soldier_interval);
			born_goblin_bomber_timer = 0f;

			// 停止其余怪物
			MonsterAI[] mai_list = ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<MonsterAI> ();
			// Every monster's AI stays off until the intro ends or is skipped.
			for (int i = 0; i < mai_list.Length; i++) {
				mai_list [i].enabled = false;
			}

			// Intervals are scaled after the timers are seeded, so the first delays use the
			// unscaled ranges. For example, with CD_Interval 1 on Nightmare the mortar interval
			// becomes 4 × 0.9 = 3.6 s.
			mortar_shoot_interval *= GameSettingMgr.singleton.CD_Interval;
			born_soldier_interval *= GameSettingMgr.singleton.CD_Interval;
			born_goblin_bomber_interval *= GameSettingMgr.singleton.CD_Interval;
			if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare) {
				mortar_shoot_interval *= 0.9f;
				born_soldier_interval *= 0.9f;
				born_goblin_bomber_interval *= 0.9f;
			}

			
		}

		public override void StartAnim()
		{
			base.StartAnim ();
			// Started by name so that StopPainting can stop it with the string form of
			// StopCoroutine.
			StartCoroutine ("StartAnimProcess");
		}

		public override void StopPainting()
		{
			base.StopPainting ();
			// Skipping the intro runs the same activation as the end of StartAnimProcess. The
			// isStartAI guard keeps existing monsters' HP from being cut to 70% twice.
			StopCoroutine ("StartAnimProcess");
			if (!isStartAI) {
				isStartAI = true;
				// 激活怪物
				MonsterAI[] mai_list = ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<MonsterAI> ();
				for (int i = 0; i < mai_list.Length; i++) {
					mai_list [i].enabled = true;
					lowerMonsterBornHP (mai_list [i].gameObject);
				}
				m_state = GoblinFortress_State.Battle;
			}

		}
		// 开场动画：巨地魔检测到玩家踏入后苏醒
		IEnumerator StartAnimProcess () {
			// The waits total 0.6 + 2 + 1.2 + 1.2 + 1.5 = 6.5 s before the fight activates.
			monsterAnim.idle();
			king_animator.CrossFade ("discover", 0.1f);
			yield return new WaitForSeconds (0.6f);
			king_animator.CrossFade ("silence", 0.1f);
			yield return new WaitForSeconds (2f);
			king_animator.CrossFade ("fire", 0.1f);
			yield return new WaitForSeconds (1.2f);
			king_animator.CrossFade ("fire", 0.1f);
			yield return new WaitForSeconds (1.2f);
			king_animator.CrossFade ("fire", 0.1f);
			yield return new WaitForSeconds (1.5f);
			isStartAI = true;
			// 激活怪物
			MonsterAI[] mai_list = ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<MonsterAI> ();
			for (int i = 0; i < mai_list.Length; i++) {
				mai_list [i].enabled = true;
				// Each monster already on the stage has its HP cut to 70% when it wakes.
				lowerMonsterBornHP (mai_list [i].gameObject);
			}
			m_state = GoblinFortress_State.Battle;
		}



		public override void BossDie()
		{
			base.BossDie();
			monsterAnim.die();
			StartCoroutine(BossDieProcess());
			if(isAchieveBlasterAchievement)
			{
				ddSystem.achievementMgr.GainAchievement(AchievementType.Blaster);
			}
		}
		IEnumerator BossDieProcess()
		{
			// Monster AIs are switched off first so nothing acts during the death sequence.
			MonsterAI[] mai_list = ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<MonsterAI> ();
			for (int i = 0; i < mai_list.Length; i++) {
				mai_list [i].enabled = false;
			}

			yield return new WaitForSeconds (1f);
			// The camera offset is shifted so that it frames a point 5 units left of the boss
			// relative to the local player; it is reset to zero once the die animation starts.
			ddSystem.camCtrl.follow_offset = (Vector2)(transform.position -
			ddSystem.GetLocalPlayer().transform.position +
			new Vector3(-5f, 0f));

			// 把场景中的怪物全部秒掉
			Monster[] monster_list = ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<Monster>();
			for(int i = 0; i < monster_list.Length; ++i)
			{
				// Only living monsters are hit, and their IsAlive flag is cleared before
				// HardValueHandle is called.
				if( monster_list[i].IsAlive)
				{
					monster_list[i].IsAlive = false;
					monster_list[i].HardValueHandle( 1, -1, new Vector3(-1, 0f, 0f), 1f,10,0.8f);
				}
			}

			yield return new WaitForSeconds (1f);
			// 死亡动画
			king_animator.CrossFade("shocked", 0.1f);

			ddSystem.camCtrl.follow_offset = (Vector2)(transform.position -
			ddSystem.GetLocalPlayer().transform.position +
			new Vector3(-5f, 0f));
			// The shocked pose holds for 6.8 s before the die clip.
			yield return new WaitForSeconds (6.8f);
			king_animator.CrossFade("die", 0.1f);
			ddSystem.camCtrl.follow_offset = Vector2.zero;

			yield return new WaitForSeconds (0.5f);
			// Souls drop 0.5 s after the die clip starts, and items unlock 1.5 s after that.
			DropSoul();
			yield return new WaitForSeconds (1.5f);
			monster.ItemUnLock ();

		}

		void OnDestroy()
		{
			// Destroying the boss also removes the left wall and the camera limit, whether or not
			// it died.
			CancelWallLeft ();
		}


		// 掉灵魂晶块
		void DropSoul()
		{
			Monster m = this.GetComponent<Monster>();
			Vector3 drop_p = this.transform.position;
			// Drops spawn around a point 7 units left of and 0.5 above the boss.
			drop_p.x -= 7f;
			drop_p.y += 0.5f;
			// Only the master spawns souls here; other clients skip the whole drop.
			if (PhotonNetwork.IsMasterClient) {
				if (m.m_dropSoulNum != 0) {
					for (int i = 0; i < m.m_dropSoulNum; ++i) {
						// Each small soul rolls on its own. Random.Range(0, 100) yields 0–99, so
						// an m_dropSoulProb of 30 means a 30% chance per soul.
						if (Random.Range (0, 100) < m.m_dropSoulProb) {
							Component o_s = ddSystem.soulMgr.GetSoul ();
							Vector3 temp_drop_p = drop_p;
							// Each soul is scattered ±2 in x and ±1 in y, then launched at a
							// random speed of ±6 horizontally and ±3 vertically.
							temp_drop_p.x += Random.Range (-2f, 2f);
							temp_drop_p.y += Random.Range (-1f, 1f);
							o_s.transform.position = temp_drop_p;
							o_s.gameObject.SetActive (true);
							DropEntity d_entity = o_s.GetComponent<DropEntity> ();
							float speed_x = Random.Range (-6f, 6f);
							float speed_y = Random.Range (-3f, 3f);
							d_entity.Drop (speed_x, speed_y, temp_drop_p);
						}
					}
				}

				// Big souls skip the probability roll, so all m_dropBigSoulNum of them drop.
				if (m.m_dropBigSoulNum != 0) {
					for (int i = 0; i < m.m_dropBigSoulNum; ++i) {
						Component o_s = ddSystem.soulMgr.GetBigSoul ();
						Vector3 temp_drop_p = drop_p;
						temp_drop_p.x += Random.Range (-2f, 2f);
						temp_drop_p.y += Random.Range (-1f, 1f);
						o_s.transform.position = temp_drop_p;
						o_s.gameObject.SetActive (true);
						DropEntity d_entity = o_s.GetComponent<DropEntity> ();
						float speed_x = Random.Range (-6f, 6f);
						float speed_y = Random.Range (-3f, 3f);
						d_entity.Drop (speed_x, speed_y, temp_drop_p);
					}
				}
			}
		}

		void Update () 
		{

			// A view that is not active does nothing, not even the hero push-back.
			if (!photonView.isActived) {
				return;
			}
			// 检测玩家
			UpdateCheckPlayerPos();
			// 刷新攻击对象
			UpdateAttackTargetList();

			if ( !PhotonNetwork.IsMasterClient ) {
				return;
			}
			// While the inherited delay_ai_timer is positive, all AI waits. The frame it runs out,
			// the move handler is told to reset its direction, and that frame also returns.
			if (delay_ai_timer > 0) {
				delay_ai_timer -= Time.deltaTime;
				if (delay_ai_timer <= 0) {
					monster.moveHandler.needResetDir = true;
				}
				return;
			}

			if (!isStartAI) {
				return;
			}

			if (isBossDied) {
				return;
			}

			// Death is detected here, on the master, which sends the wall removal to everyone.
			if(!monster.IsAlive)
			{
				isBossDied = true;
				photonView.RPC ("OnEventCancelWallLeft", RpcTarget.All);
				return;
			}

			if(ddSystem.isHerosDie()){
				return;
			}

			
			switch( m_state )
			{
				case GoblinFortress_State.Ready:
					// 巨地魔检测到玩家，或者被伤害后被激活
					for (int i = 0; i < ddSystem.heros.Count; i++) {
						// A hero within 8 units horizontally, or any damage taken, moves Ready to
						// Battle.
						if (Mathf.Abs(ddSystem.heros[i].transform.position.x - this.transform.position.x) < 8f){
							m_state = GoblinFortress_State.Battle;
							break;
						}
					}
					if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp) {
						m_state = GoblinFortress_State.Battle;
					}

				    break;
				case GoblinFortress_State.Battle:
					// 开炮
					UpdateMortarShoot();
					// 召唤小怪兵
					UpdateBornGoblinSoldiers();
					// 召唤炸弹怪
					UpdateBornGoblinBomber();
				    break;
				case GoblinFortress_State.Rampage:
				    break;
				default:
				    break;
			}
            
			// 刷新怪物的攻击目标
			UpdateMonstersAtkTarget();
			// 检查已生成的炸弹
			UpdateCheckBombs();

			// 检查血量，播放盔甲被打灭动画
			UpdateCheckArmorBreak();
		}
		// 检查怪物
		void UpdateCheckArmorBreak () {
			if (isArmorBreak) {
				return;
			}
			// Breaks below 60% HP; with maxHp 1000 that is under 600. Bombers then spawn at 1.5
			// times their interval and soldiers at 0.7 times theirs.
			if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp * 0.6f) {
				isArmorBreak = true;
				born_goblin_bomber_interval *= 1.5f;
				born_soldier_interval *= 0.7f;
				photonView.RPC ("OnEventArmorBreak", RpcTarget.All);
			}
		}

		// 盔甲打灭动画
		[PunRPC]
		protected void OnEventArmorBreak () {
            StartCoroutine(ArmorBreakProcess());
		}

		IEnumerator ArmorBreakProcess()
		{
			// Set on every client so remote copies agree with the master.
			isArmorBreak = true;
			// Anim
			wood_board.gameObject.SetActive(false);
			armor_break_ps.gameObject.SetActive(true);
			armor_normal.gameObject.SetActive(false);
			armor_break.gameObject.SetActive(true);
			// 写死
			yield return new WaitForSeconds (0.05f);
			be_1.Break(-1, 8);
			be_2.Break(-1, 8);
			be_3.Break(-1, 8);
		}

		// 迫击炮开炮相关
		void UpdateMortarShoot()
		{
			// The timer only runs down while the state is Battle, because this is only called from
			// that case.
			if(mortar_shoot_timer > 0f)
			{
				mortar_shoot_timer -= Time.deltaTime;
				return;
			}

			// 播放动画
			StartCoroutine (MortarShootProcess ());
			
			// With a 3.6 s interval, the next shot comes 2.88–4.32 s later.
			mortar_shoot_timer = Random.Range (0.8f, 1.2f) * mortar_shoot_interval;
				
		}

		// 迫击炮发射动画
		IEnumerator MortarShootProcess () {
			// The fire clip plays at once, and attack0 follows 1 s later only if the boss is alive
			// and able to attack. The bomb itself is fired from the EvtMortarShootBomb event.
			if (monster.IsAlive) {
				king_animator.CrossFade ("fire", 0.1f);
			}
			yield return new WaitForSeconds (1f);
			if (monster.IsAlive && monsterAnim.isCanAtk ()) {
				monsterAnim.attack0 ();
			}
			
		}

		// 动画事件，发射迫击炮
		[DoNotRename]
		private void EvtMortarShootBomb()
		{
			if (attack_target_list.Count == 0) {
				return;
			}
			// The master alone picks a seed and sends it to all clients, so each client draws the
			// same target and offsets.
			if (!PhotonNetwork.IsMasterClient) {
                return;
            }
			int seed = Random.Range (-2147483647, 2147483646);
			photonView.RPC ("OnEventMortarShootBomb", RpcTarget.All, seed);
		}

		[PunRPC]
		protected void OnEventMortarShootBomb (int seed) {
			// This reseeds Unity's global Random on that client, so later Random calls there
			// follow this seed too.
			Random.InitState (seed);
			// The picks match across clients only when each client's attack_target_list holds the
			// same creatures in the same order.
			int select_i = Random.Range (0, attack_target_list.Count);
			Creature c = attack_target_list [select_i];
			if (c != null && c.IsAlive) {
				// The bomb starts at the boss's damage object and lands near the target, jittered
				// ±2 in x and ±0.5 in y.
				Vector2 atk_p = m_damageInfo.transform.position;
				Vector2 target_p = c.transform.position;

				target_p.x += Random.Range (-2f, 2f);
				target_p.y += Random.Range (-0.5f, 0.5f);

				// 确保炸弹的目标级不掉出场景
				if(target_p.x < lb_corner.x)
				{ 
					// For example, a target x one unit left of lb_corner.x is pulled back to
					// lb_corner.x.
					target_p.x = lb_corner.x;            
				}
				else if(target_p.x > rt_corner.x)
				{ 
					target_p.x = rt_corner.x; 
				}

				if(target_p.y < lb_corner.y)  
				{
					target_p.y = lb_corner.y; 
				}
				else if(target_p.y > rt_corner.y) 
				{
					target_p.y = rt_corner.y; 
				}

				// 扔炸弹
				BornMortarBomb (atk_p, target_p);
			}
			
		}

		void BornMortarBomb(Vector2 born_p, Vector2 target_p)
		{
			// Each client builds its own local, non-networked bomb that faces left, deals the
			// boss's attack as damage and draws on the Effect sorting layer.
			GameObject o_b = (GameObject)GameObject.Instantiate (mortar_bomb_prefab);
			Anim_MortarBomb mb = o_b.GetComponent<Anim_MortarBomb> ();
			mb.SetTargetPos (target_p);
			mb.transform.position = born_p;
			mb.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
			mb.GetComponent<Entity> ().changeDir (-1);
			o_b.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = monster.propertiesInspector.attack;
			o_b.transform.Find("noumenon/bomb").GetComponent<SpriteRenderer>().sortingLayerName = "Effect";
			o_b.transform.Find("noumenon/particleEffect_fire").GetComponent<ParticleSorting>().sorting_layer = "Effect";
			o_b.transform.Find("noumenon/particleEffect_fire/fire_core").GetComponent<ParticleSorting>().sorting_layer = "Effect";
		}
		// 召唤小怪
		void UpdateBornGoblinSoldiers()
		{
			if(born_soldier_timer > 0)
			{
				born_soldier_timer -= Time.deltaTime;
				return;
			}

			// The timer reloads before the cap check, so a skipped spawn still waits a full
			// interval.
			born_soldier_timer = born_soldier_interval * Random.Range (0.8f, 1.2f);

			// No spawn happens while monster_layer has more than 16 children.
			if(ddSystem.stageCtrl.cur_stage.monster_layer.childCount > 16)
			{
				return;
			}
			// Each gate has an even chance.
			int select_i = Random.Range (0, 2);
			if (select_i == 0) {
				goblin_gate_1.BornOneGoblin ();
			} else {
				goblin_gate_2.BornOneGoblin ();
			}
			
		}

		// 召唤炸弹怪
		void UpdateBornGoblinBomber()
		{
			if(born_goblin_bomber_timer > 0)
			{
				born_goblin_bomber_timer -= Time.deltaTime;
				return;
			}

			born_goblin_bomber_timer = born_goblin_bomber_interval * Random.Range (0.8f, 1.2f);

			if(ddSystem.stageCtrl.cur_stage.monster_layer.childCount > 16)
			{
				return;
			}
			// 召唤炸弹怪
			var temp_p = new Vector3(Random.Range (-14, -11)
				, Random.Range (-2f, 3.5f), 0f);
			// Integer Random.Range(-14, -11) yields -14, -13 or -12, and y falls in [-2, 3.5). The
			// bomber is created as a networked master object.
			var photonGobj = PunGameLobbyCtrl.InstantiateMasterObject (goblin_bomber_prefab.name, temp_p, Quaternion.identity, 0, null);

			photonGobj.GetComponent<Entity>().changeDir(1);
			photonGobj.transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
			// The position is set again after reparenting to the monster layer.
			photonGobj.transform.position = temp_p;
			// 设置攻击目标
			if(attack_target_list.Count > 0)
			{
				// A random current target is assigned at once, when there is one.
				int select_i = Random.Range (0, attack_target_list.Count);
				Creature c = attack_target_list [select_i];
				if(c != null)
				{
					photonGobj.GetComponent<MonsterAI>().setAttackTarget(c.transform);
				}

			}

			// Bombers spawn at 70% HP and drop neither items nor souls.
			lowerMonsterBornHP (photonGobj);

			Monster star_monster = photonGobj.GetComponent<Monster> ();
			star_monster.m_isDropThings = false;
			star_monster.m_dropSoulNum = 0;

			
		}

		// 每0.5s刷新一次，确保怪物有目标
		void UpdateMonstersAtkTarget () {
			if (refresh_atk_target_timer > 0f) {
				refresh_atk_target_timer -= Time.deltaTime;
				return;
			}
			if (attack_target_list.Count == 0)
				return;
			// Reloaded only after a refresh has run; with no targets it retries every frame.
			refresh_atk_target_timer = 0.5f;
			// 刷新
			MonsterAI[] m_ai_array = ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<MonsterAI>();
			for (int i = 0; i < m_ai_array.Length; ++i) {
				// Only AIs without a target get one, chosen at random, so existing targets are
				// kept.
				if (m_ai_array [i].getAttackTarget () == null) {
					int random_i = Random.Range (0, attack_target_list.Count);
					m_ai_array [i].setAttackTarget (attack_target_list [random_i].transform);
				}
			}
		}

		// 每1s刷新一次，目标级
		void UpdateAttackTargetList () {
			if (reset_target_list_timer > 0f) {
				reset_target_list_timer -= Time.deltaTime;
				return;
			}
			// The list is rebuilt every second, on each client, from the living Creatures under
			// hero_layer.
			reset_target_list_timer = 1;
			attack_target_list.Clear();
			Transform hero_t = ddSystem.stageCtrl.cur_stage.hero_layer;
			for (int i = 0; i < hero_t.childCount; i++) {
				Creature c = hero_t.GetChild (i).GetComponent<Creature> ();
				if (c != null) {
					if (c.IsAlive) {
						attack_target_list.Add (c);
					}
				}
			}
		}

		// 巨地魔死亡后，移除左侧墙
		[PunRPC]
		protected void OnEventCancelWallLeft()
		{
			CancelWallLeft();
		}

		void CancelWallLeft()
		{
			// 挪走墙的碰撞
			wall_left_collider.offset = new Vector2(-100f, 0f);
			ddSystem.camCtrl.cam_min_x = -100f;
		}

		void UpdateCheckPlayerPos()
		{
			// Holds each hero outside a 5.5-unit circle around the boss by moving it to the
			// circle's left edge at its current height. For example, a hero 3 units above lands at
			// x = boss.x − √(30.25 − 9) ≈ boss.x − 4.61.
			Vector2 m_p = (Vector2)transform.position;
			for(int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; ++i)
			{
				Transform hero_t = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i);
				if(hero_t == null)
					continue;
				Vector2 h_p = hero_t.position;
				// A hero on the right side inside the circle is also moved to the left edge.
				if(Mathf.Pow((h_p.x - m_p.x)*(h_p.x - m_p.x) 
					+ (h_p.y - m_p.y)*(h_p.y - m_p.y)*1f, 0.5f) < 5.5f)
				{
					// 设置玩家的位置
					float y_distance = (h_p.y - m_p.y)*(h_p.y - m_p.y)*1f;
					float x_distance = Mathf.Pow(5.5f*5.5f-y_distance,0.5f);
					Vector3 hero_p = hero_t.position;
					hero_p.x = m_p.x - x_distance;
					hero_t.position = hero_p;
				}
			}
		}

		void UpdateCheckBombs()
		{
			// Temporary objects within 5 units of the boss are allowed to explode.
			Vector2 m_p = (Vector2)transform.position;
			for(int i = 0; i < ddSystem.stageCtrl.cur_stage.temp_objs_layer.childCount; ++i)
			{
				Transform temp_obj_t = ddSystem.stageCtrl.cur_stage.temp_objs_layer.GetChild(i);
				if(temp_obj_t == null)
					continue;
				Vector2 h_p = temp_obj_t.position;
				if(Mathf.Pow((h_p.x - m_p.x)*(h_p.x - m_p.x) 
					+ (h_p.y - m_p.y)*(h_p.y - m_p.y)*1f, 0.5f) < 5f)
				{
					Anim_Bomb_Character tempCollide = temp_obj_t.GetComponent<Anim_Bomb_Character>();
					if (tempCollide != null) {
						tempCollide.SetToCanExplode();
					}
				}
			}
			for(int i = 0; i < ddSystem.stageCtrl.cur_stage.item_layer.childCount; ++i)
			{
				Transform item_t = ddSystem.stageCtrl.cur_stage.item_layer.GetChild(i);
				if(item_t == null)
					continue;
				Vector2 h_p = item_t.position;
				// Items inside the 5.5-unit circle are pushed to its left edge in the same way as
				// heroes.
				if(Mathf.Pow((h_p.x - m_p.x)*(h_p.x - m_p.x) 
					+ (h_p.y - m_p.y)*(h_p.y - m_p.y)*1f, 0.5f) < 5.5f)
				{

					// 设置位置
					float y_distance = (h_p.y - m_p.y)*(h_p.y - m_p.y)*1f;
					float x_distance = Mathf.Pow(5.5f*5.5f-y_distance,0.5f);
					Vector3 item_p = item_t.position;
					item_p.x = m_p.x - x_distance;
					item_t.position = item_p;
					
				}
				// Items are then clamped to x ≥ −9.
				if (item_t.position.x < -9f) {

					Vector3 item_p = item_t.position;
					item_p.x = -9f;
					item_t.position = item_p;
				}
			}
		}

		// wiki: 机关城内的小兵在招唤出来之后，HP均降低为招唤前的0.7倍。
		void lowerMonsterBornHP(GameObject m_obj)
		{
			// Both the data hp and the live CurrentHp drop to 70%, truncated, so 45 becomes 31.
			// Either component may be missing.
			MonsterData md = m_obj.GetComponent<MonsterData>();
			if (md != null) {
				md.hp = (int)(md.hp * 0.7f);
			}

			Monster m = m_obj.GetComponent<Monster>();
			if (m != null) {
				m.propertiesInspector.CurrentHp = (int)(m.propertiesInspector.CurrentHp * 0.7f);
			}
		}



		public override void SetSaveState(TorritroStateObject saveDict)
		{
			// The keys here must match those read in RestoreState.
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("m_state", (int)m_state);
			saveDict.SetAttribute("isStartAI", isStartAI);
			saveDict.SetAttribute("isBossDied", isBossDied);
			saveDict.SetAttribute("isArmorBreak", isArmorBreak);
			saveDict.SetAttribute("isAchieveBlasterAchievement", isAchieveBlasterAchievement);
			// Visual toggles are saved only for references that are assigned.
			if (armor_normal) {
				saveDict.SetAttribute("armor_normal.activeSelf", armor_normal.gameObject.activeSelf);
			}
			if (armor_break) {
				saveDict.SetAttribute("armor_break.activeSelf", armor_break.gameObject.activeSelf);
			}
			if (wood_board) {
				saveDict.SetAttribute("wood_board.activeSelf", wood_board.gameObject.activeSelf);
			}
			if (armor_break_ps) {
				saveDict.SetAttribute("armor_break_ps.activeSelf", armor_break_ps.gameObject.activeSelf);
			}

			saveDict.SetAttribute("mortar_shoot_timer", mortar_shoot_timer);
			saveDict.SetAttribute("born_soldier_timer", born_soldier_timer);
			saveDict.SetAttribute("born_soldier_interval", born_soldier_interval);
			saveDict.SetAttribute("born_goblin_bomber_interval", born_goblin_bomber_interval);
			saveDict.SetAttribute("born_goblin_bomber_timer", born_goblin_bomber_timer);
			saveDict.SetAttribute("refresh_atk_target_timer", refresh_atk_target_timer);
			saveDict.SetAttribute("reset_target_list_timer", reset_target_list_timer);

			if (wall_left_collider) {
				// The 2D offset is stored as a Vector3.
				saveDict.SetAttribute("wall_left_collider.offset", (Vector3)wall_left_collider.offset);
			}
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);

			int i_state;
			saveDict.TryGetAttribute("m_state", out i_state); 
			m_state = (GoblinFortress_State)i_state;
			saveDict.TryGetAttribute("isStartAI", out isStartAI);
			saveDict.TryGetAttribute("isBossDied", out isBossDied);
			saveDict.TryGetAttribute("isArmorBreak", out isArmorBreak);
			saveDict.TryGetAttribute("isAchieveBlasterAchievement", out isAchieveBlasterAchievement);
			if (armor_normal) {
				// The current active state is passed in as the starting value for each toggle.
				bool activeSelf = armor_normal.gameObject.activeSelf;
				saveDict.TryGetAttribute("armor_normal.activeSelf", out activeSelf); 
				armor_normal.gameObject.SetActive(activeSelf);
			}
			if (armor_break) {
				bool activeSelf = armor_break.gameObject.activeSelf;
				saveDict.TryGetAttribute("armor_break.activeSelf", out activeSelf); 
				armor_break.gameObject.SetActive(activeSelf);
			}
			if (wood_board) {
				bool activeSelf = wood_board.gameObject.activeSelf;
				saveDict.TryGetAttribute("wood_board.activeSelf", out activeSelf); 
				wood_board.gameObject.SetActive(activeSelf);
			}
			if (armor_break_ps) {
				bool activeSelf = armor_break_ps.gameObject.activeSelf;
				saveDict.TryGetAttribute("armor_break_ps.activeSelf", out activeSelf); 
				armor_break_ps.gameObject.SetActive(activeSelf);
			}

			saveDict.TryGetAttribute("mortar_shoot_timer", out mortar_shoot_timer);
			saveDict.TryGetAttribute("born_soldier_timer", out born_soldier_timer);
			saveDict.TryGetAttribute("born_soldier_interval", out born_soldier_interval);
			saveDict.TryGetAttribute("born_goblin_bomber_interval", out born_goblin_bomber_interval);
			saveDict.TryGetAttribute("born_goblin_bomber_timer", out born_goblin_bomber_timer);
			saveDict.TryGetAttribute("refresh_atk_target_timer", out refresh_atk_target_timer);
			saveDict.TryGetAttribute("reset_target_list_timer", out reset_target_list_timer);

			if (wall_left_collider) {
				Vector3 offset = wall_left_collider.offset;
				// The current offset is passed by ref as the starting value and cast back to 2D.
				saveDict.TryGetAttribute("wall_left_collider.offset", ref offset); 
				wall_left_collider.offset = offset;
			}
		}
		
    }
}

/*
 * Drives an enemy creature from setup to death and keeps it in step across Photon clients. Start
 * reads MonsterData, and init scales HP, attack, speed and hit resistance by boss flag,
 * difficulty, mode, hero count and game round, then copies them into propertiesInspector. Hits
 * flow through HardValueHandle, FellDown, Lie and DieDelay, and these end in MonsterDie. The
 * isHadDead flag lets the local call and RpcMonsterDie each run the death path once per client,
 * after which die records statistics, drops souls, unlocks items and saves achievements.
 * Owner-only wrappers send RPCs so every client runs attacks and spawns effects, and SetSaveState
 * and RestoreState write and read the same attribute keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using InControl;
using DrareRix;
using ND;
using System;
using Photon.Pun;

namespace Solvenex
{
	public class Monster : Creature, Observer
	{
		protected MonsterAnim anim;
		/// <summary>
		/// Holds the death record (position, last attacker, drop chances) that die passes to
		/// EnemyKilledSub. PreRestoreState replaces it with a fresh instance before restoring.
		/// </summary>
		private MonsterValue mv;
		/// <summary>
		/// Per-action attack settings, looked up by action name in GetActionDataByAction. init
		/// replaces this list with MonsterData's list, and unknown action names are appended to it.
		/// </summary>
		private List<MonsterData.ActionData> m_attackData;
		/// <summary>
		/// Set to true only at the end of init, after every stat change has been copied into
		/// propertiesInspector.
		/// </summary>
		private bool isInitData = false;
		public bool IsInitData
		{
			get
			{
				return isInitData;
			}
		}

		[System.NonSerialized]
		public bool isSetToMonsterLayer = true;
		public bool m_isBoss = false;               // 是否是boss
        public bool m_isEffectByDebuff = true;      // 是否会受到debuff影响
        public bool m_isCanFellDown = true;         // 是否能击倒
        public bool m_isCanKonckBack = false;       // 是否能击退
        public bool m_isDropThings = true;          // 是否会掉落东西 (掉落灵魂，道具等)

        public int m_dropSoulNum = 0;               // 丢掉的灵魂数
        public float m_dropSoulProb = 100f;         // 灵魂掉落概率
        public int m_dropBigSoulNum = 0;            // 丢掉的大灵魂数
		public bool m_isFlyingCreature = false;     // 是否有可能长时间飞行 用于下落时计算眩晕
        private bool isDropSoul = false;            // 只有一次掉落灵魂的权利
		private bool isUnLockItem = false;			//只有一次解锁物品机会
		/// <summary>
		/// Starts true and, in this class, is changed only by RestoreState. While it is true,
		/// ItemUnLock returns at once for bosses.
		/// </summary>
		private bool isReturnUnlock = true;

		private MonsterData _monsterData;
		private bool isDie = false;

		/// <summary>
		/// Counts the seconds a non-boss has been dead outside its knock-down and die animations.
		/// It starts at -1 and is raised to 0 by the first frame that doesn't qualify, so a monster
		/// that qualifies from the first frame waits about four seconds instead of three.
		/// </summary>
		private float idle_dead_time = -1f;
		private bool _isAnimal = false;
		private MonsterAnimal _monsterAnimal;
		public bool IsAnimal 
		{ 
			get
			{ 
				return _isAnimal; 
			} 
			set
			{
				_isAnimal = value;
			}
		}

		public void SetMonsterAnimal(MonsterAnimal animal)
		{
			_monsterAnimal = animal;
			IsAnimal = true;
		}

		public void AnimalOver()
		{
			IsAnimal = false;
			_monsterAnimal = null;
		}

		/// <summary>
		/// While IsAnimal is set, returns the attached MonsterAnimal's transform. AnimalOver clears
		/// both the flag and the reference, so the property falls back to this transform.
		/// </summary>
		public Transform ShowTransform
		{
			get
			{
				if (IsAnimal) 
				{
					return _monsterAnimal.transform;
				}
				return transform;
			}
		}

		[System.NonSerialized]
		public bool isHadDead = false;

		/// <summary>
		/// Used as the fall distance that BeAttackedByFlyingEntity passes to HardValueHandle.
		/// </summary>
		private float beAttackedOtherMonsterFlyDis = 0.4f;
		private const float backDisHardValue = 2f;

		public GameObject unLockAnimPrefab;
		public List<Equipment> unLockEquipList;
		public List<Props> unLockPropsList;

		public Monster()
			: base()
		{
			// mv and m_attackData are created in the constructor, so they exist before Awake,
			// Start or any restore touches them. The enemy creature and team types are fixed here
			// too.
			mv = new MonsterValue();

			m_creatureType = CreatureType.Enemy;
			m_teamType = TeamType.Enemy;
			m_attackData = new List<MonsterData.ActionData>();
		}

        [PunRPC]
        protected void RpcOtherGetDebuff(Debuff.DebuffType debuff_type, int damage, float duration, float interval)
        {
            // Only non-owners apply the debuff through this RPC; the owner returns here.
            if ( IsOwner)
            {
                return;
            }

			GetDebuff(debuff_type, damage, duration, interval);
        }

        // 确认是否依旧具有debuff（因为在连续攻击时可能会因为事件乱序导致debuff的状态不一致）
        [PunRPC]
        protected void RpcCheckOwnerIsHadDebuff(Debuff.DebuffType debuff_type, PhotonMessageInfo info)
        {
            // Runs only on the owner. A debuff counts as present when a child with its name exists
            // under NoumenonTransform; if none is found, the caller (info.Sender) is told to end
            // its own copy.
            if (!IsOwner)
            {
                return;
            }

            string debuff_name = ddSystem.debuffMgr.GetDebuffName(debuff_type);
            if (null == NoumenonTransform.Find(debuff_name))
            {
                photonView.RPC("OnwerWithoutDebuffAndDestroySlef", info.Sender, debuff_type);
            }
        }

        [PunRPC]
        protected void OnwerWithoutDebuffAndDestroySlef(Debuff.DebuffType debuff_type)
        {
            // Finds the debuff child by name and calls debuffOver on it. If no such child exists
            // on this client, nothing happens.
            string debuff_name = ddSystem.debuffMgr.GetDebuffName(debuff_type);
            if (null != NoumenonTransform.Find(debuff_name))
            {
                NoumenonTransform.Find(debuff_name).GetComponent<Debuff>().debuffOver();
            }
        }

		public override void born()
		{
			base.born();
			// Tags the damage object with this monster's team, so its hits count as coming from
			// that side.
			if(null != damageObject)
			{
				damageObject.GetComponent<DamageInfo>().attacker_team_type = MyTeamType;
			}
			StartCoroutine(toMonsterLayerDelay());

			Extra_DamageObject extraDamageObject = GetComponent<Extra_DamageObject>();
			if(null != extraDamageObject)
			{
				// The extra damage object's flight distance follows AttackDis, which init sets
				// from Attack_Dis / 100.
				extraDamageObject.fly_Dist = AttackDis;
			}		   
		}

		private IEnumerator toMonsterLayerDelay()
		{			 
			// Waits for the end of one frame plus half a second before reparenting.
			yield return new WaitForEndOfFrame();			   
			yield return new WaitForSeconds(0.5f);
	
			// Summoned monsters (those with AI_CharacterSummon_Monster) and monsters with
			// isSetToMonsterLayer off go straight under the hero layer. All others first wait,
			// frame by frame, until the stage's PossibleChoiceObject reports IsComplete.
			if (GetComponent<AI_CharacterSummon_Monster>() == null && isSetToMonsterLayer)
			{	

				PossibleChoiceObject possibleObj = ddSystem.stageCtrl.cur_stage.GetComponentInChildren<PossibleChoiceObject>();
				while (possibleObj != null && !possibleObj.IsComplete)
				{
					yield return new WaitForEndOfFrame();
				}
				transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
			}
			else
			{   
				transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
			}
		}

		public override void die()
		{
			base.die();

			anim.die();
			// Captures the death data in mv before it is reported: the position, the name of the
			// last action that hit the monster, and the attacker's name (empty when no attacker is
			// known).
			mv.position = transform.position;
			mv.attacker_action_name = last_beAttackedAction_name;
			if (lastAttacker != null)
			{
				mv.attaker_name = lastAttacker.name;
				Hero hero = lastAttacker.GetComponent<Hero>();
				// Kill statistics go only to heroes. A kill while isFlyingObj is set adds to
				// kill_monster_with_prop on top of the boss or normal count, and only non-boss
				// kills are added to the defeated-monster list by MonsterData name.
				if (hero != null)
				{
					if (isFlyingObj)
					{
						StatisticsData.Instance.GetStatisticsPersonalData(hero.GetStatID()).kill_monster_with_prop++;
					}
					if (m_isBoss)
					{
						StatisticsData.Instance.GetStatisticsPersonalData(hero.GetStatID()).kill_boss_num++;
					}
					else
					{
						StatisticsData.Instance.GetStatisticsPersonalData(hero.GetStatID()).kill_monster_num++;
						MonsterData monsterData = GetComponent<MonsterData>();
						StatisticsData.Instance.AddDefeatMonster(monsterData.Name);
					}
				}
			 
			}
			else
			{
				mv.attaker_name = "";
			}
			// 挑战成功判断
			if(m_isDropThings)
				EnemyKilledSub.getSingleton().monsterKilled(mv);

			// The kill report above is sent only when m_isDropThings is set. Souls drop only when
			// a PvP manager exists and the game is not in PvP mode, and SoulDrop itself allows one
			// drop per monster.
			if (null != ddSystem.pvpMgr && !ddSystem.pvpMgr.getIsPVPMode)
			{
				SoulDrop();
			}

			// ItemUnLock runs even in PvP; it has its own once-only and game-over checks.
			ItemUnLock();

			// Only non-boss kills are recorded in the manual, and only when MonsterData has a
			// non-empty Manual_Name.
			if (!m_isBoss)
			{
				MonsterData monsterData = GetComponent<MonsterData>();
				if (monsterData != null)
				{
					if (!string.IsNullOrEmpty(monsterData.Manual_Name))
					{
						ddSystem.manualDataMgr.AddKilledMonster(monsterData.Manual_Name);
					}
				}
			}

			if(null != m_NoumenonTransform)
			{
				// Turns off the body's BoxCollider2D, so the corpse no longer takes part in
				// collisions or triggers.
				BoxCollider2D collider = m_NoumenonTransform.GetComponent<BoxCollider2D>();
				if(null != collider)
				{
					collider.enabled = false;
					collider.isTrigger = false;
				}
			}

			// 记录击败恶魔相关的成就
			ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Purification_of_Evil, 1);
			ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Embodiment_of_Justice, 1);
			// Each hero in ddSystem.heros adds 1 to the achievement for its weapon category. For
			// example, two heroes who both carry SPEAR weapons add 2 to Lancer. Heroes with no
			// weapon or an unlisted category add nothing.
			for (int i = 0; i < ddSystem.heros.Count; i++)
			{
				Hero hero = ddSystem.heros[i];

				if (null != hero.Weapon)
				{
					Equipment.EquipCategory equipType = hero.Weapon.category;
					switch (equipType)
					{
						case Equipment.EquipCategory.TWO_HANDED_MELEE:
							ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Warrior, 1);
							break;
						case Equipment.EquipCategory.SINGLE_HANDED_MELEE:
							ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Guardian, 1);
							break;
						case Equipment.EquipCategory.SPEAR:
							ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Lancer, 1);
							break;
						case Equipment.EquipCategory.GUN:
							ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Rifleman, 1);
							break;
						case Equipment.EquipCategory.STAFF:
							ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Magician, 1);
							break;
						case Equipment.EquipCategory.Dual_Sword:
							ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Assassin, 1);
							break;
						case Equipment.EquipCategory.Bow:
							ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Ranger, 1);
							break;
						default:
							break;
					}
				}


			}

			// A summon whose master has a HeroBase stops here, so no kill event is reported for
			// it. Everything above, including drops and achievements, has already run by this
			// point.
			AI_CharacterSummon_Monster ai_cs_monster = GetComponent<AI_CharacterSummon_Monster>();
			if (ai_cs_monster && ai_cs_monster.master != null)
			{
				if (ai_cs_monster.master.GetComponent<HeroBase>() != null)
				{
					// master为玩家的召唤怪物，不算杀怪
					return;
				}
			}
			// The report uses the ?. operator, so nothing is sent when the reporting manager has
			// no Instance.
			if (m_isBoss)
			{
				LudeoManager.Instance?.ReportPlayerAction(LudeoEvent.BossKill);
			}
			else
			{
				LudeoManager.Instance?.ReportPlayerAction(LudeoEvent.NormalKill);
			}

		}
		/// <summary>
		/// Returns the count unchanged; SoulDrop passes both soul counts through it.
		/// </summary>
		private int GetDiscountDropSoulNum(int soulCount)
		{
			return soulCount;
		}

		public void SoulDrop()
		{
			if (isDropSoul == true)
			{
				return;
			}

			// isDropSoul is set before the owner check, so the single drop is used up on every
			// client, but only the owner spawns souls. Each normal soul rolls Random.Range(0,
			// 100), an integer from 0 to 99, against m_dropSoulProb. A value of 50 is raised to 55
			// by init, so rolls 0–54 drop, about 55%. A value of 100 or more always drops.
			isDropSoul = true;

			// 掉落灵魂			 
			int dropSoulNum = GetDiscountDropSoulNum(m_dropSoulNum);
			if (IsOwner && dropSoulNum != 0)
			{
				for (int i = 0; i < dropSoulNum; ++i)
				{
					if (UnityEngine.Random.Range(0, 100) < m_dropSoulProb)
					{
						Soul soul = ddSystem.soulMgr.GetSoul();
						soul.transform.position = transform.position;
						soul.gameObject.SetActive(true);
						DropEntity drop = soul.GetComponent<DropEntity>();

						float offsetX = UnityEngine.Random.Range(-3f, 3f);
						float offsetY = UnityEngine.Random.Range(-2f, 2f);
						// Bosses spread their drops wider: offsets of ±6 by ±3 instead of ±3 by
						// ±2, plus a start point nudged by up to ±1 in x and ±0.5 in y.
						if (m_isBoss)
						{
							offsetX = UnityEngine.Random.Range(-6f, 6f);
							offsetY = UnityEngine.Random.Range(-3f, 3f);
							Vector3 tempPos = soul.transform.position;
							tempPos.x += UnityEngine.Random.Range(-1f, 1f);
							tempPos.y += UnityEngine.Random.Range(-0.5f, 0.5f);
							soul.transform.position = tempPos;
						}
						drop.Drop(offsetX, offsetY, soul.transform.position);
					}
				}
			}
			//大灵魂掉落模式
			dropSoulNum = GetDiscountDropSoulNum(m_dropBigSoulNum);
			if (IsOwner && dropSoulNum != 0)
			{
				// Big souls skip the probability roll: all m_dropBigSoulNum of them are spawned.
				for (int i = 0; i < dropSoulNum; ++i)
				{
					Soul soul = ddSystem.soulMgr.GetBigSoul();
					soul.transform.position = transform.position;
					soul.gameObject.SetActive(true);
					DropEntity drop = soul.GetComponent<DropEntity>();

					float offsetX = UnityEngine.Random.Range(-3f, 3f);
					float offsetY = UnityEngine.Random.Range(-2f, 2f);
					if (m_isBoss)
					{
						offsetX = UnityEngine.Random.Range(-6f, 6f);
						offsetY = UnityEngine.Random.Range(-3f, 3f);

						Vector3 tempPos = soul.transform.position;
						tempPos.x += UnityEngine.Random.Range(-1f, 1f);
						tempPos.y += UnityEngine.Random.Range(-0.5f, 0.5f);
						soul.transform.position = tempPos;						
					}
					drop.Drop(offsetX, offsetY, soul.transform.position);
				}
			}
		}

		public void ItemUnLock()
		{
			// Bosses are skipped while isReturnUnlock is true. isUnLockItem then limits the rest
			// to one pass per monster, and nothing unlocks after game over.
			if (m_isBoss && isReturnUnlock)
			{
				return;
			}

			if(isUnLockItem)
			{
				return;
			}

			if (GameSettingMgr.singleton.isGameOver)
			{
				return;
			}
			// unLockPropsList and unLockEquipList must be non-null here, because their Count is
			// read without a check.
			if (unLockPropsList.Count> 0 || unLockEquipList.Count > 0)
			{
				// Bosses whose name contains "Goblin", except the one named exactly
				// Goblin_Fortress_ChineseNewYear, share one unlock record found by the "Goblin"
				// substring. All other monsters check the record stored under MonsterData's Name.
				if (m_isBoss && !(base.name.Equals("Goblin_Fortress_ChineseNewYear")) && base.name.Contains("Goblin"))
				{
					isUnLockItem = ddSystem.gameDataMgr.GetIsHadUnLockContainsEntity("Goblin");
				}
				else
				{
					isUnLockItem = ddSystem.gameDataMgr.GetIsHadUnLockEntity(_monsterData.Name);
				}

				// If the saved data already shows an unlock, the items are unlocked again with no
				// new record and no animation, and isUnLockItem stays true.
				if (isUnLockItem)
				{
					if (unLockPropsList.Count > 0 || unLockEquipList.Count > 0)
					{
						ddSystem.propsMgr.UnLockProps(unLockPropsList);
						ddSystem.equipMgr.UnLockEquipAndSave(unLockEquipList);
					}
					return;
				}

				// On the first unlock, this step marks the monster, records its name in game data,
				// unlocks both lists and shows the unlock animation one second later.
				isUnLockItem = true;
				ddSystem.gameDataMgr.UnLockEntity(_monsterData.Name);

				ddSystem.propsMgr.UnLockProps(unLockPropsList);
				ddSystem.equipMgr.UnLockEquipAndSave(unLockEquipList);

				StartCoroutine(DelayShowAnim());
			}
		}

		/// <summary>
		/// Follows the same flow as ItemUnLock without the animation. Unlike ItemUnLock, it has no
		/// boss early return, treats every boss with "Goblin" in its name as the shared Goblin
		/// record, and keys the record by transform.name instead of MonsterData's Name.
		/// </summary>
		public void ItemUnLockWithOutAnim()
		{
			if (isUnLockItem)
			{
				return;
			}

			if (GameSettingMgr.singleton.isGameOver)
			{
				return;
			}
			if (unLockPropsList.Count > 0 || unLockEquipList.Count > 0)
			{
				if (m_isBoss && (base.name.Contains("Goblin")))
				{
					isUnLockItem = ddSystem.gameDataMgr.GetIsHadUnLockContainsEntity("Goblin");
				}
				else
				{
					isUnLockItem = ddSystem.gameDataMgr.GetIsHadUnLockEntity(transform.name);
				}

				if (isUnLockItem)
				{
					if (unLockPropsList.Count > 0 || unLockEquipList.Count > 0)
					{
						ddSystem.propsMgr.UnLockProps(unLockPropsList);
						ddSystem.equipMgr.UnLockEquipAndSave(unLockEquipList);
					}

					return;
				}

				isUnLockItem = true;
				ddSystem.gameDataMgr.UnLockEntity(transform.name);

				ddSystem.propsMgr.UnLockProps(unLockPropsList);
				ddSystem.equipMgr.UnLockEquipAndSave(unLockEquipList);
			}

		}


		IEnumerator DelayShowAnim()
		{
			yield return new WaitForSeconds(1);
			// The lists are checked again after the one-second wait. The animation is placed at
			// the main camera's local position, moved 10 units along z.
			if (unLockPropsList.Count > 0 || unLockEquipList.Count > 0)
			{
				GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("UnlockAnim"));
				Vector3 pos = DDSystem.MainCamera.transform.localPosition;
				pos.z += 10;
				obj.transform.localPosition = pos;
				obj.GetComponent<UnLockItemEvent>().Show(unLockPropsList, unLockEquipList);
				obj.GetComponent<Animator>().Play("unlock");
			}

		}

		public MonsterData monsterData
		{
			get { return _monsterData; }
		}

		/// <summary>
		/// Scales base stats from MonsterData in a fixed order: difficulty bonuses, boss or
		/// non-boss factors, the FamilyTreasure daily task, Nightmare or Easy mode, then game
		/// round. For example, a non-boss at GameDifficulty 3 gets hp_multi = 1 + 0.4 + 0.3 = 1.7,
		/// which the 0.8 cut turns into 1.36. With data.hp of 100, that gives 136 HP before mode
		/// and round changes.
		/// </summary>
		public void init(MonsterData data)
		{
			mv.equipDropProp = data.Equip_Drop;
			mv.potionDropProp = data.potionDropProp;
			mv.coinDropNum = data.coinDropNum;
			mv.coinDropProp = data.coinDropProp;
			mv.supplyDropProp = data.supplyDropProp;
			mv.commonPropsDropProp = data.commonPropsDropProp;
			mv.name = data.name;
			// Speed and attack distance are stored in data as hundredths, so a Speed of 250
			// becomes a MoveSpeed of 2.5.
			MoveSpeed = data.Speed / 100f;
			AttackDis = data.Attack_Dis / 100f;
			m_attackData = data.Attack_Data;
			float hp_multi = 1;
			float attack_multi = 1;
			if (m_isBoss)
			{
				if (DDSystem.GameDifficulty >= 2)
				{
					hp_multi += 0.5f;
					attack_multi += 0.2f;
				}
				if (DDSystem.GameDifficulty >= 3)
				{
					hp_multi += 0.4f;
					attack_multi += 0.1f;
				}
				if (DDSystem.GameDifficulty >= 4)
				{
					hp_multi += 0.3f;
					attack_multi += 0.1f;
				}

				// For bosses with m_isHardValueAddUp, hit resistance grows with hero count: 2
				// heroes give ×1.8, 3 give ×2.3, and 4 or more give ×2.6. A base of 10 with 3
				// heroes becomes 23 after truncation.
				if (m_isHardValueAddUp)
				{
					float hardValueMutil = 1;
					if (ddSystem.heros.Count >= 2)
					{
						hardValueMutil += 0.8f;
					}
					if (ddSystem.heros.Count >= 3)
					{
						hardValueMutil += 0.5f;
					}
					if (ddSystem.heros.Count >= 4)
					{
						hardValueMutil += 0.3f;
					}
					m_beAttackedHardValueBase = (int)(m_beAttackedHardValueBase * hardValueMutil);
				}
			}
			else
			{
				if (DDSystem.GameDifficulty >= 2)
				{
					hp_multi += 0.4f;
					attack_multi += 0.2f;
				}
				if (DDSystem.GameDifficulty >= 3)
				{
					hp_multi += 0.3f;
					attack_multi += 0.1f;
				}
				if (DDSystem.GameDifficulty >= 4)
				{
					hp_multi += 0.2f;
					attack_multi += 0.1f;
				}
			}

			//掉落概率提升
			m_dropSoulProb *= 1.1f;

			// Each run of init raises m_dropSoulProb by 10% in the line above. After that,
			// non-boss HP is cut to 80% and every attack to 90%, so a non-boss at difficulty 1
			// ends up with multipliers of 0.8 for HP and 0.9 for attack.
			if(!m_isBoss)
			{
				hp_multi *= 0.8f;
			}

			attack_multi *= 0.9f;

			// The FamilyTreasure daily task adds 20% to both multipliers, applied after those
			// cuts.
			if(DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.FamilyTreasure))
			{
				hp_multi *= 1.2f;
				attack_multi *= 1.2f;
			}

			// The casts truncate: 100 × 1.36 gives 136, but 99 × 1.36 = 134.64 gives 134.
			basicAttribute.HP = (int)(data.hp * hp_multi);
			basicAttribute.Attack = (int)(data.attack * attack_multi);
			basicAttribute.Defence = data.defence;

			// Nightmare mode multiplies the already scaled stats: bosses get ×1.75 HP, others
			// ×1.35 HP, and all get ×1.6 attack and ×1.2 speed. Monsters whose name contains
			// "Beettarius" get only ×1.2 attack.
			if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
			{
				if (!transform.name.Contains("Beettarius"))
				{
					if(m_isBoss)
					{
						basicAttribute.HP = (int)(basicAttribute.HP * 1.75f);
					}
					else
					{
						basicAttribute.HP = (int)(basicAttribute.HP * 1.35f);
					}
					basicAttribute.Attack = (int)(basicAttribute.Attack * 1.6f);
					MoveSpeed *= 1.2f;
				}
				else
				{
					basicAttribute.HP = (int)(basicAttribute.HP * 1.0f);
					basicAttribute.Attack = (int)(basicAttribute.Attack * 1.2f);
				}
			}

			// 简单模式的情况下，怪物弱化20
			SetEasyDifficultyValue();

			// 增加关卡兼容
			int round = ddSystem.gameDataMgr.GetGameRound();
			// Up to round 5, HP is scaled by 0.85 + 0.15 × (round − 1) / 5, so round 3 gives 0.91.
			// From round 6, attack gains round − 5, capped at +5 from round 10. HP then gains
			// round × 2, capped at +20, so a 136 HP monster at round 3 ends at 123 + 6 = 129.
			if (round <= 5)
			{
				float changeValue = 0.85f + 0.15f * ((float)(round -1) / 5);
				basicAttribute.HP = (int)(basicAttribute.HP * changeValue);
			}
			else
			{
				int value = 0;
				if (round < 10)
				{
					value = round - 5;
				}
				else
				{
					value = 5;
				}

				basicAttribute.Attack += value;
			}

			int hp = 0;
			if (round < 10)
			{
				hp = round * 2;
			}
			else
			{
				hp = 20;
			}

			basicAttribute.HP = basicAttribute.HP + hp;
			// HotFix Init
			init_HotFix();
			// This call must follow every basicAttribute change, because it copies HP and attack
			// into maxHp, CurrentHp and attack.
			initPropertiesInspector();

			isInitData = true;

			// Gives the damage object a default action name and the final attack value until
			// RpcDoAttack overwrites them.
			if(null != damageObject)
			{
				DamageInfo damageInfo = damageObject.GetComponent<DamageInfo>();
				if(null != damageInfo)
				{
					damageInfo.action_name = "attack0";
					damageInfo.damage = propertiesInspector.attack;
				}
			}

			// With more than one hero, the current hit and knock-down resistance of
			// m_isHardValueAddUp monsters doubles. The boss factor above scaled
			// m_beAttackedHardValueBase instead.
			if (ddSystem.heros.Count > 1 && m_isHardValueAddUp)
			{
				m_beAttackedHardValue *= 2;
				m_FellDownHardValue *= 2;
			}
		}

		private void SetEasyDifficultyValue()
		{
			// Runs after the Nightmare block. Mode holds a single value, so at most one of the two
			// adjustments applies.
			if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Easy)
			{
				basicAttribute.HP = (int)(basicAttribute.HP * 0.8f);
				basicAttribute.Attack = (int)(basicAttribute.Attack * 0.8f);
			}
		}

		private void init_HotFix()
		{
		}

		protected override void initPropertiesInspector()
		{
			base.initPropertiesInspector();
			propertiesInspector.maxHp = basicAttribute.HP;
			propertiesInspector.CurrentHp = basicAttribute.HP;
			propertiesInspector.attack = basicAttribute.Attack;
			propertiesInspector.defence = basicAttribute.Defence;
		}

		protected override void Awake()
		{
			base.Awake();
			// MonsterStatePun wraps the existing entity_state; RpcDoAttack casts entity_state back
			// to this type.
			anim = GetComponent<MonsterAnim>();
			entity_state = new MonsterStatePun(entity_state);
		}

		protected override void Start()
		{
			base.Start();
			// init runs in Start rather than Awake, so Awake's anim lookup and state wrapping are
			// already done.
			_monsterData = GetComponent<MonsterData>();
			init(_monsterData);
		}

		/// <summary>
		/// Once a second, maps server ping to a position history size, from 1 at 50 ms or less up
		/// to 12 above 500 ms. A jump of 3 or more from the previous size is averaged with it, so a
		/// change from 2 to 12 becomes 7.
		/// </summary>
		private IEnumerator GetPingTimer()
		{

			while (true)
			{
				int cur_ping = ddSystem.GetServerPing();
				int old_m_OldNetworkPositions_size = m_OldNetworkPositions_size;

				if (cur_ping <= 50)
				{
					m_OldNetworkPositions_size = 1;
				}
				else if (cur_ping <= 100)
				{
					m_OldNetworkPositions_size = 2;
				}
                else if (cur_ping <= 150)
                {
                    m_OldNetworkPositions_size = 3;
                }
                else if (cur_ping <= 200)
				{
					m_OldNetworkPositions_size = 4;
				}
				else if (cur_ping <= 250)
				{
					m_OldNetworkPositions_size = 6;
				}
				else if (cur_ping <= hardValueFrameLimit)
				{
					m_OldNetworkPositions_size = 7;
				}
				else if (cur_ping <= 400)
				{
					m_OldNetworkPositions_size = 9;
				}
				else if (cur_ping <= 500)
				{
					m_OldNetworkPositions_size = 10;
				}
				else
				{
					m_OldNetworkPositions_size = 12;
				}


                if (Mathf.Abs(old_m_OldNetworkPositions_size - m_OldNetworkPositions_size) >= 3)
                {
                    m_OldNetworkPositions_size = (old_m_OldNetworkPositions_size + m_OldNetworkPositions_size) / 2;
                }
				
				// The queue is only topped up here, with copies of the current position, time and
				// speed. When the size shrinks, the existing entries stay.
				if (m_OldNetworkPositions.Count < m_OldNetworkPositions_size)
				{
					int diff_count = m_OldNetworkPositions_size - m_OldNetworkPositions.Count;

					for (int i = 0; i < diff_count; ++i)
					{
						EstimateSpeedData speedData = new EstimateSpeedData(entity_state.ent_pos, entity_state.time, entity_state.ent_speed);
						m_OldNetworkPositions.Enqueue(speedData);
					}
				}

				yield return new WaitForSeconds(1f);
			}
		}

		public override int SelfPing
		{
			get
			{
				// Uses the server ping rather than a per-creature value.
				return ddSystem.GetServerPing();
			}
		}

		protected override void Update()
		{
			base.Update();

			if (isWatingDestroySelf)
			{
				return;
			}

			// Applies to non-bosses only. If the monster is dead but not playing beKnockedDown or
			// die, the timer runs, and after more than 3 seconds the monster is unparented and
			// moved 100 units along x, once, guarded by isDie. Any other frame raises a negative
			// timer to 0 but never resets a positive one.
			if(!m_isBoss)
			{
				if (anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.beKnockedDown") &&
				anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.die") &&
				(false == this.IsAlive) && (false == isDie)
				)
				{
					idle_dead_time += Time.deltaTime;
					if(idle_dead_time > 3)
					{
						isDie = true;
						transform.parent = null;
						Vector3 tempPos = transform.localPosition;
						tempPos.x += 100;
						transform.localPosition = tempPos;
					}					
				}
				else
				{
					if(idle_dead_time < 0)
					{
						idle_dead_time = 0f;
					}
				}
			}
		}

		public void onNotify(ObEvent obEvent)
		{
		
		}


		public override void EndTalking()
		{
			base.EndTalking();
			// Blends back to idle over LastFlyEndInertia_time.
			anim.animator.CrossFade("idle", LastFlyEndInertia_time);
		}

		public void ClearSelfFromSub()
		{
		}

		public bool IsUsingSkill()
		{
			return false;
		}

		/// <summary>
		/// Bosses and monsters carrying an animal always sync. A beKnockedDown animation without
		/// m_isFellDown blocks syncing; otherwise the monster syncs only when it is not idle.
		/// </summary>
		public override bool IsCanSyncPos()
		{
			if(m_isBoss)
			{
				return true;
			}

			if(IsAnimal)
			{
				return true;
			}

			if (!IsFellDown && anim.isBeKnockedDown())
			{
				return false;
			}

			return !anim.IsIdle();
		}

		public override void ToMoveAnim()
		{
			anim.SyncToMove();
		}

		public override void ToIdleAnim()
		{
			anim.SyncToIdle();
		}

		public override bool IsInIdle()
		{
			return anim.IsIdle();
		}

		public override void HardValueHandle(int hardValue, float backDis, Vector3 fellDownDir, float fellDownDis, int fellDownDamage = 10, float fellDownHeight = 0.8f)
		{
			if(isHadDead)
			{
				return;
			}

			// Hits are ignored once the death path has run. While the monster is alive, hits are
			// also dropped while m_isCalculHardValue is false; FellDown clears that flag and Lie
			// sets it again when the monster stands up.
			m_isBeAttacked = false;
			if (IsAlive)
			{
				if (!m_isCalculHardValue)
				{
					return;
				}
				// A positive hard value runs the base handling and HardValueCalculate, and if they
				// leave the monster fallen, all clients are told to fall. A zero or negative value
				// only triggers ToJumping, and only when the monster has not already fallen.
				if (hardValue > 0 && m_isCalculHardValue)
				{
					base.HardValueHandle(hardValue, backDis, fellDownDir, fellDownDis, fellDownDamage, fellDownHeight);
					HardValueCalculate(hardValue, backDis, fellDownDir, fellDownDis, fellDownDamage, fellDownHeight);

					if (m_isFellDown)
					{
						photonView.RPC("RpcMonsterFellDown", RpcTarget.All, fellDownDir, fellDownDis, hardValue, fellDownHeight);
					}
				}
				else
				{
					if (!m_isFellDown)
					{
						ToJumping();
					}
				}
			}
			else
			{
				// A dead monster that can fall and is already in beKnockedDown dies at once.
				// Otherwise it is thrown, and a hard value of 1 or less gives a short fall of 0.4
				// × mass_base. Breakable entities that can break skip the fall.
				if (m_isCanFellDown)
				{
					if (anim.isBeKnockedDown())
					{
						MonsterDie();
					}
					else
					{
						if (hardValue <= 1)
						{
							fellDownDis = 0.4f*mass_base;
						}
                        var breakable = GetComponent<BreakableEntity>();
                        if(breakable == null || breakable.m_isCanBreaken == false)
                        {
                            FellDown(fellDownDir, fellDownDis, hardValue, 0.8f);
                            // RpcTarget.All includes this client, so FellDown runs here twice. The
                            // second call finds m_isFellDown set and only updates height, distance
                            // and direction, changing the height from 0.8 to fellDownHeight.
                            photonView.RPC("RpcMonsterFellDown", RpcTarget.All, fellDownDir, fellDownDis, hardValue, fellDownHeight);
                        }				
					}
				}
				else
				{
					// A monster that can't fall dies in place, with the isDead parameter set to 2.
					anim.SetIntParament("isDead", 2);
					MonsterDie();
				}
			}
		}

		protected override bool IsBeAttackedOrFellDown()
		{
			return anim.isBeAttacked() || m_isFellDown;
		}

		/// <summary>
		/// Handles death the same way as the dead branch of HardValueHandle, except that the local
		/// fall uses fellDownHeight instead of 0.8.
		/// </summary>
		protected override void RpcBeAttackDie(Vector3 fellDownDir, float fellDownDis, int hardValue, float fellDownHeight = 0.8f)
		{
			base.RpcBeAttackDie(fellDownDir, fellDownDis, hardValue, fellDownHeight);

			if (m_isCanFellDown)
			{
				if (anim.isBeKnockedDown())
				{
					MonsterDie();
				}
				else
				{
					if (hardValue <= 1)
					{
						fellDownDis = 0.4f * mass_base;
					}
					var breakable = GetComponent<BreakableEntity>();
					if (breakable == null || breakable.m_isCanBreaken == false)
					{
						FellDown(fellDownDir, fellDownDis, hardValue, fellDownHeight);
						photonView.RPC("RpcMonsterFellDown", RpcTarget.All, fellDownDir, fellDownDis, hardValue, fellDownHeight);
					}					
				}
			}
			else
			{
				anim.SetIntParament("isDead", 2);
				MonsterDie();
			}
		}


		protected override void FellDown(Vector3 fellDownDir, float fellDownDis, int hardValue, float fellDownHeight = 0.8f)
		{
			// Resets the hit count and the per-frame hard value record. The first fall starts the
			// knock-down and blocks hard value handling; a hit during the fall only redirects the
			// flight.
			if (m_isCanFellDown)
			{
				beAttackedTimes = 0;
				frame_hardValuePair.Clear();

				if (!m_isFellDown)
				{
					// 受重之后处理(第一次击退和被击飞的情况)
					base.FellDown(fellDownDir, fellDownDis, hardValue, fellDownHeight);

					m_isCalculHardValue = false;
					m_isFellDown = true;
					isFlyEndInertia = false;
					flyTimer = 0;
					touchWall = false;
					anim.SetIntParament("isDead", 0);
					anim.beKnockedDown();
				}
				else
				{
					// 正在击退过程中被攻击 (并且不为攻击墙壁和其他敌人等弹开掉落)
					flyHeight = fellDownHeight;
					m_flyDis = fellDownDis;
					flyDir = fellDownDir;
				}
			}
			else
			{
				// A monster that can't fall plays the hit animation for the current hit count,
				// with isDead set to 1.
				anim.SetIntParament("isDead", 1);
				anim.beAttackedA(beAttackedTimes);
			}
		}

		[PunRPC]
		protected void RpcMonsterFellDown(Vector3 fellDownDir, float fellDownDis, int hardValue, float fellDownHeight)
		{
			FellDown(fellDownDir, fellDownDis, hardValue, fellDownHeight);
		}

		protected override void LieOnGround()
		{
			base.LieOnGround();
			// Lie waits 0.7 s and then either dies or stands up.
			StartCoroutine(Lie());  
		}

		protected override void DieOnGround()
		{
			base.DieOnGround();
			// Position sync stops before the delayed death.
			IsSyncPos = false;
			StartCoroutine(DieDelay());
		}

		private IEnumerator Lie()
		{
			yield return new WaitForSeconds(0.7f);
			// An isDead value of 1 means alive and 2 means dead. Standing up restores the body's
			// height and re-enables hard value handling.
			anim.SetIntParament("isDead", IsAlive ? 1 : 2);
			if (!IsAlive)
			{
				MonsterDie();
			}
             else
             {
                 Vector3 posi = m_NoumenonTransform.localPosition;
                 posi.y = bodyHeight;
                 m_NoumenonTransform.localPosition = posi;
                 m_isCalculHardValue = true;
             }
		}

		private IEnumerator DieDelay()
		{
			// Bosses keep their animator's isDead value, and their death goes through MonsterDie
			// to BossAI.
			yield return new WaitForSeconds(floatTime);

			if(!m_isBoss)
			{
				anim.SetIntParament("isDead", IsAlive ? 1 : 2);
			}
		
			MonsterDie();
		}

		protected override void BeAttackedByWall(int dir, Vector3 damage_pos)
		{
			// After the base wall handling, every component on this object and its children
			// receives CreatureBeAttacked with the direction; no receiver is required.
			base.BeAttackedByWall(dir, damage_pos);

			// 撞墙的消息广播
			gameObject.BroadcastMessage("CreatureBeAttacked", dir, SendMessageOptions.DontRequireReceiver);
		}
		/// <summary>
		/// 攻击别人
		/// </summary>
		/// <param name="dir"></param>
		public void AttackedOther(int dir, Vector3 damage_pos)
		{
			if(IsAlive == false)
			{
				return;
			}

			if((bool)m_isCanBeAttacked == false)
			{
				return;
			}

			if (isAttackWall)
			{
				return;
			}

			// isAttackWall allows one such hit until it is cleared. The damage uses integer math:
			// a percent of 50 and a damage of 30 give 15.
			isAttackWall = true;
			int otherMonsterDamage = attackByWallDamgePercent * attackByWallDamge / 100;
			DamageCalculate(otherMonsterDamage, dir, false, damage_pos);
			gameObject.BroadcastMessage("CreatureBeAttacked", dir, SendMessageOptions.DontRequireReceiver);			
		}

		public void BeAttackedByFlyingEntity(int damage, Vector3 dir, Vector3 damage_pos)
		{
			if (IsAlive == false)
			{
				return;
			}

			if ((bool)m_isCanBeAttacked == false)
			{
				return;
			}

			// Fallen monsters ignore hits from flying entities.
			if (m_isFellDown)
			{
				return;
			}

			if (isAttackWall)
			{
				return;
			}

			isAttackWall = true;
			int otherMonsterDamage = attackByWallDamgePercent * damage / 100;
			int dmg_dir = dir.x > 0 ? 1 : -1;
			DamageCalculate(otherMonsterDamage, dmg_dir, false, damage_pos);
			// Uses a fixed hard value of 10, a back distance of 0.7 and a fall distance of
			// beAttackedOtherMonsterFlyDis. The damage direction comes from the sign of dir.x, and
			// a dir.x of 0 counts as -1.
			HardValueHandle(10, 0.7f, dir, beAttackedOtherMonsterFlyDis, otherMonsterDamage);
			gameObject.BroadcastMessage("CreatureBeAttacked", dmg_dir, SendMessageOptions.DontRequireReceiver);			
		}

		public override void BeAttacked()
		{
			base.BeAttacked();
			anim.beAttackedA(beAttackedTimes);

		}

		public override bool IsInBeAttackedAnim()
		{
			return anim.IsBeAttacked();
		}

		protected override void KnockBack(float backDis)
		{
			// A monster that can't be knocked back only shakes. Bosses take 70% of the distance,
			// so 2 becomes 1.4.
			if(!m_isCanKonckBack)
			{
				ToShaking();
				return;
			}
			if(m_isBoss)
			{
				backDis *= 0.7f;
			}			
			base.KnockBack(backDis);
		}

		private void MonsterDie()
		{
			// Runs the death path once on this client and tells the other clients. Bats use
			// bat_die, bosses use BossAI.BossDie (nothing happens if that component is missing),
			// and all other monsters use die.
			if(isHadDead)
			{
				return;
			}			 

			isHadDead = true;
			photonView.RPC("RpcMonsterDie", RpcTarget.Others);

			if (GetComponent<AI_Bat>() != null)
			{
				GetComponent<AI_Bat>().bat_die();
			}
			else if (m_isBoss)
			{
				if (GetComponent<BossAI>() != null)
				{
					GetComponent<BossAI>().BossDie();
				}
			}
			else
			{
				die();
			}
		}

		[PunRPC]
		protected void RpcMonsterDie()
		{
			// Mirrors MonsterDie on receiving clients. isHadDead blocks a second run if this
			// client has already run the death path locally.
			if (isHadDead)
			{
				return;
			}

			isHadDead = true;

			if (GetComponent<AI_Bat>() != null)
			{
				GetComponent<AI_Bat>().bat_die();
			}
			else if (m_isBoss)
			{
				if (GetComponent<BossAI>() != null)
				{
					GetComponent<BossAI>().BossDie();
				}
			}
			else
			{
				die();
			}
		}

		public void DoAttack(string action_name, bool isIgnoreProtect = false)
		{
			// Only the owner sends the attack, and RpcTarget.All makes every client, this one
			// included, fill in the damage object.
			if (IsOwner)
			{
				photonView.RPC("RpcDoAttack", RpcTarget.All, action_name, isIgnoreProtect);
			}
		}

		[PunRPC]
		public void RpcDoAttack(string action_name, bool isIgnoreProtect = false)
		{
			if (damageObject == null)
			{
				return;
			}

			MonsterStatePun entityStatePun = (MonsterStatePun)entity_state;

			DamageInfo damage_info = damageObject.GetComponent<DamageInfo>();
			damage_info.action_name = action_name;
			MonsterData.ActionData action_data = GetActionDataByAction(action_name);
			// Damage is attack × the action's damage_factor × attack_damage_factor, truncated, so
			// 40 × 1.5 × 1.0 gives 60.
			damage_info.damage = (int)(propertiesInspector.attack * action_data.damage_factor * attack_damage_factor);
			damage_info.attacker_team_type = m_teamType;
			damage_info.critical = propertiesInspector.critical;

			damage_info.hard_value = action_data.hardValue;
			damage_info.back_dis = action_data.back_dis;
			damage_info.fell_dowm_dis = action_data.fell_down_dis;
			damage_info.damage_width = action_data.damage_width;
			damage_info.fell_down_height = action_data.fell_down_height;
			damage_info.isEffectMoreThanOnce = action_data.isEffectMoreThanOnce;
			damage_info.isForceAttack = false;
			damage_info.isIgnoreProtect = isIgnoreProtect;
			// An empty attack_effect leaves the previous effect on the damage object.
			if (!action_data.attack_effect.Equals(""))
			{
				damage_info.attack_effect = action_data.attack_effect;
			}
		}

		/// <summary>
		/// Searches the list by action name. An unknown name adds a new default ActionData to
		/// m_attackData, so later calls with that name return the same object.
		/// </summary>
		public MonsterData.ActionData GetActionDataByAction(string action_name)
		{
			for (int i = 0; i < m_attackData.Count; ++i)
			{
				if (m_attackData[i].action.Equals(action_name))
				{
					return m_attackData[i];
				}
			}

			MonsterData.ActionData action_data = new MonsterData.ActionData();
			action_data.action = action_name;
			m_attackData.Add(action_data);
			return action_data;
		}

		public void SetActionDatas(List<MonsterData.ActionData> datas)
		{
			// Replaces the list reference, so later lookups and unknown-name additions go to the
			// caller's list.
			m_attackData = datas;
		}

		public void BornSmoke(Vector3 pos)
		{
			// The spawn helpers share one pattern: only the owner sends, and the RPC runs on every
			// client, so each client spawns its own copy.
			if (!IsOwner)
			{
				return;
			}

			photonView.RPC("RpcBornSmoke", RpcTarget.All, pos);
		}

		[PunRPC]
		protected void RpcBornSmoke(Vector3 pos)
		{
			if(null == ddSystem)
			{
				return;
			}

			// The effect is created at this monster's local position and then moved to pos.
			GameObject bomb = ddSystem.effectsMgr.getEffectByName("runningEffect", transform.localPosition, 5);
			bomb.transform.localPosition = pos;
		}

		public void BornSmallStone(Vector3 pos, int count, float stone_speed)
		{
			if (!IsOwner)
			{
				return;
			}

			photonView.RPC("RpcBornSmallStone", RpcTarget.All, pos, count, stone_speed);
		}

		[PunRPC]
		protected void RpcBornSmallStone(Vector3 pos, int count, float stone_speed)
		{
			// Spawns count stones, each set up with stone_speed, under the stage's temporary
			// objects layer.
			for (int i = 0; i < count; ++i)
			{
				GameObject bomb = ddSystem.effectsMgr.getEffectByName("smallStoneEffect");
				SmallStoneEffect smallStone = bomb.GetComponent<SmallStoneEffect>();
				smallStone.SetupStone(stone_speed);
				bomb.transform.localPosition = pos;
				bomb.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
			}
		}

		public void BornSummonEffect(Vector3 pos)
		{
			if (!IsOwner)
			{
				return;
			}

			photonView.RPC("RpcBornSummonEffect", RpcTarget.All, pos);
		}

		[PunRPC]
		protected void RpcBornSummonEffect(Vector3 pos)
		{
			GameObject bomb = ddSystem.effectsMgr.getEffectByName("summon_effect");
			bomb.transform.position = pos;
		}

		public void BornExplosion(string explosion_name, Vector3 pos, int damage = -1)
		{
			if (!IsOwner)
			{
				return;
			}

			// A damage of -1 means the explosion uses the current damage on this monster's damage
			// object.
			if (-1 == damage)
			{
				damage = damageObject.GetComponent<DamageInfo>().damage;
			}

			photonView.RPC("RpcBornExplosion", RpcTarget.All, explosion_name, pos, damage);
		}

		[PunRPC]
		protected void RpcBornExplosion(string explosion_name, Vector3 pos, int damage)
		{
			GameObject bomb = ddSystem.effectsMgr.getEffectByName(explosion_name);
			bomb.transform.position = pos;
			// The explosion's damage object takes the sent damage and the tag of this monster's
			// damage object.
			DamageInfo damage_obj = bomb.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			DamageInfo master_damage_obj = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			damage_obj.damage = damage;
			damage_obj.tag = master_damage_obj.tag;
		}

		public void BornEffect(string effectName, Vector3 position, int damage = 0, int dir = 0)
		{
			if (!IsOwner)
			{
				return;
			}

			// Sent through CallRpcByViewID with this view's ID instead of as a PunRPC.
			DDSystem.FuncRpcEffect pParam = new DDSystem.FuncRpcEffect(RpcBornEffect);
            ddSystem.CallRpcByViewID(RpcTarget.All, pParam, photonView.ViewID, effectName, position, dir, damage);
        }

		// 不使用 PunRPC，通过CallRpcByViewID进行间接调用
		protected void RpcBornEffect(string effectName, Vector3 position, int dir, int damage)
		{
			if(null == ddSystem)
			{
				return;
			}

			GameObject bomb = ddSystem.effectsMgr.getEffectByName(effectName);
			bomb.transform.position = position;

			// A dir of 0 uses the monster's facing. The sign of the x scale is set from the
			// direction, while its size is kept.
			int band_dir = dir == 0 ? getDir() : dir;
			bomb.transform.SetLocalScaleX(band_dir * Mathf.Abs(bomb.transform.localScale.x));
			// Damage and tag are set only when the damage is positive.
			if (damage > 0)
			{
				DamageInfo damageInfo = bomb.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
				DamageInfo master_damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

				if (damageInfo != null)
				{
					damageInfo.damage = damage;

					if (master_damageInfo != null)
					{
						damageInfo.tag = master_damageInfo.tag;
					}
				}
			}
		}

        public void BornCreature(string componentName, string prefabColumnName, Vector2 position, int damage = 0, int dir = 0)
		{
			if (!IsOwner)
			{
				return;
			}

			DDSystem.FuncRpcCreature pFuncRpc = new DDSystem.FuncRpcCreature(RpcBornCreature);
            ddSystem.CallRpcByViewID(RpcTarget.All, pFuncRpc, photonView.ViewID, componentName, prefabColumnName, position, dir, damage);
		}

		// 不使用 PunRPC，通过CallRpcByViewID进行间接调用
		protected void RpcBornCreature(string componentName, string prefabColumnName, Vector2 position, int dir, int damage)
		{
			if(null == ddSystem)
			{
				return;
			}

			// Looks up a component on this object by type name and reads the GameObject prefab
			// from its field named prefabColumnName through reflection. If either is missing, the
			// call ends.
			Component comp = GetComponent(componentName);
			if (comp == null)
			{
				return;
			}

			FieldInfo field = comp.GetType().GetField(prefabColumnName);
			if (field == null)
			{
				return;
			}

			GameObject comp_obj = GameObject.Instantiate((GameObject)field.GetValue(comp));
			comp_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
			comp_obj.transform.position = position;
			int band_dir = dir == 0 ? getDir() : dir;
			comp_obj.transform.SetLocalScaleX(band_dir * Mathf.Abs(comp_obj.transform.localScale.x));

			// Damage is always set, even when it is 0. The creature plays activate with a 0.25 s
			// blend only if its animator has that state.
			DamageInfo damageInfo = comp_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			if (damageInfo != null)
			{
				damageInfo.damage = damage;
			}

			Animator animator = comp_obj.GetComponent<Animator>();
			if (animator.HasState(0, Animator.StringToHash("Base Layer.activate")))
			{
				animator.CrossFade("activate", 0.25f);
			}
		}

		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);

			// Saves the animator state, so RestoreState can resume the same clip at the same
			// point.
			saveDict.SetAttribute("animFullPathHash", anim.cur_stateInfo.fullPathHash);
			saveDict.SetAttribute("normalizedTime", anim.cur_stateInfo.normalizedTime);
			saveDict.SetAttribute("loop", anim.cur_stateInfo.loop);

			if (mv != null)
				mv.SetSaveState(saveDict);

			for (int attackDataIndex = 0; attackDataIndex < m_attackData.Count; ++attackDataIndex)
			{
				var readActionData = m_attackData[attackDataIndex];
				TorritroStateComponent actionDataComponent;
				// Each attack entry gets its own component keyed by its index, such as
				// 0m_attackData and 1m_attackData.
				saveDict.CreateOrGetStateComponent($"{attackDataIndex}m_attackData", out actionDataComponent);
				readActionData.SetSaveState(actionDataComponent);
			}

			saveDict.SetAttribute("isSetToMonsterLayer", isSetToMonsterLayer);
			saveDict.SetAttribute("isInitData", isInitData);
			saveDict.SetAttribute("m_isCanFellDown", m_isCanFellDown);
			saveDict.SetAttribute("m_isCanKonckBack", m_isCanKonckBack);
			saveDict.SetAttribute("m_isDropThings", m_isDropThings);
			saveDict.SetAttribute("m_dropSoulNum", m_dropSoulNum);
			saveDict.SetAttribute("m_dropSoulProb", m_dropSoulProb);
			saveDict.SetAttribute("m_dropBigSoulNum", m_dropBigSoulNum);
			saveDict.SetAttribute("m_isFlyingCreature", m_isFlyingCreature);
			saveDict.SetAttribute("isDropSoul", isDropSoul);
			saveDict.SetAttribute("isUnLockItem", isUnLockItem);
			saveDict.SetAttribute("isReturnUnlock", isReturnUnlock);
			if (monsterData)
				monsterData.SetSaveState(saveDict);
			saveDict.SetAttribute("isDie", isDie);
			saveDict.SetAttribute("idle_dead_time", idle_dead_time);
			saveDict.SetAttribute("_isAnimal", _isAnimal);
			saveDict.SetAttribute("beAttackedOtherMonsterFlyDis", beAttackedOtherMonsterFlyDis);
			saveDict.SetAttribute("isHadDead", isHadDead);
		}

		public override void PreRestoreState(TorritroStateObjectRestore saveDict)
		{
			base.PreRestoreState(saveDict);

			// mv is recreated before its state is read.
			mv = new MonsterValue();
			mv.PreRestoreState(saveDict);
			monsterData.PreRestoreState(saveDict);
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);

			if (anim)
			{
				int animFullPathHash = 0;
				float normalizedTime = 0;
				bool loop = false;

				saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
				saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
				saveDict.TryGetAttribute("loop", out loop);

				// Times past 1 play at the end of the clip, even when the clip loops. Looped times
				// up to 1 are wrapped with % 1, so a time of exactly 1 starts at 0.
				if (normalizedTime > 1.0f)
				{
					anim.animator.Play(animFullPathHash, 0, 1.00f);
				}
				else
				{
					if (loop)
					{
						normalizedTime = normalizedTime % 1;
					}
					anim.animator.Play(animFullPathHash, 0, normalizedTime);
				}
			}

			mv.RestoreState(saveDict);

			saveDict.TryGetAttribute("isSetToMonsterLayer", out isSetToMonsterLayer);
			saveDict.TryGetAttribute("isInitData", out isInitData);
			saveDict.TryGetAttribute("m_isCanFellDown", out m_isCanFellDown);
			saveDict.TryGetAttribute("m_isCanKonckBack", out m_isCanKonckBack);
			saveDict.TryGetAttribute("m_isDropThings", out m_isDropThings);
			saveDict.TryGetAttribute("m_dropSoulNum", out m_dropSoulNum);
			saveDict.TryGetAttribute("m_dropSoulProb", out m_dropSoulProb);
			saveDict.TryGetAttribute("m_dropBigSoulNum", out m_dropBigSoulNum);
			saveDict.TryGetAttribute("m_isFlyingCreature", out m_isFlyingCreature);
			saveDict.TryGetAttribute("isDropSoul", out isDropSoul);
			saveDict.TryGetAttribute("isUnLockItem", out isUnLockItem);
			saveDict.TryGetAttribute("isReturnUnlock", out isReturnUnlock);
			monsterData.RestoreState(saveDict);
			saveDict.TryGetAttribute("isDie", out isDie);
			saveDict.TryGetAttribute("idle_dead_time", out idle_dead_time);
			saveDict.TryGetAttribute("_isAnimal", out _isAnimal);
			saveDict.TryGetAttribute("beAttackedOtherMonsterFlyDis", out beAttackedOtherMonsterFlyDis);
			saveDict.TryGetAttribute("isHadDead", out isHadDead);

			// FellDown sets isDead to 0 when a knock-down starts, so a restored value of 0
			// restarts the Lie sequence through LieOnGround.
			if(m_Animator.GetInteger("isDead") == 0)
            {
				LieOnGround();
            }
		}

	}
}

/*
 * Implements a networked treasure chest. Opening it on any client plays the open animation,
 * records the chest as opened in the stage profile and, on the master client only, rolls a seeded
 * list of drops that Update then spawns one by one. OpenChest applies per-player boosts and then
 * starts dropThings. dropThings calls ChangeItemNum to scale counts by difficulty and daily tasks,
 * rolls each category against its percent field, and tops up silver and golden chests with extras.
 * The opened flag is just the inverse of the inherited isCanInteraction, and the transform name
 * doubles as the profile key. A fall RPC can move the chest and make it openable again.
 */
using Photon.Pun;
using OPS.Obfuscator.Attribute;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	using System;
	public class Chest : SceneItem
	{
		/// <summary>
		/// Called from IsCanInteractionChange; once the chest counts as opened, the animator blends
		/// to the opened state over 0.1 s.
		/// </summary>
		private void PCC_isCanInteraction_change()
		{
			if (isOpened)
			{
				animator.CrossFade("opened", 0.1f);
			}
		}
		/// <summary>
		/// OpenChest saves false under this chest's name, so a false state read from a loaded
		/// profile means the chest was already opened; a true state leaves it closed.
		/// </summary>
		public void ReadIsHadOpenStateOnProfile()
		{
			if (GameSettingMgr.singleton.isLoadProfile && !ddSystem.profileMgr.profileHolder.GetCurStageChestState(gameObject.transform.name))
			{
				isOpened = true;
				animator.CrossFade("opened", 0.1f);
			}
		}
		/// <summary>
		/// There is no separate opened field: setting isOpened true makes the chest
		/// non-interactable, and setting it false makes it interactable again.
		/// </summary>
		protected bool isOpened
		{
			get
			{
				return !this.isCanInteraction;
			}
			set
			{
				this.isCanInteraction = !value;
			}
		}
		protected override void Start()
		{
			base.Start();
			// A chest placed without a parent is moved under the current stage's other layer; with
			// no active stage it stays at the root.
			if (null == gameObject.transform.parent)
			{
				if (ddSystem.stageCtrl.cur_stage != null)
				{
					gameObject.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
				}
			}
			if (isNeedResetName)
            {
				// The name becomes name_sibling_level_stage, for example chest_3_2_1. It is the
				// key for the profile lookup below and for SetCurStageChest, so two chests with
				// the same name would share one saved state.
				gameObject.transform.name = name + "_" + transform.GetSiblingIndex().ToString() + "_" + ddSystem.stageCtrl.level.ToString() + "_" + ddSystem.stageCtrl.stageIndex.ToString();
				// Per-chest seed that dropThings passes to Random.InitState, so the drop rolls
				// repeat for a given seed; the int overload excludes its upper bound.
				random_seed = UnityEngine.Random.Range(-2147483647, 2147483646);
				UnityEngine.Random.Range(0, 10);
			}
            // Expects a child named chest_collide that carries a SceneItemCollideDetector;
            // IsCanInteraction and SetDetectable use it.
            chest_detector = transform.Find("chest_collide").GetComponent<SceneItemCollideDetector>();
			animator = GetComponent<Animator>();
			// Created here, before any drop can be rolled; dropThings and UpdateDropThings both
			// use this list.
			item_list = new List<Item>();
			if (GameSettingMgr.singleton.isLoadProfile && !ddSystem.profileMgr.profileHolder.GetCurStageChestState(gameObject.transform.name))
			{
				isOpened = true;
				animator.CrossFade("opened", 0.1f);
			}
			// Nightmare lowers the percent chances. With the field defaults, basic drops go from
			// 90 to 85 and common passive props from 40 to 37.
			if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
			{
				basic_item_drop_prob -= 5;
				drop_potion_prob -= 3;
				drop_passive_common_prob -= 3;
			}
            // PVP
			if (ddSystem.pvpMgr.getIsPVPMode && !gameObject.transform.name.Contains("christmasTree"))
			{
				// In PVP, each chest except those whose name contains christmasTree is moved by a
				// delayed coroutine; the name test runs after renaming.
				StartCoroutine(toOtherLayerDelay());
			}
		}
		protected override void IsCanInteractionChange()
		{
			base.IsCanInteractionChange();
			PCC_isCanInteraction_change();
		}
		protected override void Update()
		{
			base.Update();
			if (isDropThings)
			{
				UpdateDropThings();
			}
		}
		/// <summary>
		/// playerId is the PhotonView id of the interacting hero and is passed straight to
		/// OpenChest.
		/// </summary>
		public override void Interaction(int playerId)
		{
			base.Interaction(playerId);
			OpenChest(playerId);
		}
		/// <summary>
		/// Interactable only while unopened and, if the chest_collide detector exists, only while
		/// that detector is enabled; OpenChest, SetDetectable and DelayShow toggle it.
		/// </summary>
		public override bool IsCanInteraction()
		{
			if (chest_detector == null)
				return !isOpened;
			return (chest_detector.enabled && !isOpened);
		}
		/// <summary>
		/// The order of steps matters. The genius and golden-bowl boosts change the fields before
		/// dropThings reads them. isOpened is set only after StartCoroutine, because the coroutine
		/// runs synchronously up to its first yield and would stop at its own isOpened check if the
		/// flag were already true.
		/// </summary>
		public virtual void OpenChest(int playerId)
		{
			if (isOpened == false)
			{
				bool isPvp = ddSystem.pvpMgr.getIsPVPMode;
				if (ddSystem.gameDataMgr.IsHadFortuneGenius() && !isPvp)
				{
					TreatureGenius();
				}

				animator.CrossFade("open", 0.1f);				
				PhotonView playerView = PhotonView.Find(playerId);
				Hero hero = playerView.GetComponent<Hero>();
				//金碗效果
				if (hero.isHadWeathltyPotion)
				{
					// The golden bowl doubles coins before ChangeItemNum scales them. For example,
					// 4 coins become 8; at difficulty 3 they gain ceil(8*0.33)=3 twice, giving 14
					// before the regular-chest cut of 3.
					coin_num *= 2;
				}
				// Disabling the detector at once makes IsCanInteraction false even before isOpened
				// is set below.
				GetComponentInChildren<SceneItemCollideDetector>().enabled = false;
				if (!isPvp)
				{
					// The achievement RPC goes to all clients, so every player's counters rise; it
					// is never sent in PVP.
					base.photonView.RPC("RpcAchievementForChest", RpcTarget.All);

				}
				// Writes false under the renamed key; Start and ReadIsHadOpenStateOnProfile read
				// the same key back.
				ddSystem.profileMgr.profileHolder.SetCurStageChest(transform.name, false);
				StartCoroutine(dropThings());

				isOpened = true;				
			}
		}
		/// <summary>
		/// Runs on each client and adds one to both chest achievements in that client's prefs.
		/// </summary>
		[PunRPC]
		protected void RpcAchievementForChest()
		{
			ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Smell_of_Treasure, 1);
			ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Cornucopia, 1);
		}
		/// <summary>
		/// Adjusts drop counts before rolling, in PVE only. Supplies and coins grow by ceil(33%)
		/// per difficulty step above 1: for example, 4 supplies at difficulty 3 gain ceil(1.32)=2
		/// twice and become 8. Wooden, silver and golden chests at difficulty 3 or more then lose 3
		/// supplies (and 3 coins if coins drop) and return early, which skips the prop bonuses and
		/// the daily-task rules. A count pushed below zero makes its drop loop run zero times.
		/// </summary>
		protected void ChangeItemNum()
		{
			if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
			{
				return;
			}
			if (supply_num > 0)
			{
				int bonus = (int)(Mathf.Ceil((float)supply_num * 0.33f));
				supply_num += bonus * (DDSystem.GameDifficulty - 1);
			}
			if (coin_num > 0 && isDropCoin)
			{
				int bonus = (int)(Mathf.Ceil((float)coin_num * 0.33f));
				coin_num += bonus * (DDSystem.GameDifficulty - 1);
			}
			// 如果是常规宝箱道具降低 3 个（且不掉落持续性装备）
			if (chestType == ChestType.Wooden || chestType == ChestType.Silver || chestType == ChestType.Golden)
			{
				if (DDSystem.GameDifficulty >= 3)
				{
					supply_num -= 3;
					if (isDropCoin)
					{
						coin_num -= 3;
					}
					return;
				}
			}

			// 根据游戏难度增加道具
			if (DDSystem.GameDifficulty >= 4)
			{
				// Only chest types other than wooden, silver and golden reach this tier, because
				// those returned above. Only categories already above zero are boosted, with +2 or
				// +1 on a 50% roll for common and active props.
				if (common_props_num > 0)
				{
					if (UnityEngine.Random.Range(0, 100) < 50)
					{
						common_props_num += 2;
					}
					else
					{
						common_props_num += 1;
					}
				}
				if (potion_num > 0)
				{
					potion_num += 1;
				}
				if (active_props_num > 0)
				{
					if (UnityEngine.Random.Range(0, 100) < 50)
					{
						active_props_num += 2;
					}
					else
					{
						active_props_num += 1;
					}
				}
				if (treasure_props_num > 0)
				{
					treasure_props_num += 1;
				}
				if (equip_num > 0)
				{
					equip_num += 1;
				}
			}
			else if (DDSystem.GameDifficulty >= 3)
			{
				// Difficulty 3 adds one common prop and one active prop for certain, and one
				// potion, treasure prop or equipment each on its own 50% roll.
				if (common_props_num > 0)
				{
					common_props_num += 1;
				}
				if (potion_num > 0 && UnityEngine.Random.Range(0, 100) < 50)
				{
					potion_num += 1;
				}
				if (active_props_num > 0)
				{
					active_props_num += 1;
				}
				if (treasure_props_num > 0 && UnityEngine.Random.Range(0, 100) < 50)
				{
					treasure_props_num += 1;
				}
				if (equip_num > 0 && UnityEngine.Random.Range(0, 100) < 50)
				{
					equip_num += 1;
				}
			}
			else if (DDSystem.GameDifficulty >= 2)
			{
				// Difficulty 2 uses lower odds: 50% for common and active props, 20% for potions,
				// treasure props and equipment.
				if (common_props_num > 0 && UnityEngine.Random.Range(0, 100) < 50)
				{
					common_props_num += 1;
				}
				if (potion_num > 0 && UnityEngine.Random.Range(0, 100) < 20)
				{
					potion_num += 1;
				}
				if (active_props_num > 0 && UnityEngine.Random.Range(0, 100) < 50)
				{
					active_props_num += 1;
				}
				if (treasure_props_num > 0 && UnityEngine.Random.Range(0, 100) < 20)
				{
					treasure_props_num += 1;
				}
				if (equip_num > 0 && UnityEngine.Random.Range(0, 100) < 20)
				{
					equip_num += 1;
				}
			}
			// Foison turns potions and active props into supplies; for example, 2 supplies, 1
			// potion and 1 active prop become 4 supplies.
			if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Foison))
			{
				supply_num += active_props_num;
				supply_num += potion_num;
				active_props_num = 0;
				potion_num = 0;
				Debug.LogWarning("DailyTaskType.Foison  don't drop Active Props and Potion");
			}
			// Either task removes all treasure props from this chest's drop.
			if ((DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.DinosaurMaster)) || (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.ElfsKing)))
			{
				Debug.LogWarning("DailyTaskType.DinosaurMaster , DailyTaskType.ElfsKing  don't drop Treasure Props");
				treasure_props_num = 0;
			}
			// Runs after Foison, so converted supplies are halved again. Half the supplies,
			// rounded down, become active props: 5 supplies give 2 active props and leave 0
			// supplies.
			if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.IamVampair))
            {
				Debug.LogWarning("DailyTaskType.IamVampair   don't drop supply");
				active_props_num += Mathf.FloorToInt(supply_num/2);
				supply_num = 0;
			}
		}

            /// <summary>
            /// Fills item_list on the master client only, so only that client later spawns from it.
            /// Each category loops its count, and each pass keeps an item when Random.Range(0,100)
            /// is below the category's percent field. The yields between categories spread the work
            /// over several frames.
            /// </summary>
            [DoNotRename]
		private IEnumerator dropThings()
		{
			// 如果不是KEY PLAYER，直接退出。
			if (PhotonNetwork.IsMasterClient == false)
			{
				yield break;
			}
			// 如果宝箱已经开过，直接退出。
			if (isOpened)
			{
				yield break;
			}
			// Counts are adjusted here, once per opening, so the boosts from OpenChest are scaled
			// as well.
			ChangeItemNum();
			// The first drop comes 0.4 s after spawning starts; later drops use random gaps of
			// 0.05 to 0.2 s.
			this.drop_timer = 0.4f;
			// The global generator state is saved here and restored at the end, so the seeded
			// rolls for this chest do not replace it.
			var randState = UnityEngine.Random.state;
			UnityEngine.Random.InitState(random_seed);
			bool isPVPMode = ddSystem.pvpMgr.getIsPVPMode;
			int i = 0;
			while (i < supply_num)
			{
				if (UnityEngine.Random.Range(0, 100) < this.basic_item_drop_prob)
				{
					Supply supply;
					if (!isPVPMode)
					{
						// 从随机池随机掉出物品
						supply = ddSystem.supplyMgr.getSupplyColneByRandom();
					}
					else
					{
						supply = ddSystem.pvpMgr.pvpMode.getSupplyColneByRandom();
					}

					item_list.Add(supply);
				}
				i++;
			}
			yield return null;
			for (int j = 0; j < coin_num; j++)
			{
				if (UnityEngine.Random.Range(0, 100) < this.basic_item_drop_prob)
				{
					Coin coin;
					if (!isPVPMode)
					{
                        // 从随机池随机掉出物品
                        
						coin = ddSystem.coinMgr.getCoinCloneByRandomProb();
					}
					else
					{
						coin = ddSystem.pvpMgr.pvpMode.GetCoinCloneByRandom();
					}
					item_list.Add(coin);
				}
			}
			yield return null;
			i = 0;
			while (i < potion_num)
			{
				if (UnityEngine.Random.Range(0, 100) < this.drop_potion_prob)
				{
					Potion potion;
					if (!isPVPMode)
					{
                        // 从随机池随机掉出物品
                        
						potion = ddSystem.potionMgr.GetAllPotionByRandom();
					}
					else
					{
						potion = ddSystem.pvpMgr.pvpMode.GetPotionByRandom();
					}

					item_list.Add(potion);
				}
				i++;
			}
			yield return null;
			for (i = 0; i < common_props_num; i++)
			{
				if (UnityEngine.Random.Range(0, 100) < this.drop_passive_common_prob)
				{
					Props props;
					if (!isPVPMode)
					{
                        // 从随机池随机掉出物品，选择道具的时候需要增加一个筛选，
                        // 传入一个数组，里面是默认的出现条件
                        // 再掉落的时候检测一下条件是不是符合，不符合随机一个角色的默认出现条件
                        
						props = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Common,appear_condition);
					}
					else
					{
						props = ddSystem.pvpMgr.pvpMode.GetPassPropsByConditonRandom(Props.PassiveType.Common);
					}

					item_list.Add(props);
				}
			}
			yield return null;
			for (i = 0; i < treasure_props_num; i++)
			{
				if (UnityEngine.Random.Range(0, 100) < this.drop_passive_treasure_prob)
				{
					Props props;
					if (!isPVPMode)
					{
                        // 从随机池随机掉出物品，选择道具的时候需要增加一个筛选，
                        // 传入一个数组，里面是默认的出现条件
                        // 再掉落的时候检测一下条件是不是符合，不符合随机一个角色的默认出现条件
                        
						props = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Treasure,appear_condition);
					}
					else
					{
						props = ddSystem.pvpMgr.pvpMode.GetPassPropsByConditonRandom(Props.PassiveType.Treasure);
					}

					// A null treasure prop is not added to the list.
					if (null != props)
					{
						item_list.Add(props);
					}
				}
			}
			yield return null;
			for (i = 0; i < equip_num; i++)
			{
				if (UnityEngine.Random.Range(0, 100) < this.drop_equip_prob)
				{
					Equipment equip = null;
					if (!isPVPMode)
					{
						// The equipment tier depends on chest type. Wooden is 50/50 last or
						// current stage level, silver is 30% current and 70% next, golden is 50/50
						// current or next, and any other type uses appear_condition.
						if (chestType == ChestType.Wooden)
                        {
							if (UnityEngine.Random.Range(0,100) < 50)
                            {
								equip = ddSystem.equipMgr.GetEquipmentByConditionRandom(ConditionLevel.LastStageLevel);
                            }
							else
                            {
								equip = ddSystem.equipMgr.GetEquipmentByConditionRandom(ConditionLevel.CurStageLevel);
							}
						}
                        else if (chestType == ChestType.Silver)
                        {
							if (UnityEngine.Random.Range(0, 100) < 30)
							{
								equip = ddSystem.equipMgr.GetEquipmentByConditionRandom(ConditionLevel.CurStageLevel);
							}
							else
							{
								equip = ddSystem.equipMgr.GetEquipmentByConditionRandom(ConditionLevel.NextStageLevel);
							}
						}
                        else if (chestType == ChestType.Golden)
                        {
							if (UnityEngine.Random.Range(0, 100) < 50)
							{
								equip = ddSystem.equipMgr.GetEquipmentByConditionRandom(ConditionLevel.CurStageLevel);
							}
							else
							{
								equip = ddSystem.equipMgr.GetEquipmentByConditionRandom(ConditionLevel.NextStageLevel);
							}
						}
                        else
                        {
							equip = ddSystem.equipMgr.GetEquipmentByConditionRandom(appear_condition);
						}
					}
					else
					{
						equip = ddSystem.pvpMgr.pvpMode.GetEquipmentByConditionRandom();
					}

					item_list.Add(equip);
				}
			}
			yield return null;
			// Each successful roll adds a whole list of active props, so one roll can give several
			// items. The KnivesParty task replaces that list with daggers, even in PVP.
			for (int k = 0; k < this.active_props_num; k++)
			{
				if (UnityEngine.Random.Range(0, 100) < this.drop_active_prob)
				{
					List<Props> active_props_list = new List<Props>();
					if (!isPVPMode)
					{
						active_props_list = ddSystem.propsMgr.GetActivePropsByRandom();
					}
					else
					{
						active_props_list = ddSystem.pvpMgr.pvpMode.GetActivePropsByRandom();
					}

					if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.KnivesParty))
					{
						active_props_list = ddSystem.propsMgr.GetActivedPropsByType(Props.ActiveCategory.Dagger);
					}

                    for (int i2 = 0; i2 < active_props_list.Count; i2++)
					{
						item_list.Add(active_props_list[i2]);
					}
				}
			}

			yield return null;
			// 如果没有任何物品被掉出，则产生一个补给
			if (item_list.Count == 0)
			{
				// The list is never left empty; if nothing was rolled, one supply drops.
				Supply supply;
				if (!isPVPMode)
				{
					supply = ddSystem.supplyMgr.getSupplyColneByRandom();
				}
				else
				{
					supply = ddSystem.pvpMgr.pvpMode.getSupplyColneByRandom();
				}
				item_list.Add(supply);
			}

			// Silver, golden and great golden chests with fewer than 3, 5 and 6 items get one
			// supply and one coin, once. For example, a silver chest with 1 item ends with 3, and
			// a golden chest with 1 item ends with 3, still under 5.
			if (chestType == ChestType.Wooden)
			{
				// Nothing to do.
			}
			else if (chestType == ChestType.Silver)
			{
				if (item_list.Count < 3)
				{
					Supply supply;
					if (!isPVPMode)
					{
						supply = ddSystem.supplyMgr.getSupplyColneByRandom();
					}
					else
					{
						supply = ddSystem.pvpMgr.pvpMode.getSupplyColneByRandom();
					}
					item_list.Add(supply);
					Coin coin;
					if (!isPVPMode)
					{
						coin = ddSystem.coinMgr.getCoinCloneByRandom();
					}
					else
					{
						coin = ddSystem.pvpMgr.pvpMode.GetCoinCloneByRandom();
					}
					item_list.Add(coin);
				}
			}
			else if (chestType == ChestType.Golden)
			{
				if (item_list.Count < 5)
				{
					Supply supply;
					if (!isPVPMode)
					{
						supply = ddSystem.supplyMgr.getSupplyColneByRandom();
					}
					else
					{
						supply = ddSystem.pvpMgr.pvpMode.getSupplyColneByRandom();
					}
					item_list.Add(supply);
					Coin coin;
					if (!isPVPMode)
					{
						coin = ddSystem.coinMgr.getCoinCloneByRandom();
					}
					else
					{
						coin = ddSystem.pvpMgr.pvpMode.GetCoinCloneByRandom();
					}
					item_list.Add(coin);
				}
			}
			else if (chestType == ChestType.Great_Golden && item_list.Count < 6)
			{
				Supply supply;
				if (!isPVPMode)
				{
					supply = ddSystem.supplyMgr.getSupplyColneByRandom();
				}
				else
				{
					supply = ddSystem.pvpMgr.pvpMode.getSupplyColneByRandom();
				}
				item_list.Add(supply);
				Coin coin;
				if (!isPVPMode)
				{
					coin = ddSystem.coinMgr.getCoinCloneByRandom();
				}
				else
				{
					coin = ddSystem.pvpMgr.pvpMode.GetCoinCloneByRandom();
				}
				item_list.Add(coin);
			}
			// Update starts spawning only after this flag is set, so no item is taken from the
			// list while the yields above are still filling it.
			this.isDropThings = true;

			UnityEngine.Random.state = randState;
			yield break;
		}

		/// <summary>
		/// Spawns one pending item, picked at random, each time drop_timer runs out, and clears
		/// isDropThings once the list is empty. Items start at the chest and are thrown into the
		/// lower half-plane: angles from -180 to -1 degrees, distances from 2.5 to 6, cut to 70%
		/// between -60 and -120 degrees. For example, -90 degrees with distance 5 becomes 3.5, so x
		/// is about 0 and y is -3.5.
		/// </summary>
		private void UpdateDropThings()
		{
			if (item_list.Count == 0)
			{
				this.isDropThings = false;
				return;
			}
			// 按指定时间生成道具
			this.drop_timer -= Time.deltaTime;
			if (this.drop_timer < 0f)
			{
				this.drop_timer = UnityEngine.Random.Range(0.05f, 0.2f);
				// 随机选取一个待掉落的物品
				int dropIndex = UnityEngine.Random.Range(0, this.item_list.Count);
				Item item = item_list[dropIndex];
				if (null == item)
				{
					return;
				}

				item.gameObject.SetActive(true);
                // 设置物品的位置
				item.ResetSyncPosTimer = 2f;
				DropEntity dropEntity = item.GetComponent<DropEntity>();
				item.transform.localPosition = this.transform.position;
				int angle = UnityEngine.Random.Range(-180, 0);
				float distance = UnityEngine.Random.Range(2.5f, 6f);
				// 60 ~ 120度的情况下降低掉落的距离。
				if (angle < -60 && angle > -120)
				{
					distance *= 0.7f;
				}
				float x = Mathf.Cos((float)angle * Mathf.Deg2Rad) * distance;
				float y = Mathf.Sin((float)angle * Mathf.Deg2Rad) * distance;
				// 将阴影碰撞体打开
				item.transform.Find("shadow").GetComponent<BoxCollider2D>().enabled = true;
				// 将这个道具从待生成列表中移除
				this.item_list.Remove(item);
				// 进行初始化速度和方向
				dropEntity.Drop(x, y, this.transform.position);
			}
		}

        /// <summary>
        /// Spawns 25 ground effects scattered from -1.5 to 1.5 in x and from -0.8 to 0.2 in y
        /// around the chest's local position, then shakes the camera and calls ShakeJoystick with
        /// 0.3.
        /// </summary>
        [DoNotRename]
		private void FallToGround()
		{
			for (int i = 0; i < 25; i++)
			{
				var ef = ddSystem.effectsMgr.getEffectByName("JumpOnGroundEffect");
				float x = UnityEngine.Random.Range(-1.5f, 1.5f);
				float y = UnityEngine.Random.Range(-0.8f, 0.2f);
				var pos = transform.localPosition;
				pos.x += x;
				pos.y += y;
				ef.transform.localPosition = pos;
			}
			ddSystem.camCtrl.Shake();
			ddSystem.joystickCtrl.ShakeJoystick(0.3f);
		}

		/// <summary>
		/// chest_detector is assigned in Start, so this needs Start to have run; the detector's
		/// state gates IsCanInteraction.
		/// </summary>
		public void SetDetectable(bool isCanDetect)
		{
			if (isCanDetect)
			{
				chest_detector.enabled = true;
			}
			else
			{
				chest_detector.enabled = false;
			}
		}

		/// <summary>
		/// Broadcasts the fall, with its landing position, to every client through
		/// OnEventBeginFallToGround.
		/// </summary>
		public void RpcFallToGround(Vector3 pos)
		{
			base.photonView.RPC("OnEventBeginFallToGround", RpcTarget.All, new object[]
			{
				pos
			});
		}

		/// <summary>
		/// Runs on each client. It fetches the animator if Start has not set it yet, plays the fall
		/// animation, turns off IsSyncPos and lets DelayShow place the chest.
		/// </summary>
		[PunRPC]
		protected void OnEventBeginFallToGround(Vector3 pos)
		{
			if (null == animator)
			{
				animator = GetComponent<Animator>();
			}
			animator.Play("fall");
			IsSyncPos = false;
			StartCoroutine(DelayShow(pos));
		}

		/// <summary>
		/// After two end-of-frame waits, moves the chest to pos and makes it openable again by
		/// clearing isOpened and re-enabling the detector; a chest that was already opened can then
		/// be opened again.
		/// </summary>
		private IEnumerator DelayShow(Vector3 pos)
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			this.transform.position = pos;
			isOpened = false;
			if (chest_detector != null)
				chest_detector.enabled = true;
			yield break;
		}


		/// <summary>
		/// Fortune genius adds one supply and one coin, and raises the percent chances by 3 (by 8
		/// for active props). The fields stay raised for this chest and are applied before
		/// ChangeItemNum scales the counts.
		/// </summary>
		public virtual void TreatureGenius()
		{
			supply_num++;
			coin_num++;
			drop_passive_common_prob += 3;
			drop_passive_treasure_prob += 3;
			drop_equip_prob += 3;
			drop_active_prob += 8;
		}

		/// <summary>
		/// Chooses the equipment tiers in dropThings and the minimum-item top-up.
		/// </summary>
		public ChestType chestType;
		/// <summary>
		/// 补给数量
		/// </summary>
		public int supply_num; // 补给
		/// <summary>
		/// 金币数量
		/// </summary>
		public int coin_num;
		/// <summary>
		/// 普通道具
		/// </summary>
		public int common_props_num;
		/// <summary>
		/// 药水
		/// </summary>
		public int potion_num;
		/// <summary>
		/// 主动道具
		/// </summary>
		public int active_props_num;
		/// <summary>
		/// 珍贵道具
		/// </summary>
		public int treasure_props_num;
		public int equip_num;                   // 装备

		/// <summary>
		/// 90 keeps a supply or coin when Random.Range(0,100) returns 0 to 89.
		/// </summary>
		public int basic_item_drop_prob = 90;   // 道具出现几率基数

		/// <summary>
		/// Percent thresholds used like basic_item_drop_prob: 0 drops nothing of that kind, and 100
		/// or more drops on every roll.
		/// </summary>
		public int drop_potion_prob;            // 药水
		public int drop_passive_common_prob = 40; // 被动道具普通 
		public int drop_passive_treasure_prob;  // 被动道具珍宝
		public int drop_equip_prob;             // 装备
		public int drop_active_prob;            // 主动道具
        /// <summary>
        /// Not serialized, so every instance starts true; when false, ChangeItemNum skips coin
        /// scaling and the coin cut of 3.
        /// </summary>
        [NonSerialized]
        public bool isDropCoin = true;          // 是否掉金币，用在游戏模式掉落设定。
		/// <summary>
		/// Set only on the master client, at the end of dropThings, and cleared by UpdateDropThings
		/// when the list runs empty.
		/// </summary>
		protected bool isDropThings;            // 掉东西

		/// <summary>
		/// Seconds left until the next item spawns.
		/// </summary>
		protected float drop_timer;
		/// <summary>
		/// Pending drops, filled by dropThings and drained in random order by UpdateDropThings.
		/// </summary>
		protected List<Item> item_list;
		protected Animator animator;
		public bool isCanOpenByAttack = true;
		private SceneItemCollideDetector chest_detector;
	}
}

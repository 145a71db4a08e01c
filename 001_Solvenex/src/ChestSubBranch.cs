/*
 * A chest variant whose OpenChest skips the fortune-genius bonus and fills the drop list in one
 * synchronous call instead of a coroutine. On the master client, its dropThings adjusts counts
 * with ChangeItemNum and reseeds Random with random_seed. It then rolls equipment-or-treasure,
 * supplies, coins and active props, and restores the generator; the inherited Update spawns the
 * list. It adds no fallback item or chest-type top-up, and drops no potions or common props.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using OPS.Obfuscator.Attribute;
namespace Solvenex
{
	public class ChestSubBranch : Chest
	{
		/// <summary>
		/// isOpened is set after dropThings because that method returns at once when the chest
		/// already counts as opened.
		/// </summary>
		public override void OpenChest(int playerId)
		{
			if (isOpened == false)
			{
				animator.CrossFade("open", 0.1f);
				PhotonView playerView = PhotonView.Find(playerId);
				Hero hero = playerView.GetComponent<Hero>();
				//金碗效果
				if (hero.isHadWeathltyPotion)
				{
					coin_num *= 2;
				}
				GetComponentInChildren<SceneItemCollideDetector>().enabled = false;
				ddSystem.profileMgr.profileHolder.SetCurStageChest(transform.name, false);
				this.dropThings();
				isOpened = true;
				if (!ddSystem.pvpMgr.getIsPVPMode)
				{
					base.photonView.RPC("RpcAchievementForChest", RpcTarget.All);
				}
			}
		}
        [DoNotRename]
		private void dropThings()
		{
			// 如果不是KEY PLAYER，直接退出。
			if (PhotonNetwork.IsMasterClient == false)
			{
				return;
			}
			// 如果宝箱已经开过，直接退出。
			if (isOpened)
			{
				return;
			}
			ChangeItemNum();
			// Nothing here yields, so the list is complete before the next Update reads this flag.
			isDropThings = true;
			// The first drop comes 0.3 s after opening.
			drop_timer = 0.3f;
			int rand_num = 0;
			var randState = UnityEngine.Random.state;
			UnityEngine.Random.InitState(random_seed);
			bool isPVPMode = ddSystem.pvpMgr.getIsPVPMode;
			// Each of the equip_num rolls is one draw in [0, equipment + treasure chance). Below
			// half of drop_equip_prob gives armor, below drop_equip_prob gives a weapon, and
			// anything else gives a treasure prop. For example, 40 and 40 give armor for 0 to 19,
			// a weapon for 20 to 39 and a treasure prop for 40 to 79.
			var drop_equip_and_treasure = drop_equip_prob + drop_passive_treasure_prob;
			// 生成装备，50%是装备，50%是珍宝
			for (int i = 0; i < equip_num; i++)
			{
				rand_num = UnityEngine.Random.Range(0, drop_equip_and_treasure);
				if (rand_num < drop_equip_prob)
				{
					if (rand_num < drop_equip_prob * 0.5)
					{
						Equipment equipment;
						if (!isPVPMode)
						{
							// 选择道具的时候需要增加一个筛选，
                            // 传入一个数组，里面是默认的出现条件
                            // 再掉落的时候检测一下条件是不是符合，不符合随机一个角色的默认出现条件
                            
							equipment = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.ARMOR, appear_condition);
						}
						else
						{
							equipment = ddSystem.pvpMgr.pvpMode.GetEquipmentByConditionRandom(Equipment.EquipType.ARMOR);
						}
						item_list.Add(equipment);
					}
					else
					{
						Equipment equipment;
						if (!isPVPMode)
						{
                            // 选择道具的时候需要增加一个筛选，
                            // 传入一个数组，里面是默认的出现条件
                            // 再掉落的时候检测一下条件是不是符合，不符合随机一个角色的默认出现条件
                            
							equipment = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.WEAPON, appear_condition);
						}
						else
						{
							equipment = ddSystem.pvpMgr.pvpMode.GetEquipmentByConditionRandom(Equipment.EquipType.WEAPON);
						}

						item_list.Add(equipment);
					}
				}
				else
				{
					Props props;
					if (!isPVPMode)
					{
						// 选择道具的时候需要增加一个筛选，
                        // 传入一个数组，里面是默认的出现条件
                        // 再掉落的时候检测一下条件是不是符合，不符合随机一个角色的默认出现条件
                        
						props = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Treasure,appear_condition);
					}
					else
					{
						props = ddSystem.pvpMgr.pvpMode.GetPassPropsByConditonRandom(Props.PassiveType.Treasure);
					}

					item_list.Add(props);
				}
			}

			// 生成补给
			for (int i = 0; i < supply_num; i++)
			{
				rand_num = UnityEngine.Random.Range(0, 100);
				if (rand_num < basic_item_drop_prob)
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
				}
			}

			// 生成钱
			for (int j = 0; j < coin_num; j++)
			{
				rand_num = UnityEngine.Random.Range(0, 100);
				if (rand_num < basic_item_drop_prob)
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

			// 生成主动道具
			for (int i = 0; i < active_props_num; i++)
			{
				// Each hit against drop_active_prob adds a whole list; the KnivesParty dagger swap
				// from the base is not applied here.
				rand_num = UnityEngine.Random.Range(0, 100);
				if (rand_num < drop_active_prob)
				{
					List<Props> active_props_list;
					if (!isPVPMode)
					{
						active_props_list = ddSystem.propsMgr.GetActivePropsByRandom();
					}
					else
					{
						active_props_list = ddSystem.pvpMgr.pvpMode.GetActivePropsByRandom();
					}

					for (int i2 = 0; i2 < active_props_list.Count; i2++)
					{
						item_list.Add(active_props_list[i2]);
					}
				}
			}
			UnityEngine.Random.state = randState;
		}
    }
}

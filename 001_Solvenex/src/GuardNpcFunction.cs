/*
 * Controls a guard NPC that exists only within a range of game rounds. On a first meeting it
 * raises the hero's HP to at least half and has the master client drop supplies and props. The
 * heroes that have met it are saved in the stage profile as a bitmask, bit i for hero i. The first
 * meeting is re-armed until as many heroes as there are players have had it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class GuardNpcFunction : SpecialNpcFunction
	{
		public int supply_num = 5;
		public int act_props_num = 2;
		public int drop_act_props_percent = 60;

		private List<Hero> talk_hero_list;
		public int showMinGameRound = 2;
		/// <summary>
		/// A showMaxGameRound of -1 means no upper bound; with both values at 2 the guard exists
		/// only in round 2.
		/// </summary>
		public int showMaxGameRound = 2;

		private int hero_data;
		public override void Start()
		{
			base.Start();

			talk_hero_list = new List<Hero>();
			if (GameSettingMgr.singleton.isLoadProfile)
			{
				int hero_state = ddSystem.profileMgr.profileHolder.GetCurStageNPCState(transform.name);
				for (int i = 0; i < ddSystem.heros.Count; i++)
				{
					Hero h = ddSystem.heros[i];
					// For example, saved state 5 (binary 101) restores heroes 0 and 2.
					int hero_bit = (int)Mathf.Pow(2, i);
					if ((hero_state & hero_bit) > 0)
					{
						talk_hero_list.Add(h);
					}
				}
				hero_data = hero_state;
			}
			int gameRound = ddSystem.gameDataMgr.GetGameRound();
			if (gameRound >= showMinGameRound)
			{
				if (showMaxGameRound != -1 && gameRound > showMaxGameRound)
				{
					npc.DestorySelf();
				}
			}
			else
			{
				npc.DestorySelf();
			}
		}

		protected override void EndFirstMeeting()
		{
			base.EndFirstMeeting();
			// Raises HP to half of max when it is below that: maxHp 100 with 30 HP gives half 50,
			// so 20 is added.
			int half = (int)(0.5f * focus_hero.propertiesInspector.maxHp);
			int hp = focus_hero.propertiesInspector.CurrentHp;
			if (half > hp)
			{
				int sub = half - hp;
				focus_hero.propertiesInspector.CurrentHp += sub;
			}
			BornPotion();
			int hero_bit = (int)Mathf.Pow(2, focus_hero.PlayerIndex);
			// Adds this hero's bit and saves the mask under the NPC object's name.
			hero_data += hero_bit;
			ddSystem.profileMgr.profileHolder.SetCurStageNPC(transform.name, hero_data);

			talk_hero_list.Add(focus_hero);
			// Re-arms the meeting so the next hero also gets the first meeting and its drops.
			if (talk_hero_list.Count < GameSettingMgr.singleton.player_num)
			{
				m_isMeet = false;
				ResetFirstMeet();
			}
		}

		private void BornPotion()
		{
			photonView.RPC("RpcGetPrepareData", Photon.Pun.RpcTarget.MasterClient);
		}

		[Photon.Pun.PunRPC]
		public void RpcGetPrepareData()
		{
			// Drops run only on the master client. Each of the act_props_num props drops on its
			// own when Range(0,100), which gives 0–99, is below drop_act_props_percent, so 60
			// means a 60% chance.
			if (Photon.Pun.PhotonNetwork.IsMasterClient)
			{
				for (int i = 0; i < supply_num; ++i)
				{
					ddSystem.itemDropSys.supply_dropSys.GetSupply(this.transform.position);
				}
				for (int i = 0; i < act_props_num; i++)
				{
					if (UnityEngine.Random.Range(0, 100) < drop_act_props_percent)
					{
						ddSystem.itemDropSys.props_dropSys.GetActProps(this.transform.position);
					}
				}
			}
		}

		public override bool Talking(bool isNeedTurn = false)
		{
			// Heroes who have already met the guard get the NPC's plain talk instead of the
			// first-meeting flow.
			if (!m_isMeet && !talk_hero_list.Contains(focus_hero))
			{
				return base.Talking(isNeedTurn);
			}
			else
			{
				npc.Talking(isNeedTurn);
				npcAnim.talking();
				HideTips();
				return true;
			}
		}
	}
}

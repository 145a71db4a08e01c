/*
 * Shows only some of an NPC's chests once other code sets m_showChest_num, and grants an
 * achievement on the first meeting.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class ItemsNpcFunction : SpecialNpcFunction
	{
		public List<Chest> m_chestList;
		[System.NonSerialized]
		public int m_showChest_num = -1;

		private bool isInit;
		public GameObject tips_npc;

		public override void Start()
		{
			base.Start();
		}

		protected override void Update()
		{
			base.Update();
			// m_showChest_num stays -1 until it is set at runtime (it is not serialized); the
			// layout is applied once after that.
			if (!isInit && m_showChest_num != -1)
			{
				isInit = true;
				Init();
			}
		}

		private void Init()
		{
			if (m_showChest_num > m_chestList.Count)
			{
				m_showChest_num = m_chestList.Count;
			}

			if (0 == m_showChest_num)
			{

				for (int i = 0; i < m_chestList.Count; ++i)
				{
					if (m_chestList[i] != null)
					{
						m_chestList[i].transform.localPosition = new Vector3(300, 300);
					}
				}
				if (npc != null)
				{
					npc.transform.localPosition = new Vector3(300, 300);
				}
			}
			else
			{
				// Chests from index m_showChest_num onward are moved to local (300,300); with 5
				// chests and a value of 3, chests 3 and 4 move. A value of 0 moves every chest and
				// the NPC itself instead of tips_npc.
				for (int i = m_showChest_num; i < m_chestList.Count; ++i)
				{
					m_chestList[i].transform.localPosition = new Vector3(300, 300);
				}
				if (null != tips_npc)
				{
					tips_npc.transform.localPosition = new Vector3(300, 300);
				}
			}

		}

		public override bool Talking(bool isNeedTurn = false)
		{
			// Falls back to the NPC's plain talk when the base class returns false.
			if (base.Talking(isNeedTurn))
			{
				return true;
			}
			npc.Talking(isNeedTurn);
			npcAnim.talking();
			return true;
		}

		public override void FirstMeetting()
		{
			base.FirstMeetting();
			ddSystem.achievementMgr.GainAchievement(AchievementType.Thief_s_Gratitude);
		}

		protected override void EndFirstMeeting()
		{
			base.EndFirstMeeting();
		}
	}
}

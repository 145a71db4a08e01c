/*
 * Burn debuff whose tick works like bleeding's but flashes the burn colour. Its init rescales
 * damage by game round and records an achievement for an owned Hero.
 */
using UnityEngine;

namespace Solvenex
{
	public class DebuffBurned : Debuff
	{
		private void Awake()
		{
			debuff_type = DebuffType.Burned;
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void Update()
		{
			base.Update();
		}
		
		public override void debuffOver()
		{
			base.debuffOver();
		}

		protected override bool init()
		{
			if (!base.init())
			{
				return false;
			}
			// 燃烧根据难度和轮次增加系数
			int round = ddSystem.gameDataMgr.GetGameRound();
			// Rounds 2 to 4 keep the damage unchanged. With ceiling rounding, damage 7 becomes 6
			// in round 1, and 8 (normal) or 9 (Nightmare) from round 5 on. Only damage_value
			// changes; debuffInfo and the RPC sent in base.init keep the unscaled value.
			if(round == 1)
			{
				// 第一轮降低
				damage_value = Mathf.CeilToInt(damage_value * 0.8f);
			}
			else if(round >= 5)
			{
				// 4轮之后开始上升
				if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
				{
					damage_value = Mathf.CeilToInt(damage_value * 1.2f);
				}
				else
				{
					damage_value = Mathf.CeilToInt(damage_value * 1.1f);
				}
			}

			// 成就
			if (creature != null && creature.IsOwner && creature is Hero)
			{
				// Reached only when base.init succeeded, so immune or detached cases record
				// nothing.
				ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Too_Darn_Hot, 1);
			}

			return true;
		}

		/// <summary>
		/// 根据类型执行不同的伤害
		/// </summary>
		public override void takeEffect()
		{
			base.takeEffect();
			if (creature != null && creature.IsAlive)
			{
				DebufferTrigger();
				if (creature is Hero)
				{
					// At 10 HP, a 10-damage tick ends the debuff.
					if(damage_value >= creature.propertiesInspector.CurrentHp)
					{
						// 英雄不允许一tick击杀
						debuffOver();
						return;
					}
				}
				creature.BeAttackedByDebuff(damage_value, debuff_type, attacker);
				if (creature != null)
				{
					creature.HardValueHandle(0, 0f, new Vector3(-creature.getDir(), 0, 0), 0.2f, 10, 0.8f);
				}
				if (creature != null)
				{
					if (creature.GetIsCanBeAttacked())
					{
						ddSystem.beAttackedColorSys.ctrlBeAttackedColor(creature.transform, ddSystem.beAttackedColorSys.burnedColor, ddSystem.beAttackedColorSys.burnedColor_duration);
					}
				}
			}
		}
	}
}

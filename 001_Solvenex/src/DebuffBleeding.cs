/*
 * Bleeding debuff that deals damage_value on each tick, plays a hit reaction and flashes the
 * attacked colour. It ends at once when its creature dies.
 */
using UnityEngine;

namespace Solvenex
{
	public class DebuffBleeding : Debuff
	{
		private int heavyBleedingCounter;
		public int HeavyBleedingCounter
		{
			get
			{
				return heavyBleedingCounter;
			}
			set
			{
				// Values of 0 or less store 0.
				if (value <= 0)
				{
					heavyBleedingCounter = 0;
					return;
				}
				heavyBleedingCounter = value;
			}
		}

		private void Awake()
		{
			debuff_type = DebuffType.Bleeding;
		}

		protected override void Start()
		{
			base.Start();
			heavyBleedingCounter = 0;
		}

		protected override void Update()
		{
			base.Update();
			if (creature != null)
			{
				if (!creature.IsAlive)
					debuffOver();
			}
		}

		public override void setCanReuse()
		{
			base.setCanReuse();
		}

		protected override bool init()
		{
			return base.init();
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
					// A lethal tick on a Hero ends the whole debuff instead of skipping that one
					// tick. At 10 HP a 10-damage tick ends it; at 11 HP the damage is dealt.
					if (damage_value >= creature.propertiesInspector.CurrentHp)
					{
						// 英雄不允许一tick击杀
						debuffOver();
						return;
					}
				}
				creature.BeAttackedByDebuff(damage_value, debuff_type, attacker);
				// Creature is checked again before each follow-up call, so if it is null after the
				// hit, the reaction and flash are skipped.
				if (creature != null)
				{
					creature.HardValueHandle(0, 0f, new Vector3(-creature.getDir(), 0, 0), 0.2f, 10, 0.8f);
				}
				if (creature != null)
				{
					if (creature.GetIsCanBeAttacked())
					{
						ddSystem.beAttackedColorSys.ctrlBeAttackedColor(creature.transform, ddSystem.beAttackedColorSys.beAttackedColor, ddSystem.beAttackedColorSys.beAttackedColor_duration);
					}
				}
			}
		}

		public override void debuffOver()
		{
			base.debuffOver();
		}
	}
}

/*
 * Chill debuff that lowers the creature's speed factor by 0.3 and slows its animations by a factor
 * of 1.3 while active. Each tick flashes the freezing colour and deals no damage.
 */
using UnityEngine;

namespace Solvenex
{
	public class DebuffFreezing : Debuff
	{
		private float beFreezing_animSpeedSlow = 1.3f;

		private float freezing_factor = 0.3f;
		private bool isTriggerFreeze = false;

		private void Awake()
		{
			debuff_type = DebuffType.Freezing;
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void Update()
		{
			base.Update();
		}

		public override void setCanReuse()
		{
			base.setCanReuse();
			isTriggerFreeze = false;
		}

		protected override bool init()
		{
			if (!base.init())
			{
				return false;
			}
			if (!needInit && !needInit && creature != null)
			{
				isTriggerFreeze = true;
				// The speed change is relative, and debuffOver adds the same 0.3 back rather than
				// setting a fixed value. isTriggerFreeze makes that undo run only once.
				creature.moveSpeed_factor -= freezing_factor;
				creature.multiplyAnimSpeedFactor(1f / beFreezing_animSpeedSlow);
			}

			// 成就
			if (creature != null && creature.IsOwner && creature is Hero)
			{
				// Recorded only after a successful init on a creature this client owns that is a
				// Hero.
				ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Give_Me_A_Coat, 1);
			}
			return true;
		}

		public override void PreInit()
		{
			base.PreInit();
			creature = transform.parent.parent.GetComponent<Creature>();
		}

		public override void debuffOver()
		{
			if (isTriggerFreeze && creature != null)
			{
				isTriggerFreeze = false;
				creature.multiplyAnimSpeedFactor(beFreezing_animSpeedSlow);
				creature.moveSpeed_factor += freezing_factor;
			}
			base.debuffOver();
		}
		public override void takeEffect()
		{
			base.takeEffect();
			if (creature != null && creature.IsAlive && creature.GetIsCanBeAttacked())
			{
				ddSystem.beAttackedColorSys.ctrlBeAttackedColor(creature.transform, ddSystem.beAttackedColorSys.freezingColor, ddSystem.beAttackedColorSys.freezingColor_duration);
			}
		}
	}
}

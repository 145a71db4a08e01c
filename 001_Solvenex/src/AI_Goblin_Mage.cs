/*
 * Controls a goblin mage that mostly circles heroes and casts when in range and lined up. The
 * vertical tolerance for casting alternates through isScreenBullet, which is saved and restored.
 */
using DrareRix;
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
	public class AI_Goblin_Mage : MonsterAI
	{
		private bool isScreenBullet;

		protected override void resetTarget()
		{
			base.resetTarget();
			if (null == attack_target)
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform, 8f);
			}
			else
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform, 20f);
			}
		}

		protected override void move()
		{
			base.move();
			if (m_moveType == MonsterMoveType.None)
			{
				// Roll 0–9: 0 rests, 1 circles to the target's other side, and 2–9 circle on one
				// side.
				int roll = Random.Range(0, 10);
				if (roll == 0)
				{
					beginRest(Random.Range(0.5f, 1.5f));
				}
				else if (roll == 1)
				{
					beginMoveAroundForTargetAnotherSide(5f, 6f, 0.2f);
				}
				else
				{
					beginMoveAroundForTargetOneSideAnotherWay(3f, 6f, 0.2f);
				}
			}
			if (monster.moveHandler.isBlock())
			{
				beginBlockMove(2f);
			}
		}

		protected override void attack()
		{
			base.attack();
			bool isInVerticalRange = false;
			// The tolerance is 0.8 while isScreenBullet is set and 0.2 otherwise. The flag flips
			// after every cast, so loose and strict checks alternate.
			if (isScreenBullet && diff_y_abs < 0.8f)
			{
				isInVerticalRange = true;
			}
			else if (diff_y_abs < 0.2f)
			{
				isInVerticalRange = true;
			}
			if (!(dist_2_target >= monster.AttackDis) && isInVerticalRange && doAttack && monsterAnim.isCanAtk())
			{
				doAttack = false;
				monsterAnim.attack0();
				turnToTarget();
				isScreenBullet = !isScreenBullet;
				// After a cast there is a 30% chance to pause for 0.3–1 seconds.
				if (Random.Range(0, 100) < 30)
				{
					beginRest(Random.Range(0.3f, 1f));
				}
			}
		}

		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("isScreenBullet", isScreenBullet);
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("isScreenBullet", out isScreenBullet);
		}
	}
}

/*
 * Controls a goblin shooter that circles heroes and fires at a 2-second attack rate. It alternates
 * a loose and a strict vertical alignment check through the saved isScreenBullet. After each shot
 * it either backs away (30%) or rests briefly.
 */
using DrareRix;
using UnityEngine;

namespace Solvenex
{
	public class AI_Goblin_Shooter : MonsterAI
	{
		/// <summary>
		/// Starts true, so the first shot uses the 1-unit vertical tolerance.
		/// </summary>
		private bool isScreenBullet = true;

		protected override void Start()
		{
			base.Start();
			attack_rate = 2f;
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			if (null == attack_target)
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform, 7f);
			}
			else
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform, 15f);
			}
		}

		protected override void move()
		{
			base.move();
			if (m_moveType == MonsterMoveType.None)
			{
				// Values 0–1 of 0–9 give a 20% chance to rest; otherwise it circles.
				if (Random.Range(0, 10) < 2)
				{
					beginRest(Random.Range(0.5f, 1.5f));
				}
				else
				{
					beginMoveAroundTargetThreeWay(4f, 6f, 9f);
				}
			}
			if (monster.moveHandler.isBlock())
			{
				beginBlockMove(1f);
			}
		}

		protected override void attack()
		{
			base.attack();
			bool isInVerticalRange = false;
			// The check is loose (under 1.0) on screen-bullet turns and strict (under 0.2)
			// otherwise. The flag flips after each shot.
			if (isScreenBullet && diff_y_abs < 1f)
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
				if (Random.Range(0, 100) < 30)
				{
					// The second argument is a whole number from 3 to 7, since the int overload of
					// Random.Range excludes 8.
					beginMoveAwayForTarget(Random.Range(0.5f, 3f), Random.Range(3, 8), 0.15f);
				}
				else
				{
					beginRest(Random.Range(0.2f, 1f));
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

/*
 * Controls a spear monster that starts dormant in the "unactivated" state and plays "born" when it
 * first finds a target. It then walks in to stab or charges from range. The charge is a
 * RunToTargetAndForward move paired with monster.DoAttack("run"), and block recovery is skipped
 * during that move.
 */
using UnityEngine;
using ND;
using DrareRix;

namespace Solvenex
{
	public class AI_DemonArmor_Spear : MonsterAI
	{

		protected override void Start()
		{
			base.Start();
			monsterAnim.unactivated();
			monster.MaxEstimatespeed = 10.0f;
			skill_rate = 10.0f;
		}

		/// <summary>
		/// Acquires within 8 units but keeps chasing up to 20. When no target is found and the
		/// monster is awake, it goes back to "idle".
		/// </summary>
		protected override void resetTarget()
		{
			base.resetTarget();
			if (attack_target == null)
			{
				attack_target = MyAI.getNearestTransform(
					hero_layer.transform, transform, 8.0f);
			}
			else
			{
				attack_target = MyAI.getNearestTransform(
					hero_layer.transform, transform, 20.0f);
			}

			if(attack_target == null && monsterAnim.isNotInState("unactivated"))
			{
				monsterAnim.idle();
			}
		}

		 protected override void discoverTarget()
		 {
		 	base.discoverTarget();
		 	monsterAnim.born();
			// Sets the next target check 2 s away, presumably to give the "born" animation time
			// before the search runs again.
			reset_target_time = 2.0f;
		 }

		protected override void move()
		{
			//Move
			base.move();
			switch (m_moveType)
			{
				case MonsterMoveType.None:
					var randomValue = Random.Range(0, 10);
					// 1 in 10 rests. With a charge ready and the target within 4 units, 2 in 10
					// back off to make room for it; otherwise it approaches.
					if (randomValue == 0)
					{
						beginRest(Random.Range(0.5f, 1.0f));
					}
					else if(randomValue < 3
					&& dist_2_target < 4.0f
					&& doSkill)
					{
						beginMoveAwayForTarget(3.0f, Random.Range(4,8), 0.15f);
					}
					else
					{
						beginMoveToTargetYPrefered(3f, 5, 1.5f);
					}
					break;
			}

			//无视阻挡
			if(m_moveType != MonsterMoveType.RunToTargetAndForward
				&& monster.moveHandler.isBlock())
			{
				beginBlockMove(2.0f);
			}
		}

		protected override void attack()
		{
			//Attack
			base.attack();
			// The stab is not allowed while the animator is in "run", so a charge cannot be cut
			// short by it.
			if (doAttack
				&& dist_2_target < monster.AttackDis
				&& diff_y_abs < 0.3f
				&& monsterAnim.isCanAtk()
				&& monsterAnim.isNotInState("run"))
			{
				doAttack = false;
				turnToTarget();
				monsterAnim.attack0();
				beginRest(Random.Range(0.3f, 1.0f));
			}

			// The charge starts only when the target is more than 5.5 units away in x; otherwise
			// doSkill stays pending.
			if (doSkill && diff_x_abs > 5.5f)
			{
				doSkill = false;
				turnToTarget();
				beginRunToTargetAndForward(5.0f, 3.0f, 2.0f, 1.0f, 0.2f, 3.0f);
				monster.DoAttack("run",false);
			}
		}

		/// <summary>
		/// 保存信息
		/// </summary>
		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
		}
		/// <summary>
		/// 恢复信息
		/// </summary>
		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
		}
	}
}

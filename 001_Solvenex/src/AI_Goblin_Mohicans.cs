/*
 * Controls a goblin that approaches heroes and uses two attacks. attack0 is on the normal attack
 * cooldown at the far part of its reach, and attack1 is on the skill cooldown at 2–6 units. A
 * coroutine started in Start sets the damage object's fly distance after a delay.
 */
using System.Collections;
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
	public class AI_Goblin_Mohicans : MonsterAI
	{
		protected override void Start()
		{
			base.Start();
			// Set after base.Start so this skill cooldown value replaces whatever the base
			// assigned.
			skill_rate = 3.5f;
			StartCoroutine(delaySetAxeFlyDist());
		}

		/// <summary>
		/// Writes 6 to the Extra_DamageObject fly distance at 2, 4 and 6 seconds after Start.
		/// </summary>
		private IEnumerator delaySetAxeFlyDist()
		{
			yield return new WaitForSeconds(2f);
			GetComponent<Extra_DamageObject>().fly_Dist = 6f;
			yield return new WaitForSeconds(2f);
			GetComponent<Extra_DamageObject>().fly_Dist = 6f;
			yield return new WaitForSeconds(2f);
			GetComponent<Extra_DamageObject>().fly_Dist = 6f;
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			if (null == attack_target)
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform, 7.5f);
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
				// Roll 0–9: 0 rests, 1–3 use the three-way approach, and 4–9 use the
				// row-preferring approach.
				int roll = Random.Range(0, 10);
				if (roll == 0)
				{
					beginRest(Random.Range(0.5f, 1.5f));
				}
				else if (roll < 4)
				{
					beginMoveToTargetThreeWay(5f, 2.5f);
				}
				else
				{
					beginMoveToTargetYPrefered(3f, 10, 1.2f);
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
			// The target must be within AttackDis but more than half of it away in x. For example,
			// with AttackDis 3 the x gap must exceed 1.5.
			if (dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && diff_x_abs > monster.AttackDis / 2f && doAttack && monsterAnim.isCanAtk())
			{
				doAttack = false;
				turnToTarget();
				monsterAnim.attack0();
				if (Random.Range(0, 10) < 5)
				{
					beginRest(Random.Range(0.2f, 1f));
				}
			}
			// The skill check is separate from the attack check, so both can fire in one tick, and
			// each has a 50% chance of a short rest.
			if (dist_2_target > 2f && dist_2_target < 6f && diff_y_abs < 0.2f && doSkill && monsterAnim.isCanSkill())
			{
				doSkill = false;
				turnToTarget();
				monsterAnim.attack1();
				if (Random.Range(0, 10) < 5)
				{
					beginRest(Random.Range(0.2f, 1f));
				}
			}
		}
	}
}

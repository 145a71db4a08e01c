/*
 * Controls a granite giant that stays dormant until it first discovers a hero, then plays its
 * birth animation. After that it moves and attacks. Close range picks one of two melee attacks at
 * random. A target more than 5 units away in x but within 9 triggers the skill, whose damage
 * object receives the target's position.
 */
using DrareRix;
using UnityEngine;

namespace Solvenex
{
	public class AI_GraniteGiant : MonsterAI
	{
		private bool isBorn;

		protected override void Start()
		{
			base.Start();
			// Starts in the unactivated animation, with a skill cooldown of 4.
			monsterAnim.unactivated();
			skill_rate = 4f;
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			if (null == attack_target)
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform, 6f);
				return;
			}
			Transform randomTransformDiscovered = MyAI.getRandomTransformDiscovered(hero_layer.transform, base.transform, 10f);
			if (randomTransformDiscovered != null)
			{
				attack_target = randomTransformDiscovered;
			}
		}

		protected override void discoverTarget()
		{
			base.discoverTarget();
			// Birth happens only on the first discovery. isBorn is saved, so a restored giant does
			// not replay it.
			if (!isBorn)
			{
				isBorn = true;
				monsterAnim.born();
			}
			reset_target_time = 3f;
		}

		protected override void move()
		{
			base.move();
			// Until born, neither movement nor attacks go past the base logic.
			if (!isBorn)
			{
				return;
			}
			if (m_moveType == MonsterMoveType.None)
			{
				if (Random.Range(0, 10) == 0)
				{
					beginRest(Random.Range(0.5f, 1f));
				}
				else if (diff_x_abs < 1.8f)
				{
					// Closer than 1.8 in x: move away horizontally.
					beginMoveAwayTargetXAwayYNear(UnityEngine.Random.Range(1f, 1.5f));
				}
				else
				{
					beginMoveToTargetYPrefered(4f, 5, 2f);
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
			if (!isBorn)
			{
				return;
			}
			// Melee needs 0.5 < |dx| and |dy| < 0.4 within AttackDis. The skill is tried only when
			// those melee conditions fail.
			if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.4f && diff_x_abs > 0.5f && monsterAnim.isCanAtk())
			{
				doAttack = false;
				turnToTarget();
				if (Random.Range(0, 10) < 5)
				{
					monsterAnim.attack0();
				}
				else
				{
					monsterAnim.attack1();
				}
				beginRest(Random.Range(0f, 1f));
			}
			else if (doSkill && diff_x_abs > 5f && dist_2_target < 9f && monsterAnim.isCanSkill())
			{
				doSkill = false;
				turnToTarget();
				monsterAnim.skill();
				// BroadcastMessage delivers the target position to MsgSetupAttackPos on the damage
				// object and its children.
				GetComponent<Extra_DamageObject>().BroadcastMessage("MsgSetupAttackPos", attack_target.position);
				beginRest(Random.Range(0f, 1f));
			}
		}

		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("isBorn", isBorn);
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("isBorn", out isBorn);
		}
	}
}

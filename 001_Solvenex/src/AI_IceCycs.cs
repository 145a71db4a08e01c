/*
 * Extends the cyclops base behaviour with a ranged skill, a close attack, and a hook that spawns
 * an extra damage object while soul erosion is active. Start has to run first because it caches
 * the Extra_DamageObject that SoulErosionAtkBronExtraObject uses later. resetTarget, move and
 * attack each call the base version first and then add their own choices.
 */
using System;
using UnityEngine;
namespace Solvenex
{
	public class AI_IceCycs : AI_Cyclops_Basic
	{
		protected override void Start()
		{
			base.Start();
			skill_rate = 5f;
			// doSkill starts true, so the skill can fire on the first attack pass whose conditions
			// hold.
			doSkill = true;
			extra_damageObject = base.GetComponent<Extra_DamageObject>();
			GameObject extra_damageObject_inNet = this.extra_damageObject.extra_damageObject;
			this.extra_damageObject.Extra_damageObject_inNet = extra_damageObject_inNet;
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			if (null == this.attack_target)
			{
				// A target is acquired within radius 9 but re-searched within 15, so a hero has to
				// come closer to be picked up than to stay targeted.
				this.attack_target = MyAI.getNearestTransform(this.hero_layer.transform, base.transform, 9f);
			}
			else
			{
				this.attack_target = MyAI.getNearestTransform(this.hero_layer.transform, base.transform, 15f);
			}
		}

		protected override void move()
		{
			base.move();
			if (this.m_moveType == MonsterAI.MonsterMoveType.None)
			{
				// Random.Range with int bounds excludes the max, so about one idle tick in ten
				// becomes a 0.2–1.5 s rest instead of an approach.
				if (UnityEngine.Random.Range(0, 10) == 0)
				{
					this.beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
				}
				else
				{
					this.beginMoveToTargetThreeWay(3f, 2.5f);
				}
			}
			if (this.monster.moveHandler.isBlock())
			{
				this.beginBlockMove(2f);
			}
		}

		protected override void attack()
		{
			base.attack();
			// The skill needs a horizontal band in front of the monster: a gap under 5 but over
			// 80% of AttackDis, with nearly equal height. For example, AttackDis 2 allows an x gap
			// of 1.6 to 5.
			if (this.doSkill && this.diff_x_abs < 5f && this.diff_y_abs < 0.2f && this.diff_x_abs > this.monster.AttackDis * 0.8f && this.diff_x * this.monster.getDir() > 0f && this.monsterAnim.isCanAtk())
			{
				this.doSkill = false;
				this.turnToTarget();
				this.monsterAnim.attack1();
				this.beginRest(UnityEngine.Random.Range(0.3f, 1f));
			}
			else if (this.doAttack && this.dist_2_target < this.monster.AttackDis && this.diff_y_abs < 0.2f && this.diff_x_abs > this.monster.AttackDis / 2f && this.monsterAnim.isCanAtk())
			{
				this.doAttack = false;
				this.turnToTarget();
				this.monsterAnim.attack0();
				if (UnityEngine.Random.Range(0, 100) < 20)
				{
					this.beginMoveAwayForTarget(UnityEngine.Random.Range(1f, 3f), UnityEngine.Random.Range(2f, 5f), 0.12f);
				}
				else
				{
					this.beginRest(UnityEngine.Random.Range(0.2f, 1f));
				}
			}
		}

		public void SoulErosionAtkBronExtraObject()
		{
			if (this.m_isSoulErosion)
			{
				this.extra_damageObject.bornExtraDamageObj(Creature.CreatureType.Enemy);
			}
		}

		private Extra_DamageObject extra_damageObject;
	}
}

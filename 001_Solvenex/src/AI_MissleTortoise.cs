/*
 * Drives a ranged monster that keeps its distance and fires. Once, after it drops below a third of
 * its HP, it may shrink into a guarded state that takes 20% damage. Update stores the HP in
 * lastFrameHp and sets the damage factor from the animator state. move starts and ends the shrink
 * and compares lastFrameHp with the current HP to notice hits. The four shrink fields are saved
 * and restored with the base state.
 */
using System;
using UnityEngine;
namespace Solvenex
{
	public class AI_MissleTortoise : MonsterAI
	{
		protected override void Start()
		{
			base.Start();
			this.attack_rate = 2.3f;
		}

		protected override void Update()
		{
			base.Update();
			this.lastFrameHp = this.monster.propertiesInspector.CurrentHp;
			// Being in either the unactivated or the run state counts as shrunk. Damage drops to
			// 20% and the shrink timer advances, and any other state restores full damage.
			if (!this.monsterAnim.isNotInState("unactivated") || !this.monsterAnim.isNotInState("run"))
			{
				this.monster.damage_factor = 0.2f;
				this.shrinking_timer += Time.deltaTime;
			}
			else
			{
				this.monster.damage_factor = 1f;
			}
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			if (null == this.attack_target)
			{
				this.attack_target = MyAI.getNearesTransformLimitY(this.hero_layer.transform, base.transform, 7f, 3.5f);
			}
			else
			{
				this.attack_target = MyAI.getNearesTransformLimitY(this.hero_layer.transform, base.transform, 12f, 5f);
			}
		}

		protected override void attack()
		{
			base.attack();
			// No attacks are started while shrunk.
			if (!this.isShrinking && this.doAttack && this.dist_2_target < this.monster.AttackDis && this.diff_y_abs < 0.25f)
			{
				this.doAttack = false;
				this.monsterAnim.attack0();
			}
		}

		protected override void move()
		{
			base.move();
			// Shrinking happens once, because canShrinking goes false. It needs HP under a third
			// of max (for example maxHp 90 gives 30) and a hero within 5 horizontally.
			if (this.canShrinking && !this.isShrinking && this.monster.propertiesInspector.CurrentHp < this.monster.propertiesInspector.maxHp / 3 && this.diff_x_abs < 5f)
			{
				this.monsterAnim.animator.Play("unactivated", 0);
				// Updating the animator with zero time applies the Play at once, so the check
				// below already sees unactivated. The flags change only if the switch took effect.
				this.monsterAnim.animator.Update(0f);
				if (!this.monsterAnim.isNotInState("unactivated"))
				{
					this.canShrinking = false;
					this.isShrinking = true;
					this.shrinking_timer = 0f;
				}
			}
			if (this.isShrinking)
			{
				if (this.lastFrameHp > this.monster.propertiesInspector.CurrentHp)
				{
					// A hit while shrunk restarts the run state from its start.
					this.monsterAnim.animator.Play("run", 0, 0f);
				}
				// The shell ends when the hero is over 8 away horizontally or after 5 seconds of
				// shrink time.
				if (this.diff_x_abs > 8f || this.shrinking_timer > 5f)
				{
					this.isShrinking = false;
					this.monsterAnim.animator.CrossFade("idle", 0.1f);
					this.monsterAnim.animator.Update(0f);
				}
			}
			else if (this.m_moveType == MonsterAI.MonsterMoveType.None)
			{
				if (UnityEngine.Random.Range(0, 10) == 0)
				{
					this.beginRest(UnityEngine.Random.Range(0.2f, 1f));
				}
				else if (this.dist_2_target < 3f)
				{
					this.beginMoveAwayTargetXAwayYNear(2f);
				}
				else
				{
					this.beginMoveToTargetYPrefered(2f, 10, 2f);
				}
			}
		}

		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			// Saving canShrinking keeps a used shrink used after a restore.
			saveDict.SetAttribute("canShrinking", this.canShrinking);
			saveDict.SetAttribute("isShrinking", this.isShrinking);
			saveDict.SetAttribute("lastFrameHp", this.lastFrameHp);
			saveDict.SetAttribute("shrinking_timer", this.shrinking_timer);
		}

		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("canShrinking", out this.canShrinking);
			saveDict.TryGetAttribute("isShrinking", out this.isShrinking);
			saveDict.TryGetAttribute("lastFrameHp", out this.lastFrameHp);
			saveDict.TryGetAttribute("shrinking_timer", out this.shrinking_timer);
		}

		private bool canShrinking = true;

		private bool isShrinking;

		private int lastFrameHp;

		private float shrinking_timer;
	}
}

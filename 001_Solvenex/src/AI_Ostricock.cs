/*
 * Drives a monster that circles its target by choosing a waypoint near it every 3 s and walking to
 * it, and that attacks with a three-part dash. move refreshes the waypoint early when it is
 * reached or the target drifts far from it. attack starts the attack and, while it plays, turns
 * animation progress into dash offsets. The timer and waypoint are saved with the base state.
 */
using UnityEngine;
namespace Solvenex
{
	public class AI_Ostricock : MonsterAI
	{
		protected override void Start()
		{
			base.Start();
			this.attack_rate = 2f;
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			if (this.attack_target == null)
			{
				// Acquiring needs a hero within 10 and a vertical limit of 3, while re-searching
				// uses any hero within 12.
				this.attack_target = MyAI.getNearesTransformLimitY(this.hero_layer.transform, base.transform, 10f, 3f);
			}
			else
			{
				this.attack_target = MyAI.getNearestTransform(this.hero_layer.transform, base.transform, 12f);
			}
		}

		protected override void move()
		{
			base.move();
			this.move_ai_timer -= Time.deltaTime;
			if (this.move_ai_timer < 0f)
			{
				this.move_ai_timer = 3f;
				// A new waypoint is drawn through getAroundForTarget with 5 and 0.1, and the timer
				// is reset to 3 s.
				this.to_pos = MyAI.getAroundForTarget(this.attack_target, base.transform, 5f, 0.1f);
			}
			// Being within 0.3 of the waypoint, or the target being over 7 from it, zeroes the
			// timer, so the next tick draws a new waypoint.
			if (MyMath.Distance(this.to_pos, base.transform.localPosition) < 0.3f)
			{
				this.move_ai_timer = 0f;
			}
			if (MyMath.Distance(this.to_pos, this.attack_target.localPosition) > 7f)
			{
				this.move_ai_timer = 0f;
			}
			if (this.monsterAnim.move())
			{
				Vector3 zero = Vector3.zero;
				zero = this.to_pos - base.transform.localPosition;
				// The direction is normalized, so it walks at full MoveSpeed right up to the
				// waypoint.
				zero = zero.normalized * this.monster.MoveSpeed;
				this.monster.moveHandler.offset_x = zero.x;
				this.monster.moveHandler.offset_y = zero.y;
				if (zero.x * this.monster.getDir() < 0f)
				{
					this.monster.moveHandler.needTurn = true;
				}
			}
		}

		protected override void attack()
		{
			base.attack();
			// It attacks only when in range and the target lies on the side it is facing.
			if (this.dist_2_target < this.monster.AttackDis && this.diff_x * this.monster.getDir() > 0f && this.doAttack)
			{
				this.doAttack = false;
				this.monsterAnim.attack0();
			}
			if (this.monsterAnim.isAttacking())
			{
				AnimatorStateInfo currentAnimatorStateInfo = this.monsterAnim.animator.GetCurrentAnimatorStateInfo(0);
				float normalizedTime = currentAnimatorStateInfo.normalizedTime;
				// Three windows in the attack animation each map to 0..1, e.g. normalizedTime 0.15
				// gives (0.15-0.05)/0.2 = 0.5; outside them dashProgress stays 0.
				float dashProgress = 0f;
				if (normalizedTime > 0.05f && normalizedTime < 0.25f)
				{
					dashProgress = (normalizedTime - 0.05f) / 0.2f;
				}
				else if (normalizedTime > 0.3f && normalizedTime < 0.5f)
				{
					dashProgress = (normalizedTime - 0.3f) / 0.2f;
				}
				else if (normalizedTime > 0.55f && normalizedTime < 0.77f)
				{
					dashProgress = (normalizedTime - 0.55f) / 0.22f;
				}
				// Each window is passed as its own dash of strength 5 in the facing direction.
				Vector3 dashOffset = MyAI.dashX_sin_0_pi(this.monster.getDir(), 5f, dashProgress);
				this.monster.moveHandler.offset_x = dashOffset.x;
				this.monster.moveHandler.offset_y = dashOffset.y;
			}
		}

		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("move_ai_timer", this.move_ai_timer);
			saveDict.SetAttribute("to_pos", this.to_pos);
		}

		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("move_ai_timer", out this.move_ai_timer);
			saveDict.TryGetAttribute("to_pos", out this.to_pos);
		}

		private float move_ai_timer;

		private Vector3 to_pos;
	}
}

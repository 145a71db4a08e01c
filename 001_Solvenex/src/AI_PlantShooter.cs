/*
 * A rooted monster whose own move code only turns it toward the target. 0.5 s after start it is
 * moved to the other layer, and in range it fires an extra damage object that follows the target.
 */
using UnityEngine;
namespace Solvenex
{
	public class AI_PlantShooter : MonsterAI
	{
		protected override void Start()
		{
			base.Start();
			base.StartCoroutine(base.toOtherLayer(0.5f));
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			if (null == this.attack_target)
			{
				// Targets must be within 2 vertically, both when acquiring at 8.5 and when
				// re-searching at 15. A failed re-search keeps the old target.
				this.attack_target = MyAI.getNearesTransformLimitY(this.hero_layer.transform, base.transform, 8.5f, 2f);
			}
			else
			{
				Transform nearesTransformLimitY = MyAI.getNearesTransformLimitY(this.hero_layer.transform, base.transform, 15f, 2f);
				if (null != nearesTransformLimitY)
				{
					this.attack_target = nearesTransformLimitY;
				}
			}
		}

		protected override void discoverTarget()
		{
			base.discoverTarget();
			this.reset_target_time = 0.1f;
		}

		protected override void move()
		{
			base.move();
			// The 0.2 dead zone stops flipping when the target is nearly straight above or below,
			// and it never turns mid-attack.
			if (this.diff_x_abs > 0.2f && this.diff_x * this.monster.getDir() < 0f && !this.monsterAnim.isAttacking())
			{
				this.monster.moveHandler.needTurn = true;
			}
		}

		protected override void attack()
		{
			base.attack();
			if (this.dist_2_target < this.monster.AttackDis && this.diff_y_abs < 0.8f && this.doAttack)
			{
				this.doAttack = false;
				this.monsterAnim.attack0();
				this.turnToTarget();
				base.GetComponent<Extra_DamageObject>().fly_height = 0.85f;
				// BroadcastMessage reaches components on this object and its children.
				base.BroadcastMessage("MsgSetupIsFollowing", true);
				base.BroadcastMessage("MsgSetupAttackTarget", this.attack_target);
			}
		}
	}
}

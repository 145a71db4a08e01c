/*
 * Homing projectile. While enabled, it moves each frame toward its attack target in the xy plane
 * at speed units per second. Within 0.1 of the target it stops updating, plays its activate
 * animation and attaches itself to the target's "noumenon" child.
 */
using UnityEngine;

namespace Solvenex
{
	public class ChapterFinal_energyBall : FlyingObj
	{
		protected override void Update()
		{
			if (!this.isUsUpdate)
			{
				return;
			}
			base.Update();
			if (this.attack_target == null)
			{
				return;
			}
			Vector3 position = this.attack_target.transform.position;
			// Target's world position minus the ball's own local position. The Vector2 cast drops
			// z before normalizing.
			Vector2 normalized = ((Vector2)(position - base.transform.localPosition)).normalized;
			normalized = normalized * this.speed * Time.deltaTime;
			base.transform.localPosition += (Vector3)normalized;
			if (MyMath.Distance(position, base.transform.localPosition) < 0.1f)
			{
				this.Explode();
			}
		}

		public override void MsgSetupAttackTarget(int netId)
		{
			base.MsgSetupAttackTarget(netId);
		}

		private void Explode()
		{
			this.isUsUpdate = false;
			this.animator.CrossFade("activate", 0.1f);
			base.transform.parent = this.attack_target.transform.Find("noumenon");
			Vector3 position = this.attack_target.transform.position;
			position.y += 0.1f;
			position.z += 0.2f;
			base.transform.position = position;
		}

		public void Disappear()
		{
			this.animator.CrossFade("disappear", 0.1f);
		}

		private bool isUsUpdate = true;
	}
}

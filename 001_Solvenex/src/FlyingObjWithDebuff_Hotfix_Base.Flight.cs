/*
 * Subclasses FlyingObjWithDebuff so that every override only forwards to base. It also adds an
 * empty virtual Awake and OnDestroy and five empty AnimEvent hooks that take a string. A further
 * subclass can change flight, wall collision, targeting or animation-event handling by overriding
 * just the member it needs.
 */
using UnityEngine;
using UnityEngine.Analytics;

namespace Solvenex
{
	public partial class FlyingObjWithDebuff_Hotfix_Base : FlyingObjWithDebuff
	{
		protected virtual void Awake() {}

		protected override void Update() { base.Update();}


		protected virtual void OnDestroy() {}

		protected override void attackCollided() { base.attackCollided();}


		protected override void collideWall(DIR collide_dir) { base.collideWall(collide_dir);}


		public override void ExtraObjGenerator(Transform generator) { base.ExtraObjGenerator(generator);}


		protected override void FollowingFlying() { base.FollowingFlying();}


		public override void MsgIsFollowing(bool isFollowing) { base.MsgIsFollowing(isFollowing);}


		public override void MsgSetupAttackPos(Vector3 pos) { base.MsgSetupAttackPos(pos);}


		public override void MsgSetupAttackTarget(int netId) { base.MsgSetupAttackTarget(netId);}


		protected override void NormalFlying() { base.NormalFlying();}


		public override void SetFlyDir(float angle) { base.SetFlyDir(angle);}


		/// <summary>
		/// None of the five AnimEvent methods does anything until a subclass overrides it.
		/// </summary>
		public virtual void AnimEvent_1(string data) {}

		public virtual void AnimEvent_2(string data) {}

		public virtual void AnimEvent_3(string data) {}

		public virtual void AnimEvent_4(string data) {}

		public virtual void AnimEvent_5(string data) {}

	}
}

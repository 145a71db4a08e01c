/*
 * Sits between Anim_NormalArrow and the numbered Anim_NormalArrow_Hotfix classes. Each override
 * here only calls the base method with the same arguments, so behavior matches Anim_NormalArrow
 * until a derived class replaces one of them. Awake and OnDestroy hide the inherited members with
 * new and have empty bodies. AnimEvent_1 to AnimEvent_5 are empty virtual methods that take a
 * string, and a derived class may give them a body.
 */
using UnityEngine;
using ND;
using DrareRix;

namespace Solvenex {
    public class Anim_NormalArrow_Hotfix_Base : Anim_NormalArrow {
        protected virtual new void Awake() {
        }

        protected override void Start() {
            base.Start();
        }

        protected override void Update() {
            base.Update();
        }

        protected virtual new void OnDestroy() {
        }

        protected override void attackCollided() {
            base.attackCollided();
        }

        protected override void collideWall(DIR collide_dir) {
            base.collideWall(collide_dir);
        }

        public override void ExtraObjGenerator(Transform generator) {
            base.ExtraObjGenerator(generator);
        }

        protected override void FollowingFlying() {
            base.FollowingFlying();
        }

        public override void MsgIsFollowing(bool isFollowing) {
            base.MsgIsFollowing(isFollowing);
        }

        public override void MsgSetupAttackPos(Vector3 pos) {
            base.MsgSetupAttackPos(pos);
        }

        public override void MsgSetupAttackTarget(int netId) {
            base.MsgSetupAttackTarget(netId);
        }

        protected override void NormalFlying() {
            base.NormalFlying();
        }

        public override void SetFlyDir(float angle) {
            base.SetFlyDir(angle);
        }

        protected override void arrowFall() {
            base.arrowFall();
        }

        public virtual void AnimEvent_1(string data) {
        }

        public virtual void AnimEvent_2(string data) {
        }

        public virtual void AnimEvent_3(string data) {
        }

        public virtual void AnimEvent_4(string data) {
        }

        public virtual void AnimEvent_5(string data) {
        }
    }
}

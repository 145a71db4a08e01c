/*
 * Gives the holder's attacks a chance to knock coins out of the target. After pickup, the ring
 * listens to character-attack notifications. The master client alone checks that the attacker is
 * the owner, rolls the chance, spawns coins at the target, and sends an RPC so the owner's client
 * raises the passive-trigger event. A successful roll disables the ring until Update's countdown
 * re-enables it.
 */
using UnityEngine;
using System;
using Photon.Pun;
using Photon.Realtime;
namespace Solvenex {
    public class ThiefRing : PropTreasure, Observer {


        /// <summary>
        /// Compared against Random.Range(0, 100), which yields 0 to 99. With 30, rolls 0 through 30
        /// pass, which is 31 of 100.
        /// </summary>
        public float steal_money_pro = 30;
        /// <summary>
        /// This is a float, so the loop spawns the count rounded up: 2 gives 2 coins and 2.5 gives
        /// 3.
        /// </summary>
        public float coin_num = 2;

        float active_timer;
        float active_interval = 10;

        bool isCanActive = true;

        protected override void Start() {
            base.Start();
        }

        // Update is called once per frame
        void Update() {
            // Counts down only while disabled. The refill to active_interval sets the length of
            // the next pause.
            if (!isCanActive) {
                active_timer -= Time.deltaTime;
                if (active_timer < 0) {
                    active_timer = active_interval;
                    isCanActive = true;
                }
            }
        }//end update

        /// <summary>
        /// Unsubscribes on destroy so the attack subject stops holding this ring.
        /// </summary>
        void OnDestroy() {
            ClearSelfFromSub();
        }
        public void ClearSelfFromSub() {
            CharacterAttackSub.GetInstance().removeObserver(this);
        }

        protected override void PickUp() {
            base.PickUp();

            CharacterAttackSub.GetInstance().addObserver(this);


        }

        public void onNotify(ObEvent obEvent) {


            if (!PhotonNetwork.IsMasterClient) {
                return;
            }

            if (!isCanActive) {
                return;
            }
            /*  攻击目标为角色时触发  */
            if (obEvent.type == ObEventType.CharacterAttack) {

                if (this.props.Owner == null) {
                    return;
                }

                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                DropMoney(attackInfo);
            }
        }

        protected void DropMoney(AttackInfo attackInfo) {
            if (attackInfo.attacker == null) {
                return;
            }


            if (this.props.Owner == null) {
                return;
            }


            // The owner is matched by GameObject name.
            if (!attackInfo.attacker.name.Equals(this.props.Owner.transform.name)) {
                return;
            }





            if (UnityEngine.Random.Range(0, 100) <= steal_money_pro) {

                isCanActive = false;


                for (int i = 0; i < coin_num; ++i) {
                    ddSystem.itemDropSys.coin_dropSys.GetCoin(attackInfo.injurer.localPosition);
                }

                photonView.RPC("OnEventPropsActive", RpcTarget.All);

            }




        }//end drop money


        [PunRPC]
        protected void OnEventPropsActive() {

            if (this.props.Owner.IsOwner) {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(this.props);
            }

        }
    }//end class
}

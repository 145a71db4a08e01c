/*
 * Periodically imbues the holder's weapon with a chosen element. Only the client that owns this
 * object's PhotonView runs the countdown. It starts only after every client has loaded the scene
 * and the prop has been picked up by an owner. When the timer runs out, it sends an RPC so every
 * client applies the imbue, and the owner's client raises the passive-trigger event.
 */
using UnityEngine;
using System;
using Photon.Pun;
namespace Solvenex
{
    public class ImbueWeaponWithElementForce : PropTreasure
    {


        /// <summary>
        /// Seconds left before the next imbue. It ticks down only while the owner has no element
        /// imbue active.
        /// </summary>
        float imbue_timer = 1;
        const float imbue_interval = 10f;
        public WeaponImbue.WeaponImbueType element_type;
        protected override void Start()
        {
            base.Start();


        }


        // Update is called once per frame
        void Update()
        {


            if (!ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
            {
                return;
            }

            if (!photonView.isActived)
            {
                return;
            }
            if (!photonView.IsMine)
            {
                return;
            }

            if (!this.props.isPickup)
            {
                return;
            }

            if (this.props.Owner == null)
            {
                return;
            }

            // While the owner is already imbued, the timer is frozen, so an active imbue pushes
            // back the next one.
            if (imbue_timer > 0)
            {
                if (!this.props.Owner.IsImbueElement)
                {
                    imbue_timer -= Time.deltaTime;
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (!this.props.Owner.IsImbueElement)
                {
                    // Fires only if at least one hand has a weapon imbue slot. Otherwise the timer
                    // stays at or below zero and the check repeats each frame.
                    if (this.props.Owner.weaponImbue_lHand != null || this.props.Owner.weaponImbue_rHand != null)
                    {
                        // The next wait is 0.8 to 1.3 times imbue_interval, which is 8 to 13
                        // seconds with the 10 shown.
                        imbue_timer = UnityEngine.Random.Range(0.8f, 1.3f) * imbue_interval;

                        photonView.RPC("OnEventImbueWeaponWithElementForce", RpcTarget.All);
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
        }//end update



        [PunRPC]
        protected void OnEventImbueWeaponWithElementForce()
        {
            this.props.Owner.imbueWeapon(element_type);

            if (this.props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(this.props);
            }

        }


        protected override void PickUp()
        {
            base.PickUp();
            // A fresh pickup waits 2 seconds before the first imbue.
            imbue_timer = 2;

        }//end pick up



    }//end class
}

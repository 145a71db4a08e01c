/*
 * When picked up, it registers itself on the owner as its scabbard. Trigger announces the passive
 * trigger, but only on the client that controls the owner.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using InControl;

namespace Solvenex
{
    public class Scabbard : PropTreasure
    {
        protected override void PickUp()
        {
            base.PickUp();
            props.Owner.scabbard = this;
        }

        public void Trigger()
        {
            if (props.Owner != null && props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
            }
        }
    }

}

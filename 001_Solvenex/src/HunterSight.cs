/*
 * On pickup, uses BroadcastMessage to call MsgSetupIsFollowing with true on the owner and its
 * children.
 */
using UnityEngine;

namespace Solvenex
{
    public class HunterSight : PropTreasure
    {
        protected override void PickUp()
        {
            base.PickUp();
            props.Owner.BroadcastMessage("MsgSetupIsFollowing", true);
        }
    }
}

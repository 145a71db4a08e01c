/*
 * On pickup, sets the owner's bag size to bag_size; on clients that don't own the character, it
 * also updates that character's status panel.
 */
using UnityEngine;

namespace Solvenex
{
    public class LuxuryBackpack : PropTreasure
    {
        public int bag_size = 10;

        protected override void PickUp()
        {
            base.PickUp();
            ddSystem.bagMgr.GetBagSystem(props.Owner.NetId).bag_size = bag_size;

            if (!props.Owner.IsOwner)
            {
                UIMgr.Instance.gameUI.GetCharacterStatus(props.Owner.name).ChangeBagSize(bag_size);
            }
        }
    }
}

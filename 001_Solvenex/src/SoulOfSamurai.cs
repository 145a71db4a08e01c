/*
 * Adds addAttack and addCritical to the owner while the owner's weapon is one of four listed
 * categories, and removes them otherwise. Update checks this every frame. buffOwner records which
 * hero received the bonus, so it can be taken back after the item is dropped or changes owner.
 * Nothing is applied until the owner's bag exists.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using InControl;
using System;

namespace Solvenex
{
    public class SoulOfSamurai : PropTreasure
    {
        public int addAttack;
        public int addCritical;
        private bool isBuffAdded = false;
        private Hero buffOwner;

        protected override void PickUp()
        {
            base.PickUp();
        }

        void Update()
        {
            // Runs before the other checks, so the bonus is removed even when the item is no
            // longer picked up or has no owner.
            if (isBuffAdded && (!props.isPickup || !object.ReferenceEquals(buffOwner, props.Owner)))
            {
                ChangeBuffState(false);
            }
            if (!props.isPickup)
            {
                return;
            }
            if (props.Owner == null)
            {
                return;
            }
            if (!ddSystem.bagMgr.IsHadBag(props.Owner.NetId))
            {//刚拿到的时候
                return;
            }
            switch (props.Owner.Weapon.category)
            {
                case Equipment.EquipCategory.SINGLE_HANDED_MELEE:
                case Equipment.EquipCategory.Dual_Sword:
                case Equipment.EquipCategory.STAFF:
                case Equipment.EquipCategory.SPEAR:
                    {
                        if (isBuffAdded == false)
                        {
                            ChangeBuffState(true);
                        }
                        break;
                    }
                default:
                    {
                        if (isBuffAdded == true)
                        {
                            ChangeBuffState(false);
                        }
                        break;
                    }
            }
        }

        void ChangeBuffState(bool isAdd)
        {
            // The bonus is taken back from the hero who got it, even once the item changed hands.
            Hero owner = isAdd ? props.Owner : buffOwner;
            buffOwner = isAdd ? owner : null;
            // +1 adds and -1 subtracts the same amounts, so a remove exactly undoes the earlier
            // add. PickUpRectfyProper is then called on the hero whose values changed.
            int v = isAdd ? 1 : -1;
            owner.Attribute.Attack += addAttack * v;
            owner.Attribute.Critical += addCritical * v;
            isBuffAdded = isAdd;
            owner.PickUpRectfyProper();
        }
    }

}

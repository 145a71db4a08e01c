/*
 * Sets the owner's emergency medical kit flag on pickup, after the base pickup logic.
 */
using UnityEngine;

namespace Solvenex
{
    public class EmergencyMedicalKit : PropTreasure
    {
        protected override void PickUp()
        {
            base.PickUp();
            props.Owner.isEmergencyMedicalKit = true;
        }
    }
}

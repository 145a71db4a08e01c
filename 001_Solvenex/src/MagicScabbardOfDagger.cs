/*
 * On pickup, copies scabbardType onto the owner's magicScabbardType; None is the default when the
 * inspector sets no element.
 */
using UnityEngine;

namespace Solvenex
{
    public class MagicScabbardOfDagger : PropTreasure
    {
        public enum MagicScabbardType
        {
            None,

            Fire,
            Ice,
            Poison,
            Electric,
        }
        public MagicScabbardType scabbardType = MagicScabbardType.None;

        protected override void PickUp()
        {
            base.PickUp();
            props.Owner.magicScabbardType = scabbardType;
        }
    }
}

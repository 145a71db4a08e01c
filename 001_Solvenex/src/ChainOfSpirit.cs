/*
 * Picking it up only sets the owner's isChainOfSpirit flag to true.
 */
using UnityEngine;

namespace Solvenex {
public class ChainOfSpirit : PropTreasure
    {
        protected override void PickUp()
        {
            base.PickUp();
            props.Owner.isChainOfSpirit = true;
        }
    }
}

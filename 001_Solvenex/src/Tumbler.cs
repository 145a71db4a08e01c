/*
 * On pickup, sets the owner's isTumbler flag; nothing else happens in this class.
 */
using UnityEngine;
using Photon.Pun;
namespace Solvenex
{
    public class Tumbler : PropTreasure
    {
        protected override void PickUp()
        {
            base.PickUp();

            /**********  Player Property   **********/
            props.Owner.isTumbler = true;
            /**********************************************/



        }
    }//end class
}

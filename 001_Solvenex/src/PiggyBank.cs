/*
 * Raises the owner's attack by one point per each_atk_money coins held, up to max_add_atk, and
 * keeps the bonus matched to the money every frame.
 */
using UnityEngine;

namespace Solvenex
{
    public class PiggyBank : PropTreasure
    {
        public int max_add_atk;
        public int each_atk_money;

        int cur_add_atk;

        protected override void PickUp()
        {
            base.PickUp();

            cur_add_atk = 0;
            // curValue mirrors the bonus so ResetLevel can restore it.
            props.curValue = cur_add_atk;
        }

        protected void ResetLevel()
        {
            cur_add_atk = props.curValue;
        }

        void Update()
        {
            if (!props.isPickup)
                return;

            if (props.Owner == null)
                return;

            if (!ddSystem.bagMgr.IsHadBag(props.Owner.NetId))
                return;

            // Integer division rounds down: 250 coins with each_atk_money 100 gives 2.
            // each_atk_money must be nonzero.
            int new_add_atk = ddSystem.bagMgr.GetBagSystem(props.Owner.NetId).GetMoney() / each_atk_money;
            if (new_add_atk > max_add_atk)
                new_add_atk = max_add_atk;

            if (new_add_atk != cur_add_atk)
            {
                // Only the difference is applied, so the existing bonus is not counted twice, and
                // losing money lowers attack again.
                int delta_add_atk = new_add_atk - cur_add_atk;

                props.Owner.Attribute.Attack += delta_add_atk;

                props.Owner.PickUpRectfyProper();

                cur_add_atk = new_add_atk;
                props.curValue = cur_add_atk;
            }
        }
    }
}

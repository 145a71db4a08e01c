/*
 * Registers itself on the owner as vip_card at pickup, scales prices by discount_percent, and
 * shows or hides a discount tip in the game UI. The tip object is created on the first ShowTips
 * call and reused by later calls.
 */
using Photon.Pun;
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class ShopVIPCard : PropTreasure
    {
        public GameObject disCountTips_prefab;
        public int discount_percent = 80;
        private DiscountCardEffect disCountTips;

        protected override void Start()
        {
            base.Start();
        }

        protected override void PickUp()
        {
            base.PickUp();
            props.Owner.vip_card = this;
        }

        public int Discount(int price)
        {
            // A percent of the price, rounded to the nearest integer: 80 on a price of 37 gives
            // 29.6, so 30.
            return Mathf.RoundToInt((float)price * (float)discount_percent / 100.0f);
        }

        [DoNotRename]
        public void ShowTips(int price)
        {
            if (props.Owner == null)
            {
                return;
            }
            // No tip is shown while the owner can buy for free.
            if (props.Owner.IsFreeToBuy)
            {
                return;
            }
            if (null != disCountTips)
            {
                disCountTips.Show(price);
                return;
            }
            GameObject countObj = Instantiate(disCountTips_prefab);
            countObj.transform.SetParent(UIMgr.Instance.gameUI.transform);
            countObj.transform.localScale = Vector3.one;
            // Placed first among the game UI's children, so later siblings draw over it.
            countObj.transform.SetSiblingIndex(0);
            disCountTips = countObj.GetComponent<DiscountCardEffect>();
            disCountTips.owner = props.Owner.tip;
            disCountTips.Show(price);
        }

        public void HideTips()
        {
            if (null != disCountTips)
            {
                disCountTips.Hide();
            }
        }
    }

}

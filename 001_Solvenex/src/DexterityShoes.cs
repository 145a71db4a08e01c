using UnityEngine;

namespace Solvenex
{
    public class DexterityShoes : PropTreasure
    {
        public float speedAddPercet = 0.2f;
        // Start is called before the first frame update
        protected override void Start()
        {
            base.Start();
        }

        protected override void PickUp()
        {
            base.PickUp();
            // Adds to the factor and is never removed, so each pickup stacks another 20 percent by
            // default.
            props.Owner.moveSpeed_factor += speedAddPercet;
        }
    }
}

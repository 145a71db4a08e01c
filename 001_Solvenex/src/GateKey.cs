/*
 * A key item whose local pickup check accepts any player id without further conditions.
 */
using UnityEngine;

namespace Solvenex
{
    public class GateKey : Item
    {
        protected override void Start()
        {
            base.Start();
        }

        public override bool PickUpOnLocal(int player_id)
        {
            return true;
        }

    }
}

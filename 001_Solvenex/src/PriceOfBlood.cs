/*
 * Each time the owner is hit, rolls a shared-seed chance to drop coins at the owner's position.
 * Coins are spawned only by the master client, and only the owning client reports the trigger.
 */
using UnityEngine;

namespace Solvenex
{
    public class PriceOfBlood : PropTreasure, Observer
    {
        public int coin_drop_rate = 30;
        public float coin_num = 1;

        protected override void PickUp()
        {
            base.PickUp();

            CharacterBeAttackedSub.GetInstance().addObserver(this);
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.CharacterBeAttacked)
            {
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                DropMoney(attackInfo);
            }
        }

        private void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            CharacterBeAttackedSub.GetInstance().removeObserver(this);
        }

        // 掉钱
        protected void DropMoney(AttackInfo attackInfo)
        {
            // Ignores hits on others. props.Owner must be set, since it is not null-checked here.
            if (!attackInfo.injurer.name.Equals(props.Owner.transform.name))
            {
                return;
            }
            
            // Seeds Unity's random from Sync_Seed so all clients roll the same 0..99 value, lets
            // the owner pick the next seed, then restores the global state.
            Random.State temp = Random.state;
            Random.InitState(props.Sync_Seed);
            int seed = Random.Range(0, 100);
            
            if (props.IsOwner)
                props.Sync_Seed = Random.Range(-2147483647, 2147483646);

            Random.state = temp;
            
            // Uses <=, so coin_drop_rate 30 passes 0 to 30: 31 in 100.
            if (seed <= coin_drop_rate)
            {
                // coin_num is a float compared with the int index: 1 gives one coin, and 1.5 gives
                // two.
                for (int i = 0; i < coin_num; ++i)
                {
                    if (Photon.Pun.PhotonNetwork.IsMasterClient)
                    {
                        ddSystem.itemDropSys.coin_dropSys.GetCoin(attackInfo.injurer.localPosition);
                    }
                }

                if (props.Owner.IsOwner)
                {
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                }
            }
        }
    }
}

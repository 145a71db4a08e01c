/*
 * Sometimes doubles coin pickups. After pickup it observes money-pickup events. When the picker's
 * name matches the owner's, it rolls 0–99 from the shared seed and restores the global Random
 * state afterwards. Only the owner picks the next seed.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Solvenex
{
    public class MoneyDuplicator : PropTreasure , Observer
    {
        public int copy_rate = 50;//复制币的概率
        protected override void PickUp()
        {
            base.PickUp();
            PickUpMoneySub.GetInstance().addObserver(this);
        }
    
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.PickUpMoney)
            {
                if (props.Owner == null)
                {
                    return;
                }
    
                MoneyPickInfo info = (MoneyPickInfo)(obEvent.obj);
                Copying(info);
            }
        }
    
        void OnDestroy()
        {
            ClearSelfFromSub();
        }
    
        public void ClearSelfFromSub()
        {
            PickUpMoneySub.GetInstance().removeObserver(this);//从被动触发道具发放者中移出自己
        }

        void Copying(MoneyPickInfo info)
        {
            if (!info.picker.name.Equals(props.Owner.transform.name))
            {
                return;
            }
            UnityEngine.Random.State tmp_state = UnityEngine.Random.state;
            UnityEngine.Random.InitState(props.Sync_Seed);
            int result = UnityEngine.Random.Range(0, 100);
            if (props.IsOwner)
                props.Sync_Seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
            UnityEngine.Random.state = tmp_state;

            // copy_rate 50 passes on 0–49; picking up 7 coins then adds another 7 through
            // AddMoneyOnServer.
            if (result < copy_rate)//触发
            {
                ddSystem.bagMgr.GetBagSystem(props.Owner.NetId).AddMoneyOnServer(info.num, true);
            }
        }
    }
}

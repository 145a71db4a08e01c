/*
 * Gives the owner a chance, on each effective stage change, to be allowed an extra chest. PickUp
 * stores this item on the owner and subscribes to stage-change events. onNotify rolls 0–99 from
 * the shared seed, after which the owner's client picks the next seed. A roll below
 * drop_chest_percent sets IsCanBornOtherChest. Trigger only reports the passive trigger on the
 * owner's client.
 */
using UnityEngine;
namespace Solvenex
{
    public class FourLeafClover : PropTreasure, Observer
    {
        public int drop_chest_percent = 25;

        protected override void PickUp()
        {
            base.PickUp();
            props.Owner.fourLeafClover = this;
            EffectiveStageChangeSub.GetInstance().addObserver(this);
        }
        
        public void onNotify(ObEvent obEvent)
        {
            
            if (null == props.Owner)
            {
                Debug.LogWarning("props owner === null");
                return;
            }
            if (obEvent.type == ObEventType.EffectiveStageChange)
            {
                if (null == props.Owner)
                {
                    return;
                }
                // Unity's global random state is saved and restored around the seeded roll, so
                // other random use is not affected.
                var state = UnityEngine.Random.state;
                UnityEngine.Random.InitState(props.Sync_Seed);
                int roll = UnityEngine.Random.Range(0, 100);
                if(props.IsOwner)
                props.Sync_Seed = UnityEngine.Random.Range(-2147483647, 2147483646);
                UnityEngine.Random.state = state;
                // With the default of 25, rolls 0 to 24 succeed, which is 25 percent. A failed
                // roll leaves the flag as it was; it is never cleared here.
                if (roll < drop_chest_percent)
                {
                    props.Owner.IsCanBornOtherChest = true;
                }
            }
        }
        public void ClearSelfFromSub()
        {
            EffectiveStageChangeSub.GetInstance().removeObserver(this);
        }
        void OnDestroy()
        {
            ClearSelfFromSub();
        }
        public void Trigger()
        {
            if (props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
            }
        }
    }
}

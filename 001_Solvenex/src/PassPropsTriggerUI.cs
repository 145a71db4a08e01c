/*
 * Shows passive prop activations on a hero's status card, using a ring of display slots. It
 * subscribes to the passive-prop trigger subject and keeps only events for props owned by the
 * parent card's hero. A prop whose passive type is already showing in any slot is ignored. Each
 * prop is offered to the slot at cur_index: if that slot accepts, the index moves on round-robin;
 * otherwise the prop is queued and Update retries the queue head every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Solvenex
{
    public class PassPropsTriggerUI : MonoBehaviour ,Observer
    {
        public List<UIPassviePropUnit> props_item_list;

        int cur_index;
        /// <summary>
        /// Slot count cached in Start. With three slots, cur_index cycles 0, 1, 2, 0.
        /// </summary>
        int list_count;

        List<Props> waitingList;

        UICharacterStatus charaStatus;

        // Use this for initialization
        void Start()
        {
            charaStatus = transform.parent.GetComponent<UICharacterStatus>();

            PassivePropsTriggerSub.GetInstance().addObserver(this);

            waitingList = new List<Props>();

            list_count = props_item_list.Count;
        }

        private void Update()
        {
            if (waitingList.Count <= 0)
            {
                return;
            }

            var props = waitingList[0];

            // Only the head of the queue is retried, so props are placed first-in first-out, and
            // later props wait even if they could fit.
            if (props_item_list[cur_index].PropsTrigger(props) == true)
            {
                cur_index = (cur_index + 1) % list_count;
                waitingList.Remove(props);
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.PassivePropsTrigger)
            {
                Props props = (Props)obEvent.obj;

                if(props.Owner == null)
                {
                    return;
                }

                if(props.Owner != charaStatus.owner)
                {
                    return;
                }

                for (int i = 0; i < list_count; i++)
                {
                    if (props_item_list[i].props != null && props_item_list[i].props.passive_type == props.passive_type)
                    {
                        return;
                    }
                }

                if (props_item_list[cur_index].PropsTrigger(props) == true)
                {
                    cur_index = (cur_index + 1) % list_count;
                }
                else
                {
                    waitingList.Add(props);
                }
            }
        }

        public void ClearSelfFromSub()
        {
            PassivePropsTriggerSub.GetInstance().removeObserver(this);
        }

        /// <summary>
        /// Unsubscribing on destroy stops the subject from notifying a destroyed card.
        /// </summary>
        void OnDestroy()
        {
            ClearSelfFromSub();
        }
    }
}

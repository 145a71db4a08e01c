/*
 * Runs a networked pedestal that holds a stock of items and shows one at a time. The master client
 * tops the stock up toward itemNum and feeds extra stock into a picker's existing stack. Once the
 * shown item is taken, it chooses the next one, names it to the other clients, and prunes taken or
 * destroyed entries. Other clients keep the shown item under the noumenon child and reveal the
 * item the master names. DelaySetPosition is the shared reveal step: it waits, may play an effect,
 * then shows the item at its resting spot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class PVP_Pedestal_Infinite : Photon.Pun.MonoBehaviourPun
    {
        public int itemNum = 9;
        public float delayBornTime = 5f;
        public Transform pickup_transform;
        public bool randomSupply;
        public Props.ActiveCategory props_type;
        /// <summary>
        /// When set, every shown item after the first is revealed after delayBornTime with the
        /// effect; otherwise the reveal uses a delay of 1.
        /// </summary>
        public bool isDelayBornItem;
        public GameObject effectPrefab;
        public string effectAudioName;
        private GameObject effectObj;
        [HideInInspector]
        public int bombDamage;
        private bool isBomb;

        private bool isStart;

        DDSystem ddSystem;


        private List<Item> props_list;
        private Item cur_props_show;

        bool isBorning;
        bool isInit;

        void Start()
        {
            props_list = new List<Item>();

            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            if (props_type == Props.ActiveCategory.Bomb)
            {
                isBomb = true;
            }
        }
        void Update()
        {
            if (photonView.isActived == false)
            {
                return;
            }
            if (Photon.Pun.PhotonNetwork.IsMasterClient == false)
            {
                // On non-master clients, an unpicked shown item that has left the noumenon child
                // is dropped and put back at (0, -0.05) under it.
                if (cur_props_show != null && false == cur_props_show.isPickup && cur_props_show.transform.parent != transform.Find("noumenon"))
                {
                    cur_props_show.GetComponent<DropEntity>().Drop(0, 0, new Vector3(0, -0.05f, 0));
                    cur_props_show.transform.parent = transform.Find("noumenon");
                    cur_props_show.transform.localPosition = new Vector3(0, -0.05f, 0);
                }
                return;
            }
            // BornAnItem runs at most once per frame, but with randomSupply off one call can add
            // several props.
            if (props_list.Count < itemNum)
            {
                BornAnItem();
            }

            if (cur_props_show != null && cur_props_show.isPickup && !isBorning)
            {
                // Stock is handed over only when the picker's bag already holds a stack under this
                // item name. isBorning stops this from running again until a new item is shown.
                if (ddSystem.bagMgr.GetBagSystem(cur_props_show.Owner.NetId).item_stack.ContainsKey(cur_props_show.itemName))
                {
                    //补充道具
                    isBorning = true;
                    // With itemNum 9 and a stack of 6, pickups are requested until the stack
                    // reaches 9, so 3 more are taken. pickups_left caps the total at 8 whatever the stack
                    // size.
                    int pickups_left = itemNum - 1;
                    int current_num = (int)ddSystem.bagMgr.GetBagSystem(cur_props_show.Owner.NetId).item_stack[cur_props_show.itemName];
                    for (int i = 0; i < props_list.Count; i++)
                    {
                        if (current_num < 9 && pickups_left > 0 && props_list[i] != null && false == props_list[i].isPickup)
                        {
                            pickups_left--;
                            current_num++;
                            if (null != cur_props_show.Owner)
                            {
                                // Each request is sent to the master as RpcOwnerPickUp through the
                                // owner's view, carrying the stock item's NetId.
                                cur_props_show.Owner.photonView.RPC("RpcOwnerPickUp", Photon.Pun.RpcTarget.MasterClient, props_list[i].NetId);
                            }
                        }
                        if (current_num >= 9 || pickups_left <= 0)
                        {
                            break;
                        }
                    }
                }
            }
            else if (cur_props_show != null && false == cur_props_show.isPickup)
            {
                // On the master, an unpicked shown item that has left noumenon is likewise dropped
                // and reparented.
                if (cur_props_show.transform.parent != transform.Find("noumenon"))
                {
                    cur_props_show.GetComponent<DropEntity>().Drop(0, 0, new Vector3(0, -0.05f, 0));
                    cur_props_show.transform.parent = transform.Find("noumenon");
                    cur_props_show.transform.localPosition = new Vector3(0, -0.05f, 0);
                }
            }
            // Picks the last unpicked entry in the list as the new shown item. isSearching stops the loop
            // from choosing more than one.
            if (cur_props_show == null || cur_props_show.isPickup)
            {
                bool isSearching = true;
                for (int i = props_list.Count - 1; i >= 0; i--)
                {
                    if (isSearching && props_list[i] != null && false == props_list[i].isPickup)
                    {
                        props_list[i].transform.parent = transform.Find("noumenon");
                        cur_props_show = props_list[i];
                        isBorning = false;
                        isSearching = false;
                        // The first item chosen always takes the short path, even with
                        // isDelayBornItem set, because isInit is still false then.
                        if (isDelayBornItem && isInit)
                        {
                            StartCoroutine(DelaySetPosition(delayBornTime, true));
                            photonView.RPC("SetCurPropsShow", Photon.Pun.RpcTarget.Others, cur_props_show.NetId, delayBornTime, true);
                        }
                        else
                        {//初始化
                            if (!isInit)
                            {
                                isInit = true;
                                StartCoroutine(DelaySetPosition(1));
                                // Only the first item is placed at its resting spot at once; later
                                // ones stay at (1000, 1000) until DelaySetPosition moves them.
                                cur_props_show.transform.localPosition = new Vector3(0, -0.05f, 0);
                                photonView.RPC("SetCurPropsShow", Photon.Pun.RpcTarget.Others, cur_props_show.NetId, 1f, false);
                            }
                            else
                            {
                                StartCoroutine(DelaySetPosition(1));

                                photonView.RPC("SetCurPropsShow", Photon.Pun.RpcTarget.Others, cur_props_show.NetId, 1f, false);

                            }

                        }
                    }
                }
            }

            // At most one taken or destroyed entry is removed per frame, so several such entries
            // are cleared over several frames.
            int index = -1;
            for (int i = 0; i < props_list.Count; i++)
            {
                if (props_list[i] == null || props_list[i].isPickup)
                {
                    index = i;
                    break;
                }
            }
            if (index != -1)
            {
                props_list.RemoveAt(index);
            }
            if (cur_props_show == null || cur_props_show.isPickup)
            {
                // The shown item is also removed by reference; Remove changes nothing when it is
                // no longer in the list.
                props_list.Remove(cur_props_show);
            }
        }

        [Photon.Pun.PunRPC]
        private void SetCurPropsShow(int net_id, float delay_time, bool isPlayEffect = false)
        {
            Photon.Pun.PhotonView view = Photon.Pun.PhotonView.Find(net_id);
            if (null != view)
            {
                cur_props_show = view.gameObject.GetComponent<Item>();
            }

            if (null == cur_props_show)
            {
                return;
            }
            cur_props_show.gameObject.SetActive(false);
            StartCoroutine(DelaySetPosition(delay_time + 0.5f, isPlayEffect));
        }


        private void BornAnItem()
        {
            // A random supply clone gives one entry per call; otherwise every active prop of
            // props_type from propsMgr is added.
            if (randomSupply)
            {
                Supply item = ddSystem.supplyMgr.getSupplyColneByRandom();
                item.gameObject.SetActive(true);
                item.transform.parent = transform.Find("noumenon");
                // New items are parked at (1000, 1000) under noumenon, away from the resting spot,
                // with ParentId set to this pedestal's view ID.
                item.transform.localPosition = new Vector3(1000, 1000, 0);
                item.IsForSale = false;
                item.ParentId = photonView.ViewID;
                item.transform.Find("shadow").GetComponent<BoxCollider2D>().size = new Vector2(6, 4);
                props_list.Add(item);
            }
            else
            {
                var props = ddSystem.propsMgr.GetActivedPropsByType(props_type);
                foreach (Props item in props)
                {
                    item.gameObject.SetActive(true);
                    item.transform.parent = transform.Find("noumenon");
                    item.transform.localPosition = new Vector3(1000, 1000, 0);
                    item.IsForSale = false;
                    item.ParentId = photonView.ViewID;
                    item.transform.Find("shadow").GetComponent<BoxCollider2D>().size = new Vector2(6, 4);
                    if (isBomb && bombDamage > 0)
                    {
                        item.GetComponent<Bomb>().bomb_damage = bombDamage;
                    }
                    props_list.Add(item);
                }
            }
        }



        /// <summary>
        /// 1.3 s is taken off the first wait and waited again afterwards, so without the effect the
        /// item appears delayTime after the call. With 5 the waits are 3.7 and 1.3; with 1 the
        /// first wait is clamped to 0 and the item appears after 1.3. Playing the effect adds 4.1,
        /// so 5 with the effect gives 3.7 then 5.4.
        /// </summary>
        IEnumerator DelaySetPosition(float delayTime, bool isPlayEffect = false)
        {
            float delayShowTime = 1.3f;
            delayTime = delayTime - delayShowTime;
            if (delayTime <= 0)
            {
                delayTime = 0;
            }
            yield return new WaitForSeconds(delayTime);
            if (null != effectPrefab)
            {
                // The effect object is fetched once and reused by later reveals. It sits under
                // noumenon/particleEffect with an offset built from that node's local position,
                // 0.4 lower and 0.1 further on z.
                if (null == effectObj)
                {
                    effectObj = ddSystem.effectsMgr.getEffectByName(effectPrefab.name);
                    effectObj.transform.parent = transform.Find("noumenon/particleEffect");
                    Vector3 pos = effectObj.transform.parent.localPosition;
                    pos.y = pos.y + transform.Find("noumenon/particleEffect").localPosition.y - 0.4f;
                    pos.z = pos.z + 0.1f;
                    effectObj.transform.localPosition = pos;
                }

                if (isPlayEffect)
                {
                    isPlayEffect = false;
                    ParticleSystem ps = effectObj.GetComponent<ParticlePlayEvent>().particle_System[0];
                    delayShowTime += 4.1f;
                    if (ps != null)
                    {
                        ps.Play();
                        if (!effectAudioName.Equals(""))
                        {
                            ddSystem.audioMgr.playSoundEffect(effectAudioName, false, false, true);
                        }
                        float f = ps.startLifetime;
                        ps.startLifetime = f;
                    }
                    else
                    {
                        Debug.LogError("ps == null   " + transform.name);
                    }
                }
            }

            yield return new WaitForSeconds(delayShowTime);
            // Whatever cur_props_show is when the wait ends is the item shown, so a newer choice
            // made during the wait is the one revealed.
            cur_props_show.gameObject.SetActive(true);
            cur_props_show.transform.localPosition = new Vector3(0, -0.05f, 0);
        }
    }
}

/*
 * Gives the hero NPC-linked perks. The treasure type marks the hero free to buy on TakeEffect. The
 * weapon type subscribes to stage changes in Start, and on each change the master client gives
 * bomb-category active props to the owner. GiveActivedProp finds an owning hero if none was
 * recorded, skips the gift when the bag is full for the first bomb, and starts one coroutine per
 * prop that waits until the prop is ready before handing it over.
 */
using System;
using Photon.Pun;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Solvenex
{
    public class NpcGivePropsGenius : Genius, Observer
    {
        public NPCType type;
        /// <summary>
        /// How many props each stage change gives; the bag check uses the same count.
        /// </summary>
        private int giveActivedPropsNum = 1;


        private Hero owner;
        private DDSystem ddSystem;


        protected override void Start()
        {
            base.Start();

            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            if (type == NPCType.Weapon)
            {
                EffectiveStageChangeSub.GetInstance().addObserver(this);
            }

        }


        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);
            owner = h;

            if (type == NPCType.Treature)
            {
                owner.IsFreeToBuy = true;
            }
        }


        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.EffectiveStageChange)
            {
                // Only the master client hands out props.
                if (!PhotonNetwork.IsMasterClient)
                    return;

                GiveActivedProp();

            }
        }

        void GiveActivedProp()
        {
            // Without a recorded owner, the last hero in ddSystem.heros with IsOwner set is used.
            if (owner == null)
            {
                foreach (Hero h in ddSystem.heros)
                {
                    if (h.IsOwner)
                        owner = h;
                }
            }

            List<Props> drop_props_list = ddSystem.propsMgr.GetActivedPropsByType(Props.ActiveCategory.Bomb);


            // Bag fullness is checked against the first prop for the whole gift count.
            if (ddSystem.bagMgr.GetBagSystem(owner.NetId).IsItemFull(drop_props_list[0], giveActivedPropsNum))
                return;

            for (int i = 0; i < giveActivedPropsNum; i++)
            {
                Props drop_props = drop_props_list[i];

                StartCoroutine(DelayGiveProp(drop_props));
            }


        }


        void OnDestroy()
        {
            ClearSelfFromSub();
        }


        public void ClearSelfFromSub()
        {
            EffectiveStageChangeSub.GetInstance().removeObserver(this);
        }



        IEnumerator DelayGiveProp(Props drop_props)
        {
            // Checks at least once, then every half second, until the prop exists and reports
            // ready.
            do
            {
                yield return new WaitForSeconds(0.5f);
            }
            while (drop_props == null || !drop_props.IsReadyForEachClients_AlwaysTrueOnOthers);

            drop_props.GetWithoutPickOnServer(owner.NetId);
        }


    }
}

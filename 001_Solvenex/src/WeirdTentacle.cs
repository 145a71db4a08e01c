/*
 * Summons a tentacle helper once enough damage has been taken. On the owner's client, Update ticks
 * a one-second lockout and keeps the threshold at 80% of max HP, with a floor of 100. onNotify
 * adds each hit's real_damage to a running total; once past the threshold, it resets the total and
 * sends an RPC with a random seed. Every client then spawns the tentacle at the owner, tells it
 * its owner and owner type, gives it the same seed and marks it passive.
 */
using UnityEngine;
using System;
using Photon.Pun;
using Photon.Realtime;
namespace Solvenex
{
    public class WeirdTentacle : PropTreasure, Observer
    {


        /// <summary>
        /// Fraction of max HP used as the damage threshold.
        /// </summary>
        public float trigger_basedOn_playerMaxHP = 0.8f;

        /// <summary>
        /// Damage taken since the last summon.
        /// </summary>
        float trigger_counter;
        int trigger_baseValue = 100;

        public GameObject tentacle_skill_prefab;


        float trigger_interval_timer = 1f;

        private void Update()
        {
            if (this.props.Owner == null)
            {
                return;
            }

            if(!this.props.Owner.IsOwner)
            {
                return;
            }
            if (trigger_interval_timer > 0)
            {
                trigger_interval_timer -= Time.deltaTime;
            }


            // The threshold is the truncated product when above 100, otherwise 100. maxHp 200
            // gives 160; maxHp 100 gives 80, so the threshold is 100.
            int v = (int)(this.props.Owner.propertiesInspector.maxHp * this.trigger_basedOn_playerMaxHP);
            if (v > 100)
            {
                trigger_baseValue = v;
            }
            else
            {
                trigger_baseValue = 100;
            }
        }


        /*   To be attacked    */
        public void onNotify(ObEvent obEvent)
        {
            if(this.props.Owner == null)
            {
                return;
            }

            if(!this.props.Owner.IsOwner)
            {
                return;
            }

            // Hits during the lockout are not added to trigger_counter at all.
            if (trigger_interval_timer > 0)
            {
                return;
            }

            /*  攻击目标为角色时触发  */
            if (obEvent.type == ObEventType.CharacterBeAttackedAfter)
            {
                if (this.props.Owner == null)
                {
                    return;
                }

                AttackInfo attackInfo = (AttackInfo)obEvent.obj;

                if (attackInfo != null)
                {
                    if (attackInfo.injurer == null)
                    {
                        return;
                    }
                    if (attackInfo.injurer.name != this.props.Owner.transform.name)
                    {
                        return;
                    }

                    if(!this.props.Owner.IsAlive)
                    {
                        return;
                    }



                    trigger_counter += attackInfo.real_damage;
                    // The comparison is strictly greater. With a threshold of 160, hits of 70, 60
                    // and 40 reach 170 and fire, while exactly 160 would not.
                    if (trigger_counter > trigger_baseValue)
                    {
                        trigger_counter = 0;
                        trigger_interval_timer = 1;
                        // One seed drawn here goes to every client, so each copy receives the same
                        // value through setSeed. The int Range excludes its max, so the seed lies
                        // between int.MinValue+1 and int.MaxValue-2.
                        photonView.RPC("OnEventTriggerTentacle", RpcTarget.All
                            , UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1));
                    }//end if 


                }//end if 

                /**************************************************************/

            }//end if 
        }//end on notify


        [PunRPC]
        protected void OnEventTriggerTentacle(int seed)
        {
            if (this.props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(this.props);
            }

            GameObject monsterObj = GameObject.Instantiate(tentacle_skill_prefab);
            monsterObj.transform.position = this.props.Owner.transform.position;

            // BroadcastMessage calls the named method on every component of the object and its
            // children.
            monsterObj.BroadcastMessage("MsgSetupOwner", this.props.Owner.NetId);
            monsterObj.BroadcastMessage("MsgSetupOwnerType", Creature.CreatureType.Player);


            monsterObj.GetComponent<ExtraObjInNet>().setSeed(seed);



            monsterObj.GetComponent<EvilOldOne>().isPassive = true;


        }


        protected override void PickUp()
        {
            base.PickUp();

            CharacterBeAttackedAfterSub.GetInstance().addObserver(this);
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }
        public void ClearSelfFromSub()
        {
            CharacterBeAttackedAfterSub.GetInstance().removeObserver(this);
        }

    }//end class
}

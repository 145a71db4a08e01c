/*
 * On the master client, drops a soul crystal near the owner each time the owner's soul count has
 * grown by trigger_interval since the last drop. PickUp caches the owner's bag and records the
 * current soul count as the baseline. Update compares the count against that baseline every frame.
 * When the gap reaches the interval, it advances the baseline by one interval and spawns a
 * networked crystal. An RPC then shows a trigger effect on every client.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class EvilCollectionBottle : PropTreasure
    {
        public GameObject SoulsCrystal_prefab;
        public GameObject trigger_effect_prefab;
        public int trigger_interval;
        /// <summary>
        /// The baseline moves up by trigger_interval, not to the current count, so extra souls
        /// carry over. Example: with a baseline of 0, an interval of 10 and souls jumping to 25,
        /// one crystal drops this frame (baseline becomes 10) and one the next frame (baseline 20).
        /// The next drop then waits until the count reaches 30.
        /// </summary>
        private int owner_souls_last_trigger;
        /// <summary>
        /// Stays null until pickup, so Update does nothing before then.
        /// </summary>
        private BagSystem owner_bag;
        protected override void PickUp()
        {
            base.PickUp();
            if ((null == props.Owner))
            {
                return;
            }
            owner_bag = ddSystem.bagMgr.GetBagSystem(props.Owner.NetId);
            owner_souls_last_trigger = owner_bag.GetSoul();
        }


        private void Update()
        {
            // Only the master client counts souls and spawns crystals; other clients learn of a
            // drop through the RPC.
            if (!PhotonNetwork.IsMasterClient) return;
            if (!props.isPickup)
            {
                return;
            }
            if ((null == props.Owner))
            {
                return;
            }
            if (owner_bag == null) return;

            if(owner_bag.GetSoul() - owner_souls_last_trigger >= trigger_interval)
            {
                owner_souls_last_trigger += trigger_interval;
                bornEvilCrystal();
            }
        }
        void bornEvilCrystal()
        {
            if (!PhotonNetwork.IsMasterClient) return;
            Vector3 pos = props.Owner.transform.position;
            pos.y -= 0.05f;
            // The crystal is a master-owned network object. It is placed in the stage's item layer
            // and its drop starts from a point just below the owner.
            var crystal_go = PunGameLobbyCtrl.InstantiateMasterObject(SoulsCrystal_prefab.name, pos, Quaternion.identity, 0, null).gameObject;
            crystal_go.transform.parent = ddSystem.stageCtrl.cur_stage.item_layer;
            crystal_go.GetComponent<DropEntity>().Drop(pos);
            photonView.RPC(nameof(OnEventTriigerEffect), RpcTarget.All);
        }
        [PunRPC]
        protected void OnEventTriigerEffect()
        {
            if (props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
            }
            GameObject go = ddSystem.effectsMgr.getEffectByName(trigger_effect_prefab.name);
            go.transform.parent = props.Owner.transform.Find("noumenon");
            Vector3 pos = props.Owner.transform.position;
            // Vertical placement uses the body's local y minus the owner's BodyHeight. z is moved
            // 0.1 from the owner's position.
            pos.y += props.Owner.transform.Find("noumenon").localPosition.y - props.Owner.BodyHeight;
            pos.z += 0.1f;
            go.transform.position = pos;
        }
    }
}

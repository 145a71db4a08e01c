/*
 * Repeatedly drops a damaging elemental effect at the holder's feet. The PhotonView owner's client
 * counts down trigger_interval and sends an RPC. Every client then fetches the effect from the
 * effects manager, sets its damage, team and optional burn or freeze debuff, and remembers it in
 * stone_trigger_effect_obj. Update and LateUpdate keep that latest effect pinned 0.1 below the
 * owner each frame. Update also matches the effect's noumenon height to the owner's.
 */
using UnityEngine;
using Photon.Pun;
namespace Solvenex
{
    public class Sunstone : PropTreasure
    {
        public GameObject stone_trigger_effect_prefab;
        GameObject stone_trigger_effect_obj;

        public Debuff.DebuffType debuff_type;
        public int damage;
        public float trigger_interval;
        /// <summary>
        /// Starts at zero, so the first trigger fires on the first frame that passes every check in
        /// Update.
        /// </summary>
        float trigger_timer;

        protected override void Start()
        {
            base.Start();
        }

        protected override void PickUp()
        {
            base.PickUp();
        }


        // Update is called once per frame
        void Update()
        {
            if (!this.props.isPickup)
            {
                return;
            }

            if (this.props.Owner == null)
            {
                return;
            }
            if (!this.props.Owner.IsAlive)
            {
                return;
            }
            if (!ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
            {
                return;
            }

            // Only the owning client counts down and sends the RPC; the effect positioning below
            // runs on every client.
            if (photonView.IsMine)
            {
                trigger_timer -= Time.deltaTime;
                if (trigger_timer < 0)
                {
                    trigger_timer = trigger_interval;
                    photonView.RPC("OnEventTriggerStone", RpcTarget.All);
                }
            }

            if (stone_trigger_effect_obj != null)
            {
                Vector3 p = this.props.Owner.transform.position;
                p.y -= 0.1f;
                stone_trigger_effect_obj.transform.position = p;

                // The owner's noumenon local height minus BodyHeight. It is copied onto the
                // effect's noumenon so the effect lines up with the owner's current lift.
                float noumenon_y = this.props.Owner.transform.Find("noumenon").localPosition.y - this.props.Owner.BodyHeight;

                p.x = 0;
                p.y = noumenon_y;
                p.z = 0;
                stone_trigger_effect_obj.transform.Find("noumenon").localPosition = p;
            }
        }

        /// <summary>
        /// Repeats the feet positioning after every Update has run, so the effect follows the
        /// owner's final position for the frame.
        /// </summary>
        private void LateUpdate()
        {
            if (!this.props.isPickup)
            {
                return;
            }

            if (this.props.Owner == null)
            {
                return;
            }

            if (stone_trigger_effect_obj != null)
            {
                Vector3 p = this.props.Owner.transform.position;
                p.y -= 0.1f;
                stone_trigger_effect_obj.transform.position = p;
            }


        }

        [PunRPC]
        protected void OnEventTriggerStone()
        {
            // The reference is replaced on each trigger, so Update and LateUpdate track only the
            // newest effect.
            stone_trigger_effect_obj = ddSystem.effectsMgr.getEffectByName(stone_trigger_effect_prefab.name);
            stone_trigger_effect_obj.transform.position = this.props.Owner.transform.position;
            stone_trigger_effect_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            DamageInfo damageInfo = stone_trigger_effect_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.damage = damage;



            // Only Burned and Freezing attach a debuff and a hit effect. Any other type leaves
            // those fields as the fetched effect already had them.
            switch (debuff_type)
            {
                case Debuff.DebuffType.Burned:
                    // Debuff strength is damage/5 by integer division; for example, damage 23
                    // gives 4.
                    Debuff.DebuffInfo burning = Debuff.DebuffInfo.GetDebuffInfoByType(Debuff.DebuffType.Burned, damage / 5, 2, 1);
                    damageInfo.debuff_obj = burning;
                    damageInfo.attack_effect = "beHitFireR";
                    break;
                case Debuff.DebuffType.Freezing:
                    Debuff.DebuffInfo freeze = Debuff.DebuffInfo.GetDebuffInfoByType(Debuff.DebuffType.Freezing, damage / 5, 2, -1);
                    damageInfo.debuff_obj = freeze;
                    damageInfo.attack_effect = "beHitIce";
                    break;


            }
            damageInfo.attacker_team_type = props.Owner.MyTeamType;



            if (this.props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(this.props);
            }



        }// end RPC






    }//end class
}

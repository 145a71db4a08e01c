/*
 * When the owner falls down, launches a missile in the facing direction. Only the master client
 * watches the owner's animator. Once the fall lands, it sends an RPC through DDSystem so every
 * client spawns the missile locally. A 2 s lock stops one fall from firing twice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using static Solvenex.DDSystem;

namespace Solvenex
{
    public class PigKingsNail : PropTreasure
    {
        public GameObject missile_prefab;
        public int damage;

        float trigger_timer;

        void Update()
        {
            // Detection runs only on the master client; other clients spawn the missile when the
            // RPC arrives.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            if (!props.isPickup)
                return;

            if (props.Owner == null)
                return;

            // While the lock counts down, the animator is not checked at all.
            if (trigger_timer > 0)
            {
                trigger_timer -= Time.deltaTime;
                return;
            }

            // Matches the full path hash of the base layer's fellDown state.
            if (props.Owner.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.fellDown"))
            {
                trigger_timer = 2.0f;

                StartCoroutine(MissileRevengeProcess());
            }
        }

        protected override void PickUp()
        {
            base.PickUp();
        }



        /// <summary>
        /// After 0.1 s, polls each frame for up to about 1 s of accumulated frame time until the
        /// noumenon child's local y is at or below BodyHeight + 0.15. If that never happens in the
        /// window, no missile is sent.
        /// </summary>
        IEnumerator MissileRevengeProcess()
        {
            yield return new WaitForSeconds(.1f);

            float temp = 0;
            while (temp < 1.0f)
            {
                if (props.Owner.transform.Find("noumenon").localPosition.y <= props.Owner.BodyHeight + 0.15f)
                {
                    FuncRpcVoid fun = new FuncRpcVoid(OnEventMissile);
                    // Sends the call to all clients, this one included, addressed by this item's
                    // view ID.
                    ddSystem.CallRpcByViewID(RpcTarget.All, fun, photonView.ViewID);

                    break;
                }

                temp += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }

        protected void OnEventMissile()
        {
            StartCoroutine(QuakeAndRevengeProcess());
        }

        IEnumerator QuakeAndRevengeProcess()
        {
            MissileRevenge();

            yield return new WaitForEndOfFrame();
        }

        void MissileRevenge()
        {
            GameObject temp = GameObject.Instantiate(missile_prefab);
            temp.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;

            Vector3 inst_pos = props.Owner.transform.position;
            // Spawns 0.3 ahead of the owner on the facing side.
            inst_pos.x += props.Owner.getDir() * 0.3f;

            temp.transform.position = inst_pos;
            temp.GetComponent<Entity>().changeDir(props.Owner.getDir());
            temp.GetComponent<Anim_PigKingMissile>().speed = 10.0f;

            DamageInfo damageInfo = temp.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.damage = damage;
            damageInfo.tag = "mDamage_collider";
            damageInfo.attacker_team_type = props.Owner.MyTeamType;

            // Only the owning client reports the trigger, although every client spawns the
            // missile.
            if (props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
            }
        }
    }
}

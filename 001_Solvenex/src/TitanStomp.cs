/*
 * Charges the holder's feet and later releases a damaging stomp. PickUp stores this component on
 * the owner as titanStomp, clears the owner's IsTitanStompTrigger flag, and finds the two foot
 * effect transforms. While the owner is alive and the flag is clear, the PhotonView owner's client
 * counts the timer down. It then sends an RPC that sets the flag on every client, attaches charge
 * objects to both feet and lights the foot effects. Trigger, which is called from outside this
 * class, spawns the damaging jump effect and removes the charge visuals.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Photon.Pun;
namespace Solvenex
{
    public class TitanStomp : PropTreasure
    {
        public GameObject jump_effect_prefab;
        public GameObject titanPower_prefab;
        GameObject LTitanPower_obj;
        GameObject RTitanPower_obj;
        public float duration = 8f;
        float timer;
        public int damage = 10;
        Transform owner_lFoot_effect;
        Transform owner_rFoot_effect;

        protected override void PickUp()
        {
            base.PickUp();
            props.Owner.IsTitanStompTrigger = false;
            // The first charge comes 0.3 seconds after pickup; later charges wait for duration.
            timer = 0.3f;
            this.props.Owner.titanStomp = this;

            // Either lookup may return null, and the null checks in the RPC and in TriggerDelay
            // allow for that.
            owner_lFoot_effect = props.Owner.transform.Find("noumenon/Lfoot/spEffectLfoot");
            owner_rFoot_effect = props.Owner.transform.Find("noumenon/Rfoot/spEffectRfoot");
        }

        // Update is called once per frame
        private void Update()
        {

            if (!ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
            {
                return;
            }

            if (!photonView.isActived)
            {
                return;
            }
            if (!photonView.IsMine)
            {
                return;
            }


            if (!this.props.isPickup)
            {
                return;
            }

            if (this.props.Owner == null)
            {
                return;
            }

            if (this.props.Owner.IsAlive)
            {
                // The flag is set to true in the RPC, and within this class only PickUp clears it.
                // While charged, no new charge is counted.
                if (this.props.Owner.IsTitanStompTrigger == false)
                {
                    timer -= Time.deltaTime;
                    if (timer <= 0)
                    {
                        // Once the flag is clear again, counting restarts from duration, for
                        // example 8 seconds.
                        timer = duration;
                        photonView.RPC("OnEventTitanStompTrigger", RpcTarget.All);
                    }
                }

            }

        }//end update



        [PunRPC]
        protected void OnEventTitanStompTrigger()
        {

            props.Owner.IsTitanStompTrigger = true;

            LTitanPower_obj = GameObject.Instantiate(titanPower_prefab);
            RTitanPower_obj = GameObject.Instantiate(titanPower_prefab);
            LTitanPower_obj.transform.parent = props.Owner.transform.Find("noumenon/Lfoot");
            RTitanPower_obj.transform.parent = props.Owner.transform.Find("noumenon/Rfoot");

            Vector3 p = Vector3.zero;
            // Each charge object sits 1 unit back on local z relative to its foot and, below, is
            // turned -90 degrees about X.
            p.z = -1;
            LTitanPower_obj.transform.localPosition = p;
            RTitanPower_obj.transform.localPosition = p;

            Quaternion q = Quaternion.Euler(new Vector3(-90, 0, 0));
            LTitanPower_obj.transform.localRotation = q;
            RTitanPower_obj.transform.localRotation = q;



            if (owner_lFoot_effect != null)
            {
                owner_lFoot_effect.gameObject.SetActive(true);
            }

            if (owner_rFoot_effect != null)
            {
                owner_rFoot_effect.gameObject.SetActive(true);
            }

            if (this.props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(this.props);
            }


        }


        /* 被触发  */
        public void Trigger()
        {
            // This guard is needed because the coroutine reads props.Owner throughout.
            if (this.props.Owner != null)
            {
                StartCoroutine(TriggerDelay());
            }
        }
        IEnumerator TriggerDelay()
        {


            GameObject jumpEffect = ddSystem.effectsMgr.getEffectByName(jump_effect_prefab.name);
            jumpEffect.transform.position = props.Owner.transform.position;
            jumpEffect.GetComponent<Entity>().changeDir(props.Owner.getDir());
            DamageInfo damageInfo = jumpEffect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Damage adds the owner's Attack to the base; for example, 10 + 15 gives 25.
            damageInfo.damage = damage + props.Owner.Attribute.Attack;
            damageInfo.tag = "mDamage_collider";
            damageInfo.attacker_team_type = props.Owner.MyTeamType;


            if (owner_lFoot_effect != null)
            {
                owner_lFoot_effect.gameObject.SetActive(false);
            }

            if (owner_rFoot_effect != null)
            {
                owner_rFoot_effect.gameObject.SetActive(false);
            }

            // Removes the two charge objects created by the most recent RPC.
            GameObject.Destroy(LTitanPower_obj);
            GameObject.Destroy(RTitanPower_obj);
            ddSystem.camCtrl.Shake();
            ddSystem.joystickCtrl.ShakeJoystick(0.3f);
            yield return new WaitForSeconds(0.1f);


        }//end trigger delay



    }//end class
}

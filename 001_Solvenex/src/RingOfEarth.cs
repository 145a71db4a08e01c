/*
 * When the owner falls down and lands, creates a damaging quake wave at the owner's position and,
 * three frames later, throws a stone forward. Only the master client watches the owner's animator
 * and landing, then calls a Photon RPC on every client, and each client spawns the wave and stone
 * itself. A 2 s lock keeps one fall from triggering twice. Only the owning client reports the
 * trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Solvenex.DDSystem;
using Photon.Pun;

namespace Solvenex
{
    public class RingOfEarth : PropTreasure
    {
        public GameObject quakeWave_prefab;
        public GameObject stone_prefab;
        public int damage;

        /// <summary>
        /// Seconds left in the lock after a trigger; while above zero, the animator is not checked.
        /// </summary>
        float trigger_timer;

        protected override void PickUp()
        {
            base.PickUp();
        }

        void Update()
        {
            // Only the master client detects the fall, so the RPC is sent once.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            if (!props.isPickup)
                return;

            if (props.Owner == null)
                return;

            if (trigger_timer > 0)
            {
                trigger_timer -= Time.deltaTime;
                return;
            }

            // Compares against the full path hash of the base layer's fellDown state.
            if (props.Owner.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.fellDown"))
            {
                trigger_timer = 2.0f;

                StartCoroutine(StoneRevengeProcess());
            }
        }

        /// <summary>
        /// Waits 0.1 s, then polls each frame for up to about 1 s of accumulated frame time until
        /// the noumenon's local y drops to BodyHeight + 0.15 or below. If the owner does not land
        /// in that time, nothing is sent.
        /// </summary>
        IEnumerator StoneRevengeProcess()
        {
            yield return new WaitForSeconds(.1f);

            float temp = 0;
            while (temp < 1.0f)
            {
                if (props.Owner.transform.Find("noumenon").localPosition.y <= props.Owner.BodyHeight+0.15f)
                {
                    // The string must match the [PunRPC] method's name exactly as spelled;
                    // RpcTarget.All includes the sender.
                    photonView.RPC("OnEventQaukeAndRevenge",RpcTarget.All);

                    break;
                }

                temp += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }

        [PunRPC]
        protected void OnEventQaukeAndRevenge()
        {
            StartCoroutine(QuakeAndRevengeProcess());
        }

        /// <summary>
        /// Three end-of-frame waits separate the wave from the stone.
        /// </summary>
        IEnumerator QuakeAndRevengeProcess()
        {
            QuakeWave();

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            StoneRevenge();
        }

        void QuakeWave()
        {
            GameObject temp = GameObject.Instantiate(quakeWave_prefab);
            temp.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            temp.transform.position = props.Owner.transform.position;

            DamageInfo damageInfo = temp.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.damage = damage;
            // The wave and the stone both use damage and the owner's team type.
            damageInfo.tag = "mDamage_collider";

            damageInfo.attacker_team_type = props.Owner.MyTeamType;
        }

        void StoneRevenge()
        {
            GameObject temp = GameObject.Instantiate(stone_prefab);
            temp.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;

            Vector3 inst_pos = props.Owner.transform.position;
            // Starts 0.3 ahead of the owner in the facing direction.
            inst_pos.x += props.Owner.getDir() * 0.3f;

            temp.transform.position = inst_pos;
            temp.GetComponent<Entity>().changeDir(props.Owner.getDir());
            Anim_Throwing_Bullet anim_Throwing_Bullet = temp.GetComponent<Anim_Throwing_Bullet>();
            // Sets the thrown arc: horizontal speed 10, vertical factor 0.3, starting height 0.4.
            anim_Throwing_Bullet.speed = 10.0f;
            anim_Throwing_Bullet.y_speed_factor = 0.3f;
            anim_Throwing_Bullet.init_height = .4f;

            DamageInfo damageInfo = temp.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.damage = damage;
            damageInfo.tag = "mDamage_collider";

            damageInfo.attacker_team_type = props.Owner.MyTeamType;

            // Only the stone, not the wave, reports the trigger, and only on the owning client.
            if (props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
            }
        }

    }
}

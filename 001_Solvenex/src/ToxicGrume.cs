/*
 * Gives the holder a chance to burst four slime balls outward when hit. After pickup, it listens
 * to after-attack notifications. On the PhotonView owner's client, once the one-second lockout has
 * run out, it checks that the injured transform is the owner, rolls against cast_possibility, and
 * sends an RPC carrying the owner's position. Every client then spawns the four balls at that same
 * point, using the owner's attack as damage.
 */
using System;
using UnityEngine;
using Photon.Pun;
namespace Solvenex
{
    public class ToxicGrume : PropTreasure, Observer
    {

        /// <summary>
        /// Percent chance. Random.Range(0, 100) gives 0 to 99 and a roll below this value casts, so
        /// 25 means 25 in 100.
        /// </summary>
        public int cast_possibility;

        public GameObject slime_ball_prefab;

        /// <summary>
        /// Lockout in seconds after a cast. It counts down only once the prop has been picked up.
        /// </summary>
        float can_active_timer = 0;

        protected override void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        void Update()
        {
            if (!props.isPickup)
            {
                return;
            }
            if (can_active_timer > 0)
            {
                can_active_timer -= Time.deltaTime;
            }

        }


        protected override void PickUp()
        {
            base.PickUp();
            CharacterBeAttackedAfterSub.GetInstance().addObserver(this);
        }

        public void onNotify(ObEvent obEvent)
        {
            // Unity's overloaded == makes a destroyed component compare equal to null, so this
            // drops notifications that reach a destroyed grume.
            if (this == null || this.gameObject == null || this.transform == null)
            {
                return;
            }

            if (photonView.IsMine == false)
            {
                return;
            }
            if (can_active_timer > 0)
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
                // Here the owner is matched by Transform reference, not by name.
                if (attackInfo != null && attackInfo.injurer == this.props.Owner.transform)
                {
                    if (this.props.Owner != null &&
                        this.props.Owner.IsAlive &&
                        UnityEngine.Random.Range(0, 100) < cast_possibility)
                    {
                        can_active_timer = 1;
                        // Sending the position fixes the spawn point on every client, instead of
                        // each client reading the owner's position when the RPC arrives.
                        photonView.RPC("OnEventCastSlimeBalls", RpcTarget.All,
                            this.props.Owner.transform.position);
                    }//end if

                }//end if null


            }//end if
        }//end on notify



        public void ClearSelfFromSub()
        {
            CharacterBeAttackedAfterSub.GetInstance().removeObserver(this);
        }

        [PunRPC]
        void OnEventCastSlimeBalls(Vector3 born_p)
        {
            for (int i = 0; i < 4; ++i)
            {
                GameObject slimeObj = GameObject.Instantiate(slime_ball_prefab);

                slimeObj.transform.position = born_p;
                slimeObj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                // Balls 0 and 1 face right, and balls 2 and 3 face left. The move_dir values below
                // split each pair slightly up and down.
                if (i < 2)
                {
                    slimeObj.GetComponent<Entity>().changeDir(1);
                }
                else
                {
                    slimeObj.GetComponent<Entity>().changeDir(-1);
                }

                DamageInfo damageInfo = slimeObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                damageInfo.tag = "mDamage_collider";
                damageInfo.damage = this.props.Owner.propertiesInspector.attack;
                damageInfo.attacker_team_type = this.props.Owner.MyTeamType;

                Anim_Throwing_Bullet anim_Throwing_Bullet = slimeObj.GetComponent<Anim_Throwing_Bullet>();
                if (i == 0)
                {
                    // (1, 0.2) normalized is about (0.98, 0.196).
                    anim_Throwing_Bullet.move_dir = new Vector2(1, 0.2f).normalized;
                }
                else if (i == 1)
                {
                    anim_Throwing_Bullet.move_dir = new Vector2(1, -0.2f).normalized;
                }
                else if (i == 2)
                {
                    anim_Throwing_Bullet.move_dir = new Vector2(-1, 0.2f).normalized;
                }
                else if (i == 3)
                {
                    anim_Throwing_Bullet.move_dir = new Vector2(-1, -0.2f).normalized;
                }
                anim_Throwing_Bullet.speed = 2.5f;
                // This flag is true only on the master client's copies.
                anim_Throwing_Bullet.isServerObj = PhotonNetwork.IsMasterClient;
                slimeObj.AddComponent<FadeInObj>();
                slimeObj.GetComponent<FadeInObj>().fade_time = 0.3f;



                // This call is inside the loop, so the owner's client raises the passive-trigger
                // event once per ball, four times per cast.
                if (this.props.Owner.IsOwner)
                {
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(this.props);
                }


            }//end for 


        }// end on event cast slime balls




        /// <summary>
        /// Unsubscribing on destroy stops the subject from holding this grume.
        /// </summary>
        void OnDestroy()
        {
            ClearSelfFromSub();
        }

    }//end class
}

/*
 * Keeps a slime companion alive for the holder. On pickup, the master client instantiates the
 * slime as a master object tagged with the owner's NetId, parents it beside the owner, fades it in
 * and raises its MonsterData hp by half. On each effective stage change, also handled only on the
 * master, it either respawns the slime near the new stage's entry if the reference is gone, or
 * refills a living slime's HP and lengthens its exist_duration by 30.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
namespace Solvenex
{
    public class WoodenCrown : PropTreasure, Observer
    {

        public GameObject slime_prefab;
        GameObject slime_obj;


        protected override void Start()
        {
            base.Start();
        }

        protected override void PickUp()
        {
            base.PickUp();

            // Only the master assigns slime_obj. On other clients it stays null, but onNotify
            // returns before using it there.
            if (PhotonNetwork.IsMasterClient)
            {
                EntityToken entityToken = new EntityToken();
                entityToken.sync_view_id = props.Owner.NetId;
                // The EntityToken carries the owner's NetId as instantiation data.
                slime_obj = PunGameLobbyCtrl.InstantiateMasterObject(slime_prefab.name,
                    props.Owner.transform.position, Quaternion.identity, 0, entityToken.data);

                slime_obj.transform.position = props.Owner.transform.position;
                slime_obj.transform.parent = props.Owner.transform.parent;
                slime_obj.AddComponent<FadeInObj>();
                slime_obj.GetComponent<FadeInObj>().fade_time = 0.5f;


                MonsterData monsterData = slime_obj.GetComponent<MonsterData>();
                // Multiplies by 1.5 with truncation: hp 100 becomes 150 and hp 33 becomes 49.
                monsterData.hp = (int)(monsterData.hp * 1.5f);

            }




            // Every client subscribes, including non-masters.
            EffectiveStageChangeSub.GetInstance().addObserver(this);

        }//end pick up


        public void onNotify(ObEvent obEvent)
        {

            if (this == null || this.gameObject == null || this.transform == null)
            {
                return;
            }

            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }


            if (this.props.Owner == null)
            {
                return;
            }


            if (obEvent.type == ObEventType.EffectiveStageChange)
            {
                // Raised before the respawn or refill, and only when the master is also the owner.
                if (this.props.Owner.IsOwner)
                {
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(this.props);
                }
                // Unity's null check also matches a slime that has been destroyed, so a destroyed
                // slime is replaced here.
                if (slime_obj == null)
                {

                    Vector3 born_p = ddSystem.stageCtrl.cur_stage.entry_way.transform.position;
                    // Moves the spawn point inward from the entry way: 2.5 horizontally or 1.5
                    // vertically, away from its inputToMove direction.
                    if (ddSystem.stageCtrl.cur_stage.entry_way.inputToMove == DIR.LEFT)
                    {
                        born_p.x += 2.5f;
                    }
                    else if (ddSystem.stageCtrl.cur_stage.entry_way.inputToMove == DIR.RIGHT)
                    {
                        born_p.x -= 2.5f;
                    }
                    else if (ddSystem.stageCtrl.cur_stage.entry_way.inputToMove == DIR.UP)
                    {
                        born_p.y -= 1.5f;
                    }
                    else if (ddSystem.stageCtrl.cur_stage.entry_way.inputToMove == DIR.DOWN)
                    {
                        born_p.y += 1.5f;
                    }


                    EntityToken entityToken = new EntityToken();
                    entityToken.sync_view_id = props.Owner.NetId;
                    slime_obj = PunGameLobbyCtrl.InstantiateMasterObject(slime_prefab.name,
                        born_p, Quaternion.identity, 0, entityToken.data);
                    slime_obj.transform.parent = props.Owner.transform.parent;
                    slime_obj.transform.position = born_p;
                    slime_obj.AddComponent<FadeInObj>();
                    slime_obj.GetComponent<FadeInObj>().fade_time = 0.5f;


                    MonsterData monsterData = slime_obj.GetComponent<MonsterData>();
                    monsterData.hp = (int)(monsterData.hp * 1.5f);

                }//end if 
                else
                {
                    Monster monster = slime_obj.GetComponent<Monster>();
                    // A slime that exists but is not alive gets neither the refill nor the extra
                    // time.
                    if (monster.IsAlive)
                    {
                        monster.propertiesInspector.CurrentHp = monster.propertiesInspector.maxHp;
                        slime_obj.GetComponent<AI_CharacterSummon_Monster>().exist_duration += 30;
                    }
                }

            }//end if 


        }//end on notify



        public void ClearSelfFromSub()
        {
            EffectiveStageChangeSub.GetInstance().removeObserver(this);
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }

    }//end class
}

/*
 * Casts a curse decided by a success roll. The curse effect plays on every client. After 0.4
 * seconds the master alone either turns qualifying monsters into frogs or, on failure, turns the
 * owner into a frog on all clients by RPC. The prop is destroyed two seconds after the outcome.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex
{
    public class SpellBook : PropActive
    {
        public int success_percent = 80;

        public override void Use()
        {
            base.Use();

            var evilCurse = ddSystem.effectsMgr.getEffectByName("curse_effect");
            if (null != evilCurse)
            {
                evilCurse.transform.position = props.Owner.transform.position;
            }

            if (Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                StartCoroutine(CastCurseDelay());
            }
        }

        IEnumerator CastCurseDelay()
        {
            yield return new WaitForSeconds(0.4f);
            // Random.Range over ints excludes 100, so 0 to 99 is drawn and success_percent 80
            // succeeds on 80 of the 100 values.
            if (Random.Range(0, 100) < success_percent)
            {
                var monster_layer = ddSystem.stageCtrl.cur_stage.monster_layer;
                for (int i = 0; i < monster_layer.childCount; i++)
                {
                    //get monsters's ai
                    var monster_ai = monster_layer.GetChild(i).GetComponent<MonsterAI>();
                    // Children without a MonsterAI, inactive ones, and those at a y of 100 or
                    // above are skipped.
                    if (null != monster_ai)
                    {
                        //over the float heigh monsters
                        if (monster_ai.gameObject.activeSelf && monster_ai.transform.position.y < 100)
                        {
                            MonsterAnim monster_anim = monster_ai.GetComponent<MonsterAnim>();
                            //during born or unactivated state(activeSelf=false)
                            if (null != monster_anim && monster_anim.isNotInState("born") && monster_anim.isNotInState("unactivated"))
                            {
                                // AI_Worm, AI_MoleShark, AI_Spider_Egg and AI_Spider_Egg_InScene
                                // are left as they are; every other qualifying monster becomes a
                                // frog.
                                if (monster_ai is AI_Worm ||
                                    monster_ai is AI_MoleShark ||
                                    monster_ai is AI_Spider_Egg ||
                                    monster_ai is AI_Spider_Egg_InScene)
                                {
                                }
                                else
                                {
                                    //change to frog
                                    monster_ai.becomeAnimals(MonsterAI.AnimalType.Frog);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // RpcTarget.All includes this client, so the owner changes on every client.
                photonView.RPC("OnEventOwnerGetCurse", Photon.Pun.RpcTarget.All);
            }

            yield return new WaitForSeconds(2.0f);
            // Only the master runs this coroutine, so only the master reaches DestorySelf.
            props.DestorySelf();
        }

        [Photon.Pun.PunRPC]
        protected void OnEventOwnerGetCurse()
        {
            props.Owner.becomeAnimal(CharaAnimType.CharaFrog);
        }
    }
}

/*
 * Plays the werewolf effect on the owner on every client, then the master rolls once and
 * broadcasts the result by RPC. Each client waits one second and turns the hero into a werewolf on
 * success or a dog on failure. Each client then destroys the prop two seconds later.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex
{
    public class WeirdBlood : PropActive
    {
        public int success_percent = 80;

        public override void Use()
        {
            base.Use();

            var werewolf_vfx = ddSystem.effectsMgr.getEffectByName("skill_werewolfEffect");
            werewolf_vfx.transform.parent = props.Owner.transform;
            werewolf_vfx.transform.localPosition = Vector3.zero;
            werewolf_vfx.transform.localScale = Vector3.one;
            werewolf_vfx.transform.localRotation = Quaternion.identity;

            if (Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                // Ints 0 to 99 are drawn, so success_percent 80 gives an 80 in 100 chance.
                if (Random.Range(0, 100) < success_percent)
                {
                    photonView.RPC("OnEventOwnerBecomeAnimal", Photon.Pun.RpcTarget.All, true);
                }
                else
                {
                    photonView.RPC("OnEventOwnerBecomeAnimal", Photon.Pun.RpcTarget.All, false);
                }
            }
        }

        [Photon.Pun.PunRPC]
        protected void OnEventOwnerBecomeAnimal(bool isWolf)
        {
            // Every client, the master included, runs the delay locally.
            StartCoroutine(BecomeWerewolfDelay(isWolf));
        }

        IEnumerator BecomeWerewolfDelay(bool isWolf)
        {
            yield return new WaitForSeconds(1.0f);
            var hero = props.Owner.GetComponent<Hero>();
            if (isWolf)
            {
                hero.becomeWerewolf();

                if (hero.IsOwner)
                {
                    // The achievement goes only to the client that owns the hero.
                    ddSystem.achievementMgr.GainAchievement(AchievementType.Full_Moon);
                }
            }
            else
            {
                hero.becomeAnimal(CharaAnimType.CharaDog);
            }

            yield return new WaitForSeconds(2.0f);
            props.DestorySelf();
        }
    }
}

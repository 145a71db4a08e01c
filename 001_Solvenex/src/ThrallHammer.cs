/*
 * Calls down a damaging, electrifying strike beside the holder every cd_time seconds. After scene
 * load and pickup, the PhotonView owner's client advances the cooldown and, while the owner is
 * alive, sends an RPC. Each client then instantiates the strike under the owner's noumenon and
 * fills its DamageInfo; the owner's client also raises the passive-trigger event.
 */
using UnityEngine;
using Photon.Pun;
namespace Solvenex
{
    public class ThrallHammer : PropTreasure
    {

        public GameObject thrall_hammer_prefab;
        public float cd_time = 10;
        /// <summary>
        /// Starts one second short of the default cd_time of 10, so the first strike lands about a
        /// second after the checks first pass.
        /// </summary>
        float cd_timer = 9;
        public int damage = 20;

        // Update is called once per frame
        void Update()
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

            cd_timer += Time.deltaTime;
            if (cd_timer >= cd_time)
            {
                // If the owner is dead, the timer keeps running past cd_time, so the strike fires
                // on the first frame the owner is alive again.
                if (this.props.Owner.IsAlive)
                {
                    cd_timer = 0;
                    photonView.RPC("OnEventThunder", RpcTarget.All);
                }
            }
        }

        [PunRPC]
        protected void OnEventThunder()
        {

            GameObject thunderObj = GameObject.Instantiate(thrall_hammer_prefab);
            thunderObj.transform.parent = this.props.Owner.NoumenonTransform;


            Vector3 p = this.props.Owner.NoumenonTransform.position;


            // Offset by 0.3 against the facing: with getDir() of 1, the strike appears 0.3 to the
            // left and 0.2 up.
            p.x -= this.props.Owner.getDir() * 0.3f;
            p.y += 0.2f;



            thunderObj.transform.position = p;

            DamageInfo damageInfo = thunderObj.GetComponent<DamageInfo>();
            damageInfo.damage = damage;
            damageInfo.attacker_team_type = this.props.Owner.MyTeamType;

            // Electrical debuff with strength damage/2, which is 10 for the default 20.
            Debuff.DebuffInfo freeze = Debuff.DebuffInfo.GetDebuffInfoByType(Debuff.DebuffType.Electrical, damage / 2, -1, -1);

            damageInfo.debuff_obj = freeze;



            if (this.props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(this.props);
            }

        }


    }//end class
}

/*
 * On the master client, spawns a ScareCrow 0.8 units in front of the owner, gives it the owner's
 * max HP, and destroys the prop.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class ScareCrowDoll : PropActive
    {
        public GameObject scareCrow_prefab;

        public override void Start()
        {
            base.Start();
        }

        public override void Use()
        {
            base.Use();

            if(!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            
            Vector3 createPos = props.Owner.transform.position;
            createPos.x += props.Owner.getDir() * 0.8f;
            GameObject scarecrow_obj = PunGameLobbyCtrl.InstantiateMasterObject(scareCrow_prefab.name, createPos, Quaternion.identity);
            scarecrow_obj.transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
            scarecrow_obj.transform.position = createPos;
            // Start has not run yet at this point, so ScareCrow.Start copies this value into the
            // new creature's HP.
            scarecrow_obj.GetComponent<ScareCrow>().max_hp = props.Owner.propertiesInspector.maxHp;
            props.DestorySelf();
        }
    }
}

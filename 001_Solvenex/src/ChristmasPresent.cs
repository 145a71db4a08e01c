/*
 * On the master client only, once the extra object initialises, spawns one copy of present_prefab
 * 0.2 units below the owner's position; other clients spawn nothing here.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex{
    public class ChristmasPresent:ExtraObjInNet{
        public GameObject present_prefab;

        bool isOver;
        protected override void Start(){
            base.Start();
        }

        protected override void InitExtraObj(){
            base.InitExtraObj();
            if(!PhotonNetwork.IsMasterClient){
                return;
            }
            Vector3 pos = owner_net.transform.position;
            pos.y -= 0.2f;
            var present = GameObject.Instantiate(present_prefab);
            present.transform.position = pos;
        }
    }
}

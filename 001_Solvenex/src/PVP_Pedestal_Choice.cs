/*
 * On the master client only, this decides which pedestal options survive by drawing hide_num
 * random indices from hide_list. Draws can repeat, which leaves fewer distinct indices.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex {
    public class PVP_Pedestal_Choice : MonoBehaviour
    {
        public int hide_num = 1;
        public List<GameObject> show_list;
        public List<GameObject> hide_list;

        void Start()
        {
            if(!PhotonNetwork.IsMasterClient) return;
            List<int> t_hide_num = new List<int>();
            for(int i = 0; i < hide_num; i++){
                t_hide_num.Add(Random.Range(0, hide_list.Count));
            }

            // 显示装备
            int count = 0;
            // A drawn index destroys the matching show_list entry. The other entries are counted,
            // and the one that brings the count to player_num is destroyed along with every later
            // one, so with player_num 3 at most two survive.
            for(int i = 0; i < show_list.Count; i++){
                if(t_hide_num.Contains(i)) {
                    PhotonNetwork.Destroy(show_list[i]);
                } else {
                    count++;
                    if(count >= GameSettingMgr.singleton.player_num) {
                        PhotonNetwork.Destroy(show_list[i]);
                    }
                }
            }

            // 移除选项
            for(int i = 0; i < hide_list.Count; i++){
                // Only hide_list entries at drawn indices remain.
                if(!t_hide_num.Contains(i)){
                    PhotonNetwork.Destroy(hide_list[i]);
                }
            }

        }
    }
}

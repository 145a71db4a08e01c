/*
 * Sets up the award pedestals for a PVP round when the object starts. The first player-count
 * pedestals get a high equip weight and a weapon weight of 100, except one picked at random whose
 * weapon weight is zeroed. The master client destroys every pedestal beyond the player count.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
public class PVP_OneEquipment_Ctrl : MonoBehaviour {
	public List<PedestalForAward> pedestalList;
    private DDSystem ddsystem;

    // Use this for initialization
    void Start () {
        ddsystem = GameObject.Find("system").GetComponent<DDSystem>();
        InitData();
	}

    private void InitData()
    {
        int playerNum = GameSettingMgr.singleton.player_num;
        int rNum = UnityEngine.Random.Range(0, playerNum); //随机出的会送武器的人
        for (int i = 0; i < pedestalList.Count; ++i)
        {
            if (i < playerNum)
            {
                pedestalList[i].equip_weight = 100000;
                pedestalList[i].weapon_weight = 100;
                if (i == rNum)
                {
                    pedestalList[i].weapon_weight = 0;
                }

            }
            else
            {
                if(PhotonNetwork.IsMasterClient)
                {
                    PhotonNetwork.Destroy(pedestalList[i].gameObject);
                }
            }
        }
    }
}
}

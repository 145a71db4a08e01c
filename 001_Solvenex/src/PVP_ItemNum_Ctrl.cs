/*
 * Trims a preset list of item objects to fit the player count, once the PVP mode's choice object
 * reports that it is complete. Start caches the player count and the system and stage controllers.
 * Update polls each frame until a PVP mode exists, the stage's mode transform is set and the
 * PossibleChoiceObject under it is complete, then runs InitPara once. InitPara picks one of three
 * trimming rules by type. Each rule removes surplus items with PhotonNetwork.Destroy, called only
 * on the master client.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
public class PVP_ItemNum_Ctrl : MonoBehaviour {
    public ItemShowType type;
    public List<GameObject> itemList;

    private int playerNum;

    private DDSystem ddSystem;
    private PVPStageCtrl pvpStageCtrl;
    public enum ItemShowType{
        EveryoneGet,
        DecreaseOne,
        JustOne,
    }

    // Use this for initialization
    void Start () {
        playerNum = GameSettingMgr.singleton.player_num;
        ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        pvpStageCtrl = GameObject.Find("PVP_StageCtrl").GetComponent<PVPStageCtrl>();
	}

    /// <summary>
    /// Set before InitPara runs so the chosen rule is applied once; without it every later frame
    /// would run the rule again.
    /// </summary>
    private bool isInit = false;
    void Update () {
        if (ddSystem.pvpMgr.pvpMode == null)
        {
            return;
        }
        if (isInit)
        {
            return;
        }
        Transform mTran = pvpStageCtrl.modeTrans; //因为mode在地图加载的时候才找到而api的初始化要比map早
        if (mTran == null)
        {
            return;
        }
        PossibleChoiceObject mChoice = mTran.GetComponentInChildren<PossibleChoiceObject>();

        if (mChoice != null)
        {
            if (mChoice.IsComplete)
            {
                isInit = true;
                InitPara();
            }
        }
    }


    private void InitPara()
    {
        switch (type)
        {
            case ItemShowType.EveryoneGet:
                EveryoneGetFunc();
                break;
            case ItemShowType.DecreaseOne:
                DecreaseOneFunc();
                break;
            case ItemShowType.JustOne:
                JustOneFunc();
                break;

        }
    }

    private void EveryoneGetFunc() {
        // Keeps a quarter of the list per player: with 8 items and 2 players multip is 2, so
        // indices 0 to 3 stay and 4 to 7 are destroyed.
        float multip = itemList.Count * 0.25f;
        for(int i = 0; i < itemList.Count; ++i)
        {
            if(itemList[i] != null)
            {
                if (i >= playerNum * multip)
                {
                    if (PhotonNetwork.IsMasterClient)
                    {
                        PhotonNetwork.Destroy(itemList[i]);
                    }
                }
            }
        }
    }

    private void DecreaseOneFunc()
    {
        for (int i = 0; i < itemList.Count; ++i)
        {
            if (itemList[i] != null)
            {
                // Keeps one more item than there are players: with 3 players, indices 0 to 3 stay
                // and the rest are destroyed.
                if (i >= playerNum + 1)
                {
                    if (PhotonNetwork.IsMasterClient)
                    {
                        PhotonNetwork.Destroy(itemList[i]);
                    }
                }
            }
        }
    }

    private void JustOneFunc()
    {
        // The int overload of Range excludes its maximum, so j is a valid index and every other
        // item is destroyed. Each client rolls its own j, but only the master client destroys, so
        // only its roll decides which item stays.
        int j = UnityEngine.Random.Range(0, itemList.Count);
        for (int i = 0; i < itemList.Count; ++i)
        {
            if (itemList[i] != null)
            {
                if (i != j)
                {
                    if (PhotonNetwork.IsMasterClient)
                    {
                        PhotonNetwork.Destroy(itemList[i]);
                    }
                }
            }
        }
    }
}
}

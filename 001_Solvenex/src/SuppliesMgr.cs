/*
 * Holds the supply definitions and spawns supply items as Photon master objects at an off-screen
 * born_pos, each activated and stripped of "(Clone)". By index, the code reads entry 0 as apple, 1
 * as banana, 2 as chicken and 3 as dumpling. The random pick weights apple, banana and chicken,
 * and the chicken slot switches to dumpling when isDropDumping is set. Lookups by name use the
 * first definition whose itemName matches exactly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Solvenex;

/// <summary>
///     补给品管理器
/// </summary>
public class SuppliesMgr : MonoBehaviour {
    public List<SupplyInfo> supplies;

    private Vector3 born_pos = new Vector3(-50, -50);

    /// <summary>
    ///     苹果的掉落概率
    /// </summary>
    public int apple_drop_prop = 50;
    public int banana_drop_prop = 30;
    public int chicken_drop_prop = 20;

    [NonSerialized]
    public bool isDropDumping;

    private void Start() {
        // The Gregorian day and month are overwritten by the lunar date before the checks below,
        // which cover lunar months 2–11, the 12th month before day 29, and the 1st month after day
        // 15.
        var day = DateTime.Now.Day;
        var month = DateTime.Now.Month;

        isDropDumping = false;

        LunarDate lunarDate = new LunarDate(DateTime.Now);
        day = lunarDate.Day;
        month = lunarDate.Month;
        if (month > 1 && month < 12)
            isDropDumping = false;
        if (month == 12 && day < 29)
            isDropDumping = false;
        if (month == 1 && day > 15)
            isDropDumping = false;
    }

    public string GetDumplingItemNameForShow()
    {
        // The display name is indexed by the current language setting.
        return supplies[3].itemNameForShow[GameSettingMgr.singleton.language];
        
    }

    /// <summary>
    ///     随机生成一种补给品
    /// </summary>
    /// <returns></returns>
    public Supply getSupplyColneByRandom() {
        // The default weights sum to 100. A roll of 0–49 gives an apple, 50–79 a banana, and 80–99
        // a chicken or dumpling. DinosaurMaster doubles the roll, so only rolls 0–24 give an apple
        // and 25–39 a banana, leaving 60% for the last slot.
        var alsum = apple_drop_prop + banana_drop_prop + chicken_drop_prop;
        var r = UnityEngine.Random.Range(0, alsum);
        if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.DinosaurMaster))
            r *= 2;

        Supply res = null;
        // apple
        if (r < apple_drop_prop)
            res = PunGameLobbyCtrl.InstantiateMasterObject(supplies[0].itemName, born_pos, Quaternion.identity, 0).GetComponent<Supply>();
        // banana
        else if (r < apple_drop_prop + banana_drop_prop)
            res = PunGameLobbyCtrl.InstantiateMasterObject(supplies[1].itemName, born_pos, Quaternion.identity, 0).GetComponent<Supply>();
        else
        {
            if(!isDropDumping)
            {
                res = PunGameLobbyCtrl.InstantiateMasterObject(supplies[2].itemName, born_pos, Quaternion.identity, 0).GetComponent<Supply>();
            }
            else
            {
                res = PunGameLobbyCtrl.InstantiateMasterObject(supplies[3].itemName, born_pos, Quaternion.identity, 0).GetComponent<Supply>();
            }
        }
        res.gameObject.SetActive(true);
        res.transform.name = res.transform.name.Replace("(Clone)", "");

        return res;
    }

    public Supply GetSupplyCloneByName(string name)
    {
        // Asking for "Chicken" while dumplings are active spawns a dumpling instead.
        if (isDropDumping && name == "Chicken")
            name = "Dumpling";
        Supply supply = null;
        for (int i = 0; i < supplies.Count; i++)
        {
            if (supplies[i].itemName.Equals(name))
            {
                supply = PunGameLobbyCtrl.InstantiateMasterObject(supplies[i].itemName, born_pos, Quaternion.identity, 0).GetComponent<Supply>();
                supply.transform.name = supply.transform.name.Replace("(Clone)", "");
                break;
            }
        }
        // If no definition matches the name, supply is still null when it reaches this line.
        supply.gameObject.SetActive(true);

        return supply;
    }

    /// <summary>
    /// Spawns num copies of the first definition whose itemName matches. An unknown name, or a num
    /// of zero or less, returns an empty list. No dumpling swap is applied here.
    /// </summary>
    public List<Item> GetAllSupplyByName(string item_name, int num)
    {
        List<Item> supply_list = new List<Item>();
        ItemInfo item_info = null;
        foreach(var supply_info in supplies)
        {
            if (supply_info.itemName.Equals(item_name))
            {
                item_info = supply_info;
                break;
            }
        }

        if(item_info != null)
        {
            for (int i = 0; i < num; i++)
            {
                Supply supply = PunGameLobbyCtrl.InstantiateMasterObject(item_info.itemName, born_pos, Quaternion.identity, 0).GetComponent<Supply>();

                supply.gameObject.SetActive(true);

                supply.transform.name = supply.transform.name.Replace("(Clone)", "");
                supply_list.Add(supply);
            }
        }

        return supply_list;
    }

    /// <summary>
    /// Unlike GetSupplyCloneByName, this neither swaps to dumpling nor activates the instance. It
    /// returns null when no "Chicken" entry exists.
    /// </summary>
    public Supply GetChicken()
    {
        Supply supply = null;
        for (int i = 0; i < supplies.Count; i++)
        {
            if (supplies[i].itemName.Equals("Chicken"))
            {
                supply = PunGameLobbyCtrl.InstantiateMasterObject(supplies[i].itemName, born_pos, Quaternion.identity, 0).GetComponent<Supply>();
                supply.transform.name = supply.transform.name.Replace("(Clone)", "");
                break;
            }
        }
        return supply;
    }
}

/*
 * Decides when and where supply items drop. Start raises both drop chances by 2 for each hero
 * beyond the first. All public methods run only on the master client. They get an instance from
 * SuppliesMgr and hand it to DropItem, which places the item and launches it with a random
 * velocity. EnemyKilled and EntityBreak also roll a chance and return null while the IamVampair
 * daily task is active.
 */
using System;
using UnityEngine;
using Solvenex;

/// <summary>
/// 补给品掉落系统
/// </summary>
public class SuppliesDropSys : MonoBehaviour {
        
    public int supply_drop_prob_forEnemy = 20;
    public int supply_drop_prob_forBreakEntity = 20;

    private DDSystem ddSystem;

    // Start is called before the first frame update
    private void Start() {

        ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        // With 1 hero the chances stay at 20, with 2 they become 22, with 3 they become 24, and
        // with 4 they become 26. Any other hero count leaves them unchanged.
        if (ddSystem.heros.Count == 2)
        {
            supply_drop_prob_forEnemy += 2;
            supply_drop_prob_forBreakEntity += 2;

        }
        else if (ddSystem.heros.Count == 3)
        {
            supply_drop_prob_forEnemy += 4;
            supply_drop_prob_forBreakEntity += 4;
        }
        else if (ddSystem.heros.Count == 4)
        {
            supply_drop_prob_forEnemy += 6;
            supply_drop_prob_forBreakEntity += 6;
        }
    }

    public Supply EnemyKilled(MonsterValue mv)
    {
        if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            return null;
        if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.IamVampair))
        {
            Debug.LogWarning("DailyTaskType.IamVampair   don't drop supply");
            return null;
        }
            
        // Range(0, 100) returns an int from 0 to 99. Because the test uses >, a chance of 20 drops
        // on 21 of the 100 values.
        if (UnityEngine.Random.Range(0, 100) > supply_drop_prob_forEnemy)
            return null;

        Supply item = ddSystem.supplyMgr.getSupplyColneByRandom();
        if (null != item)
            DropItem(item, mv.position);

        return item;
    }

    public Supply EntityBreak(Vector3 pos, int dropProp)
    {
        if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            return null;

        if(DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.IamVampair))
        {
            Debug.LogWarning("DailyTaskType.IamVampair   don't drop supply");
            return null;
        }
            
        // This uses >= and the caller's dropProp instead of supply_drop_prob_forBreakEntity, so a
        // dropProp of 20 drops on 20 of the 100 values.
        if (UnityEngine.Random.Range(0, 100) >= dropProp)
            return null;

        Supply item = ddSystem.supplyMgr.getSupplyColneByRandom();
        if (null != item)
            DropItem(item, pos);
        
        return item;
    }
    public Supply GetSupply(Vector3 pos)
    {
        if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            return null;

        Supply item = ddSystem.supplyMgr.getSupplyColneByRandom();
        if (null != item)
            DropItem(item, pos);

        return item;
    }

    public Supply GetSupplyApple(Vector3 pos)
    {
        if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            return null;

        Supply item = ddSystem.supplyMgr.GetSupplyCloneByName("Apple");
        if (null != item)
            DropItem(item, pos);

        return item;
    }

    public Supply GetSupplyDumpling(Vector3 pos)
    {
        if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            return null;
        Supply item = ddSystem.supplyMgr.GetSupplyCloneByName("Dumpling");
        if (null != item)
            DropItem(item, pos);

        return item;
    }

    [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
    private void DropItem(Item item, Vector3 pos)
    {
        item.transform.localPosition = pos;
        item.gameObject.SetActive(true);

        DropEntity dropEntity = item.GetComponent<DropEntity>();
        // The int overload returns 60–299, which is folded into an angle. Values 60–90 become 30
        // to 0 degrees, 270–299 become 180 to 151 degrees, and the rest become -1 to -179 degrees.
        // For example, 120 becomes -30 degrees, giving cos 0.866 and sin -0.5.
        float dirR = UnityEngine.Random.Range(60, 300);
        if (dirR <= 90)
        {
            dirR = 90 - dirR;
        }
        else if (dirR >= 270)
        {
            dirR = 180 - (dirR - 270);
        }
        else
        {
            dirR = 0 - (dirR - 90);
        } 

        // The float overload gives a speed between 1 and 3.
        float v = UnityEngine.Random.Range(1, 3f);

        //分解速度
        float velocity_x = v * Mathf.Cos(dirR * Mathf.Deg2Rad);
        float velocity_y = v * Mathf.Sin(dirR * Mathf.Deg2Rad);

        // The velocity is split into x and y components before being passed on. For example, speed
        // 2 at -30 degrees gives (1.73, -1).
        dropEntity.Drop(velocity_x, velocity_y, pos);
    }
}

/*
 * Implements a consumable supply that heals its Owner. UseItem shows a pickup effect and adjusts
 * value by diet and daily tasks. It adds the owner's supply bonus, credits statistics up to the
 * missing HP, and raises CurrentHp. It then launches a remains fragment with motion drawn from a
 * seed-initialized random state, restores the global random state and destroys itself. The same
 * seed yields the same fragment motion.
 */
#pragma warning disable 618
using System;
using DrareRix;
using UnityEngine;
using Solvenex;

/// <summary>
///     补给品
/// </summary>
public class Supply : Item {

    public int value;
    public enum SupplyType
    {
        Apple,
        Chicken,
        Banana,
        Dumpling,
        Hotfix,
    }
    public SupplyType supplyType;
    public GameObject remain_prefab;
    [HideInInspector]
    public int hotfix_type;

    override protected void Start() {
        base.Start();

        // Runs after base.Start, so this pickup order replaces any value the base sets.
        PickUpOrder = ItemPickUpOrder.Supply;
    }

    public override void UseItem(int seed){
        if(Owner == null)
            return;
            
        base.UseItem(seed);

        var use_supply_effect = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
        if(use_supply_effect != null){
            use_supply_effect.transform.parent = Owner.transform;
            use_supply_effect.transform.localPosition = new Vector3(0, 0, -0.1f);

        }

        int final_value = value;
        // A carnivore or Predator without Vegetarian doubles chicken and dumpling and halves
        // everything else. Vegetarian alone does the reverse. A carnivore with Vegetarian keeps
        // value. For example, an apple worth 15 for a carnivore heals 7, because integer division
        // truncates.
        if (Owner.isCarnivores || DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Predator))   //是肉食动物
        {
            if (!DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Vegetarian))
            {
                if (supplyType == SupplyType.Chicken || supplyType == SupplyType.Dumpling) //治疗量翻倍
                {
                    final_value *= 2;
                }
                else //治疗量减半
                {
                    final_value /= 2;
                }
            }
           
        }
        else if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Vegetarian))  //是素食动物
        {
            if (supplyType == SupplyType.Chicken || supplyType == SupplyType.Dumpling) //治疗量减半
            {
                final_value /= 2;
            }
            else //治疗量翻倍
            {
                final_value *= 2;
            }
        }
        // The owner's bonus is added after the multiplier, so it is never doubled or halved.
        // Hotfix supplies get no bonus.
        if (supplyType == SupplyType.Apple || supplyType == SupplyType.Banana)
        {
            final_value += Owner.supply_heal_add_value;
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PlayerRestoreHP);
        }            
        else if (supplyType == SupplyType.Chicken || supplyType == SupplyType.Dumpling)
        {
            final_value += Owner.supply_heal_add_value;
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PlayerRestoreHP);
        }
            

        Owner.DamageValueShow(final_value);

        // Statistics count only the HP actually missing. For example, maxHp 100, current 90 and a
        // heal of 25 records 10.
        var valueGap = Owner.propertiesInspector.maxHp - Owner.propertiesInspector.CurrentHp;
        StatisticsData.Instance.GetStatisticsPersonalData(Owner.GetStatID()).recover_num += final_value <= valueGap ? final_value : valueGap;

        Owner.propertiesInspector.CurrentHp += final_value;

        // The global Random state is saved here and restored after the seeded draws, so the
        // seeding does not disturb other users of UnityEngine.Random.
        UnityEngine.Random.State state = UnityEngine.Random.state;

        UnityEngine.Random.InitState(seed);

        Vector3 pos = Owner.transform.localPosition;
        pos.x -= Owner.getDir() * 0.1f;
        Vector3 localscale = new Vector3(0f, 0.5f, 0f);
        float z = UnityEngine.Random.Range(-0.5f, 0.5f);
        // The fragment is thrown opposite to the owner's facing at 4–6 units, starting 0.1 behind
        // the owner.
        float x = -UnityEngine.Random.Range(4f, 6f) * Owner.getDir();
        Vector3 velocity = new Vector3(x, 0.8f, z);
        
        GameObject fragment = ddSystem.fragmentMgr.GetFragment(remain_prefab.name).gameObject;

        if (fragment != null)
        {
            //修改名字，与主机保持一致
            if (supplyType == SupplyType.Banana)
            {
                // The seed suffix gives each banana remains its own name. BananaOnGround sends the
                // name of the object that holds its PhysicalSimulate in its removal RPC.
                fragment.name += "_" + seed.ToString();
            }
            fragment.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            fragment.transform.localPosition = pos;
            fragment.GetComponent<PhysicalSimulate>().Init(localscale, velocity, false);
        }
        UnityEngine.Random.state = state;

        // The item destroys itself only after the fragment has been spawned and the Random state
        // restored.
        DestorySelf();
    }
}

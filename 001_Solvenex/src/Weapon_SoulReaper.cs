/*
 * Raises a weapon's first basic attribute with the soul count in its owner's bag. The value is
 * written only when it changes, and the owner then recomputes its properties.
 */
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 灵魂收割武器
    /// </summary>
    public class Weapon_SoulReaper : MonoBehaviour
    {
        DDSystem ddSystem;
        Equipment weapon;
        BagSystem owner_bag;

        int weapon_atk;


        // Use this for initialization
        void Start()
        {
            weapon = GetComponent<Equipment>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }


        // Update is called once per frame
        void Update()
        {
            if (null == weapon.Owner)
                return;

            if (null == owner_bag)
            {
                owner_bag = ddSystem.bagMgr.GetBagSystem(weapon.Owner.NetId);
                // The bag lookup result is cached; the frame that performs the lookup does no
                // calculation.
                return;
            }


            // 计算武器攻击力
            int temp_atk = (int)(15 + owner_bag.GetSoul() * 6 /100.0f );


            // The value is capped at 76: soul 500 gives 15 + 30 = 45, and soul 1017 gives 76.02,
            // which truncates to 76.
            if (temp_atk >=76)
                temp_atk = 76;


            if(temp_atk != weapon_atk)
            {
                weapon.basicAttributes[0].value = temp_atk;
                weapon.Owner.PickUpRectfyProper();

                weapon_atk = temp_atk;
            }
        }


    }// end class define.
}

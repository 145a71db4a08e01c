/*
 * Switches an equipment item between two weapon forms. TransformerTrigger toggles forms: it copies
 * the chosen form's hand prefabs, category and fly prefab onto the Equipment and clones the
 * matching skill from the action manager onto the ActionInfo component. Update watches the
 * Equipment's pickup state and calls ResetType when the item goes from picked up to not picked up,
 * which restores form A. cur_type records the current form and starts from the Equipment's
 * category.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Solvenex
{
    // this需挂载谋饰品对象
    public class WeaponTransformer : MonoBehaviour
    {

        // 武器形态A
        public Equipment.EquipCategory W_Type_A;


        // 武器形态B
        public Equipment.EquipCategory W_Type_B;


        // 武器形态A的相关数据
        public GameObject main_hand_prefab_for_TypeA;
        public GameObject off_hand_prefab_for_TypeA;
        public GameObject fly_obj_for_TypeA;
        public string skill_name_for_TypeA;


        // 武器形态B的相关数据
        public GameObject main_hand_prefab_for_TypeB;
        public GameObject off_hand_prefab_for_TypeB;
        public GameObject fly_obj_for_TypeB;
        public string skill_name_for_TypeB;



        /// <summary>
        /// 装备组件
        /// </summary>
        Equipment m_equipment;

        Equipment.EquipCategory cur_type;

        DDSystem ddSystem;


        /// <summary>
        /// Holds the previous frame's isPickup so that Update can detect the true-to-false edge.
        /// </summary>
        bool isPickUp_LastFrame;


        // Use this for initialization
        void Start()
        {
            m_equipment = GetComponent<Equipment>();
            cur_type = m_equipment.category;
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }


        // Update is called once per frame
        void Update()
        {
            // 是否被拾起
            if (isPickUp_LastFrame && !m_equipment.isPickup)
            {
                // 是否为被丢弃
                ResetType();
            }

            isPickUp_LastFrame = m_equipment.isPickup;
        }




        void ResetType()
        {
            // Form A is restored whatever form was active, so a dropped weapon stays in form A
            // until triggered again.
            cur_type = W_Type_A;

            // 设置为形态A
            m_equipment.main_hand_prefab = main_hand_prefab_for_TypeA;
            m_equipment.off_hand_prefab = off_hand_prefab_for_TypeA;
            m_equipment.category = W_Type_A;
            m_equipment.fly_prefab = fly_obj_for_TypeA;

            // A null or empty skill name leaves the current skill and ActionInfo as they are.
            if(null!=skill_name_for_TypeA && "" != skill_name_for_TypeA)
            {
                m_equipment.skill = skill_name_for_TypeA;

                // 寻找动作，并克隆到装备
                var skill_list = new List<ActionInfo>( ddSystem.actionMgr.GetSkillListByType(W_Type_A));

                // Only the first action whose name matches is used; if none matches, the component
                // is left unchanged.
                foreach (var info in skill_list)
                {
                    if(info.name.Equals(skill_name_for_TypeA))
                    {

                        // 销毁原来的
                        if( null != gameObject.GetComponent<ActionInfo>())
                        {
                            // DestroyImmediate is used because Unity defers Destroy to the end of
                            // the frame, and GetComponent would then still find the old component
                            // alongside the new one.
                            DestroyImmediate( gameObject.GetComponent<ActionInfo>());
                        }

                        // Clone is called with true on this fresh component, whereas the toggle
                        // paths reuse the existing component with false.
                        gameObject.AddComponent<ActionInfo>().Clone(info, true);
                        break;
                    }
                }
            }
        }



        public void TransformerTrigger()
        {
            // Only form A switches to B; any other current category, even one matching neither
            // form, switches to A.
            if (cur_type.Equals(W_Type_A))
            {
                cur_type = W_Type_B;

                // 设置为形态B
                m_equipment.main_hand_prefab = main_hand_prefab_for_TypeB;
                m_equipment.off_hand_prefab = off_hand_prefab_for_TypeB;
                m_equipment.category = W_Type_B;
                m_equipment.fly_prefab = fly_obj_for_TypeB;

                if (null != skill_name_for_TypeB && "" != skill_name_for_TypeB)
                {
                    m_equipment.skill = skill_name_for_TypeB;

                    // 寻找动作，并克隆到装备
                    var skill_list = new List<ActionInfo>(ddSystem.actionMgr.GetSkillListByType(W_Type_B));

                    foreach (var info in skill_list)
                    {
                        if (info.name.Equals(skill_name_for_TypeB))
                        {
                            gameObject.GetComponent<ActionInfo>().Clone(info, false);
                            // UsedSkill follows the clone on the same component; ResetType does
                            // not call it.
                            gameObject.GetComponent<ActionInfo>().UsedSkill();
                            break;
                        }
                    }
                }

            }
            else
            {
                // Mirrors ResetType, except that the existing ActionInfo is cloned into in place
                // and UsedSkill follows.
                cur_type = W_Type_A;

                // 设置为形态A
                m_equipment.main_hand_prefab = main_hand_prefab_for_TypeA;
                m_equipment.off_hand_prefab = off_hand_prefab_for_TypeA;
                m_equipment.category = W_Type_A;
                m_equipment.fly_prefab = fly_obj_for_TypeA;

                if (null != skill_name_for_TypeA && "" != skill_name_for_TypeA)
                {
                    m_equipment.skill = skill_name_for_TypeA;

                    // 寻找动作，并克隆到装备
                    var skill_list = new List<ActionInfo>(ddSystem.actionMgr.GetSkillListByType(W_Type_A));

                    foreach (var info in skill_list)
                    {
                        if (info.name.Equals(skill_name_for_TypeA))
                        {
                            gameObject.GetComponent<ActionInfo>().Clone(info, false);
                            gameObject.GetComponent<ActionInfo>().UsedSkill();
                            break;
                        }
                    }
                }

            }
        }


    }
}

/*
 * Builds per-weapon skill lists from the scene hierarchy and hands them out by equipment category.
 * In Start it walks its direct children. Each child whose name matches one of seven fixed group
 * names has its own children's ActionInfo components added to that weapon's list in child order,
 * and children with other names are ignored. GetSkillListByType returns the live list, so every
 * caller shares the same instance, and it returns null for a category without a list or before
 * Start has run. CategoryInfo is a separate component that carries an AnimatorOverrideController
 * for a weapon.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class ActionMgr : MonoBehaviour
    {
        /// <summary>
        /// Each list is created in Start and is null until then.
        /// </summary>
        private List<ActionInfo> two_handed_skills;
        private List<ActionInfo> single_handed_skills;
        private List<ActionInfo> staff_skills;
        private List<ActionInfo> gun_skills;
        private List<ActionInfo> spear_skills;
        private List<ActionInfo> dual_sword_skills;
        private List<ActionInfo> bow_skills;

        // Use this for initialization
        void Start()
        {
            two_handed_skills = new List<ActionInfo>();
            single_handed_skills = new List<ActionInfo>();
            staff_skills = new List<ActionInfo>();
            gun_skills = new List<ActionInfo>();
            spear_skills = new List<ActionInfo>();
            dual_sword_skills = new List<ActionInfo>();
            bow_skills = new List<ActionInfo>();

            // Group names are compared exactly and are case-sensitive, so a renamed group object
            // leaves its list empty without any error.
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform skillGroup = base.transform.GetChild(i);

                if (skillGroup.name.Equals("TWO_HANDED_MELEE_Skills"))
                {
                    for (int j = 0; j < skillGroup.childCount; j++)
                    {
                        // GetComponent returns null for a child without ActionInfo, and that null
                        // is still added, so list positions match child positions.
                        ActionInfo actionInfo = skillGroup.GetChild(j).GetComponent<ActionInfo>();
                        two_handed_skills.Add(actionInfo);
                    }
                }
                else if (skillGroup.name.Equals("SINGLE_HANDED_MELEE_Skills"))
                {
                    for (int j = 0; j < skillGroup.childCount; j++)
                    {
                        ActionInfo actionInfo = skillGroup.GetChild(j).GetComponent<ActionInfo>();
                        single_handed_skills.Add(actionInfo);
                    }
                }
                else if (skillGroup.name.Equals("STAFF_Skills"))
                {
                    for (int j = 0; j < skillGroup.childCount; j++)
                    {
                        ActionInfo actionInfo = skillGroup.GetChild(j).GetComponent<ActionInfo>();
                        staff_skills.Add(actionInfo);
                    }
                }
                else if (skillGroup.name.Equals("GUN_Skills"))
                {
                    for (int j = 0; j < skillGroup.childCount; j++)
                    {
                        ActionInfo actionInfo = skillGroup.GetChild(j).GetComponent<ActionInfo>();
                        gun_skills.Add(actionInfo);
                    }
                }
                else if (skillGroup.name.Equals("SPEAR_Skills"))
                {
                    for (int j = 0; j < skillGroup.childCount; j++)
                    {
                        ActionInfo actionInfo = skillGroup.GetChild(j).GetComponent<ActionInfo>();
                        spear_skills.Add(actionInfo);
                    }
                }
                else if (skillGroup.name.Equals("Dual_Sword_Skills"))
                {
                    for (int j = 0; j < skillGroup.childCount; j++)
                    {
                        ActionInfo actionInfo = skillGroup.GetChild(j).GetComponent<ActionInfo>();
                        dual_sword_skills.Add(actionInfo);
                    }
                }
                else if (skillGroup.name.Equals("Bow_Skills"))
                {
                    for (int j = 0; j < skillGroup.childCount; j++)
                    {
                        ActionInfo actionInfo = skillGroup.GetChild(j).GetComponent<ActionInfo>();
                        bow_skills.Add(actionInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Categories map one to one onto the seven groups; any other value gets null.
        /// </summary>
        public List<ActionInfo> GetSkillListByType(Equipment.EquipCategory equipCategory)
        {
            switch (equipCategory)
            {
                case Equipment.EquipCategory.TWO_HANDED_MELEE:
                    {
                        return two_handed_skills;
                    }
                case Equipment.EquipCategory.SINGLE_HANDED_MELEE:
                    {
                        return single_handed_skills;
                    }
                case Equipment.EquipCategory.STAFF:
                    {
                        return staff_skills;
                    }
                case Equipment.EquipCategory.GUN:
                    {
                        return gun_skills;
                    }
                case Equipment.EquipCategory.SPEAR:
                    {
                        return spear_skills;
                    }
                case Equipment.EquipCategory.Dual_Sword:
                    {
                        return dual_sword_skills;
                    }
                case Equipment.EquipCategory.Bow:
                    {
                        return bow_skills;
                    }
                default:
                    {
                        return null;
                    }
            }
        }
    }

    /// <summary>
    /// 用于标记武器类型的
    /// </summary>
    public class CategoryInfo : MonoBehaviour
    {
        // Category 对应此武器的AnimatorOverrideController
        public AnimatorOverrideController ovrdCtrl;
        void Start()
        {
        }
    }
}

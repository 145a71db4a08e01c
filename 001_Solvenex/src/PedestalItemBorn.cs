/*
 * Places a random piece of equipment on a pedestal once. Start caches the system, and the first
 * Update builds the item, so the lookup runs after Start. Only the Weapon and Armor types create
 * an item; the other three values leave the pedestal empty.
 */
using UnityEngine;

namespace Solvenex
{
    public class PedestalItemBorn : MonoBehaviour
    {
        public enum PedestalItemType
        {
            Weapon,
            Armor,
            Potion,
            ActiveProps,
            PassiveProps
        }

        public Transform pickup_transform;
        public PedestalItemType itemType;
        private Item item;
        private bool isStart;
        private DDSystem ddSystem;
        // Use this for initialization
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        /// <summary>
        /// isStart makes init run exactly once, on the first frame.
        /// </summary>
        void Update()
        {
            if (!isStart)
            {
                isStart = true;
                init();
            }
        }

        private void init()
        {
            if (itemType == PedestalItemType.Weapon)
            {
                // Equipment is chosen at random for the current stage level, then activated and
                // parented to the pickup point at its origin.
                item = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.WEAPON, ConditionLevel.StageLevel);
                item.gameObject.SetActive(true);
                item.transform.parent = pickup_transform;
                item.transform.localPosition = Vector3.zero;
            }
            else if (itemType == PedestalItemType.Armor)
            {
                item = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.ARMOR, ConditionLevel.StageLevel);
                item.gameObject.SetActive(true);
                item.transform.parent = pickup_transform;
                item.transform.localPosition = Vector3.zero;
            }
        }
    }
}

/*
 * Spawns equipment for the game's drops. Most entry points run only on the Photon master client:
 * they ask the equipment manager for a clone chosen by drop condition, random pick or name, then
 * place it and launch it with a random velocity through DropItem. Guarded methods return null on
 * other clients. The DDSystem reference is found in Start, so calls made before Start has run have
 * no manager to use.
 */
using Photon.Pun;
using Photon.Voice.Unity;
using System;
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class EquipmentDropSys : MonoBehaviour
    {
        private DDSystem ddSystem;

        // Use this for initialization
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        /// <summary>
        /// Rolls the monster's drop chance first. On a hit, the chosen equipment is dropped at the
        /// monster's position and also returned; a miss or a null pick returns null.
        /// </summary>
        public Equipment EnemyKilled(MonsterValue mv)
        {

            if (PhotonNetwork.IsMasterClient)
            {
               if (!isDropEquip(mv))
               {
                    return null;
               }

                Equipment equipment = loadFromEquipmentMgr(mv);
                if (null != equipment)
                {
                    DropItem(equipment, mv.position);
                }
                return equipment;
            }

            return null;
        }

        private Equipment loadFromEquipmentMgr(MonsterValue mv)
        {
            return ddSystem.equipMgr.GetEquipmentByConditionRandom(ConditionLevel.StageLevel);
        }


        private bool isDropEquip(MonsterValue mv)
        {
            // equipDropProp is a percent: the roll runs from 0 to 99, so 0 never drops and 100 or
            // more always drops.
            int randomk = UnityEngine.Random.Range(0, 100);
            int dropk = mv.equipDropProp;
            if (randomk < dropk)
            {
                return true;
            }
            return false;
        }

        public Equipment GetAllEquipment(Vector3 pos, ConditionLevel condition)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                Equipment equipment = ddSystem.equipMgr.GetEquipmentByConditionRandom(condition);

                if (null != equipment)
                {
                    DropItem(equipment, pos);
                }
                return equipment;
            }
            else
            {
                return null;
            }
        }

        public Equipment GetEquipment(Equipment.EquipType equipType, Vector3 pos, ConditionLevel condition)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                Equipment equipment = ddSystem.equipMgr.GetEquipmentByConditionRandom(equipType, condition);

                if (null != equipment)
                {
                    DropItem(equipment, pos);
                }

                return equipment;
            }
            else
            {
                return null;
            }
        }

        [DoNotRename]
        void DropItem(Item item, Vector3 pos)
        {
            item.transform.localPosition = pos;
            item.gameObject.SetActive(true);
            DropEntity drop = item.GetComponent<DropEntity>();

            // The int overload of Random.Range gives 60 to 299, which is remapped to a launch
            // angle in degrees. Values 60 to 90 become 30 to 0, 270 to 299 become 180 to 151, and
            // 91 to 269 become -1 to -179, pointing downward. Example: 75 gives 15 degrees, and
            // with velocity 2 the push is about (1.93, 0.52).
            float randX = UnityEngine.Random.Range(60, 300);
            if (randX <= 90)
            {
                randX = 90 - randX;
            }
            else if (randX >= 270)
            {
                randX = 180 - (randX - 270);
            }
            else
            {
                randX = -(randX - 90);
            }
            float velocity = UnityEngine.Random.Range(1.0f, 3.0f);
            float x = velocity * Mathf.Cos(randX * Mathf.Deg2Rad);
            float y = velocity * Mathf.Sin(randX * Mathf.Deg2Rad);
            drop.Drop(x, y, pos);
        }

        /// <summary>
        /// Parents the clone under the given transform at a local position instead of dropping it,
        /// and records the parent's PhotonView ViewID as ParentId.
        /// </summary>
        public Equipment GetEquipByName(string name, Transform parent, Vector3 pos)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                Equipment new_load_equip = ddSystem.equipMgr.getEquipmentCloneAndInit(name);
                new_load_equip.transform.parent = parent;
                new_load_equip.transform.localPosition = pos;
                new_load_equip.gameObject.SetActive(true);
                new_load_equip.ParentId = parent.GetComponent<PhotonView>().ViewID;
                return new_load_equip;
            }
            else
            {
                return null;
            }
        }


        public Equipment GetAllEquipByRandom(Vector3 pos)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                Equipment equipment = ddSystem.equipMgr.getAllEquipmentCloneByRandom();

                if (null != equipment)
                {
                    DropItem(equipment, pos);
                }
                return equipment;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Runs on any client, not only the master, and returns the clone active but neither placed
        /// nor dropped.
        /// </summary>
        public Equipment GetEquip(string name)
        {
            Equipment new_load_equip = ddSystem.equipMgr.getEquipmentCloneAndInit(name);
            new_load_equip.gameObject.SetActive(true);
            return new_load_equip;
        }

        /// <summary>
        /// Runs on any client; when the manager returns null, the drop is skipped and null is
        /// returned.
        /// </summary>
        public Equipment GetEquipByName(string name, Vector3 pos)
        {
            Equipment new_load_equip = ddSystem.equipMgr.getEquipmentCloneAndInit(name);
            if (new_load_equip != null)
            {
                DropItem(new_load_equip, pos);
            }
            return new_load_equip;
        }

    }
}

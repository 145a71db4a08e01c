/*
 * Collects the MonsterData of each direct child when Awake runs, and answers lookups by Name over
 * that list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class MonsterDataMgr : MonoBehaviour
    {
        private List<MonsterData> monsterDatas;

        public List<MonsterData> MonsterDatas
        {
            get 
            {
                return monsterDatas;
            }
        }

        // Use this for initialization
        void Awake()
        {
            init();
        }

        void Start()
        {

        }

        public void init()
        {
            monsterDatas = new List<MonsterData>();
            // A child without MonsterData adds a null entry to the list.
            for (int i = 0; i < transform.childCount; i++)
            {
                MonsterData monsterData = transform.GetChild(i).GetComponent<MonsterData>();
                monsterDatas.Add(monsterData);
            }
        }


        /// <summary>
        /// Returns the first entry whose Name matches exactly (ordinal and case-sensitive), or null
        /// when none does.
        /// </summary>
        public MonsterData getMonsterData(string monster_name)
        {
            for (int i = 0; i < monsterDatas.Count; i++)
            {
                if (monsterDatas[i].Name.Equals(monster_name))
                {
                    return monsterDatas[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Names come in child order, so index i matches MonsterDatas[i].
        /// </summary>
        public string[] getAllMonstersName()
        {
            string[] monsterData = new string[monsterDatas.Count];
            for (int i = 0; i < monsterDatas.Count; i++)
            {
                monsterData[i] = monsterDatas[i].Name;
            }
            return monsterData;
        }
    }
}

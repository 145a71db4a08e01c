/*
 * On Start, sets m_blood to 400 on each BreakableEntity and hp to 300 on each MonsterData under
 * this object, replacing the values those components carried.
 */
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 该脚本用于附加到战斗场景内场景物件，用于修改该装置爆炸物属性表现
    /// </summary>
    public class PVP_BombAttacker_Ctrl : MonoBehaviour
    {
        private void Start()
        {
            // GetComponentsInChildren without includeInactive skips inactive children, and only
            // objects present at Start are changed.
            InitPara();
        }

        private void InitPara()
        {
            //由于物件爆炸物结构较为复杂，初步采用子集物件属性编辑策略：修改爆炸击破物件、生成物件的节点属性；
            //爆炸击打物件内分有防弹车BreakableEntity和弹药箱tntBox。修改爆炸击打物件属性为防弹车，或者修改类型为弹药箱?，目前表现类别一样
            foreach (BreakableEntity entity in this.gameObject.GetComponentsInChildren<BreakableEntity>())
            {
                entity.m_blood = 400;
            }

            //修改爆炸生成物件属性为怪物，目前表现类别一样
            foreach (MonsterData monsterData in this.gameObject.GetComponentsInChildren<MonsterData>())
            {
                monsterData.hp = 300;
            }
        }
    }
}

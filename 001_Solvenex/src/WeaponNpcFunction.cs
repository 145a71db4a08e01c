using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Weapon keeper: keeps only the first m_showPedestal_num weapon pedestals in place, set by the
    /// talent that unlocks him. -1 means the count is not yet set, so Init waits for it in Update.
    /// isCanDropLevel2 is set by the third talent layer.
    /// </summary>
    public class WeaponNpcFunction : SpecialNpcFunction
    {
        public List<GameObject> m_pedestalList;
        [System.NonSerialized]
        public int m_showPedestal_num = -1;
        [System.NonSerialized]
        public bool isCanDropLevel2;

        private bool isInit;

        protected override void Update()
        {
            base.Update();
            if (!isInit && m_showPedestal_num != -1)
            {
                isInit = true;
                Init();
            }
        }

        private void Init()
        {
            if (m_pedestalList == null)
            {
                return;
            }
            // Pedestals from index m_showPedestal_num onward are parked out of view; with none
            // shown the NPC goes too.
            for (int i = Mathf.Max(0, m_showPedestal_num); i < m_pedestalList.Count; ++i)
            {
                if (m_pedestalList[i] != null)
                {
                    m_pedestalList[i].transform.localPosition = new Vector3(300, 300);
                }
            }
            if (m_showPedestal_num == 0 && npc != null)
            {
                npc.transform.localPosition = new Vector3(300, 300);
            }
        }

        public override bool Talking(bool isNeedTurn = false)
        {
            if (base.Talking(isNeedTurn))
            {
                return true;
            }
            npc.Talking(isNeedTurn);
            npcAnim.talking();
            return true;
        }
    }
}

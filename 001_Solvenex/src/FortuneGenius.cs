/*
 * Records on the run's record manager that a fortune talent is active, but only when the talent
 * has at least one level.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 宝匣天赋
    /// </summary>
    public class FortuneGenius : Genius
    {
        /// <summary>
        /// 宝箱的预制体
        /// </summary>
        public List<Chest> chestPrefabList;

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public override void TakeEffect()
        {
            if (Level == 0)
            {
                return;
            }
            base.TakeEffect();
            geniusMgr.recordMgr.isHadFortuneGenius = true;
        }
    }
}

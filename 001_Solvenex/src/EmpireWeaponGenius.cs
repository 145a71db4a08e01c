/*
 * Sets the hero's chance of getting imperial weapons to the entry for the current level, replacing
 * any earlier value; Level must be at least 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 帝国武器
	/// 拾取武器有机率为帝国武器
    /// </summary>
    public class EmpireWeaponGenius : Genius
    {
        public List<int> getWeaponProb;

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);
            h.getImperialWeaponProb = getWeaponProb[Level - 1];
        }
    }
}

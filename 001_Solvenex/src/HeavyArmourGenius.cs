/*
 * Sets the hero's isProHeavyArmour flag whenever applied, whatever this talent's level.
 */
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 重甲部队
    /// </summary>
    public class HeavyArmourGenius : Genius
    {
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);
            h.isProHeavyArmour = true;
        }
    }
}

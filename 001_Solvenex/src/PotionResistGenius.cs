/*
 * Copies resist_percent onto the hero's bad-potion resistance when applied, replacing any earlier
 * value.
 */
using System;
namespace Solvenex
{
    public class PotionResistGenius : Genius
    {
        public int resist_percent;

        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);
            h.badPotionResistPercent = resist_percent;
        }
    }
}

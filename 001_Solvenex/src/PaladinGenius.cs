/*
 * Raises the hero's defence and attack by 5 each, in both its Attribute and its properties
 * inspector, when applied.
 */
using System;

namespace Solvenex
{
    public class PaladinGenius : Genius
    {

        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);

            h.Attribute.Defence += 5;
            h.propertiesInspector.defence += 5;

            h.Attribute.Attack += 5;
            h.propertiesInspector.attack += 5;
        }
    }


}

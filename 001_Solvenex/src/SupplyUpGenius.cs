using System;

namespace Solvenex
{
    /// <summary>
    /// Talent that adds supply_heal_value per level to every supply pickup's heal.
    /// </summary>
    public class SupplyUpGenius : Genius
    {
        public int supply_heal_value = 5;


        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);

            // At Level 3 with the default 5 this gives +15; it is set, not added, so it can be
            // reapplied.
            h.supply_heal_add_value = supply_heal_value * Level;
        }


        public override string Intro
        {
            get
            {
                // Shows the next level's bonus first, then the current one.
                string full = string.Format(base.Intro, supply_heal_value * (Level + 1), supply_heal_value * Level);
                if (Level >= MaxLevel)
                {
                    string[] strArrTmp = full.Split('\n');
                    full = "";
                    for (int i = 0; i < strArrTmp.Length; i++)
                    {
                        if (i == 1)
                            continue;
                        full += strArrTmp[i] + "\n";
                    }
                }

                return full;
            }
        }


    }
}

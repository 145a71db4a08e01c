/*
 * Turns a per-level percentage from tool_damage_factor into the hero's active-prop damage
 * multiplier. Intro shows the next and current percentages, and the cap rises to 7 from round 2.
 */
using System;
using System.Collections.Generic;

namespace Solvenex
{
    public class ToolMasterGenius : Genius
    {
        public List<int> tool_damage_factor;

        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);

            // Levels past the end of the list use the last entry.
            int cur_index = Level > tool_damage_factor.Count ? tool_damage_factor.Count : Level;
            // A percentage of 30 gives a multiplier of 1.3.
            h.actPropsDamageFactor = tool_damage_factor[cur_index - 1] / 100f + 1;

        }


        public override string Intro
        {
            get
            {
                int cur_factor = Level == 0 ? 0 : tool_damage_factor[Level - 1];
                int max_factor = Level >= MaxLevel ? tool_damage_factor[MaxLevel - 1] : tool_damage_factor[Level];
                string full = string.Format(base.Intro, max_factor, cur_factor);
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

        public override void GameRoundUp(int gameRound)
        {
            base.GameRoundUp(gameRound);

            if (gameRound >= 2)
            {
                MaxLevel = 7;
            }
        }
    }

}

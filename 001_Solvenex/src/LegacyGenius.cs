/*
 * Sets two values on the shared genius manager from the current level: a soul recovery percentage
 * that falls by soul_recover_percent for each level, and a minimum soul amount picked from
 * recover_mini_soul. Start, TakeEffect and LevelUp each recompute both values, so the manager
 * matches the level after spawning, after the genius is applied and after a level-up. Intro fills
 * the base description with next-level and current-level values, and drops its second line once
 * the level is at its cap.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;


namespace Solvenex
{
    public class LegacyGenius : Genius
    {
        /// <summary>
        /// Percentage points removed from the recovery percentage per level; with 10, level 3 gives
        /// 100 - 30 = 70.
        /// </summary>
        public int soul_recover_percent = 10;
        /// <summary>
        /// Per-level minimum soul values, indexed by Level - 1; level 0 reads entry 0.
        /// </summary>
        public List<int> recover_mini_soul;

        protected override void Start()
        {
            base.Start();

            geniusMgr.recover_soul_percent = 100 - (Level * soul_recover_percent);
            if (Level != 0)
            {
                // Levels past the end of the list clamp to the last entry; a 3-entry list at level
                // 5 reads index 2.
                if (Level > recover_mini_soul.Count)
                {
                    geniusMgr.recover_mini_soul = recover_mini_soul[recover_mini_soul.Count - 1];
                    return;
                }
                geniusMgr.recover_mini_soul = recover_mini_soul[Level - 1];
            }
            else
            {
                geniusMgr.recover_mini_soul = recover_mini_soul[0];
            }
        }


        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);
            geniusMgr.recover_soul_percent = 100 - (Level * soul_recover_percent);
            // The level is capped at MaxLevel before it is used as an index.
            int index = Level <= MaxLevel ? Level : MaxLevel;
            geniusMgr.recover_mini_soul = recover_mini_soul[index - 1];
        }

        public override void LevelUp()
        {
            base.LevelUp();
            geniusMgr.recover_soul_percent = 100 - (Level * soul_recover_percent);
            geniusMgr.recover_mini_soul = recover_mini_soul[Level - 1];
        }

        public override string Intro
        {
            get
            {
                int cur_recover_soul_percent = Level == 0 ? 0 : Level * soul_recover_percent;
                int cur_add_mini_soul = 0;
                if (Level > 0)
                    cur_add_mini_soul = recover_mini_soul[Level - 1];

                int max_add_mini_soul = 0;
                if (Level < MaxLevel)
                    max_add_mini_soul = recover_mini_soul[Level];
                else
                    max_add_mini_soul = recover_mini_soul[Level - 1];

                // Format arguments are {0} next-level percentage, {1} current percentage, {2}
                // next-level minimum soul and {3} current minimum soul.
                string full = string.Format(base.Intro, (Level + 1) * soul_recover_percent, cur_recover_soul_percent,
                                           max_add_mini_soul, cur_add_mini_soul);

                // At the cap there is no next level, so line index 1 of the formatted text is
                // removed; each kept line gets a trailing newline.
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

/*
 * Applies NPC-related unlocks chosen by an NPC type and a genius layer. The parameterless
 * TakeEffect finds the weapon keeper, items keeper or alchemist by object name. It then sets how
 * many pedestals or chests show, whether level-2 drops are allowed, or the alchemist's show value,
 * and does nothing if the named object is absent. TakeEffect with a hero handles only the potion
 * type, registering potions for that hero with the alchemist. Intro formats the next and current
 * level and drops the second line at the cap.
 */
using System;
using UnityEngine;

namespace Solvenex
{
    public class NPCUnLockGenius : Genius
    {
        /// <summary>
        /// Selects which NPC this genius affects.
        /// </summary>
        public NPCType type;
        /// <summary>
        /// Selects which setting of that NPC changes; layers 2 and 3 act only from level 1.
        /// </summary>
        public GeniusLayer layer;

        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void TakeEffect()
        {
            base.TakeEffect();

            switch (type)
            {
                case NPCType.Weapon:
                    {
                        GameObject npc_weaponkeeper = GameObject.Find("npc_weaponKeeper");
                        if (npc_weaponkeeper == null)
                            return;

                        WeaponNpcFunction weaponKeeper = npc_weaponkeeper.GetComponent<WeaponNpcFunction>();

                        if (layer == GeniusLayer.Layer_1)
                        {
                            // Layer 1 shows one pedestal per level, so level 2 shows 2.
                            weaponKeeper.m_showPedestal_num = Level;
                        }
                        else if (layer == GeniusLayer.Layer_2)
                        {
                            // Layer 2 shows one more than its level, so level 1 shows 2; at level
                            // 0 the count is left as it was.
                            if (Level > 0)
                                weaponKeeper.m_showPedestal_num = Level + 1;
                        }
                        else if (layer == GeniusLayer.Layer_3)
                        {
                            // Layer 3 only enables level-2 drops; this code never turns them off.
                            if (Level > 0)
                                weaponKeeper.isCanDropLevel2 = true;
                        }
                    }
                    break;
                case NPCType.Treature:
                    {
                        GameObject npc_itemskeeper = GameObject.Find("npc_itemsKeeper");
                        if (npc_itemskeeper == null)
                            return;

                        ItemsNpcFunction itemsKeeper = npc_itemskeeper.GetComponent<ItemsNpcFunction>();

                        if (layer == GeniusLayer.Layer_1)
                        {
                            // Counts the same way as the weapon keeper: layer 1 shows Level
                            // chests, and layer 2 shows Level + 1 from level 1.
                            itemsKeeper.m_showChest_num = Level;
                        }
                        else if (layer == GeniusLayer.Layer_2)
                        {
                            if (Level > 0)
                                itemsKeeper.m_showChest_num = Level + 1;
                        }
                    }
                    break;
                case NPCType.Potion:
                    {
                        GameObject npc_alchemist = GameObject.Find("npc_alchemist");
                        if (npc_alchemist == null)
                            return;
                        AlchemistNpcFunction alchemist = npc_alchemist.GetComponent<AlchemistNpcFunction>();

                        if (layer == GeniusLayer.Layer_1)
                        {
                            // The level itself is stored as the alchemist's show value.
                            alchemist.m_isShow = Level;
                        }
                    }
                    break;
            }

        }



        public override string Intro
        {
            get
            {
                // The next level and the current level are the only format arguments.
                string full = string.Format(base.Intro, Level + 1, Level);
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



        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);

            // Only potion-type geniuses give anything per hero.
            if (type == NPCType.Potion)
            {
                GameObject npc_alchemist = GameObject.Find("npc_alchemist");
                if (npc_alchemist == null)
                    return;
                AlchemistNpcFunction alchemist = npc_alchemist.GetComponent<AlchemistNpcFunction>();

                if (layer == GeniusLayer.Layer_1)
                {
                    // Layer 1 gives one potion, even at level 0.
                    alchemist.AddGivePotion(h, 1);
                }
                else if (layer == GeniusLayer.Layer_2)
                {
                    // Layer 2 gives Level + 1 potions, so 3 at level 2.
                    if (Level > 0)
                        alchemist.AddGivePotion(h, Level + 1);
                }
                else if (layer == GeniusLayer.Layer_3)
                {
                    // Layer 3 gives one potion with the extra flag set.
                    if (Level > 0)
                        alchemist.AddGivePotion(h, 1, true);
                }
            }

        }


    }
}

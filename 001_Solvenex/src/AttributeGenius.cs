/*
 * Adds a flat stat bonus of Level times value to a hero, writing to both the hero's Attribute and
 * its propertiesInspector so the two stay in step. It also builds intro text scaled by level.
 * Raising the game round replaces the level cap with 15 or 20.
 */
using System;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 属性加成天赋
    /// </summary>
    public class AttributeGenius : Genius
    {
        /// <summary>
        /// 属性类型
        /// </summary>
        public Equipment.EquipAttributeType type;
        /// <summary>
        /// 数值
        /// </summary>
        public int value;

        protected override void Start()
        {
            base.Start();
        }

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);

            // Every case scales by Level, so Level 0 adds nothing, and types without a case are
            // ignored. Calling this again on the same hero adds the bonus a second time.
            switch (type)
            {
                case Equipment.EquipAttributeType.HP:
                    h.Attribute.HP += Level * value;
                    h.propertiesInspector.maxHp += Level * value;
                    // Raising max HP also refills current HP to the new maximum.
                    h.propertiesInspector.CurrentHp = h.propertiesInspector.maxHp;
                    break;
                case Equipment.EquipAttributeType.DEFENCE:
                    h.Attribute.Defence += Level * value;
                    h.propertiesInspector.defence += Level * value;
                    break;
                case Equipment.EquipAttributeType.ATTACK:
                    h.Attribute.Attack += Level * value;
                    h.propertiesInspector.attack += Level * value;
                    break;
                case Equipment.EquipAttributeType.CRITICAL:
                    h.Attribute.Critical += Level * value;
                    h.propertiesInspector.critical += Level * value;
                    break;
                case Equipment.EquipAttributeType.Speed:
                    // Speed is a factor, so value is read as a percentage: Level 3 and value 5 add
                    // 0.15 to moveSpeed_factor.
                    h.moveSpeed_factor += Level / 100f * value;
                    break;
                case Equipment.EquipAttributeType.ReductionOfCD:
                    h.base_cd_reduction += Level * value;
                    h.CD_Reduction += Level * value;
                    break;
                default:
                    break;
            }
        }

        public override string Intro
        {
            get
            {
                // Placeholder {0} gets the next level's bonus and {1} the current one; with value
                // 10 at Level 2 they are 30 and 20.
                string intro = string.Format(base.Intro, value * (Level + 1), value * Level);
                // At the level cap the next-level text, the second line, is dropped, and each kept
                // line, the last included, ends with a newline.
                if (Level >= MaxLevel)
                {
                    string[] split = intro.Split('\n');
                    intro = "";
                    for (int i = 0; i < split.Length; i++)
                    {
                        if (i != 1)
                        {
                            intro += split[i] + "\n";
                        }
                    }
                }
                return intro;
            }
        }

        /// <summary>
        /// 游戏轮次提升时提高最大等级
        /// </summary>
        /// <param name="gameRound"></param>
        public override void GameRoundUp(int gameRound)
        {
            base.GameRoundUp(gameRound);
            // Round 2 sets the cap to 15 and round 3 or later sets it to 20; earlier rounds leave
            // the cap unchanged.
            if (gameRound == 2)
            {
                MaxLevel = 15;
            }
            if (gameRound >= 3)
            {
                MaxLevel = 20;
            }
        }
    }
}

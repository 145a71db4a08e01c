/*
 * Serializable data record for a potion item type that adds potion kind, effect kind, hotfix type
 * and a used flag to ItemInfo.
 */
using System;
using UnityEngine;
namespace Solvenex {
    [Serializable]
    public class PotionInfo : ItemInfo {
        public Potion.PotionType type;
        public Potion.PotionEffectType m_potionEffectType;
        public int m_hotFix_type;

        public bool IsHadUsed;

        /// <summary>
        /// Copies field by field, so any field added to ItemInfo or PotionInfo stays at its default
        /// in clones until it is listed here.
        /// </summary>
        public override ItemInfo Clone() {
            return new PotionInfo() {
                itemName = itemName,
                dropConditions = dropConditions,
                icon_name = icon_name,
                itemNameForShow = itemNameForShow,
                intro = intro,
                typeIndex = typeIndex,
                isCanDrop = isCanDrop,
                type = type,
                IsHadUsed = IsHadUsed,
                m_potionEffectType = m_potionEffectType,
                m_hotFix_type = m_hotFix_type,
                visible = visible,
            };
        }
    }
}

/*
 * Carries an equipment item's display data for the interface: its type, category and localized
 * manual text, on top of what ItemInfo holds.
 */
using Photon;

namespace Solvenex
{
    [System.Serializable]
    public class EquipmentInfo : ItemInfo
    {//equipment info for show on the interface. 



        public Equipment.EquipType type;
        public Equipment.EquipCategory category;

        public DictionaryOfGameLanguageAndString manual_intor;
        /// <summary>
        /// Returns the text for the current language with literal backslash-n turned into line
        /// breaks, or an empty string when no text is set.
        /// </summary>
        public string GetManualIntro()
        {
            if (manual_intor.Count > 0)
            {
                return manual_intor[GameSettingMgr.singleton.language].Replace("\\n", "\n");
            }
            return "";

        }

        /// <summary>
        /// Builds a new instance holding the listed fields of the source; any field not assigned
        /// here keeps a new instance's default value.
        /// </summary>
        public static EquipmentInfo Clone(EquipmentInfo clone)
        {
            EquipmentInfo info = new EquipmentInfo();
            info.isCanDrop = clone.isCanDrop;
            info.type = clone.type;
            info.category = clone.category;
            info.itemName = clone.itemName;
            info.dropConditions = clone.dropConditions;
            info.icon_name = clone.icon_name;
            info.itemNameForShow = clone.itemNameForShow;

            info.manual_intor = clone.manual_intor;

            info.intro = clone.intro;
            info.typeIndex = clone.typeIndex;
            info.visible = clone.visible;

            return info;
        }
    }
}

/*
 * Holds, as one persistent singleton, the dialog lines for NPCs and story scenes, each as a list
 * of DictionaryOfGameLanguageAndString entries assigned in the Inspector and grouped by the scene
 * marker comments. Awake keeps the first instance, destroys the whole GameObject of any later
 * copy, renames the survivor to UI_Ctrl and marks it DontDestroyOnLoad, so the lists stay
 * reachable through Instance across scene loads. Instance is null until the first Awake has run,
 * so code that runs earlier can't rely on it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class NpcDialogCtrl : MonoBehaviour
    {
        //! 场景0
        public List<DictionaryOfGameLanguageAndString> chpt0_earl_deafult_dialog;
        /// <summary>
        /// Each field name is the key Unity stores the Inspector data under. Renaming this or any
        /// list here drops its assigned content unless FormerlySerializedAs keeps the old name.
        /// </summary>
        public List<DictionaryOfGameLanguageAndString> chpt0_earl_castFail_dialog;
        public List<DictionaryOfGameLanguageAndString> chpt0_prologue; //序章

        //! 场景1
        public List<DictionaryOfGameLanguageAndString> npc_1_default_dialog;
        public List<DictionaryOfGameLanguageAndString> npc_2_default_dialog;
        public List<DictionaryOfGameLanguageAndString> goblin_1_dialog;
        public List<DictionaryOfGameLanguageAndString> goblin_2_dialog;
        public List<DictionaryOfGameLanguageAndString> start_player_dialog;

        /// <summary>
        /// Nothing in this class ties a list to a speaker or a moment. The code that reads these
        /// lists through Instance decides when each one is played.
        /// </summary>
        public List<DictionaryOfGameLanguageAndString> can_take_dialog;
        public List<DictionaryOfGameLanguageAndString> bag_full_dialog;
        public List<DictionaryOfGameLanguageAndString> had_item_dialog;
        public List<DictionaryOfGameLanguageAndString> fart_dialog;

        public List<DictionaryOfGameLanguageAndString> wolf_pick_dialog;

        public List<DictionaryOfGameLanguageAndString> status_knight_secret_room_dialog;
        public List<DictionaryOfGameLanguageAndString> get_out_secret_room;


        //! 场景2
        public List<DictionaryOfGameLanguageAndString> not_enough_money_dialog;

        /// <summary>
        /// Same-prefix lists such as these three are independent fields. Adding one means adding a
        /// field here, filling it in the Inspector and reading it by name elsewhere.
        /// </summary>
        public List<DictionaryOfGameLanguageAndString> cell_1_dialog;
        public List<DictionaryOfGameLanguageAndString> cell_2_dialog;
        public List<DictionaryOfGameLanguageAndString> cell_3_dialog;

        //! 场景4
        public List<DictionaryOfGameLanguageAndString> blacksmith_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> blacksmith_default_dialog;

        public List<DictionaryOfGameLanguageAndString> thief_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> thief_default_dialog;

        public List<DictionaryOfGameLanguageAndString> pharmacist_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> pharmacist_default_dialog;

        public List<DictionaryOfGameLanguageAndString> passby_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> passby_choice_dialog;
        public List<DictionaryOfGameLanguageAndString> passby_selection_dialog;
        public List<DictionaryOfGameLanguageAndString> passby_refuse_dialog;
        public List<DictionaryOfGameLanguageAndString> passby_askItemEnd_dialog;
        public List<DictionaryOfGameLanguageAndString> passby_withoutItem_dialog;
        public List<DictionaryOfGameLanguageAndString> passby_giveItem_dialog;
        public List<DictionaryOfGameLanguageAndString> passby_default_dialog;

        public List<DictionaryOfGameLanguageAndString> normal_merchant_dialog;
        public List<DictionaryOfGameLanguageAndString> cattiness_merchant_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> cattiness_merchant_choice_dialog;
        public List<DictionaryOfGameLanguageAndString> cattiness_merchant_selection_dialog;
        public List<DictionaryOfGameLanguageAndString> cattiness_merchant_buyItem_dialog;
        public List<DictionaryOfGameLanguageAndString> cattiness_merchant_refuse_dialog;
        public List<DictionaryOfGameLanguageAndString> cattiness_merchant_notEnoughMoney_dialog;

        public List<DictionaryOfGameLanguageAndString> weapons_junkman_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> weapons_junkman_choice_dialog;
        public List<DictionaryOfGameLanguageAndString> weapons_junkman_selection_dialog;
        public List<DictionaryOfGameLanguageAndString> weapons_junkman_buyItem_dialog;
        public List<DictionaryOfGameLanguageAndString> weapons_junkman_refuse_dialog;
        public List<DictionaryOfGameLanguageAndString> weapons_junkman_notEnoughMoney_dialog;

        public List<DictionaryOfGameLanguageAndString> equip_enchanter_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> equip_enchanter_enchant_dialog;
        public List<DictionaryOfGameLanguageAndString> equip_enchanter_selection_dialog;
        public List<DictionaryOfGameLanguageAndString> equip_enchanter_refuse_dialog;
        public List<DictionaryOfGameLanguageAndString> equip_enchanter_enchantEnd_dialog;
        public List<DictionaryOfGameLanguageAndString> equip_enchanter_noEnoughMoney_dialog;
        public List<DictionaryOfGameLanguageAndString> equip_enchanter_default_dialog;

        //! 场景5
        public List<DictionaryOfGameLanguageAndString> fighting_knight_beSaved_dialog;
        public List<DictionaryOfGameLanguageAndString> fighting_knight_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> fighting_knight_giveItem_dialog;
        public List<DictionaryOfGameLanguageAndString> fighting_knight_NotGiveItem_dialog;
        public List<DictionaryOfGameLanguageAndString> fighting_knight_default_dialog;

        public List<DictionaryOfGameLanguageAndString> maskman_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> maskman_choice_dialog;
        public List<DictionaryOfGameLanguageAndString> maskman_selection_dialog;
        public List<DictionaryOfGameLanguageAndString> maskman_refuse_dialog;
        public List<DictionaryOfGameLanguageAndString> maskman_openDoor_dialog;
        public List<DictionaryOfGameLanguageAndString> maskman_default_dialog;

        public List<DictionaryOfGameLanguageAndString> defeated_paladin_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> defeated_paladin_default_dialog;

        public List<DictionaryOfGameLanguageAndString> president_of_thunion_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> president_of_thunion_default_dialog;

        public List<DictionaryOfGameLanguageAndString> evil_mage_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> evil_mage_choice_dialog;
        public List<DictionaryOfGameLanguageAndString> evil_mage_selection_dialog;
        public List<DictionaryOfGameLanguageAndString> evil_mage_refuse_dialog;
        public List<DictionaryOfGameLanguageAndString> evil_mage_confirm_dialog;

        /// <summary>
        /// Names are used exactly as written wherever these lists are read. A lookup by a
        /// differently spelled name would not compile.
        /// </summary>
        public List<DictionaryOfGameLanguageAndString> deathlord_diallog;
        public List<DictionaryOfGameLanguageAndString> deathlord_die_dialog;

        public List<DictionaryOfGameLanguageAndString> deathlord_II_dialog;
        public List<DictionaryOfGameLanguageAndString> deathlord_II_die_dialog;
        public List<DictionaryOfGameLanguageAndString> ghost_general_dialog;

        //! 场景6
        public List<DictionaryOfGameLanguageAndString> maskman_beforeBoss_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> maskman_beforeBoss_default_dialog;

        public List<DictionaryOfGameLanguageAndString> president_of_thunion_beforeBoss_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> president_of_thunion_beforeBoss_default_dialog;

        public List<DictionaryOfGameLanguageAndString> paladin_beforeBoss_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> paladin_beforeBoss_default_dialog;

        public List<DictionaryOfGameLanguageAndString> evil_tyrant_firstmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> evil_tyrant_player_dialog;
        public List<DictionaryOfGameLanguageAndString> evil_tyrant_transfromation_dialog;

        //! 场景7
        public List<DictionaryOfGameLanguageAndString> evilEarl_battle;
        public List<DictionaryOfGameLanguageAndString> evil_earl_transformation_dialog;
        public List<DictionaryOfGameLanguageAndString> evil_hunter_dialog;
        public List<DictionaryOfGameLanguageAndString> evil_hunter_hero_dialog;
        public List<DictionaryOfGameLanguageAndString> evil_hunter_transformation_dialog;
        public List<DictionaryOfGameLanguageAndString> earl_secretRoom_dialog;
        public List<DictionaryOfGameLanguageAndString> death_spirit_secretRoom_dialog;
        public List<DictionaryOfGameLanguageAndString> death_spirit_secretRoom_hero_dialog;
        public List<DictionaryOfGameLanguageAndString> death_spirit_gameRound3_dailog;
        public List<DictionaryOfGameLanguageAndString> first_death_dialog;

        public List<DictionaryOfGameLanguageAndString> evil_earl_chapter3_dialog;
        public List<DictionaryOfGameLanguageAndString> paladin_chapter3_dialog;
        public List<DictionaryOfGameLanguageAndString> paladin_chapter3_rush_dialog;
        public List<DictionaryOfGameLanguageAndString> paladin_chapter3_defeated_dialog;
        public List<DictionaryOfGameLanguageAndString> evil_earl_chapter3_final_dialog;
        public List<DictionaryOfGameLanguageAndString> monster_chapter3_dialog;
        public List<DictionaryOfGameLanguageAndString> death_spirit_4_sacrifice_dialog;
        public List<DictionaryOfGameLanguageAndString> wakeup_death_spirit_dialog;

        public List<DictionaryOfGameLanguageAndString> wakeup_hero_dialog;
        public List<DictionaryOfGameLanguageAndString> death_spirit_hiden_boss_dialog;
        public List<DictionaryOfGameLanguageAndString> death_spirit_hiden_boss_hero_dialog;

        public List<DictionaryOfGameLanguageAndString> president_of_thunion_beforeBoss_secondmeet_dialog;
        public List<DictionaryOfGameLanguageAndString> president_of_thunion_beforeBoss_thirdmeet_dialog;


        //! 场景9
        public List<DictionaryOfGameLanguageAndString> challenge_npc_intro_dialog;
        public List<DictionaryOfGameLanguageAndString> challenge_npc_choice_dialog;
        public List<DictionaryOfGameLanguageAndString> challenge_npc_agree_dialog;
        public List<DictionaryOfGameLanguageAndString> challenge_npc_refuse_dialog;
        public List<DictionaryOfGameLanguageAndString> challenge_npc_back_dialog;

        //! ==============================================================

        private static NpcDialogCtrl m_instance;

        /// <summary>
        /// This runs before any Start, so the singleton is in place for other objects' Start
        /// methods within the same scene.
        /// </summary>
        void Awake() {
            // m_instance is a UnityEngine.Object, so this comparison uses Unity's overloaded null
            // check. After the kept instance is destroyed it reads as null, and the next copy
            // takes its place.
            if(null != m_instance) {
                // Destroy(gameObject) removes the duplicate's whole object, including any other
                // components on it. The return keeps the duplicate from overwriting m_instance.
                Destroy (gameObject);
                return ;
            }
            // Only the first surviving instance is stored; later copies never reach this line.
            m_instance = this;

            //! 因为和　Resouce 中的库名字重复,所以强制改名去重
            gameObject.name = "UI_Ctrl";

            // Unity applies DontDestroyOnLoad only to root GameObjects, so this object must sit at
            // the hierarchy root to survive scene loads.
            DontDestroyOnLoad (gameObject);
        }
        /// <summary>
        /// Returns the one kept instance, or null before any Awake or after that instance is
        /// destroyed.
        /// </summary>
        public static NpcDialogCtrl Instance {
            get
            {
                return m_instance;
            }
        }
    }
}

/*
 * Names each dialog set as one enum member. Values run from zero in declaration order across the
 * whole list. Blank lines and the //DeathSpirit, //Status Knight Secret Room and // Event:
 * Challenge comments only group members for reading and do not change any value. Because values
 * are positional, adding a member anywhere but the end shifts every later value.
 */
namespace Solvenex
{
    public enum DialogCategory
    {
        /// <summary>
        /// Values start here at 0, and chpt0_prologue is 2, so npc_1_default_dialog below is 3.
        /// </summary>
        chpt0_earl_deafult_dialog,
        chpt0_earl_castFail_dialog,
        chpt0_prologue,

        npc_1_default_dialog,
        npc_2_default_dialog,
        goblin_1_dialog,
        goblin_2_dialog,
        start_player_dialog,
        can_take_dialog,
        bag_full_dialog,
        had_item_dialog,
        fart_dialog,

        wolf_pick_dialog,
        cell_1_dialog,
        cell_2_dialog,
        cell_3_dialog,

        /// <summary>
        /// From here most NPC groups pair a firstmeet member with follow-up members, and
        /// blacksmith_firstmeet_dialog is 16.
        /// </summary>
        blacksmith_firstmeet_dialog,
        blacksmith_default_dialog,

        thief_firstmeet_dialog,
        thief_default_dialog,

        pharmacist_firstmeet_dialog,
        pharmacist_default_dialog,

        /// <summary>
        /// The passby group runs from 22 to 29.
        /// </summary>
        passby_firstmeet_dialog,
        passby_choice_dialog,
        passby_selection_dialog,
        passby_refuse_dialog,
        passby_askItemEnd_dialog,
        passby_withoutItem_dialog,
        passby_giveItem_dialog,
        passby_default_dialog,

        /// <summary>
        /// normal_merchant_dialog (30) stands alone, and the cattiness_merchant members follow at
        /// 31 to 36.
        /// </summary>
        normal_merchant_dialog,
        cattiness_merchant_firstmeet_dialog,
        cattiness_merchant_choice_dialog,
        cattiness_merchant_selection_dialog,
        cattiness_merchant_buyItem_dialog,
        cattiness_merchant_refuse_dialog,
        cattiness_merchant_notEnoughMoney_dialog,

        weapons_junkman_firstmeet_dialog,
        weapons_junkman_choice_dialog,
        weapons_junkman_selection_dialog,
        weapons_junkman_buyItem_dialog,
        weapons_junkman_refuse_dialog,
        weapons_junkman_notEnoughMoney_dialog,

        /// <summary>
        /// This group names its money member noEnoughMoney, while the two groups above use
        /// notEnoughMoney, so any lookup by name must match each spelling exactly.
        /// </summary>
        equip_enchanter_firstmeet_dialog,
        equip_enchanter_enchant_dialog,
        equip_enchanter_selection_dialog,
        equip_enchanter_refuse_dialog,
        equip_enchanter_enchantEnd_dialog,
        equip_enchanter_noEnoughMoney_dialog,
        equip_enchanter_default_dialog,

        fighting_knight_beSaved_dialog,
        fighting_knight_firstmeet_dialog,
        fighting_knight_giveItem_dialog,
        fighting_knight_NotGiveItem_dialog,
        fighting_knight_default_dialog,

        maskman_firstmeet_dialog,
        maskman_choice_dialog,
        maskman_selection_dialog,
        maskman_refuse_dialog,
        maskman_openDoor_dialog,
        maskman_default_dialog,

        defeated_paladin_firstmeet_dialog,
        defeated_paladin_default_dialog,

        president_of_thunion_firstmeet_dialog,
        president_of_thunion_default_dialog,

        evil_mage_firstmeet_dialog,
        evil_mage_choice_dialog,
        evil_mage_selection_dialog,
        evil_mage_refuse_dialog,
        evil_mage_confirm_dialog,

        /// <summary>
        /// The boss dialog groups begin here with deathlord_diallog at 70, and ghost_general_dialog
        /// at 74 has a single member.
        /// </summary>
        deathlord_diallog,
        deathlord_die_dialog,

        deathlord_II_dialog,
        deathlord_II_die_dialog,

        ghost_general_dialog,

        /// <summary>
        /// The beforeBoss members take 75 to 80, and the evil_tyrant members follow at 81 to 83.
        /// </summary>
        maskman_beforeBoss_firstmeet_dialog,
        maskman_beforeBoss_default_dialog,
        president_of_thunion_beforeBoss_firstmeet_dialog,
        president_of_thunion_beforeBoss_default_dialog,
        paladin_beforeBoss_firstmeet_dialog,
        paladin_beforeBoss_default_dialog,
        evil_tyrant_firstmeet_dialog,
        evil_tyrant_player_dialog,
        evil_tyrant_transfromation_dialog,

        evilEarl_battle,

        evil_earl_transformation_dialog,

        evil_hunter_dialog,
        evil_hunter_hero_dialog,
        evil_hunter_transformation_dialog,

        earl_secretRoom_dialog,

        /// <summary>
        /// death_spirit_gameRound3_dailog is 92 and first_death_dialog is 93.
        /// </summary>
        death_spirit_secretRoom_dialog,
        death_spirit_secretRoom_hero_dialog,
        death_spirit_gameRound3_dailog,
        first_death_dialog,

        evil_earl_chapter3_dialog,
        paladin_chapter3_dialog,
        paladin_chapter3_rush_dialog,
        paladin_chapter3_defeated_dialog,
        evil_earl_chapter3_final_dialog,
        monster_chapter3_dialog,

        //DeathSpirit
        death_spirit_4_sacrifice_dialog,
        /// <summary>
        /// death_spirit_4_sacrifice_dialog above is 100, so this run continues the //DeathSpirit
        /// group from 101 to 104.
        /// </summary>
        wakeup_death_spirit_dialog,
        wakeup_hero_dialog,
        death_spirit_hiden_boss_dialog,
        death_spirit_hiden_boss_hero_dialog,
        //END

        president_of_thunion_beforeBoss_secondmeet_dialog,
        /// <summary>
        /// The thirdmeet member is 106, one past the secondmeet member above it.
        /// </summary>
        president_of_thunion_beforeBoss_thirdmeet_dialog,

        //Status Knight Secret Room
        status_knight_secret_room_dialog,
        /// <summary>
        /// get_out_secret_room is 108, and not_enough_money_dialog after the //END marker is 109.
        /// </summary>
        get_out_secret_room,
        //END

        not_enough_money_dialog,

        // Event: Challenge
        challenge_npc_intro_dialog,
        challenge_npc_choice_dialog,
        challenge_npc_agree_dialog,
        challenge_npc_refuse_dialog,
        /// <summary>
        /// challenge_npc_back_dialog is last at 114, so the enum has 115 members, and appending
        /// after it keeps every existing value.
        /// </summary>
        challenge_npc_back_dialog
    }
}

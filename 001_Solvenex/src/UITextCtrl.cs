/*
 * Holds every piece of game text as a DictionaryOfGameLanguageAndString field, read through the
 * Instance singleton and indexed by language, as UnLockItemEvent does with
 * unlockItem_str[GameSettingMgr.singleton.language]. Instance creates the object from the
 * Resources prefab UI/UI_Ctrl on first use. Awake keeps the first copy alive across scene loads
 * and destroys any later copy. Nothing in the class assigns the fields, so their text comes from
 * the data stored on that prefab or scene object. The class offers no lookup by key, so each text
 * is reached through its own field.
 */
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 全游戏所有文本的汇总
    /// 各个地方使用文本的时候都到这里拿
    /// 统一管理
    /// 做本地化的时候需要改动
    /// </summary>
    public class UITextCtrl : MonoBehaviour
    {
        /// <summary>
        /// Lazily creates the singleton: when none is registered, it loads the prefab at UI/UI_Ctrl
        /// from a Resources folder, instantiates it and takes its UITextCtrl component. If the
        /// prefab is missing or is not a GameObject, the cast yields null and the Instantiate call
        /// fails.
        /// </summary>
        public static UITextCtrl Instance
        {
            get
            {
                // This uses Unity's overloaded null comparison, so an instance that has been
                // destroyed also counts as missing, and a fresh copy is loaded.
                if (m_instance == null)
                {
                    // When the prefab is active, Awake on the new copy runs inside Instantiate and
                    // already registers it in m_instance. The assignment here then stores the same
                    // component again.
                    m_instance = GameObject.Instantiate(Resources.Load("UI/UI_Ctrl") as GameObject).GetComponent<UITextCtrl>();
                }

                return m_instance;
            }
        }
        /// <summary>
        /// The one registered instance, written by Awake or by the Instance getter and read by
        /// both.
        /// </summary>
        private static UITextCtrl m_instance;

        /// <summary>
        /// Enforces a single instance. A copy placed in a scene registers itself if it wakes first,
        /// and any copy that wakes after one is registered destroys its whole GameObject.
        /// </summary>
        void Awake()
        {

            if (m_instance != null)
            {
                // Destroy takes effect at the end of the frame. The return keeps this copy from
                // renaming itself or being marked to survive scene loads in the meantime.
                Destroy(this.gameObject);
                return;
            }
            else
            {
                m_instance = this;
                // Instantiate names the copy UI_Ctrl(Clone), so this sets the plain name on the
                // object that is kept.
                this.gameObject.name = "UI_Ctrl";
                // Keeps the object across scene loads. A later scene that brings its own UI_Ctrl
                // component has that copy destroyed by the check above.
                DontDestroyOnLoad(gameObject);
                return;
            }
        }

        //主菜单
        public DictionaryOfGameLanguageAndString continues_str;
        /// <summary>
        /// Every entry here is read the same way, as UITextCtrl.Instance.field[language], where the
        /// caller supplies the language value, for example GameSettingMgr.singleton.language. Unity
        /// matches stored field data by field name. Renaming any of these fields therefore drops
        /// its stored text and breaks every caller that names it.
        /// </summary>
        public DictionaryOfGameLanguageAndString start_str;
        public DictionaryOfGameLanguageAndString single_play_str;
        public DictionaryOfGameLanguageAndString multi_play_str;
        public DictionaryOfGameLanguageAndString local_coop_str;
        public DictionaryOfGameLanguageAndString local_arena_str;
        public DictionaryOfGameLanguageAndString online_coop_str;
        public DictionaryOfGameLanguageAndString options_str;
        public DictionaryOfGameLanguageAndString exit_game_str;
        /// <summary>
        /// back_str is a different entry from return_str and backing_mainMenu further down. Callers
        /// choose among them by field, so each can carry different text.
        /// </summary>
        public DictionaryOfGameLanguageAndString back_str;
        public DictionaryOfGameLanguageAndString keyboard_str;
        /// <summary>
        /// keyboard_str and gamepad_str are separate from keyborad_ctrl_str and gamepad_ctrl_str in
        /// the settings group. Callers must match the spelling keyborad_ctrl_str exactly.
        /// </summary>
        public DictionaryOfGameLanguageAndString gamepad_str;
        public DictionaryOfGameLanguageAndString player_str;
        public DictionaryOfGameLanguageAndString room_name_str;
        public DictionaryOfGameLanguageAndString room_list_str;
        public DictionaryOfGameLanguageAndString player_name_str;
        /// <summary>
        /// default_str, default_player_str and, later, pick_potion_default_str are three
        /// independent entries.
        /// </summary>
        public DictionaryOfGameLanguageAndString default_str;
        public DictionaryOfGameLanguageAndString default_player_str;
        public DictionaryOfGameLanguageAndString join_room_str;
        public DictionaryOfGameLanguageAndString refresh_str;
        //设置界面
        public DictionaryOfGameLanguageAndString set_language_str;
        public DictionaryOfGameLanguageAndString game_setting_str;
        public DictionaryOfGameLanguageAndString keyborad_ctrl_str;
        public DictionaryOfGameLanguageAndString gamepad_ctrl_str;
        /// <summary>
        /// exit_str, exit_game_str above and left_game_str further down are distinct fields.
        /// Changing the text of one leaves the others as they were.
        /// </summary>
        public DictionaryOfGameLanguageAndString exit_str;

        public DictionaryOfGameLanguageAndString music_str;
        public DictionaryOfGameLanguageAndString sound_effect_str;
        public DictionaryOfGameLanguageAndString mic_str;
        /// <summary>
        /// openMic_str is not the same field as openOrCloseMic further down, which also lacks the
        /// _str suffix.
        /// </summary>
        public DictionaryOfGameLanguageAndString openMic_str;
        public DictionaryOfGameLanguageAndString receive_voice_str;
        public DictionaryOfGameLanguageAndString press_auto_combo_str;
        /// <summary>
        /// vibration, like language just below, has no _str suffix. It is still the same type and
        /// is indexed by language like every other entry.
        /// </summary>
        public DictionaryOfGameLanguageAndString vibration;

        public DictionaryOfGameLanguageAndString language;
        /// <summary>
        /// english_str through french_str are ordinary entries, each keyed by language itself.
        /// Which language is displayed is decided by the key passed at lookup, not by these fields,
        /// which hold only their own text.
        /// </summary>
        public DictionaryOfGameLanguageAndString english_str;
        public DictionaryOfGameLanguageAndString simplified_chinese_str;
        public DictionaryOfGameLanguageAndString spanish_str;
        public DictionaryOfGameLanguageAndString russian_str;
        public DictionaryOfGameLanguageAndString japanese_str;
        public DictionaryOfGameLanguageAndString german_str;
        public DictionaryOfGameLanguageAndString traditional_chinese_str;
        public DictionaryOfGameLanguageAndString italian_str;
        public DictionaryOfGameLanguageAndString french_str;
        public DictionaryOfGameLanguageAndString resolution_str;
        public DictionaryOfGameLanguageAndString full_screen_str;
        public DictionaryOfGameLanguageAndString window_str;

        public DictionaryOfGameLanguageAndString save_str;
        public DictionaryOfGameLanguageAndString wait_to_close_str;

        public DictionaryOfGameLanguageAndString delete_all_record_str;
        /// <summary>
        /// Delete-related texts are spread over several fields: delete_all_record_str and
        /// delete_confirm_str here, delete_record_str and delete_str in the record group, and
        /// data_delete_str later.
        /// </summary>
        public DictionaryOfGameLanguageAndString delete_confirm_str;


        //按键绑定
        public DictionaryOfGameLanguageAndString up_str;
        /// <summary>
        /// The binding entries give one field per action, so adding a bindable action also needs a
        /// new field here and text stored for it on the prefab.
        /// </summary>
        public DictionaryOfGameLanguageAndString down_str;
        public DictionaryOfGameLanguageAndString left_str;
        public DictionaryOfGameLanguageAndString right_str;
        public DictionaryOfGameLanguageAndString special_atk_str;
        public DictionaryOfGameLanguageAndString attack_str;
        public DictionaryOfGameLanguageAndString jump_str;
        public DictionaryOfGameLanguageAndString show_dialog_str;
        public DictionaryOfGameLanguageAndString use_skill_str;
        public DictionaryOfGameLanguageAndString use_item_str;
        public DictionaryOfGameLanguageAndString discard_item_str;
        public DictionaryOfGameLanguageAndString next_itemOrPage_str;
        public DictionaryOfGameLanguageAndString prev_itemOrPage_str;
        public DictionaryOfGameLanguageAndString interaction_str;
        public DictionaryOfGameLanguageAndString view_status_str;
        public DictionaryOfGameLanguageAndString reset_default_str;
        public DictionaryOfGameLanguageAndString same_key_str;
        public DictionaryOfGameLanguageAndString replace_key_str;
        //存、读档界面
        public DictionaryOfGameLanguageAndString record_str;
        public DictionaryOfGameLanguageAndString game_round_str;
        public DictionaryOfGameLanguageAndString level_str;
        public DictionaryOfGameLanguageAndString record_ctrl_str;
        public DictionaryOfGameLanguageAndString delete_record_str;
        public DictionaryOfGameLanguageAndString delete_str;
        public DictionaryOfGameLanguageAndString no_str;
        public DictionaryOfGameLanguageAndString yes_str;

        //暂停界面
        public DictionaryOfGameLanguageAndString pause_str;
        public DictionaryOfGameLanguageAndString resume_str;
        public DictionaryOfGameLanguageAndString back_to_menu_str;
        public DictionaryOfGameLanguageAndString game_over_str;

        //状态栏
        public DictionaryOfGameLanguageAndString current_value_str;
        public DictionaryOfGameLanguageAndString current_level_str;
        /// <summary>
        /// atk_attack_str, def_defend_str, hp_hp_str, ct_critical_str and cd_coolDown_str are
        /// separate from atk_str, def_str, hp_str, ct_str and cd_str further down. Each set carries
        /// its own text.
        /// </summary>
        public DictionaryOfGameLanguageAndString atk_attack_str;
        public DictionaryOfGameLanguageAndString def_defend_str;
        public DictionaryOfGameLanguageAndString hp_hp_str;
        public DictionaryOfGameLanguageAndString ct_critical_str;
        public DictionaryOfGameLanguageAndString cd_coolDown_str;
        public DictionaryOfGameLanguageAndString speed_str;
        public DictionaryOfGameLanguageAndString enchant_str;

        //读档界面
        public DictionaryOfGameLanguageAndString record_load_str;
        public DictionaryOfGameLanguageAndString profile_load_str;
        public DictionaryOfGameLanguageAndString load_profile_error_str;
        public DictionaryOfGameLanguageAndString load_record_error_str;

        //图鉴界面
        public DictionaryOfGameLanguageAndString manual_str;
        public DictionaryOfGameLanguageAndString equip_manual_str;
        public DictionaryOfGameLanguageAndString item_manual_str;
        public DictionaryOfGameLanguageAndString monster_manual_str;
        public DictionaryOfGameLanguageAndString boss_manual_str;
        public DictionaryOfGameLanguageAndString achievement_manual_str;
        public DictionaryOfGameLanguageAndString meet_str;
        public DictionaryOfGameLanguageAndString kill_str;
        public DictionaryOfGameLanguageAndString intro_str;

        //通关状态栏
        public DictionaryOfGameLanguageAndString statistics_str; //统计
        public DictionaryOfGameLanguageAndString kill_monster_str; //击杀怪物
        public DictionaryOfGameLanguageAndString gold_str;//获取金币
        public DictionaryOfGameLanguageAndString souls_str;//获取魂魄
        public DictionaryOfGameLanguageAndString total_damage_str;//总计伤害
        public DictionaryOfGameLanguageAndString received_damage_str; //总计受到伤害
        public DictionaryOfGameLanguageAndString time_str; //时间


        //拾取状态栏
        public DictionaryOfGameLanguageAndString press_str;
        public DictionaryOfGameLanguageAndString talk_with_other_str;
        public DictionaryOfGameLanguageAndString open_chest_str;
        public DictionaryOfGameLanguageAndString show_status_str;
        public DictionaryOfGameLanguageAndString prev_page_str;
        public DictionaryOfGameLanguageAndString next_page_str;
        public DictionaryOfGameLanguageAndString prison_str; //策略
        public DictionaryOfGameLanguageAndString armour_str;
        public DictionaryOfGameLanguageAndString weapon_str;
        public DictionaryOfGameLanguageAndString skill_str;
        public DictionaryOfGameLanguageAndString status_str;
        public DictionaryOfGameLanguageAndString item_str;
        public DictionaryOfGameLanguageAndString treature_str;
        public DictionaryOfGameLanguageAndString sacrifice_str;//血祭
        public DictionaryOfGameLanguageAndString pick_str;//拾取
        public DictionaryOfGameLanguageAndString buy_str;//购买
        public DictionaryOfGameLanguageAndString use_open_str;
        public DictionaryOfGameLanguageAndString use_str;//装备
        public DictionaryOfGameLanguageAndString owned_str; //已拥有
        public DictionaryOfGameLanguageAndString skip_str; //跳过
        public DictionaryOfGameLanguageAndString new_record_str;//新纪录
        public DictionaryOfGameLanguageAndString cost_str; //消耗

        /// <summary>
        /// back_to_menu_confitm_str differs from back_to_menu_str in the pause group. Both exist,
        /// and callers pick one by its exact name.
        /// </summary>
        public DictionaryOfGameLanguageAndString back_to_menu_confitm_str;//返回菜单按钮
        public DictionaryOfGameLanguageAndString left_game_str;//退出游戏按钮

        //不明药剂提示
        public DictionaryOfGameLanguageAndString unknow_potion;
        /// <summary>
        /// unknow_potion has no _str suffix, while its neighbour unknow_potion_effect_str does.
        /// Both are the same type and are read the same way.
        /// </summary>
        public DictionaryOfGameLanguageAndString unknow_potion_effect_str;
        public DictionaryOfGameLanguageAndString pick_potion_default_str; //default
        public DictionaryOfGameLanguageAndString confirm_str;//confirm

        //交互点提示信息
        public DictionaryOfGameLanguageAndString staff_str;//STAFF
        public DictionaryOfGameLanguageAndString develop_str;
        public DictionaryOfGameLanguageAndString music_sound_str;
        public DictionaryOfGameLanguageAndString publisher_str;
        public DictionaryOfGameLanguageAndString localization_str;
        /// <summary>
        /// STAFF_str and staff_str above differ only in letter case. C# treats them as two distinct
        /// fields, each with its own stored text.
        /// </summary>
        public DictionaryOfGameLanguageAndString STAFF_str;//STAFF
        public DictionaryOfGameLanguageAndString develop_content_str;
        public DictionaryOfGameLanguageAndString music_content_str;
        public DictionaryOfGameLanguageAndString publisher_content_str;
        public DictionaryOfGameLanguageAndString localization_content_str;

        //单机界面        
        public DictionaryOfGameLanguageAndString create_room_str;
        public DictionaryOfGameLanguageAndString wait_invitation_str;
        public DictionaryOfGameLanguageAndString creating_room_failed_str;
        public DictionaryOfGameLanguageAndString creating_room_str;
        public DictionaryOfGameLanguageAndString joining_room_str;

        public DictionaryOfGameLanguageAndString server_exit_str;
        public DictionaryOfGameLanguageAndString join_room_failed_str;
        public DictionaryOfGameLanguageAndString connect_error_str;
        public DictionaryOfGameLanguageAndString sb_connect_failed_str;
        public DictionaryOfGameLanguageAndString room_owner_leave_str;
        public DictionaryOfGameLanguageAndString press_start_str;
        public DictionaryOfGameLanguageAndString help_str;
        public DictionaryOfGameLanguageAndString level_up_str;
        public DictionaryOfGameLanguageAndString finish_str;
        public DictionaryOfGameLanguageAndString first_round_over_str;

        //游戏结算界面的状态栏
        public DictionaryOfGameLanguageAndString next_item_str;
        /// <summary>
        /// next_item_str and prev_item_str are separate from next_itemOrPage_str and
        /// prev_itemOrPage_str in the binding group, and from next_page_str and prev_page_str.
        /// </summary>
        public DictionaryOfGameLanguageAndString prev_item_str;
        public DictionaryOfGameLanguageAndString atk_str;
        public DictionaryOfGameLanguageAndString def_str;
        public DictionaryOfGameLanguageAndString hp_str;
        public DictionaryOfGameLanguageAndString ct_str;
        public DictionaryOfGameLanguageAndString cd_str;

        //云游戏等待界面
        public DictionaryOfGameLanguageAndString play_str;
        public DictionaryOfGameLanguageAndString invite_str;
        public DictionaryOfGameLanguageAndString invite_tips_str;
        public DictionaryOfGameLanguageAndString invite_list_str;
        public DictionaryOfGameLanguageAndString lobby_member_list_str;
        public DictionaryOfGameLanguageAndString cannot_join_room_str;

        public DictionaryOfGameLanguageAndString reconnect_str;
        public DictionaryOfGameLanguageAndString reconnecting_str;
        public DictionaryOfGameLanguageAndString reconnecting_error_str;
        public DictionaryOfGameLanguageAndString reload_scene_str;

        //字幕对话
        public DictionaryOfGameLanguageAndString dialog_0_str;
        /// <summary>
        /// The subtitle lines are eight fixed fields, dialog_0_str to dialog_7_str, not a list. A
        /// caller stepping through them must name each one, and adding a line means adding a field
        /// and its stored text.
        /// </summary>
        public DictionaryOfGameLanguageAndString dialog_1_str;
        public DictionaryOfGameLanguageAndString dialog_2_str;
        public DictionaryOfGameLanguageAndString dialog_3_str;
        public DictionaryOfGameLanguageAndString dialog_4_str;
        public DictionaryOfGameLanguageAndString dialog_5_str;
        public DictionaryOfGameLanguageAndString dialog_6_str;
        public DictionaryOfGameLanguageAndString dialog_7_str;
        public DictionaryOfGameLanguageAndString close_typewrite_str;

        //使用物品
        public DictionaryOfGameLanguageAndString use_dialog_title_str;
        public DictionaryOfGameLanguageAndString use_dialog_tips_str;
        public DictionaryOfGameLanguageAndString dying_hunter_str;
        public DictionaryOfGameLanguageAndString dying_hunter_intro_str;

        //读取场景
        public DictionaryOfGameLanguageAndString loading_scene_str;

        public DictionaryOfGameLanguageAndString to_join_game_str;
        public DictionaryOfGameLanguageAndString change_face_str;
        public DictionaryOfGameLanguageAndString discard_str;

        public DictionaryOfGameLanguageAndString connecting_server_str;

        //场景名称
        public DictionaryOfGameLanguageAndString server_list_str;
        /// <summary>
        /// There is one field per scene name. The class itself offers no lookup from a scene to its
        /// entry.
        /// </summary>
        public DictionaryOfGameLanguageAndString goblin_tower_str;
        public DictionaryOfGameLanguageAndString bramble_courtyard_str;
        public DictionaryOfGameLanguageAndString secret_path_str;
        public DictionaryOfGameLanguageAndString skull_dungeon_str;
        public DictionaryOfGameLanguageAndString main_tower_str;
        public DictionaryOfGameLanguageAndString iceCave_str;
        public DictionaryOfGameLanguageAndString ruin_str;
        public DictionaryOfGameLanguageAndString castle_harwood_str;
        //模式
        public DictionaryOfGameLanguageAndString mode_str;
        public DictionaryOfGameLanguageAndString adventure_mode_str;
        public DictionaryOfGameLanguageAndString party_mode_str;


        //创建房间界面
        public DictionaryOfGameLanguageAndString loading_room_list_str;
        public DictionaryOfGameLanguageAndString load_room_list_error_str;
        public DictionaryOfGameLanguageAndString enter_room_str;
        public DictionaryOfGameLanguageAndString same_room_name_str;
        public DictionaryOfGameLanguageAndString without_room_str;
        public DictionaryOfGameLanguageAndString join_room_confirm_str;
        public DictionaryOfGameLanguageAndString room_player_num_str;
        public DictionaryOfGameLanguageAndString create_str; //创建
        public DictionaryOfGameLanguageAndString private_str;//私密
        public DictionaryOfGameLanguageAndString join_str; //加入

        //连接服务器界面
        public DictionaryOfGameLanguageAndString region_eu_str;
        /// <summary>
        /// There is one field per server region, region_eu_str to region_au_str. As with the scene
        /// names, the class has no lookup from a region to its field.
        /// </summary>
        public DictionaryOfGameLanguageAndString region_use_str;
        public DictionaryOfGameLanguageAndString region_asia_str;
        public DictionaryOfGameLanguageAndString region_usw_str;
        public DictionaryOfGameLanguageAndString region_sa_str;
        public DictionaryOfGameLanguageAndString region_cn_str;
        public DictionaryOfGameLanguageAndString region_jp_str;
        public DictionaryOfGameLanguageAndString region_au_str;

        //房间界面
        public DictionaryOfGameLanguageAndString kick_confirm_str;//确定将此玩家踢出
        public DictionaryOfGameLanguageAndString kick_end_str;//你已经被踢出房间
        public DictionaryOfGameLanguageAndString sb_leave_room_str; //（某玩家）离开房间
        public DictionaryOfGameLanguageAndString leaving_room_str;//离开房间
        public DictionaryOfGameLanguageAndString you_have_been_kick_str;//您已被房主踢出房间
        public DictionaryOfGameLanguageAndString version_no_match_str; //游戏版本不一致
        public DictionaryOfGameLanguageAndString room_member_full_str;//房间已经满员
        public DictionaryOfGameLanguageAndString sb_exit_game_str; // 某玩家退出游戏
        public DictionaryOfGameLanguageAndString recent_player_str;
        public DictionaryOfGameLanguageAndString add_friend_str;
        public DictionaryOfGameLanguageAndString add_friend_invite_send_str;
        public DictionaryOfGameLanguageAndString quick_join_coop_str;
        public DictionaryOfGameLanguageAndString quick_join_arena_str;

        #region  ARENA
        /// <summary>
        /// The #region markers only group these fields in editors. They change neither lookup nor
        /// stored data.
        /// </summary>
        public DictionaryOfGameLanguageAndString sb_exit_game_pvp_str;
        public DictionaryOfGameLanguageAndString without_random_room_str;
        public DictionaryOfGameLanguageAndString wait_to_long_and_exit_str;
        #endregion  ARENA

        /// <summary>
        /// backing_mainMenu lacks the _str suffix but is read like every other entry.
        /// </summary>
        public DictionaryOfGameLanguageAndString backing_mainMenu;

        //掉线商讨
        public DictionaryOfGameLanguageAndString disconnected_host_str;
        public DictionaryOfGameLanguageAndString disconnected_client_str;

        public DictionaryOfGameLanguageAndString return_str;


        //创建房间成功 弹出
        public DictionaryOfGameLanguageAndString create_room_succeed_str;

        //邀请函
        public DictionaryOfGameLanguageAndString invitation_msg;

        /// <summary>
        /// This entry and the next end in Str in camel case instead of _str. They are the same type
        /// and are looked up the same way.
        /// </summary>
        public DictionaryOfGameLanguageAndString youArenotPsPlusStr;
        public DictionaryOfGameLanguageAndString youCanNotUseNetworkStr;


        public DictionaryOfGameLanguageAndString copy_right_str;
        //解锁物品提示
        public DictionaryOfGameLanguageAndString unlockItem_str;

        /// <summary>
        /// unlockItem_str, declared just above, is read by UnLockItemEvent when its unlock popup
        /// starts and written into a TextMesh. Emptying it blanks that popup's caption.
        /// </summary>
        public DictionaryOfGameLanguageAndString connect_server_failed_str;
        public DictionaryOfGameLanguageAndString server_fulled_str;
        //教学界面
        public DictionaryOfGameLanguageAndString cheat_tips_str;
        public DictionaryOfGameLanguageAndString data_delete_str;
        /// <summary>
        /// The tutorial texts come one per step, from guide_part1_tip_str through
        /// guide_attribute_tip_str, each a separate field.
        /// </summary>
        public DictionaryOfGameLanguageAndString guide_part1_tip_str;
        public DictionaryOfGameLanguageAndString guide_part2_tip_str;
        public DictionaryOfGameLanguageAndString guide_part3_tip_str;
        public DictionaryOfGameLanguageAndString guide_move_stick_tip_str;
        public DictionaryOfGameLanguageAndString guide_dialogue_tip_str;
        public DictionaryOfGameLanguageAndString guide_jump_tip_str;
        public DictionaryOfGameLanguageAndString guide_attack_tip_str;
        public DictionaryOfGameLanguageAndString guide_spAtk_tip_str;
        public DictionaryOfGameLanguageAndString guide_skill_tip_str;
        public DictionaryOfGameLanguageAndString guide_pickup_tip_str;
        public DictionaryOfGameLanguageAndString guide_open_chest_tip_str;
        public DictionaryOfGameLanguageAndString guide_backpack_tip_str;
        public DictionaryOfGameLanguageAndString guide_attribute_tip_str;

        public DictionaryOfGameLanguageAndString openOrCloseMic;

        public DictionaryOfGameLanguageAndString scene_change_tip_str;

        public DictionaryOfGameLanguageAndString ready_str;

        public DictionaryOfGameLanguageAndString sacrifice_over_tips_str;

        //垂直同步
        public DictionaryOfGameLanguageAndString vsync_str;

        //discordJoinRequest
        public DictionaryOfGameLanguageAndString discordJoinRequest_str;

        //挑战
        public DictionaryOfGameLanguageAndString challenge_str;
        public DictionaryOfGameLanguageAndString challenge_agree_str;
        public DictionaryOfGameLanguageAndString challenge_disagree_str;
        /// <summary>
        /// waiting_other_players_vedio also lacks the _str suffix. Callers must use its spelling
        /// exactly.
        /// </summary>
        public DictionaryOfGameLanguageAndString waiting_other_players_vedio;

        #region NEON DOCTRINE
        /// <summary>
        /// Header only adds a label above the following fields in the Unity inspector. It changes
        /// nothing about how they are stored or read.
        /// </summary>
        [Header("Neon Doctrine")]
        public DictionaryOfGameLanguageAndString crossplay_str;
        public DictionaryOfGameLanguageAndString crossplay_prompt_steam_str;
        public DictionaryOfGameLanguageAndString crossplay_prompt_epic_str;
        public DictionaryOfGameLanguageAndString invite_friend_str;
        public DictionaryOfGameLanguageAndString joining_lobby_str;
        public DictionaryOfGameLanguageAndString join_lobby_failed_str;
        public DictionaryOfGameLanguageAndString restart_required_str;
        public DictionaryOfGameLanguageAndString ludeo_str; // Ludeo
        #endregion
    }
}

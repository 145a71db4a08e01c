/*
 * Drives a settings panel in which keys, mouse hover and clicks move a highlight through the
 * menu_list rows. The same inputs adjust three volume sliders, flip toggles and step through
 * language and resolution choices. Show loads stored values from GameSettingMgr into the controls
 * and snapshots the sound and mic volumes, and slider moves preview volume live through
 * ddSystem.audioMgr. Save copies the controls back to GameSettingMgr and persists them, then a
 * one-second timer in Update hides the panel and hands control back to the parent SettingUI, while
 * Exit restores stored volumes and hides at once. A delete-record prompt takes over input while it
 * is open, and a crossplay change shows a two-second restart notice that blocks input.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using TMPro;

namespace Solvenex
{
    /// <summary>
    /// Expects children named Music/Text, Sound/Text, Mic/Text, Resolution/resolution_text and
    /// Language/language_text_&lt;language name&gt;, each with a TextMeshProUGUI, and a parent that
    /// carries a SettingUI component.
    /// </summary>
    public class GameSettingUI : MonoBehaviour
    {
        /// <summary>
        /// Rows in navigation order. current_index indexes this list, and LoadSetting pairs row i
        /// with entry i of menu_name_list, so the inspector order must match that list's order.
        /// </summary>
        public List<GameObject> menu_list;
        /// <summary>
        /// Highlighted row. It is compared against SettingMenuCategory values cast to int, so those
        /// values must equal the row positions in menu_list.
        /// </summary>
        private int current_index = 0;
        /// <summary>
        /// Cached from menu_list in Start. Up and Down wrap with it, and a count above the
        /// delete_memory value is how the code decides that the delete-record row exists.
        /// </summary>
        private int menu_count = 0;

        /// <summary>
        /// Each slider shows its value as a floored percent in the matching text; for example,
        /// 0.734 reads as 73.
        /// </summary>
        public Slider music_slider;
        private TextMeshProUGUI music_text;
        public Slider sound_slider;
        private TextMeshProUGUI sound_text;
        public Slider mic_slider;
        private TextMeshProUGUI mic_text;


        public Toggle openMic_toggle;
        public Toggle receiveVoice_toggle;
        public Toggle shake_toggle;
        public Toggle combo_toggle;
        public Toggle dialog_toggle;
        public Toggle crossplay_toggle;
        public Toggle vsync_toggle;


        /// <summary>
        /// One label per language, with the list index equal to the GameLanguage value. Only the
        /// selected label is kept active.
        /// </summary>
        private List<TextMeshProUGUI> language_text_list;
        private TextMeshProUGUI resolution_text;
        /// <summary>
        /// Arrow images for the language and resolution rows. Entry 0 goes on an arrow that points
        /// past the end of the range, and entry 1 goes on an arrow that can still move.
        /// </summary>
        public List<Sprite> language_sprite;
        /// <summary>
        /// Localized row titles, built once in InitTextStr in the same order as menu_list.
        /// </summary>
        private List<DictionaryOfGameLanguageAndString> menu_name_list;

        /// <summary>
        /// Display names for the resolution row, indexed by current_resolution_index. The list
        /// needs at least as many entries as resolution_list, because stepping is bounded by that
        /// list's count.
        /// </summary>
        public List<string> resolution_name_list;
        /// <summary>
        /// Built once in LoadSetting. In this class only its Count is used, to bound the resolution
        /// index.
        /// </summary>
        List<Resolution> resolution_list;

        /// <summary>
        /// Working choices. Only Save writes them to GameSettingMgr.
        /// </summary>
        private int current_language_index = 0;
        private int current_resolution_index = 0;


        private DDSystem ddSystem;

        /// <summary>
        /// Tip shown during the one-second wait after Save or ReShow.
        /// </summary>
        public GameObject tips_obj;
        private DictionaryOfGameLanguageAndString tips_string;

        public GameObject restart_tip_obj;
        private DictionaryOfGameLanguageAndString restart_tip_string;

        /// <summary>
        /// Confirmation prompt for deleting records. While isDeleteTipsInput is true, HandleInput
        /// forwards every key to it.
        /// </summary>
        public SameKeyTips delete_tips_obj;
        private bool isDeleteTipsInput = false;

        /// <summary>
        /// tar_pos is the on-screen local position. far_pos parks the panel out of view while it
        /// must stay active.
        /// </summary>
        private Vector3 tar_pos = Vector3.zero;
        private Vector3 far_pos = new Vector3(-10000, -10000, 0);
        /// <summary>
        /// GameLanguage.None is used as the count of languages, so it must come after every real
        /// language in the enum.
        /// </summary>
        private GameLanguage lastLanguage = GameLanguage.None;

        /// <summary>
        /// Slider change per held-input step, scaled by the input value. At a value of 1 it takes
        /// five steps to move one percent.
        /// </summary>
        private float slider_speed = 0.002f;
        /// <summary>
        /// Sound and mic volume snapshots taken by Show and Save. A value of -1 means no snapshot
        /// has been taken yet, and Hide then skips restoring.
        /// </summary>
        private float old_sound_value = -1;
        private float mic_volume_old_value = -1;

        // Start is called before the first frame update
        void Start()
        {
            // Cached once, so rows added to or removed from menu_list later are not counted.
            menu_count = menu_list.Count;
            // Requires a scene object named system that has a DDSystem component. The value-change
            // handlers return early while this is still null.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            // Registered once here, so the open-mic and receive-voice coupling holds for any
            // change of either toggle, including the changes LoadSetting makes.
            openMic_toggle.onValueChanged.AddListener(OnMicTriggerChange);
            receiveVoice_toggle.onValueChanged.AddListener(OnReceiveVoiceTriggerChange);
        }

        /// <summary>
        /// Looks up child labels and fetches localized strings. The flag guard means the Find calls
        /// run only on the first Show or ReShow.
        /// </summary>
        private void InitTextStr()
        {
            if (isInitTextStr) return;

            music_text= transform.Find("Music/Text").GetComponent<TextMeshProUGUI>();
            sound_text = transform.Find("Sound/Text").GetComponent<TextMeshProUGUI>();
            mic_text = transform.Find("Mic/Text").GetComponent<TextMeshProUGUI>();
            language_text_list = new List<TextMeshProUGUI>();
            // Counts from 0 up to the value of GameLanguage.None and expects one child label per
            // language, named after the enum member.
            for (int i = 0; i < (int)lastLanguage; i++)
            {
                TextMeshProUGUI textPro = transform.Find("Language/language_text_" + ((GameLanguage)i).ToString()).GetComponent<TextMeshProUGUI>();
                language_text_list.Add(textPro);
            }
            resolution_text = transform.Find("Resolution/resolution_text").GetComponent<TextMeshProUGUI>();
            isInitTextStr = true;

            if (menu_name_list == null)
            {
                // The order here must match menu_list, since LoadSetting reads entry i for row i.
                menu_name_list = new List<DictionaryOfGameLanguageAndString>
                {
                UITextCtrl.Instance.music_str,
                UITextCtrl.Instance.sound_effect_str,
                UITextCtrl.Instance.mic_str,
                UITextCtrl.Instance.openMic_str,
                UITextCtrl.Instance.receive_voice_str,
                UITextCtrl.Instance.vibration, 
                UITextCtrl.Instance.press_auto_combo_str,
                UITextCtrl.Instance.show_dialog_str,
                UITextCtrl.Instance.vsync_str,
                UITextCtrl.Instance.crossplay_str,
                UITextCtrl.Instance.language,
                UITextCtrl.Instance.resolution_str,
                UITextCtrl.Instance.save_str,
                UITextCtrl.Instance.exit_str,
                UITextCtrl.Instance.delete_all_record_str
                };
            }

            // Each label is written in its own language rather than the current one. The fixed
            // indices 0 to 8 need at least nine languages before None.
            language_text_list[0].text = UITextCtrl.Instance.english_str[GameLanguage.English];
            language_text_list[1].text = UITextCtrl.Instance.simplified_chinese_str[GameLanguage.SimplifiedChinese];
            language_text_list[2].text = UITextCtrl.Instance.spanish_str[GameLanguage.Spanish];
            language_text_list[3].text = UITextCtrl.Instance.russian_str[GameLanguage.Russian];
            language_text_list[4].text = UITextCtrl.Instance.japanese_str[GameLanguage.Japanese];
            language_text_list[5].text = UITextCtrl.Instance.german_str[GameLanguage.German];
            language_text_list[6].text = UITextCtrl.Instance.traditional_chinese_str[GameLanguage.Traditional_Chinese];
            language_text_list[7].text = UITextCtrl.Instance.italian_str[GameLanguage.Italian];
            language_text_list[8].text = UITextCtrl.Instance.french_str[GameLanguage.French];

            if (tips_string == null)
            {
                tips_string = UITextCtrl.Instance.wait_to_close_str;

            }

            if (delete_tips_obj != null)
            {
                // Uses the language that is current at first init; later shows do not refresh this
                // text.
                delete_tips_obj.tips_string = UITextCtrl.Instance.delete_confirm_str[GameSettingMgr.singleton.language];
            }

            if (restart_tip_string == null)
            {
                restart_tip_string = UITextCtrl.Instance.restart_required_str;
                
            }
        }

        public void HandleInputIsPressed(InputController.KeyType input, float value)
        {
            
            // Handles held Left and Right on the three slider rows only; other rows and other keys
            // fall through. The tick sound plays only when the floored percent changes, not on
            // every step.
            switch (input)
            {
                case InputController.KeyType.Left:
                    if (current_index == 0)
                    {
                        // Example: a slider at 0.500 with input value 1 moves to 0.498, which
                        // floors to 49 against the old 50. The difference is 1, so the tick plays
                        // once per whole percent crossed.
                        int old_score = Mathf.FloorToInt(music_slider.value * 100);
                        music_slider.value -= slider_speed * value;
                        int new_score=Mathf.FloorToInt(music_slider.value * 100);
                        music_text.text = new_score.ToString();
                        if(old_score - new_score>=1)
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
                        // Music volume is applied live but not stored, so Exit restores
                        // GameSettingMgr.bg_music_value unless Save ran.
                        ddSystem.audioMgr.SetBgMusicVolume(music_slider.value);
                    }
                    else if (current_index == 1)
                    {
                        int old_score= Mathf.FloorToInt(sound_slider.value * 100);
                        sound_slider.value -= slider_speed * value;
                        int new_score= Mathf.FloorToInt(sound_slider.value * 100);
                        sound_text.text = new_score.ToString();
                        // The stored sound value shifts live by the same delta as the slider. Hide
                        // puts back the Show-time snapshot unless Save has refreshed it.
                        GameSettingMgr.singleton.sound_value -= slider_speed * value;
                        if (old_score - new_score >= 1)
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
                        ddSystem.audioMgr.SetSoundEffectVolume(sound_slider.value);
                    }
                    else if (current_index == 2)
                    {
                        int old_score = Mathf.FloorToInt(mic_slider.value * 100);
                        mic_slider.value -= slider_speed * value;
                        int new_score = Mathf.FloorToInt(mic_slider.value * 100);
                        mic_text.text = new_score.ToString();
                        // On this path the mic level reaches GameSettingMgr only. VoiceChatMgr
                        // gets the level on Save or LoadSetting.
                        GameSettingMgr.singleton.mic_volume = GameSettingMgr.singleton.mic_volume - slider_speed * value;
                        if (old_score - new_score >= 1)
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
                    }
                    break;
                case InputController.KeyType.Right:
                    if (current_index == 0)
                    {
                        int old_score = Mathf.FloorToInt(music_slider.value * 100);
                        music_slider.value += slider_speed * value;
                        int new_score = Mathf.FloorToInt(music_slider.value * 100);
                        music_text.text = new_score.ToString();
                        if (new_score - old_score  >= 1)
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
                        ddSystem.audioMgr.SetBgMusicVolume(music_slider.value);
                    }
                    else if (current_index == 1)
                    {
                        int old_score = Mathf.FloorToInt(sound_slider.value * 100);
                        sound_slider.value += slider_speed * value;
                        int new_score = Mathf.FloorToInt(sound_slider.value * 100);
                        sound_text.text = new_score.ToString();
                        GameSettingMgr.singleton.sound_value += slider_speed * value;
                        if (new_score - old_score >= 1)
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
                        ddSystem.audioMgr.SetSoundEffectVolume(sound_slider.value);
                    }
                    else if (current_index == 2)
                    {
                        int old_score = Mathf.FloorToInt(mic_slider.value * 100);
                        mic_slider.value += slider_speed * value;
                        int new_score = Mathf.FloorToInt(mic_slider.value * 100);
                        mic_text.text = new_score.ToString();
                        GameSettingMgr.singleton.mic_volume = GameSettingMgr.singleton.mic_volume + slider_speed * value;
                        if (new_score - old_score >= 1)
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
                    }
                    break;
            }
        }

        //按下输入
        public void HandleInput(InputController.KeyType input)
        {
            // While the delete prompt is open it owns all input, including EXIT, until ChoiceEnd
            // clears the flag.
            if(isDeleteTipsInput)
            {
                delete_tips_obj.HandleInput(input);
                return;
            }

            switch (input)
            {
                case InputController.KeyType.Up:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
                    // Unhighlight before changing the index and highlight after it, so only one
                    // row shows as selected.
                    ShowSelected(false);
                    // Up wraps from row 0 to the last row; a menu_count of 15 gives 14. From save
                    // or any row after it, Up returns to resolution, because those rows form one
                    // horizontal line.
                    if (current_index == 0)
                        current_index = menu_count - 1;
                    else
                    {
                        if (current_index >= (int)SettingMenuCategory.save)
                            current_index = (int)SettingMenuCategory.resolution;
                        else
                            current_index--;
                    }
                    ShowSelected(true);
                    break;
                case InputController.KeyType.Down:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
                    ShowSelected(false);
                    // Down moves only from resolution or a row above it; from the bottom line it
                    // does nothing. The modulo wraps to 0 only when resolution is the last row.
                    if(current_index <= (int)SettingMenuCategory.resolution)
                        current_index = (current_index + 1) % menu_count;
                    ShowSelected(true);
                    break;
                case InputController.KeyType.Left:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
                    // Left on language or resolution steps the choice down. On the bottom line it
                    // moves the highlight backwards around the ring of save, exit and
                    // delete_memory.
                    if (current_index == (int)SettingMenuCategory.language)
                    {
                        if (current_language_index > 0)
                        {
                            current_language_index--;
                            ShowLanguageText();
                            if (current_language_index == 0)
                            {
                                // Reaching index 0 marks the left arrow as ended. The right arrow
                                // is reset to movable, since a step back always leaves room to the
                                // right.
                                menu_list[current_index].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[0];
                            }

                            menu_list[current_index].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[1];
                        }
                    }
                    else if (current_index == (int)SettingMenuCategory.resolution)
                    {
                        if (current_resolution_index > 0)
                        {
                            current_resolution_index--;
                            resolution_text.text = resolution_name_list[current_resolution_index];
                            if (current_resolution_index == 0)
                            {
                                menu_list[current_index].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[0];
                            }

                            menu_list[current_index].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[1];
                        }
                    }
                    else if (current_index == (int)SettingMenuCategory.save)
                    {
                        ShowSelected(false);
                        // Whether the delete row exists is judged by menu_count, so a menu without
                        // that row cycles only between save and exit.
                        if (menu_count > (int)SettingMenuCategory.delete_memory)//如果有删除存档菜单
                        {
                            current_index = (int)SettingMenuCategory.delete_memory;
                        }
                        else
                            current_index = (int)SettingMenuCategory.exit;
                        ShowSelected(true);
                    }
                    else if (current_index == (int)SettingMenuCategory.exit)
                    {
                        ShowSelected(false);
                        current_index = (int)SettingMenuCategory.save;
                        ShowSelected(true);
                    }
                    else if (current_index == (int)SettingMenuCategory.delete_memory)
                    {
                        ShowSelected(false);
                        current_index = (int)SettingMenuCategory.exit;
                        ShowSelected(true);
                    }
                    break;
                case InputController.KeyType.Right:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
                    // Right mirrors Left. The upper bound is lastLanguage - 1 for languages and
                    // resolution_list.Count - 1 for resolutions.
                    if (current_index == (int)SettingMenuCategory.language)
                    {
                        if (current_language_index < (int)lastLanguage - 1)
                        {
                            current_language_index++;
                            ShowLanguageText();
                            if (current_language_index == (int)lastLanguage - 1)
                            {
                                menu_list[current_index].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[0];
                            }

                            menu_list[current_index].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[1];
                        }
                    }
                    else if (current_index == (int)SettingMenuCategory.resolution)
                    {
                        if (current_resolution_index < resolution_list.Count - 1)
                        {
                            current_resolution_index++;
                            resolution_text.text = resolution_name_list[current_resolution_index];
                            if (current_resolution_index == resolution_list.Count - 1)
                            {
                                menu_list[current_index].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[0];
                            }

                            menu_list[current_index].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[1];
                        }
                    }
                    else if (current_index == (int)SettingMenuCategory.save)
                    {
                        ShowSelected(false);
                        current_index = (int)SettingMenuCategory.exit;
                        ShowSelected(true);
                    }
                    else if (current_index == (int)SettingMenuCategory.exit)
                    {
                        ShowSelected(false);
                        if (menu_count > (int)SettingMenuCategory.delete_memory)//如果有删除存档菜单
                        {
                            current_index = (int)SettingMenuCategory.delete_memory;
                        }
                        else
                            current_index = (int)SettingMenuCategory.save;
                        ShowSelected(true);
                    }
                    else if (current_index == (int)SettingMenuCategory.delete_memory)
                    {
                        ShowSelected(false);
                        current_index = (int)SettingMenuCategory.save;
                        ShowSelected(true);
                    }
                    break;
                // Confirm key. Toggles flip, the crossplay flip also raises ShowRestartTip through
                // the listener that Show adds, and language or resolution jump to save.
                case InputController.KeyType.PickUp:
                     ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());//播放点击音效
                    if (current_index == (int)SettingMenuCategory.openMic)
                    {
                        // Turning the mic on forces voice receiving on, the same coupling the
                        // Start listeners apply.
                        openMic_toggle.isOn = !openMic_toggle.isOn;
                        if(openMic_toggle.isOn)
                            receiveVoice_toggle.isOn = true;
                    }
                    else if (current_index == (int)SettingMenuCategory.receiveVoice)
                    {
                        // Turning receiving off forces the mic off, so the mic is never left open
                        // without receiving.
                        receiveVoice_toggle.isOn = !receiveVoice_toggle.isOn;
                        if (!receiveVoice_toggle.isOn)
                            openMic_toggle.isOn = false;
                    }
                    else if (current_index == (int)SettingMenuCategory.shake)
                    {
                        shake_toggle.isOn = !shake_toggle.isOn;
                    }
                    else if (current_index == (int)SettingMenuCategory.combo)
                    {
                        combo_toggle.isOn = !combo_toggle.isOn;
                    }
                    else if (current_index == (int)SettingMenuCategory.dialog)
                    {
                        dialog_toggle.isOn = !dialog_toggle.isOn;
                    }
                    else if (current_index == (int)SettingMenuCategory.vsync)
                    {
                        vsync_toggle.isOn = !vsync_toggle.isOn;
                    }
                    else if (current_index == (int)SettingMenuCategory.crossplay)
                    {
                        ToggleCrossplay();
                    }
                    else if (current_index == (int)SettingMenuCategory.language||current_index == (int)SettingMenuCategory.resolution)
                    {
                        ShowSelected(false);
                        current_index = (int)SettingMenuCategory.save;
                        ShowSelected(true);
                    }
                    else if (current_index == (int)SettingMenuCategory.save)
                    {
                        Save();
                        
                    }
                    else if (current_index == (int)SettingMenuCategory.exit)
                    {
                        Exit();
                    }
                    else if (current_index == (int)SettingMenuCategory.delete_memory)
                    {
                        DeleteRecord();
                    }
                    break;
                // EXIT leaves without saving, from any row, unless the delete prompt has taken
                // input.
                case InputController.KeyType.EXIT:
                    Exit();
                    break;
            }
        }

        /// <summary>
        /// Each row needs a TextColorTransition somewhere beneath it, and current_index must
        /// already point at the row to change.
        /// </summary>
        private void ShowSelected(bool isShow)
        {
            if (isShow)
            {
                menu_list[current_index].GetComponentInChildren<TextColorTransition>().BeSelected();
            }
            else
            {
                menu_list[current_index].GetComponentInChildren<TextColorTransition>().HideSelected();
            }
        }


        /// <summary>
        /// Opens the panel straight into the post-save wait: the tip is shown, input is ignored,
        /// controls are locked and the timer is reset, so Update closes the panel after about one
        /// second. It fetches ddSystem itself rather than relying on Start having set it.
        /// </summary>
        public void ReShow()
        {
            InitTextStr();

            transform.localPosition = tar_pos;
            gameObject.SetActive(true);
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            // tips_string is assigned in InitTextStr, which must run before this line.
            tips_obj.SetActive(true);
            tips_obj.GetComponentInChildren<TextMeshProUGUI>().text = tips_string[GameSettingMgr.singleton.language];

            ddSystem.inputCtrl.IgnoreInput(true);

            //关闭选项
            music_slider.interactable = false;
            sound_slider.interactable = false;
            mic_slider.interactable = false;
            openMic_toggle.interactable = false;
            receiveVoice_toggle.interactable = false;
            shake_toggle.interactable = false;
            combo_toggle.interactable = false;
            dialog_toggle.interactable = false;
            if(crossplay_toggle)
                crossplay_toggle.interactable = false;
            vsync_toggle.interactable = false;

            isWaitToClose = true;
            waitTimer = 0;
        }

        private void Save()
        {
            // Closes any open delete prompt before the wait tip appears.
            delete_tips_obj.Hide();
            
            tips_obj.SetActive(true);
            tips_obj.GetComponentInChildren<TextMeshProUGUI>().text = tips_string[GameSettingMgr.singleton.language];

            // Input stays ignored until WaitToClose releases it when the timer ends.
            ddSystem.inputCtrl.IgnoreInput(true);
            //关闭选项
            music_slider.interactable = false;
            sound_slider.interactable = false;
            mic_slider.interactable = false;
            openMic_toggle.interactable = false;
            receiveVoice_toggle.interactable = false;
            shake_toggle.interactable = false;
            combo_toggle.interactable = false;
            dialog_toggle.interactable = false;
            if (crossplay_toggle)
                crossplay_toggle.interactable = false;
            vsync_toggle.interactable = false;

            // The resolution is applied by index into ResolutionMgr; this class keeps only the
            // index.
            ResolutionMgr.Instance.SetResolution(current_resolution_index);

            isWaitToClose = true;
            waitTimer = 0;

            VSync(vsync_toggle.isOn);

            // Control values are copied to GameSettingMgr before its Save call, which then
            // persists them.
            GameSettingMgr.singleton.bg_music_value = music_slider.value;
            GameSettingMgr.singleton.sound_value = sound_slider.value;
            GameSettingMgr.singleton.mic_volume = mic_slider.value;
            VoiceChatMgr.Instance.SetMicVolume(mic_slider.value);
            GameSettingMgr.singleton.isOpenMic = openMic_toggle.isOn;
            GameSettingMgr.singleton.isReceiveVoiceChat = receiveVoice_toggle.isOn;
            GameSettingMgr.singleton.isShakeJoystick = shake_toggle.isOn;
            GameSettingMgr.singleton.isUseCombo = combo_toggle.isOn;
            GameSettingMgr.singleton.isShowDialog = dialog_toggle.isOn;
            if(crossplay_toggle)
                PlayerPrefs.SetInt("crossplay", crossplay_toggle.isOn?1:0);
            GameSettingMgr.singleton.isOpenSync = vsync_toggle.isOn;
            // The language index maps straight onto the GameLanguage enum. New row titles appear
            // on the next Show, when LoadSetting reads the language back.
            GameSettingMgr.singleton.language = (GameLanguage)current_language_index;
            ddSystem.audioMgr.SetSoundEffectVolume(sound_slider.value);
            ddSystem.audioMgr.SetBgMusicVolume(music_slider.value);
            GameSettingMgr.singleton.resolution_index = current_resolution_index;
            GameSettingMgr.singleton.Save();
            // Refresh the snapshots so the Hide at the end of the wait keeps the saved volumes
            // instead of reverting to the Show-time values.
            old_sound_value = GameSettingMgr.singleton.sound_value;
            mic_volume_old_value = GameSettingMgr.singleton.mic_volume;

            GameDataPersistance.SaveData();//保存到本地
        }

        /// <summary>
        /// Ends the delete prompt: closes it, returns input to the menu and unlocks the controls.
        /// On confirm it leaves the panel, replaces the record data with a fixed JSON record and
        /// writes that to disk.
        /// </summary>
        void ChoiceEnd(bool isConform)
        {
            delete_tips_obj.gameObject.SetActive(false);
            isDeleteTipsInput = false;
            //打开选项
            music_slider.interactable = true;
            sound_slider.interactable = true;
            mic_slider.interactable = true;
            openMic_toggle.interactable = true;
            receiveVoice_toggle.interactable = true;
            shake_toggle.interactable = true;
            combo_toggle.interactable = true;
            dialog_toggle.interactable = true;
            if (crossplay_toggle)
                crossplay_toggle.interactable = true;
            vsync_toggle.interactable = true;

            if (isConform)
            {
                // Exit runs first, so volumes are restored and control is handed back before the
                // record is replaced.
                Exit();
                GameDataPersistance.SetRecordData("{\"record\":[{\"gameRound\":1,\"isFirstTime\":true,\"isGameRoundUp\":false,\"time\":\"1970/01/01 00:00\",\"unLockEquip\":[],\"unLockProps\":[],\"unLockEntity\":[],\"DifficultyMode\":0,\"isFirstDeath\":true,\"genius\":{\"level\":0, \"soul\":0,\"tree_list\":[{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}}{\"gameRound\":1,\"isFirstTime\":true,\"isGameRoundUp\":false,\"time\":\"1970/01/01 00:00\",\"unLockEquip\":[],\"unLockProps\":[],\"unLockEntity\":[],\"DifficultyMode\":0,\"isFirstDeath\":true,\"genius\":{\"level\":0, \"soul\":0,\"tree_list\":[{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}}{\"gameRound\":1,\"isFirstTime\":true,\"isGameRoundUp\":false,\"time\":\"1970/01/01 00:00\",\"unLockEquip\":[],\"unLockProps\":[],\"unLockEntity\":[],\"DifficultyMode\":0,\"isFirstDeath\":true,\"genius\":{\"level\":0, \"soul\":0,\"tree_list\":[{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}}{\"gameRound\":1,\"isFirstTime\":true,\"isGameRoundUp\":false,\"time\":\"1970/01/01 00:00\",\"unLockEquip\":[],\"unLockProps\":[],\"unLockEntity\":[],\"DifficultyMode\":0,\"isFirstDeath\":true,\"genius\":{\"level\":0, \"soul\":0,\"tree_list\":[{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":true,\"genius_list\":[]},{\"isUnLock\":false,\"genius_list\":[]}]}}]}");
                GameDataPersistance.SaveData();//保存到本地
            }
        }

        /// <summary>
        /// Opens the delete prompt, routes input to it and locks the sliders and the first toggles.
        /// ChoiceEnd closes the prompt and unlocks them.
        /// </summary>
        void DeleteRecord()
        {
            delete_tips_obj.Show(true);
            isDeleteTipsInput = true;
            ddSystem.audioMgr.playSoundEffect(AudioCategory.error_button.ToString());//播放提示音效
            //关闭选项
            music_slider.interactable = false;
            sound_slider.interactable = false;
            mic_slider.interactable = false;
            openMic_toggle.interactable = false;
            receiveVoice_toggle.interactable = false;
            shake_toggle.interactable = false;
            combo_toggle.interactable = false;
        }

        /// <summary>
        /// On sets one vertical sync per frame. Off turns sync off and sets the frame rate target
        /// to 58.
        /// </summary>
        private void VSync(bool isOpen)
        {
            if (isOpen)
            {
                QualitySettings.vSyncCount = 1;
            }
            else
            {
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = 58;
            }
        }

        /// <summary>
        /// Changing isOn raises onValueChanged, so the restart notice appears whenever the listener
        /// from Show is attached.
        /// </summary>
        private void ToggleCrossplay()
        {
            crossplay_toggle.isOn = !crossplay_toggle.isOn;
        }

        /// <summary>
        /// Shows the restart notice and blocks input. Update hides it and releases input after two
        /// seconds.
        /// </summary>
        private void ShowRestartTip(bool toggle)
        {
            restart_tip_obj.GetComponentInChildren<TextMeshProUGUI>().text = restart_tip_string[GameSettingMgr.singleton.language];
            restart_tip_obj.SetActive(true);

            restartTip = true;
            restartTipTimer = 0;
            ddSystem.inputCtrl.IgnoreInput(true);
        }
        /// <summary>
        /// Cancel path. It puts back the stored music volume and the effect volume snapshotted by
        /// Show or Save, so slider previews are undone. Hide then restores sound and mic values.
        /// </summary>
        void Exit()
        {
            ddSystem.audioMgr.SetBgMusicVolume(GameSettingMgr.singleton.bg_music_value);
            ddSystem.audioMgr.SetSoundEffectVolume(old_sound_value);
            ReturnContrlToParent();
            Hide();
        }

        /// <summary>
        /// Runs when the post-save timer ends: releases input, hides the tip, then returns control
        /// to the parent and hides the panel.
        /// </summary>
        void WaitToClose()
        {
            ddSystem.inputCtrl.IgnoreInput(false);
            tips_obj.SetActive(false);
            ReturnContrlToParent();
            Hide();
        }


        /// <summary>
        /// Post-save close timer, advanced in Update while isWaitToClose is set.
        /// </summary>
        bool isWaitToClose = false;
        float waitTimer = 0;
        /// <summary>
        /// Restart-notice timer, advanced in Update while restartTip is set.
        /// </summary>
        bool restartTip = false;
        float restartTipTimer = 0;
        /// <summary>
        /// Set once InitTextStr has run its lookups.
        /// </summary>
        private bool isInitTextStr = false;
        // Update is called once per frame
        void Update()
        {
            // Both timers accumulate RealTime.deltaTime and only advance while the object is
            // active, which is why Hide parks the panel off screen during the wait. The close
            // fires after more than 1 second and the notice clears after more than 2.
            if (isWaitToClose)
            {
                waitTimer += RealTime.deltaTime;
                if (waitTimer > 1)
                {
                    // Clear the flag before WaitToClose, so that its Hide deactivates the object
                    // instead of parking it.
                    isWaitToClose = false;
                    WaitToClose();
                }
            }
            if (restartTip)
            {
                restartTipTimer += RealTime.deltaTime;
                if (restartTipTimer > 2)
                {
                    restartTip = false;
                    restart_tip_obj.SetActive(false);
                    ddSystem.inputCtrl.IgnoreInput(false);
                }
            }
        }

        /// <summary>
        /// Opens the panel for editing. It unlocks the controls, snapshots the sound and mic
        /// volumes for Hide to restore, highlights row 0, loads stored values, and then attaches
        /// the crossplay restart notice.
        /// </summary>
        public void Show()
        {
            InitTextStr();

            transform.localPosition = tar_pos;
            gameObject.SetActive(true);

            music_slider.interactable = true;
            sound_slider.interactable = true;
            mic_slider.interactable = true;
            openMic_toggle.interactable = true;
            receiveVoice_toggle.interactable = true;
            shake_toggle.interactable = true;
            combo_toggle.interactable = true;
            dialog_toggle.interactable = true;
            if (crossplay_toggle)
                crossplay_toggle.interactable = true;
            vsync_toggle.interactable = true;

            // Snapshot the stored values so that Hide can undo live previews if the panel is left
            // without saving.
            old_sound_value = GameSettingMgr.singleton.sound_value;
            mic_volume_old_value = GameSettingMgr.singleton.mic_volume;

            // Clears the highlight on the row left selected last time before resetting to row 0.
            ShowSelected(false);
            current_index = 0;
            ShowSelected(true);
            LoadSetting();
            // Added after LoadSetting, so loading the stored crossplay value does not raise the
            // restart notice. Hide removes it.
            crossplay_toggle.onValueChanged.AddListener(ShowRestartTip);
        }

        /// <summary>
        /// 读取存档
        /// </summary>
        private void LoadSetting()
        {

            // Row titles in the current language. menu_name_list must have at least
            // menu_list.Count entries.
            for (int i = 0; i < menu_list.Count; i++)
            {
                menu_list[i].transform.Find("name").GetComponent<TextMeshProUGUI>().text = menu_name_list[i][GameSettingMgr.singleton.language];
            }
            music_slider.value = GameSettingMgr.singleton.bg_music_value;
            sound_slider.value = GameSettingMgr.singleton.sound_value;
            mic_slider.value = GameSettingMgr.singleton.mic_volume;
            VoiceChatMgr.Instance.SetMicVolume(mic_slider.value);
            // With the Start listeners in place, receiveVoice, set after openMic, decides the
            // pair. A stored open mic with receiving off ends with both off.
            openMic_toggle.isOn = GameSettingMgr.singleton.isOpenMic;
            receiveVoice_toggle.isOn = GameSettingMgr.singleton.isReceiveVoiceChat;
            shake_toggle.isOn = GameSettingMgr.singleton.isShakeJoystick;
            combo_toggle.isOn = GameSettingMgr.singleton.isUseCombo;
            dialog_toggle.isOn = GameSettingMgr.singleton.isShowDialog;
            if (crossplay_toggle)
                crossplay_toggle.isOn = PlayerPrefs.GetInt("crossplay") == 1;
            vsync_toggle.isOn = GameSettingMgr.singleton.isOpenSync;
            current_language_index = (int)GameSettingMgr.singleton.language;
            ShowLanguageText();
            // Arrow images: the last language marks the right arrow as ended, the first marks the
            // left, and any other index leaves both movable.
            if (current_language_index == (int)lastLanguage - 1)
            {
                menu_list[(int)SettingMenuCategory.language].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[0];
                menu_list[(int)SettingMenuCategory.language].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[1];
            }
            else if (current_language_index == 0)
            {
                menu_list[(int)SettingMenuCategory.language].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[1];
                menu_list[(int)SettingMenuCategory.language].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[0];
            }
            else
            {
                menu_list[(int)SettingMenuCategory.language].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[1];
                menu_list[(int)SettingMenuCategory.language].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[1];
            }

            music_text.text = Mathf.FloorToInt(music_slider.value * 100).ToString();
            sound_text.text = Mathf.FloorToInt(sound_slider.value * 100).ToString();
            mic_text.text = Mathf.FloorToInt(mic_slider.value * 100).ToString();

            // Built once with six entries; only its Count matters in this class.
            if (resolution_list == null)
            {
                resolution_list = new List<Resolution>();
                Resolution resolution = new Resolution();
                resolution.width = 1920;
                resolution.height = 1080;
                resolution.refreshRate = 60;
                resolution_list.Add(resolution);

                resolution = new Resolution();
                resolution.width = 1920;
                resolution.height = 1080;
                resolution.refreshRate = 60;
                resolution_list.Add(resolution);

                resolution = new Resolution();
                resolution.width = 1600;
                resolution.height = 900;
                resolution.refreshRate = 60;
                resolution_list.Add(resolution);

                resolution = new Resolution();
                resolution.width = 1280;
                resolution.height = 720;
                resolution.refreshRate = 60;
                resolution_list.Add(resolution);

                resolution = new Resolution();
                resolution.width = 960;
                resolution.height = 540;
                resolution.refreshRate = 60;
                resolution_list.Add(resolution);

                resolution = new Resolution();
                resolution.width = 640;
                resolution.height = 360;
                resolution.refreshRate = 60;
                resolution_list.Add(resolution);
            }
            // The stored index is used as is, so resolution_name_list must hold an entry at that
            // index.
            current_resolution_index = GameSettingMgr.singleton.resolution_index;
            if (current_resolution_index == resolution_list.Count - 1)
            {
                menu_list[(int)SettingMenuCategory.resolution].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[0];
                menu_list[(int)SettingMenuCategory.resolution].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[1];
            }
            else if (current_resolution_index == 0)
            {
                menu_list[(int)SettingMenuCategory.resolution].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[1];
                menu_list[(int)SettingMenuCategory.resolution].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[0];
            }
            else
            {
                menu_list[(int)SettingMenuCategory.resolution].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[1];
                menu_list[(int)SettingMenuCategory.resolution].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[1];
            }
            resolution_text.text = resolution_name_list[current_resolution_index];
            resolution_text.fontStyle = FontStyles.Normal;
        }

        /// <summary>
        /// Detaches the restart listener, closes the delete prompt and puts back the sound and mic
        /// snapshots. During the post-save wait it only moves the panel off screen so Update keeps
        /// running the timer; otherwise it deactivates the object.
        /// </summary>
        public void Hide()
        {
            crossplay_toggle.onValueChanged.RemoveListener(ShowRestartTip);
            delete_tips_obj.Hide();
            // A value of -1 means neither Show nor Save has run, so there is nothing to restore.
            if (old_sound_value != -1)
                GameSettingMgr.singleton.sound_value = old_sound_value;
            if (mic_volume_old_value != -1)
                GameSettingMgr.singleton.mic_volume = mic_volume_old_value;
            if (isWaitToClose)
            {
                transform.localPosition = far_pos;
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Needs a SettingUI on the parent. Clearing isOtherCtrl hands input back to it.
        /// </summary>
        void ReturnContrlToParent()
        {
            transform.parent.GetComponent<SettingUI>().isOtherCtrl = false;
        }

        /// <summary>
        /// Hover selection, active only while the input layer is Setting. The tick plays only when
        /// the row actually changes.
        /// </summary>
        public void MouseOver(int index)
        {
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.Setting)
                return;

            if (current_index != index)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
            }
            ShowSelected(false);
            current_index = index;
            ShowSelected(true);

        }

        /// <summary>
        /// Acts only on the save, exit and delete rows. Other rows get just the click sound here.
        /// </summary>
        public void MouseClick()
        {
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.Setting)
                return;
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());//播放点击音效
            if (current_index == (int)SettingMenuCategory.save)
            {
                Save();
            }
            else if (current_index == (int)SettingMenuCategory.exit)
            {
                Exit();
            }
            else if (current_index == (int)SettingMenuCategory.delete_memory)
            {
                DeleteRecord();
            }
        }


        /// <summary>
        /// Mouse version of Right on the language and resolution rows. The tick plays even when the
        /// value is already at its end.
        /// </summary>
        public void NextItemClick()
        {
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.Setting)
                return;
            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
            if (current_index == (int)SettingMenuCategory.language)
            {
                if (current_language_index < (int)lastLanguage - 1)
                {
                    current_language_index++;
                    ShowLanguageText();
                    if (current_language_index == (int)lastLanguage - 1)
                    {
                        menu_list[current_index].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[0];
                    }

                    menu_list[current_index].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[1];
                }
            }
            else if (current_index == (int)SettingMenuCategory.resolution)
            {
                if (current_resolution_index < resolution_list.Count - 1)
                {
                    current_resolution_index++;
                    resolution_text.text = resolution_name_list[current_resolution_index];
                    if (current_resolution_index == resolution_list.Count - 1)
                    {
                        menu_list[current_index].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[0];
                    }

                    menu_list[current_index].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[1];
                }
            }
        }

        /// <summary>
        /// Activates the selected language's label and deactivates all the others.
        /// </summary>
        private void ShowLanguageText()
        {
            for (int i = 0; i < language_text_list.Count; i++)
            {
                if(i== current_language_index)
                {
                    language_text_list[i].gameObject.SetActive(true);
                }
                else
                {
                    language_text_list[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Mouse version of Left on the language and resolution rows, with the same end-of-range
        /// arrow handling.
        /// </summary>
        public void PreItemClick()
        {
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.Setting)
                return;
            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());//播放切换音效
            if (current_index == (int)SettingMenuCategory.language)
            {
                if (current_language_index > 0)
                {
                    current_language_index--;
                    ShowLanguageText();
                    if (current_language_index == 0)
                    {
                        menu_list[current_index].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[0];
                    }
                    menu_list[current_index].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[1];
                }
            }
            else if (current_index == (int)SettingMenuCategory.resolution)
            {
                if (current_resolution_index > 0)
                {
                    current_resolution_index--;
                    resolution_text.text = resolution_name_list[current_resolution_index];
                    if (current_resolution_index == 0)
                    {
                        menu_list[current_index].transform.Find("L_image").GetComponent<Image>().sprite = language_sprite[0];
                    }
                    menu_list[current_index].transform.Find("R_image").GetComponent<Image>().sprite = language_sprite[1];
                }
            }
        }

        /// <summary>
        /// Shows the percent and applies music volume live without storing it, so Exit can fall
        /// back to bg_music_value.
        /// </summary>
        public void OnBgmValueChange()
        {
            if (ddSystem == null)//设置菜单刚启动游戏时第一次Show以后会调用此方法，但此时第一次Start还未执行 故ddSystem会为null
                return;

            music_text.text = Mathf.FloorToInt(music_slider.value * 100).ToString();
            ddSystem.audioMgr.SetBgMusicVolume(music_slider.value);
        }

        /// <summary>
        /// Unlike music, this writes the stored sound value live. Hide restores it from the
        /// snapshot unless Save refreshed it.
        /// </summary>
        public void OnSoundValueChange()
        {
            if (ddSystem == null)//设置菜单刚启动游戏时第一次Show以后会调用此方法，但此时第一次Start还未执行 故ddSystem会为null
                return;

            sound_text.text = Mathf.FloorToInt(sound_slider.value * 100).ToString();
            ddSystem.audioMgr.SetSoundEffectVolume(sound_slider.value);
            GameSettingMgr.singleton.sound_value = sound_slider.value;
        }

        /// <summary>
        /// Stores the mic volume live. VoiceChatMgr is updated only by Save and LoadSetting.
        /// </summary>
        public void OnMicValueChange()
        {
            if (ddSystem == null)//设置菜单刚启动游戏时第一次Show以后会调用此方法，但此时第一次Start还未执行 故ddSystem会为null
                return;

            mic_text.text = Mathf.FloorToInt(mic_slider.value * 100).ToString();
            GameSettingMgr.singleton.mic_volume = mic_slider.value;
        }

        /// <summary>
        /// Keeps the rule that the mic is open only while voice receiving is on, whichever way the
        /// toggle was changed.
        /// </summary>
        private void OnMicTriggerChange(bool isOn)
        {
            if (isOn)
                receiveVoice_toggle.isOn = true;
        }

        private void OnReceiveVoiceTriggerChange(bool isOn)
        {
            if (!isOn)
                openMic_toggle.isOn = false;
        }
    }
}

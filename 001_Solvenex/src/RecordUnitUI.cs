/*
 * Shows one saved-game record as a row of labels with a highlight image. Start finds the child
 * labels by path and fills the fixed captions in the current language. SetRecord then shows either
 * only the new-record caption for an empty slot, or the round, level, time and nightmare values.
 * BeSelected and HideSelected toggle the highlight, and HadBeenSelected grays out the row's text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Solvenex
{
    public class RecordUnitUI : MonoBehaviour
    {
        public TextMeshProUGUI game_round_text;
        public TextMeshProUGUI level_text;
        public TextMeshProUGUI time_text;
        public Image selected_img;

        public TextMeshProUGUI nightmare_game_round_text;

        public TextMeshProUGUI game_round_menu_text;
        public TextMeshProUGUI level_menu_text;
        public TextMeshProUGUI new_record_text;

        public Image nightmare_game_round_menu_text;

        /// <summary>
        /// Gray applied to the text of a record that has already been played: 0.46 for each RGB
        /// channel, with alpha left at the default of 1.
        /// </summary>
        private Color hadBeenSelectedColor = new Color(0.46f,0.46f,0.46f);

        // Start is called before the first frame update
        void Start()
        {
            // Start overwrites these fields from the child hierarchy, so anything set in the
            // Inspector is replaced. selected_img and nightmare_game_round_menu_text are not
            // looked up here and must be assigned in the Inspector.
            game_round_text = transform.Find("round_text/round").GetComponent<TextMeshProUGUI>();
            level_text = transform.Find("level_text/Text").GetComponent<TextMeshProUGUI>();
            time_text = transform.Find("time").GetComponent<TextMeshProUGUI>();
            nightmare_game_round_text = transform.Find("nightmareRound_text/round").GetComponent<TextMeshProUGUI>();
            game_round_menu_text = transform.Find("round_text").GetComponent<TextMeshProUGUI>();
            level_menu_text = transform.Find("level_text").GetComponent<TextMeshProUGUI>();
            new_record_text = transform.Find("Text").GetComponent<TextMeshProUGUI>();

            game_round_menu_text.text = UITextCtrl.Instance.game_round_str[GameSettingMgr.singleton.language];
            level_menu_text.text = UITextCtrl.Instance.level_str[GameSettingMgr.singleton.language];
            new_record_text.text = UITextCtrl.Instance.new_record_str[GameSettingMgr.singleton.language];
        }

        public void SetRecord(string round, string level, string time, string night_round, bool isFirstTime)
        {
            // Relies on Start having run, because the labels it toggles are found there. For a
            // first-time slot the old values are only hidden, not cleared.
            if (isFirstTime)
            {
                game_round_menu_text.gameObject.SetActive(false);
                level_menu_text.gameObject.SetActive(false);
                time_text.gameObject.SetActive(false);
                nightmare_game_round_menu_text.gameObject.SetActive(false);
                new_record_text.gameObject.SetActive(true);
            }
            else
            {
                game_round_menu_text.gameObject.SetActive(true);
                level_menu_text.gameObject.SetActive(true);
                time_text.gameObject.SetActive(true);
                nightmare_game_round_menu_text.gameObject.SetActive(true);
                new_record_text.gameObject.SetActive(false);
                selected_img.enabled = false;
                game_round_text.text = round;
                level_text.text = level;
                time_text.text = time;
                nightmare_game_round_text.text = night_round;
            }
        }

        public void BeSelected()
        {
            selected_img.enabled = true;
        }

        public void HideSelected()
        {
            selected_img.enabled = false;
        }

        public void HadBeenSelected()
        {
            //切换成已玩过的记录的颜色
            TextMeshProUGUI[] arr = transform.GetComponentsInChildren<TextMeshProUGUI>();
            // GetComponentsInChildren skips inactive objects by default, so labels that SetRecord
            // has hidden keep their old color.
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i].color = hadBeenSelectedColor;
            }
        }
    }
}

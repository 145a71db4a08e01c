/*
 * Shows a staff credits panel whose content scrolls by itself. Show looks up the text components
 * by child path, fills them with localized strings and starts the scroll cycle. Update then runs
 * the cycle: a 3 second pause, a slow move of content_obj's y toward end_y, another pause, and a
 * fast return to start_y, repeating. Hide parks the panel off-screen and asks the parent SettingUI
 * to bring its menu back. The story variants also toggle the back button and change the menu
 * canvas sorting order.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Solvenex
{
    public class StaffUI : MonoBehaviour
    {
        public TextMeshProUGUI staff_name_text;

        public TextMeshProUGUI develop_name_text;
        public TextMeshProUGUI music_name_text;
        public TextMeshProUGUI publisher_name_text;
        public TextMeshProUGUI localization_name_text;

        public TextMeshProUGUI develop_content_text;
        public TextMeshProUGUI music_content_text;
        public TextMeshProUGUI publisher_content_text;
        public TextMeshProUGUI localization_content_text;

        public Image back_btn;
        public TextMeshProUGUI back_btn_text;
        /// <summary>
        /// The scrolled element. Update moves its anchoredPosition.y between start_y and end_y.
        /// </summary>
        public RectTransform content_obj;

        DDSystem ddSystem;


        /// <summary>
        /// tar_pos is the on-screen position. far_pos parks the panel out of view when hidden.
        /// </summary>
        Vector3 tar_pos = Vector3.zero;
        Vector3 far_pos = new Vector3(-10000,-10000,0);
        bool isStartScroll; 
        /// <summary>
        /// start_y keeps its default of 0 in this class, so each cycle runs between 0 and end_y.
        /// </summary>
        float start_y;
        float end_y = 1330;
        bool scroll_down;
        /// <summary>
        /// Seconds left before scrolling resumes, counted after Show or after reaching either end.
        /// </summary>
        float wait_timer;

        public bool IsScrollingDown { get { return scroll_down; } }

        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        public void Show()
        {
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }

            // The references are looked up again on every Show, replacing any values set on the
            // public fields.
            staff_name_text = transform.Find("staff_name_text").GetComponent<TextMeshProUGUI>();
            develop_name_text = transform.Find("Content_View/content/develop/name_text").GetComponent<TextMeshProUGUI>();
            develop_content_text = transform.Find("Content_View/content/develop/content_text").GetComponent<TextMeshProUGUI>();

            music_name_text = transform.Find("Content_View/content/music/name_text").GetComponent<TextMeshProUGUI>();
            music_content_text = transform.Find("Content_View/content/music/content_text").GetComponent<TextMeshProUGUI>();

            // The publisher lookups use ?., so a missing publisher node leaves these fields null
            // instead of throwing. The publisher fields get no text below.
            publisher_name_text = transform.Find("Content_View/content/publisher/name_text")?.GetComponent<TextMeshProUGUI>();
            publisher_content_text = transform.Find("Content_View/content/publisher/content_text")?.GetComponent<TextMeshProUGUI>();

            localization_name_text = transform.Find("Content_View/content/localization/name_text").GetComponent<TextMeshProUGUI>();
            localization_content_text = transform.Find("Content_View/content/localization/content_text").GetComponent<TextMeshProUGUI>();


            transform.localPosition = tar_pos;
            gameObject.SetActive(true);

            staff_name_text.text = UITextCtrl.Instance.STAFF_str[GameSettingMgr.singleton.language];
            develop_name_text.text = UITextCtrl.Instance.develop_str[GameSettingMgr.singleton.language];
            music_name_text.text = UITextCtrl.Instance.music_sound_str[GameSettingMgr.singleton.language];
            localization_name_text.text = UITextCtrl.Instance.localization_str[GameSettingMgr.singleton.language];
            // The stored strings contain a backslash followed by n. Replace turns each of these
            // into a real line break.
            develop_content_text.text = UITextCtrl.Instance.develop_content_str[GameSettingMgr.singleton.language].Replace("\\n","\n");
            music_content_text.text = UITextCtrl.Instance.music_content_str[GameSettingMgr.singleton.language].Replace("\\n", "\n");
            localization_content_text.text = UITextCtrl.Instance.localization_content_str[GameSettingMgr.singleton.language].Replace("\\n", "\n");

            // Restarts the cycle: direction down, a 3 second pause, and the content back at
            // start_y.
            isStartScroll = true;
            scroll_down = true;
            wait_timer = 3;
            Vector3 pos = content_obj.anchoredPosition;
            pos.y = start_y;
            content_obj.anchoredPosition = pos;
        }

        private void Update()
        {
            if(isStartScroll == true)
            {
                // Timers and steps use Time.fixedDeltaTime rather than the frame delta, so every
                // frame advances by the same amount. With a fixedDeltaTime of 0.02, the 3 second
                // pause lasts 150 frames.
                wait_timer -= Time.fixedDeltaTime;
                if(wait_timer > 0)
                {
                    return;
                }
                Vector3 pos = content_obj.anchoredPosition;
                if (scroll_down == true)
                {
                    // Slow pass at 30 per step-second: going from 0 to end_y 1330 takes about 44
                    // seconds of accumulated steps. Any overshoot is clamped to end_y, and the
                    // direction flips after a fresh 3 second pause.
                    pos.y += 30 * Time.fixedDeltaTime;
                    if(pos.y > end_y)
                    {
                        pos.y = end_y;
                        content_obj.anchoredPosition = pos;
                        scroll_down = false;
                        wait_timer = 3f;
                    }
                }
                else 
                {
                    // The return pass is 20 times faster, so the same 1330 units take about 2.2
                    // seconds.
                    pos.y -= 600 * Time.fixedDeltaTime;
                    if(pos.y< start_y)
                    {
                        pos.y = start_y;
                        content_obj.anchoredPosition = pos;
                        scroll_down = true;
                        wait_timer = 3;
                    }
                }
                content_obj.anchoredPosition = pos;
            }
        }

        public void ShowInStory()
        {
            // Story mode hides the back button's parent and raises the menu canvas sorting order
            // to 101, so the credits draw above canvases with a lower order.
            Show();
            back_btn.transform.parent.gameObject.SetActive(false);
            UIMgr.Instance.menuUICanvas.GetComponent<Canvas>().sortingOrder = 101;
        }

        public void HideInStroy()
        {
            // Undoes ShowInStory, restoring sorting order 8 and the back button.
            Hide();
            UIMgr.Instance.menuUICanvas.GetComponent<Canvas>().sortingOrder = 8;
            back_btn.transform.parent.gameObject.SetActive(true);
        }

        public void Hide()
        {
            // Assumes the parent transform carries a SettingUI. Its ShowMenu moves the menu column
            // back after ComfirmItem moved it away for this panel.
            transform.localPosition = far_pos;
            gameObject.SetActive(false);
            transform.parent.GetComponent<SettingUI>().ShowMenu();
            Debug.LogWarning("Hide");
        }

        public void HandleInput(InputController.KeyType input)
        {
            // PickUp and EXIT both close the panel and then clear the parent's isOtherCtrl, so
            // input returns to the menu.
            if (input == InputController.KeyType.PickUp || input == InputController.KeyType.EXIT)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                Hide();
                ReturnContrlToParent();
            }
        }


        public void MouseOver()
        {
            back_btn.gameObject.SetActive(true);
        }

        public void MouseClick()
        {
            // Pointer close: plays the click sound and hides the panel through Hide.
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
            Hide();
        }

        void ReturnContrlToParent()
        {
            transform.parent.GetComponent<SettingUI>().isOtherCtrl = false;
        }
        


    }
}

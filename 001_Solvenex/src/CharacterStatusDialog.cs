/*
 * Shows a short text bubble for a character and hides it again after a fixed delay. ShowContent
 * sizes the text area and its background from the string length, places the text, moves the panel
 * onscreen and starts a countdown. Update counts that down each frame and calls HideDialog, which
 * moves the panel far offscreen instead of deactivating it. Start must have found the child
 * "content" Text before ShowContent is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class CharacterStatusDialog : MonoBehaviour
    {
        private Text contentText;

        public RectTransform bgTransform;

        /// <summary>
        /// Hiding moves the panel to this offscreen point, so the object stays active and its
        /// Update still runs.
        /// </summary>
        private Vector3 farPos = new Vector3(10000, 10000, 10000);
        private Vector3 tarPos = new Vector3(150, -190, 0);

        private Vector2 contentOffset = new Vector2(0, -10);

        private const float FontSize = 25;
        private const float BoxSize = 32;

        private const int MinFontNum = 16;
        private const int maxFontNumPerLine = 20;
        private const int MaxFontNum = 60;

        /// <summary>
        /// Seconds left before the bubble hides itself. Each ShowContent resets it to HideTime, so
        /// a new message restarts the full 2.5 s.
        /// </summary>
        float HideTimer;
        private float HideTime = 2.5f;

        bool isShowContent;

        // Start is called before the first frame update
        void Start()
        {
            contentText = transform.Find("content").GetComponent<Text>();
        }

        // Update is called once per frame
        void Update()
        {
            if (isShowContent == false)
            {
                return;
            }

            HideTimer -= Time.deltaTime;
            if (HideTimer <= 0)
            {
                HideDialog();
            }
        }

        public void HideDialog()
        {
            isShowContent = false;

            transform.localPosition = farPos;
        }

        /// <summary>
        /// Sizes follow the character count. 5 chars is raised to 8, giving text 200x70 and box
        /// 256x130. 30 chars gives 15 per line, raised to 16, giving 400x130 and 512x200. 50 chars
        /// gives 25, capped at 20, giving 500x130 and 640x200. More than 60 chars (70 outside
        /// Simplified Chinese) uses a fixed 600x130 and 690x220.
        /// </summary>
        public void ShowContent(string content)
        {
            contentText.resizeTextForBestFit = false;

            int length = content.Length;

            Vector2 content_size = new Vector2();
            Vector2 bg_size = new Vector2();

            int MaxFontNum_ = MaxFontNum;

            // Both branches reset contentOffset.y to 0, so each tier's offset below is applied
            // fresh on every call and never accumulates. Only the non-Chinese branch raises the
            // long-text threshold to 70.
            if(GameSettingMgr.singleton.language != GameLanguage.SimplifiedChinese)
            {
                contentOffset.y = 0;
                MaxFontNum_ = 70;
                contentText.resizeTextMinSize = maxFontNumPerLine;
                contentText.resizeTextMaxSize = 30;
            }
            else
            {
                contentOffset.y = 0;
                contentText.resizeTextMinSize = maxFontNumPerLine;
                contentText.resizeTextMaxSize = 30;
            }

            if (length < MinFontNum)
            {
                int len = length < 8 ? 8 : length;
                content_size.x = len * FontSize;
                content_size.y = 70;

                bg_size.x = len * BoxSize;
                bg_size.y = 130;

                contentOffset.y += -75;
            }
            else if (length <= MaxFontNum_)
            {
                int line_font_num = length / 2;

                if (line_font_num < MinFontNum)
                {
                    line_font_num = MinFontNum;
                }

                if(line_font_num > maxFontNumPerLine)
                {
                    line_font_num = maxFontNumPerLine;
                }

                content_size.x = line_font_num * FontSize;
                content_size.y = 130;

                bg_size.x = line_font_num * BoxSize;
                bg_size.y = 200;

                contentOffset.y -= 120;
            }
            else
            {
                content_size.x = 600;
                content_size.y = 130;

                bg_size.x = 690;
                bg_size.y = 220;

                contentOffset.y += -125;
            }

            bgTransform.sizeDelta = bg_size;

            contentText.rectTransform.sizeDelta = content_size;
            contentText.rectTransform.localPosition = new Vector3(contentOffset.x, contentOffset.y, 0);

            // The verbatim pattern matches a literal backslash followed by n in the text, and each
            // match becomes a real line break.
            string content_ = content.Replace(@"\n", "\n");
            contentText.text = content_;

            transform.localPosition = tarPos;

            isShowContent = true;

            HideTimer = HideTime;
        }
    }
}

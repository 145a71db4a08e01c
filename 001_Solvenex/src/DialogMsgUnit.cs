/*
 * Displays one quick-message slot: a shortened phrase label plus a highlight image. SetTips fills
 * the label and must run before BeSelected or HideSelected, since only SetTips looks up the "tips"
 * text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Solvenex
{
    public class DialogMsgUnit : MonoBehaviour
    {
        private TextMeshProUGUI tips_text;

        public Image selected_image;

        public void BeSelected()
        {
            tips_text.color = Color.yellow;
            selected_image.enabled = true;
        }

        public void HideSelected()
        {
            tips_text.color = Color.white;
            selected_image.enabled = false;
        }

        public void SetTips(string tips)
        {
            if(tips_text == null)
            {
                tips_text = transform.Find("tips").GetComponent<TextMeshProUGUI>();
            }

            int len = 20;
            if (GameSettingMgr.singleton.language == GameLanguage.SimplifiedChinese)
            {
                len = 8;
            }

            // A phrase at or over the limit is cut and marked. For example, 25 chars outside
            // Simplified Chinese shows the first 20 plus "...", and a 10-char Chinese phrase shows
            // the first 8.
            if (tips.Length >= len)
            {
                tips_text.text = tips.Substring(0, len) + "...";
            }
            else
            {
                tips_text.text = tips;
            }
        }
    }
}

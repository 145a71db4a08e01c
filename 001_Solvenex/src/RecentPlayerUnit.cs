/*
 * Shows one recent-player row: platform icon, nickname and a localized invite label. It also keeps
 * the player's unique id and platform for the parent to read. While selected, a coroutine pulses
 * the invite image, and clicks and hovers are forwarded to the parent object by SendMessage with
 * the row's index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Solvenex
{
    public class RecentPlayerUnit : MonoBehaviour
    {
        public Image platform_image;
        public TextMeshProUGUI name_text;
        public TextMeshProUGUI invite_text;
        public Image invite_img;

        [SerializeField]
        private Sprite epicPlatformSprite;
        [SerializeField]
        private Sprite steamPlatformSprite;

        /// <summary>
        /// Row index handed back to the parent in ItemBeClick and ItemBeSelected.
        /// </summary>
        private int m_index;

        [System.NonSerialized]
        public string m_unique_id;

        private ND.Platform _platform;
        public ND.Platform Platform { get { return _platform; } }

        public void Show(int index, string nick_name, string unique_id, ND.Platform platform)
        {
            m_index = index;

            // Only Steam and Epic have icons; any other platform clears the sprite.
            switch (platform)
            {
                case ND.Platform.Steam:
                    platform_image.sprite = steamPlatformSprite;
                    break;
                case ND.Platform.Epic:
                    platform_image.sprite = epicPlatformSprite;
                    break;
                default:
                    platform_image.sprite = null;
                    break;
            }

            name_text.text = nick_name;

            m_unique_id = unique_id;

            // Invite label is indexed by the current language from GameSettingMgr.
            invite_text.text = UITextCtrl.Instance.add_friend_str[GameSettingMgr.singleton.language];

            _platform = platform;
        }

        private IEnumerator ShowSelectedIEnumerator;
        public void ShowSelected()
        {
            // Stopping the previous pulse first keeps a single coroutine driving the scale.
            if(ShowSelectedIEnumerator!=null)
            {
                StopCoroutine(ShowSelectedIEnumerator);
            }
            ShowSelectedIEnumerator = ShowSelectedTimer();
            StartCoroutine(ShowSelectedIEnumerator);
        }

        private IEnumerator ShowSelectedTimer()
        {
            float timer = 0.0f;
            while (true)
            {
                timer += Time.deltaTime;
                // Scale swings from 1 to 1.15 and back each second. At timer 0.5, |sin(π/2)| ×
                // 0.15 + 1 gives 1.15, and at 1.0 it is back to 1. The loop only ends when
                // ShowSelected or HideSelected stops it.
                float scale = Mathf.Abs(Mathf.Sin(timer * Mathf.PI) * 0.15f) + 1;
                invite_img.transform.localScale = new Vector3(scale, scale, 1);
                yield return new WaitForEndOfFrame();
            }
        }


        public void HideSelected()
        {
            if (ShowSelectedIEnumerator != null)
            {
                StopCoroutine(ShowSelectedIEnumerator);
            }
            // Reset is needed because stopping mid-pulse would leave the image enlarged.
            invite_img.transform.localScale = Vector3.one;
        }

        public void MouseClick()
        {
            // SendMessage calls a method named ItemBeClick on the parent's components; with
            // Unity's default options it logs an error when no receiver exists.
            transform.parent.SendMessage("ItemBeClick", m_index);
        }

        public void MouseOver()
        {
            transform.parent.SendMessage("ItemBeSelected", m_index);
        }
    }
}

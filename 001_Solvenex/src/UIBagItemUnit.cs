/*
 * Draws one carousel slot's icon and stack count, applying the change at the end of the frame
 * through a coroutine. Icons wider or taller than 70 are shrunk to 70 on that side with the aspect
 * ratio kept, and the icon is only re-enabled one further frame later.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex {
    /// <summary>
    /// 背包格子UI
    /// </summary>
    public class UIBagItemUnit : MonoBehaviour {
        //使用的图片最大尺寸
        int iconMaxSize = 70;
        //背包格子背景
        public Image bg_sprite;

        //道具图标
        public Image icon_sprite;
        //道具数量
        public TextMeshProUGUI num_text;

        public Sprite transparent;


        void Start()
        {
            // Replaces any inspector-assigned label with the child named Text.
            num_text = transform.Find("Text").GetComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// 用于等待UI刷新后再显示出来
        /// </summary>

        IEnumerator DelaySet(Sprite icon, int num)
        {
            yield return new WaitForEndOfFrame();
            if (null == icon)
            {
                icon_sprite.enabled = false;
            }
            else
            {
                icon_sprite.sprite = icon;
                //缩放贴图
                Rect r = icon.rect;
                // Width is tested first. For example, 140x70 becomes 70x35, and 50x100 becomes
                // 35x70. An icon with both sides over 70 is fitted by width only.
                if (r.width > iconMaxSize)
                {
                    icon_sprite.rectTransform.sizeDelta = new Vector2(iconMaxSize, r.height * iconMaxSize / r.width);
                }
                else if (r.height > iconMaxSize)
                {
                    icon_sprite.rectTransform.sizeDelta = new Vector2(r.width * iconMaxSize / r.height, iconMaxSize);
                }
                else
                {
                    icon_sprite.SetNativeSize();
                }
                yield return new WaitForEndOfFrame();
                icon_sprite.enabled = true;
            }
            // A count of 1 or less shows no number.
            if (num > 1)
            {
                num_text.text = num + "";
            }
            else
            {
                num_text.text = "";
            }
        }
        /// <summary>
        /// 设置要显示的道具及数量
        /// </summary>
        /// <param name="icon">如果是null，则格子空白</param>
        /// <param name="num"></param>
        public void SetItem(Sprite icon, int num)
        {
            // Each call starts its own coroutine, so calls made in the same frame apply in call
            // order at the end of that frame.
            StartCoroutine(DelaySet(icon, num));
        }

        public void ScaleItem(Vector3 scale)
        {
            transform.localScale = scale;
        }
    }
}

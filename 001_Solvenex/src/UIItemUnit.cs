/*
 * A grid cell that holds an Item, shows its icon fitted inside iconMaxSize with the aspect ratio
 * kept, and shows the count only when it is above 1. GetItem lets the inspector read the cell's
 * item. MouseClick broadcasts the cell's sibling index to broadcast_obj as ItemBeSelected, which
 * is how a click selects a cell in the inspector grid.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace Solvenex
{
    /// <summary>
    /// 格子UI
    /// </summary>
    public class UIItemUnit : MonoBehaviour
    {
        //使用的图片最大尺寸
        public int iconMaxSize = 70;

        //小图标
        public Image icon_sprite;
        //数量
        protected TextMeshProUGUI num_text;
        protected Item item;

        [NonSerialized]
        public GameObject broadcast_obj;
        void Start()
        {
            if (num_text == null)
                num_text = transform.Find("num").GetComponent<TextMeshProUGUI>();
        }
        /// <summary>
        /// 设置要显示的道具及数量
        /// </summary>
        /// <param name="item">如果是null，则格子空白</param>
        /// <param name="num"></param>
        public virtual void SetItem(Item item, int num)
        {
            // Looked up lazily, so SetItem works even when it is called before Start.
            if (num_text == null)
                num_text = transform.Find("num").GetComponent<TextMeshProUGUI>();

            if (item != null)
            {
                this.item = item;
                icon_sprite.enabled = true;
                icon_sprite.sprite = item.icon;
                //缩放贴图
                Rect r = item.icon.rect;
                // When both sides exceed the limit, the longer side is capped. For example,
                // 140x100 becomes 70x50 and 100x140 becomes 50x70.
                if (r.width > iconMaxSize && r.height > iconMaxSize)
                {
                    if (r.width > r.height)
                    {
                        icon_sprite.rectTransform.sizeDelta = new Vector2(iconMaxSize, r.height * iconMaxSize / r.width);
                    } else
                    {
                        icon_sprite.rectTransform.sizeDelta = new Vector2(r.width * iconMaxSize / r.height, iconMaxSize);
                    }
                } else if (r.width > iconMaxSize)
                {
                    icon_sprite.rectTransform.sizeDelta = new Vector2(iconMaxSize, r.height * iconMaxSize / r.width);
                }
                else if (r.height > iconMaxSize)
                {
                    icon_sprite.rectTransform.sizeDelta = new Vector2(r.width * iconMaxSize / r.height, iconMaxSize);
                }else
                {
                    icon_sprite.SetNativeSize();
                }

                if (num > 1)
                {
                    num_text.enabled = true;
                    num_text.text = num + "";
                }
                else
                {
                    num_text.enabled = false;
                }
            }
            else
            {
                // Clearing the item hides both the icon and the count, and GetItem returns null
                // afterwards.
                this.item = null;
                num_text.enabled = false;
                icon_sprite.enabled = false;
            }
        }
        public void SetCoin(Item item, int num)
        {
            this.SetItem(item, num);
            // Unlike SetItem, the count is shown even when it is 1 or less.
            num_text.enabled = true;
            num_text.text = num + "";
        }
        public Item GetItem()
        {
            return item;
        }

        public void MouseClick()
        {
            // The receiver's sibling index matches the prop's position in the grid, because the
            // inspector fills cells by child index.
            broadcast_obj.BroadcastMessage("ItemBeSelected", transform.GetSiblingIndex(), SendMessageOptions.DontRequireReceiver);
        }
    }
}

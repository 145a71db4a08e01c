/*
 * Shows one pooled cell of the item grid: the entry's number, plus its name and an icon fitted
 * within iconMaxSize once it is collected, or a cover and question marks before that. Clicks,
 * wheel and drag events are forwarded by SendMessage to broadcast_obj, the panel set while
 * binding, and DontRequireReceiver makes a missing handler harmless. The stored cur_item lets the
 * panel refresh collected state through ResetItem without rebinding.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace Solvenex
{ 
    public class UIItemManualUnit : MonoBehaviour, IScrollHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [System.NonSerialized]
        public RectTransform rect_transform;
        TextMeshProUGUI name_text;
        TextMeshProUGUI num_text;
        public Image icon_image;
        public Image cover_image;
        [System.NonSerialized]
        public GameObject broadcast_obj;
        /// <summary>
        /// Entry index reported on click; Start sets it from the sibling position and the public
        /// SetItem sets it to the list index.
        /// </summary>
        int real_index;
        public int iconMaxSize = 60;
        [System.NonSerialized]
        public ItemInfo cur_item;
        void Start()
        {
            rect_transform = GetComponent<RectTransform>();
            real_index = transform.GetSiblingIndex();

            name_text = transform.Find("name_text").GetComponent<TextMeshProUGUI>();
            num_text = transform.Find("num_text").GetComponent<TextMeshProUGUI>();
        }
        /// <summary>
        /// Does the actual display; the uncollected branch returns before the icon is sized.
        /// </summary>
        void SetItem(ItemInfo item,bool isHadPickup=false)
        {
            cur_item = item;

            if (!isHadPickup)
            {
                cover_image.enabled = true;
                icon_image.enabled = false;
                name_text.text = "???";
                return;
            }

            name_text.text = item.GetItemNameForShow();

            icon_image.enabled = true;
            icon_image.sprite = item.icon;
            if (item.icon == null)
            {
                Debug.LogError(item.itemName);
            }
            Rect rect = item.icon.rect;

            // When both sides exceed the limit, the longer side is scaled to it, so 120x90 becomes
            // 60x45. When only one side is over, that side becomes 60 and the other is scaled in
            // proportion.
            if (rect.width > iconMaxSize && rect.height > iconMaxSize)
            {
                if (rect.width > rect.height)
                {
                    icon_image.rectTransform.sizeDelta = new Vector2(iconMaxSize, rect.height * iconMaxSize / rect.width);
                }
                else
                {
                    icon_image.rectTransform.sizeDelta = new Vector2(rect.width * iconMaxSize / rect.height, iconMaxSize);
                }
            }
            else if (rect.width > iconMaxSize)
            {
                icon_image.rectTransform.sizeDelta = new Vector2(iconMaxSize, rect.height * iconMaxSize / rect.width);
            }
            else if (rect.height > iconMaxSize)
            {
                icon_image.rectTransform.sizeDelta = new Vector2(rect.width * iconMaxSize / rect.height, iconMaxSize);
            }
            else
            {
                icon_image.SetNativeSize();
            }

            cover_image.enabled = false;
        }
        /// <summary>
        /// May run before Start on a cell that was just activated, so it looks up the text fields
        /// itself.
        /// </summary>
        public void SetItem(ItemInfo item, int child_index, bool isHadPickup = false)
        {
            if (name_text == null)
            {
                name_text = transform.Find("name_text").GetComponent<TextMeshProUGUI>();
            }
            if (num_text == null)
            {
                num_text = transform.Find("num_text").GetComponent<TextMeshProUGUI>();
            }
            real_index = child_index;


            num_text.text = item.typeIndex;
            SetItem(item, isHadPickup);
        }

        public void ResetItem(bool isHadPickup = false)
        {
            SetItem(cur_item, isHadPickup);
        }

        /// <summary>
        /// Reports this cell's entry index to the panel, whose ItemBeSelected moves the selection
        /// there.
        /// </summary>
        public void MouseClick()
        {
            broadcast_obj.SendMessage("ItemBeSelected", real_index, SendMessageOptions.DontRequireReceiver);
        }

      

        // Get set...
        public bool IsShow()
        {
            return icon_image.gameObject.activeSelf;
        }

        /// <summary>
        /// Hide and Show toggle only the icon's object, and IsShow reports that state.
        /// </summary>
        public void Hide()
        {
            icon_image.gameObject.SetActive(false);
        }

        public void Show()
        {
            icon_image.gameObject.SetActive(true);
        }

        #region Interface Implementation

        /// <summary>
        /// A wheel over a cell makes the panel page through the list.
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            broadcast_obj.SendMessage("OnMouseScroll", eventData.scrollDelta, SendMessageOptions.DontRequireReceiver);
            return;
        }

        /// <summary>
        /// True between the start and the end of a drag.
        /// </summary>
        bool isDrag = false;



        public void OnBeginDrag(PointerEventData eventData)
        {
            isDrag = true;
            broadcast_obj.SendMessage("OnMouseBeginDrag", eventData, SendMessageOptions.DontRequireReceiver);

        }


        public void OnDrag(PointerEventData eventData)
        {
            broadcast_obj.SendMessage("OnMouseDrag", eventData, SendMessageOptions.DontRequireReceiver);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            broadcast_obj.SendMessage("OnMouseEndDrag", eventData, SendMessageOptions.DontRequireReceiver);
            isDrag = false;
        }
        #endregion


    }
}

/*
 * Renders one pooled cell of the manual grid. The public SetEquip records the list index and
 * number, then the private overload draws the entry: a cover for uncollected entries, a scaled
 * prefab preview for weapons, or a resized sprite for other types. ResetEquip redraws the stored
 * entry with a new collected flag. Pointer input is forwarded by SendMessage to broadcast_obj,
 * which UIEquipManual sets to itself, as ItemBeSelected, OnMouseScroll and drag messages; with
 * DontRequireReceiver, unhandled ones are dropped silently.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Photon.Pun;
using System;

namespace Solvenex
{
    public class UIEquipManualUnit : MonoBehaviour, IScrollHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [System.NonSerialized]
        public RectTransform rect_transform;
        public Transform icon_transform;
        TextMeshProUGUI name_text;
        TextMeshProUGUI num_text;
        public Image icon_image;
        public Image cover_image;
        public Material material;
        [System.NonSerialized]
        public GameObject broadcast_obj;
        /// <summary>
        /// List index this cell stands for; -1 means not yet assigned.
        /// </summary>
        int real_index = -1;
        [System.NonSerialized]
        public EquipmentInfo cur_item;
        bool isDrag = false;
        /// <summary>
        /// Largest width or height, in sprite pixels, that an icon is fitted to.
        /// </summary>
        public int iconMaxSize = 60;

        /// <summary>
        /// Falls back to the sibling index and fetches the text fields only when SetEquip has not
        /// already done so, because a cell can be filled before its Start runs.
        /// </summary>
        void Start()
        {
            rect_transform = GetComponent<RectTransform>();
            if (real_index < 0)
            {
                real_index = transform.GetSiblingIndex();
            }
            if (name_text == null)
            {
                name_text = transform.Find("name_text").GetComponent<TextMeshProUGUI>();
            }
            if (num_text == null)
            {
                num_text = transform.Find("num_text").GetComponent<TextMeshProUGUI>();
            }
        }


        void SetEquip(EquipmentInfo equip, bool isHadPickup = false)
        {
            // Destroy takes effect at the end of the frame, so childCount stays stable while the
            // loop runs.
            for (int i = 0; i < icon_transform.childCount; i++)
            {
                Destroy(icon_transform.GetChild(i).gameObject);
            }
            cur_item = equip;
            if (!isHadPickup)
            {
                icon_image.enabled = false;
                cover_image.enabled = true;
                name_text.text = "???";
                return;
            }
            name_text.text = equip.GetItemNameForShow();
            cover_image.enabled = false;
            // Weapons get a prefab preview scaled so the larger sprite side fits iconMaxSize. Rect
            // sizes are floats, so the division is not an integer one: a 120 by 90 sprite gets
            // scale 60 / 120 = 0.5 and localScale 40, while a sprite within 60 on both sides keeps
            // scale 1, giving 80.
            if (equip.type == Equipment.EquipType.WEAPON)
            {
                icon_image.enabled = false;
                float scale = 1f;
                Rect icon_rect = equip.icon.rect;
                if (icon_rect.width > iconMaxSize && icon_rect.height > iconMaxSize)
                {
                    if (icon_rect.width > icon_rect.height)
                    {
                        scale = iconMaxSize / icon_rect.width;
                    }
                    else
                    {
                        scale = iconMaxSize / icon_rect.height;
                    }
                }
                else if (icon_rect.width > iconMaxSize)
                {
                    scale = iconMaxSize / icon_rect.width;
                }
                else if (icon_rect.height > iconMaxSize)
                {
                    scale = iconMaxSize / icon_rect.height;
                }
                GameObject clone = Instantiate(Resources.Load(equip.itemName) as GameObject);
                GameObjectProcessor.ChangeObjectLayer(clone, "UI", "UI", material, 9);
                clone.transform.parent = icon_transform;
                clone.transform.localPosition = new Vector3(0, 0, -1);
                clone.transform.localScale = new Vector3(scale * 80, scale * 80, 1);

                foreach (var m in clone.GetComponents<MonoBehaviourPun>())
                {
                    Destroy(m);
                }

                foreach (var m in clone.GetComponentsInChildren<MonoBehaviour>())
                {
                    Destroy(m);
                }
            }
            else
            {
                // Other types resize the Image and keep its aspect ratio: 120 by 90 becomes 60 by
                // 45, 40 by 100 becomes 24 by 60, and anything within 60 on both sides uses the
                // sprite's native size.
                icon_image.enabled = true;
                icon_image.sprite = equip.icon;
                Rect icon_rect = equip.icon.rect;
                if (icon_rect.width > iconMaxSize && icon_rect.height > iconMaxSize)
                {
                    if (icon_rect.width > icon_rect.height)
                    {
                        icon_image.rectTransform.sizeDelta = new Vector2(iconMaxSize, icon_rect.height * iconMaxSize / icon_rect.width);
                    }
                    else
                    {
                        icon_image.rectTransform.sizeDelta = new Vector2(icon_rect.width * iconMaxSize / icon_rect.height, iconMaxSize);
                    }
                }
                else if (icon_rect.width > iconMaxSize)
                {
                    icon_image.rectTransform.sizeDelta = new Vector2(iconMaxSize, icon_rect.height * iconMaxSize / icon_rect.width);
                }
                else if (icon_rect.height > iconMaxSize)
                {
                    icon_image.rectTransform.sizeDelta = new Vector2(icon_rect.width * iconMaxSize / icon_rect.height, iconMaxSize);
                }
                else
                {
                    icon_image.SetNativeSize();
                }
            }
        }

        /// <summary>
        /// Used both for the initial binding and for recycled cells; child_index is the list
        /// position reported back on a click. The text fields are looked up here as well, because
        /// this can run before Start.
        /// </summary>
        public void SetEquip(EquipmentInfo equip, int child_index, bool isHadPickup = false)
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
            num_text.text = equip.typeIndex;
            SetEquip(equip, isHadPickup);
        }

        /// <summary>
        /// Needs an earlier SetEquip, since it redraws cur_item.
        /// </summary>
        public void ResetEquip(bool isHadPickup = false)
        {
            SetEquip(cur_item, isHadPickup);
        }

        /// <summary>
        /// Reflects and toggles only the icon container, not the whole cell.
        /// </summary>
        public bool IsShow()
        {
            return icon_transform.gameObject.activeSelf;
        }

        public void Hide()
        {
            icon_transform.gameObject.SetActive(false);
        }

        public void Show()
        {
            icon_transform.gameObject.SetActive(true);
        }

        /// <summary>
        /// Sends real_index, which after SetEquip is the list position rather than the cell's
        /// sibling position.
        /// </summary>
        public void MouseClick()
        {
            broadcast_obj.SendMessage("ItemBeSelected", real_index, SendMessageOptions.DontRequireReceiver);
        }

        public void OnScroll(PointerEventData eventData)
        {
            broadcast_obj.SendMessage("OnMouseScroll", eventData.scrollDelta, SendMessageOptions.DontRequireReceiver);
        }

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
    }
}

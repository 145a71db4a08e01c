/*
 * Hosts three inspector pages, for properties, items and treasure, in a panel that slides
 * vertically into and out of view. Start finds and initialises each page, ShowProperties toggles
 * the slide, and Update moves the panel each frame until it reaches its end position. While the
 * panel is not sliding, HandleInput switches pages with NextItem and PreItem or passes any other
 * key to the visible page, which index tracks.
 */
using UnityEngine;

namespace Solvenex
{
    public class PropertiesUI : MonoBehaviour
    {
        private PropertiesInspectorUI propertiesInspectorUI;
        private ItemInspectorUI itemInspectorUI;
        private TreatureInspectorUI treatureInspectorUI;

        private bool isShow = false;
        /// <summary>
        /// Current page: 0 is properties, 1 is items, 2 is treasure; every change shown here keeps
        /// it in that range.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Slide speed in anchored units per second; Show and Hide set its sign through move_speed.
        /// </summary>
        private float speed = 1000f;
        /// <summary>
        /// Anchored y when fully shown and fully hidden; moving between them at 1000 per second
        /// takes about 0.8 seconds.
        /// </summary>
        private float show_end_pos = 37f;
        private float hide_end_pos = 830f;
        private RectTransform rectTransform;

        [System.NonSerialized]
        public Hero owner;

        private float move_speed;
        private bool isShowAnim;

        void Start()
        {
            propertiesInspectorUI = transform.Find("PropertiesInspector").GetComponent<PropertiesInspectorUI>();
            itemInspectorUI = transform.Find("ItemInspector").GetComponent<ItemInspectorUI>();
            treatureInspectorUI = transform.Find("TreatureInspector").GetComponent<TreatureInspectorUI>();
            rectTransform = GetComponent<RectTransform>();

            // The pages are initialised here, so their Show, Hide and HandleInput can only be used
            // after Start has run.
            propertiesInspectorUI.Init();
            itemInspectorUI.Init();
            treatureInspectorUI.Init();
        }

        private void Update()
        {
            if(isShowAnim)
            {
                ShowAnim();
            }
        }

        public void HandleInput(InputController.KeyType input)
        {
            // Input is dropped while the panel slides.
            if(isShowAnim)
            {
                return;
            }
            switch (input)
            {
                case InputController.KeyType.NextItem:
                    // Page switching stops at either end instead of wrapping.
                    if(index < 2)
                    {
                        index++;
                        ShowInspector();
                    }
                    break;
                case InputController.KeyType.PreItem:
                    if(index > 0)
                    {
                        index--;
                        ShowInspector();
                    }
                    break;
                default:
                    if(index == 0)
                    {
                        propertiesInspectorUI.HandleInput(input);
                    }
                    else if(index == 1)
                    {
                        itemInspectorUI.HandleInput(input);
                    }
                    else
                    {
						treatureInspectorUI.HandleInput(input);
                    }
                    break;
            }
        }

        private void ShowInspector()
        {
            if (index == 0)
            {
                propertiesInspectorUI.Show(owner);
                itemInspectorUI.Hide();
                treatureInspectorUI.Hide();
            }
            else if (index == 1)
            {
                propertiesInspectorUI.Hide();
                itemInspectorUI.Show(owner);
                treatureInspectorUI.Hide();
            }
            else
            {
                
                propertiesInspectorUI.Hide();
                itemInspectorUI.Hide();
				treatureInspectorUI.Show(owner);
            }
        }

        public void NextInspectorByClick()
        {
            if (index < 2)
            {
                index++;
                ShowInspector();
            }
        }

        public void PreInspectorByClick()
        {
            if (index > 0)
            {
                index--;
                ShowInspector();
            }
        }

        public void ShowProperties()
        {
            // Calling this mid-slide only reverses the direction, and ShowAnim continues from the
            // current position. When showing, the current page is filled straight away so it has
            // content while it slides in.
            if (isShow)
            {
                Hide();
            }
            else
            {
                Show();
                ShowInspector();
            }
            owner.IsShowProperties = isShow;
        }

        private void Show()
        {
            isShow = true;
            isShowAnim = true;
            // A negative speed lowers y toward show_end_pos; Hide uses a positive one toward
            // hide_end_pos.
            move_speed = -speed;
        }

        private void Hide()
        {
            isShow = false;
            isShowAnim = true;
            move_speed = speed;
        }

        private void HideAllInspector()
        {
            propertiesInspectorUI.Show(owner);
            itemInspectorUI.Hide();
            treatureInspectorUI.Hide();
        }
        
        private void ShowAnim()
        {
            Vector2 tar_pos = rectTransform.anchoredPosition;
            // Moves by speed times frame time, then snaps to the end position once it is reached
            // or passed.
            tar_pos.y += move_speed * Time.deltaTime;
            if(isShow && tar_pos.y <= show_end_pos)
            {
                tar_pos.y = show_end_pos;
                isShowAnim = false;
            }
            else if(!isShow && tar_pos.y >= hide_end_pos)
            {
                tar_pos.y = hide_end_pos;
                isShowAnim = false;
                // Once fully hidden, the properties page is shown and the other two are hidden,
                // but index is kept, so the next ShowProperties restores the last page through
                // ShowInspector.
                HideAllInspector();
            }
            rectTransform.anchoredPosition = tar_pos;
        }

        public void ResetItemInspector()
        {
            // Lets other code refresh the item grid while another page is visible; it has no
            // effect until the item page has an owner.
            itemInspectorUI.ResetItemList();
        }
    }
}

/*
 * Drives a one-column scrolling item catalogue. InitData filters and copies the item list and
 * records which names were collected; Show then binds the pooled grid cells, with Init on the
 * first call and ReInit afterwards. Keyboard, click and wheel input move current_index. Each move
 * refreshes the detail panel and keeps a window of visible rows (top_row to last_row) around the
 * selection, shifting it by one row or a page and asking gridAndLoop to wrap cells into view.
 * InitData must run before Show, since Show reads the lists it fills.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

using UnityEngine;
using TMPro;

namespace Solvenex
{ 
    public class UIItemManual : MonoBehaviour
    {
        
        /// <summary>
        /// Filtered copies of the source items in display order; an index here is both the
        /// selection index and the realIndex passed by gridAndLoop.
        /// </summary>
        [System.NonSerialized]
        public List<ItemInfo> item_list = new List<ItemInfo>();
        /// <summary>
        /// Names of collected items; a cell or the detail panel reveals an entry only when its
        /// trimmed name is in this list.
        /// </summary>
        List<string> itemPickup_list ;
        public RectTransform grid;

        private int current_index;
        /// <summary>
        /// One column and seven visible rows; Awake sets page_num to row_num, so a page jump moves
        /// seven entries.
        /// </summary>
        private int col_num = 1;
        private int row_num = 7;
        private int page_num = 10;
        private int max_item_num;

        private ManualUI manualMenu;
        private UIItemManualIntro itemIntro;
        private Transform selected_sprite;

        /// <summary>
        /// 1-based first and last visible row; every update in this class keeps last_row - top_row
        /// equal to row_num - 1.
        /// </summary>
        private int top_row;
        private int last_row;
        private int total_row;

        private Scrollbar scrollBar;

        private bool isInit = false;
        /// <summary>
        /// Hide parks the panel here, far off screen.
        /// </summary>
        private Vector3 far_pos = new Vector3(-10000, -10000, 0);

        /// <summary>
        /// Height of one row in UI units; all row and position math uses it.
        /// </summary>
        private const float item_size = 110;
        /// <summary>
        /// Lowest local y a selected row may reach before ResetScroll wraps content.
        /// </summary>
        private float buttom_y = -770;
        private float top_y;
        TextMeshProUGUI progress_text;
        private DDSystem ddSystem;

        /// <summary>
        /// Caches child components and hooks gridAndLoop's per-cell callback to UpdateItem;
        /// total_unit_num is the number of pooled cells, used to map a list index onto a cell.
        /// </summary>
        private void Awake()
        {
            manualMenu = transform.parent.GetComponent<ManualUI>();
            itemIntro = transform.Find("Intro").GetComponent<UIItemManualIntro>();
            selected_sprite = transform.Find("Scroll View/selectedImage");
            scrollBar = transform.Find("ScrollBar").GetComponent<Scrollbar>();
            page_num = row_num;
            gridAndLoop = transform.Find("Scroll View/Grid").GetComponent<GridAndLoop>();
            progress_text = transform.Find("progress_text").GetComponent<TextMeshProUGUI>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            gridAndLoop.onInitializeItem = UpdateItem;
            gridAndLoop.maxIndex = max_item_num;
            total_unit_num = grid.childCount;
            current_index = 0;
            top_row = 1;
            last_row = row_num;
        }

        /// <summary>
        /// Each entry is cloned so its icon can be set on the copy. The sprite is looked up in the
        /// supply, potion, then props dictionaries, and the first hit wins. The entry is kept only
        /// if visible or collected. A null collected set gives an empty pickup list, so every kept
        /// entry shows as unknown.
        /// </summary>
        public void InitData(List<ItemInfo> item_list, HashSet<string> collected_item_list)
        {
            if (manualMenu == null)
            {
                manualMenu = transform.parent.GetComponent<ManualUI>();
            }
            //找到背包内所有的道具关键字
            if (collected_item_list != null)//个人确认并收集的所有道具
            {
                this.itemPickup_list = new List<string>(collected_item_list);
            }
            else//房主个人全收集
            {                
                this.itemPickup_list = new List<string>();
            }
            this.item_list.Clear();
            foreach(ItemInfo info in item_list)
            {
                ItemInfo newItemInfo=info.Clone();
                if (manualMenu.ManualSpriteData.supplySpriteDict.ContainsKey(info.icon_name))
                {
                    newItemInfo.icon = manualMenu.ManualSpriteData.supplySpriteDict[info.icon_name];
                }
                else if (manualMenu.ManualSpriteData.potionSpriteDict.ContainsKey(info.icon_name))
                {
                    newItemInfo.icon = manualMenu.ManualSpriteData.potionSpriteDict[info.icon_name];
                }
                else if (manualMenu.ManualSpriteData.propsSpriteDict.ContainsKey(info.icon_name))
                {
                    newItemInfo.icon = manualMenu.ManualSpriteData.propsSpriteDict[info.icon_name];
                }
                if (newItemInfo.visible || (collected_item_list != null && collected_item_list.Contains(newItemInfo.itemName)))//隐藏-永久可见-已收集的不隐藏
                {
                    this.item_list.Add(newItemInfo);
                }
                else
                {
                    Debug.LogWarning(newItemInfo.itemName + " not include ");
                }
            }

            // With one column total_row equals the count: 25 items give 24/1+1 = 25 rows, and an
            // empty list gives 0.
            max_item_num = this.item_list.Count;
            total_row = (max_item_num - 1) / col_num + 1;

        }
        /// <summary>
        /// 只调用一次的初始化函数，保存每个格子的数据
        /// </summary>
        void Init()
        {
            isInit = true;
            gridAndLoop.maxIndex = max_item_num;
            // Binds only as many pooled cells as there are both cells and items; UpdateItem fills
            // cells later as gridAndLoop wraps them.
            int length = Mathf.Max(Mathf.Min(grid.childCount,item_list.Count),0);
            for (int i = 0; i < length; i++)
            {
                //找到每个格子对应的数据
                UIItemManualUnit itemManu = grid.GetChild(i).GetComponent<UIItemManualUnit>();
                // Cells send their click, scroll and drag messages to this object.
                itemManu.broadcast_obj = gameObject;

                //传进精灵，道具名，和序号
                string itemName = item_list[i].itemName.Trim();
                itemManu.SetItem(item_list[i],i,itemPickup_list.Contains(itemName));
            }

            // Content height covers every row (25 rows give 2750), so the scroll range matches the
            // full list.
            grid.sizeDelta = new Vector2(625, total_row * item_size);
        }

        /// <summary>
        /// Keeps each cell's bound item and only redoes its collected state, which may have changed
        /// since the panel was last shown.
        /// </summary>
        void ReInit()
        {
            for(int i = 0; i < grid.childCount && i < item_list.Count; i++)
            {
                UIItemManualUnit itemManu = grid.GetChild(i).GetComponent<UIItemManualUnit>();
                string itemName = itemManu.cur_item.itemName.Trim();
                itemManu.ResetItem(itemPickup_list.Contains(itemName));
            }
        }

        /// <summary>
        ///当前格子下面的信息
        /// </summary>
        void ShowSelectedItem()
        {
            //设置详细信息
            ItemInfo itemInfo = item_list[current_index];
            string itemName = itemInfo.itemName.Trim();
            itemIntro.SetItem(itemInfo, itemPickup_list.Contains(itemName));

            selected_sprite.gameObject.SetActive(true);
            //选择的格子到了的位置  从0开始
            int cur_row = current_index / col_num + 1;
            // The scrollbar appears only when the list has more rows than fit in the seven visible
            // ones.
            if (total_row > row_num)
            {
                scrollBar.gameObject.SetActive(true);
                // A single-row shift is enough here because Up and Down change the row by exactly
                // one.
                if (cur_row < top_row || cur_row > last_row)
                {
                    if (cur_row < top_row)
                    {
                        top_row -= 1;
                        last_row -= 1;
                    }
                    else
                    {
                        top_row += 1;
                        last_row += 1;
                    }
                }

                float cur_y = -current_index * item_size + grid.anchoredPosition.y;
                // Maps the window to a bar value of 1 at the top: with 25 rows and last_row 10
                // this gives 1 - 3/18 ≈ 0.83.
                scrollBar.value = 1 - (float)(last_row - row_num) / (total_row - row_num);
                ResetScroll(cur_y);
            }
            else
            {
                scrollBar.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// //展览馆 选项上下以页为单位
        /// </summary>
        void ShowSelectedItemPerPage()
        {
            //设置详细信息
            ItemInfo itemInfo = item_list[current_index];
            string itemName = itemInfo.itemName.Trim();
            itemIntro.SetItem(itemInfo, itemPickup_list.Contains(itemName));

            selected_sprite.gameObject.SetActive(true);
            int cur_row = current_index / col_num + 1;
            if (total_row > row_num)
            {
                scrollBar.gameObject.SetActive(true);
                if (cur_row < top_row || cur_row > last_row)
                {
                    if (cur_row < top_row)
                    {
                        top_row -= page_num;
                        last_row -= page_num;
                    }
                    else
                    {
                        top_row += page_num;
                        last_row += page_num;
                    }
                }
                float cur_y = -current_index * item_size + grid.anchoredPosition.y;
                scrollBar.value = 1 - (float)(last_row - row_num) / (total_row - row_num);
                ResetScroll(cur_y);
            }
            else
            {
                scrollBar.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Waits for the end of the frame so layout has placed the cells before copying the child's
        /// world position.
        /// </summary>
        IEnumerator WaitToShowSelected()
        {
            yield return new WaitForEndOfFrame();
            selected_sprite.transform.position = grid.GetChild(current_index).position;
        }

        /// <summary>
        /// 滚动
        /// </summary>
        /// <param name="cur_y"></param>
        void ResetScroll(float cur_y)
        {
            if (cur_y > top_y)
            {
                int times = Mathf.CeilToInt((cur_y - top_y) / item_size);
                StartCoroutine(WrapContentTimer(times));
            }
            else if (cur_y < buttom_y)
            {
                int times = Mathf.CeilToInt((buttom_y - cur_y) / item_size);
                StartCoroutine(WrapContentTimer(times));
            }
        }
        /// <summary>
        /// 滚动条不等比缩放
        /// </summary>
        /// <param name="times"></param>
        /// <returns></returns>
        IEnumerator WrapContentTimer(int times)
        {
            for (int i = 0; i < times; i++)
            {
                gridAndLoop.WrapContent();
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// 键盘操作**********************
        /// </summary>
        /// <param name="input"></param>
        public void HandleInput(InputController.KeyType input)
        {
            switch (input)
            {
                case InputController.KeyType.Up:
                    if (current_index >= col_num)
                    {
                        current_index -= col_num;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItem();
                    }
                    break;
                case InputController.KeyType.Down:
                    // Moves only if a full step remains: with 25 items, index 23 goes to 24, but
                    // index 24 stays.
                    if (max_item_num - current_index > col_num)
                    {
                        current_index += col_num;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItem();
                    }
                    break;
                case InputController.KeyType.Left:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    // With col_num 1 every index is in the first column, so Left always returns
                    // control to manualMenu.
                    if (current_index % col_num == 0)
                    {
                        manualMenu.SetControl();
                    }
                    else
                    {
                        current_index -= 1;
                        ShowSelectedItem();
                    }
                    break;
                case InputController.KeyType.Right:
                    // At the last entry the index stays the same, but the panel is still
                    // refreshed.
                    if (current_index != max_item_num - 1)
                    {
                        current_index += 1;
                    }
                    ShowSelectedItem();
                    break;
                case InputController.KeyType.NextItem:
                    // A page jump needs more than seven entries after the current one: with 25
                    // items, index 17 jumps to 24 and index 18 does not move.
                    if (max_item_num - current_index > col_num * page_num)
                    {
                        current_index += col_num * page_num;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItemPerPage();
                    }
                    break;
                case InputController.KeyType.PreItem:
                    if (current_index >= col_num * page_num)
                    {
                        current_index -= col_num * page_num;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItemPerPage();
                    }
                    break;
                case InputController.KeyType.EXIT:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    manualMenu.SetControl();
                    break;
            }
        }

        /// <summary>
        /// After Init, centres the highlight on the selected row each frame: index 2 with grid y 0
        /// gives -220 + 0 - 55 = -275.
        /// </summary>
        private void LateUpdate()
        {
            if (isInit)
            {
                float position_y = (-current_index * item_size + grid.localPosition.y - item_size / 2);
                selected_sprite.transform.localPosition = new Vector3(-13, position_y, 0);
            }
        }

        /// <summary>
        /// Activates and recentres the panel, binds or refreshes cells, then writes the progress as
        /// collected count over listed count.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            transform.localPosition = Vector3.zero;
            if (!isInit)
            {
                Init();
            }
            else
            {
                ReInit();
            }
            if(progress_text==null)
            {
                progress_text = transform.Find("progress_text").GetComponent<TextMeshProUGUI>();
            }
            progress_text.text = itemPickup_list.Count.ToString() + " / " + ((itemPickup_list.Count > item_list.Count) ? item_list.Count : item_list.Count);
        }
        public void SetControl()
        {
            ShowSelectedItem();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            transform.localPosition = far_pos;
        }

        /// <summary>
        /// 鼠标点击 item  |   手机点击item
        /// </summary>
        /// <param name="index"></param>
        void ItemBeSelected(int index)
        {
            current_index = index;
            int real_index = current_index % total_unit_num;
            float cur_y = grid.GetChild(real_index).localPosition.y + grid.anchoredPosition.y;

            int cur_row = current_index / col_num + 1;
            for (int i = 1; i <= row_num; i++)
            {
                if (cur_y > top_y - item_size * i)
                {
                    top_row = cur_row - i + 1;
                    last_row = cur_row + row_num - i;
                    break;
                }
            }
            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            manualMenu.SetToOtherControl();
        }

        /// <summary>
        /// Hides the highlight when input focus leaves this panel.
        /// </summary>
        public void ReturnControl()
        {
            if (selected_sprite != null)
            {
                selected_sprite.gameObject.SetActive(false);
            }
        }

        GridAndLoop gridAndLoop;
        int total_unit_num;

        /// <summary>
        /// 更新每一个item 并把它显示出来
        /// </summary>
        /// <param name="item"></param>
        /// <param name="wrapIndex"></param>
        /// <param name="realIndex"></param>
        void UpdateItem(GameObject item, int wrapIndex, int realIndex)
        {
            if (!isInit)
            {
                return;
            }
            if (realIndex >= item_list.Count)
            {
                return;
            }
            
                string itemName = item_list[realIndex].itemName.Trim();
                item.GetComponent<UIItemManualUnit>().SetItem(item_list[realIndex], realIndex,itemPickup_list.Contains(itemName));
            
        }

        /// <summary>
        /// Wheel up (positive y) pages back and wheel down pages forward, within the same bounds as
        /// PreItem and NextItem. At a bound it returns without a sound. A zero y changes nothing
        /// but still plays the sound and refreshes.
        /// </summary>
        void OnMouseScroll(Vector2 scrollDalta)
        {

            manualMenu.HideSelected();
            if (scrollDalta.y > 0)
            {
                if (current_index >= col_num * page_num)
                {
                    current_index -= col_num * page_num;
                }
                else
                {
                    return;
                }
            }
            else if (scrollDalta.y < 0)
            {
                if (max_item_num - current_index > col_num * page_num)
                {
                    current_index += col_num * page_num;
                }
                else
                {
                    return;
                }
            }
            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            ShowSelectedItemPerPage();
        }

        public void OnScrollBarClick()
        {
            manualMenu.HideSelected();

            selected_sprite.gameObject.SetActive(true);
        }
    }
}
